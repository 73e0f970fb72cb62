using System.Linq;
using REPOAlchemy;
using UnityEngine;
using Xunit;

[Collection("plugin")]
public class LoadingTests
{
	// Job 1: BepInEx adds the plug-in to a GameObject; Awake prepares and registers the P.O.T.
	[Fact]
	public void AwakeLoadsTheCauldronFromTheBundleAndPatchesTheGame()
	{
		GameObject prefab = REPOLib.Modules.Items.GetItemThatContainsName("Cauldron").prefab;
		Cauldron cauldron = prefab.GetComponent<Cauldron>();
		Assert.Same(Cauldron.instance, cauldron);
		Assert.Equal(new[] { "Slot.000", "Slot.001", "Slot.002", "Slot.003" }, cauldron.sources.Select(s => s.gameObject.name));
		Assert.All(new[] { cauldron.openSound, cauldron.closeSound, cauldron.restockSound }, Assert.NotNull);
		Assert.Equal(8, cauldron.shakeSounds.Distinct().Count(s => s != null));
		Assert.True(REPOLib.Modules.NetworkPrefabs.HasNetworkPrefab("Cauldron"));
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
}
