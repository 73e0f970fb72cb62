using System.Linq;
using REPOAlchemy;
using UnityEngine;
using Xunit;

[Collection("plugin")]
public class LevelTests
{
	public LevelTests() { Host.Reset(); }

	static int Count(string id) => StatsManager.instance.dictionaryOfDictionaries["ingredients"].TryGetValue(id, out int n) ? n : -99;

	// Job 4: an ingredient gets its count in the "ingredients" table when it starts.
	[Fact]
	public void AnIngredientGetsItsCountWhenItStarts()
	{
		Host.Ingredient("frogleg", new Vector3(50, 0, 0));
		Assert.Equal(-99, Count("frogleg"));
		Loop.Step(1);
		Assert.Equal(0, Count("frogleg"));
	}

	// Job 5: a new run records the P.O.T. as purchased, unless the setting is off.
	[Fact]
	public void ANewRunStartsWithThePotUnlessTheSettingIsOff()
	{
		var purchased = StatsManager.instance.dictionaryOfDictionaries["itemsPurchased"];
		StatsManager.instance.RunStartStats();
		Assert.Equal(1, purchased["Item Cauldron"]);
		Plugin.startWithCauldron.Value = false;
		StatsManager.instance.RunStartStats();
		Assert.Empty(purchased);
	}

	static ValuableVolume Volume(ValuableVolume.Type type, float x)
	{
		var volume = new GameObject("Volume").AddComponent<ValuableVolume>();
		(volume.VolumeType, volume.transform.position) = (type, new Vector3(x, 0, 20));
		return volume;
	}

	// Job 6: as many as the settings ask, in free Tiny volumes only (occupied ones skipped);
	// none when max is 0 or less.
	[Fact]
	public void IngredientsSpawnInFreeTinyVolumesOnly()
	{
		Vector3[] free = { Volume(ValuableVolume.Type.Tiny, 0).transform.position, Volume(ValuableVolume.Type.Tiny, 2).transform.position };
		Volume(ValuableVolume.Type.Small, 6);
		Host.Spawn<Transform>("Valuable Vase", Volume(ValuableVolume.Type.Tiny, 8).transform.position);
		var director = new GameObject("Level Generator").AddComponent<ValuableDirector>();
		(Plugin.ingredientSpawnsMin.Value, Plugin.ingredientSpawnsMax.Value) = (1, 1);
		director.SetupHost();
		Assert.Single(GameObject.FindObjectsOfType<Ingredient>());
		(Plugin.ingredientSpawnsMin.Value, Plugin.ingredientSpawnsMax.Value) = (3, 3);
		director.SetupHost();
		Ingredient[] spawned = GameObject.FindObjectsOfType<Ingredient>();
		Assert.Equal(free, spawned.Select(i => i.transform.position).OrderBy(p => p.x));

		Plugin.ingredientSpawnsMax.Value = 0;
		director.SetupHost();
		Assert.Equal(2, GameObject.FindObjectsOfType<Ingredient>().Length);
	}

	// Job 7: an ingredient shows its own discover graphic and a custom map icon; another
	// valuable keeps the normal map entry.
	[Fact]
	public void DiscoveringAnIngredientShowsItsGraphicAndMapIcon()
	{
		ValuableObject frogLeg = Host.Spawn<ValuableObject>("Valuable Frog Leg", new Vector3(50, 0, 0));
		ValuableObject vase = Host.Spawn<ValuableObject>("Valuable Vase", new Vector3(52, 0, 0));
		frogLeg.Discover(ValuableDiscoverGraphic.State.Discover);
		vase.Discover(ValuableDiscoverGraphic.State.Discover);

		Assert.Contains((frogLeg.GetComponent<PhysGrabObject>(), Plugin.ingredientDiscoverState), ValuableDiscover.instance.graphics);
		Assert.DoesNotContain(ValuableDiscover.instance.graphics, g => g.target == vase.GetComponent<PhysGrabObject>() && g.state == Plugin.ingredientDiscoverState);
		Assert.Contains(vase, Map.instance.valuables);
		Assert.DoesNotContain(frogLeg, Map.instance.valuables);
		Assert.Same(Plugin.mapIcon, frogLeg.GetComponent<MapCustom>().sprite);
		Assert.Null(vase.GetComponent<MapCustom>());
	}

	// Job 8: extracting an ingredient with storeOnExtract counts it into storage; one without
	// doesn't.
	[Fact]
	public void ExtractingStoresOnlyStoreOnExtractIngredients()
	{
		Ingredient frogLeg = Host.Ingredient("frogleg", new Vector3(50, 0, 0));
		Ingredient glowShroom = Host.Ingredient("glowshroom", new Vector3(52, 0, 0));
		Loop.Step(1);
		RoundDirector.instance.dollarHaulList.AddRange(new[] { frogLeg.gameObject, glowShroom.gameObject });
		var extraction = new GameObject("Extraction Point").AddComponent<ExtractionPoint>();
		extraction.DestroyTheFirstPhysObjectsInHaulList();
		extraction.DestroyTheFirstPhysObjectsInHaulList();
		Assert.Equal((1, 0), (Count("frogleg"), Count("glowshroom")));
	}
}
