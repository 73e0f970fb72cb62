/*
 * Checks what Host's setup left behind and how content registered by name is resolved. It covers
 * the P.O.T. prefab and its network registration, and the price range read from the config file.
 * It also covers Tools' queues being emptied by REPOLib's valuable and item steps, and an item
 * converted to an ingredient keeping its settings.
 */
using System.Collections.Generic;
using System.Linq;
using REPOAlchemy;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

[Collection("plugin")]
public class LoadingTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so Reset runs before every one.
	/// </summary>
	public LoadingTests() { Host.Reset(); }

	// Job 1: BepInEx adds the plug-in to a GameObject; Awake prepares and registers the P.O.T.
	[Fact]
	public void AwakeLoadsTheCauldronFromTheBundleAndPatchesTheGame()
	{
		GameObject prefab = Items.GetItemThatContainsName("Cauldron").prefab;
		Cauldron cauldron = prefab.GetComponent<Cauldron>();
		Assert.Same(Cauldron.instance, cauldron);
		// Four rack slots in this order; other tests index sources 0 to 3.
		Assert.Equal(new[] { "Slot.000", "Slot.001", "Slot.002", "Slot.003" }, cauldron.sources.Select(s => s.gameObject.name));
		Assert.All(new[] { cauldron.openSound, cauldron.closeSound, cauldron.restockSound }, Assert.NotNull);
		// Distinct runs before counting, so eight different clips are needed; a repeated clip
		// would lower the count.
		Assert.Equal(8, cauldron.shakeSounds.Distinct().Count(s => s != null));
		Assert.True(NetworkPrefabs.HasNetworkPrefab("Cauldron"));
		Assert.Same(prefab.transform.Find("ThrustEffect"), prefab.GetComponent<PhysGrabCart>().thrustEffect);
		// StatsManager.Start, patched, added the table.
		Assert.True(StatsManager.instance.dictionaryOfDictionaries.ContainsKey("ingredients"));
	}

	// Job 2: the fixture's config file sets the P.O.T.'s price range.
	[Fact]
	public void SettingsFileSetsThePriceRange()
	{
		Value price = Cauldron.instance.GetComponent<ItemAttributes>().item.value;
		Assert.Equal((1000f, 2000f), (price.valueMin, price.valueMax));
		Assert.NotSame(Plugin.craftedValue, price);
	}

	// Job 3: queued content is resolved by name once REPOLib has registered it, each kind by its
	// own step; storeOnExtract holds only with canStore.
	[Fact]
	public void QueuedContentIsResolvedByItsOwnRegistrationStep()
	{
		// Registered after Host has already run REPOLib's steps, which this test runs again below.
		Valuables.RegisterValuable(Host.Prefab("Valuable Eyeball", true));
		Host.RegisterItem("Item Bandage");
		Tools.RegisterIngredientByItemName("Bandage", "bandage", false, false, true);
		Tools.RegisterIngredientByValuableName("Eyeball", "eyeball", true, true, true, 0.6f, 0.4f);
		Tools.RegisterRecipeByItemName("Bandage", new List<string> { "eyeball" }, null, Color.white);

		// After the valuable step, only the item-named ingredient and the recipe, whose result is
		// an item, are still queued.
		Valuables.RegisterInitialValuables();
		Assert.Equal(new[] { "Bandage" }, Tools.queuedIngredients.Select(q => q.name));
		Assert.Single(Tools.queuedRecipes);
		Items.RegisterItems();
		Assert.Empty(Tools.queuedIngredients);
		Assert.Empty(Tools.queuedRecipes);

		Ingredient eyeball = Valuables.GetValuableThatContainsName("Eyeball").GetComponent<Ingredient>();
		Ingredient bandage = Items.GetItemThatContainsName("Bandage").prefab.GetComponent<Ingredient>();
		// prefabID takes the valuable's prefab name, and the two scale arguments land on potScale
		// and storedScale.
		Assert.Equal(("eyeball", true, 0.6f, 0.4f, "Valuable Eyeball"), (eyeball.ingredientID, eyeball.storeOnExtract, eyeball.potScale, eyeball.storedScale, eyeball.prefabID));
		Assert.False(bandage.storeOnExtract);
		Assert.Equal((true, true, false, false), (Tools.spawnableIngredients.Contains("eyeball"), Tools.storeableIngredients.Contains("eyeball"), Tools.spawnableIngredients.Contains("bandage"), Tools.storeableIngredients.Contains("bandage")));
		// The recipe just registered is the last one in the list.
		Cauldron.Recipe recipe = Cauldron.recipes.Last();
		Assert.Equal(("Item Bandage", true), (recipe.result, recipe.isIngredient));
		Assert.True(NetworkPrefabs.HasNetworkPrefab("Item Bandage"));
	}

	[Fact]
	public void ConvertToIngredientKeepsTheItemSettings()
	{
		var item = new GameObject("Crafted").AddComponent<AlchemyItem>();
		(item.prefabID, item.color, item.potScale, item.itemPersistent, item.spawnAsValuable) = ("Crafted", Color.magenta, 0.3f, true, false);
		Ingredient ingredient = Ingredient.ConvertToIngredient(item);
		// The AlchemyItem lookup on the same object now returns the new Ingredient.
		Assert.Same(ingredient, item.gameObject.GetComponent<AlchemyItem>());
		Assert.Equal(("Crafted", Color.magenta, 0.3f, true, false), (ingredient.prefabID, ingredient.color, ingredient.potScale, ingredient.itemPersistent, ingredient.spawnAsValuable));
	}
}
