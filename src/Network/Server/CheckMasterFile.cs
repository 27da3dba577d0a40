/*
 * Asks the server, one CSV master file at a time, for that file's current hash and compares it
 * with the hash saved on the device under "hash-" plus the file name. Results go into
 * masterFileInfo, which DownloadMasterFile reads to decide which files to fetch and which hash to
 * store afterward. The three status flags describe the most recent Post only.
 */
using UnityEngine;
using System;
using Metal.Gui;
using System.Text;
using Metal.Json;
using Metal.Procedure;
using Metal.Security;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Metal.Network.Server
{
	[Serializable]
	public class PostCheckMasterFile
	{
		public long pid = 0;
		public string masterFilename = string.Empty;
	}

	[Serializable]
	public class FetchHashCode
	{
		public long result = 0;
		public long cause = 0;
		public string hash = string.Empty;
	}

	public class MasterFileInfo
	{
		/// <summary>
		/// isCheck becomes true only when the server answered with a non-NG result; isDiff becomes
		/// true only when a saved hash exists and differs from the server's.
		/// </summary>
		public bool isCheck = false;
		public bool hasHash = false;
		public bool isDiff = false;
		public string hash = string.Empty;
	}

	public class CheckMasterFile : PhpConnect
	{
		private string postJsonData = string.Empty;
		private string hashData = string.Empty;
		public Dictionary<string, MasterFileInfo> masterFileInfo = new Dictionary<string, MasterFileInfo>();

		/// <summary>
		/// タイムアウトしたかどうか.
		/// </summary>
		public bool IsTimeOut
		{
			get; 
			private set;
		}

		/// <summary>
		/// レスポンスに失敗したかどうか.
		/// </summary>
		public bool IsResponceError
		{
			get; 
			private set;
		}

		/// <summary>
		/// 送った結果がエラーだったかどうか.
		/// </summary>
		public bool HasErrorCode
		{
			get; 
			private set;
		}

		/// <summary>
		/// マスターファイルをチェック.
		/// </summary>
		public IEnumerator CheckFile()
		{
			var fileName = new string[]
			{
				"Enemy.csv",
				"Player.csv",
				"Quest.csv",
				"Shop.csv",
			};

			// Files are checked one after another, and each Post finishes before the next starts,
			// so the shared postJsonData and hashData are not overwritten mid-request.
			for(var i = 0; i < fileName.Length; i++)
			{
				yield return Post(fileName[i]);
				yield return null;
			}
		}

		/// <summary>
		/// Json化したものとハッシュ化もする.
		/// </summary>
		/// <param name="fileName">ファイル名.</param>
		private void SetPostData(string fileName)
		{
			var postData = new PostCheckMasterFile();
			postData.pid = PlayerId;
			postData.masterFilename = fileName;
			// hashData keeps the raw JSON for the MT_CODE hash, while the URL-escaped copy is what
			// gets encrypted into the form.
			hashData = JsonParser.Serialize<PostCheckMasterFile>(postData);
			postJsonData = UrlEncode(hashData);
			// Replaces any earlier entry so flags from a previous check never carry over.
			masterFileInfo[fileName] = new MasterFileInfo();
		}

		/// <summary>
		/// 送信.
		/// </summary>
		/// <param name="timeOut">タイムアウト.</param>
		public IEnumerator Post(string fileName, float timeOut = 10f)
		{
			SetPostData(fileName);
			var form = new WWWForm();
			form.AddField("prm", JsonCrypt.Encode(postJsonData));
			var headers = new Dictionary<string, string>();
			headers.Add("MT_PLAYER", PlayerId.ToString());
			headers.Add("MT_CODE", CreateHash(hashData));
			var result = new WWW(checkUrl, form.data, headers);
			IsTimeOut = false;

			// realtimeSinceStartup ignores Time.timeScale, so the deadline holds while the game is
			// paused; with the default 10 seconds and a start at 3.0, the request gives up at
			// 13.0.
			var endTime = UnityEngine.Time.realtimeSinceStartup + timeOut;
			while(!result.isDone)
			{
				if(UnityEngine.Time.realtimeSinceStartup >= endTime)
				{
					IsTimeOut = true;
					break;
				}
				yield return null;
			}

			// Each flag is set only at the stage it checks, so after a timeout IsResponceError and
			// HasErrorCode still hold values from an earlier call.
			if(IsTimeOut)
			{
				masterFileInfo[fileName].isCheck = false;
				yield break;
			}

			if(!string.IsNullOrEmpty(result.error))
			{
				IsResponceError = true;
				masterFileInfo[fileName].isCheck = false;
				yield break;
			}
			else
			{
				IsResponceError = false;
			}

			var hashCode = JsonParser.Deserialize<FetchHashCode>(JsonCrypt.Decode(result.text));

			if(hashCode.result == (long)Result.NG)
			{
				HasErrorCode = true;
				masterFileInfo[fileName].isCheck = false;
				yield break;
			}
			else
			{
				HasErrorCode = false;
			}

			var saveHashCode = SecurePrefs.GetString("hash-" + fileName, string.Empty);

            //現在のマスターファイルのハッシュ値から、サーバとの差分を調べる.
			if(string.IsNullOrEmpty(saveHashCode))
			{
				masterFileInfo[fileName].isCheck = true;
				masterFileInfo[fileName].hasHash = false;
				masterFileInfo[fileName].hash = hashCode.hash;
				yield break;
            }
			else if(hashCode.hash != saveHashCode)
            {
				masterFileInfo[fileName].isCheck = true;
				masterFileInfo[fileName].isDiff = true;
				masterFileInfo[fileName].hash = hashCode.hash;
			}
			else
            {
				masterFileInfo[fileName].isCheck = true;
				masterFileInfo[fileName].hash = hashCode.hash;
			}
        }
	}
}
