/*
 * Serializable request body that carries only the device UUID.
 */
using System;

namespace Metal.Network.Server
{
    /// <summary>
    /// サーバへUUIDをポストするときに必要な変数
    /// </summary>
    [Serializable]
    public class PostUuid
    {
        public string uuid = string.Empty;
    }
}
