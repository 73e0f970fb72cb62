/*
 * Hooks the mod's ingredient logic into the game through Harmony patches and defines the rack slot
 * component. The patches create the stored-ingredient table, grant the cauldron at run start,
 * count extracted ingredients, and on the host spawn random ingredients into tiny valuable
 * volumes. They also give ingredients their own discover effect and map icon. Two registration
 * postfixes drain the queues filled by Tools once the game's prefabs exist. ObjectSource holds one
 * spawned AlchemyItem pinned to its transform until a player grabs it.
 */
using HarmonyLib;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;


namespace REPOAlchemy
{
    [HarmonyPatch(typeof(StatsManager),"Start")]
    class StatsManagerPatchStart
    {
        /// <summary>
        /// A Harmony prefix runs before the original Start, so the table exists once Start has run;
        /// Ingredient code indexes it without checking.
        /// </summary>
        static void Prefix()
        {
            StatsManager.instance.dictionaryOfDictionaries.Add("ingredients",new Dictionary<string, int>());

        }
    }
    [HarmonyPatch(typeof(StatsManager), "RunStartStats")]
    class StatsManagerStartStatsPatch
    {
        static void Postfix()
        {
            // Cauldron.instance is set on the prefab by Plugin.LoadCauldron, so its item name is
            // readable before any cauldron exists in the scene.
            if (Plugin.startWithCauldron.Value)
            {
                StatsManager.instance.ItemPurchase(Cauldron.instance.GetComponent<ItemAttributes>().item.itemAssetName);
            }
        }
    }
    [HarmonyPatch(typeof(ExtractionPoint), "DestroyTheFirstPhysObjectsInHaulList")]
    class ExtractionPointPatch
    {
        static void Prefix()
        {
            // Host only, so the count changes once per extraction rather than on every client.
            // Index 0 of dollarHaulList is read before the patched method runs, while that object
            // still exists.
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;

            Ingredient ingredient = RoundDirector.instance.dollarHaulList[0].GetComponent<Ingredient>();

            if (ingredient != null &&ingredient.storeOnExtract) ingredient.AddIngredient();
        }
    }
    /// <summary>
    /// A rack slot: holds at most one AlchemyItem in obj, keeps it pinned and indestructible each
    /// frame, and releases it when grabbed.
    /// </summary>
    public class ObjectSource : MonoBehaviour
    {
        //The ids of allow prefabs taken from the photon pun view
        public string prefabID;
        public bool spawnAsValuable = false;
        public AlchemyItem obj;



        /// <summary>
        /// Set by UnlockObject; while true, Update adds elapsed seconds to objectRemovedDuration.
        /// SpawnObject resets both.
        /// </summary>
        bool objectRemoved = false;
        float objectRemovedDuration = 0.0f;


        public UnityEvent objectUnlocked = new UnityEvent();


        /// <summary>
        /// Last world scale sent by SyncScaleRPC; Update sends again only when it changes.
        /// </summary>
        Vector3 oldScale = Vector3.one;

        /// <summary>
        /// Host only. Refuses when the held object already has the wanted prefab, and when there is
        /// neither a prefab to spawn nor an object. Example: holding prefab "A" with prefabID "B"
        /// returns true, so SpawnObject swaps it.
        /// </summary>
        public bool CanSpawn()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return false;
            if (obj != null && obj.prefabID == prefabID)
            {
                return false;
            }
            if ((prefabID == null || prefabID == "") && obj == null) return false;
            return true;
        }

        public AlchemyItem SpawnObject()
        {


            if (!CanSpawn()) return null;
            if (prefabID == null) return null;
            // The old object is destroyed through PhysGrabObject before its replacement is
            // spawned, so the slot does not keep both.
            if (obj != null) obj.GetComponent<PhysGrabObject>().DestroyPhysGrabObject();

            obj = REPOLib.Modules.NetworkPrefabs.SpawnNetworkPrefab(prefabID,transform.position,transform.rotation).GetComponent<AlchemyItem>();


            obj.transform.parent = transform;
            // Requires an Ingredient on the spawned prefab; storedScale, 0.75 by default, shrinks
            // it to sit on the rack.
            obj.transform.localScale = Vector3.one * obj.GetComponent<Ingredient>().storedScale;

            obj.GetComponent<AlchemyItem>().isOnSource = true;


            objectRemoved = false;
            objectRemovedDuration = 0.0f;

            ValuableObject valuable = obj.GetComponent<ValuableObject>();
            // Spawned valuables take the crafted value preset, not the value of the original
            // valuable. Item ingredients have no ValuableObject.
            if (valuable != null) valuable.valuePreset = Plugin.craftedValue;
            return obj;
        }

        /// <summary>
        /// Releases the held object: clears its parent and isOnSource, runs AddGrowerRPC locally
        /// and on other clients, then empties the slot so objectUnlocked listeners see it free.
        /// </summary>
        public void UnlockObject()
        {
            if (obj == null) return;
            objectRemoved = true;
            obj.GetComponent<AlchemyItem>().isOnSource = false;

            obj.transform.parent = null;
            obj.AddGrowerRPC( 1.0f,1.0f);
            if (SemiFunc.IsMultiplayer())
            {
                obj.GetComponent<PhotonView>().RPC("AddGrowerRPC", RpcTarget.Others, 1.0f, 1.0f);
            }
            obj = null;

            objectUnlocked.Invoke();
        }

