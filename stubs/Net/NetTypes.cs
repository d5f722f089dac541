// Stand-in for Microsoft.Xna.Framework.Net (XNA network sessions): session types, search results,
// send options and event arguments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        /// <summary>
        /// Only PlayerMatch is defined, at its XNA value; XNA's other session types are not.
        /// </summary>
        PlayerMatch = 2
    }

    /// <summary>
    /// SendData takes these options but ignores them: each packet is queued for its recipient
    /// whatever is asked.
    /// </summary>
    [Flags]
    public enum SendDataOptions
    {
        Reliable = 1,
        ReliableInOrder = 3
    }

    /// <summary>Search and session properties; the game sets none.</summary>
    public sealed class NetworkSessionProperties
    {
    }

    public sealed class AvailableNetworkSession
    {
        internal readonly NetworkSession Session;

        internal AvailableNetworkSession(string hostGamertag, NetworkSession session)
        {
            HostGamertag = hostGamertag;
            Session = session;
        }

        public string HostGamertag { get; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }
}
