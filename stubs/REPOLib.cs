// Stand-in for REPOLib, the library through which mods add network prefabs, items and valuables
// to REPO, and its SDK content base classes. Registering keeps the prefabs and assets by name;
// RegisterItems and RegisterInitialValuables are the steps the host runs once mods have
// registered (src/ hooks them), here with nothing left to do.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace REPOLib.Modules
{
	public static class NetworkPrefabs
	{
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		// A name that is already registered keeps its first prefab.
		public static void RegisterNetworkPrefab(GameObject prefab) { prefabs.TryAdd(prefab.name, prefab); }

		public static bool HasNetworkPrefab(string prefabId) => prefabs.ContainsKey(prefabId);

		public static GameObject SpawnNetworkPrefab(string prefabId, Vector3 position, Quaternion rotation)
		{
			if (!prefabs.TryGetValue(prefabId, out GameObject prefab)) return null;
			GameObject spawned = Object.Instantiate(prefab, position, rotation);
			spawned.SetActive(true);
			return spawned;
		}
	}

	public static class Items
	{
		static List<Item> items = new List<Item>();

		public static void RegisterItem(Item item)
		{
			items.Add(item);
			NetworkPrefabs.RegisterNetworkPrefab(item.prefab);
		}

		public static Item GetItemThatContainsName(string name) => items.FirstOrDefault(i => i.itemAssetName.Contains(name));

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterItems() { }
	}

	public static class Valuables
	{
		static List<ValuableObject> valuables = new List<ValuableObject>();

		public static void RegisterValuable(GameObject prefab)
		{
			valuables.Add(prefab.GetComponent<ValuableObject>());
			NetworkPrefabs.RegisterNetworkPrefab(prefab);
		}

		public static ValuableObject GetValuableThatContainsName(string name) => valuables.FirstOrDefault(v => v.gameObject.name.Contains(name));

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterInitialValuables() { }
	}
}

namespace REPOLib.Objects.Sdk
{
	public abstract class Content : ScriptableObject
	{
		public abstract string Name { get; }
		public abstract void Initialize(Mod mod);
	}

	public class Mod : ScriptableObject { }
}
