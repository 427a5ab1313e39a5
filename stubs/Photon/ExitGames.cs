// Stand-in for Photon's ExitGames.Client.Photon types (game server: in-process stand-in; see README).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    // Photon's Hashtable: a Dictionary whose indexer answers null for a missing key.
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }

    public class EventData
    {
        public byte Code;
        public readonly Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte key] => Parameters.TryGetValue(key, out var value) ? value : null;
        public object CustomData => this[245];
    }

    public struct SendOptions
    {
        public bool Reliability;
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}

namespace ExitGames.Client.Photon.StructWrapping
{
    // Present so that `using ExitGames.Client.Photon.StructWrapping;` resolves; nothing calls into it.
    public static class StructWrapperUtility
    {
    }
}