        /// <summary>
        /// Runs every frame while the slot holds an object. Zeroing velocities, refreshing the 0.1
        /// s indestructible override and snapping position and rotation each frame keep the object
        /// on the rack; a grab releases it through UnlockObject.
        /// </summary>
        void Update()
        {
            if(objectRemoved)
            {
                objectRemovedDuration += Time.deltaTime;

            }
            if(obj != null)
            {
                // Master only, and only when lossyScale differs from the last value sent, so
                // others get one RPC per scale change instead of one per frame.
                if(SemiFunc.IsMasterClient() && oldScale != obj.transform.lossyScale)
                {
                    obj.GetComponent<PhotonView>().RPC("SyncScaleRPC",RpcTarget.Others,obj.transform.lossyScale);
                    oldScale = obj.transform.lossyScale;
                }
                //Keep object on the source
                Rigidbody body = obj.GetComponent<Rigidbody>();
                if (!body.isKinematic)
                {
                    body.velocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
                obj.GetComponent<PhysGrabObject>().OverrideIndestructible(0.1f);
                obj.transform.rotation = this.transform.rotation;
                obj.transform.position = this.transform.position;
                if (obj.GetComponent<PhysGrabObject>().grabbed)
                {
                    UnlockObject();
                }
            }
        }
    }

