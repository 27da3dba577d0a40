using System;

namespace Metal.Network.Server
{
    /// <summary>
    /// サーバからデータを受け取ったときに受け取るもの
    /// </summary>
    [Serializable]
    public class FetchPaymentId
    {
        /// <summary>
        /// 処理が正常に終了したかどうかを受け取る変数
        /// </summary>
        public long result;
        /// <summary>
        /// エラーが発生した場合、エラーの内容を示す値(返り値が正常(0)の場合は、1は返ってこない)
        /// </summary>
        public long cause;
        /// <summary>
        /// 支払いID
        /// </summary>
        public long paymentId;
    }
}
