/*
 * Keeps the last ten messages from Unity's log and draws them across the whole screen with OnGUI.
 * The capture is static and hooked at load, so messages are collected even without a LogManager
 * instance; an instance only adds the on-screen label. GetLog turns the queue into rich text, with
 * a coloured marker for each log type.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Metal.Gui
{
    public class LogManager : SingletonBehaviour<LogManager>
    {
        private static readonly int CAPACITY = 10;

        /// <summary>
        /// Static, so the queue outlives instances and scene loads.
        /// </summary>
        private static Queue<Item> items = new Queue<Item>(CAPACITY);

        private static StringBuilder stringBuilder = new StringBuilder();

        [RuntimeInitializeOnLoadMethod]
        private static void Initialize()
        {
            Application.logMessageReceived += Enqueue;
        }

        private static void Enqueue(string condition, string stackTrace, LogType type)
        {
            // Adding and then trimming keeps at most CAPACITY items by dropping the oldest; the
            // eleventh message pushes out the first.
            items.Enqueue(new Item(condition, stackTrace, type));

            if (items.Count > CAPACITY)
                items.Dequeue();
        }

        public static string GetLog()
        {
            // One shared builder is cleared and reused on each call, and OnGUI calls GetLog on
            // every pass.
            stringBuilder.Length = 0;
            
            foreach (var item in items)
            {
                // Each entry starts with a newline, so the text begins with an empty line.
                stringBuilder.Append("\n");
                switch (item.type)
                {
                    case LogType.Log:
                        stringBuilder.Append("<color=white>(i)</color> ");
                        break;

                    case LogType.Warning:
                        stringBuilder.Append("<color=yellow>[!]</color> ");
                        break;

                    // Error, Assert and Exception all get the red marker.
                    default:
                        stringBuilder.Append("<color=red>{!}</color> ");
                        break;
                }

                // Only the message text is written here.
                stringBuilder.Append(item.condition);
            }

            return stringBuilder.ToString();
        }

        Rect rect;
        GUIStyle style;

        void Awake()
        {
            Instance = this;

            // The label covers the screen size read at Awake and is anchored bottom-left, so the
            // newest lines sit at the bottom.
            rect = new Rect(0, 0, Screen.width, Screen.height);
            style = new GUIStyle();
            style.wordWrap = true;
            style.alignment = TextAnchor.LowerLeft;
            style.normal.textColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        }

        void OnGUI()
        {
            GUI.Label(rect, GetLog(), style);
        }

        private struct Item
        {
            public string condition;
            public string stackTrace;
            public LogType type;

            public Item(string condition, string stackTrace, LogType type)
            {
                this.condition = condition;
                this.stackTrace = stackTrace;
                this.type = type;
            }
        }
    }
}
