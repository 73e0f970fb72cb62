/*
 * Keeps a per-run count of stored ingredients in the StatsManager table "ingredients", keyed by
 * ingredientID. Start seeds the key with zero and marks objects spawned under an ObjectSource as
 * already stored. AddIngredient counts an object in at most once, and UseIngredient takes one back
 * out outside the shop. ConvertToIngredient swaps a plain AlchemyItem component for an Ingredient
 * carrying the same shared fields.
 */
using Photon.Pun;
using System.Security.Cryptography;
using UnityEngine;

namespace REPOAlchemy
{
    public class Ingredient : AlchemyItem
    {
        public string ingredientID;
        public bool ingredientHighlighting;
        public bool canStore = true;
        [HideInInspector]
        public bool wasStored = false;
        public bool storeOnExtract = true;
        public float storedScale = 0.75f;

        private void Start()
        {
            photon = GetComponent<PhotonView>();
            var dict = StatsManager.instance.dictionaryOfDictionaries["ingredients"];
            // Seeding zero lets AddIngredient and UseIngredient apply ++ and -- through the
            // indexer, which would throw on a missing key.
            if(!dict.ContainsKey(ingredientID))
            {
                dict.Add(ingredientID,0);
            }
            // SpawnObject parents new objects to its ObjectSource, so a parent with that component
            // marks a rack-spawned object.
            if(transform.parent != null)
            {
                var source = transform.parent.GetComponent<ObjectSource>();
                if(source != null)
                {
                    wasStored = true;
                }
            }
        }
        public void AddIngredient()
        {
            if (wasStored) return;

            StatsManager.instance.dictionaryOfDictionaries["ingredients"][ingredientID]++;
            wasStored = true;
        }
        public void UseIngredient()
        {
            // No decrement while the run is in the shop, or for an object that was never counted
            // in.
            if (!wasStored || SemiFunc.RunIsShop()) return;
            StatsManager.instance.dictionaryOfDictionaries["ingredients"][ingredientID]--;

        }


        //Returns if the item is registered in vanilla or an external REPOAlchemy
        public bool IsRegistered()
        {
            return Tools.ingredients.ContainsKey(ingredientID);
        }

        //Converts an alchemy item component to an ingredient one
        public static Ingredient ConvertToIngredient(AlchemyItem obj)
        {

            //Copy all stuff

            bool spawnAsValuable = obj.spawnAsValuable;
            // Only the fields copied here carry over; ingredientID, canStore and the other
            // Ingredient fields keep their defaults.
            string prefabID = obj.prefabID;
            Color color = obj.color;
            PhotonView photon = obj.photon;
            Sprite icon = obj.icon;
            float potScale = obj.potScale;
			bool itemPersistent = obj.itemPersistent;
			GameObject gameObject = obj.gameObject;
            //Destroy to fix duplicate components
            GameObject.Destroy(obj);

            //Add the ingredient script
            var ingredient = gameObject.AddComponent<Ingredient>();

            //Paste all stuff
            ingredient.spawnAsValuable = spawnAsValuable; 
            ingredient.prefabID = prefabID; 
            ingredient.color = color;
            ingredient.photon = photon;
            ingredient.icon = icon;
            ingredient.potScale = potScale;
			ingredient.itemPersistent = itemPersistent;

            return ingredient;
        }
    }
}
