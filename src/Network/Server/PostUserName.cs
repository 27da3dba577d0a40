/*
 * Serializable request body that pairs a player id with a display name.
 */
using System;

namespace Metal.Network.Server
{
    [Serializable]
    public class PostUserName
    {
        public long pid;

        public string name = string.Empty;
    }
}
