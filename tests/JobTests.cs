// One short test per job (jobs 7, 11 and 12 are in Storage*/Sharing* tests), each through a real
// MainGame driven frame by frame with the controller stand-in.
using System.IO;
using System.Linq;
using BombThoseWheelers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

public sealed class JobTests
{
    private static int Selected(MenuScreen menu) => GameDriver.Field<int>(menu, "SelectedIndex");

    /// <summary>From the main menu into play: Start, the intro skipped with A, the camera scroll, the game started.</summary>
    private static GameplayScreen StartPlaying(GameDriver game)
    {
        game.ToMainMenu();
        game.Press(Buttons.A);
        game.WaitFor<IntroScreen>();
        game.Press(Buttons.A);
        Assert.True(game.Until(() => game.Find<IntroScreen>() == null, 200), "intro not skipped");
        Assert.True(game.Until(() => GameContext.GameStarted, 600), "game not started");
        return game.WaitFor<GameplayScreen>();
    }

    [Fact]
    public void Job01_Start_SplashSkippedWithA_ThenTitle()
    {
        using GameDriver game = GameDriver.Start();
        Assert.IsType<SplashScreen>(game.WaitFor<SplashScreen>());
        game.Press(Buttons.A);
        // Unskipped, the splash runs over five seconds; skipped, it fades out in under two.
        game.WaitFor<TitleScreen>(150);
        Assert.Equal(new[] { typeof(TitleScreen) }, game.Stack.Select(s => s.GetType()));
    }

    [Fact]
    public void Job02_SignInAndLoad_MainMenuOverMenuBackground()
    {
        using GameDriver game = GameDriver.Start();
        game.WaitFor<SplashScreen>();
        game.Press(Buttons.A);
        game.WaitFor<TitleScreen>();
        Assert.Null(Gamer.SignedInGamers[PlayerIndex.One]);

        game.Press(Buttons.A);
        Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
        Assert.Null(GameContext.Instance.SaveDevice);

        game.Press(Buttons.A);
        Assert.True(game.Until(() => GameContext.Instance.SaveDevice != null, 60), "no storage device chosen");
        Assert.True(GameContext.Instance.SaveDevice.IsConnected);
        Assert.Equal(PlayerIndex.One, GameContext.ActivePlayerIndex);
        string settings = Path.Combine(game.SaveDir, GameContext.SaveTitle, StringTable.ResolveString(488860112));
        Assert.True(game.Until(() => File.Exists(settings), 60), "settings not written to the storage folder");

        game.WaitFor<HudScreen>();
        Assert.IsType<HudScreen>(game.Top);
        Assert.True(GameContext.IsSignedInOnline);
        GameplayScreen2 background = GameDriver.Field<GameplayScreen2>(game.Screens, "backgroundScreen");
        Assert.True(background != null && background.IsLoaded && !GameplayScreen2.IsPaused);
    }

    [Fact]
    public void Job03_MainMenu_SelectionMovesAndEachEntryOpensItsScreen()
    {
        using GameDriver game = GameDriver.Start();
        HudScreen menu = game.ToMainMenu();
        Assert.Equal(0, Selected(menu));
        (int Entry, System.Type Screen)[] entries =
        {
            (1, typeof(HighScoresScreen)), (2, typeof(CreditsScreen)), (3, typeof(ImageCarouselScreen)), (4, typeof(MessageBoxScreen)),
        };
        foreach ((int entry, System.Type screen) in entries)
        {
            game.Press(Buttons.DPadDown);
            Assert.Equal(entry, Selected(menu));
            game.Press(Buttons.A);
            Assert.True(game.Until(() => game.Top?.GetType() == screen && game.Top.GetCurrentState() == GameState.Active, 120),
                screen.Name + " not opened");
            game.Press(Buttons.B);
            Assert.Same(menu, game.WaitFor<HudScreen>());
        }
    }

