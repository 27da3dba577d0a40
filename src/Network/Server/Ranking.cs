/*
 * Fetches ranking data from the server, either for the player's own ranking or for a requested
 * page. Post sends the request through the shared encrypted-form path, then stores the current and
 * last page numbers and replaces rankingList with the rows returned. IsTimeOut, IsResponceError,
 * HasErrorCode and NoRankingData describe the latest call, and NoRankingData separates the
 * server's cause 1000202 from other failures.
 */
using UnityEngine;
using System;
using Metal.Gui;
using Metal.Json;
using Metal.Procedure;
using Metal.Security;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Metal.Network.Server
{
	/// <summary>
	/// 自分のランキングをサーバに送るクラス.
	/// </summary>
	[Serializable]
	public class RequestMyRankingData
	{
		/// <summary>
		/// プレイヤーID.
		/// </summary>
		public long pid = 0;
	}
	
	/// <summary>
	/// ページを指定してランキング情報を送るクラス.
	/// </summary>
	[Serializable]
	public class RequestAssignRankingData
	{
		/// <summary>
		/// プレイヤーID.
		/// </summary>
		public long pid = 0;

		/// <summary>
		/// ページ番号.
		/// </summary>
		public long page = 0;
	}

	/// <summary>
	/// ランキングのJson化されたデータを解析するクラス.
	/// </summary>
	[Serializable]
	public class FetchRankingData
	{
		/// <summary>
		/// ランキング取得が成功したかどうか.
		/// </summary>
		public long result = 0;
		
		/// <summary>
		/// 失敗していた場合の理由.
		/// </summary>
		public long cause = 0;
		
		/// <summary>
		/// 自分のランキング位置.
		/// </summary>
		public long myRank = 0;
		
		/// <summary>
		/// ページ数.
		/// </summary>
		public long page = 0;
		
		/// <summary>
		/// 最大ページ数.
		/// </summary>
		public long pageCount = 0;
		
		/// <summary>
		/// ランキングリスト.
		/// </summary>
		public List<RankingJson> ranking = new List<RankingJson>();
	}

	/// <summary>
	/// ランキングのcsvデータ.
	/// </summary>
	[Serializable]
	public class RankingJson
	{
		/// <summary>
		/// 順位.
		/// </summary>
		public long rank = 0;
		
		/// <summary>
		/// ステージ数.
		/// </summary>
		public long stg = 0;

		/// <summary>
		/// 自分かどうかを調べる.
		/// </summary>
		public long me = 0;
		
		/// <summary>
		/// ユーザー名.
		/// </summary>
		public string name = string.Empty;
	}

	public class Ranking : PhpConnect
	{
		/// <summary>
		/// ポストする文字列.
		/// </summary>
		private string postJsonData = string.Empty;
		
		/// <summary>
		/// プレイヤーIDとPHPに送るパラメーターから作るハッシュ値.
		/// </summary>
		private string hashData = string.Empty;

		/// <summary>
		/// ランキング情報.
		/// </summary>
		public List<RankingJson> rankingList = new List<RankingJson>();

		public long Page
		{
			get;
			private set;
		}

		public long MaximumPage
		{
			get;
			private set;
		}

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
		/// ランキング情報がないかどうか.
		/// </summary>
		public bool NoRankingData
		{
			get; 
			private set;
		}

		/// <summary>
		/// Json化したものとハッシュ化もする.(自分のみの場合)
		/// </summary>
		private void SetPostData()
		{
			// The own-ranking request carries only the player id.
			RequestMyRankingData data = new RequestMyRankingData();
			data.pid = PlayerId;
			hashData = JsonParser.Serialize<RequestMyRankingData>(data);
			postJsonData = UrlEncode(hashData);
		}
		
		/// <summary>
		/// Json化したものとハッシュ化もする.(指定ページ)
		/// </summary>
		/// <param name="page">ページ数.</param>
		private void SetPostData(long page)
		{
			var data = new RequestAssignRankingData();
			data.pid = PlayerId;
			data.page = page;
			// Both fields come from the same object, so the escaped form value and the hashed JSON
			// hold identical content.
			postJsonData = UrlEncode(JsonParser.Serialize<RequestAssignRankingData>(data));
			hashData = JsonParser.Serialize<RequestAssignRankingData>(data);
		}

		/// <summary>
		/// ランキング情報を受け取る.
		/// </summary>
		/// <param name="timeOut">タイムアウト.</param>
		public IEnumerator Post(long page = 0, float timeOut = 10f)
		{
			// Page 0 means the player's own ranking; any other value, including a negative one, is
			// sent as an explicit page number.
			if(page == 0)
			{
				SetPostData();
			}
			else
			{
				SetPostData(page);
			}

			var form = new WWWForm();
			form.AddField("prm", JsonCrypt.Encode(postJsonData));
			var headers = new Dictionary<string, string>();
			headers.Add("MT_PLAYER", PlayerId.ToString());
			headers.Add("MT_CODE", CreateHash(hashData));
			var result = new WWW(rankingUrl, form.data, headers);
			IsTimeOut = false;
			// NoRankingData is cleared at the start of each call so that a stale flag from an
			// earlier miss is not reported.
			NoRankingData = false;
			// With the default 10-second timeout and a start at realtime 5.0, the deadline is
			// 15.0, unaffected by Time.timeScale.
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
			
			// On a timeout or transport error, Page, MaximumPage and rankingList keep the values
			// from the last successful call.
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

			var fetchRankingData = JsonParser.Deserialize<FetchRankingData>(JsonCrypt.Decode(result.text));

			if(fetchRankingData.result == (long)Result.NG)
			{
				HasErrorCode = true;
				
				// ランキングデータがない場合は、ここをtrueにして、通知をさせるようにする.
				if(fetchRankingData.cause == 1000202)
				{
					NoRankingData = true;
				}
				else
				{
					NoRankingData = false;
				}
				yield break;
			}
			else
			{
				HasErrorCode = false;			
			}

			// Page and MaximumPage are taken from the reply only after a non-NG result.
			Page = fetchRankingData.page;
			MaximumPage = fetchRankingData.pageCount;

			// ランキングサーバの送られてくるデータがおかしかったらリストに格納しないようにする.
			for(int i = 0; i < fetchRankingData.ranking.Count; i++)
			{
				if(string.IsNullOrEmpty(fetchRankingData.ranking[i].rank.ToString())
				  || string.IsNullOrEmpty(fetchRankingData.ranking[i].stg.ToString()))
				{
					fetchRankingData.ranking.Remove(fetchRankingData.ranking[i]);
				}
			}

			// ランキングリストが新しくなるようにする.
			rankingList.Clear();
			// Clear empties the old list before the field points to a new one, so code still
			// holding the previous rankingList reference sees it empty rather than stale.
			rankingList = new List<RankingJson>();

			// Rows are copied in the order the server sent them.
			for(int j = 0; j < fetchRankingData.ranking.Count; j++)
			{
				rankingList.Add(fetchRankingData.ranking[j]);
			}
		}
	}
}
