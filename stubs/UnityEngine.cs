// Stand-in for UnityEngine, the Unity engine that runs REPO.exe. It is not Unity: objects, the
// hierarchy, cloning, destroy-as-null, a fixed-step frame loop with coroutines, a box overlap and
// a text asset bundle, with only the members that src/ calls. No physics, rendering or sound:
// those components keep what is set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public override bool Equals(object o) => base.Equals(o);
		public override int GetHashCode() => base.GetHashCode();

		// As in Unity, the object goes at the end of the current loop step, at once outside one.
		public static void Destroy(Object obj)
		{
			if (obj is null) return;
			if (Loop.stepping) Loop.pendingDestroy.Add(obj);
			else obj.DestroyNow();
		}
		internal virtual void DestroyNow() { destroyed = true; }

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = GameObject.CopyTree(original, null, map);
			copy.name = original.name + "(Clone)";
			copy.transform.localPosition = position;
			copy.transform.localRotation = rotation;
			foreach (var pair in map)
			{
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
			}
			if (copy.activeInHierarchy) copy.AwakeAll();
			return copy;
		}

		// Public fields are copied, references into the cloned hierarchy pointed at their copies,
		// List<T> fields copied as new lists; other reference types keep the clone's own value.
		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			// Only public fields are copied, so private fields keep the new component's defaults
			// even when they are marked serialized, unlike Unity, which copies every serialized
			// field, private ones included, and copies plain serializable classes as new objects.
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(from);
					if (value is IList list && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
					{
						var copy = (IList)Activator.CreateInstance(f.FieldType);
						foreach (object item in list) copy.Add(Remap(item, map));
						f.SetValue(to, copy);
					}
					else if (value == null || value is Object || value is string || f.FieldType.IsValueType)
					{
						f.SetValue(to, Remap(value, map));
					}
				}
			}
		}
		static object Remap(object value, Dictionary<Object, Object> map) =>
			value is Object o && map.TryGetValue(o, out Object copy) ? copy : value;

		public static T[] FindObjectsOfType<T>() where T : Object =>
			GameObject.live.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
	}

	public sealed class GameObject : Object
	{
		internal static List<GameObject> live = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public Transform transform;
		public int layer;
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			live.Add(this);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Activation here only runs Awake, once per component, and never calls OnEnable or
		/// OnDisable, unlike Unity, which calls them each time the object becomes active or
		/// inactive in the hierarchy.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
			if (activeInHierarchy) AwakeAll();
		}

		internal void AwakeAll()
		{
			foreach (Component c in components.ToList())
			{
				if (c is MonoBehaviour b) b.TryAwake();
			}
			foreach (Transform child in transform.children.ToList())
			{
				if (child.gameObject.activeSelf) child.gameObject.AwakeAll();
			}
		}

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		internal Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			Attach(c);
			if (c is MonoBehaviour b && activeInHierarchy) b.TryAwake();
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		internal static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name) { layer = original.layer, activeSelf = original.activeSelf };
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			if (parent != null) copy.transform.SetParentLocal(parent);
			foreach (Component c in original.components)
			{
				if (c is Transform) continue;
				var made = (Component)Activator.CreateInstance(c.GetType());
				copy.Attach(made);
				map[c] = made;
			}
			foreach (Transform child in original.transform.children) CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			destroyed = true;
			live.Remove(this);
			foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyNow();
			foreach (Component c in components.ToList()) c.destroyed = true;
			if (transform.parent != null) transform.parent.children.Remove(transform);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default;
		}

		/// <summary>
		/// This object and its children are searched even when inactive, unlike Unity's default,
		/// which returns a component only from an active GameObject.
		/// </summary>
		public T GetComponentInChildren<T>()
		{
			T found = gameObject.GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in transform.children)
			{
				found = child.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default;
		}

		internal override void DestroyNow()
		{
			destroyed = true;
			gameObject.components.Remove(this);
		}
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		// Setting the parent keeps the world position.
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 world = position;
				SetParentLocal(value);
				position = world;
			}
		}

		internal void SetParentLocal(Transform value)
		{
			parentTransform?.children.Remove(this);
			parentTransform = value;
			value?.children.Add(this);
		}

		public Vector3 position
		{
			// The parent's rotation and scale are ignored: a child at local (1, 0, 0) under a
			// parent at (2, 0, 0) with scale 3 is at (3, 0, 0) here, where Unity puts it at (5, 0,
			// 0).
			get => parent == null ? localPosition : parent.position + localPosition;
			set => localPosition = parent == null ? value : value - parent.position;
		}

		public Quaternion rotation
		{
			// The world rotation here is just the local one, with no parent rotation composed in,
			// unlike Unity.
			get => localRotation;
			set => localRotation = value;
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 up = parent == null ? Vector3.one : parent.lossyScale;
				return new Vector3(up.x * localScale.x, up.y * localScale.y, up.z * localScale.z);
			}
		}

		public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
		{
			this.localPosition = localPosition;
			this.localRotation = localRotation;
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken, started;

		internal void TryAwake()
		{
			if (awoken) return;
			awoken = true;
			Loop.Call(this, "Awake");
		}

		public void StartCoroutine(IEnumerator routine) => Loop.Resume(new Loop.Routine { owner = this, body = routine });

		public static void print(object message) => Console.WriteLine(message);
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// The frame loop, the one host-facing call: Loop.Step(n) runs n fixed steps of 0.02 s.
	public static class Loop
	{
		internal static bool stepping;
		internal static List<Object> pendingDestroy = new List<Object>();
		static List<Routine> routines = new List<Routine>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public float resumeAt;
		}

		public static void Step(int steps = 1)
		{
			for (int n = 0; n < steps; n++)
			{
				stepping = true;
				foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
				{
					b.started = true;
					Call(b, "Start");
				}
				foreach (MonoBehaviour b in Behaviours()) Call(b, "FixedUpdate");
				// Each pass takes a fresh list, so a behaviour awoken during the Start or
				// FixedUpdate pass gets FixedUpdate or Update in this step and its Start only in
				// the next one, unlike Unity, which calls Start before a script's first Update.
				foreach (MonoBehaviour b in Behaviours()) Call(b, "Update");
				foreach (Routine r in routines.ToList())
				{
					if (r.resumeAt > Time.time + 0.0001f) continue;
					routines.Remove(r);
					// Only a destroyed owner drops a routine here, whereas Unity also stops a
					// MonoBehaviour's coroutines when its GameObject is deactivated.
					if (r.owner) Resume(r);
				}
				Time.time += Time.fixedDeltaTime;
				stepping = false;
				foreach (Object o in pendingDestroy.ToList()) o.DestroyNow();
				pendingDestroy.Clear();
			}
		}

		static List<MonoBehaviour> Behaviours() =>
			GameObject.live.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.awoken && b).ToList();

		// Found by name through the type chain, private ones too, the most derived winning.
		internal static void Call(MonoBehaviour b, string name)
		{
			if (!methods.TryGetValue((b.GetType(), name), out MethodInfo method))
			{
				for (Type t = b.GetType(); method == null && t != null; t = t.BaseType)
				{
					method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
				}
				methods[(b.GetType(), name)] = method;
			}
			if (method == null) return;
			Run(() =>
			{
				try { method.Invoke(b, null); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			});
		}

		internal static void Resume(Routine r)
		{
			Run(() =>
			{
				if (!r.body.MoveNext()) return;
				r.resumeAt = Time.time + (r.body.Current is WaitForSeconds wait ? wait.seconds : 0f);
				routines.Add(r);
			});
		}

		// As in Unity, an exception is logged and the loop goes on.
		static void Run(Action action)
		{
			try { action(); }
			catch (Exception e) { Console.Error.WriteLine(e); }
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float fixedDeltaTime => 0.02f;
		/// <summary>
		/// deltaTime is fixed at 0.02 s here, the same as fixedDeltaTime, whereas in Unity it is
		/// the measured length of the last frame.
		/// </summary>
		public static float deltaTime => 0.02f;
	}

	public static class Physics
	{
		// The colliders of live, active objects whose position lies in the axis-aligned box.
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) =>
			Object.FindObjectsOfType<Collider>().Where(c =>
			{
				// The orientation is ignored and each collider counts as the single point of its
				// transform's position, unlike Unity, which tests the collider's volume against
				// the rotated box.
				Vector3 d = c.transform.position - center;
				return Math.Abs(d.x) <= halfExtents.x && Math.Abs(d.y) <= halfExtents.y && Math.Abs(d.z) <= halfExtents.z;
			}).ToArray();
	}

	public class Collider : Component { }

	public static class LayerMask
	{
		static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "PhysGrabObject" };
		public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool detectCollisions = true;
	}

	public class Light : Component
	{
		public Color color;
		public float intensity;
	}

	public class ParticleSystem : Component
	{
		public Color startColor;
		public bool loop;
		public bool isPlaying;
		public void Play() { isPlaying = true; }
	}

	public class Animator : Component
	{
		public Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public List<string> triggers = new List<string>();
		public void SetBool(string name, bool value) { bools[name] = value; }
		public void SetTrigger(string name) { triggers.Add(name); }
	}

	public class AudioSource : Component
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public List<AudioClip> played = new List<AudioClip>();
		public void Play() { played.Add(clip); }
		public void PlayOneShot(AudioClip clip) { played.Add(clip); }
	}

	public class SpriteRenderer : Component
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		/// <summary>
		/// Components are compared exactly here, unlike Unity's Vector3 ==, which also counts
		/// vectors that differ only by a tiny distance as equal.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object o) => o is Vector3 v && v == this;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public static Quaternion identity => new Quaternion { w = 1 };
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		public static Color magenta => new Color(1, 0, 1);
	}

	public static class Mathf
	{
		public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
		public static float MoveTowards(float current, float target, float maxDelta) =>
			Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		// The upper bound is excluded; an empty range gives the lower bound.
		public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
		public static int RandomRangeInt(int minInclusive, int maxExclusive) => Range(minInclusive, maxExclusive);
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// The new instance gets no Awake or OnEnable call, unlike Unity, which calls both when it
		/// creates a ScriptableObject.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
	}

	public class Sprite : Object { }

	public class AudioClip : Object { }

	public class GraphicsBuffer { }

	public class HideInInspector : Attribute { }

	public class CreateAssetMenu : Attribute
	{
		public string menuName;
		public string fileName;
		public int order;
	}

	// Reads the text form of a bundle: a JSON object from asset path to asset. An asset is
	// {"type": T, field: value, ...}; a GameObject adds "components" and "children" (nodes with
	// "name", "position", "scale"). A string value "@path" is another asset, "#a/b" an object
	// inside the same prefab, and a nested object an asset of its own.
	public class AssetBundle
	{
		JsonElement assets;
		Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static AssetBundle LoadFromFile(string path) =>
			File.Exists(path) ? new AssetBundle { assets = JsonDocument.Parse(File.ReadAllText(path)).RootElement } : null;

		public T LoadAsset<T>(string name) where T : Object => Load(name) as T;

		Object Load(string path)
		{
			if (loaded.TryGetValue(path, out Object asset)) return asset;
			if (!assets.TryGetProperty(path, out JsonElement json)) return null;
			asset = Make(json, Path.GetFileNameWithoutExtension(path));
			loaded[path] = asset;
			return asset;
		}

		Object Make(JsonElement json, string name)
		{
			Type type = TypeNamed(json.GetProperty("type").GetString());
			if (type != typeof(GameObject))
			{
				var asset = (Object)Activator.CreateInstance(type);
				asset.name = name;
				Fill(asset, json, null);
				return asset;
			}
			var filled = new List<(Component, JsonElement)>();
			GameObject root = Node(json, name, null, filled);
			foreach (var (component, fields) in filled) Fill(component, fields, root.transform);
			return root;
		}

		GameObject Node(JsonElement json, string name, Transform parent, List<(Component, JsonElement)> filled)
		{
			var node = new GameObject(name);
			// A prefab is kept inactive, so its components get no Awake.
			if (parent == null) node.SetActive(false);
			else node.transform.SetParentLocal(parent);
			if (json.TryGetProperty("position", out JsonElement p)) node.transform.localPosition = Vector(p);
			if (json.TryGetProperty("scale", out JsonElement s)) node.transform.localScale = Vector(s);
			if (json.TryGetProperty("components", out JsonElement components))
			{
				foreach (JsonElement c in components.EnumerateArray())
				{
					filled.Add((node.AddComponent(TypeNamed(c.GetProperty("type").GetString())), c));
				}
			}
			if (json.TryGetProperty("children", out JsonElement children))
			{
				foreach (JsonElement child in children.EnumerateArray())
				{
					Node(child, child.GetProperty("name").GetString(), node.transform, filled);
				}
			}
			return node;
		}

		void Fill(object target, JsonElement json, Transform root)
		{
			foreach (JsonProperty field in json.EnumerateObject())
			{
				FieldInfo f = target.GetType().GetField(field.Name);
				if (f != null) f.SetValue(target, Read(field.Value, f.FieldType, root));
			}
		}

		object Read(JsonElement value, Type type, Transform root)
		{
			switch (value.ValueKind)
			{
				case JsonValueKind.Number: return Convert.ChangeType(value.GetDouble(), type);
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Object: return Make(value, "");
			}
			string text = value.GetString();
			if (text.StartsWith("@")) return Load(text.Substring(1));
			if (!text.StartsWith("#")) return text;
			Transform found = root.Find(text.Substring(1));
			if (type == typeof(GameObject)) return found.gameObject;
			return type == typeof(Transform) ? found : found.gameObject.components.FirstOrDefault(type.IsInstanceOfType);
		}

		static Vector3 Vector(JsonElement v) => new Vector3(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle());

		static Type TypeNamed(string name) => typeof(Object).Assembly.GetTypes().First(t => t.Name == name);
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
	}
}

namespace UnityEngine.Playables
{
	public struct PlayableGraph { }
}
