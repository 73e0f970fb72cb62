// Stand-in for BepInEx, the mod loader that creates the plug-in inside the game: the plug-in base
// with its logger and its config file (BepInEx/config/<GUID>.cfg under the working folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	public class BepInPlugin : Attribute
	{
		public string GUID, Name, Version;
		public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
	}

	public class BepInDependency : Attribute
	{
		public BepInDependency(string DependencyGUID) { }
	}

	public class BepInProcess : Attribute
	{
		public BepInProcess(string ProcessName) { }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected ManualLogSource Logger { get; }
		protected ConfigFile Config { get; }

		protected BaseUnityPlugin()
		{
			BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
			Logger = new ManualLogSource(info.Name);
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		string sourceName;
		public ManualLogSource(string sourceName) { this.sourceName = sourceName; }
		public void LogInfo(object data) { Console.WriteLine($"[Info   :{sourceName}] {data}"); }
	}
}

namespace BepInEx.Configuration
{
	// Reads "[Section]" headers and "Key = value" lines; a key that is absent keeps its default.
	public class ConfigFile
	{
		Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();

		public ConfigFile(string configPath)
		{
			if (!File.Exists(configPath)) return;
			string section = "";
			foreach (string raw in File.ReadAllLines(configPath))
			{
				string line = raw.Trim();
				int equals = line.IndexOf('=');
				if (line.StartsWith("[")) section = line.Trim('[', ']');
				else if (equals > 0 && !line.StartsWith("#")) values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
			}
		}

		/// <summary>
		/// Bind only reads what the constructor parsed and writes nothing, so a missing .cfg stays
		/// missing, unlike BepInEx, which adds the entry with its default and description to the
		/// file and saves it.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new ConfigEntry<T>
		{
			Value = values.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue
		};
	}

	public class ConfigEntry<T>
	{
		public T Value { get; set; }
	}
}
