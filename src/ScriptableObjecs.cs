/*
 * Defines SDK content assets that let other mods turn an existing item or valuable into an
 * ingredient, or an existing item into a recipe result, from the editor. Each asset's Initialize
 * only queues its fields through Tools; the registration patches apply them once the matching
 * prefab exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace REPOAlchemy
{
	//Allows external mods to easily add new ingredients in the SDK
	namespace Development
	{
		#region ingredients
	
		[CreateAssetMenu(menuName = "REPOAlchemy/Existing Item Ingredient", fileName = "New Item Ingredient", order = 2)]
		public class ExistingItemIngredientContent : REPOLib.Objects.Sdk.Content
		{
			public string itemName = "Grenade Explosive";
			public string ingredientID;
            /// <summary>
            /// Defaults here are false, unlike the true defaults of the Tools methods these values
            /// are passed to.
            /// </summary>
            public bool canStore = false;
            public bool useIngredientSpawning = false;
            public bool storeOnExtract = false;
            public float potScale = 1.0f;
			public float storedScale = 0.75f;
			/// <summary>
			/// Concatenated without a space, e.g. "IngredientGrenade Explosive" for the default
			/// itemName.
			/// </summary>
			public override string Name
			{
				get
				{
					return "Ingredient" + itemName;
				}
			}
			public override void Initialize(REPOLib.Objects.Sdk.Mod mod)
			{
				// Handled later by ItemRegisterPatch, which looks the prefab up by a name
				// containing itemName.
				Tools.RegisterIngredientByItemName(itemName, ingredientID, useIngredientSpawning, canStore,storeOnExtract,potScale,storedScale);
			}
		}


		[CreateAssetMenu(menuName = "REPOAlchemy/External Valuable Ingredient", fileName = "New Valuable Ingredient", order = 1)]
		public class ExistingValuableIngredientContent : REPOLib.Objects.Sdk.Content
		{
			public string valuableName = "Diamond";
			public string ingredientID;
            public bool canStore = false;
            public bool useIngredientSpawning = false;
            public bool storeOnExtract = false;
            public float potScale = 1.0f;
			public float storedScale = 0.75f;
			public override string Name
			{
				get
				{
					return "Ingredient" + valuableName;
				}
			}
			public override void Initialize(REPOLib.Objects.Sdk.Mod mod)
			{
				// Handled later by ValuableRegisterPatch, matched by a valuable name containing
				// valuableName.
				Tools.RegisterIngredientByValuableName(valuableName, ingredientID, useIngredientSpawning, canStore, storeOnExtract,potScale,storedScale);
			}
		}

		#endregion
		#region recipes


		[CreateAssetMenu(menuName = "REPOAlchemy/External Item Recipe", fileName = "New Item Recipe", order = 5)]
		public class ExistingItemRecipeContent : REPOLib.Objects.Sdk.Content
		{
			public string itemName = "Grenade Explosive";
			public List<string> ingredients = new List<string>();
			public Sprite recipeIcon;
			public Color recipeColor = Color.magenta;
			public bool itemPersist = false;
			public float potScale = 1.0f;
			public override string Name
			{
				get
				{
					return "Recipe" + itemName;
				}
			}
			public override void Initialize(REPOLib.Objects.Sdk.Mod mod)
			{
				// Queued with isItem set, so ItemRegisterPatch attaches the AlchemyItem result.
				Tools.RegisterRecipeByItemName(itemName, ingredients,recipeIcon,recipeColor, itemPersist, potScale);
			}
		}


		#endregion
	}

}
