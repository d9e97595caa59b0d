// Stand-in for the Unity engine's player loop (the engine is absent). StandIn.Engine is the host's side: it runs
// frames (FixedUpdate and physics, Update, coroutines, LateUpdate, end-of-frame destroys), resets the world,
// registers scene builders, prefabs and Resources, and sets input, screen, platform and persistentDataPath.
// The Unity classes beside it (Time, Input, Application, Debug, Resources, SceneManager...) read its state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
	public static class Engine
	{
		internal static List<GameObject> s_objects = new List<GameObject>();
		static List<Object> s_pendingDestroy = new List<Object>();
		static Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		internal static Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
		internal static Scene s_activeScene = new Scene("");
		static List<KeyValuePair<string, LoadSceneMode>> s_pendingScenes = new List<KeyValuePair<string, LoadSceneMode>>();
		static bool s_building, s_inFrame;
		internal static bool s_inFixed;
		internal static int s_frame;
		internal static float s_time, s_unscaledTime, s_deltaTime, s_unscaledDeltaTime, s_timeScale = 1f, s_fixedAccumulator;
		internal static List<Touch> s_touches = new List<Touch>();
		internal static bool[] s_mouse = new bool[3], s_mousePrevious = new bool[3];
		internal static Vector3 s_mousePosition;
		internal static HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
		static List<Action> s_later = new List<Action>();
		internal static RuntimePlatform s_platform = RuntimePlatform.LinuxPlayer;
		internal static string s_persistentDataPath;

		public const float FrameTime = 1f / 60f;

		// Exceptions thrown by the game's messages and coroutines: logged and kept here, as Unity logs them and goes on
		public static readonly List<Exception> Exceptions = new List<Exception>();

		static Engine() { Reset(); }

		// ---- host API ----
		public static void Reset()
		{
			s_building = s_inFrame = false;
			foreach (GameObject go in LiveObjects().Where(o => o.transform.m_parent == null)) DestroyNow(go);
			// the last world's Resources go with it (statics that cached one, as the balance controllers do, see Unity's null)
			foreach (GameObject go in s_resources.Values.Select(r => r as GameObject ?? (r as Component)?.gameObject).Where(g => g != null && g.m_asset).SelectMany(Subtree).ToList())
				MarkDestroyed(go);
			s_objects.Clear(); s_pendingDestroy.Clear(); s_later.Clear(); s_scenes.Clear(); s_resources.Clear(); Exceptions.Clear();
			s_activeScene = new Scene(""); s_pendingScenes.Clear(); s_inFixed = false;
			s_frame = 0; s_time = s_unscaledTime = s_deltaTime = s_unscaledDeltaTime = s_fixedAccumulator = 0f; s_timeScale = 1f;
			s_touches.Clear(); s_mouse = new bool[3]; s_mousePrevious = new bool[3]; s_mousePosition = Vector3.zero; s_keysUp.Clear();
			s_platform = RuntimePlatform.LinuxPlayer;
			s_persistentDataPath = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(s_persistentDataPath);
			SetScreen(1080, 1920);
			UnityEngine.Random.s_random = new System.Random();
			SceneManager.ResetEvents();
			Physics2D.ResetWorld();
		}

		public static void Seed(int seed) { UnityEngine.Random.s_random = new System.Random(seed); }
		public static void SetPlatform(RuntimePlatform platform) { s_platform = platform; }
		public static void SetPersistentDataPath(string path) { Directory.CreateDirectory(path); s_persistentDataPath = path; }
		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
		public static void RegisterScene(string name, Action builder) { s_scenes[name] = builder; }
		public static void RegisterResource(string path, Object asset) { s_resources[path] = asset; }

		// A prefab: an asset outside the scene (no messages, not found by Find); Instantiate makes live objects of it
		public static GameObject Prefab(string name, GameObject parent = null)
		{
			GameObject go = new GameObject(name, false, false);
			if (parent == null) go.m_asset = true; else go.transform.AttachTo(parent.transform);
			return go;
		}

		// Input for the next frame: touches last one frame; the mouse button stays as set; a key is up for one frame
		public static void SetTouches(params Touch[] touches) { s_touches = touches.ToList(); }
		public static void SetMouse(Vector3 position, bool leftButton) { s_mousePosition = position; s_mouse[0] = leftButton; }
		public static void KeyUp(KeyCode key) { s_keysUp.Add(key); }

		public static void Run(float seconds)
		{
			for (float t = 0f; t < seconds - 1e-5f; t += FrameTime) Frame();
		}

		// Runs frames until the condition holds (true) or the time is out (false)
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
		{
			for (float t = 0f; t < maxSeconds; t += FrameTime)
			{
				if (condition()) return true;
				Frame();
			}
			return condition();
		}

		public static void Frame(float deltaTime = FrameTime)
		{
			ProcessDestroys(); // destroys the host asked for between frames took effect at the end of the frame before, as in Unity
			s_frame++; s_inFrame = true;
			s_unscaledDeltaTime = deltaTime; s_deltaTime = deltaTime * s_timeScale;
			s_unscaledTime += deltaTime; s_time += s_deltaTime;
			RunStarts();
			s_fixedAccumulator += s_deltaTime;
			// Fixed steps have no cap here, so one long deltaTime runs every step it covers. Unity
			// limits a frame's simulated time with Time.maximumDeltaTime.
			while (s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				s_inFixed = true;
				Broadcast("FixedUpdate");
				Physics2D.Simulate(Time.fixedDeltaTime);
				ResumeCoroutines(typeof(WaitForFixedUpdate));
				s_inFixed = false;
			}
			RunStarts();
			List<Action> later = s_later; s_later = new List<Action>();
			foreach (Action action in later)
			{
				try { action(); }
				catch (Exception e) { Report(e, null); }
			}
			Broadcast("Update");
			ResumeCoroutines(null);
			Broadcast("LateUpdate");
			ResumeCoroutines(typeof(WaitForEndOfFrame));
			ProcessDestroys();
			s_inFrame = false;
			var pending = s_pendingScenes.ToList(); s_pendingScenes.Clear();
			foreach (var scene in pending) LoadScene(scene.Key, scene.Value);
			s_touches.Clear(); s_keysUp.Clear(); s_mousePrevious = (bool[])s_mouse.Clone();
		}

		// ---- the loop's parts ----
		internal static IEnumerable<GameObject> LiveObjects() { return s_objects.Where(go => go.IsLive).ToList(); }

		internal static List<T> Live<T>() where T : Component
		{
			var list = new List<T>();
			foreach (GameObject go in LiveObjects())
				if (go.activeInHierarchy) list.AddRange(go.GetComponents<T>());
			return list;
		}

		internal static IEnumerable<Object> Found(Type type)
		{
			foreach (GameObject go in LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type == typeof(GameObject)) yield return go;
				else foreach (Component c in go.m_components.ToList()) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		static IEnumerable<MonoBehaviour> Running()
		{
			return Live<MonoBehaviour>().Where(b => b.m_started);
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in Running())
				if (!b.m_destroyed && b.m_enabled && b.m_gameObject.activeInHierarchy) Send(b, message);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				var starting = Live<MonoBehaviour>().Where(b => b.m_awoken && !b.m_started && b.m_enabled).ToList();
				if (starting.Count == 0) return;
				foreach (MonoBehaviour b in starting)
				{
					if (b.m_started || b.m_destroyed || !b.isActiveAndEnabled) continue;
					b.m_started = true;
					Send(b, "Start");
				}
			}
		}

		static void ResumeCoroutines(Type phase)
		{
			foreach (MonoBehaviour b in Live<MonoBehaviour>())
				foreach (Coroutine c in b.m_coroutines.ToList()) c.Resume(phase);
		}

		// An outside service's answer, delivered in the next frame's update, as its SDK would
		internal static void Later(Action action) { s_later.Add(action); }

		internal static object Create(Type type) { return Activator.CreateInstance(type, true); }

		internal static void Register(GameObject go)
		{
			if (go.m_registered) return;
			go.m_registered = true;
			go.m_scene = s_activeScene;
			s_objects.Add(go);
		}

		internal static void Awaken(Component c)
		{
			if (s_building || c.m_awoken || c.m_destroyed) return;
			c.m_awoken = true;
			if (c is MonoBehaviour) Send(c, "Awake");
			if (c is Behaviour && ((Behaviour)c).m_enabled && c.m_gameObject.activeInHierarchy) Enable((Behaviour)c);
		}

		internal static void Enable(Behaviour b)
		{
			if (b.m_onEnabled || b.m_destroyed) return;
			b.m_onEnabled = true;
			if (b is MonoBehaviour) Send(b, "OnEnable");
		}

		internal static void Disable(Behaviour b)
		{
			if (!b.m_onEnabled) return;
			b.m_onEnabled = false;
			if (b is MonoBehaviour) Send(b, "OnDisable");
		}

		static IEnumerable<GameObject> Subtree(GameObject root)
		{
			yield return root;
			foreach (Transform child in root.transform.m_children.ToList())
				foreach (GameObject go in Subtree(child.gameObject)) yield return go;
		}

		internal static void Activate(GameObject root)
		{
			if (s_building || !root.IsLive) return;
			foreach (GameObject go in Subtree(root))
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components.ToList())
				{
					if (!c.m_awoken) Awaken(c);
					else if (c is Behaviour && ((Behaviour)c).m_enabled && go.activeInHierarchy) Enable((Behaviour)c);
				}
			}
		}

		internal static void Deactivate(GameObject root)
		{
			foreach (GameObject go in Subtree(root))
				foreach (Component c in go.m_components.ToList()) Quiet(c);
		}

		// OnDisable, and its coroutines stop
		static void Quiet(Component c)
		{
			if (c is Behaviour) Disable((Behaviour)c);
			if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
		}

		static void MarkDestroyed(GameObject go)
		{
			go.m_destroyed = true;
			foreach (Component c in go.m_components) c.m_destroyed = true;
		}

		internal static void QueueDestroy(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null && !go.IsLive) { Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name); return; }
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
			if (!s_pendingDestroy.Contains(obj)) s_pendingDestroy.Add(obj);
		}

		static void ProcessDestroys()
		{
			while (s_pendingDestroy.Count > 0)
			{
				Object obj = s_pendingDestroy[0];
				s_pendingDestroy.RemoveAt(0);
				if (obj is GameObject) DestroyNow((GameObject)obj);
				else DestroyComponent((Component)obj);
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_destroyed) return;
			Quiet(c);
			if (c.m_awoken && c is MonoBehaviour) Send(c, "OnDestroy");
			c.m_destroyed = true;
			c.m_gameObject.m_components.Remove(c);
		}

		static void DestroyNow(GameObject root)
		{
			if (root.m_destroyed) return;
			List<GameObject> all = Subtree(root).ToList();
			Deactivate(root);
			foreach (GameObject go in all)
				foreach (Component c in go.m_components.ToList())
					if (c.m_awoken && c is MonoBehaviour && !c.m_destroyed) Send(c, "OnDestroy");
			foreach (GameObject go in all)
			{
				MarkDestroyed(go);
				s_objects.Remove(go);
			}
			if (root.transform.m_parent != null) root.transform.m_parent.m_children.Remove(root.transform);
		}

		internal static void LoadScene(string name, LoadSceneMode mode)
		{
			// Called between frames, the scene loads at once, and inside a frame it waits for that
			// frame's end. Unity's SceneManager.LoadScene completes in the next frame.
			if (s_inFrame) { s_pendingScenes.Add(new KeyValuePair<string, LoadSceneMode>(name, mode)); return; }
			Action builder;
			if (!s_scenes.TryGetValue(name, out builder)) Debug.LogWarning("Scene '" + name + "' has no builder registered with the stand-in: it is empty.");
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in LiveObjects().Where(o => o.transform.m_parent == null && !o.m_keepOnLoad)) DestroyNow(go);
				s_pendingDestroy.RemoveAll(o => o.m_destroyed);
			}
			Scene previous = s_activeScene, scene = new Scene(name);
			s_activeScene = scene;
			int first = s_objects.Count;
			s_building = true;
			try { if (builder != null) builder(); }
			finally { s_building = false; }
			if (mode == LoadSceneMode.Additive) s_activeScene = previous;
			foreach (GameObject go in s_objects.Skip(first).ToList())
				if (go.IsLive && go.activeInHierarchy)
					foreach (Component c in go.m_components.ToList()) Awaken(c);
			SceneManager.RaiseLoaded(scene, mode);
		}

		static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		// Finds a message as Unity does: by name on the class or its bases, at any access level
		internal static void Send(Component target, string message, object arg = null)
		{
			Type type = target.GetType();
			string key = type.FullName + "." + message;
			MethodInfo method;
			if (!s_methods.TryGetValue(key, out method))
			{
				for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
				s_methods[key] = method;
			}
			if (method == null) return;
			try
			{
				object result = method.Invoke(target, method.GetParameters().Length == 1 ? new[] { arg } : null);
				// Any message that returns IEnumerator is started as a coroutine here, Update
				// included. Unity runs only some messages, such as Start, as coroutines and logs
				// an error for an IEnumerator Update.
				if (result is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e) { Report(e.InnerException, target); }
		}

		internal static void Report(Exception e, Object context)
		{
			Exceptions.Add(e);
			Console.WriteLine("Exception in " + (ReferenceEquals(context, null) ? "?" : context.GetType().Name) + ": " + e);
		}
	}
}

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return StandIn.Engine.s_inFixed ? fixedDeltaTime : StandIn.Engine.s_deltaTime; } }
		public static float unscaledDeltaTime { get { return StandIn.Engine.s_unscaledDeltaTime; } }
		/// <summary>
		/// Internal in this stub, while Time.unscaledTime is public in Unity.
		/// </summary>
		internal static float unscaledTime { get { return StandIn.Engine.s_unscaledTime; } }
		/// <summary>
		/// Unity returns fixedTime while FixedUpdate runs, but this stub always gives the frame's
		/// scaled time.
		/// </summary>
		public static float time { get { return StandIn.Engine.s_time; } }
		/// <summary>
		/// A fixed 0.02 s, Unity's default, that cannot be changed here, whereas in Unity
		/// fixedDeltaTime is settable.
		/// </summary>
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float timeScale { get { return StandIn.Engine.s_timeScale; } set { StandIn.Engine.s_timeScale = value; } }
	}

	public enum KeyCode { None = 0, Escape = 27 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum TouchType { Direct, Indirect, Stylus }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
		public float radius { get; set; }
		public TouchType type { get; set; }
	}

	public static class Input
	{
		public static int touchCount { get { return StandIn.Engine.s_touches.Count; } }
		public static Touch GetTouch(int index) { return StandIn.Engine.s_touches[index]; }
		public static Vector3 mousePosition { get { return StandIn.Engine.s_mousePosition; } }
		public static bool GetMouseButton(int button) { return StandIn.Engine.s_mouse[button]; }
		public static bool GetMouseButtonDown(int button) { return StandIn.Engine.s_mouse[button] && !StandIn.Engine.s_mousePrevious[button]; }
		public static bool GetKeyUp(KeyCode key) { return StandIn.Engine.s_keysUp.Contains(key); }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

	public static class Application
	{
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
		public static RuntimePlatform platform { get { return StandIn.Engine.s_platform; } }
		public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; } }
		public static string persistentDataPath { get { return StandIn.Engine.s_persistentDataPath; } }
		/// <summary>
		/// Unity gives the player's data folder, but here it is the .NET application's base
		/// directory.
		/// </summary>
		public static string dataPath { get { return System.AppContext.BaseDirectory; } }
		/// <summary>
		/// Unity returns the version from the Player Settings. Here it is the first three parts of
		/// this assembly's version, for example 1.2.0 for assembly version 1.2.0.0.
		/// </summary>
		public static string version { get { return typeof(Application).Assembly.GetName().Version.ToString(3); } }
		// no advertising identifier on this machine
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback) { return false; }
	}

	public static class Debug
	{
		public static void Log(object message) { System.Console.WriteLine(message); }
		public static void LogWarning(object message) { System.Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { System.Console.WriteLine("Error: " + message); }
		/// <summary>
		/// Draws nothing, while Unity shows the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Always true, since UnloadUnusedAssets is the only operation made here.
		/// </summary>
		public bool isDone { get { return true; } }
	}

	public static class Resources
	{
		static IEnumerable<KeyValuePair<string, Object>> Under(string path)
		{
			path = path.Trim('/');
			return StandIn.Engine.s_resources.Where(r => path == "" || r.Key == path || r.Key.StartsWith(path + "/"));
		}

		static Object As(Object asset, Type type)
		{
			if (asset == null || type.IsInstanceOfType(asset)) return asset;
			GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
			if (go == null) return null;
			return type == typeof(GameObject) ? go : go.GetComponent(type);
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			StandIn.Engine.s_resources.TryGetValue(path.Trim('/'), out asset);
			return As(asset, systemTypeInstance);
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object[] LoadAll(string path) { return Under(path).Select(r => r.Value).ToArray(); }
		public static T[] LoadAll<T>(string path) where T : Object { return Under(path).Select(r => As(r.Value, typeof(T))).OfType<T>().ToArray(); }
		/// <summary>
		/// Frees nothing, so registered assets stay until Engine.Reset, whereas Unity unloads
		/// assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
	public class HideInInspector : Attribute { }
	public class SerializeField : Attribute { }
	public class SelectionBaseAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		string m_name;
		internal Scene(string name) { m_name = name; }
		public string name { get { return m_name; } }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
		internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { if (sceneLoaded != null) sceneLoaded(scene, mode); }
		internal static void ResetEvents() { sceneLoaded = null; }
		public static Scene GetActiveScene() { return StandIn.Engine.s_activeScene; }
		/// <summary>
		/// Always accepts the scene and returns true, while Unity returns false for a scene that is
		/// not loaded.
		/// </summary>
		public static bool SetActiveScene(Scene scene) { StandIn.Engine.s_activeScene = scene; return true; }
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { StandIn.Engine.LoadScene(sceneName, mode); }
	}
}
