/*
 * Reports the player's reached stage to updateUrl and reads back the player's rank. The stage
 * comes from the Player singleton's ArrivalFloor when the post is built. It goes out the same way
 * as the other requests: raw JSON hashed into MT_CODE, URL-encoded and encrypted JSON in "prm",
 * and a real-time polling loop that sets the timeout, response and error-code flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Metal.Json;

namespace Metal.Network.Server
{
    /// <summary>
    /// アカウントごとに到達したステージを更新する処理
    /// </summary>
    public class UpdateArrivalQuest : PhpConnect
    {
        /// <summary>
        /// 送信されるデータ
        /// </summary>
        private string postJsonData = string.Empty;

        /// <summary>
        /// Raw JSON that CreateHash signs. It must be set before the MT_CODE header is built.
        /// </summary>
        private string hashData = string.Empty;

        /// <summary>
        /// Holds the rank from the last response that got past the timeout and response-error
        /// checks, as text.
        /// </summary>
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

        private void SetPostData()
        {
            var postData = new PostUpdateQuestNumber();
            postData.pid = PlayerId;
            // Reads the Player singleton at post time, so the stage sent is whatever ArrivalFloor
            // holds when Post starts.
            postData.stg = SingletonBehaviour<Metal.Player.Player>.Instance.ArrivalFloor;
            hashData = JsonParser.Serialize<PostUpdateQuestNumber>(postData);
            postJsonData = UrlEncode(hashData);
        }

        /// <summary>
        /// The default timeout is 10 seconds. Early returns on timeout or response error leave
        /// HasErrorCode and rank unchanged from the previous call.
        /// </summary>
        public IEnumerator Post(float timeOut = 10)
        {
            SetPostData();

            var form = new WWWForm();
            form.AddField("prm", JsonCrypt.Encode(postJsonData));

            var headers = new Dictionary<string, string>();
            headers.Add("MT_PLAYER", PlayerId.ToString());
            headers.Add("MT_CODE", CreateHash(hashData));
            headers.Add("Content-Type", "application/x-www-form-urlencoded");

            var result = new WWW(updateUrl, form.data, headers);

            // 通信がタイムアウトかどうかを判定する
            IsTimeOut = false;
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
            if (!string.IsNullOrEmpty(result.error))
            {
                IsResponceError = true;
                yield break;
            }
            IsResponceError = false;

            var updateResult = JsonParser.Deserialize<FetchUpdateResult>(JsonCrypt.Decode(result.text));
            // Only Result.NG counts as failure. Any other result value clears HasErrorCode.
            if (updateResult.result == (long)Result.NG)
            {
                HasErrorCode = true;
            }
            else
            {
                HasErrorCode = false;
            }

            // Runs on both the NG and success branches, so rank is overwritten even when
            // HasErrorCode is true.
            rank = updateResult.myRank.ToString();
        }
    }
}
