/*
 * Serializable request body that pairs a player id with a product id.
 */
using System;

namespace Metal.Network.Server
{
    /// <summary>
    /// サーバに購入予定のもの(商品ID)をポストするときに必要な変数
    /// </summary>
    [Serializable]
    public class PostProductId
    {
        public long pid;
        public string productId = string.Empty;
    }
}
