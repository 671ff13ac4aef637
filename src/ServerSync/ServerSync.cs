/*
 * Makes peers that connect check each other's mod versions, and lets a client give up being the
 * source of truth once a server has accepted it. Each ConfigSync adds itself to a static set. A
 * Harmony postfix on ZNet.OnNewConnection walks that set, registers a per-instance version-check
 * RPC on the new peer and sends the local versions. The peer's reply runs CheckVersion, which
 * disconnects on a mismatch. A postfix on ZNet.Disconnect gives truth back to every instance on a
 * client. Custom synced values follow the owner flag through SourceOfTruthChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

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

		public object? BoxedValue
		{
			get => boxedValue;
			// Raises ValueChanged on every assignment, even when the new value equals the old one.
			set
			{
				boxedValue = value;
				ValueChanged?.Invoke();
			}
		}

		protected bool localIsOwner;

		/// <summary>
		/// Adds itself to configSync by Identifier, then copies the current owner flag and
		/// subscribes so localIsOwner keeps tracking later changes.
		/// </summary>
		protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type)
		{
			Identifier = identifier;
			Type = type;
			configSync.AddCustomValue(this);
			localIsOwner = configSync.IsSourceOfTruth;
			configSync.SourceOfTruthChanged += truth => localIsOwner = truth;
		}
	}

	internal class ConfigSync
	{
		/// <summary>
		/// Filled by the ConfigSync constructor and iterated by both patches, so each instance
		/// created joins version checks and truth resets.
		/// </summary>
		public static readonly HashSet<ConfigSync> configSyncs = new();

		public readonly string Name;
		public string? DisplayName;
		public string? CurrentVersion;
		public string? MinimumRequiredVersion;

		public event Action<bool>? SourceOfTruthChanged;

		private readonly ConcurrentDictionary<string, CustomSyncedValueBase> customValues = new();

		private bool isSourceOfTruth = true;

		/// <summary>
		/// False while this side is a client that accepted a server's version, since the server's values stand.
		/// </summary>
		public bool IsSourceOfTruth
		{
			get => isSourceOfTruth;
			private set
			{
				// The event fires only on an actual change, so repeated assignments of the same
				// value raise nothing.
				if (value != isSourceOfTruth)
				{
					isSourceOfTruth = value;
					SourceOfTruthChanged?.Invoke(value);
				}
			}
		}

		public ConfigSync(string name)
		{
			Name = name;
			configSyncs.Add(this);
		}

		internal void AddCustomValue(CustomSyncedValueBase customValue)
		{
			// Indexer assignment: a second value with the same Identifier replaces the first
			// instead of throwing.
			customValues[customValue.Identifier] = customValue;
		}

		[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
		private static class RegisterVersionCheckPatch
		{
			[UsedImplicitly]
			private static void Postfix(ZNet __instance, ZNetPeer peer)
			{
				foreach (ConfigSync configSync in configSyncs)
				{
					string rpcName = configSync.Name + " VersionCheck";
					peer.m_rpc.Register<ZPackage>(rpcName, (_, package) => configSync.CheckVersion(__instance, peer, package));
					// Writes the minimum first and the current version second, matching the order
					// CheckVersion reads them.
					ZPackage versionPackage = new();
					versionPackage.Write(configSync.MinimumRequiredVersion);
					versionPackage.Write(configSync.CurrentVersion);
					peer.m_rpc.Invoke(rpcName, versionPackage);
				}
			}
		}

		private void CheckVersion(ZNet znet, ZNetPeer peer, ZPackage package)
		{
			string minimumRequiredVersion = package.ReadString();
			string currentVersion = package.ReadString();
			// Checks both directions. The peer's current version must reach the local minimum, and
			// the local current version must reach the peer's minimum. For example, local
			// 0.1.5/0.1.5 against a peer at 0.1.4 fails the first test and disconnects.
			if (Version.Parse(currentVersion) < Version.Parse(MinimumRequiredVersion) || Version.Parse(CurrentVersion) < Version.Parse(minimumRequiredVersion))
			{
				Debug.LogWarning($"Peer has incompatible version of {DisplayName}: version {currentVersion} (minimum {minimumRequiredVersion}), local version {CurrentVersion} (minimum {MinimumRequiredVersion})");
				znet.Disconnect(peer);
			}
			else if (!znet.IsServer())
			{
				IsSourceOfTruth = false;
			}
		}

		[HarmonyPatch(typeof(ZNet), nameof(ZNet.Disconnect))]
		private static class ResetSourceOfTruthPatch
		{
			[UsedImplicitly]
			private static void Postfix(ZNet __instance)
			{
				// On a client, a disconnect makes every instance the source of truth again, so
				// local values apply until the next accepted server.
				if (!__instance.IsServer())
				{
					foreach (ConfigSync configSync in configSyncs)
					{
						configSync.IsSourceOfTruth = true;
					}
				}
			}
		}
	}

	internal class ConfigurationManagerAttributes
	{
		[UsedImplicitly] public bool? ReadOnly = false;
	}
}
