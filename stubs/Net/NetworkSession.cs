// Stand-in for Microsoft.Xna.Framework.Net.NetworkSession (XNA network sessions), as a game server
// inside this process: sessions created by one caller are found and joined by another. Each caller
// has its own NetworkSession object (its view) with one local gamer; its events are raised by Update.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        private static readonly List<NetworkSession> openSessions = new List<NetworkSession>();

        private readonly NetworkSessionType type;
        private readonly int maxGamers;
        private readonly List<NetworkSession> views;
        private readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
        private readonly List<Action> pendingEvents = new List<Action>();
        private readonly LocalNetworkGamer local;
        private bool disposed;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>Joins the first signed-in gamer to the session that views share; the host's view is first.</summary>
        private NetworkSession(NetworkSessionType type, int maxGamers, List<NetworkSession> views)
        {
            this.type = type;
            this.maxGamers = maxGamers;
            this.views = views;
            local = new LocalNetworkGamer(Gamer.SignedInGamers[0].Gamertag, this);
            LocalGamers = new ReadOnlyCollection<LocalNetworkGamer>(new LocalNetworkGamer[] { local });
            foreach (NetworkSession other in views)
            {
                other.AddGamer(new NetworkGamer(local, other));
                AddGamer(new NetworkGamer(other.local, this));
            }
            AddGamer(local);
            views.Add(this);
            Host = views[0] == this ? local : gamers[0];
        }

        public NetworkGamer Host { get; }

        public bool IsHost
        {
            get { return Host.IsLocal; }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            // sessionType and maxGamers are kept; maxLocalGamers, privateGamerSlots and
            // sessionProperties are ignored, and only the host's view is listed as open.
            return CompletedResult.Start(() =>
            {
                NetworkSession session = new NetworkSession(sessionType, maxGamers, new List<NetworkSession>());
                openSessions.Add(session);
                return session;
            }, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return CompletedResult.End<NetworkSession>(result);
        }

        /// <summary>Finds the open sessions of that type that have room.</summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return CompletedResult.Start(() =>
            {
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                foreach (NetworkSession session in openSessions)
                {
                    // Search properties and maxLocalGamers are ignored; a session has room while
                    // it has fewer views, one gamer each, than maxGamers.
                    if (session.type == sessionType && session.views.Count < session.maxGamers)
                    {
                        found.Add(new AvailableNetworkSession(session.local.Gamertag, session));
                    }
                }
                return new AvailableNetworkSessionCollection(found);
            }, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return CompletedResult.End<AvailableNetworkSessionCollection>(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return CompletedResult.Start(() =>
            {
                NetworkSession host = availableSession.Session;
                // This failure is rethrown by EndJoin as InvalidOperationException, where XNA
                // throws NetworkSessionJoinException.
                if (!openSessions.Contains(host) || host.views.Count >= host.maxGamers)
                {
                    throw new InvalidOperationException("The session has ended or is full.");
                }
                return new NetworkSession(host.type, host.maxGamers, host.views);
            }, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return CompletedResult.End<NetworkSession>(result);
        }

        /// <summary>Raises the events queued since the last Update, in order.</summary>
        public void Update()
        {
            // Unlike XNA's Update, no data is pumped here, since packets are queued at once on
            // send; this only raises queued events, and a handler that disposes this view stops
            // the rest.
            Action[] events = pendingEvents.ToArray();
            pendingEvents.Clear();
            foreach (Action raise in events)
            {
                if (disposed)
                {
                    break;
                }
                raise();
            }
        }

        /// <summary>The host leaving ends the session for everyone; anyone else leaving is a gamer who left.</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            openSessions.Remove(this);
            views.Remove(this);
            foreach (NetworkSession other in views)
            {
                NetworkSession view = other;
                if (IsHost)
                {
                    view.pendingEvents.Add(() => view.SessionEnded?.Invoke(view, new NetworkSessionEndedEventArgs()));
                }
                else
                {
                    // Other views drop the leaving gamer at once, before their next Update raises
                    // GamerLeft.
                    NetworkGamer gone = view.FindGamer(local);
                    view.gamers.Remove(gone);
                    view.pendingEvents.Add(() => view.GamerLeft?.Invoke(view, new GamerLeftEventArgs(gone)));
                }
            }
        }

        /// <summary>The gamer in this view that stands for the given local gamer of some view.</summary>
        internal NetworkGamer FindGamer(LocalNetworkGamer gamer)
        {
            return gamers.Find(g => g.Self == gamer);
        }

        private void AddGamer(NetworkGamer gamer)
        {
            gamers.Add(gamer);
            pendingEvents.Add(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
        }
    }
}
