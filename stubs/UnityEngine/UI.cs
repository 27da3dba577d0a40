// Stand-in for the Unity engine: UI components, events, the event system, scene loading and the
// audio mixer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
	}

	/// <summary>
	/// Invoke runs a snapshot of the listeners, so listeners added while running wait for the next.
	/// </summary>
	public class UnityEvent : UnityEventBase
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		public void Invoke()
		{
			foreach (var listener in listeners.ToList())
			{
				listener();
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// current is the last enabled event system; UI input reaches buttons only while it is on.
	/// </summary>
	public class EventSystem : MonoBehaviour
	{
		private static readonly List<EventSystem> systems = new List<EventSystem>();

		public static EventSystem current
		{
			get { return systems.LastOrDefault(s => s != null && s.isActiveAndEnabled); }
		}

		private void OnEnable()
		{
			systems.Remove(this);
			systems.Add(this);
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		private static readonly Font defaultFont = new Font();

		public string text = string.Empty;

		public Font font = defaultFont;

		public TextAnchor alignment;
	}

	public class Image : Graphic
	{
		public Sprite sprite;

		public float fillAmount = 1f;
	}

	public struct ColorBlock
	{
		public Color normalColor;

		public Color disabledColor;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;

		public ColorBlock colors = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		/// <summary>
		/// A finger's tap: onClick runs while the button is active and interactable.
		/// </summary>
		private void Press()
		{
			if (isActiveAndEnabled && interactable)
			{
				onClick.Invoke();
			}
		}
	}

	public class InputField : Selectable
	{
		public string text = string.Empty;
	}

	public class ScrollRect : MonoBehaviour
	{
		public bool vertical = true;
	}

	public class CanvasScaler : MonoBehaviour
	{
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive,
	}

	/// <summary>
	/// A load happens at the end of the frame that asked for it.
	/// </summary>
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Engine.QueueLoad(sceneName, mode == LoadSceneMode.Additive);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return values.TryGetValue(name, out value);
		}
	}
}