    [HarmonyPatch(typeof(ValuableDirector), "SetupHost")]
    class ValuableDirectorPatch
    {
        /// <summary>
        /// After the host sets up valuables, fills free Tiny volumes with ingredients, between the
        /// configured min and max per level.
        /// </summary>
        static void Postfix()
        {
            if (Plugin.ingredientSpawnsMax.Value <= 0) return;
            List<ValuableVolume> volumes = new List<ValuableVolume>(GameObject.FindObjectsOfType<ValuableVolume>());

            volumes = volumes.FindAll((ValuableVolume x) => x.VolumeType == ValuableVolume.Type.Tiny);

            volumes.Shuffle();
            if (volumes.Count == 0) return;
            if (Tools.spawnableIngredients.Count == 0) {
                MonoBehaviour.print("No ingredients registered. Install a mod that adds ingredients."); 
                return;
            }
            // Random.Range with ints excludes the upper bound, hence + 1: min 1 and max 4 give 1
            // to 4.
            int toSpawn = UnityEngine.Random.Range(Plugin.ingredientSpawnsMin.Value,Plugin.ingredientSpawnsMax.Value + 1);

            int spawned = 0;

            List<string> ings = new List<string>(Tools.spawnableIngredients);

            ings.Shuffle();
            MonoBehaviour.print("Attempting to spawn " + toSpawn + " ingredients.");

            foreach (var volume in volumes)
            {
                bool isEmpty = true;

                // A volume counts as taken when a collider of any PhysGrabObject lies in the
                // 0.5-unit box around it, such as a valuable already placed there.
                var colliders = Physics.OverlapBox(volume.transform.position, Vector3.one * 0.25f,Quaternion.identity);

                foreach (var collider in colliders)
                {
                    if (collider.GetComponentInParent<PhysGrabObject>() != null)
                    {
                        isEmpty = false;

                        break;
                    }
                }
                if (isEmpty && spawned < toSpawn)
                {
                    // The first three spawns walk the shuffled list in order, so with three or
                    // more registered they differ; later ones pick at random. With two registered:
                    // 0, 1, 0, then random.
                    int index = spawned >= 3 ? UnityEngine.Random.Range(0, Tools.spawnableIngredients.Count) : spawned % ings.Count;
                    // Tools.ingredients maps the ID to the prefab name registered as a network
                    // prefab.
                    var prefabID = Tools.ingredients[ings[index]];

                    REPOLib.Modules.NetworkPrefabs.SpawnNetworkPrefab(prefabID, volume.transform.position, volume.transform.rotation);


                    spawned++;
                }
                if (spawned >= toSpawn)
                {
                    MonoBehaviour.print("Successfully spawned all " + toSpawn + " potion ingredients!");

                    return;
                }

            }

            MonoBehaviour.print("Not enough space for all ingredients. Spawned " + spawned + " ingredients.");

        }
    }
    [HarmonyPatch(typeof(ValuableObject),"Discover")]
    class IngredientDiscoverPatch
    {
        static void Postfix(ValuableObject __instance)
        {
            // Adds a second discover graphic using ingredientDiscoverState for objects that carry
            // an Ingredient.
            if (__instance.GetComponent<Ingredient>() != null)
            {
                ValuableDiscover.instance.New(__instance.GetComponent<PhysGrabObject>(), REPOAlchemy.Plugin.ingredientDiscoverState);
            }
        }
    }
    [HarmonyPatch(typeof(Map), "AddValuable")]
    class IngredientDiscoverMapPatch
    {
        static bool Prefix(ValuableObject _valuable)
        {
			// Returning false makes Harmony skip Map.AddValuable, so an ingredient gets a tinted
			// MapCustom icon instead of the usual valuable marker.
			if (_valuable.GetComponent<Ingredient>())
			{
                var custom = _valuable.gameObject.AddComponent<MapCustom>();

                custom.sprite = REPOAlchemy.Plugin.mapIcon;
                custom.color = new Color(0.21f,0.0f,1.0f);
				return false;
			}
            else
            {
				return true;
			}			
        }
    }
    [HarmonyPatch(typeof(REPOLib.Modules.Valuables),"RegisterInitialValuables")]
    class ValuableRegisterPatch
    {
        static void Postfix()
        {
            // Iterates a copy because entries are removed from Tools.queuedIngredients inside the
            // loop, which would break enumeration of the list itself. Item entries stay queued for
            // ItemRegisterPatch.
            List<Tools.QueuedIngredient> queue = new List<Tools.QueuedIngredient>(Tools.queuedIngredients);

            foreach (var ingredientStruct in queue)
            {
                if(ingredientStruct.isItem) continue;

				var obj = REPOLib.Modules.Valuables.GetValuableThatContainsName(ingredientStruct.name).gameObject;
                var ingredient = obj.AddComponent<Ingredient>();
                ingredient.ingredientID = ingredientStruct.ingredientID;
                ingredient.canStore = ingredientStruct.canStore;
                // An ingredient that cannot be stored is not stored on extraction either.
                ingredient.storeOnExtract = ingredientStruct.storeOnExtract && ingredient.canStore;

                ingredient.potScale = ingredientStruct.potScale;
                ingredient.storedScale = ingredientStruct.storedScale;
                Tools.RegisterIngredient(ingredient, ingredientStruct.canSpawn);

                Tools.queuedIngredients.Remove(ingredientStruct);

            }
            // Recipes run after ingredients, so a result that is also an ingredient already has
            // its Ingredient component here.
            List<Tools.QueuedRecipe> recipeQueue = new List<Tools.QueuedRecipe>(Tools.queuedRecipes);

			foreach (var recipeStruct in recipeQueue)
			{
                if (recipeStruct.isItem) continue;

				var obj = REPOLib.Modules.Valuables.GetValuableThatContainsName(recipeStruct.name).gameObject;

                // Ingredient derives from AlchemyItem, so an existing Ingredient is reused rather
                // than adding a second component.
                AlchemyItem recipe = obj.GetComponent<AlchemyItem>() != null ? obj.GetComponent<AlchemyItem>() : obj.AddComponent<AlchemyItem>();
                recipe.color = recipeStruct.color;
                recipe.icon = recipeStruct.icon;
                recipe.itemPersistent = recipeStruct.itemPersist;

                recipe.potScale = recipeStruct.potScale;
				Tools.RegisterRecipe(recipeStruct.ingredients, recipe);

                Tools.queuedRecipes.Remove(recipeStruct);

			}
		}
    }
	[HarmonyPatch(typeof(REPOLib.Modules.Items), "RegisterItems")]
	class ItemRegisterPatch
	{
		/// <summary>
		/// Same two passes as ValuableRegisterPatch, for queue entries marked isItem, attaching
		/// components to the item prefab.
		/// </summary>
		static void Postfix()
		{
			List<Tools.QueuedIngredient> queue = new List<Tools.QueuedIngredient>(Tools.queuedIngredients);

			foreach (var ingredientStruct in queue)
			{
				if (!ingredientStruct.isItem) continue;

				var obj = REPOLib.Modules.Items.GetItemThatContainsName(ingredientStruct.name).prefab;
				var ingredient = obj.AddComponent<Ingredient>();
				ingredient.ingredientID = ingredientStruct.ingredientID;
				ingredient.canStore = ingredientStruct.canStore;
				ingredient.storeOnExtract = ingredientStruct.storeOnExtract && ingredient.canStore;

				ingredient.potScale = ingredientStruct.potScale;
				ingredient.storedScale = ingredientStruct.storedScale;

				Tools.RegisterIngredient(ingredient, ingredientStruct.canSpawn);

				Tools.queuedIngredients.Remove(ingredientStruct);

			}
			List<Tools.QueuedRecipe> recipeQueue = new List<Tools.QueuedRecipe>(Tools.queuedRecipes);

			foreach (var recipeStruct in recipeQueue)
			{
				if (!recipeStruct.isItem) continue;

				var obj = REPOLib.Modules.Items.GetItemThatContainsName(recipeStruct.name).prefab;

				AlchemyItem recipe = obj.GetComponent<AlchemyItem>() != null ? obj.GetComponent<AlchemyItem>() : obj.AddComponent<AlchemyItem>();
				recipe.color = recipeStruct.color;
				recipe.icon = recipeStruct.icon;
				recipe.itemPersistent = recipeStruct.itemPersist;

				recipe.potScale = recipeStruct.potScale;
				Tools.RegisterRecipe(recipeStruct.ingredients, recipe);

				Tools.queuedRecipes.Remove(recipeStruct);

			}
		}
	}
}
