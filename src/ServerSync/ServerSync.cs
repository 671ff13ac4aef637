using System;
using System.Collections.Concurrent;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync
{
	internal abstract class OwnConfigEntryBase
	{
		public object? LocalBaseValue;
		public bool SynchronizedConfig = true;
		public abstract ConfigEntryBase BaseConfig { get; }
	}

	internal abstract class CustomSyncedValueBase
	{
		public event Action? ValueChanged;

		public object? LocalBaseValue;

		public readonly string Identifier;
		public readonly Type Type;

		private object? boxedValue;

		/// <summary>
		/// The setter raises ValueChanged on every assignment, even when the new value equals the
		/// old one.
		/// </summary>
		public object? BoxedValue
		{
			get => boxedValue;
			set
			{
				boxedValue = value;
				ValueChanged?.Invoke();
			}
		}

		protected bool localIsOwner;

		protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type)
		{
			Identifier = identifier;
			Type = type;
			// Registers before reading IsSourceOfTruth. The handler keeps localIsOwner in step
			// with later changes.
			configSync.AddCustomValue(this);
			localIsOwner = configSync.IsSourceOfTruth;
			configSync.SourceOfTruthChanged += truth => localIsOwner = truth;
		}
	}

	internal class ConfigurationManagerAttributes
	{
		[UsedImplicitly] public bool? ReadOnly = false;
	}
}
