// Stand-in for the BepInEx mod loader: the members this plugin uses, and the loader's start of a plugin.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string guid, string name, string version)
		{
		}
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
	}
}

namespace BepInEx.Configuration
{
	public abstract class ConfigEntryBase
	{
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		/// <summary>Creates each [BepInPlugin] class of the assembly and calls its Awake, as the engine does.</summary>
		public static BaseUnityPlugin[] LoadPlugins(Assembly assembly) =>
			assembly.GetTypes().Where(type => type.IsDefined(typeof(BepInPlugin))).Select(type =>
			{
				var plugin = (BaseUnityPlugin)Activator.CreateInstance(type)!;
				type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(plugin, null);
				return plugin;
			}).ToArray();
	}
}
