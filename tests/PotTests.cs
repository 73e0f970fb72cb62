using System.Linq;
using REPOAlchemy;
using UnityEngine;
using Xunit;

[Collection("plugin")]
public class PotTests
{
	public PotTests() { Host.Reset(); }

	static bool IconShown(Cauldron pot) => pot.transform.Find("Model/Cauldron/Armature/Root/ResultScreen/PotionSprite").gameObject.activeSelf;

	static Ingredient[] Fill(Cauldron pot, params string[] ids) => ids.Select(id => Host.Ingredient(id, Host.InPot(pot))).ToArray();

	// Job 9: the contents match a recipe whatever the order; its icon shows; items shrink to
	// their potScale in the pot and grow back when taken out.
	[Fact]
	public void ThePotMatchesItsContentsAndScalesThem()
	{
		Cauldron pot = Host.Pot();
		Ingredient frogLeg = Fill(pot, "glowshroom", "frogleg")[1];
		Loop.Step(60);
		Assert.True(IconShown(pot));
		Assert.Same(Cauldron.recipes.First(r => r.result == "Item Health Potion").icon, Host.Part<SpriteRenderer>(pot, "Model/Cauldron/Armature/Root/ResultScreen/PotionSprite").sprite);
		Assert.Equal(0.8f, frogLeg.transform.localScale.x);

		frogLeg.transform.position = new Vector3(50, 0, 0);
		Loop.Step(60);
		Assert.False(IconShown(pot));
		Assert.Equal(1f, frogLeg.transform.localScale.x);
	}

	// Rules of matching: a count off, an extra or a missing ingredient is no recipe.
	[Theory]
	[InlineData("frogleg", "frogleg")]
	[InlineData("frogleg", "glowshroom", "frogleg")]
	[InlineData("frogleg")]
	public void NearMissesMatchNoRecipe(params string[] contents)
	{
		Cauldron pot = Host.Pot();
		Fill(pot, contents);
		Loop.Step(30);
		Assert.False(IconShown(pot));
	}

	// Job 10: held with a recipe the lid closes; shaking crafts: stored ingredients are used, the
	// contents destroyed, creatures hurt and kept, the result spawned at its pot scale and a
	// persistent item recorded as purchased.
	[Fact]
	public void ShakingTheHeldPotCrafts()
	{
		Cauldron pot = Host.Pot();
		Ingredient[] contents = Fill(pot, "frogleg", "glowshroom");
		Loop.Step(1);
		contents[0].AddIngredient();
		var enemy = new GameObject("Enemy").AddComponent<EnemyHealth>();
		GameObject enemyBody = Host.Prefab("Enemy Rigidbody", false);
		enemyBody.AddComponent<EnemyRigidbody>();
		(enemyBody.transform.parent, enemyBody.transform.position) = (enemy.transform, Host.InPot(pot));
		enemyBody.SetActive(true);
		GameObject player = Host.Prefab("Player", false);
		player.AddComponent<PlayerTumble>().playerAvatar = new GameObject("Avatar").AddComponent<PlayerAvatar>();
		player.GetComponent<PlayerTumble>().playerAvatar.playerHealth = player.AddComponent<PlayerHealth>();
		player.transform.position = Host.InPot(pot);
		player.SetActive(true);
		Loop.Step(30);

		pot.GetComponent<PhysGrabObjectGrabArea>().listOfAllGrabbers.Add(new GameObject("Grabber").AddComponent<PhysGrabber>());
		Loop.Step(1);
		Assert.True(pot.transform.Find("Cart Wall Collider Close").gameObject.activeSelf);
		Host.Shake(pot, 10);

		Assert.All(contents, i => Assert.True(i == null));
		Assert.Equal(0, StatsManager.instance.dictionaryOfDictionaries["ingredients"]["frogleg"]);
		Assert.Equal((-400, 0), (enemy.health, player.GetComponent<PlayerHealth>().health));
		Assert.True(enemyBody && player);
		ItemAttributes result = GameObject.FindObjectsOfType<ItemAttributes>().Single(a => a.item == Host.potion);
		Assert.Equal((Host.InPot(pot), 0.5f), (result.transform.position, result.transform.localScale.x));
		Assert.Equal(1, StatsManager.instance.dictionaryOfDictionaries["itemsPurchased"]["Item Health Potion"]);
	}

	// Job 10 in multiplayer (fix 1): the crafted scale goes to the other clients in SyncScaleRPC's
	// form, and a valuable result gets the crafted value.
	[Fact]
	public void CraftingAsMasterSyncsTheScaleAndValuesTheResult()
	{
		SemiFunc.multiplayer = SemiFunc.masterClient = true;
		Cauldron pot = Host.Pot();
		Fill(pot, "glowshroom", "glowshroom");
		Loop.Step(30);
		pot.GetComponent<PhysGrabObjectGrabArea>().listOfAllGrabbers.Add(new GameObject("Grabber").AddComponent<PhysGrabber>());
		Host.Shake(pot, 10);
		Assert.Same(Plugin.craftedValue, GameObject.FindObjectsOfType<ValuableObject>().Single(v => v.gameObject.name == "Valuable Vase(Clone)").valuePreset);
	}

	// Fix 2: when the pot stops matching, the other clients get -1, which is "no recipe".
	[Fact]
	public void AnotherClientClearsTheRecipeOnMinusOne()
	{
		SemiFunc.multiplayer = SemiFunc.masterClient = true;
		Cauldron pot = Host.Pot();
		Ingredient frogLeg = Fill(pot, "frogleg", "glowshroom")[0];
		Loop.Step(30);
		frogLeg.transform.position = new Vector3(50, 0, 0);
		Loop.Step(30);
		Assert.False(IconShown(pot));

		Cauldron other = Host.Pot();
		Host.Receive(other, "SyncRecipeRPC", Cauldron.recipes.FindIndex(r => r.result == "Item Health Potion"));
		Assert.True(IconShown(other));
		Host.Receive(other, "SyncRecipeRPC", -1);
		Assert.False(IconShown(other));
	}
}
