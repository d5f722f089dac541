// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA gamer services): the gamers signed in on
// this machine, their privileges and the sign-out event.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        /// <summary>
        /// Starts empty: gamers are added here by Guide.ShowSignIn, not by the system's signed-in
        /// profiles as in XNA.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; internal set; }
    }

    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection()
            : base(new List<SignedInGamer>())
        {
        }

        /// <summary>The gamer signed in on that controller, or null.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }

        internal void Add(SignedInGamer gamer)
        {
            Items.Add(gamer);
        }

        internal void Remove(SignedInGamer gamer)
        {
            Items.Remove(gamer);
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer()
        {
        }

        /// <summary>
        /// Raised only by SignOut below, with a null sender, rather than by the system when a
        /// profile signs out.
        /// </summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; internal set; }
        public bool IsSignedInToLive { get; internal set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        /// <summary>
        /// Stand-in only: signs out the gamer on that controller, if any, and raises SignedOut.
        /// </summary>
        public static void SignOut(PlayerIndex index)
        {
            SignedInGamer gamer = SignedInGamers[index];
            if (gamer != null)
            {
                SignedInGamers.Remove(gamer);
                SignedOut?.Invoke(null, new SignedOutEventArgs(gamer));
            }
        }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowOnlineSessions { get; internal set; }
        public GamerPrivilegeSetting AllowCommunication { get; internal set; }
        public bool AllowPurchaseContent { get; internal set; }
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
        Everyone,
        FriendsOnly
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }
}
