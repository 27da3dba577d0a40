/*
 * Reports a finished payment to the server. The payment id, status, transaction id, receipt and
 * platform are combined with the player id and the base class's ProductId, sent as an encrypted
 * "prm" field, and the server's result code is turned into status flags. Callers read IsTimeOut,
 * IsResponceError and HasErrorCode after the coroutine ends to learn which stage, if any, failed.
 */
using UnityEngine;
using System;
using Metal.Json;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Metal.Network.Server
{
	/// <summary>
	/// Json化する用のクラス.
	/// </summary>
	[Serializable]
	public class PostReceiptData
	{	
		/// <summary>
		/// プレイヤーID.
		/// </summary>
		public long pid = 0;
		
		/// <summary>
		/// 商品ID.
		/// </summary>
		public string productIdPurchased = string.Empty;
		
		/// <summary>
		/// 決済ID.
		/// </summary>
		public long paymentId = 0;
		
		/// <summary>
		/// 決済ステータス.
		/// </summary>
		public int status = 0;
		
		/// <summary>
		/// トランザクションID.
		/// </summary>
		public string transactionId = string.Empty;
		
		/// <summary>
		/// レシート.
		/// </summary>
		public string receipt = string.Empty;
		
		/// <summary>
		/// プラットフォーム.
		/// </summary>
		public int platform = 0;
	}

	/// <summary>
	/// Json化されたデータを解析する用クラス.
	/// </summary>
	[Serializable]
	public class FetchReceiptResult
	{
		/// <summary>
		/// 振り込み処理されたかどうか.
		/// </summary>
		public long result = 0;
		
		/// <summary>
		/// 失敗していた場合の理由.
		/// </summary>
		public long cause = 0;
	}

	public class FinishPurchase : PhpConnect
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
		/// Json化したものとハッシュ化もする.
		/// </summary>
		/// <param name="paymentId">決済ID.</param>
		/// <param name="status">決済ステータス.</param>
		/// <param name="transactionId">トランザクションID.</param>
		/// <param name="receipt">レシート.</param>
		/// <param name="platform">プラットフォーム.</param>
		private void SetPostData(long paymentId, int status, string transactionId, string receipt, int platform)
		{
			PostReceiptData data = new PostReceiptData();
			data.pid = PlayerId;
			// ProductId is a base-class property with a protected setter, so it must be set before
			// Post is called; it is null if never set.
			data.productIdPurchased = ProductId;
			data.paymentId = paymentId;
			data.status = status;
			data.transactionId = transactionId;
			data.receipt = receipt;
			data.platform = platform;
			hashData = JsonParser.Serialize<PostReceiptData>(data);
			// hashData is the unescaped JSON that feeds CreateHash; only postJsonData is escaped
			// and encrypted into the form.
			postJsonData = UrlEncode(hashData);
		}

		/// <summary>
		/// 決済終了報告と課金アイテムを貰う.
		/// </summary>
		/// <param name="timeOut">タイムアウト.</param>
		public IEnumerator Post(
			long paymentId,
			int status,
			string transactionId,
			string receipt,
			int platform,
			float timeOut = 10f
		)
		{
			SetPostData(paymentId, status, transactionId, receipt, platform);
			var form = new WWWForm();
			form.AddField("prm", JsonCrypt.Encode(postJsonData));
			var headers = new Dictionary<string, string>();
			headers.Add("MT_PLAYER", PlayerId.ToString());
			headers.Add("MT_CODE", CreateHash(hashData));
			// Unlike the other requests shown, this one sets Content-Type explicitly to the
			// form-encoded type.
			headers.Add("Content-Type", "application/x-www-form-urlencoded");
			var result = new WWW(finishPurchaseUrl, form.data, headers);
			
			// The deadline uses realtimeSinceStartup, so time scaling or a pause does not stretch
			// the default ten-second limit.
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
			
			// A timeout leaves IsResponceError and HasErrorCode unchanged from any earlier call,
			// so IsTimeOut must be checked first.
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
			
			var receiptResult = JsonParser.Deserialize<FetchReceiptResult>(JsonCrypt.Decode(result.text));
			
			// Any result other than Result.NG counts as success; the reply's cause field is not
			// examined.
			if(receiptResult.result == (long)Result.NG)
			{
				HasErrorCode = true;
			}
			else
			{
				HasErrorCode = false;
			}
		}
	}
}
