/*
 * Builds one shared game-like environment for every test class, plus helpers to spawn and inspect
 * objects in it. The constructor writes the config file, adds the Plugin, registers prefabs and
 * ingredient and recipe content, and runs REPOLib's valuable and item steps. It then creates the
 * level singletons and snapshots every active object into kept. Reset uses that snapshot to
 * destroy later root objects and restore the settings, flags and stat tables.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using REPOAlchemy;
using REPOAlchemy.Development;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every class marked with this collection shares one Host, built once; with parallelization off,
/// those tests run one at a time on the same static state.
/// </summary>
[CollectionDefinition("plugin")]
public class PluginCollection : ICollectionFixture<Host> { }

// Plays the host once for all tests, as the program joins the plug-in: the config file, BepInEx
// adding the plug-in, a content plug-in's valuables, item and SDK assets, REPOLib's registration
// steps and the game's level objects.
public class Host
{
	public static Item potion, grenade;
	/// <summary>
	/// FindObjectsOfType skips inactive objects both here and in Reset, so inactive prefabs are
	/// neither kept nor destroyed.
	/// </summary>
	static HashSet<GameObject> kept;

	public Host()
	{
		Directory.CreateDirectory("BepInEx/config");
		// Written before the Plugin is added, so its settings read this 1000 to 2000 price range
		// rather than their defaults.
		File.WriteAllText("BepInEx/config/REPOAlchemy.cfg", "[Cauldron]\nCauldron Min Price = 1000\nCauldron Max Price = 2000\n");
		// Adding the component to an active object runs its Awake at once, as BepInEx does on
		// load.
		new GameObject("BepInEx").AddComponent<Plugin>();

		Valuables.RegisterValuable(Prefab("Valuable Frog Leg", true));
		Valuables.RegisterValuable(Prefab("Valuable Glow Shroom", true));
		Valuables.RegisterValuable(Prefab("Valuable Vase", true));
		potion = RegisterItem("Item Health Potion");
		grenade = RegisterItem("Item Grenade");
		var frogLeg = ScriptableObject.CreateInstance<ExistingValuableIngredientContent>();
		(frogLeg.valuableName, frogLeg.ingredientID, frogLeg.canStore, frogLeg.useIngredientSpawning, frogLeg.storeOnExtract, frogLeg.potScale) = ("Frog Leg", "frogleg", true, true, true, 0.8f);
		// Unlike frogLeg, canStore is not set here, and the extraction test expects glow shroom
		// not to be counted despite storeOnExtract.
		var glowShroom = ScriptableObject.CreateInstance<ExistingValuableIngredientContent>();
		(glowShroom.valuableName, glowShroom.ingredientID, glowShroom.useIngredientSpawning, glowShroom.storeOnExtract) = ("Glow Shroom", "glowshroom", true, true);
		var grenadeIngredient = ScriptableObject.CreateInstance<ExistingItemIngredientContent>();
		(grenadeIngredient.itemName, grenadeIngredient.ingredientID, grenadeIngredient.canStore, grenadeIngredient.storedScale) = ("Grenade", "grenade", true, 0.5f);
		var healthPotion = ScriptableObject.CreateInstance<ExistingItemRecipeContent>();
		(healthPotion.itemName, healthPotion.itemPersist, healthPotion.potScale, healthPotion.recipeIcon) = ("Health Potion", true, 0.5f, new Sprite());
		healthPotion.ingredients.AddRange(new[] { "frogleg", "glowshroom" });
		// Content is initialized before the registration steps below; as LoadingTests shows,
		// content named by valuable or item waits in Tools' queues until those steps run.
		frogLeg.Initialize(null);
		glowShroom.Initialize(null);
		grenadeIngredient.Initialize(null);
		healthPotion.Initialize(null);
		// Two glow shrooms make a Vase, the valuable result crafted in the multiplayer pot test.
		Tools.RegisterRecipeByValuableName("Vase", new List<string> { "glowshroom", "glowshroom" }, null, Color.white);
		Valuables.RegisterInitialValuables();
		Items.RegisterItems();

		new GameObject("Stats Manager").AddComponent<StatsManager>();
		new GameObject("Map").AddComponent<Map>();
		new GameObject("Valuable Discover").AddComponent<ValuableDiscover>();
		new GameObject("Round Director").AddComponent<RoundDirector>();
		// Taken after the singletons exist, so they survive every Reset.
		kept = new HashSet<GameObject>(GameObject.FindObjectsOfType<Transform>().Select(t => t.gameObject));
		// One step lets the new components start; StatsManager's patched Start adds the
		// "ingredients" table that Reset clears.
		Loop.Step(1);
	}

	// Each test starts on an empty level: objects made since are destroyed, settings and counts reset.
	public static void Reset()
	{
		// Only root objects are destroyed, their children going with them; Object.Destroy takes
		// effect at the end of the frame.
		foreach (Transform t in GameObject.FindObjectsOfType<Transform>()) if (t.parent == null && !kept.Contains(t.gameObject)) Object.Destroy(t.gameObject);
		SemiFunc.multiplayer = SemiFunc.masterClient = SemiFunc.shop = SemiFunc.arena = false;
		(Plugin.unlimitedIngredients.Value, Plugin.maxIngredientsTransferred.Value, Plugin.startWithCauldron.Value) = (false, 2, true);
		(Plugin.ingredientSpawnsMin.Value, Plugin.ingredientSpawnsMax.Value) = (1, 4);
		// Cleared rather than removed, so the keys stay for the next test.
		StatsManager.instance.dictionaryOfDictionaries["ingredients"].Clear();
		StatsManager.instance.dictionaryOfDictionaries["itemsPurchased"].Clear();
	}

	public static GameObject Prefab(string name, bool valuable)
	{
		var prefab = new GameObject(name) { layer = LayerMask.NameToLayer("PhysGrabObject") };
		// Deactivated before components are added, so none of their Awake methods run on the
		// template.
		prefab.SetActive(false);
		prefab.AddComponent<PhotonView>();
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<Collider>();
		prefab.AddComponent<PhysGrabObject>();
		if (valuable) prefab.AddComponent<ValuableObject>();
		return prefab;
	}

	public static Item RegisterItem(string name)
	{
		Item item = ScriptableObject.CreateInstance<Item>();
		(item.itemAssetName, item.prefab) = (name, Prefab(name, false));
		// The back-reference lets tests find a spawned result by comparing ItemAttributes.item
		// with potion.
		item.prefab.AddComponent<ItemAttributes>().item = item;
		Items.RegisterItem(item);
		return item;
	}

	public static T Spawn<T>(string prefabId, Vector3 position) where T : Component =>
		NetworkPrefabs.SpawnNetworkPrefab(prefabId, position, Quaternion.identity).GetComponent<T>();

	public static Ingredient Ingredient(string id, Vector3 position) => Spawn<Ingredient>(Tools.ingredients[id], position);

	// A P.O.T. as the shop or a new run spawns it, started.
	public static Cauldron Pot()
	{
		Cauldron pot = Spawn<Cauldron>("Cauldron", Vector3.zero);
		Loop.Step(1);
		return pot;
	}

	public static Vector3 InPot(Cauldron pot) => pot.GetComponent<PhysGrabCart>().physGrabInCart.transform.position;

	public static T Part<T>(Cauldron pot, string path) => pot.transform.Find(path).GetComponent<T>();

	// A rack slot's object, as the ObjectSource holds it.
	public static string OnRack(Cauldron pot, int slot) => pot.sources[slot].obj == null ? null : ((Ingredient)pot.sources[slot].obj).ingredientID;

	// Shakes the held pot: the Rigidbody's velocity alternates while the loop steps.
	public static void Shake(Cauldron pot, int steps)
	{
		for (int i = 0; i < steps; i++)
		{
			// Velocity flips every step, 5 on even steps and -5 on odd ones, so ten steps give
			// five swings each way.
			pot.GetComponent<Rigidbody>().velocity = new Vector3(i % 2 == 0 ? 5 : -5, 0, 0);
			Loop.Step(1);
		}
	}

	// What another client's PhotonView does with an RPC: call the [PunRPC] method by name.
	public static void Receive(Component target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
}
