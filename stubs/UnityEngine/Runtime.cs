// Stand-in for the Unity engine: time, input, screen, application, logging, PlayerPrefs and
// the device information.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public enum RuntimePlatform
	{
		LinuxPlayer = 13,
		IPhonePlayer = 8,
		Android = 11,
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork,
	}

	public static class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float timeScale = 1f;

		public static int frameCount { get; private set; }

		public static float deltaTime { get; private set; }

		public static float time { get; private set; }

		public static float unscaledTime { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance()
		{
			frameCount++;
			// Every frame lasts exactly a sixtieth of a second times timeScale here, unlike Unity,
			// which measures the real frame time; tests can therefore count frames as seconds.
			deltaTime = timeScale / 60f;
			time += deltaTime;
			unscaledTime += 1f / 60f;
		}

		internal static void Reset()
		{
			timeScale = 1f;
			frameCount = 0;
			deltaTime = 0f;
			time = 0f;
			unscaledTime = 0f;
		}
	}

	/// <summary>
	/// One pointer as mouse button 0 and the back key; the host sets them between frames.
	/// </summary>
	public static class Input
	{
		private static bool held;

		private static bool wasHeld;

		private static bool pointer;

		private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

		private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }

		/// <summary>
		/// Host: the pointer is held (or not) at screen pixel x, y from the next frame on.
		/// </summary>
		public static void SetPointer(bool isHeld, float x, float y)
		{
			pointer = isHeld;
			mousePosition = new Vector3(x, y, 0f);
		}

		/// <summary>
		/// Host: the key goes down on the next frame.
		/// </summary>
		public static void PressKey(KeyCode key)
		{
			pressed.Add(key);
		}

		internal static void Advance()
		{
			wasHeld = held;
			held = pointer;
			down.Clear();
			down.UnionWith(pressed);
			pressed.Clear();
		}

		internal static void Reset()
		{
			held = wasHeld = pointer = false;
			pressed.Clear();
			down.Clear();
		}

		public static bool GetMouseButton(int button)
		{
			// Only button 0 ever reads as held in this stub, while Unity also reports buttons 1
			// and 2.
			return button == 0 && held;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && held && !wasHeld;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !held && wasHeld;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}
	}

	public static class Screen
	{
		public static int width
		{
			// The size is fixed at 750x1334 in this stub, whereas Unity reports the actual window
			// or display.
			get { return 750; }
		}

		public static int height
		{
			get { return 1334; }
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived = delegate { };

		public static int targetFrameRate = 60;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static string companyName
		{
			get { return "DefaultCompany"; }
		}

		public static string productName
		{
			get { return "Metal"; }
		}

		public static string bundleIdentifier
		{
			get { return "com.DefaultCompany.Metal"; }
		}

		/// <summary>
		/// $XDG_CONFIG_HOME (default ~/.config)/unity3d/company/product, as Unity on Linux.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
				if (string.IsNullOrEmpty(config))
				{
					config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
				}
				var path = Path.Combine(Path.Combine(Path.Combine(config, "unity3d"), companyName), productName);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Nothing is drawn, so the capture is a blank image file.
		/// </summary>
		public static void CaptureScreenshot(string filename)
		{
			var path = Path.Combine(persistentDataPath, filename);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			logMessageReceived(condition, stackTrace, type);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message, LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(message, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine(exception);
			Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
		}

		private static void Write(object message, LogType type)
		{
			Console.Error.WriteLine(type + ": " + message);
			Application.Log(Convert.ToString(message), string.Empty, type);
		}
	}

	/// <summary>
	/// Kept in memory, written to a file in the persistent data folder on Save and on quit.
	/// </summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> values;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "prefs"); }
		}

		private static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains('\t')))
						{
							var pair = line.Split('\t');
							values[Decode(pair[0])] = Decode(pair[1]);
						}
					}
				}
				return values;
			}
		}

		private static string Decode(string text)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(text));
		}

		private static string Encode(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		internal static void Reload()
		{
			values = null;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(p => Encode(p.Key) + "\t" + Encode(p.Value)).ToArray());
		}
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Derived from the machine id, so it stays the same on one machine.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				var id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
				using (var sha = System.Security.Cryptography.SHA1.Create())
				{
					return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(id))).Replace("-", string.Empty).ToLowerInvariant();
				}
			}
		}
	}
}
