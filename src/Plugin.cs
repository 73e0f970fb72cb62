/*
 * Entry point of the plugin. Awake binds the configuration, loads the asset bundle beside the
 * plugin file, registers the ingredient discover state, and loads the map icon and crafted value
 * preset. It then builds the cauldron prefab and finally applies every Harmony patch in the
 * assembly. LoadCauldron attaches the Cauldron script and four ObjectSource rack slots to the
 * bundled prefab, wires its sounds and shop price, and registers it as an item. The static fields
 * here are read by the patches and ObjectSource at game time.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Playables;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using BepInEx.Configuration;
using REPOLib.Modules;

namespace REPOAlchemy
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    [BepInDependency("REPOLib")]
    [BepInProcess("REPO.exe")]
	public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// new hides the inherited instance Logger so other classes can log through Plugin.Logger.
        /// </summary>
        internal static new ManualLogSource Logger;

        /// <summary>
        /// Harmony instance keyed by the plugin GUID; PatchAll on it applies the classes marked
        /// HarmonyPatch.
        /// </summary>
        Harmony harmony = new Harmony(PluginInfo.PLUGIN_GUID);

        public static ConfigEntry<bool> unlimitedIngredients;

        /// <summary>
        /// Read in ValuableDirectorPatch as an inclusive range; a max of 0 or below turns
        /// ingredient spawning off.
        /// </summary>
        public static ConfigEntry<int> ingredientSpawnsMax;
        public static ConfigEntry<int> ingredientSpawnsMin;
        public static ConfigEntry<int> maxIngredientsTransferred;

        public static ConfigEntry<bool> startWithCauldron;
        public static ConfigEntry<bool> purchaseableCauldron;

        public static ConfigEntry<int> cauldronMinPrice;
        public static ConfigEntry<int> cauldronMaxPrice;

        AssetBundle assetBundle;
        /// <summary>
        /// Assigned as valuePreset to valuables spawned on a rack by ObjectSource.SpawnObject.
        /// </summary>
        public static Value craftedValue;

        public static Sprite mapIcon;

        public static ValuableDiscoverGraphic.State ingredientDiscoverState;

        /// <summary>
        /// Order matters: configs come first because LoadCauldron reads prices and purchase flags,
        /// the bundle must load before any asset, and patches go in last once the statics they use
        /// are set.
        /// </summary>
        void Awake()
        {
            Logger = base.Logger;

            SetUpConfigs();

            // The bundle file "repoalchemy" is expected in the same folder as the plugin assembly.
            assetBundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "repoalchemy"));

            ingredientDiscoverState = CustomDiscoverStateLib.CustomDiscoverState.AddNewDiscoverGraphic(new Color(0.41f,0.2f,1.0f,0.075f),new Color(0.41f,0.2f,1.0f,0.75f)) ;

            mapIcon = assetBundle.LoadAsset<Sprite>("Assets/Mods/REPOAlchemy/Map Icon Small.png");

            craftedValue = assetBundle.LoadAsset<Value>("Assets/Mods/REPOAlchemy/Cauldron/Value - Ingredient.asset");




            //Add cauldron
            LoadCauldron();


			harmony.PatchAll();

            Logger.LogInfo($"Plugin {PluginInfo.PLUGIN_GUID} is loaded!");
        }

        void SetUpConfigs()
        {
            unlimitedIngredients = Config.Bind("Ingredients", "Unlimited Ingredients (CHEAT)", false, "Should the POT provide unlimited ingredients");
            ingredientSpawnsMax = Config.Bind("Ingredients", "Ingredients Spawn Max", 4, "The maximum amount of ingredients to spawn per level");
            ingredientSpawnsMin = Config.Bind("Ingredients", "Ingredients Spawn Min", 1, "The minimum amount of ingredients to spawn per level");
            maxIngredientsTransferred = Config.Bind("Ingredients", "Max Ingredients Transferred", 2, "The maximum number of ingredients that can be transferred between levels");

            startWithCauldron = Config.Bind("Cauldron", "Start With Cauldron", true, "Start each game with a P.O.T.");
            purchaseableCauldron = Config.Bind("Cauldron", "Purchaseable Cauldron", true, "Should the P.O.T. be purchaseable\nOnly works if Start With Cauldron is false");

            cauldronMinPrice = Config.Bind("Cauldron", "Cauldron Min Price", 3500, "Minimum price the P.O.T. should cost (before multipliers)\nDefault is identical to the Pocket C.A.R.T.");
            cauldronMaxPrice = Config.Bind("Cauldron", "Cauldron Max Price", 4500, "Maximum price the P.O.T. should cost (before multipliers)\nDefault is identical to the Pocket C.A.R.T.");

        }
        /// <summary>
        /// Edits the bundled prefab itself, so every cauldron instanced from it later carries these
        /// components and values.
        /// </summary>
        void LoadCauldron()
        {
            GameObject cauldron = assetBundle.LoadAsset<GameObject>("Assets/Mods/REPOAlchemy/Cauldron/Cauldron.prefab");
            
            //Add script to prefab
            Cauldron cauldronScript = cauldron.AddComponent<Cauldron>();

            //Register prefab as an item (needed for shop buying)
            Item cauldronItem = assetBundle.LoadAsset<Item>("Assets/Mods/REPOAlchemy/Cauldron/Cauldron.asset");
            cauldronItem.prefab = cauldron;

            //Set script instance since it only happens on awake otherwise and we need it to be accessible before then
            Cauldron.instance = cauldronScript;

            //Set min/max price from config
            cauldron.GetComponent<ItemAttributes>().item.value.valueMin = cauldronMinPrice.Value;
            cauldron.GetComponent<ItemAttributes>().item.value.valueMax = cauldronMaxPrice.Value;

            // Transform.Find returns null on a wrong path, so these paths must match the prefab
            // hierarchy exactly.
            Transform racks = cauldron.transform.Find("Model/Cauldron/Armature/Root/RackFlap/Racks");

            //Add all 4 slots as sources
            cauldronScript.sources.Add(racks.Find("RackLeft/RackSurfaceLeft/Slot.000").gameObject.AddComponent<ObjectSource>());
			// Slots are added in name order, so sources index 0 to 3 matches Slot.000 to Slot.003.
			cauldronScript.sources.Add(racks.Find("RackSurfaceCenter/Slot.001").gameObject.AddComponent<ObjectSource>());
			cauldronScript.sources.Add(racks.Find("RackSurfaceCenter/Slot.002").gameObject.AddComponent<ObjectSource>());
			cauldronScript.sources.Add(racks.Find("RackRight/RackSurfaceRight/Slot.003").gameObject.AddComponent<ObjectSource>());



            //Set up sounds
			cauldronScript.openSound = assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Open1.ogg");
			cauldronScript.closeSound = assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Close1.ogg");
			cauldronScript.restockSound = assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Restock1.ogg");

            cauldronScript.shakeSounds = new List<AudioClip>() { assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Shake1.ogg"),
															assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Shake2.ogg"),
															assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Shake3.ogg"),
															assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Shake4.ogg"),
															assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Shake5.ogg"),
															assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Shake6.ogg"),
															assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Shake7.ogg"),
															assetBundle.LoadAsset<AudioClip>("Assets/Mods/REPOAlchemy/Cauldron/Shake8.ogg")};

            //Add item to game
            if (purchaseableCauldron.Value || startWithCauldron.Value)
            {
                // Registered when either flag is set; starting with the cauldron needs the item
                // known so StatsManagerStartStatsPatch can purchase it.
                Items.RegisterItem(cauldronItem);
            }
            cauldron.GetComponent<PhysGrabCart>().thrustEffect = cauldron.transform.Find("ThrustEffect");
            Logger.LogInfo("Cauldron Loaded!");

        }

    }
    /// <summary>
    /// Constants shared by the BepInPlugin attribute and the Harmony id.
    /// </summary>
    public class PluginInfo
    {
        public const string PLUGIN_GUID = "REPOAlchemy";
        public const string PLUGIN_NAME = "REPOAlchemy";
        public const string PLUGIN_VERSION = "0.0.0";
    }
}
