// Stand-in for the BepInEx loader (BepInEx.dll): plug-in attributes and base class, the chainloader's part
// (each [BepInPlugin] type in the assemblies it is given is registered under its GUID and added to one
// GameObject), the config path, config entries and log sources writing to the console.
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = new System.Version(Version);
		}
		public string GUID { get; }
		public string Name { get; }
		/// <summary>Settable, so that a host can stand in for another release of a plug-in.</summary>
		public System.Version Version { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInProcess : Attribute
	{
		public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
		public string ProcessName { get; }
	}

	public class PluginInfo
	{
		public BepInPlugin Metadata { get; internal set; }
		public BaseUnityPlugin Instance { get; internal set; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			Info = Bootstrap.Chainloader.PluginInfos.Values.First(info => info.Metadata.GUID == GetType().GetCustomAttribute<BepInPlugin>().GUID);
			Logger = Logging.Logger.CreateLogSource(Info.Metadata.Name);
		}
		public PluginInfo Info { get; }
		protected ManualLogSource Logger { get; }
	}

	public static class Paths
	{
		public static string ConfigPath { get; set; } = "BepInEx/config";
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
		public static List<string> DependencyErrors { get; } = new List<string>();
		private static GameObject manager;

		/// <summary>Loads the plug-ins of the assemblies in the order given.</summary>
		public static void Start(IEnumerable<Assembly> assemblies)
		{
			manager = manager ?? new GameObject("BepInEx_Manager");
			foreach (var type in assemblies.SelectMany(assembly => assembly.GetTypes()).Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract))
			{
				var metadata = type.GetCustomAttribute<BepInPlugin>();
				if (metadata == null) continue;
				var info = PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
				info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
			}
		}
	}
}

namespace BepInEx.Configuration
{
	public class ConfigEntry<T>
	{
		public ConfigEntry(T value) { Value = value; }
		public T Value { get; set; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		public ManualLogSource(string sourceName) { SourceName = sourceName; }
		public string SourceName { get; }
		public void LogInfo(object data) => Log("Info", data);
		public void LogWarning(object data) => Log("Warning", data);
		public void LogError(object data) => Log("Error", data);
		private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
	}

	public static class Logger
	{
		public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
	}
}
