// Stand-in for Microsoft.Xna.Framework.GamerServices.Guide (XNA's system guide): signs in one local
// profile, never shows anything, keeps the game in trial and sells nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>XNA's trial switch. The game never sets it, so the game stays in trial; a test may.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>Nothing is ever drawn over the game.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>Stand-in only: the text last passed to ShowComposeMessage.</summary>
        public static string ComposedMessage { get; private set; }

        /// <summary>
        /// Signs one local profile in on PlayerIndex.One, named by the GAMERTAG setting, signed in to
        /// the service with online sessions, communication and purchases allowed.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers[PlayerIndex.One] != null)
            {
                return;
            }
            string gamertag = Environment.GetEnvironmentVariable("GAMERTAG");
            SignedInGamer gamer = new SignedInGamer();
            gamer.Gamertag = string.IsNullOrEmpty(gamertag) ? "Player1" : gamertag;
            gamer.PlayerIndex = PlayerIndex.One;
            gamer.IsSignedInToLive = true;
            gamer.Privileges.AllowOnlineSessions = true;
            gamer.Privileges.AllowCommunication = GamerPrivilegeSetting.Everyone;
            gamer.Privileges.AllowPurchaseContent = true;
            Gamer.SignedInGamers.Add(gamer);
        }

        /// <summary>The marketplace has nothing to sell, so trial mode stays as it is.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>Keeps the message; nothing is shown or sent.</summary>
        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            ComposedMessage = text;
        }
    }
}