    [Fact]
    public void Job04_Play_BombScores_BombersTakeBombs_GameOverResultsAndHighScore()
    {
        using GameDriver game = GameDriver.Start();
        GameplayScreen play = StartPlaying(game);
        Assert.Equal(0, GameContext.GetTargetCounterValue());
        ParticlePool2 bombers = GameDriver.Field<ParticlePool2>(play, "bombers");
        WalkerList walkers = GameDriver.Field<WalkerList>(play, "walkers");
        LivesIndicator wheel = GameDriver.Field<LivesIndicator>(play, "livesIndicator");

        // The wave's setup time is cut short; walker 0 (button Y) drops a bomb onto the first bomber.
        GameDriver.Set(play, "currentSetupTime", 0f);
        Assert.True(game.Until(() => bombers.ActiveCount > 0, 60), "no bomber");
        FlameBullet bomber = bombers[0];
        Walker walker = walkers[0];
        Assert.True(game.Until(() => walker.GetPosition().X > 4f && walker.GetPosition().X < 16f, 600), "walker not on screen");
        game.Press(Buttons.Y, 1);
        Player bomb = GameDriver.Field<ParticleHub>(walkers, "bombs").Single();
        for (int i = 0; i < 120 && GameContext.GetTargetCounterValue() == 0; i++)
        {
            // Keep the bomber under the falling bomb.
            Vector2 at = GameDriver.Field<FarseerPhysics.Dynamics.Body>(bomb, "body").Position;
            bomber.SetPosition(new Vector2(at.X, bomber.GetPosition().Y));
            game.Frames(1);
        }
        Assert.Equal(10, GameContext.GetTargetCounterValue());

        // The next wave's bombers drive into the wheel, each taking one bomb; the last one ends the game.
        int BombsLeft() => GameDriver.Field<int>(wheel, "bombCount");
        void NextBomberToWheel()
        {
            FlameBullet next = null;
            // Once a wave is under way its setup time is cut short, and the new bomber is put near the wheel.
            Assert.True(game.Until(() => GameDriver.Field<int>(play, "spawnsLeft") > 0, 400), "no wave");
            GameDriver.Set(play, "currentSetupTime", 0f);
            Assert.True(game.Until(() => (next = bombers.FirstOrDefault(b => b.IsActive && b.GetPosition().X > 15f)) != null, 60), "no bomber");
            next.SetPosition(new Vector2(5f, next.GetPosition().Y));
        }
        NextBomberToWheel();
        Assert.True(game.Until(() => BombsLeft() == 11, 180), "bomber did not take a bomb");
        GameDriver.Set(wheel, "bombCount", 1);
        NextBomberToWheel();
        Assert.True(game.Until(() => !wheel.IsActive, 180), "the last bomb did not end the game");
        Assert.False(GameContext.GameOver);
        Assert.True(game.Until(() => GameContext.GameOver, 400), "no results");
        // The results wait for the fade, then A leaves to the main menu with the high scores.
        Assert.True(game.Until(() => GameDriver.Field<float>(play, "fadeAmount") == 0f, 200), "results not shown");
        game.Press(Buttons.A);
        HighScoresScreen scores = game.WaitFor<HighScoresScreen>();
        Assert.IsType<HudScreen>(game.Stack[^2]);
        ScoreEntry top = GameDriver.Field<System.Collections.Generic.List<ScoreList>>(scores, "scoreLists")[0][0];
        Assert.Equal((10L, Gamer.SignedInGamers[PlayerIndex.One].Gamertag), (top.Score, top.PlayerName));
    }

    [Fact]
    public void Job05_Pause_ResumeAndLeaveToMainMenu()
    {
        using GameDriver game = GameDriver.Start();
        GameplayScreen play = StartPlaying(game);
        game.Press(Buttons.Start);
        game.WaitFor<TitleMenuScreen>();
        float playTime = GameContext.PlayTime;
        game.Frames(30);
        Assert.Equal(playTime, GameContext.PlayTime);

        // The first entry resumes.
        game.Press(Buttons.A);
        Assert.True(game.Until(() => game.Top == play && play.GetCurrentState() == GameState.Active, 120), "not resumed");
        game.Frames(30);
        Assert.True(GameContext.PlayTime > playTime);

        game.Press(Buttons.Start);
        game.WaitFor<TitleMenuScreen>();
        game.Press(Buttons.DPadDown);
        game.Press(Buttons.DPadDown);
        game.Press(Buttons.A);
        game.WaitFor<MessageBoxScreen>();
        game.Press(Buttons.A);
        Assert.Same(game.WaitFor<HudScreen>(), game.Top);
        Assert.Null(game.Find<TitleMenuScreen>());
        Assert.True(game.Until(() => game.Find<GameplayScreen>() == null, 120), "the game left stays on the stack");
    }

    [Fact]
    public void Job06_AnotherPlayerJoining_RefusedInTrial()
    {
        using GameDriver game = GameDriver.Start();
        GameplayScreen play = StartPlaying(game);
        // A second controller, plugged in as Program.Main plugs the first; both press the same buttons.
        VirtualController.Attach(game.Game);
        Assert.True(game.Until(() => GamePad.GetCapabilities(PlayerIndex.Two).IsConnected, 10), "second pad not connected");
        game.Press(Buttons.A);
        game.WaitFor<MessageBoxScreen>();
        Assert.Equal(-1, GameplayScreen.PlayerJoined[1]);
        Assert.Equal(1, GameDriver.Field<int>(play, "joinedPlayerCount"));
    }

