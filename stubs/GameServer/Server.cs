// Stand-in for the game's PHP server: the seven endpoints on 127.0.0.1, speaking the client's
// JsonCrypt protocol, with players, arrival floors, names, master files and payments in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Metal.Json;
using Metal.Network.Server;
using UnityEngine;

namespace GameServer
{
	/// <summary>
	/// Every field any endpoint reads; each request fills the ones it sends.
	/// </summary>
	[Serializable]
	public class Request
	{
		public string uuid;
		public long pid;
		public long stg;
		public string name;
		public string masterFilename;
		public long page;
		public string productId;
		public long paymentId;
		public int status;
	}

	public class Server
	{
		private const int PageSize = 10;

		private static readonly string[] ngWords = { "ばか", "あほ", "しね", "くそ" };

		private readonly HttpListener listener = new HttpListener();

		private readonly string dataDirectory;

		private readonly Dictionary<string, long> players = new Dictionary<string, long>();

		private readonly Dictionary<long, long> floors = new Dictionary<long, long>();

		private readonly Dictionary<long, string> names = new Dictionary<long, string>();

		/// <summary>
		/// Status of each payment by payment id: -1 while started, then what finishPurchase sent.
		/// </summary>
		public readonly Dictionary<long, int> Payments = new Dictionary<long, int>();

		public Server(int port, string dataDirectory)
		{
			this.dataDirectory = dataDirectory;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public static void Main(string[] args)
		{
			var data = args.Length > 1 ? args[1] : FindData(AppDomain.CurrentDomain.BaseDirectory);
			var server = new Server(int.Parse(args[0]), data);
			server.Start();
			Console.WriteLine("listening on 127.0.0.1:" + args[0] + ", master files from " + data);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}

		/// <summary>
		/// data/Parameter in the nearest folder above the program that has one.
		/// </summary>
		public static string FindData(string from)
		{
			for (var dir = new DirectoryInfo(from); dir != null; dir = dir.Parent)
			{
				var data = Path.Combine(Path.Combine(dir.FullName, "data"), "Parameter");
				if (Directory.Exists(data))
				{
					return data;
				}
			}
			throw new DirectoryNotFoundException("data/Parameter");
		}

		public void Start()
		{
			listener.Start();
			listener.BeginGetContext(Serve, null);
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
				listener.BeginGetContext(Serve, null);
			}
			catch (Exception)
			{
				return;
			}
			string answer;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
				lock (this)
				{
					try
					{
						answer = Answer(context.Request.Url.AbsolutePath.TrimStart('/'), form["prm"], context.Request.Headers);
					}
					catch (Exception)
					{
						answer = Error(99002);
					}
				}
			}
			if (answer == null)
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			var bytes = Encoding.UTF8.GetBytes("0000" + JsonCrypt.Encode(answer));
			context.Response.ContentType = "text/plain";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private string Answer(string endpoint, string prm, System.Collections.Specialized.NameValueCollection headers)
		{
			if (prm == null)
			{
				return Error(99001);
			}
			var json = HttpUtility.UrlDecode(JsonCrypt.Decode("0000" + prm), Encoding.UTF8);
			var request = JsonUtility.FromJson<Request>(json);
			if (endpoint == "start.php")
			{
				long pid;
				if (!players.TryGetValue(request.uuid, out pid))
				{
					pid = players[request.uuid] = players.Count + 1;
				}
				return JsonUtility.ToJson(new FetchPlayerId { result = (long)Result.OK, pid = pid });
			}
			if (headers["MT_PLAYER"] == null)
			{
				return Error(99003);
			}
			if (headers["MT_CODE"] == null)
			{
				return Error(99004);
			}
			if (headers["MT_CODE"] != Hash(request.pid, json))
			{
				return Error(99005);
			}
			switch (endpoint)
			{
				case "update.php":
					return Update(request, json.Contains("\"name\":"));
				case "check.php":
				case "master.php":
					var file = Path.Combine(dataDirectory, Path.GetFileName(request.masterFilename ?? string.Empty));
					if (!File.Exists(file))
					{
						return Error(1000101);
					}
					var text = File.ReadAllText(file, Encoding.UTF8);
					if (endpoint == "check.php")
					{
						return JsonUtility.ToJson(new FetchHashCode { hash = Sha1(text) });
					}
					return JsonUtility.ToJson(new DownloadFile { master = text });
				case "ranking.php":
					return Ranking(request, json.Contains("\"page\":"));
				case "startPurchase.php":
					long paymentId = Payments.Count + 1;
					Payments[paymentId] = -1;
					return JsonUtility.ToJson(new FetchPaymentId { paymentId = paymentId });
				case "finishPurchase.php":
					if (!Payments.ContainsKey(request.paymentId))
					{
						return Error(99002);
					}
					Payments[request.paymentId] = request.status;
					return JsonUtility.ToJson(new FetchReceiptResult());
			}
			return null;
		}

