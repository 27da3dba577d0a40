using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Metal.Gui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Metal.Host
{
	/// <summary>
	/// What a finger and the eye do to the game: the commands read on standard input.
	/// </summary>
	public static class Commands
	{
		/// <summary>
		/// Taps the button on the active GameObject named name ("NAME N": the Nth of that name);
		/// false when nothing took the tap.
		/// </summary>
		public static bool Click(string name)
		{
			var gameObject = GameObject.Find(name);
			int index;
			var words = name.Split(' ');
			if (gameObject == null && words.Length > 1 && int.TryParse(words.Last(), out index))
			{
				var named = string.Join(" ", words.Take(words.Length - 1));
				gameObject = Engine.AllObjects().Where(o => o.name == named && Visible(o)).Skip(index - 1).FirstOrDefault();
			}
			var button = gameObject == null ? null : gameObject.GetComponent<Button>();
			if (button == null || !Visible(gameObject) || EventSystem.current == null || !button.interactable)
			{
				return false;
			}
			button.SendMessage("Press");
			return true;
		}

		public static bool Type(string name, string text)
		{
			var gameObject = GameObject.Find(name);
			var field = gameObject == null ? null : gameObject.GetComponent<InputField>();
			if (field == null)
			{
				return false;
			}
			field.text = text;
			return true;
		}

		/// <summary>
		/// Every active Text with its GameObject's name, the open dialog and the active buttons.
		/// </summary>
		public static string Screen()
		{
			var builder = new StringBuilder();
			var objects = Engine.AllObjects().Where(Visible).ToList();
			foreach (var dialog in objects.Select(o => o.GetComponent<Dialog>()).Where(d => d != null))
			{
				builder.AppendLine("dialog " + dialog.name);
			}
			foreach (var text in objects.Select(o => o.GetComponent<Text>()).Where(t => t != null && t.enabled && t.text.Length > 0))
			{
				builder.AppendLine("text " + text.name + ": " + text.text.Replace("\n", "\\n"));
			}
			foreach (var button in objects.Select(o => o.GetComponent<Button>()).Where(b => b != null && b.enabled))
			{
				builder.AppendLine("button " + button.name + (button.interactable ? string.Empty : " (disabled)"));
			}
			if (LogManager.Instance != null)
			{
				foreach (var line in LogManager.GetLog().Split('\n').Where(l => l.Length > 0))
				{
					builder.AppendLine("log " + line);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Active, and no canvas it lies on is switched off.
		/// </summary>
		private static bool Visible(GameObject gameObject)
		{
			if (!gameObject.activeInHierarchy)
			{
				return false;
			}
			for (var t = gameObject.transform; t != null; t = t.parent)
			{
				var canvas = t.GetComponent<Canvas>();
				if (canvas != null && !canvas.enabled)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Runs one command line; false at quit.
		/// </summary>
		public static bool Run(string line, Action<int> frames)
		{
			var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return true;
			}
			Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
			switch (words[0])
			{
				case "quit":
					return false;
				case "click":
					if (!Click(line.Trim().Substring(6)))
					{
						Console.WriteLine("nothing to click: " + line.Trim().Substring(6));
					}
					break;
				case "type":
					if (words.Length < 3 || !Type(words[1], words[2]))
					{
						Console.WriteLine("no input field: " + line);
					}
					break;
				case "press":
				case "move":
					Input.SetPointer(true, number(1), number(2));
					frames(1);
					break;
				case "release":
					Input.SetPointer(false, Input.mousePosition.x, Input.mousePosition.y);
					frames(1);
					break;
				case "tap":
					Input.SetPointer(true, number(1), number(2));
					frames(1);
					Input.SetPointer(false, number(1), number(2));
					frames(1);
					break;
				case "key":
					Input.PressKey(KeyCode.Escape);
					frames(1);
					break;
				case "wait":
					frames((int)Math.Round(number(1) * 60));
					break;
				case "screen":
					Console.Write(Screen());
					break;
				default:
					Console.WriteLine("unknown command: " + line);
					break;
			}
			return true;
		}
	}
}
