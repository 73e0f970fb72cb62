using System.IO;
using REPOAlchemy;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("plugin")]
public class PluginCollection : ICollectionFixture<Host> { }

// Plays the host once for all tests: the config file, BepInEx adding the plug-in, and the
// game's StatsManager starting.
public class Host
{
	public Host()
	{
		Directory.CreateDirectory("BepInEx/config");
		File.WriteAllText("BepInEx/config/REPOAlchemy.cfg", "[Cauldron]\nCauldron Min Price = 1000\nCauldron Max Price = 2000\n");
		new GameObject("BepInEx").AddComponent<Plugin>();
		new GameObject("StatsManager").AddComponent<StatsManager>();
		Loop.Step(1);
	}
}