		/// <summary>
		/// Another player's arrival floor and name, as if sent from another device.
		/// </summary>
		public void Record(string uuid, long floor, string name)
		{
			lock (this)
			{
				long pid = players[uuid] = players.Count + 1;
				floors[pid] = floor;
				names[pid] = name;
			}
		}

		private static string Error(long cause)
		{
			return JsonUtility.ToJson(new FetchUserNameResult { result = (long)Result.NG, cause = cause });
		}

		private string Update(Request request, bool isName)
		{
			if (isName)
			{
				if (ngWords.Any(w => request.name.Contains(w)))
				{
					return Error((long)Cause.NgWord);
				}
				names[request.pid] = request.name;
			}
			else
			{
				floors[request.pid] = request.stg;
			}
			return JsonUtility.ToJson(new FetchUpdateResult { result = (long)Result.OK, myRank = Rank(request.pid) });
		}

		/// <summary>
		/// 1 for the highest floor; players on the same floor share a rank.
		/// </summary>
		private long Rank(long pid)
		{
			long floor;
			return floors.TryGetValue(pid, out floor) ? floors.Values.Count(f => f > floor) + 1 : 0;
		}

		private string Ranking(Request request, bool hasPage)
		{
			if (floors.Count == 0)
			{
				return Error(1000202);
			}
			var order = floors.OrderByDescending(p => p.Value).ThenBy(p => p.Key).Select(p => p.Key).ToList();
			long pageCount = (order.Count + PageSize - 1) / PageSize;
			long page = hasPage ? request.page : Math.Max(0, order.IndexOf(request.pid)) / PageSize + 1;
			var data = new FetchRankingData { myRank = Rank(request.pid), page = page, pageCount = pageCount };
			foreach (var pid in order.Skip((int)(page - 1) * PageSize).Take(PageSize))
			{
				string name;
				names.TryGetValue(pid, out name);
				data.ranking.Add(new RankingJson { rank = Rank(pid), stg = floors[pid], me = pid == request.pid ? 1 : 0, name = name ?? string.Empty });
			}
			return JsonUtility.ToJson(data);
		}

		/// <summary>
		/// The client's CreateHash: HMAC-SHA256 keyed by the pid over base64(salt, uuid, pid, json).
		/// </summary>
		private string Hash(long pid, string json)
		{
			var uuid = players.Where(p => p.Value == pid).Select(p => p.Key).FirstOrDefault();
			if (uuid == null)
			{
				return string.Empty;
			}
			var data = Convert.ToBase64String(Encoding.UTF8.GetBytes("HASH_SALT_PLACEHOLDER" + uuid + pid + json));
			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(pid.ToString())))
			{
				return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)).Select(b => b.ToString("x2")));
			}
		}

		private static string Sha1(string text)
		{
			using (var sha = SHA1.Create())
			{
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
			}
		}
	}
}
