// Stand-in for the Unity engine: JsonUtility, WWW/WWWForm as real HTTP, and the Android bridge
// classes, which only print the calls they get (there is no Android here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Public and [SerializeField] fields of [Serializable] classes, arrays and lists included.
	/// </summary>
	public static class JsonUtility
	{
		public static string ToJson(object obj)
		{
			var builder = new StringBuilder();
			Write(builder, obj);
			return builder.ToString();
		}

		public static T FromJson<T>(string json)
		{
			int index = 0;
			return (T)Convert(Parse(json, ref index), typeof(T));
		}

		private static IEnumerable<FieldInfo> Fields(Type type)
		{
			// Unlike Unity, this does not require [Serializable] on the type, includes readonly
			// fields, and misses private [SerializeField] fields declared in base classes.
			return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized);
		}

		private static void Write(StringBuilder builder, object value)
		{
			// Null is written as null here, whereas Unity's serializer keeps no null for custom
			// class fields and writes an object of default values instead.
			if (value == null)
			{
				builder.Append("null");
			}
			else if (value is string)
			{
				builder.Append('"');
				foreach (var c in (string)value)
				{
					switch (c)
					{
						case '"': builder.Append("\\\""); break;
						case '\\': builder.Append("\\\\"); break;
						case '\n': builder.Append("\\n"); break;
						case '\r': builder.Append("\\r"); break;
						case '\t': builder.Append("\\t"); break;
						default:
							if (c < ' ')
							{
								builder.AppendFormat("\\u{0:x4}", (int)c);
							}
							else
							{
								builder.Append(c);
							}
							break;
					}
				}
				builder.Append('"');
			}
			else if (value is bool)
			{
				builder.Append((bool)value ? "true" : "false");
			}
			else if (value is Enum)
			{
				builder.Append(System.Convert.ToInt64(value));
			}
			else if (value is float || value is double)
			{
				builder.Append(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value.GetType().IsPrimitive || value is decimal)
			{
				builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
			}
			else if (value is IList)
			{
				builder.Append('[');
				bool first = true;
				foreach (var item in (IList)value)
				{
					builder.Append(first ? string.Empty : ",");
					Write(builder, item);
					first = false;
				}
				builder.Append(']');
			}
			else
			{
				builder.Append('{');
				bool first = true;
				foreach (var field in Fields(value.GetType()))
				{
					builder.Append(first ? "\"" : ",\"").Append(field.Name).Append("\":");
					Write(builder, field.GetValue(value));
					first = false;
				}
				builder.Append('}');
			}
		}

		private static object Convert(object value, Type type)
		{
			if (value == null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : (type == typeof(string) ? null : Activator.CreateInstance(type));
			}
			if (type == typeof(string))
			{
				return value as string ?? System.Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			if (type.IsEnum)
			{
				return Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			var list = value as List<object>;
			if (type.IsArray)
			{
				var array = Array.CreateInstance(type.GetElementType(), list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					array.SetValue(Convert(list[i], type.GetElementType()), i);
				}
				return array;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				var result = (IList)Activator.CreateInstance(type);
				foreach (var item in list)
				{
					result.Add(Convert(item, type.GetGenericArguments()[0]));
				}
				return result;
			}
			var target = Activator.CreateInstance(type);
			var members = (Dictionary<string, object>)value;
			foreach (var field in Fields(type))
			{
				object member;
				if (members.TryGetValue(field.Name, out member))
				{
					field.SetValue(target, Convert(member, field.FieldType));
				}
			}
			return target;
		}

		private static object Parse(string json, ref int i)
		{
			while (char.IsWhiteSpace(json[i]))
			{
				i++;
			}
			char c = json[i];
			if (c == '{')
			{
				var members = new Dictionary<string, object>();
				i++;
				while (true)
				{
					while (char.IsWhiteSpace(json[i]) || json[i] == ',')
					{
						i++;
					}
					if (json[i] == '}')
					{
						i++;
						return members;
					}
					var key = (string)Parse(json, ref i);
					while (char.IsWhiteSpace(json[i]) || json[i] == ':')
					{
						i++;
					}
					members[key] = Parse(json, ref i);
				}
			}
			if (c == '[')
			{
				var items = new List<object>();
				i++;
				while (true)
				{
					while (char.IsWhiteSpace(json[i]) || json[i] == ',')
					{
						i++;
					}
					if (json[i] == ']')
					{
						i++;
						return items;
					}
					items.Add(Parse(json, ref i));
				}
			}
			if (c == '"')
			{
				var builder = new StringBuilder();
				for (i++; json[i] != '"'; i++)
				{
					if (json[i] != '\\')
					{
						builder.Append(json[i]);
						continue;
					}
					i++;
					switch (json[i])
					{
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'u':
							builder.Append((char)int.Parse(json.Substring(i + 1, 4), NumberStyles.HexNumber));
							i += 4;
							break;
						default: builder.Append(json[i]); break;
					}
				}
				i++;
				return builder.ToString();
			}
			int start = i;
			while (i < json.Length && ",}] \t\r\n".IndexOf(json[i]) < 0)
			{
				i++;
			}
			var token = json.Substring(start, i - start);
			if (token == "true" || token == "false")
			{
				return token == "true";
			}
			if (token == "null")
			{
				return null;
			}
			return double.Parse(token, CultureInfo.InvariantCulture);
		}
	}

	public class WWWForm
	{
		private readonly StringBuilder fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			fields.Append(fields.Length > 0 ? "&" : string.Empty)
				.Append(WWW.EscapeURL(fieldName, Encoding.UTF8)).Append('=').Append(WWW.EscapeURL(value, Encoding.UTF8));
		}

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(fields.ToString()); }
		}
	}

	/// <summary>
	/// A real HTTP POST on a worker thread; isDone, text and error once it has answered.
	/// </summary>
	public class WWW : CustomYieldInstruction
	{
		private volatile bool done;

		public WWW(string url, WWWForm form) : this(url, form.data, new Dictionary<string, string>())
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Task.Run(() => Send(url, postData, headers));
		}

		public bool isDone
		{
			get { return done; }
		}

		public string text { get; private set; }

		public string error { get; private set; }

		public override bool keepWaiting
		{
			get { return !done; }
		}

		public static string EscapeURL(string s, Encoding e)
		{
			return System.Web.HttpUtility.UrlEncode(s, e);
		}

		private void Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "POST";
				request.Proxy = null;
				request.ContentType = "application/x-www-form-urlencoded";
				foreach (var header in headers)
				{
					if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						request.ContentType = header.Value;
					}
					else
					{
						request.Headers[header.Key] = header.Value;
					}
				}
				using (var stream = request.GetRequestStream())
				{
					stream.Write(postData, 0, postData.Length);
				}
				using (var response = (HttpWebResponse)request.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			catch (WebException e)
			{
				var response = e.Response as HttpWebResponse;
				error = response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Message;
				text = string.Empty;
			}
			catch (Exception e)
			{
				error = e.Message;
				text = string.Empty;
			}
			done = true;
		}
	}

	/// <summary>
	/// There is no Android here: each call is printed, and results are further bridge objects.
	/// </summary>
	public class AndroidJavaObject : IDisposable
	{
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Print("new", args);
		}

		protected void Print(string call, object[] args)
		{
			Console.WriteLine("Android: " + className + " " + call + "(" + string.Join(", ", args.Select(a => Convert.ToString(a))) + ")");
		}

		/// <summary>
		/// No Java runs: a string result is the called method or field name itself, an
		/// AndroidJavaObject result is a new bridge object named after this class and the call (its
		/// creation is printed too), and any other type gives its default value.
		/// </summary>
		private T Result<T>(string call)
		{
			if (typeof(T) == typeof(string))
			{
				return (T)(object)call;
			}
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + call) : default(T);
		}

		public void Call(string methodName, params object[] args)
		{
			Print(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			Print(methodName, args);
			return Result<T>(methodName);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			Print("static " + methodName, args);
			return Result<T>(methodName);
		}

		public T GetStatic<T>(string fieldName)
		{
			Print("get " + fieldName, new object[0]);
			return Result<T>(fieldName);
		}

		public override string ToString()
		{
			return className;
		}

		/// <summary>
		/// Does nothing here; Unity releases the Java object reference.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
