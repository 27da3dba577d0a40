/*
 * Downloads CSV master files from the server into the Parameter folder under
 * Application.persistentDataPath, relying on a CheckMasterFile component that has already checked
 * the same files. A file is fetched when it is missing locally or the check found its hash
 * changed. After writing, the check's hash is saved under "hash-" plus the file name so the next
 * check compares against it. hasMasterFile records, for each downloaded file, whether it exists on
 * disk afterward.
 */
using UnityEngine;
using Metal.Gui;
using System.IO;
using Metal.Json;
using Metal.Procedure;
using Metal.Security;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Metal.Network.Server
{
	[SerializeField]
	public class RequestDownloadFile
	{
		public long pid = 0;
		public string masterFilename = string.Empty;
		public string hash = string.Empty;
	}

	[SerializeField]
	public class DownloadFile
	{
		public long result = 0;
		public long cause = 0;
		public string master = string.Empty;
	}

	public class HasMasterFile
	{
		public bool hasFile = false;
	}

	public class DownloadMasterFile : PhpConnect
	{
		[SerializeField]
		private CheckMasterFile checkFile;

		/// <summary>
		/// ポストする文字列.
		/// </summary>
		private string postJsonData = string.Empty;

		/// <summary>
		/// プレイヤーIDとPHPに送るパラメーターから作るハッシュ値.
		/// </summary>
		private string hashData = string.Empty;

		/// <summary>
		/// マスターファイルを持っているかどうか
		/// </summary>
		public Dictionary<string, HasMasterFile> hasMasterFile = new Dictionary<string, HasMasterFile>();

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
		/// マスターファイルをダウンロード.
		/// </summary>
		public IEnumerator DownloadFile()
		{
			var fileName = new string[]
			{
				"Enemy.csv",
				"Player.csv",
				"Quest.csv",
				"Shop.csv",
			};

			for(var i = 0; i < fileName.Length; i++)
			{
				// Because && binds tighter than ||, this means "missing, or present and changed";
				// the isDiff lookup only runs for files already on disk.
				if(!HasMasterFile(fileName[i]) || HasMasterFile(fileName[i]) && checkFile.masterFileInfo[fileName[i]].isDiff)
				{
					yield return Post(fileName[i]);
				}
                yield return null;
            }
		}

		/// <summary>
		/// Json化したものとハッシュ化もする.
		/// </summary>
		/// <param name="fileName">ファイル名.</param>
		private void SetPostData(string fileName)
		{
			var postData = new RequestDownloadFile();
			postData.pid = PlayerId;
			postData.masterFilename = fileName;
			// Reads the hash from the earlier check, so checkFile.masterFileInfo must already hold
			// this file name; the Dictionary indexer throws KeyNotFoundException otherwise.
			postData.hash = checkFile.masterFileInfo[fileName].hash;
			hashData = JsonParser.Serialize<RequestDownloadFile>(postData);
			postJsonData = UrlEncode(hashData);
			// Set before the request so that a failed download leaves hasFile false for this name.
			hasMasterFile[fileName] = new HasMasterFile();
		}

		/// <summary>
		/// マスターファイル送信.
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
			var result = new WWW(masterUrl, form.data, headers);

			IsTimeOut = false;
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

			// On a timeout, response error or NG result, the method stops before writing or saving
			// a hash, so the next check still reports the file as missing or changed.
			if(IsTimeOut)
			{
				yield break;
			}

			if(!string.IsNullOrEmpty(result.error))
			{
				IsResponceError = true;
				yield break;
			}
			else
			{
				IsResponceError = false;
			}

			var masterFile = JsonParser.Deserialize<DownloadFile>(JsonCrypt.Decode(result.text));
			if(masterFile.result == (long)Result.NG)
			{
				HasErrorCode = true;
				yield break;
			}
			else
			{
				HasErrorCode = false;
			}

			// The write finishes before the existence check and before the hash is saved.
			yield return WriteMasterData(fileName, masterFile.master);

			if(File.Exists(Application.persistentDataPath + "/Parameter/" + fileName))
			{
				hasMasterFile[fileName].hasFile = true;
			}
			else
			{
				hasMasterFile[fileName].hasFile = false;
			}
			
			// The saved hash is the one from CheckMasterFile, not one returned by this download.
			SecurePrefs.SetString("hash-" + fileName, checkFile.masterFileInfo[fileName].hash);
		}

		/// <summary>
		/// ファイルの言語を判定しつつ書き込む.
		/// </summary>
		/// <param name="fileName">File name.</param>
		private IEnumerator WriteMasterData(string fileName, string data)
		{
			if(!Directory.Exists(Application.persistentDataPath + "/Parameter"))
			{
				Directory.CreateDirectory(Application.persistentDataPath + "/Parameter");
				yield return null;
			}
			// A StreamWriter opened on a path overwrites an existing file, and WriteLine adds a
			// line break after the downloaded text.
			using(var writer = new StreamWriter(Application.persistentDataPath + "/Parameter/" + fileName))
			{
				writer.WriteLine(data);
				writer.Close();
			}

			yield return null;
		}

		public bool HasMasterFile(string fileName)
		{
			var path = Application.persistentDataPath + "/Parameter/" + fileName;
			return File.Exists(path);
		}

		public bool HasAllMasterFiles()
		{
			var fileName = new string[]
			{
				"Enemy.csv",
				"Player.csv",
				"Quest.csv",
				"Shop.csv",
			};

			// Indexes the array through FileEnum, so the enum's values must match the order of the
			// names listed here.
			var hasFiles = 
				File.Exists(Application.persistentDataPath + "/Parameter/" + fileName[(int)FileEnum.ENEMY])
				&& File.Exists(Application.persistentDataPath + "/Parameter/" + fileName[(int)FileEnum.PLAYER])
				&& File.Exists(Application.persistentDataPath + "/Parameter/" + fileName[(int)FileEnum.QUEST])
				&& File.Exists(Application.persistentDataPath + "/Parameter/" + fileName[(int)FileEnum.SHOP]);

			return hasFiles;
		}
	}
}
