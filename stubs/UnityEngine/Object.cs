// Stand-in for the Unity engine: objects, GameObjects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
	}

	public class Object
	{
		private string objectName = string.Empty;

		internal bool isDestroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.isDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			return other is Object && this == (Object)other;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static void Destroy(Object obj)
		{
			Engine.Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var gameObject = target as GameObject ?? (target as Component)?.gameObject;
			if (gameObject != null && gameObject.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
			}
			else if (gameObject != null)
			{
				gameObject.scene = Engine.DontDestroyScene;
			}
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			var component = original as Component;
			var source = component != null ? component.gameObject : (GameObject)original;
			var copy = Engine.Copy(source);
			if (component == null)
			{
				return copy;
			}
			return copy.components[source.components.IndexOf(component)];
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.components).FirstOrDefault(type.IsInstanceOfType);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		private Transform transformComponent;

		private bool active = true;

		internal string scene;

		internal bool isPrefab;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			scene = Engine.LoadingScene;
			isPrefab = Engine.BuildingPrefab;
			transformComponent = new Transform();
			Attach(transformComponent);
			Engine.Register(this);
			foreach (var type in components)
			{
				AddComponent(type);
			}
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				var parent = transform.parent;
				return active && !isDestroyed && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (active == value)
			{
				return;
			}
			bool before = activeInHierarchy;
			if (!value)
			{
				Engine.Deactivate(this);
			}
			active = value;
			if (value && !before && activeInHierarchy)
			{
				Engine.Activate(this);
			}
		}

		internal void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.m_Type0) == null)
				{
					AddComponent(require.m_Type0);
				}
			}
			if (type == typeof(RectTransform))
			{
				var rect = new RectTransform();
				transformComponent.MoveTo(rect);
				components[components.IndexOf(transformComponent)] = rect;
				rect.gameObject = this;
				transformComponent = rect;
				return rect;
			}
			var component = (Component)Activator.CreateInstance(type);
			Attach(component);
			Engine.Added(component);
			return component;
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.isDestroyed);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => c is T && !c.isDestroyed).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			var self = GetComponent<T>();
			if (activeInHierarchy && self != null)
			{
				return self;
			}
			foreach (Transform child in transform)
			{
				if (child.gameObject.activeInHierarchy)
				{
					var found = child.gameObject.GetComponentInChildren<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName)
		{
			foreach (var component in components.ToArray())
			{
				var method = Engine.FindMethod(component.GetType(), methodName);
				if (method != null)
				{
					Engine.Invoke(component, method);
				}
			}
		}

		public static GameObject Find(string name)
		{
			// Only an exact name matches here, unlike Unity, where a name containing '/' is
			// followed as a path through the hierarchy.
			return Engine.AllObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return gameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public void SendMessage(string methodName)
		{
			gameObject.SendMessage(methodName);
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
				{
					return;
				}
				isEnabled = value;
				Engine.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return isEnabled && !isDestroyed && gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;

		internal bool started;

		internal bool onEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.done = true;
			}
		}
	}

	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;

		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;

		public Quaternion localRotation = Quaternion.identity;

		public Vector3 localScale = Vector3.one;

		internal void MoveTo(Transform other)
		{
			other.localPosition = localPosition;
			other.localRotation = localRotation;
			other.localScale = localScale;
			other.parentTransform = parentTransform;
			if (parentTransform != null)
			{
				parentTransform.children[parentTransform.children.IndexOf(this)] = other;
			}
			other.children = children;
			foreach (var child in children)
			{
				child.parentTransform = other;
			}
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}

		public void SetParent(Transform newParent)
		{
			var world = position;
			var worldRotation = rotation;
			var worldScale = lossyScale;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
				if (gameObject.scene != newParent.gameObject.scene)
				{
					gameObject.scene = newParent.root.gameObject.scene;
				}
			}
			position = world;
			rotation = worldRotation;
			var scale = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
			localScale = new Vector3(Divide(worldScale.x, scale.x), Divide(worldScale.y, scale.y), Divide(worldScale.z, scale.z));
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Vector3 position
		{
			get
			{
				if (parentTransform == null)
				{
					return localPosition;
				}
				return parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
			}
			set
			{
				if (parentTransform == null)
				{
					localPosition = value;
					return;
				}
				var local = Inverse(parentTransform.rotation) * (value - parentTransform.position);
				var scale = parentTransform.lossyScale;
				localPosition = new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
			}
		}

		private static Quaternion Inverse(Quaternion q)
		{
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			// Parent and child scales are only multiplied axis by axis, ignoring rotation, so
			// under a rotated parent with non-uniform scale this differs from Unity, which derives
			// lossyScale from the full world matrix.
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;

		public Vector2 sizeDelta;

		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

		public Vector2 pivot = new Vector2(0.5f, 0.5f);
	}
}
