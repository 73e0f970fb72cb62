// The start: plays the host's part through the stand-ins in stubs/ (BepInEx, a plug-in that adds
// content, and the game) and takes the P.O.T. through one round.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using REPOAlchemy;
using REPOAlchemy.Development;
using REPOLib.Modules;
using REPOLib.Objects.Sdk;
using UnityEngine;

// As BepInEx: the plug-in on a new GameObject (BepInEx/config/REPOAlchemy.cfg, when present, sets
// its options).
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// As a plug-in that adds content: two valuables, both made ingredients, and a recipe from them
// whose result is an item of its own.
Valuables.RegisterValuable(Prefab("Valuable Frog Leg"));
Valuables.RegisterValuable(Prefab("Valuable Glow Shroom"));
Item potion = ScriptableObject.CreateInstance<Item>();
potion.itemAssetName = "Item Health Potion";
potion.prefab = Prefab("Item Health Potion");
potion.prefab.AddComponent<ItemAttributes>().item = potion;
Items.RegisterItem(potion);

var frogLeg = ScriptableObject.CreateInstance<ExistingValuableIngredientContent>();
frogLeg.valuableName = "Frog Leg";
frogLeg.ingredientID = "frogleg";
frogLeg.useIngredientSpawning = true;
var glowShroom = ScriptableObject.CreateInstance<ExistingValuableIngredientContent>();
glowShroom.valuableName = "Glow Shroom";
glowShroom.ingredientID = "glowshroom";
glowShroom.useIngredientSpawning = true;
var recipe = ScriptableObject.CreateInstance<ExistingItemRecipeContent>();
recipe.itemName = "Health Potion";
recipe.ingredients.AddRange(new[] { "frogleg", "glowshroom" });
recipe.itemPersist = true;
recipe.potScale = 0.5f;
Mod mod = ScriptableObject.CreateInstance<Mod>();
foreach (Content content in new Content[] { frogLeg, glowShroom, recipe }) content.Initialize(mod);

// As the game: REPOLib's registration steps, a new run, a level with tiny volumes.
Valuables.RegisterInitialValuables();
Items.RegisterItems();
new GameObject("Stats Manager").AddComponent<StatsManager>();
Loop.Step(1);
StatsManager.instance.RunStartStats();
for (int i = 0; i < 4; i++)
{
	var volume = new GameObject("Valuable Volume Tiny").AddComponent<ValuableVolume>();
	volume.transform.position = new Vector3(i * 3f, 0, 5);
}
new GameObject("Level Generator").AddComponent<ValuableDirector>().SetupHost();
Loop.Step(1);

// The P.O.T., with one of each ingredient from the level (or brought from elsewhere) in its pot.
GameObject pot = NetworkPrefabs.SpawnNetworkPrefab("Cauldron", new Vector3(0, 0, -5), Quaternion.identity);
Vector3 inPot = pot.GetComponent<PhysGrabCart>().physGrabInCart.transform.position;
Ingredient[] level = GameObject.FindObjectsOfType<Ingredient>();
foreach (string id in recipe.ingredients)
{
	GameObject ingredient = level.FirstOrDefault(i => i.ingredientID == id)?.gameObject ?? NetworkPrefabs.SpawnNetworkPrefab(Tools.ingredients[id], Vector3.zero, Quaternion.identity);
	ingredient.transform.position = inPot;
}
Loop.Step(30);

// Hold the handle and shake until it crafts.
pot.GetComponent<PhysGrabObjectGrabArea>().listOfAllGrabbers.Add(new GameObject("Player").AddComponent<PhysGrabber>());
Rigidbody body = pot.GetComponent<Rigidbody>();
for (int step = 0; step < 200 && !GameObject.FindObjectsOfType<ItemAttributes>().Any(a => a.item == potion); step++)
{
	body.velocity = new Vector3(step % 2 == 0 ? 5 : -5, 0, 0);
	Loop.Step(1);
}

ItemAttributes crafted = GameObject.FindObjectsOfType<ItemAttributes>().FirstOrDefault(a => a.item == potion);
Console.WriteLine(crafted == null ? "Nothing was crafted." :
	$"In the pot: {crafted.gameObject.name}, scale {crafted.transform.localScale.x}; purchased {potion.itemAssetName}: {StatsManager.instance.dictionaryOfDictionaries["itemsPurchased"].GetValueOrDefault(potion.itemAssetName)}");

// A valuable or item prefab as a content plug-in makes one: inactive, grabbable, networked.
static GameObject Prefab(string name)
{
	var prefab = new GameObject(name) { layer = LayerMask.NameToLayer("PhysGrabObject") };
	prefab.SetActive(false);
	prefab.AddComponent<PhotonView>();
	prefab.AddComponent<Rigidbody>();
	prefab.AddComponent<Collider>();
	if (name.StartsWith("Valuable")) prefab.AddComponent<ValuableObject>();
	prefab.AddComponent<PhysGrabObject>();
	return prefab;
}
