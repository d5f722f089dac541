// Stand-in for Microsoft.Xna.Framework.Net.NetworkGamer and LocalNetworkGamer (XNA network sessions):
// data sent to a gamer is queued on the local gamer it stands for, and received from that queue.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        /// <summary>The local gamer, in its own view, that this gamer stands for.</summary>
        internal readonly LocalNetworkGamer Self;
        internal readonly NetworkSession Session;

        internal NetworkGamer(LocalNetworkGamer self, NetworkSession session)
        {
            Self = self ?? (LocalNetworkGamer)this;
            Session = session;
            Gamertag = Self.Gamertag;
        }

        public bool IsLocal
        {
            get { return Self == this; }
        }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private readonly Queue<KeyValuePair<byte[], LocalNetworkGamer>> inbox = new Queue<KeyValuePair<byte[], LocalNetworkGamer>>();

        internal LocalNetworkGamer(string gamertag, NetworkSession session)
            : base(null, session)
        {
            Gamertag = gamertag;
        }

        public bool IsDataAvailable
        {
            get { return inbox.Count > 0; }
        }

        /// <summary>Queues the writer's bytes for the recipient and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            recipient.Self.inbox.Enqueue(new KeyValuePair<byte[], LocalNetworkGamer>(data.TakeBytes(), this));
        }

        /// <summary>Loads the oldest queued packet into the reader; returns its length.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], LocalNetworkGamer> packet = inbox.Dequeue();
            data.Load(packet.Key);
            sender = Session.FindGamer(packet.Value);
            return packet.Key.Length;
        }

        /// <summary>Sessions carry no voice, so there is nothing to turn on or off.</summary>
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }
    }
}
