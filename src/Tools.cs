/*
 * Holds the static registries the mod uses for ingredients and recipes, plus the queues that defer
 * registration. The Register...ByName methods only record a QueuedIngredient or QueuedRecipe. The
 * patches in IngredientScripts drain those queues once the game's valuables or items are
 * registered, then call RegisterIngredient or RegisterRecipe. Those two register network prefabs
 * and fill the lookups used for spawning and Cauldron.recipes.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine;
using REPOLib.Modules;
using static UnityEngine.GraphicsBuffer;

namespace REPOAlchemy
{
	public class Tools
    {
		//The list of ingredients registered with the mod
		public static List<string> spawnableIngredients = new List<string>();
		/// <summary>
		/// Maps ingredientID to the prefab name that was registered as a network prefab and is
		/// passed to SpawnNetworkPrefab.
		/// </summary>
		public static Dictionary<string, string> ingredients = new Dictionary<string, string>();
        public static List<string> storeableIngredients = new List<string>();

		/// <summary>
		/// Holds registration arguments until the named prefab exists; isItem decides whether
		/// ItemRegisterPatch or ValuableRegisterPatch consumes it.
		/// </summary>
		public struct QueuedIngredient
		{
			public string name;
			public string ingredientID;
			public bool canSpawn;
			public bool canStore;
			public bool storeOnExtract;
			public float potScale;
			public float storedScale;
			public bool isItem;
		}
		public struct QueuedRecipe
		{
            public string name;
			public Sprite icon;
			public Color color;
			public List<string> ingredients;
			public bool itemPersist;
			public float potScale;
			public bool isItem;
		}

		//Queue to fix order of operation
		public static List<QueuedIngredient> queuedIngredients = new List<QueuedIngredient>();
		/// <summary>
		/// Dictionary.Add throws on a duplicate ID, so each ingredientID can be registered once.
		/// prefabID is set to the object name, the same value stored in ingredients.
		/// </summary>
		public static void RegisterIngredient(Ingredient ingredient,bool canSpawn = true)
		{
			NetworkPrefabs.RegisterNetworkPrefab(ingredient.gameObject);
			ingredients.Add(ingredient.ingredientID, ingredient.gameObject.name);
            ingredient.prefabID = ingredient.gameObject.name;
			// canSpawn only controls random level spawns in ValuableDirectorPatch; the ingredient
			// is registered either way.
			if (canSpawn)
			{
				spawnableIngredients.Add(ingredient.ingredientID);
			}
            if (ingredient.canStore)
            {
                storeableIngredients.Add(ingredient.ingredientID);
            }
		}
		public static void RegisterIngredientByValuableName(string valuableName, string ingredientID, bool canSpawn = true, bool canStore = true, bool storeOnExtract = false, float potScale = 1.0f, float storedScale = 0.75f)
		{

			queuedIngredients.Add(

			new QueuedIngredient
			{
				name = valuableName,
				ingredientID = ingredientID,
				canSpawn = canSpawn,
				canStore = canStore,
				storeOnExtract = storeOnExtract,
				isItem = false,
				potScale = potScale,
				storedScale = storedScale
			});
		}
		public static void RegisterIngredientByItemName(string itemName, string ingredientID, bool canSpawn = true, bool canStore = true, bool storeOnExtract = false, float potScale = 1.0f,float storedScale = 0.75f)
		{

			queuedIngredients.Add(new QueuedIngredient
			{
				name = itemName,
				ingredientID = ingredientID,
				canSpawn = canSpawn,
				canStore = canStore,
				storeOnExtract = storeOnExtract,
				isItem = true,
				potScale = potScale,
				storedScale = storedScale
			});
		}
		public static List<QueuedRecipe> queuedRecipes = new List<QueuedRecipe>();

		/// <summary>
		/// Uses the object name as the result ID. A result that is also an ingredient was already
		/// registered by RegisterIngredient, hence the HasNetworkPrefab check; the final argument
		/// tells the recipe whether the result is an Ingredient.
		/// </summary>
		public static void RegisterRecipe(List<string> ingredients, AlchemyItem result)
		{
			var resultID = result.gameObject.name;
			if (!NetworkPrefabs.HasNetworkPrefab(resultID))
			{
				NetworkPrefabs.RegisterNetworkPrefab(result.gameObject);
			}
			Cauldron.recipes.Add(new Cauldron.Recipe(ingredients, resultID, result.icon, result.color, result.GetComponent<Ingredient>() != null));
		}
		public static void RegisterRecipeByItemName(string itemName, List<string> ingredients, Sprite icon, Color color, bool itemPersist = false, float potScale = 1.0f)
		{
            queuedRecipes.Add(new QueuedRecipe
            {
                name = itemName,
                icon = icon,
                color = color,
                ingredients = ingredients,
                itemPersist = itemPersist,
                isItem = true,
                potScale = potScale
            });
		}
		public static void RegisterRecipeByValuableName(string valuableName, List<string> ingredients, Sprite icon, Color color, bool itemPersist = false, float potScale = 1.0f)
		{
			queuedRecipes.Add(new QueuedRecipe
			{
				name = valuableName,
				icon = icon,
				color = color,
				ingredients = ingredients,
				itemPersist = itemPersist,
				isItem = false,
                potScale = potScale,
			});
		}

        /// <summary>
        /// Linear reverse lookup: returns the first key in enumeration order whose value equals
        /// value, compared with object.Equals so a null value matches null.
        /// </summary>
        public static TKey TryGetKey<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TValue value)
        {
            foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
            {
                if (object.Equals(kvp.Value, value))
                {
                    return kvp.Key;
                }
            }
            return default(TKey); // Default value for TKey (null for reference types, default(TKey) for value types)
        }



    }
}
