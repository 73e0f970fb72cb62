/*
 * Runs a shake-to-craft cauldron on a grabbable cart, with all game logic on the master client or
 * in singleplayer and other clients mirroring it through Photon RPCs. Twice a second the master
 * scans the cart volume, counts the ingredient IDs inside and picks the first recipe whose
 * multiset matches. The lid stays open unless a recipe matches and someone holds the handle. While
 * the lid is open, ingredients dropped in the funnel shrink and are added to an inventory. While
 * it is closed, changes in velocity build up shake until the recipe is crafted. The inventory is
 * paged across the object sources, which TryRestock refills and labels with count indicators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using REPOLib;
using REPOLib.Modules;
using Photon.Pun;

namespace REPOAlchemy
{
	public class Cauldron: MonoBehaviour
	{
		public static Cauldron instance;
		/// <summary>
		/// Shared by every cauldron; recipes sync by index, so the list must be in the same order
		/// on all clients.
		/// </summary>
		public static List<Recipe> recipes = new List<Recipe>();
		/// <summary>
		/// Velocity from the previous physics step; its difference from the current velocity is the
		/// shake added per step.
		/// </summary>
		private Vector3 oldVel = Vector3.zero;
		private float shakeAmount = 0f;
		/// <summary>
		/// Shake lost per second; at a 0.02 s step that is 0.4 per step, and crafting happens when
		/// shakeAmount reaches shakeMax.
		/// </summary>
		private float shakeDecay = 20f;
		private float shakeMax = 70f;
		/// <summary>
		/// True while any Restock coroutine runs; restockStacks counts overlapping runs so only the
		/// last one clears it.
		/// </summary>
		private bool restocking = false;
		/// <summary>
		/// Seconds the lid has stayed open; source objects only collide after 0.7 s.
		/// </summary>
		private float lidOpenDuration = 0f;
		private List<string> sourceIDs = new List<string>();
		private int inventoryPage = 0;
		/// <summary>
		/// Stored count per ingredient ID; a negative count means unlimited.
		/// </summary>
		private Dictionary<string, int> inventory = new Dictionary<string, int>();
		/// <summary>
		/// Insertion order of the inventory keys, used to lay ingredients out across the source
		/// pages.
		/// </summary>
		private List<string> inventoryOrder = new List<string>();
		public List<ObjectSource> sources = new List<ObjectSource>();
		private List<AlchemyItem> itemsInPot = new List<AlchemyItem>();
		private float checkCooldown = 0;
		private Rigidbody rb;
		private PhysGrabObjectGrabArea handle;
		private Animator animator;
		private PhotonView photon;
		private bool oldEquipped = false;
		private bool oldState = false;
		private Transform shakeIndicator;
		private SpriteRenderer spriteRenderer;
		private List<SpriteRenderer> indicators;
		private ItemEquippable equippable;
		private List<Ingredient> funneledIngredients = new List<Ingredient>();
		private float finishLightPower = 0;
		private float shakeSoundCooldown = 0;
		private int restockStacks = 0;
		/// <summary>
		/// A default Recipe has a null result, which every check here reads as no matching recipe.
		/// </summary>
		private Recipe activeRecipe;
		/// <summary>
		/// Last lid state applied, so open and close effects only fire on a change.
		/// </summary>
		private bool lidOpen;

		public AudioClip openSound;
		public AudioClip closeSound;
		public AudioClip restockSound;
		public List<AudioClip> shakeSounds;

		public struct Recipe
		{
			public Color color;
			public List<string> ingredients;
			public string result;
			public Sprite icon;
			public bool isIngredient;

			public Recipe(List<string> Ingredients, string Result, Sprite Icon, Color Col, bool isIngredient)
			{
				ingredients = Ingredients;
				result = Result;
				icon = Icon;
				color = Col;
				this.isIngredient = isIngredient;
			}
		}

		/// <summary>
		/// Index i of indicators belongs to sources[i] in CheckIndicators, so the sources list must
		/// not be longer than the four indicators.
		/// </summary>
		private void Start()
		{
			Transform racks = transform.Find("Model/Cauldron/Armature/Root/RackFlap/Racks");
			indicators = new List<SpriteRenderer>()
			{
				racks.Find("RackLeft/Indicator.000").GetComponent<SpriteRenderer>(),
				racks.Find("Indicator.001").GetComponent<SpriteRenderer>(),
				racks.Find("Indicator.002").GetComponent<SpriteRenderer>(),
				racks.Find("RackRight/Indicator.003").GetComponent<SpriteRenderer>(),
			};
			equippable = GetComponent<ItemEquippable>();
			shakeIndicator = transform.Find("Model/Cauldron/Armature/Root/ResultScreen/ShakeIcon");
			spriteRenderer = transform.Find("Model/Cauldron/Armature/Root/ResultScreen/PotionSprite").GetComponent<SpriteRenderer>();
			photon = GetComponent<PhotonView>();
			animator = transform.Find("Model/Cauldron").GetComponent<Animator>();
			handle = GetComponent<PhysGrabObjectGrabArea>();
			rb = GetComponent<Rigidbody>();
			CheckIndicators();
			// Only the authority subscribes to grabs and loads the inventory; other clients get
			// results through RPCs.
			if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
			foreach (ObjectSource source in sources)
			{
				source.objectUnlocked.AddListener(OnIngredientGrab);
			}

			List<string> storage = Tools.storeableIngredients;
			for (int i = 0; i < storage.Count; i++)
			{
				if (StatsManager.instance.dictionaryOfDictionaries["ingredients"].ContainsKey(storage[i]))
				{
					// Saved counts are capped at Max Ingredients Transferred when loaded, and the
					// capped value is written back to the stats store so the two stay in agreement.
					SetIngredient(storage[i], Math.Min(StatsManager.instance.dictionaryOfDictionaries["ingredients"][storage[i]], Plugin.maxIngredientsTransferred.Value));
					StatsManager.instance.dictionaryOfDictionaries["ingredients"][storage[i]] = inventory[storage[i]];
				}
				// Runs after the load, so -1 replaces the loaded count while the stats store keeps
				// the capped saved count.
				if (SemiFunc.RunIsShop() || SemiFunc.RunIsArena() || Plugin.unlimitedIngredients.Value) SetIngredient(storage[i], -1); // Infinite ingredients in shop/arena
			}
			TryRestock();
		}

		/// <summary>
		/// Any source whose object is gone but still has a prefab assigned is counted as taken, and
		/// one unit of that ingredient is removed.
		/// </summary>
		private void OnIngredientGrab()
		{
			for (int i = 0; i < sources.Count; i++)
			{
				if (sources[i].obj == null && sources[i].prefabID != null && sources[i].prefabID != "")
				{
					// Maps the prefab ID back to its ingredient ID, the reverse of the lookup in
					// TryRestock.
					string id = Tools.TryGetKey(Tools.ingredients, sources[i].prefabID);
					ReduceIngredient(id);
				}
			}
			TryRestock();
		}

		/// <summary>
		/// The box uses half the in-cart transform's scale as half extents, so it covers that
		/// transform's scaled unit cube. An object with several colliders is listed once.
		/// </summary>
		private List<PhysGrabObject> ObjectsInCart() {
			Transform cart = GetComponent<PhysGrabCart>().physGrabInCart.transform;
			Collider[] colliders = Physics.OverlapBox(cart.position, cart.localScale / 2, cart.rotation);
			List<PhysGrabObject> objects = new List<PhysGrabObject>();
			foreach (Collider collider in colliders) {
				if (collider.gameObject.layer == LayerMask.NameToLayer("PhysGrabObject")) {
					PhysGrabObject pobj = collider.GetComponentInParent<PhysGrabObject>();
					if (!objects.Contains(pobj)) objects.Add(pobj);
				}
			}
			return objects;
		}

		/// <summary>
		/// Counts occurrences, e.g. ["a","a","b"] gives {a:2, b:1}.
		/// </summary>
		private Dictionary<string, int> IngredientDictionary(List<string> ingredients) {
			Dictionary<string, int> dict = new Dictionary<string, int>();
			foreach (string i in ingredients) {
				if (dict.ContainsKey(i)) {
					dict[i]++;
				} else {
					dict.Add(i, 1);
				}
			}
			return dict;
		}

		/// <summary>
		/// Multiset equality: with equal totals, checking every key of the first list against the
		/// second is enough. E.g. [a,a,b] and [a,b,b] both have 3 items, but a:2 differs from a:1.
		/// </summary>
		private bool CheckIngredients(List<string> ingredients1, List<string> ingredients2) {
			if (ingredients1.Count != ingredients2.Count) return false;

			Dictionary<string, int> dict1 = IngredientDictionary(ingredients1);
			Dictionary<string, int> dict2 = IngredientDictionary(ingredients2);

			foreach (string id in dict1.Keys) {
				if (!dict2.ContainsKey(id)) return false;
				if (dict1[id] != dict2[id]) return false;
			}

			return true;
		}

		/// <summary>
		/// Items without an Ingredient add no ID, so they do not stop a match, but Craft still acts
		/// on everything in the cart.
		/// </summary>
		private void GetRecipe() {
			Recipe oldRecipe = activeRecipe;
			List<PhysGrabObject> items = ObjectsInCart();
			List<string> ingredientIDs = new List<string>();
			List<AlchemyItem> oldItems = new List<AlchemyItem>(itemsInPot);
			itemsInPot.Clear();

			foreach (PhysGrabObject item in items) {
				Ingredient ing = item.GetComponent<Ingredient>();
				if (ing != null) {
					ingredientIDs.Add(ing.ingredientID);
				}
				AlchemyItem aitem = item.GetComponent<AlchemyItem>();
				if (aitem != null) {
					itemsInPot.Add(aitem);
				}
			}

			// Reset first, so when nothing matches the result stays null and the lid logic treats
			// the cauldron as empty.
			activeRecipe = new Recipe();

			// The first matching recipe in list order wins.
			foreach (Recipe recipe in recipes) {
				if (CheckIngredients(recipe.ingredients, ingredientIDs)) {
					SetColor(recipe.color);
					activeRecipe = recipe;
					break;
				}
			}

			UpdateIcon(activeRecipe);

			// The struct's default Equals compares fields and compares the ingredient list by
			// reference. With no match, IndexOf gives -1, which the receiver reads as no recipe.
			if (SemiFunc.IsMultiplayer() && !oldRecipe.Equals(activeRecipe)) {
				photon.RPC("SyncRecipeRPC", RpcTarget.Others, recipes.IndexOf(activeRecipe));
			}

			// Scale up and grow old and removed items
			foreach (AlchemyItem i in oldItems) {
				if (i == null) continue;
				if (!itemsInPot.Contains(i)) {
					// Items taken out of the pot grow back to scale 1 at speed 3.
					i.AddGrowerRPC(1f, 3f);
					if (SemiFunc.IsMultiplayer()) i.photon.RPC("AddGrowerRPC", RpcTarget.Others, new object[] { 1f, 3f });
				}
			}
			
			// Scale newly added items to pot scale
			foreach (AlchemyItem i in itemsInPot) {
				if (i == null) continue;
				if (!oldItems.Contains(i))
				{
					i.AddGrowerRPC(i.potScale, 3f);
					if (SemiFunc.IsMultiplayer()) i.photon.RPC("AddGrowerRPC", RpcTarget.Others, new object[] { i.potScale, 3f });
				}
			}
		}

		[PunRPC]
		private void SyncRecipeRPC(int recipeIndex) {
			// Indexes the receiver's own static list, so it relies on the same recipe order as the
			// sender.
			activeRecipe = recipeIndex < 0 ? new Recipe() : recipes[recipeIndex];
			if (recipeIndex >= 0) SetColor(activeRecipe.color);
			UpdateIcon(activeRecipe);
		}

		private void SetColor(UnityEngine.Color color) {
			transform.Find("ShakeParticles").GetComponent<ParticleSystem>().startColor = color;
			transform.Find("FinishParticles").GetComponent<ParticleSystem>().startColor = color;
			transform.Find("ShakeLight").GetComponent<Light>().color = color;
			transform.Find("FinishLight").GetComponent<Light>().color = color;
		}

		/// <summary>
		/// Opening with shake above 60% of max plays the finish effect, e.g. 45/70 ≈ 0.64. The
		/// shake loop drops to silence either way.
		/// </summary>
		private void Open() {
			if (shakeAmount / shakeMax > 0.6f) FinishEffect();
			ShakeLoop(0);
			animator.SetBool("Opened", true);
			GetComponent<AudioSource>().clip = openSound;
			GetComponent<AudioSource>().Play();
		}

		private void Close() {
			animator.SetBool("Opened", false);
			GetComponent<AudioSource>().clip = closeSound;
			GetComponent<AudioSource>().Play();
		}

		private void PlayRestock() {
			animator.SetTrigger("Restock");
			GetComponent<AudioSource>().clip = restockSound;
			GetComponent<AudioSource>().Play();
		}

		[PunRPC]
		private void SetOpenRPC(bool state) {
			if (animator != null) {
				if (state) {
					Open();
				} else {
					Close();
				}
			}

			// The close collider is active while the lid is shut and the open collider while it is
			// open.
			transform.Find("Cart Wall Collider Close").gameObject.SetActive(!state);
			transform.Find("Cart Wall Collider Open").gameObject.SetActive(state);
		}

		[PunRPC]
		private void RestockRPC() {
			if (animator != null) {
				PlayRestock();
			}
		}

		/// <summary>
		/// The recipe scan runs every 0.5 s on the authority. The light fade and shake-icon wobble
		/// run on every client from the synced activeRecipe.
		/// </summary>
		private void FixedUpdate() {
			if (SemiFunc.IsMasterClientOrSingleplayer())
			{
				if (checkCooldown <= 0)
				{
					checkCooldown = 0.5f;
					GetRecipe();
				}
				checkCooldown -= Time.fixedDeltaTime;
			}

			UpdateLight();
			shakeIndicator.gameObject.SetActive(activeRecipe.result != null);
			if (activeRecipe.result != null) {
				Vector3 pos = shakeIndicator.localPosition;
				// Sideways wobble of 0.0002 local units at 30 radians per second.
				pos.x = (float)Math.Sin(Time.time * 30f) * 0.0002f;
				Quaternion rot = shakeIndicator.localRotation;
				shakeIndicator.SetLocalPositionAndRotation(pos, rot);
			}

			if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
			UpdatePage();
			UpdateEquipped();

			// Open lid unless recipe has result and cauldron is grabbed
			bool equipped = handle.listOfAllGrabbers.Any();
			// When the lid is closed, a recipe with a result is always active, so Craft always
			// gets a result to spawn.
			bool state = activeRecipe.result == null || !equipped;

			if (state != lidOpen) {
				lidOpen = state;

				if (state) {
					Open();
				} else {
					Close();
				}

				transform.Find("Cart Wall Collider Close").gameObject.SetActive(!state);
				transform.Find("Cart Wall Collider Open").gameObject.SetActive(state);

				if (SemiFunc.IsMultiplayer()) {
					photon.RPC("SetOpenRPC", RpcTarget.Others, state);
				}
			}

			foreach (ObjectSource source in sources) {
				// Spawned source objects stay untouchable until the lid has been open for over 0.7
				// s and no restock is running.
				if (source.obj != null) source.obj.GetComponent<Rigidbody>().detectCollisions = lidOpenDuration > 0.7f && !restocking;
			}

			if (state) {
				lidOpenDuration += Time.fixedDeltaTime;
				UpdateFunnel();
			} else {
				lidOpenDuration = 0;
			}

			// Shake decays on every step but only builds while the lid is closed.
			UpdateShake(state, activeRecipe);
		}

		/// <summary>
		/// While restocking, oldEquipped is not updated, so a change during a restock is handled on
		/// the first step after it ends. Equipping removes the objects on the sources, and
		/// unequipping refills them.
		/// </summary>
		private void UpdateEquipped() {
			if (equippable.IsEquipped() != oldEquipped && !restocking) {
				if (equippable.IsEquipped()) {
					foreach (ObjectSource source in sources) {
						if (source.obj != null) source.obj.GetComponent<PhysGrabObject>().DestroyPhysGrabObject();
					}
				} else {
					TryRestock();
				}
				oldEquipped = equippable.IsEquipped();
			}
		}

		/// <summary>
		/// A toggle in either direction moves to the next page, and CheckPage wraps it.
		/// </summary>
		private void UpdatePage() {
			ItemToggle toggle = GetComponent<ItemToggle>();
			if (toggle.toggleState != oldState) {
				oldState = toggle.toggleState;
				inventoryPage++;

				CheckPage();
				TryRestock();
			}
			oldState = toggle.toggleState;
		}

		private void CheckPage() {
			// Page count is the ceiling of entries over sources, with at least 1, and needs at
			// least one source. E.g. 5 entries and 4 sources give (5+3)/4 = 2 pages, so page 2
			// wraps to 0.
			inventoryPage %= Math.Max((inventory.Count + sources.Count-1) / sources.Count, 1);
		}

		private void UpdateIcon(Recipe recipe) {
			spriteRenderer.gameObject.SetActive(recipe.result != null);
			// Purple marks recipes whose result is an ingredient, orange marks all others.
			shakeIndicator.GetComponent<SpriteRenderer>().color = recipe.isIngredient ? new Color(0.65f, 0.0f, 1.0f) : new Color(1.0f, 0.55f, 0.0f);

			// Set icon sprite
			if (recipe.result != null) {
				spriteRenderer.sprite = recipe.icon;
			}
		}

		/// <summary>
		/// An ingredient is taken only if it is storable, registered, not sitting on a source and
		/// has no GrowScale yet. The GrowScale marks it as already shrinking.
		/// </summary>
		private void UpdateFunnel() {
			Transform funnel = transform.Find("InFunnel");
			Collider[] hits = Physics.OverlapBox(funnel.position, funnel.localScale / 2, funnel.rotation);

			// Check for ingredients
			foreach (Collider hit in hits) {
				if (hit.gameObject.layer == LayerMask.NameToLayer("PhysGrabObject")) {
					Ingredient ingredient = hit.GetComponentInParent<Ingredient>();
					if (ingredient != null && ingredient.canStore && ingredient.IsRegistered()) {
						if (ingredient.GetComponent<GrowScale>() == null && !ingredient.isOnSource) { // If ingredient can spawn and hasn't been added to the funnel yet
							GrowScale grow = ingredient.gameObject.AddComponent<GrowScale>();
							grow.targetScale = 0.1f;
							// From scale 1 at speed 5, the shrink to 0.1 takes about 0.18 s.
							grow.speed = 5;
							if (SemiFunc.IsMultiplayer()) ingredient.GetComponent<PhotonView>().RPC("AddGrowerRPC", RpcTarget.Others, new object[] { 0.1f, 5f });
							if (!funneledIngredients.Contains(ingredient)) funneledIngredients.Add(ingredient);
						}
					}
				}
			}

			// Only one destroyed entry is removed per call, because the break ends the foreach
			// before the changed list is read again. A stored ingredient stays listed until its
			// destruction turns it null.
			foreach (Ingredient ingredient in funneledIngredients) {
				if (ingredient == null) {
					funneledIngredients.Remove(ingredient);
					break;
				} else if (ingredient.transform.localScale.x == 0.1f) { // Remove ingredient and update count
					ingredient.AddIngredient();
					AddIngredient(ingredient.ingredientID);
					ingredient.GetComponent<PhysGrabObject>().DestroyPhysGrabObject();
				}
			}
		}

		/// <summary>
		/// A new ID goes to the end of inventoryOrder, so it shows after existing entries on the
		/// source pages.
		/// </summary>
		private void AddIngredient(string id) {
			// Increment ingredient count
			if (inventory.ContainsKey(id)) {
				if (inventory[id] < 0) return; // Avoid incrementing infinite ingredients
				inventory[id]++;
			} else {
				inventoryOrder.Add(id);
				inventory.Add(id, 1);
			}

			TryRestock();
		}

		/// <summary>
		/// An unknown ID is ignored. An unlimited -1 becomes -2, which is still negative and never
		/// reaches the zero that removes an entry.
		/// </summary>
		private void ReduceIngredient(string id) {
			if (inventory.ContainsKey(id)) inventory[id]--;
			CheckIngredients();
		}

		private void SetIngredient(string id, int value) {
			if (inventory.ContainsKey(id)) {
				inventory[id] = value;
			} else {
				inventoryOrder.Add(id);
				inventory.Add(id, value);
			}
		}

		/// <summary>
		/// Keys are copied to a list because removing from a dictionary while enumerating it
		/// throws. The page is rechecked because fewer entries can mean fewer pages.
		/// </summary>
		private void CheckIngredients() {
			// Remove empty ingredients
			foreach (string id in inventory.Keys.ToList()) {
				if (inventory[id] == 0) {
					inventory.Remove(id);
					inventoryOrder.Remove(id);
				}
			}
			CheckPage();
		}

		/// <summary>
		/// Applies the effect locally and mirrors it to other clients.
		/// </summary>
		private void ShakeLoop(float t) {
			ShakeLoopRPC(t);
			if (SemiFunc.IsMultiplayer()) {
				photon.RPC("ShakeLoopRPC", RpcTarget.Others, t);
			}
		}

		[PunRPC]
		private void ShakeLoopRPC(float t) {
			AudioSource shakeLoop1 = transform.Find("ShakeLoop1").GetComponent<AudioSource>();
			AudioSource shakeLoop2 = transform.Find("ShakeLoop2").GetComponent<AudioSource>();
			Light lit = transform.Find("ShakeLight").GetComponent<Light>();
			ParticleSystem shakeParticles = transform.Find("ShakeParticles").GetComponent<ParticleSystem>();

			shakeParticles.loop = t > 0.6f;
			if (shakeParticles.loop) shakeParticles.Play();

			shakeLoop1.volume = Mathf.Clamp(t * 3f, 0f, 1.0f);
			shakeLoop1.pitch = 1f + t * 0.5f;
			shakeLoop2.volume = Mathf.Clamp((t - 0.6f) * 5f, 0f, 1.0f);
			shakeLoop2.pitch = 1f + t * 0.5f;
			lit.intensity = t * 2f;
		}

		private void ShakeSound() {
			ShakeSoundRPC();
			if (SemiFunc.IsMultiplayer()) {
				photon.RPC("ShakeSoundRPC", RpcTarget.Others, new object[] { });
			}
		}

		[PunRPC]
		public void ShakeSoundRPC() {
			AudioSource shakeSound = transform.Find("ShakeSound").GetComponent<AudioSource>();
			// The upper bound of RandomRangeInt is exclusive, so any clip can be picked; the list
			// must not be empty.
			shakeSound.PlayOneShot(shakeSounds[UnityEngine.Random.RandomRangeInt(0, shakeSounds.Count)]);
		}

		private void FinishEffect() {
			FinishEffectRPC();
			if (SemiFunc.IsMultiplayer()) {
				photon.RPC("FinishEffectRPC", RpcTarget.Others, new object[] { });
			}
		}

		[PunRPC]
		public void FinishEffectRPC() {
			transform.Find("FinishParticles").GetComponent<ParticleSystem>().Play();
			finishLightPower = 1.5f;
		}

		private void UpdateLight() {
			// Clamping to 1 means the 1.5 set by the finish effect starts at full. The value then
			// loses one unit per second, so intensity falls from 2 to 0 in about a second.
			float val = Mathf.Clamp(finishLightPower - Time.fixedDeltaTime, 0f, 1.0f);
			finishLightPower = val;
			transform.Find("FinishLight").GetComponent<Light>().intensity = val * 2;
		}

		/// <summary>
		/// val is the size of the velocity change this step, e.g. a jolt of 3 m/s adds 3 against a
		/// 0.4 decay per 0.02 s step.
		/// </summary>
		private void UpdateShake(bool lidOpen, Recipe recipe) {
			float val = (oldVel - rb.velocity).magnitude;
			oldVel = rb.velocity;
			shakeAmount -= shakeDecay*Time.fixedDeltaTime;

			if (!lidOpen) {
				shakeAmount += val;
				if (shakeAmount >= shakeMax) {
					Craft(recipe);
				}
				// Above 50, the velocity changed by more than 1 m/s within a 0.02 s step; the
				// sound then has a 0.3 s cooldown.
				float speed = val / Time.fixedDeltaTime;
				if (speed > 50f && shakeSoundCooldown <= 0) {
					shakeSoundCooldown = 0.3f;
					ShakeSound();
				}
				shakeSoundCooldown -= Time.fixedDeltaTime;

				ShakeLoop(shakeAmount / shakeMax);
				shakeAmount = Mathf.Clamp(shakeAmount, 0f, shakeMax);
			}
		}

		private void FinishSound() {
			FinishSoundRPC();
			if (SemiFunc.IsMultiplayer()) {
				photon.RPC("FinishSoundRPC", RpcTarget.Others, new object[] { });
			}
		}

		[PunRPC]
		public void FinishSoundRPC() {
			transform.Find("FinishSound").GetComponent<AudioSource>().Play();
		}

		/// <summary>
		/// Consumes everything in the cart volume. Enemies and tumbling players are hurt instead of
		/// destroyed, death heads are left alone, and all other objects are destroyed.
		/// </summary>
		private void Craft(Recipe recipe) {
			// Play Effects
			FinishEffect();
			FinishSound();

			shakeAmount = 0f;
			List<PhysGrabObject> items = ObjectsInCart();

			
			foreach (PhysGrabObject item in items) {
				Ingredient ingredient = item.GetComponent<Ingredient>();
				if (ingredient != null) {
					ingredient.UseIngredient();
				}

				if (item.GetComponent<EnemyRigidbody>() != null) {
					// The enemy's health is found among the children of the rigidbody's parent.
					item.transform.parent.GetComponentInChildren<EnemyHealth>().Hurt(500, Vector3.up);
				} else if (item.GetComponent<PlayerTumble>() == null && item.GetComponent<PlayerDeathHead>() == null) {
					ItemAttributes itemattrib = item.GetComponent<ItemAttributes>();
					// Persisting ingredient items are also removed from the saved item stats so
					// they do not return.
					if (itemattrib != null && ingredient != null && ingredient.itemPersisting)
					{
						StatsManager.instance.ItemRemove(itemattrib.item.itemAssetName);
					}
					item.DestroyPhysGrabObject();
				}
				if (item.GetComponent<PlayerTumble>() != null)
				{
					item.GetComponent<PlayerTumble>().playerAvatar.playerHealth.Hurt(100, false, -1);
				}
			}

			// Spawn crafted item
			Transform resultSpawn = transform.Find("ResultSpawn");
			// The result must carry an AlchemyItem, which supplies its pot scale below.
			GameObject resultObject = NetworkPrefabs.SpawnNetworkPrefab(recipe.result, resultSpawn.position, resultSpawn.rotation);
			print("Crafted "+resultObject.name);
			AlchemyItem resultItem = resultObject.GetComponent<AlchemyItem>();
			resultObject.transform.localScale = Vector3.one * resultItem.potScale;
			if (SemiFunc.IsMultiplayer()) {
				resultItem.GetComponent<PhotonView>().RPC("SyncScaleRPC", RpcTarget.Others, new object[] { resultObject.transform.localScale });
			}
			
			ItemAttributes itemattribute = resultObject.GetComponent<ItemAttributes>();
			// Persistence needs both ItemAttributes and the item's own persistent flag, and only
			// then is it recorded as purchased.
			resultItem.itemPersisting = itemattribute != null && resultItem.itemPersistent;
			if (resultItem.itemPersisting) StatsManager.instance.ItemPurchase(itemattribute.item.itemAssetName);
			if (resultObject.GetComponent<ValuableObject>()) resultObject.GetComponent<ValuableObject>().valuePreset = Plugin.craftedValue;
		}

		/// <summary>
		/// Source i gets inventoryOrder[i + sources.Count × page]. E.g. with 4 sources, page 1
		/// shows entries 4–7, and sources past the end get a null prefab.
		/// </summary>
		public void TryRestock() {
			CheckIngredients();
			for (int i = 0; i < sources.Count; i++) {
				int idx = i+sources.Count*inventoryPage;
				if (inventoryOrder.Count > idx) {
					string id = inventoryOrder[idx];
					sources[i].prefabID = Tools.ingredients[id];
				} else {
					sources[i].prefabID = null;
				}
			}
			CheckIndicators();
			if (CanRestock()) {
				StartCoroutine(Restock());
			} 
		}

		private bool CanRestock() {
			foreach (ObjectSource source in sources) {
				if (source.CanSpawn()) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Waits 0.35 s for the animation before spawning, then 0.525 s more before the restock
		/// counts as finished.
		/// </summary>
		private IEnumerator Restock() {
			restocking = true;
			restockStacks++;

			if (SemiFunc.IsMultiplayer() && SemiFunc.IsMasterClient()) {
				photon.RPC("RestockRPC", RpcTarget.Others);
			}
			PlayRestock();
			yield return new WaitForSeconds(0.35f);
			foreach (ObjectSource source in sources) {
				RestockItem(source);
			}
			CheckIndicators();
			yield return new WaitForSeconds(0.525f);
			restockStacks--;
			if (restockStacks == 0) {
				restocking = false;
			}
		}

		private void RestockItem(ObjectSource source) {
			// Delete if ingredient is empty to prevent dupe-out
			if (source.prefabID == null && source.obj != null) {
				source.obj.GetComponent<PhysGrabObject>().DestroyPhysGrabObject();
			}
			// Spawn item
			AlchemyItem item = source.SpawnObject();
			// SpawnObject can return null, in which case there is nothing to mark.
			if (item == null) return;
			item.wasCrafted = true;
			if (SemiFunc.IsMultiplayer()) {
				item.GetComponent<PhotonView>().RPC("SetWasCraftedRPC", RpcTarget.Others, new object[] { true });
			}
		}

		/// <summary>
		/// Shows the stored count minus one, e.g. 3 shows 2. Empty sources show 0 and hide, and
		/// unlimited -1 becomes -2. Only a multiplayer master client broadcasts it.
		/// </summary>
		private void CheckIndicators() {
			for (int i = 0; i < sources.Count; i++) {
				int count = 0;
				if (sources[i].prefabID != null && sources[i].prefabID != "") {
					string id = Tools.TryGetKey(Tools.ingredients, sources[i].prefabID);
					count = inventory[id] - 1;
				}
				SetIndicatorRPC(i, count, Plugin.maxIngredientsTransferred.Value);
				if (SemiFunc.IsMasterClient()) {
					photon.RPC("SetIndicatorRPC", RpcTarget.Others, new object[] { i, count, Plugin.maxIngredientsTransferred.Value });
				}
			}
		}

		[PunRPC]
		public void SetIndicatorRPC(int indicator, int count, int max) {
			SpriteRenderer spriteRenderer = indicators[indicator];
			spriteRenderer.gameObject.SetActive(count != 0);
			if (count > 0) {
				spriteRenderer.color = new Color(1, 0.55f, 0, 1);
			} else if (count < 0) {
				spriteRenderer.color = new Color(0.95f, 0.23f, 1, 1);
			}
			if (count >= max) {
				spriteRenderer.color = new Color(0.8f, 0, 0, 1);
			}
		}
	}

	/// <summary>
	/// Moves the uniform scale, read from x, toward targetScale at speed units per second and
	/// removes itself on arrival. Its presence marks an object still shrinking in UpdateFunnel.
	/// </summary>
	public class GrowScale: MonoBehaviour
	{
		public float speed = 1f;
		public float targetScale = 1f;
		private void Update()
		{
			float scale = transform.localScale.x;
			scale = Mathf.MoveTowards(scale, targetScale, Time.deltaTime*speed);
			transform.localScale = Vector3.one*scale;
			if (scale == targetScale)
			{
				Destroy(this);
			}
		}
	}
}
