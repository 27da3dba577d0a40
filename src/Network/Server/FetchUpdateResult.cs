using System;

namespace Metal.Network.Server
{
    /// <summary>
    /// サーバからプレイヤー登録をしたときに受け取るもの
    /// </summary>
    [Serializable]
    public class FetchUpdateResult
    {
        /// <summary>
        /// exeの処理が正常に終了したかどうかを受け取る変数
        /// </summary>
        public long result;

        /// <summary>
        /// 自分の順位
        /// </summary>
        public long myRank;

        /// <summary>
        /// エラーが発生した場合、エラーの内容を示す値(返り値が正常(0)の場合は、1は返ってこない)
        /// </summary>
        public long cause;
    }
}
