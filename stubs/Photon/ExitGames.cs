// Stand-in for Photon's ExitGames.Client.Photon types: the Hashtable of properties, send options and received events.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        // As Photon's: a missing key reads as null
        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };

        // Every message goes over TCP here, so both are delivered in order
        public bool Reliability;
    }

    public class EventData
    {
        public byte Code;
        public object CustomData { get; internal set; }
        public int Sender { get; internal set; }
    }
}
