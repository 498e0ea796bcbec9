// Stand-in for the Unity engine: objects, components, transforms, coroutines, time, input, resources, scenes and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		static bool IsNull(Object o) => (object)o == null || o.destroyed;

		/// <summary>A destroyed object equals null and converts to false, as in Unity.</summary>
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		public override string ToString() => name + " (" + GetType().FullName + ")";

		/// <summary>Destroyed at the end of the frame.</summary>
		public static void Destroy(Object obj) => StandIn.Destroy(obj);
		public static void DestroyImmediate(Object obj) => StandIn.DestroyNow(obj);

		/// <summary>A root object so marked survives scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			// A child object, or a component on one, is flagged here with no message. Unity logs a
			// warning that DontDestroyOnLoad only works for root GameObjects.
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.dontDestroy = true;
		}

		/// <summary>The objects, or the components of objects, active in the scene (no assets).</summary>
		public static T[] FindObjectsOfType<T>() where T : Object =>
			StandIn.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.Prepend<Object>(go)).OfType<T>().ToArray();

		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, default, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, default, default);

		/// <summary>
		/// Copies the whole hierarchy of the original: new objects and components, the stand-in state (CopyFrom), then the
		/// serialized fields, with references into the hierarchy pointed at the copies. Then Awake/OnEnable for the live copy.
		/// </summary>
		static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			// Only a GameObject or a Component can be cloned here: any other Object, such as an
			// AnimationClip or a TextAsset, makes this cast throw InvalidCastException. Unity's
			// Instantiate copies any Object.
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			foreach (var pair in map)
			{
				if (!(pair.Key is Component sc)) continue;
				var dc = (Component)pair.Value;
				dc.CopyFrom(sc);
				if (sc is Behaviour sb) ((Behaviour)dc).isEnabled = sb.isEnabled;
				CopyFields(sc, dc, sc.GetType(), map);
			}
			Transform t = copy.transform;
			if (parent != null) t.SetParent(parent, false);
			if (placed)
			{
				t.position = position;
				t.rotation = rotation;
			}
			else if (parent == null)
			{
				t.position = src.transform.position;
				t.rotation = src.transform.rotation;
			}
			if (StandIn.Live(copy)) StandIn.Activate(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.transform.GetType()) { active = src.active, tag = src.tag, layer = src.layer };
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (var sc in src.components.Skip(1))
			{
				var c = (Component)Activator.CreateInstance(sc.GetType(), true);
				c.gameObject = go;
				go.components.Add(c);
				map[sc] = c;
			}
			foreach (var child in src.children)
			{
				var cc = CopyTree(child, map);
				cc.parent = go;
				go.children.Add(cc);
			}
			return go;
		}

		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.</summary>
		static List<FieldInfo> SerializedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var list)) return list;
			list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType))
						list.Add(f);
			return fieldCache[type] = list;
		}

		static bool Serialized(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
			return !t.IsGenericType && !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
		}

		/// <summary>What the editor's serialization leaves in a scene or prefab component: null strings, arrays, lists and [Serializable] classes become empty ones.</summary>
		internal static void FillDefaults(object obj, Type type, int depth = 0)
		{
			if (depth > 7) return;
			foreach (var f in SerializedFields(type))
			{
				Type t = f.FieldType;
				object v = f.GetValue(obj);
				if (v == null && !typeof(Object).IsAssignableFrom(t))
				{
					if (t == typeof(string)) v = "";
					else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else v = Activator.CreateInstance(t, true);
					f.SetValue(obj, v);
				}
				if (v != null && !t.IsValueType && !(v is string) && !(v is Object) && !(v is IList)) FillDefaults(v, t, depth + 1);
			}
		}

		static bool Element(Type t) => Serialized(t) && !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(type)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Array a)
			{
				var b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) b.SetValue(CopyValue(a.GetValue(i), map), i);
				return b;
			}
			if (v is IList list)
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (var e in list) l.Add(CopyValue(e, map));
				return l;
			}
			// a [Serializable] struct (v is already a fresh box) or class
			object c = t.IsValueType ? v : Activator.CreateInstance(t, true);
			CopyFields(v, c, t, map);
			return c;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly List<GameObject> children = new List<GameObject>();
		internal GameObject parent;
		internal bool active = true;
		internal bool isAsset;
		internal bool dontDestroy;
		Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, typeof(Transform)) { }

		internal GameObject(string name, Type transformType)
		{
			this.name = name;
			isAsset = StandIn.AssetMode;
			tr = (Transform)Activator.CreateInstance(transformType, true);
			tr.gameObject = this;
			components.Add(tr);
			if (!isAsset) StandIn.objects.Add(this);
		}

		public Transform transform => tr;
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeInHierarchy => active && (parent == null || parent.activeInHierarchy);

		public bool CompareTag(string tag) => this.tag == tag;

		/// <summary>OnEnable/OnDisable for the hierarchy when it enters or leaves the active hierarchy; inactive objects' coroutines stop.</summary>
		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (!StandIn.Live(this) || was == activeInHierarchy) return;
			if (value) StandIn.Activate(this);
			else StandIn.Deactivate(this);
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			list.AddRange(go.components.OfType<T>());
			foreach (var child in go.children) Collect(child, includeInactive, list);
		}

		public T GetComponentInParent<T>()
		{
			// Inactive objects on the way up are searched too, and disabled components are
			// returned. Unity's GetComponentInParent<T>() with no argument skips components on
			// inactive GameObjects.
			for (var go = this; go != null; go = go.parent)
				foreach (var c in go.components)
					if (c is T t) return t;
			return default;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>Adds the [RequireComponent] types first; a RectTransform replaces the Transform. Awake and OnEnable run at once on a live active object.</summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in req.types)
					if (GetComponent(t) == null) AddComponent(t);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type.IsInstanceOfType(tr)) return tr;
				var old = tr;
				tr = (Transform)Activator.CreateInstance(type, true);
				tr.gameObject = this;
				tr.CopyFrom(old);
				components[0] = tr;
				old.destroyed = true;
				return tr;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (StandIn.AssetMode || StandIn.building) Object.FillDefaults(c, type);
			if (StandIn.Live(this)) StandIn.Wake(c);
			return c;
		}

		internal void Send(string message, object arg)
		{
			foreach (var c in components.ToArray())
				if (!c.destroyed) StandIn.Call(c, StandIn.FindMethod(c.GetType(), message, 1), arg);
		}

		/// <summary>An active object by name, or by path "A/B/C" (its parent named B, B's parent A; a leading '/' means from a root).</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (var go in StandIn.objects)
			{
				if (!go.activeInHierarchy) continue;
				var at = go;
				int i = parts.Length - 1;
				while (i >= 0 && at != null && at.name == parts[i])
				{
					at = at.parent;
					i--;
				}
				if (i < 0 && (!name.StartsWith("/") || at == null)) return go;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined in the project matches nothing here, so this gives null and
		/// FindGameObjectsWithTag an empty array. Unity throws a UnityException for an undefined
		/// tag.
		/// </summary>
		public static GameObject FindWithTag(string tag) => StandIn.objects.FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);
		public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
		public static GameObject[] FindGameObjectsWithTag(string tag) => StandIn.objects.Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
	}

	public class Component : Object
	{
		internal bool awoken, started, enabledCalled;
		StandIn.Messages msgs;
		internal StandIn.Messages messages => msgs ?? (msgs = StandIn.MessagesOf(GetType()));

		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }

		public bool CompareTag(string tag) => gameObject.CompareTag(tag);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

		/// <summary>Instantiate calls it on each cloned component before the serialized fields are copied; stand-in components copy their own state here.</summary>
		internal virtual void CopyFrom(Component source) { }
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (!StandIn.Live(gameObject) || !gameObject.activeInHierarchy) return;
				if (value) StandIn.Wake(this);
				else StandIn.Sleep(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>Runs the routine up to its first yield at once; fails on an inactive object, as in Unity.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy || gameObject.isAsset)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var r = new Coroutine { owner = this };
			r.stack.Push(routine);
			StandIn.routines.Add(r);
			StandIn.Step(r);
			return r;
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = StandIn.FindMethod(GetType(), methodName, 1);
			return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
		}

		public void StopAllCoroutines()
		{
			foreach (var r in StandIn.routines)
				if (r.owner == this) r.done = true;
		}

		/// <summary>Calls the method (by name) after time seconds of scaled time.</summary>
		public void Invoke(string methodName, float time)
		{
			StandIn.invokes.Add(new Invocation { owner = this, method = methodName, at = Time.now + time, frame = Time.frame });
		}

		public void CancelInvoke() => StandIn.invokes.RemoveAll(i => i.owner == this);
		public void CancelInvoke(string methodName) => StandIn.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
	}

	/// <summary>Position, rotation and scale relative to the parent; the hierarchy itself is kept by the GameObjects.</summary>
	public class Transform : Component, IEnumerable
	{
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 scale = Vector3.one;

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value.Normalized(); }
		public Vector3 localScale { get => scale; set => scale = value; }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => parent == null ? localPos : parent.ToWorld(localPos);
			set => localPos = parent == null ? value : parent.ToLocal(value);
		}

		public Quaternion rotation
		{
			get => parent == null ? localRot : parent.rotation * localRot;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value.Normalized();
		}

		Vector3 lossyScale => parent == null ? scale : Vector3.Scale(parent.lossyScale, scale);

		Vector3 ToWorld(Vector3 p)
		{
			var v = localPos + localRot * Vector3.Scale(scale, p);
			return parent == null ? v : parent.ToWorld(v);
		}

		Vector3 ToLocal(Vector3 p)
		{
			if (parent != null) p = parent.ToLocal(p);
			var v = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(v.x, scale.x), Div(v.y, scale.y), Div(v.z, scale.z));
		}

		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Transform parent
		{
			get => gameObject.parent?.transform;
			set => SetParent(value);
		}

		public int childCount => gameObject.children.Count;
		/// <summary>
		/// An index out of range throws ArgumentOutOfRangeException from the list here. Unity
		/// throws a UnityException saying the Transform child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) => gameObject.children[index].transform;

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			GameObject go = gameObject, np = p == null ? null : p.gameObject;
			if (go.parent == np) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			go.parent?.children.Remove(go);
			go.parent = np;
			np?.children.Add(go);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			if (StandIn.Live(go) && was != go.activeInHierarchy)
			{
				if (was) StandIn.Deactivate(go);
				else StandIn.Activate(go);
			}
		}

		public int GetSiblingIndex() => gameObject.parent?.children.IndexOf(gameObject) ?? StandIn.objects.Where(o => o.parent == null).ToList().IndexOf(gameObject);

		public void SetSiblingIndex(int index)
		{
			var siblings = gameObject.parent?.children;
			// A root object keeps its place here, since only children of a parent are reordered.
			// Unity's SetSiblingIndex also reorders root objects within the scene.
			if (siblings == null) return;
			siblings.Remove(gameObject);
			siblings.Insert(Math.Clamp(index, 0, siblings.Count), gameObject);
		}

		/// <summary>A child by name, or a descendant by path "B/C"; inactive ones too.</summary>
		public Transform Find(string n)
		{
			GameObject at = gameObject;
			foreach (var part in n.Split('/'))
			{
				at = at.children.FirstOrDefault(c => c.name == part);
				if (at == null) return null;
			}
			return at.transform;
		}

		public Transform FindChild(string n) => Find(n);

		/// <summary>As Unity's: by index, so children moved away while iterating are skipped.</summary>
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < childCount; i++) yield return GetChild(i);
		}

		internal override void CopyFrom(Component source)
		{
			var s = (Transform)source;
			localPos = s.localPos;
			localRot = s.localRot;
			scale = s.scale;
		}
	}

	/// <summary>UI layout values kept as plain fields; anchoredPosition is the local position.</summary>
	public class RectTransform : Transform
	{
		/// <summary>
		/// These layout fields are independent here: setting offsetMin, offsetMax, sizeDelta or the
		/// anchors changes none of the others. In Unity, offsetMin and offsetMax are computed from
		/// the anchors, anchoredPosition and sizeDelta, and setting them moves and resizes the
		/// rect.
		/// </summary>
		public Vector2 sizeDelta;
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 offsetMin;
		public Vector2 offsetMax;

		public Vector2 anchoredPosition
		{
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
	}

	// ---- coroutines ----

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal double until;
		internal int frame;
		internal bool done;
	}

	/// <summary>Waits the given seconds of scaled time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>A yield that waits while keepWaiting is true (a nested enumerator for the coroutine runner).</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	// ---- engine services ----

	public static class Time
	{
		internal static double now, unscaledNow;
		internal static int frame;

		public static float unscaledTime => (float)unscaledNow;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1;
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static float mouseX, mouseY;

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);

		/// <summary>Where the host has moved the mouse to, in pixels (the left button is KeyCode.Mouse0).</summary>
		public static Vector3 mousePosition { get; internal set; }

		/// <summary>"Mouse X"/"Mouse Y": what the host moved the mouse by this frame; other axes are 0.</summary>
		public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouseX : axisName == "Mouse Y" ? mouseY : 0;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(StandIn.DataPath);
				return StandIn.DataPath;
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Out.WriteLine(message?.ToString() ?? "Null");
		/// <summary>
		/// Errors are written to standard output exactly as Log writes, with no error level and no
		/// stack trace. Unity's console and log mark them as errors.
		/// </summary>
		public static void LogError(object message) => Log(message);
	}

	public static class Resources
	{
		/// <summary>A prefab registered under the path, else a TextAsset from StandIn.ResourcesFolder (case-insensitive, no extension), else null.</summary>
		public static Object Load(string path) => StandIn.Load(path);
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };

		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Obstacle" };

		/// <summary>Unity's built-in layers, and the game's "Obstacle" as layer 8; -1 for other names.</summary>
		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
	}

	// ---- attributes ----

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	/// <summary>AddComponent adds the required component types first.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] types;
		/// <summary>
		/// Only the one-type constructor exists here. Unity also has RequireComponent(Type, Type)
		/// and RequireComponent(Type, Type, Type).
		/// </summary>
		public RequireComponent(Type type) { types = new[] { type }; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
		Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
		JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
		JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
		public string name { get; internal set; }
	}

	/// <summary>The load happens at the start of the next frame: roots not kept by DontDestroyOnLoad are destroyed, then the registered build runs.</summary>
	public static class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) => StandIn.RequestScene(sceneBuildIndex);
		public static void LoadScene(string sceneName) => StandIn.RequestScene(sceneName);
		public static Scene GetActiveScene() => new Scene { buildIndex = StandIn.sceneIndex, name = StandIn.sceneName };
	}
}