    [Fact]
    public void Job08_CreditsScrollAndBack_HelpPagesTurnAndWrap()
    {
        using GameDriver game = GameDriver.Start();
        HudScreen menu = game.ToMainMenu();
        game.Press(Buttons.DPadDown);
        game.Press(Buttons.DPadDown);
        game.Press(Buttons.A);
        game.WaitFor<CreditsScreen>();
        float y = GameDriver.Field<float>(typeof(CreditsScreen), "posY");
        game.Frames(60);
        Assert.Equal(y - 100f, GameDriver.Field<float>(typeof(CreditsScreen), "posY"), 1f);
        game.Press(Buttons.Back);
        Assert.Same(menu, game.WaitFor<HudScreen>());

        game.Press(Buttons.DPadDown);
        game.Press(Buttons.A);
        ImageCarouselScreen help = game.WaitFor<ImageCarouselScreen>();
        int Page() => GameDriver.Field<int>(help, "currentImage");
        Assert.Equal(0, Page());
        game.Press(Buttons.DPadLeft);
        Assert.Equal(5, Page());
        game.Press(Buttons.DPadRight);
        Assert.Equal(0, Page());
        game.Press(Buttons.DPadRight);
        Assert.Equal(1, Page());
        game.Press(Buttons.Back);
        Assert.Same(menu, game.WaitFor<HudScreen>());
    }

    [Fact]
    public void Job09_QuitAfterConfirmation_EndsTheGame()
    {
        using GameDriver game = GameDriver.Start();
        game.ToMainMenu();
        // Back on the main menu asks for the same confirmation as its quit entry.
        game.Press(Buttons.Back);
        game.WaitFor<MessageBoxScreen>();
        Assert.False(game.Exited);
        game.Press(Buttons.A);
        Assert.True(game.Exited);
    }

    [Fact]
    public void Job10_Trial_UpgradeScreenAfterTrialTime_HintAndXOnMainMenu()
    {
        using GameDriver game = GameDriver.Start();
        HudScreen menu = game.ToMainMenu();
        Assert.True(GameContext.IsTrialMode);

        // The hint is drawn only in trial: count the lit pixels where it goes, before and after the game learns of a purchase.
        object platform = GameDriver.Field(game.Game, "Platform");
        int HintPixels(bool trial)
        {
            Guide.SimulateTrialMode = trial;
            // Losing and regaining focus is when the game reads the trial state again.
            platform.GetType().GetProperty("IsActive").SetValue(platform, false);
            platform.GetType().GetProperty("IsActive").SetValue(platform, true);
            Assert.Equal(trial, GameContext.IsTrialMode);
            game.Frames(1);
            Texture2D frame = FloodedRenderEngine.Drawing.DrawingManager.RenderTargetManager.GetTexture(FloodedRenderEngine.Drawing.RenderTargetInstance.Main);
            Color[] pixels = new Color[200 * 40];
            frame.GetData(0, new Rectangle(795, GameContext.ReferenceResolution.Y - 105, 200, 40), pixels, 0, pixels.Length);
            return pixels.Count(p => p.R + p.G + p.B > 48);
        }
        Assert.Equal(0, HintPixels(false));
        game.Press(Buttons.X);
        Assert.Null(game.Find<QuitScreen>());
        Assert.True(HintPixels(true) > 100);
        game.Press(Buttons.X, 1);
        game.WaitFor<QuitScreen>();
        // B while there is trial time left goes back to the menu.
        game.Press(Buttons.B);
        Assert.Same(menu, game.WaitFor<HudScreen>());

        // The trial time runs out (set near its end rather than played for four minutes).
        GameContext.MaxFrameRate = 0.05f;
        game.WaitFor<QuitScreen>(90);
        // With the time over, B ends the game.
        game.Press(Buttons.B);
        Assert.True(game.Exited);
    }

    [Fact]
    public void Job13_ActivePlayerSigningOut_ReturnsToTitle()
    {
        using GameDriver game = GameDriver.Start();
        StartPlaying(game);
        SignedInGamer.SignOut(PlayerIndex.One);
        Assert.True(game.Until(() => game.Stack.Length == 1, 120), "screens left: " + game.Stack.Length);
        game.WaitFor<TitleScreen>();
        Assert.Null(GameDriver.Field(game.Screens, "backgroundScreen"));
    }
}
