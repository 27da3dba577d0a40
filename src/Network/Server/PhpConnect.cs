/*
 * Base for the server request components: it builds the endpoint addresses, exposes player data
 * kept in SecurePrefs, and supplies the helpers the requests use. Derived classes serialize a
 * request to JSON, URL-escape it for JsonCrypt.Encode, and sign the raw JSON with CreateHash for
 * the MT_CODE header next to MT_PLAYER. CauseCaseMessage turns a server cause code into readable
 * text, and WaitDialogEnter lets a coroutine pause until a dialog's callback runs.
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
	/// <summary>
	/// PHPと通信するクラス.
	/// </summary>
	public class PhpConnect : MonoBehaviour
	{
		/// <summary>
		/// サーバのURLの共通部分. 環境変数 METAL_SERVER_URL があればそれを使う.
		/// </summary>
		private static string BaseUrl
		{
			get
			{
				// The variable is read each time BaseUrl is evaluated; the URL fields below
				// evaluate it once per component instance, when that instance is constructed.
				var url = Environment.GetEnvironmentVariable("METAL_SERVER_URL");
				// Trailing slashes are trimmed so a configured value ending in "/" does not
				// produce a doubled slash before the page paths.
				return string.IsNullOrEmpty(url) ? "https://game-server.example" : url.TrimEnd('/');
			}
		}

		/// <summary>
		/// プレイヤー新規登録.
		/// </summary>
		protected readonly string startUrl = BaseUrl + "/start.php";
		
		/// <summary>
		/// データアップロード.
		/// </summary>
		protected readonly string updateUrl = BaseUrl + "/update.php";

		/// <summary>
		/// マスターファイルチェック.
		/// </summary>
		protected readonly string checkUrl = BaseUrl + "/check.php";

		/// <summary>
		/// マスターファイルダウンロード.
		/// </summary>
		protected readonly string masterUrl = BaseUrl + "/master.php";

		/// <summary>
		/// ランキングデータ.
		/// </summary>
		protected readonly string rankingUrl = BaseUrl + "/ranking.php";

		/// <summary>
		/// アイテム購入開始.
		/// </summary>
		protected readonly string startPurchaseUrl = BaseUrl + "/startPurchase.php";

		/// <summary>
		/// アイテム購入失敗時の処理.
		/// 入金処理.
		/// </summary>
		protected readonly string finishPurchaseUrl = BaseUrl + "/finishPurchase.php";

		/// <summary>
		/// 機種固有のID.
		/// </summary>
		private string uuid = string.Empty;

		/// <summary>
		/// 機種固有の数値を取得する.
		/// </summary>
		public string Uuid
		{
			get
			{
				// The device identifier is fetched once and then kept in uuid for this instance.
				if(string.IsNullOrEmpty(uuid))
				{
					uuid = UniversallyUniqueId();
				}

				return uuid;
			}
		}

		/// <summary>
		/// プレイヤーID.
		/// </summary>
		public long PlayerId
		{
			get
			{
				// 0 is the value until a player id has been stored.
				return SecurePrefs.GetLong("playerIdPrefs", 0);
			}
			set
			{
				SecurePrefs.SetLong("playerIdPrefs", value);
			}
		}

		/// <summary>
		/// プレイヤー名.
		/// </summary>
		public string UserName
		{
			get
			{
				return SecurePrefs.GetString(Const.KEY_USER_ID, string.Empty);
			}
			set
			{
				SecurePrefs.SetString(Const.KEY_USER_ID, value);
			}
		}

		/// <summary>
		/// ユーザーランク
		/// </summary>
		public string UserRank
		{
			get
			{
				return SecurePrefs.GetString(Const.KEY_USER_RANK, "0");
			}
			set
			{
				SecurePrefs.SetString(Const.KEY_USER_RANK, value);
			}
		}

		public string ProductId
		{
			get;
			protected set;
		}

		public long PaymentId
		{
			get;
			protected set;
		}

		/// <summary>
		/// 機種固有の数値を文字列で取得.
		/// </summary>
		private string UniversallyUniqueId()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		/// <summary>
		/// ハッシュ値生成.
		/// 1.パスワード＋機種固有の値＋プレイヤーIDをBASE64変換.
		/// 2.プレイヤーIDをKeyにしてHMAC256変換.
		/// サーバー送信：サーバー側でもハッシュ化する.データが送信途中で書き換えられた場合のセキュリティ強化.
		/// </summary>
		/// <returns>ハッシュ値.</returns>
		/// <param name="prm">変換するデータ.</param>
		public string CreateHash(string prm)
		{
			// The hashed text is a fixed prefix string, the device id, the decimal player id and
			// the request JSON, joined in that order; any change in order or content changes the
			// digest.
			var data = "HASH_SALT_PLACEHOLDER" + Uuid + PlayerId.ToString() + prm;
			var bytes = Encoding.UTF8.GetBytes(data);
			data = Convert.ToBase64String(bytes);
			
			var enc = new UTF8Encoding();
			var keydata = enc.GetBytes(data);
			var keymessage = enc.GetBytes(PlayerId.ToString());
			// The HMAC key is the UTF-8 bytes of the player id's decimal text, for example "42"
			// for player 42, and the message is the UTF-8 bytes of the Base64 text.
			var hash = new HMACSHA256(keymessage);
			var hashBytes = hash.ComputeHash(keydata);
			var result = string.Empty;

			// Each of the 32 digest bytes becomes two lowercase hex digits, giving a 64-character
			// string.
			foreach(byte x in hashBytes)
			{
				result += string.Format("{0, 0:x2}", x);
			}

			return result;
		}

		/// <summary>
		/// 料金請求を行わないおかしな要求を行った際、エラーしたパラメータの情報を取得.
		/// </summary>
		/// <param name="cause">エラーの理由.</param>
		public string CauseCaseMessage(object cause)
		{
			// cause must be a boxed long; unboxing a boxed int or any other type throws
			// InvalidCastException.
			var causeLong = (long)cause;

			// 共通エラー.
			if(causeLong >= 99001 && causeLong <= 99005)
			{
				// Codes are mapped by their offset from the start of their range; 99004 gives
				// offset 3, the missing MT_CODE header message.
				switch(causeLong - 99001)
				{
				// パラメータがない.
				case 0:	return causeLong + " : パラメータが見つかりません";

				// パラメータが、おかしい.
				case 1: return causeLong + " : パラメータがおかしいです";

				// ヘッダが見つからない.
				case 2: return causeLong + " : MT_PLAYERヘッダがありません";

				// ハッシュ値がない.
				case 3: return causeLong + " : MT_CODEヘッダがありません";

				// ハッシュ値がおかしい.
				case 4: return causeLong + " : ハッシュ値がおかしいです";

				default:break;
				}
			}

			// スタート処理.
			if(causeLong >= 1000001 && causeLong <= 1000004)
			{
				switch(causeLong - 1000001)
				{
				// プレイヤーIDを作るの失敗.
				case 0: return causeLong + " : プレイヤーIDの作成に失敗しました";
				
				// ユーザーデータの作成に失敗.
				case 1: return causeLong + " : ユーザーデータの作成に失敗しました";
					
				// ユーザーデータの取得に失敗.
				case 2: return causeLong + " : ユーザーデータの取得に失敗しました";

				case 3: return causeLong + " : プレイヤー名にNGWORDが含まれています";
				default:break;
				}
			}

			// マスターファイル.
			if(causeLong == 1000101)
			{
				// 指定されたマスターファイルが存在しない.
				return causeLong + " : 指定されたマスターファイルが見つかりません";
			}
			else if(causeLong == 1000102)
			{
				// マスターファイルの読み込みに失敗.
				return causeLong + " : マスターファイルの読み込みに失敗しました";
			}

			// ランキング情報取得失敗.
			if(causeLong == 1000201)
			{
				// ランキングの情報がない
				return causeLong + " : ランキングの情報がないです";
			}
			else if(causeLong == 1000202)
			{
				// ランキング情報の取得に失敗
				return causeLong + " : ランキング情報の取得に失敗しました";
			}

			// Every code outside the listed ones, including unknown error codes, falls through to
			// the normal message.
			return causeLong + " : 正常です";
		}

		/// <summary>
		/// Jsonデータをエンコード.
		/// </summary>
		/// <returns>エンコードされた文字列.</returns>
		/// <param name="jsonData">Json化したデータ.</param>
		protected string UrlEncode(string jsonData)
		{
			// Escapes the JSON with UTF-8 for use as a form value; JsonCrypt.Encode is applied to
			// the escaped text afterward.
			return WWW.EscapeURL(jsonData, Encoding.UTF8);
		}

		/// <summary>
		/// 返答を退避するためのDialog.
		/// </summary>
		/// <returns>The dialog enter.</returns>
		/// <param name="dialog">Dialog.</param>
		/// <param name="title">タイトル.</param>
		/// <param name="message">メッセージ.</param>
		public IEnumerator WaitDialogEnter(Dialog dialog, string title, string message)
		{
			var dialogEnter = false;

			// The callback both sets the flag and hides the dialog, so the loop below ends in the
			// frame after the callback runs.
			dialog.Show(title, message, () =>
			{
				dialogEnter = true;				
				dialog.Hide();
			});

			while(!dialogEnter)
			{
				yield return null;
			}
		}
	}
}
