/*
 * Sends a player name to the server under the current PlayerId. The name is serialized into
 * PostUserName JSON; the raw JSON is hashed into the MT_CODE header, while the URL-encoded,
 * encrypted copy goes in the "prm" form field to updateUrl. After the same real-time polling used
 * by the other requests, an NG result sets HasErrorCode, and HasNgWord as well when the cause is
 * NgWord.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Metal.Json;
using Metal.Security;
using Metal.Player;
using Metal.Time;

namespace Metal.Network.Server
{
    /// <summary>
    /// ローカルに保存されているプレイヤ名をサーバに保存する処理
    /// </summary>
    public class SaveName : PhpConnect
    {
        /// <summary>
        /// 送信されるデータ
        /// </summary>
        private string postJsonData = string.Empty;

        /// <summary>
        /// Raw JSON before URL encoding. The MT_CODE hash is computed from this form, not from the
        /// encoded body.
        /// </summary>
        private string hashData = string.Empty;

        public string rank = string.Empty;

        /// <summary>
        /// タイムアウトかどうかを取得する変数
        /// タイムアウトする状態
        /// ・電波が不安定な状況
        /// ・電波が悪い状況
        /// ・機内モード
        /// </summary>
        public bool IsTimeOut { get; private set; }

        /// <summary>
        /// 応答エラーが出ているかどうかを取得する変数
        /// 応答エラーが出ている状態
        /// ・サーバ側のファイルが存在しない状況(URL間違いなど)
        /// ・サーバ側のプログラムではクライアントの情報を受け取れない状況(MIMEタイプ間違いなど)
        /// ・サーバが正常に動作しない状況(DBのエラーなど)
        /// </summary>
        public bool IsResponceError { get; private set; }

        /// <summary>
        /// サーバからのレスポンスの結果がエラーかどうかを取得する変数
        /// </summary>
        public bool HasErrorCode { get; private set; }

        /// <summary>
        /// NGワードの存在判定
        /// </summary>
        public bool HasNgWord { get; private set; }

        /// <summary>
        /// Must run before the headers are built, because CreateHash reads the hashData it stores.
        /// </summary>
        private void SetPostData(string name)
        {
            var postData = new PostUserName();
            postData.pid = PlayerId;
            postData.name = name;
            hashData = JsonParser.Serialize<PostUserName>(postData);
            postJsonData = UrlEncode(hashData);
        }

        /// <summary>
        /// Timeout and response errors return early and do not reset HasErrorCode or HasNgWord.
        /// Those two flags are only meaningful when both IsTimeOut and IsResponceError are false.
        /// </summary>
        public IEnumerator Post(string name, float timeOut = 10)
        {
            SetPostData(name);

            var form = new WWWForm();
            form.AddField("prm", JsonCrypt.Encode(postJsonData));

            var headers = new Dictionary<string, string>();
            // MT_PLAYER repeats the player id that is also inside the encrypted body.
            headers.Add("MT_PLAYER", PlayerId.ToString());
            headers.Add("MT_CODE", CreateHash(hashData));

            // Passing form.data with a header dictionary sends the raw form bytes. No Content-Type
            // is added here, unlike StartPurchase and UpdateArrivalQuest.
            var result = new WWW(updateUrl, form.data, headers);

            // 通信がタイムアウトかどうかを判定する
            IsTimeOut = false;
            float endTime= UnityEngine.Time.realtimeSinceStartup + timeOut;
            while (!result.isDone)
            {
                // タイムアウト時間を過ぎたらタイムアウトとしてループを抜ける
                if (UnityEngine.Time.realtimeSinceStartup >= endTime)
                {
                    IsTimeOut = true;
                    break;
                }
                yield return null;
            }

            // タイムアウトしていた場合は終了
            if (IsTimeOut)
            {
                yield break;
            }

            // 応答エラーならば終了
            if (!string.IsNullOrEmpty(result.error))
            {
                IsResponceError = true;
                yield break;
            }
            IsResponceError = false;

            var savename = JsonParser.Deserialize<FetchUserNameResult>(JsonCrypt.Decode(result.text));

            // 共通処理によるエラー
            if (savename.result == (long)Result.NG)
            {
                HasErrorCode = true;
                HasNgWord = false;
                // NGワード
                if (savename.cause == (long)Cause.NgWord)
                {
                    HasNgWord = true;
                }
                yield break;
            }
            HasErrorCode = false;
            HasNgWord = false;
            yield return null;
        }
    }
}
