// Stand-in for the Unity player loop: scripts' messages, coroutines, deferred Destroy,
// Instantiate, scene loading and the frame clock. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const string DontDestroyScene = "DontDestroyOnLoad";

		private static readonly List<GameObject> objects = new List<GameObject>();

		private static readonly List<Component> components = new List<Component>();

		private static readonly List<Coroutine> coroutines = new List<Coroutine>();

		private static readonly List<Object> destroyQueue = new List<Object>();

		private static readonly List<MonoBehaviour> awakeQueue = new List<MonoBehaviour>();

		private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

		private static readonly List<KeyValuePair<string, bool>> loadQueue = new List<KeyValuePair<string, bool>>();

		private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		private static bool initialized;

		internal static string LoadingScene { get; private set; }

		internal static bool BuildingPrefab { get; private set; }

		/// <summary>
		/// Every exception a script threw, in order, as the console shows them.
		/// </summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static string ActiveScene { get; private set; }

		public static void RegisterScene(string name, Action build)
		{
			builders[name] = build;
		}

		/// <summary>
		/// Builds prefabs: objects that are only templates for Instantiate and never run.
		/// </summary>
		public static GameObject Prefab(string name, Action<GameObject> build)
		{
			bool before = BuildingPrefab;
			BuildingPrefab = true;
			var prefab = new GameObject(name);
			build(prefab);
			BuildingPrefab = before;
			return prefab;
		}

		/// <summary>
		/// Clears every object and the clock, as a new start of the player (tests).
		/// </summary>
		public static void Reset()
		{
			foreach (var gameObject in objects.ToList())
			{
				Kill(gameObject);
			}
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			awakeQueue.Clear();
			loadQueue.Clear();
			Errors.Clear();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reload();
			ActiveScene = null;
		}

		/// <summary>
		/// Runs the [RuntimeInitializeOnLoadMethod] methods once, then loads the first scene.
		/// </summary>
		public static void Start(string firstScene)
		{
			if (!initialized)
			{
				initialized = true;
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().ToList())
				{
					Type[] types;
					try
					{
						types = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types.Where(t => t != null).ToArray();
					}
					foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
					{
						// The attribute's load type is not read: every such method runs once,
						// before the first scene is built, while Unity runs the default
						// AfterSceneLoad ones only after that scene has loaded and its objects
						// have awoken.
						if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
						{
							Invoke(null, method);
						}
					}
				}
			}
			Load(firstScene, false);
		}

		/// <summary>
		/// One frame: input, Start, Update, coroutines, LateUpdate, OnGUI, end of frame.
		/// </summary>
		public static void Frame()
		{
			Time.Advance();
			Input.Advance();
			foreach (var behaviour in Behaviours())
			{
				if (!behaviour.started && behaviour.awoken && behaviour.isActiveAndEnabled)
				{
					behaviour.started = true;
					var result = Message(behaviour, "Start");
					var routine = result as IEnumerator;
					if (routine != null)
					{
						StartCoroutine(behaviour, routine);
					}
				}
			}
			// No FixedUpdate is sent in any frame, while Unity calls FixedUpdate on its fixed
			// timestep before Update.
			Send("Update", true);
			// Animators advance before yield-null and WaitForSeconds coroutines resume; Unity
			// resumes those coroutines right after Update and runs its animation update after
			// them.
			foreach (var animator in components.OfType<Animator>().Where(a => a.isActiveAndEnabled).ToList())
			{
				animator.Advance(Time.deltaTime);
			}
			Resume(false);
			Send("LateUpdate", true);
			// OnGUI runs once per frame here, while Unity calls it once per GUI event, a layout
			// and a repaint event among them, so several times a frame.
			Send("OnGUI", true);
			Resume(true);
			foreach (var target in destroyQueue.ToList())
			{
				destroyQueue.Remove(target);
				Kill(target);
			}
			foreach (var load in loadQueue.ToList())
			{
				loadQueue.Remove(load);
				Load(load.Key, load.Value);
			}
		}

		/// <summary>
		/// Application quit: OnApplicationQuit, then the PlayerPrefs are saved.
		/// </summary>
		public static void Quit()
		{
			Send("OnApplicationQuit", false);
			PlayerPrefs.Save();
		}

		internal static void QueueLoad(string scene, bool additive)
		{
			loadQueue.Add(new KeyValuePair<string, bool>(scene, additive));
		}

		private static void Load(string scene, bool additive)
		{
			Action build;
			if (!builders.TryGetValue(scene, out build))
			{
				Debug.LogError("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			if (!additive)
			{
				foreach (var gameObject in objects.Where(o => o.transform.parent == null && o.scene != DontDestroyScene && !o.isPrefab).ToList())
				{
					Kill(gameObject);
				}
				ActiveScene = scene;
			}
			LoadingScene = scene;
			try
			{
				build();
			}
			finally
			{
				LoadingScene = null;
			}
			var queue = awakeQueue.ToList();
			awakeQueue.Clear();
			foreach (var behaviour in queue)
			{
				if (!behaviour.isDestroyed && behaviour.gameObject.activeInHierarchy)
				{
					Wake(behaviour);
				}
			}
		}

		internal static void Register(GameObject gameObject)
		{
			objects.Add(gameObject);
		}

		public static IEnumerable<GameObject> AllObjects()
		{
			return objects.Where(o => !o.isDestroyed && !o.isPrefab).ToList();
		}

		private static List<MonoBehaviour> Behaviours()
		{
			return components.OfType<MonoBehaviour>().Where(b => !b.isDestroyed && !b.gameObject.isPrefab).ToList();
		}

		internal static void Added(Component component)
		{
			components.Add(component);
			var behaviour = component as MonoBehaviour;
			if (behaviour == null || component.gameObject.isPrefab)
			{
				return;
			}
			if (LoadingScene != null)
			{
				awakeQueue.Add(behaviour);
			}
			else if (component.gameObject.activeInHierarchy)
			{
				Wake(behaviour);
			}
		}

		private static void Wake(MonoBehaviour behaviour)
		{
			if (!behaviour.awoken)
			{
				behaviour.awoken = true;
				Message(behaviour, "Awake");
			}
			if (behaviour.isActiveAndEnabled && !behaviour.onEnableCalled)
			{
				behaviour.onEnableCalled = true;
				Message(behaviour, "OnEnable");
			}
		}

		private static void Sleep(MonoBehaviour behaviour)
		{
			if (behaviour.onEnableCalled)
			{
				behaviour.onEnableCalled = false;
				Message(behaviour, "OnDisable");
			}
		}

		private static IEnumerable<MonoBehaviour> Tree(GameObject root)
		{
			foreach (var behaviour in root.components.OfType<MonoBehaviour>().ToList())
			{
				yield return behaviour;
			}
			foreach (Transform child in root.transform)
			{
				foreach (var behaviour in Tree(child.gameObject))
				{
					yield return behaviour;
				}
			}
		}

		internal static void Activate(GameObject gameObject)
		{
			if (gameObject.isPrefab || LoadingScene != null)
			{
				return;
			}
			foreach (var behaviour in Tree(gameObject).ToList())
			{
				if (!behaviour.isDestroyed && behaviour.gameObject.activeInHierarchy)
				{
					Wake(behaviour);
				}
			}
		}

		internal static void Deactivate(GameObject gameObject)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (var behaviour in Tree(gameObject).ToList())
			{
				StopCoroutines(behaviour);
				if (behaviour.gameObject.activeInHierarchy)
				{
					Sleep(behaviour);
				}
			}
		}

		internal static void EnabledChanged(Behaviour target)
		{
			var behaviour = target as MonoBehaviour;
			if (behaviour == null || !behaviour.awoken || !behaviour.gameObject.activeInHierarchy)
			{
				return;
			}
			if (behaviour.enabled)
			{
				Wake(behaviour);
			}
			else
			{
				Sleep(behaviour);
			}
		}

		internal static void Destroy(Object target)
		{
			if (!ReferenceEquals(target, null) && !target.isDestroyed && !destroyQueue.Contains(target))
			{
				destroyQueue.Add(target);
			}
		}

		private static void Kill(Object target)
		{
			if (target.isDestroyed)
			{
				return;
			}
			var gameObject = target as GameObject;
			if (gameObject == null)
			{
				var component = (Component)target;
				var behaviour = component as MonoBehaviour;
				if (behaviour != null)
				{
					StopCoroutines(behaviour);
					if (behaviour.gameObject.activeInHierarchy)
					{
						Sleep(behaviour);
					}
					if (behaviour.awoken)
					{
						Message(behaviour, "OnDestroy");
					}
				}
				component.isDestroyed = true;
				component.gameObject.components.Remove(component);
				components.Remove(component);
				return;
			}
			foreach (var behaviour in Tree(gameObject).ToList())
			{
				StopCoroutines(behaviour);
				if (behaviour.gameObject.activeInHierarchy)
				{
					Sleep(behaviour);
				}
			}
			foreach (var behaviour in Tree(gameObject).ToList())
			{
				if (behaviour.awoken)
				{
					Message(behaviour, "OnDestroy");
				}
			}
			MarkDestroyed(gameObject);
			if (gameObject.transform.parent != null)
			{
				gameObject.transform.parent.children.Remove(gameObject.transform);
			}
		}

		private static void MarkDestroyed(GameObject gameObject)
		{
			foreach (Transform child in gameObject.transform)
			{
				MarkDestroyed(child.gameObject);
			}
			foreach (var component in gameObject.components)
			{
				component.isDestroyed = true;
				components.Remove(component);
			}
			gameObject.isDestroyed = true;
			objects.Remove(gameObject);
		}

		/// <summary>
		/// Instantiate: a deep copy of the tree; references into the tree point at the copy.
		/// </summary>
		internal static GameObject Copy(GameObject source)
		{
			var map = new Dictionary<Object, Object>();
			bool before = BuildingPrefab;
			BuildingPrefab = true;
			var copy = CopyTree(source, null, map);
			BuildingPrefab = before;
			foreach (var pair in map.Where(p => p.Key is Component).ToList())
			{
				CopyFields(pair.Key, pair.Value, map);
			}
			foreach (var gameObject in map.Values.OfType<GameObject>())
			{
				gameObject.isPrefab = BuildingPrefab;
				gameObject.scene = LoadingScene ?? ActiveScene;
			}
			if (!BuildingPrefab)
			{
				foreach (var behaviour in map.Values.OfType<MonoBehaviour>().ToList())
				{
					if (LoadingScene != null)
					{
						awakeQueue.Add(behaviour);
					}
					else if (!behaviour.isDestroyed && behaviour.gameObject.activeInHierarchy)
					{
						Wake(behaviour);
					}
				}
			}
			return copy;
		}

		private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			// The copy keeps the source's name; Unity's Instantiate adds "(Clone)" to the root's
			// name.
			var copy = new GameObject(source.name);
			map[source] = copy;
			if (source.transform is RectTransform)
			{
				copy.AddComponent<RectTransform>();
			}
			map[source.transform] = copy.transform;
			if (parent != null)
			{
				copy.transform.parent = parent;
			}
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (var component in source.components.Where(c => !(c is Transform)))
			{
				var clone = (Component)Activator.CreateInstance(component.GetType());
				copy.Attach(clone);
				components.Add(clone);
				map[component] = clone;
			}
			if (!source.activeSelf)
			{
				copy.SetActive(false);
			}
			foreach (Transform child in source.transform)
			{
				CopyTree(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			for (var type = source.GetType(); type != null && type != typeof(Object); type = type.BaseType)
			{
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false) || type.Assembly == typeof(Engine).Assembly;
					if (!serialized || field.IsNotSerialized || field.Name == "<gameObject>k__BackingField" || type == typeof(MonoBehaviour) || (type == typeof(Transform) && !field.IsPublic))
					{
						continue;
					}
					field.SetValue(target, Remap(field.GetValue(source), map));
				}
			}
		}

		private static object Remap(object value, Dictionary<Object, Object> map)
		{
			var reference = value as Object;
			Object mapped;
			if (reference != null && map.TryGetValue(reference, out mapped))
			{
				return mapped;
			}
			if (value is Events.UnityEventBase)
			{
				// Each UnityEvent field becomes a new empty event, so its persistent listeners are
				// lost; Unity's Instantiate copies them along with the object.
				return Activator.CreateInstance(value.GetType());
			}
			var array = value as Array;
			if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			// Anything else is shared as it is: lists and plain serializable objects stay the same
			// instances, and Object references inside them are not remapped, whereas Unity copies
			// them and points references within the tree at the copy.
			return value;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine(owner, routine);
			coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (var coroutine in coroutines.Where(c => c.owner == (object)owner))
			{
				coroutine.done = true;
			}
		}

		private static void Resume(bool endOfFrame)
		{
			foreach (var coroutine in coroutines.ToList())
			{
				if (coroutine.done || coroutine.owner.isDestroyed || !coroutine.owner.gameObject.activeInHierarchy)
				{
					coroutine.done = true;
					coroutines.Remove(coroutine);
					continue;
				}
				if (coroutine.endOfFrame != endOfFrame || coroutine.frame == Time.frameCount && !endOfFrame)
				{
					continue;
				}
				if (coroutine.wait != null && !coroutine.wait.done)
				{
					continue;
				}
				if (Time.time < coroutine.resumeAt)
				{
					continue;
				}
				Step(coroutine);
			}
		}

		private static void Step(Coroutine coroutine)
		{
			coroutine.frame = Time.frameCount;
			coroutine.wait = null;
			coroutine.endOfFrame = false;
			coroutine.resumeAt = float.MinValue;
			while (coroutine.stack.Count > 0 && !coroutine.done)
			{
				var top = coroutine.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Report(e);
					coroutine.done = true;
					return;
				}
				if (!moved)
				{
					coroutine.stack.Pop();
					continue;
				}
				var current = top.Current;
				if (current is WaitForSeconds)
				{
					coroutine.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
					return;
				}
				if (current is WaitForEndOfFrame)
				{
					coroutine.endOfFrame = true;
					return;
				}
				if (current is Coroutine)
				{
					coroutine.wait = (Coroutine)current;
					if (coroutine.wait.done)
					{
						continue;
					}
					return;
				}
				if (current is IEnumerator)
				{
					coroutine.stack.Push((IEnumerator)current);
					continue;
				}
				return;
			}
			coroutine.done = true;
		}

		private static void Send(string message, bool activeOnly)
		{
			foreach (var behaviour in Behaviours())
			{
				if (behaviour.isDestroyed || (activeOnly && (!behaviour.isActiveAndEnabled || !behaviour.started)))
				{
					continue;
				}
				Message(behaviour, message);
			}
		}

		private static object Message(MonoBehaviour behaviour, string message)
		{
			var method = FindMethod(behaviour.GetType(), message);
			return method == null ? null : Invoke(behaviour, method);
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			MethodInfo method;
			if (!methods.TryGetValue(key, out method))
			{
				for (var t = type; t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
				}
				methods[key] = method;
			}
			return method;
		}

		internal static object Invoke(object target, MethodInfo method)
		{
			try
			{
				return method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
				return null;
			}
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Debug.LogException(e);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;

		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

		internal bool done;

		internal int frame;

		internal Coroutine wait;

		internal bool endOfFrame;

		internal float resumeAt;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !predicate(); }
		}
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return predicate(); }
		}
	}
}
