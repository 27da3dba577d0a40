/*
 * Starts a purchase by sending the player id and a product id to startPurchaseUrl, then reads back
 * a payment id. SetPostData records the product id in the inherited ProductId before anything is
 * sent. It also builds the raw JSON that is hashed into MT_CODE and the URL-encoded copy that is
 * encrypted into "prm". After the real-time polling loop, a non-NG result stores the returned
 * paymentId in the inherited PaymentId.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Metal.Json;
using Metal.Security;

namespace Metal.Network.Server
{
    /// <summary>
    /// 購入の開始をサーバに申請し、支払IDを受け取る処理
    /// </summary>
    public class StartPurchase : PhpConnect
    {
        /// <summary>
        /// 送信されるデータ
        /// </summary>
        private string postJsonData = string.Empty;

        /// <summary>
        /// Raw JSON before URL encoding. CreateHash signs this form in the MT_CODE header.
        /// </summary>
        private string hashData = string.Empty;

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
        /// ProductId is updated even if the request later times out or fails, so it always holds
        /// the last product attempted.
        /// </summary>
        private void SetPostData(string id)
        {
            var postData = new PostProductId();
            postData.pid = PlayerId;
            postData.productId = id;
            hashData = JsonParser.Serialize<PostProductId>(postData);
            postJsonData = UrlEncode(hashData);
            ProductId = id;
        }

        /// <summary>
        /// The default timeout is 10 seconds. A timeout or response error returns early and leaves
        /// HasErrorCode and PaymentId from any earlier call untouched.
        /// </summary>
        public IEnumerator Post(string id, float timeOut = 10)
        {
            SetPostData(id);

            var form = new WWWForm();
            form.AddField("prm", JsonCrypt.Encode(postJsonData));

            var headers = new Dictionary<string, string>();
            headers.Add("MT_PLAYER", PlayerId.ToString());
            headers.Add("MT_CODE", CreateHash(hashData));
            // Content-Type is set explicitly because the header dictionary replaces the one
            // WWWForm would supply.
            headers.Add("Content-Type", "application/x-www-form-urlencoded");

            var result = new WWW(startPurchaseUrl, form.data, headers);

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

            var fetchPaymentId = JsonParser.Deserialize<FetchPaymentId>(JsonCrypt.Decode(result.text));

            // Only Result.NG is treated as failure. Any other value is taken as success and copies
            // paymentId, even when it is 0.
            if (fetchPaymentId.result == (long)Result.NG)
            {
                HasErrorCode = true;
            }
            else
            {
                HasErrorCode = false;
                PaymentId = fetchPaymentId.paymentId;
            }
        }
    }
}
