using System.Collections.Generic;
using System.Linq;
using REPOAlchemy;
using UnityEngine;
using Xunit;

[Collection("plugin")]
public class StorageTests
{
	public StorageTests() { Host.Reset(); }

	static Dictionary<string, int> Counts => StatsManager.instance.dictionaryOfDictionaries["ingredients"];

	static SpriteRenderer Indicator(Cauldron pot, string path) => Host.Part<SpriteRenderer>(pot, "Model/Cauldron/Armature/Root/RackFlap/Racks/" + path);

	static Vector3 Funnel(Cauldron pot) => pot.transform.Find("InFunnel").position;

	// Job 11 (fix 4): the funnel takes a storable item ingredient in, and the rack restocks it
	// and hands it back to physics; an ingredient that can't be stored stays.
	[Fact]
	public void TheFunnelStoresAnItemIngredientOntoTheRack()
	{
		Cauldron pot = Host.Pot();
		Host.Spawn<Transform>("Item Grenade", Funnel(pot));
		Ingredient glowShroom = Host.Ingredient("glowshroom", Funnel(pot));
		Loop.Step(60);
		Assert.Equal(1, Counts["grenade"]);
		Assert.Equal("grenade", Host.OnRack(pot, 0));
		Assert.True(pot.sources[0].obj.GetComponent<Rigidbody>().detectCollisions);
		Assert.Equal(0.5f, pot.sources[0].obj.transform.localScale.x);
		Assert.True(glowShroom && glowShroom.transform.localScale.x == 1f);
	}

	// Job 11 (fix 3): saved counts carry over up to Max Ingredients Transferred; the rack shows
	// the spare stock; grabbing a rack item takes one out.
	[Fact]
	public void SavedStockIsCappedRestockedAndTakenByGrabbing()
	{
		Plugin.maxIngredientsTransferred.Value = 3;
		Counts["frogleg"] = 5;
		Cauldron pot = Host.Pot();
		Assert.Equal(3, Counts["frogleg"]);
		Loop.Step(50);
		Assert.Equal("frogleg", Host.OnRack(pot, 0));
		Assert.Equal(new Color(1, 0.55f, 0, 1), Indicator(pot, "RackLeft/Indicator.000").color);

		AlchemyItem taken = pot.sources[0].obj;
		taken.GetComponent<PhysGrabObject>().grabbed = true;
		Loop.Step(50);
		Assert.Null(taken.transform.parent);
		Assert.Equal("frogleg", Host.OnRack(pot, 0));
		Assert.NotSame(taken, pot.sources[0].obj);
		Assert.True(Indicator(pot, "RackLeft/Indicator.000").gameObject.activeSelf);
		for (int left = 2; left > 0; left--)
		{
			pot.sources[0].obj.GetComponent<PhysGrabObject>().grabbed = true;
			Loop.Step(50);
		}
		Assert.Null(Host.OnRack(pot, 0));
	}

	// Job 11: the toggle pages through more than four kinds and wraps; equipping clears the racks
	// and unequipping restocks them.
	[Fact]
	public void TheRacksPageAndClearWhileEquipped()
	{
		foreach (string id in new[] { "herb1", "herb2", "herb3" })
		{
			if (!Tools.ingredients.ContainsKey(id))
			{
				GameObject prefab = Host.Prefab("Valuable " + id, true);
				prefab.AddComponent<Ingredient>().ingredientID = id;
				Tools.RegisterIngredient(prefab.GetComponent<Ingredient>(), false);
			}
		}
		foreach (string id in new[] { "frogleg", "grenade", "herb1", "herb2", "herb3" }) Counts[id] = 1;
		Cauldron pot = Host.Pot();
		Loop.Step(50);
		Assert.Equal(new[] { "frogleg", "grenade", "herb1", "herb2" }, Enumerable.Range(0, 4).Select(i => Host.OnRack(pot, i)));

		ItemToggle toggle = pot.GetComponent<ItemToggle>();
		toggle.toggleState = true;
		Loop.Step(50);
		Assert.Equal(new[] { "herb3", null, null, null }, Enumerable.Range(0, 4).Select(i => Host.OnRack(pot, i)));
		toggle.toggleState = false;
		Loop.Step(50);
		Assert.Equal("frogleg", Host.OnRack(pot, 0));

		pot.GetComponent<ItemEquippable>().isEquipped = true;
		Loop.Step(1);
		Assert.All(Enumerable.Range(0, 4), i => Assert.Null(Host.OnRack(pot, i)));
		pot.GetComponent<ItemEquippable>().isEquipped = false;
		Loop.Step(50);
		Assert.Equal("frogleg", Host.OnRack(pot, 0));
	}

	// Job 11: with the cheat (as in the shop or the arena) stock is unlimited: taking never
	// empties it and storing never raises it out of the unlimited mark.
	[Fact]
	public void StockIsUnlimitedWithTheCheat()
	{
		Plugin.unlimitedIngredients.Value = true;
		Cauldron pot = Host.Pot();
		Loop.Step(50);
		Assert.Equal("frogleg", Host.OnRack(pot, 0));
		Assert.Equal(new Color(0.95f, 0.23f, 1, 1), Indicator(pot, "RackLeft/Indicator.000").color);
		Host.Ingredient("frogleg", Funnel(pot));
		Loop.Step(60);
		Assert.Equal("frogleg", Host.OnRack(pot, 0));
		for (int grabs = 0; grabs < 2; grabs++)
		{
			pot.sources[0].obj.GetComponent<PhysGrabObject>().grabbed = true;
			Loop.Step(60);
		}
		Assert.Equal("frogleg", Host.OnRack(pot, 0));
	}

	// Rules of the indicator: none hidden, spare orange, unlimited purple, at the maximum red.
	[Fact]
	public void IndicatorColours()
	{
		Cauldron pot = Host.Pot();
		pot.SetIndicatorRPC(0, 0, 2);
		pot.SetIndicatorRPC(1, 1, 2);
		pot.SetIndicatorRPC(2, -2, 2);
		pot.SetIndicatorRPC(3, 2, 2);
		Assert.False(Indicator(pot, "RackLeft/Indicator.000").gameObject.activeSelf);
		Assert.Equal(new Color(1, 0.55f, 0, 1), Indicator(pot, "Indicator.001").color);
		Assert.Equal(new Color(0.95f, 0.23f, 1, 1), Indicator(pot, "Indicator.002").color);
		Assert.Equal(new Color(0.8f, 0, 0, 1), Indicator(pot, "RackRight/Indicator.003").color);
	}

	// Rules of the stored count: counted once, used only for stored objects and never in the shop.
	[Fact]
	public void OnlyStoredIngredientsAreUsedAndNeverInTheShop()
	{
		Ingredient stored = Host.Ingredient("frogleg", new Vector3(50, 0, 0));
		Ingredient found = Host.Ingredient("frogleg", new Vector3(52, 0, 0));
		Loop.Step(1);
		stored.AddIngredient();
		stored.AddIngredient();
		Assert.Equal(1, Counts["frogleg"]);
		found.UseIngredient();
		SemiFunc.shop = true;
		stored.UseIngredient();
		Assert.Equal(1, Counts["frogleg"]);
		SemiFunc.shop = false;
		stored.UseIngredient();
		Assert.Equal(0, Counts["frogleg"]);
	}
}
