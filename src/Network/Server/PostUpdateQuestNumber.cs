using System;

namespace Metal.Network.Server
{
    /// <summary>
    /// JSON body for reporting the highest stage reached.
    /// </summary>
    [Serializable]
    public class PostUpdateQuestNumber
    {
        /// <summary>
        /// プレイヤID
        /// </summary>
        public long pid;

        /// <summary>
        /// 到達ステージ
        /// </summary>
        public long stg;
    }
}
