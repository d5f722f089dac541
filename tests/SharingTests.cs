using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>Job 7 (the high score screen) and job 12 (score sharing between two consoles).</summary>
[Collection("G2")]
public class SharingTests
{
    [Fact]
    public void Job07_HighScores_SavedEntriesPaddedToTen_AndTheSharedList()
    {
        using GameDriver game = GameDriver.Start();
        HudScreen menu = game.ToMainMenu();
        string gamertag = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
        // As GameplayScreen saves a finished game (completed, the player is signed in to the
        // service), and a locked entry of an offline player.
        GameContext.Instance.AddEntryForPlayer(PlayerIndex.One, 900, "", 2, 1, 30f);
        GameContext.Instance.AddEntryForTag("Offline", 1200, "", 4, 0, 50f);
        game.Frames(2);

        game.Press(Buttons.DPadDown);
        game.Press(Buttons.A);
        HighScoresScreen screen = game.WaitFor<HighScoresScreen>();
        List<ScoreList> lists = GameDriver.Field<List<ScoreList>>(screen, "scoreLists");

        Assert.Equal(2, lists.Count);
        ScoreList board = lists[0];
        Assert.Equal(10, board.Count);
        Assert.Equal(new[] { "Offline:1200:1:", gamertag + ":900:2:1" }, board.Take(2).Select(e => e.PlayerName + ":" + e.Score + ":" + e.Notes + ":" + e.Label));
        Assert.All(board.Skip(2), e => Assert.Equal((StringTable.ResolveString(488861254), 0L, true, false), (e.PlayerName, e.Score, e.IsLocked, e.IsCompleted)));
        Assert.Equal(Enumerable.Range(1, 10).Select(n => n.ToString()), board.Select(e => e.Notes));

        ScoreList shared = lists[1];
        Assert.Equal(new[] { gamertag + ":900:1" }, shared.Select(e => e.PlayerName + ":" + e.Score + ":" + e.Label));
        Assert.False(shared.IsDirty());

        // The player's own score is on the board, so Y offers to send it in a message.
        game.Press(Buttons.Y);
        Assert.Equal(string.Format(StringTable.ResolveString(488859359), "900"), Guide.ComposedMessage);
        game.Press(Buttons.B);
        Assert.Same(menu, game.WaitFor<HudScreen>());
    }

    /// <summary>
    /// Two GameContexts in one process stand for two consoles. The first finds no session and hosts
    /// one; the second finds and joins it; each sends the other its completed entries, one a frame,
    /// then an end marker; the joiner then leaves and the host learns it has gone.
    /// </summary>
    [Fact]
    public void Job12_TwoContexts_ExchangeCompletedEntries_ThroughANetworkSession()
    {
        Guide.ShowSignIn(1, false);
        using (ContextScope host = new ContextScope())
        using (ContextScope guest = new ContextScope())
        {
            // EntriesDirty is one static flag for the process where each console has its own, so
            // each context rebuilds its list in a frame of its own after its entries are added.
            host.Context.AddEntryInternal(true, "Hana", 500, "", 5, 0, 60f);
            host.Context.AddEntryInternal(false, "Hugo", 400, "", 4, 0, 60f);
            host.Frame();
            guest.Context.AddEntryInternal(true, "Gus", 300, "", 3, 0, 60f);
            guest.Frame();

            // Received entries are not locked: they are marked with '*'.
            string[] Shared(ContextScope scope) => scope.Context.BuildEntryList(false, 10).Select(e => e.PlayerName + (e.IsLocked ? "" : "*")).ToArray();
            for (int frame = 0; frame < 600 && Shared(guest).Length < 2; frame++)
            {
                host.Frame(1 / 60.0);
                guest.Frame(1 / 60.0);
            }
            Assert.Equal(new[] { "Hana*", "Gus" }, Shared(guest));

            // The guest's next frame would clear the flag that the host's GamerLeft sets, so the
            // host runs alone until it has rebuilt its list.
            for (int frame = 0; frame < 5 && Shared(host).Length < 2; frame++)
            {
                host.Frame(1 / 60.0);
            }
            Assert.Equal(new[] { "Hana", "Gus*" }, Shared(host));
            // The board lists this console's own (locked) games only.
            Assert.Equal(new[] { "Hana", "Hugo" }, host.Context.BuildEntryList(true, 10).Select(e => e.PlayerName));
        }
    }

    /// <summary>A console that finds two sessions of unknown hosts joins the first one only.</summary>
    [Fact]
    public void Job12_TwoUnknownHosts_TheGuestJoinsOne()
    {
        Guide.ShowSignIn(1, false);
        using (ContextScope first = new ContextScope())
        using (ContextScope second = new ContextScope())
        using (ContextScope guest = new ContextScope())
        {
            // The second console has met the first one's host, so it hosts a session of its own.
            GameDriver.Field<Dictionary<string, bool>>(second.Context, "knownHosts").Add(Gamer.SignedInGamers[0].Gamertag, true);
            // Each context: its entry rebuilt, the one-second wait, the search, then the session.
            foreach (ContextScope console in new[] { first, second, guest })
            {
                console.Context.AddEntryInternal(true, "Ann", 500, "", 5, 0, 60f);
                console.Frame();
                console.Frame(1);
                console.Frame();
                console.Frame();
            }
            first.Frame();
            second.Frame();
            int Queues(ContextScope host) => GameDriver.Field<Dictionary<NetworkGamer, List<ScoreEntry>>>(host.Context, "pendingUploads").Count;
            Assert.Equal(new[] { 1, 0 }, new[] { Queues(first), Queues(second) });
        }
    }
}
