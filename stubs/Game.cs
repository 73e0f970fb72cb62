// Stand-in for the game's own classes (REPO's code, global namespace). Not the game: each class
// keeps what is set and does the plain part of its job that src/ reads back. Methods that a
// Harmony patch in src/ hooks are kept out of inlining so that the patch holds.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
	public static StatsManager instance;
	public Dictionary<string, Dictionary<string, int>> dictionaryOfDictionaries = new Dictionary<string, Dictionary<string, int>>();

	void Awake()
	{
		instance = this;
		dictionaryOfDictionaries.Add("itemsPurchased", new Dictionary<string, int>());
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	void Start() { }

	// A new run clears the purchases.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RunStartStats()
	{
		dictionaryOfDictionaries["itemsPurchased"].Clear();
	}

	public void ItemPurchase(string itemName)
	{
		var purchased = dictionaryOfDictionaries["itemsPurchased"];
		purchased.TryGetValue(itemName, out int count);
		purchased[itemName] = count + 1;
	}

	public void ItemRemove(string itemName)
	{
		var purchased = dictionaryOfDictionaries["itemsPurchased"];
		if (purchased.TryGetValue(itemName, out int count) && count > 0) purchased[itemName] = count - 1;
	}
}

// The host sets these: singleplayer, on a level, by default.
public class SemiFunc
{
	public static bool multiplayer, masterClient, shop, arena;

	public static bool IsMultiplayer() => multiplayer;
	public static bool IsMasterClient() => multiplayer && masterClient;
	public static bool IsMasterClientOrSingleplayer() => !multiplayer || masterClient;
	public static bool RunIsShop() => shop;
	public static bool RunIsArena() => arena;
}

public class ValuableObject : MonoBehaviour
{
	public Value valuePreset;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Discover(ValuableDiscoverGraphic.State _state)
	{
		ValuableDiscover.instance.New(GetComponent<PhysGrabObject>(), _state);
		Map.instance.AddValuable(this);
	}
}

public class ValuableDiscover : MonoBehaviour
{
	public static ValuableDiscover instance;
	public List<(PhysGrabObject target, ValuableDiscoverGraphic.State state)> graphics = new List<(PhysGrabObject, ValuableDiscoverGraphic.State)>();

	void Awake() { instance = this; }

	public void New(PhysGrabObject _target, ValuableDiscoverGraphic.State _state) { graphics.Add((_target, _state)); }
}

public class ValuableDiscoverGraphic : MonoBehaviour
{
	public enum State { Discover, Reminder, Bad }
}

public class Map : MonoBehaviour
{
	public static Map instance;
	public List<ValuableObject> valuables = new List<ValuableObject>();

	void Awake() { instance = this; }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void AddValuable(ValuableObject _valuable) { valuables.Add(_valuable); }
}

public class MapCustom : MonoBehaviour
{
	public Sprite sprite;
	public Color color;
}

public class ValuableDirector : MonoBehaviour
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SetupHost() { }
}

public class ValuableVolume : MonoBehaviour
{
	public enum Type { Tiny, Small, Medium, Big, Wide, Tall, VeryTall }
	public Type VolumeType;
}

public class RoundDirector : MonoBehaviour
{
	public static RoundDirector instance;
	public List<GameObject> dollarHaulList = new List<GameObject>();

	void Awake() { instance = this; }
}

public class ExtractionPoint : MonoBehaviour
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void DestroyTheFirstPhysObjectsInHaulList()
	{
		List<GameObject> haul = RoundDirector.instance.dollarHaulList;
		if (haul.Count == 0) return;
		Destroy(haul[0]);
		haul.RemoveAt(0);
	}
}

public class Item : ScriptableObject
{
	public string itemAssetName;
	public GameObject prefab;
	public Value value;
}

public class Value : ScriptableObject
{
	public float valueMin;
	public float valueMax;
}

public class ItemAttributes : MonoBehaviour
{
	public Item item;
}

public class PhysGrabObject : MonoBehaviour
{
	public bool grabbed;
	public float indestructibleTime;

	public void DestroyPhysGrabObject() { Destroy(gameObject); }

	public void OverrideIndestructible(float time) { indestructibleTime = time; }
}

public class PhysGrabCart : MonoBehaviour
{
	public PhysGrabInCart physGrabInCart;
	public Transform thrustEffect;
}

public class PhysGrabInCart : MonoBehaviour { }

public class PhysGrabObjectGrabArea : MonoBehaviour
{
	public List<PhysGrabber> listOfAllGrabbers = new List<PhysGrabber>();
}

public class PhysGrabber : MonoBehaviour { }

public class ItemEquippable : MonoBehaviour
{
	public bool isEquipped;
	public bool IsEquipped() => isEquipped;
}

public class ItemToggle : MonoBehaviour
{
	public bool toggleState;
}

public class EnemyRigidbody : MonoBehaviour { }

public class EnemyHealth : MonoBehaviour
{
	public int health = 100;
	public void Hurt(int _damage, Vector3 _hurtDirection) { health -= _damage; }
}

public class PlayerTumble : MonoBehaviour
{
	public PlayerAvatar playerAvatar;
}

public class PlayerAvatar : MonoBehaviour
{
	public PlayerHealth playerHealth;
}

public class PlayerHealth : MonoBehaviour
{
	public int health = 100;
	public void Hurt(int damage, bool savingGrace, int enemyIndex = -1) { health -= damage; }
}

public class PlayerDeathHead : MonoBehaviour { }

public static class ListExtensions
{
	// Shuffles in place (Fisher-Yates).
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			(list[i], list[j]) = (list[j], list[i]);
		}
	}
}
