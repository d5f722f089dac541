using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

/// <summary>Job 11: settings and scores go to the storage folder and come back on the next start.</summary>
[Collection("G2")]
public class StorageTests
{
    [Fact]
    public void Job11_SettingsAndScores_WrittenToStorage_AreReadOnTheNextStart()
    {
        using (SaveDirScope dir = new SaveDirScope())
        {
            Guide.ShowSignIn(1, false);
            string gamertag = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
            using (ContextScope first = new ContextScope(dir.SelectDevice()))
            {
                // LoadContent asks for a settings save, which the next frame writes.
                first.Frame();
                Assert.True(File.Exists(dir.FileInContainer(488860112)), "no settings file");

                GameContext.MusicVolume = 0.25f;
                GameContext.EffectsVolume = 0.75f;
                first.Context.RequestSettingsSave(false);
                first.Context.AddEntryForPlayer(PlayerIndex.One, 1234, "", 3, 2, 90.5f);
                first.Frame();
                Assert.True(File.Exists(dir.FileInContainer(488859879)), "no ranked score file");
                Assert.True(File.Exists(dir.FileInContainer(488859649)), "no locked score file");
            }

            using (ContextScope next = new ContextScope(dir.SelectDevice()))
            {
                Assert.Equal(new[] { 0.25f, 0.75f }, new[] { GameContext.MusicVolume, GameContext.EffectsVolume });
                next.Frame();

                // The game is in both files; it comes back once, as the locked copy.
                ScoreList board = next.Context.BuildEntryList(true, 10);
                ScoreEntry entry = Assert.Single(board);
                Assert.Equal((gamertag, 1234L, 3, 2, "00:01:30", true, true),
                    (entry.PlayerName, entry.Score, entry.Stage, entry.Deaths, entry.DurationText(), entry.IsCompleted, entry.IsLocked));
            }
        }
    }
}
