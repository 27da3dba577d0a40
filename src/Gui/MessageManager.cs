/*
 * Types battle messages onto one Text a character at a time, showing at most three lines. Enqueue
 * only queues an OneCharAdded coroutine, and Update starts the next one once the previous has
 * finished. Each run splits its text into a display line and a remainder, and the remainder is
 * queued to run next. MessageQueue holds the visible lines, oldMessage holds the lines above the
 * one being typed, and isFinished lets only one coroutine type at a time. After two seconds with
 * no waiting action, everything is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Metal.Audio;

namespace Metal.Gui
{
    public class MessageManager : SingletonBehaviour<MessageManager>
    {
        [SerializeField]
        private Text battleMessage;
        private const int QUEUE_CAPACITY = 3;
        private Queue<string> messageQueue;
        private Queue<IEnumerator> actionQueue;
        /// <summary>
        /// Created lazily so that Enqueue works even when called before Start.
        /// </summary>
        private Queue<string> MessageQueue
        {
            get
            {
                if (messageQueue == null)
                    messageQueue = new Queue<string>();

                return messageQueue;
            }
        }
        private Queue<IEnumerator> ActionQueue
        {
            get
            {
                if (actionQueue == null)
                    actionQueue = new Queue<IEnumerator>();

                return actionQueue;
            }
        }
        /// <summary>
        /// Text left over after EnqueueMessage takes one line; OneCharAdded turns it into the next
        /// action.
        /// </summary>
        private string restMessage = string.Empty;
        private float TypeRate { get { return 0.02f; } }
        private float deleteMessageTime;
        private readonly float DELETE_TIME = 2.0f;
        private string oldMessage = string.Empty;

        private Coroutine coroutine;
        private bool isFinished = true;

        public int ActionQueueCount { get { return ActionQueue.Count; } }

        void Awake()
        {
            Instance = this;
            // Point filtering on the font texture keeps the glyphs sharp instead of smoothed.
            battleMessage.font.material.mainTexture.filterMode = FilterMode.Point;
        }

        void Start()
        {
            messageQueue = new Queue<string>(QUEUE_CAPACITY);
            restMessage = string.Empty;
            oldMessage = string.Empty;
            isFinished = true;
            deleteMessageTime = DELETE_TIME;
        }

        void Update()
        {
            // StartCoroutine runs OneCharAdded up to its first yield straight away, so isFinished
            // is already false before the next Update.
            if (isFinished && ActionQueue.Count > 0)
                coroutine = StartCoroutine(ActionQueue.Dequeue());

            // The clear timer counts down whenever no action is waiting, including while the last
            // message is still typing, and it is held at 2 s while any action waits.
            if (ActionQueue.Count <= 0)
                deleteMessageTime -= UnityEngine.Time.deltaTime;
            else
                deleteMessageTime = DELETE_TIME;

            if (deleteMessageTime <= 0.0f)
            {
                QueueClear();
                deleteMessageTime = DELETE_TIME;
            }
        }

        void OnDestroy()
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
        }

        /// <summary>
        /// Shifts each character of the number's decimal text by 65248, so 12 gives the characters
        /// 65297 and 65298; a minus sign is shifted too. The result is never null, since the text
        /// always has at least one character.
        /// </summary>
        public string ConvertToFullWidth(int halfWidthStr)
        {
            string str = null;
            string convertStr = halfWidthStr.ToString();
            for (int i = 0; i < convertStr.Length; i++)
                str = str + (char)(convertStr[i] + 65248);
            return str;
        }

        public void Enqueue(string log)
        {
            // The message is not split or shown until Update starts this coroutine.
            ActionQueue.Enqueue(OneCharAdded(log));
        }

        /// <summary>
        /// Empties both queues and the text; a coroutine that is already typing is not stopped and
        /// keeps writing.
        /// </summary>
        public void QueueClear()
        {
            MessageQueue.Clear();
            ActionQueue.Clear();
            battleMessage.text = string.Empty;
            oldMessage = string.Empty;
        }

        /// <summary>
        /// Takes one display line: the text up to the first newline, else the whole text if it is
        /// under 24 characters, else the first 23. For a 30-character text with no newline, 23
        /// characters go on the queue and 7 into restMessage. Past three lines, the queue drops its
        /// oldest.
        /// </summary>
        void EnqueueMessage(string log)
        {
            var newLine = "\n";
            // MessageQueueには1メッセージに1行のみ挿入。
            var nextline = log.IndexOf(newLine);

            // 改行->一行を抜き取る
            if (nextline >= 0)
            {
                MessageQueue.Enqueue(log.Substring(0, nextline));
                restMessage = log.Substring(nextline + newLine.Length);
            }
            // 改行はないが２３文字以下->そのまま
            else if (log.Length < 24)
            {
                MessageQueue.Enqueue(log);
            }
            // 改行はないが２４文字以上->２３文字を抜き取る
            else
            {
                MessageQueue.Enqueue(log.Substring(0, 23));
                restMessage = log.Substring(23, log.Length - 23);
            }

            if (MessageQueue.Count > QUEUE_CAPACITY)
                MessageQueue.Dequeue();
        }

        /// <summary>
        /// Returns the newest line and sets oldMessage to the lines before it; with a single line,
        /// oldMessage keeps its previous value.
        /// </summary>
        string WriteMessage()
        {
            var _bmlog = new string[MessageQueue.Count];
            int _bmint = 0;
            foreach (var _item in MessageQueue)
            {
                _bmlog[_bmint] = _item;
                _bmint++;
            }

            if (MessageQueue.Count == 2)
            {
                oldMessage = _bmlog[0] + "\n";
            }
            if (MessageQueue.Count == 3)
            {
                oldMessage = _bmlog[0] + "\n" + _bmlog[1] + "\n";
            }
            return _bmlog[_bmint - 1];
        }

        public IEnumerator OneCharAdded(string logQueue)
        {
            EnqueueMessage(logQueue);

            // 連続対応
            if (!string.IsNullOrEmpty(restMessage))
            {
                // Rebuilds the queue with the remainder first. ToArray lists the head first,
                // Reverse puts it last, and the Stack built from that has the head on top. The
                // remainder is pushed above it, and Stack.ToArray lists from the top, so [A, B]
                // becomes [rest, A, B].
                var queueArray = ActionQueue.ToArray();
                System.Array.Reverse(queueArray);
                var eventStack = new Stack<IEnumerator>(queueArray);
                eventStack.Push(OneCharAdded(restMessage));
                queueArray = eventStack.ToArray();
                actionQueue = new Queue<IEnumerator>(queueArray);
                restMessage = string.Empty;
			}

			isFinished = false;

            var log = WriteMessage();   

            int maxLength = log.Length;
            // Runs length + 1 steps, from empty to the full line, with a sound and a 0.02 s wait
            // each; a 23-character line takes 24 steps, about 0.48 s.
            for (int i = 0; i <= maxLength; ++i)
            {
                if (oldMessage == string.Empty)
                {
                    battleMessage.text = log.Substring(0, i);
                }
                else
                {
                    battleMessage.text = oldMessage + log.Substring(0, i);
                }
                AudioManager.Instance.PlaySound("se_text_scroll_01");
                yield return new WaitForSeconds(TypeRate);
            }

            // Marks the run as done so that Update can start the next action.
            coroutine = null;
            isFinished = true;
		}
	}
}
