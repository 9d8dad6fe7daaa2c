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

    // Every message goes over TCP here, so all are reliable and in order
    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }

    public class EventData
    {
        public byte Code;
        public object CustomData { get; internal set; }
        public int Sender { get; internal set; }
    }
}
