/*
 * Requests a player id from the server with the device UUID. The UUID is serialized to JSON,
 * URL-encoded and encrypted into the form field "prm", then posted to startUrl. The request is
 * polled each frame against a real-time deadline. The result sets the three status flags and, on
 * success, the inherited PlayerId.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Metal.Json;
using Metal.Network.Server;

namespace Metal.Network.Server
{
    /// <summary>
    /// プレイヤIDをサーバに申請する処理
    /// </summary>
    public class RequestPlayerId : PhpConnect
    {
        /// <summary>
        /// URL-encoded JSON built by SetPostData. Post encrypts it just before sending.
        /// </summary>
        private string postJsonData = string.Empty;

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

        private void SetPostData()
        {
            var postUuid = new PostUuid();
            postUuid.uuid = Uuid;
            postJsonData = UrlEncode(JsonParser.Serialize<PostUuid>(postUuid));
        }

        /// <summary>
        /// The default timeout is 10 seconds. On a timeout or response error the method returns
        /// early, leaving HasErrorCode, and on timeout IsResponceError, as they were after the
        /// previous call. Callers should check IsTimeOut first.
        /// </summary>
        public IEnumerator Post(float timeOut = 10)
        {
            SetPostData();

            var form = new WWWForm();
            form.AddField("prm", JsonCrypt.Encode(postJsonData));

            var result = new WWW(startUrl, form);

            // 通信がタイムアウトかどうかを判定する
            IsTimeOut = false;
            // Uses realtimeSinceStartup, so the deadline ignores Time.timeScale. Starting at 100.0
            // with timeOut 10 gives a deadline of 110.0.
            float endTime = UnityEngine.Time.realtimeSinceStartup + timeOut;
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
            if(!string.IsNullOrEmpty(result.error))
            {
                IsResponceError = true;
                yield break;
            }
            IsResponceError = false;

            var fetchPlayer = JsonParser.Deserialize<FetchPlayerId>(JsonCrypt.Decode(result.text));

            // プレイヤIDの取得に成功したかどうか
            if (fetchPlayer.result == (long)Result.OK)
            {
                PlayerId = fetchPlayer.pid;
                HasErrorCode = false;
            }
            else
            {
                HasErrorCode = true;
            }
        }
    }
}
