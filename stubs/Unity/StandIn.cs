// Stand-in for the Unity engine: the host's API (frames, keys, scenes, prefabs) and the engine loop that runs the scripts.
//
// Internal members the other stand-in files may use:
//   StandIn.OnReset, BeforeUpdate, AfterUpdate  events (see the host API below)
//   StandIn.AllObjects                 a copy of the list of live scene GameObjects (no assets, no destroyed ones), in creation order
//   StandIn.LogException(e)            prints an exception as Unity's console does
//   GameObject.Send(message, arg)      calls a message by name (private ones too) on every component of the object, enabled or not
//   Component.CopyFrom(source)         override it to copy a stand-in component's own state when Instantiate clones it
// Stand-in components get the messages Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy too if they declare them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class StandIn
	{
		const float FrameTime = 1f / 60f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, TextAsset> texts = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);
		static int? pendingScene;
		internal static int sceneIndex = -1;
		internal static string sceneName = "";
		/// <summary>True while a scene's build callback runs: Awake and OnEnable wait until it returns.</summary>
		internal static bool building;

		/// <summary>While true, new GameObjects are assets (prefabs): not in the scene, never sent messages.</summary>
		public static bool AssetMode { get; set; }
		public static string DataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityStandIn");
		public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		internal static event Action OnReset;
		internal static event Action BeforeUpdate;
		internal static event Action AfterUpdate;

		internal static List<GameObject> AllObjects => new List<GameObject>(objects);

		/// <summary>Destroys everything (no messages), forgets scenes, prefabs and resources, and restarts time and input.</summary>
		public static void Reset()
		{
			foreach (var go in objects)
			{
				go.destroyed = true;
				foreach (var c in go.components) c.destroyed = true;
			}
			objects.Clear();
			routines.Clear();
			invokes.Clear();
			toDestroy.Clear();
			scenes.Clear();
			prefabs.Clear();
			texts.Clear();
			pendingScene = null;
			sceneIndex = -1;
			sceneName = "";
			building = false;
			AssetMode = false;
			Time.now = Time.unscaledNow = 0;
			Time.deltaTime = Time.unscaledDeltaTime = 0;
			Time.timeScale = 1;
			Time.frame = 0;
			Input.held.Clear();
			Input.down.Clear();
			Input.up.Clear();
			Input.mouseX = Input.mouseY = 0;
			Input.mousePosition = Vector3.zero;
			Cursor.visible = true;
			Random.rng = new System.Random(Random.Seed);
			OnReset?.Invoke();
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) RunFrame();
		}

		public static void RunFrame()
		{
			if (pendingScene.HasValue) LoadScene();

			Time.frame++;
			Time.unscaledDeltaTime = FrameTime;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.now += Time.deltaTime;
			Time.unscaledNow += FrameTime;

			BeforeUpdate?.Invoke();
			var running = RunningComponents();
			foreach (var c in running)
			{
				if (!c.started && Runs(c))
				{
					c.started = true;
					Call(c, c.messages.Start);
				}
			}
			foreach (var c in running)
				if (c.started && Runs(c)) Call(c, c.messages.Update);
			AfterUpdate?.Invoke();

			foreach (var r in routines.ToArray())
				if (!r.done && Due(r)) Step(r);
			foreach (var inv in invokes.ToArray())
			{
				if (Time.frame <= inv.frame || Time.now < inv.at - 1e-9) continue;
				invokes.Remove(inv);
				if (!inv.owner) continue;
				var m = FindMethod(inv.owner.GetType(), inv.method, 0);
				if (m == null) Console.Out.WriteLine("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
				else Call(inv.owner, m);
			}
			foreach (var c in RunningComponents())
				if (c.started && Runs(c)) Call(c, c.messages.LateUpdate);

			foreach (var r in routines.ToArray())
				if (!r.done && r.wait is WaitForEndOfFrame && r.owner) Step(r);
			while (toDestroy.Count > 0)
			{
				var list = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (var o in list) DestroyNow(o);
			}
			routines.RemoveAll(r => r.done || !r.owner);

			Input.down.Clear();
			Input.up.Clear();
			Input.mouseX = Input.mouseY = 0;
		}

		public static void Press(KeyCode k)
		{
			if (Input.held.Add(k)) Input.down.Add(k);
		}

		public static void Release(KeyCode k)
		{
			if (Input.held.Remove(k)) Input.up.Add(k);
		}

		public static void MoveMouse(float dx, float dy)
		{
			Input.mouseX += dx;
			Input.mouseY += dy;
			Input.mousePosition += new Vector3(dx, dy, 0);
		}

		public static void RegisterScene(int buildIndex, string name, Action build)
		{
			scenes[buildIndex] = (name, build);
		}

		public static void RegisterPrefab(string resourcesPath, GameObject prefab)
		{
			prefabs[resourcesPath] = prefab;
		}

		// ---- scenes and resources ----

		internal static void RequestScene(int buildIndex)
		{
			if (scenes.ContainsKey(buildIndex)) pendingScene = buildIndex;
			else Console.Out.WriteLine("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
		}

		internal static void RequestScene(string name)
		{
			foreach (var s in scenes)
				if (s.Value.name == name) { pendingScene = s.Key; return; }
			Console.Out.WriteLine("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
		}

		static void LoadScene()
		{
			int index = pendingScene.Value;
			pendingScene = null;
			foreach (var go in objects.ToArray())
				if (go.parent == null && !go.dontDestroy && !go.destroyed) DestroyNow(go);
			sceneIndex = index;
			sceneName = scenes[index].name;
			building = true;
			try { scenes[index].build(); }
			catch (Exception e) { LogException(e); }
			finally { building = false; }
			// As when Unity loads a scene: every object exists before the first Awake.
			foreach (var go in objects.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components.ToArray()) Wake(c);
		}

		internal static Object Load(string path)
		{
			if (prefabs.TryGetValue(path, out var prefab)) return prefab;
			if (texts.TryGetValue(path, out var text)) return text;
			string dir = ResourcesFolder;
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length - 1 && dir != null; i++)
				dir = Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) : null;
			if (dir == null || !Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir).FirstOrDefault(f =>
				string.Equals(Path.GetFileNameWithoutExtension(f), parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase)
				&& new[] { ".json", ".txt", ".bytes" }.Contains(Path.GetExtension(f).ToLowerInvariant()));
			if (file == null) return null;
			text = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
			texts[path] = text;
			return text;
		}

		// ---- life cycle ----

		/// <summary>Whether messages are sent to this object now (not an asset, not destroyed, no scene being built).</summary>
		internal static bool Live(GameObject go) => !go.isAsset && !go.destroyed && !building;

		static bool IsEnabled(Component c) => !(c is Behaviour b) || b.isEnabled;

		static bool Runs(Component c) => !c.destroyed && c.awoken && IsEnabled(c) && c.gameObject.activeInHierarchy;

		static List<Component> RunningComponents()
		{
			var list = new List<Component>();
			foreach (var go in objects)
				if (go.activeInHierarchy) list.AddRange(go.components);
			return list;
		}

		/// <summary>Awake (once) and OnEnable for a component of an object active in the hierarchy.</summary>
		internal static void Wake(Component c)
		{
			if (c.destroyed || !c.gameObject.activeInHierarchy) return;
			if (!c.awoken)
			{
				c.awoken = true;
				Call(c, c.messages.Awake);
			}
			if (!c.enabledCalled && IsEnabled(c) && !c.destroyed && c.gameObject.activeInHierarchy)
			{
				c.enabledCalled = true;
				Call(c, c.messages.OnEnable);
			}
		}

		internal static void Sleep(Component c)
		{
			if (!c.enabledCalled) return;
			c.enabledCalled = false;
			Call(c, c.messages.OnDisable);
		}

		/// <summary>The object has become active in the hierarchy: wake it and its active children.</summary>
		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray()) Wake(c);
			foreach (var child in go.children.ToArray()) Activate(child);
		}

		/// <summary>The object has left the active hierarchy: OnDisable, and its coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.components.ToArray()) Sleep(c);
			foreach (var r in routines)
				if (r.owner.gameObject == go) r.done = true;
			foreach (var child in go.children.ToArray())
				if (child.active) Deactivate(child);
		}

		internal static void Destroy(Object o)
		{
			if (o && !IsAsset(o) && !toDestroy.Contains(o)) toDestroy.Add(o);
		}

		static bool IsAsset(Object o) => o is GameObject go ? go.isAsset : o is Component c && c.gameObject.isAsset;

		internal static void DestroyNow(Object o)
		{
			if (!o || IsAsset(o)) return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy && Live(go)) Deactivate(go);
				if (Live(go)) CallOnDestroy(go);
				Kill(go);
				go.parent?.children.Remove(go);
				go.parent = null;
			}
			else if (o is Component c)
			{
				if (c is Transform) return;
				if (Live(c.gameObject))
				{
					Sleep(c);
					if (c.awoken) Call(c, c.messages.OnDestroy);
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static void CallOnDestroy(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				if (c.awoken && !c.destroyed) Call(c, c.messages.OnDestroy);
			foreach (var child in go.children.ToArray()) CallOnDestroy(child);
		}

		static void Kill(GameObject go)
		{
			go.destroyed = true;
			objects.Remove(go);
			foreach (var c in go.components) c.destroyed = true;
			foreach (var child in go.children) Kill(child);
		}

		// ---- coroutines ----

		/// <summary>Runs a coroutine up to its next yield; a yielded IEnumerator runs nested at once.</summary>
		internal static void Step(Coroutine r)
		{
			while (true)
			{
				var top = r.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					LogException(e);
					r.done = true;
					return;
				}
				if (r.done) return;
				if (!more)
				{
					r.stack.Pop();
					if (r.stack.Count == 0)
					{
						r.done = true;
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					r.stack.Push(nested);
					continue;
				}
				r.wait = y;
				r.frame = Time.frame;
				if (y is WaitForSeconds w) r.until = Time.now + w.seconds;
				return;
			}
		}

		static bool Due(Coroutine r)
		{
			if (!r.owner) return false;
			switch (r.wait)
			{
				case WaitForEndOfFrame _: return false;
				case Coroutine other: return other.done;
				case WaitForSeconds _: return Time.frame > r.frame && Time.now >= r.until - 1e-9;
				default: return Time.frame > r.frame;
			}
		}

		// ---- messages ----

		internal sealed class Messages
		{
			internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
		}

		static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

		internal static Messages MessagesOf(Type t)
		{
			if (!messageCache.TryGetValue(t, out var m))
			{
				messageCache[t] = m = new Messages
				{
					Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
					Update = FindMethod(t, "Update", 0), LateUpdate = FindMethod(t, "LateUpdate", 0),
					OnDisable = FindMethod(t, "OnDisable", 0), OnDestroy = FindMethod(t, "OnDestroy", 0),
				};
			}
			return m;
		}

		/// <summary>The instance method called name, private or inherited, taking argc arguments, or none.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			if (methodCache.TryGetValue(key, out var found)) return found;
			for (var t = type; t != null && found == null; t = t.BaseType)
			{
				var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethodDefinition).ToList();
				found = candidates.FirstOrDefault(m => m.GetParameters().Length == argc) ?? candidates.FirstOrDefault(m => m.GetParameters().Length == 0);
			}
			return methodCache[key] = found;
		}

		/// <summary>Calls a message; an exception is printed and the frame goes on, as in Unity.</summary>
		internal static object Call(object target, MethodInfo m, params object[] args)
		{
			if (m == null) return null;
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
				return null;
			}
		}

		internal static void LogException(Exception e)
		{
			Console.Out.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
		}
	}

	internal sealed class Invocation
	{
		internal MonoBehaviour owner;
		internal string method;
		internal double at;
		internal int frame;
	}
}
