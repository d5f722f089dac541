using System;
using System.Globalization;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BombThoseWheelers;
using Xunit;

/// <summary>
/// Screen transitions, menu input, the wheel's bomb count and the popups, each in a started game
/// (its screen manager, content, physics world and audio), calling their own methods directly.
/// </summary>
[Collection("G2")]
public class RulesScreenTests
{
    sealed class Screen : GameScreen
    {
        public Screen(double offSeconds)
        {
            SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
            SetTransitionOffTime(TimeSpan.FromSeconds(offSeconds));
        }
    }

    sealed class Menu : MenuScreen
    {
        public Menu(int controllingPlayer, int selected)
        {
            ControllingPlayer = controllingPlayer;
            SelectedIndex = selected;
            for (int i = 0; i < 3; i++)
            {
                GetEntries().Add(new MenuEntry("e" + i));
            }
        }

        public int Selected => SelectedIndex;

        public void Picked(EventHandler<PlayerIndexEventArgs> handler)
        {
            foreach (MenuEntry entry in GetEntries())
            {
                entry.Selected += handler;
            }
        }

        protected override void OnCancel()
        {
        }
    }

    /// <summary>A new game, once its splash screen has loaded (its loading thread has ended).</summary>
    static GameDriver Started()
    {
        GameDriver game = GameDriver.Start();
        game.WaitFor<SplashScreen>();
        return game;
    }

    static string Step(GameScreen screen, bool covered, bool otherHasFocus = false)
    {
        screen.Update(0.25f, otherHasFocus, covered);
        return screen.GetCurrentState() + " " + screen.TransitionAlpha().ToString(CultureInfo.InvariantCulture) + (screen.IsActiveForInput() ? " input" : "");
    }

    [Fact]
    public void GameScreen_TransitionsOnOffAndAway()
    {
        using GameDriver game = Started();
        Screen screen = new Screen(0.5);
        // Not loaded yet: nothing moves.
        Step(screen, false);
        Assert.Equal(GameState.TransitionOn, screen.GetCurrentState());
        Assert.Equal(0f, screen.TransitionAlpha());

        game.Screens.AddScreen(screen);
        Assert.Equal(new[] { "TransitionOn 0.5 input", "Active 1 input", "Active 1" },
            new[] { Step(screen, false), Step(screen, false), Step(screen, false, true) });
        Assert.True(screen.GetIsActive());
        Assert.Equal(new[] { "TransitionOff 0.5", "Hidden 0", "TransitionOn 0.5 input", "Active 1 input" },
            new[] { Step(screen, true), Step(screen, true), Step(screen, false), Step(screen, false) });

        screen.ExitScreen();
        Assert.Equal("TransitionOff 0.5", Step(screen, false));
        Assert.Contains(screen, game.Screens.GetScreens());
        Step(screen, false);
        Assert.DoesNotContain(screen, game.Screens.GetScreens());
        Assert.False(screen.IsLoaded);

        // With no off time the screen goes at once.
        Screen quick = new Screen(0);
        game.Screens.AddScreen(quick);
        quick.ExitScreen();
        Assert.DoesNotContain(quick, game.Screens.GetScreens());
    }

    /// <summary>
    /// A menu steered by one player moves during its transition but selects only near either end;
    /// a menu open to every player does neither mid-transition. The selection stays in the list.
    /// </summary>
    [Theory]
    [InlineData(0, 0.5f, 0, Keys.Down, 1, false)]
    [InlineData(0, 0.95f, 0, Keys.Down, 1, true)]
    [InlineData(-1, 0.5f, 0, Keys.Down, 0, false)]
    [InlineData(-1, 0.05f, 0, Keys.Down, 1, true)]
    [InlineData(-1, 0.05f, 2, Keys.Down, 2, true)]
    [InlineData(-1, 0.05f, 0, Keys.Up, 0, true)]
    public void MenuScreen_MovesAndSelects_ByControllerAndTransition(int controlling, float position, int start, Keys key, int selected, bool picked)
    {
        using GameDriver game = Started();
        Menu menu = new Menu(controlling, start);
        menu.SetTransitionPosition(position);
        string pick = null;
        menu.Picked((sender, e) => pick = menu.Selected + ":" + e.GetPlayerIndex());
        InputState input = new InputState();
        for (int i = 0; i < 4; i++)
        {
            input.CurrentKeyboard[i] = new KeyboardState(key, Keys.Enter);
        }

        menu.HandleInput(input);

        Assert.Equal(selected, menu.Selected);
        PlayerIndex player = controlling < 0 ? GameContext.ActivePlayerIndex : (PlayerIndex)controlling;
        Assert.Equal(picked ? selected + ":" + player : null, pick);
    }

    /// <summary>
    /// Every bomb (Player) or bomber (FlameBullet) that lands on the wheel takes one of its twelve
    /// bombs; other bodies take none. The third from last starts the warning popup, the last ends
    /// the count (later hits change nothing), and the next Update switches the wheel off.
    /// </summary>
    [Fact]
    public void LivesIndicator_CountsBombsOnTheWheel()
    {
        using GameDriver game = Started();
        Popup.LoadTextures(game.Screens.GetContent());
        GameplayScreen.Popups = new PopupList();
        World world = MainGame.PhysicsWorld;
        LivesIndicator wheel = new LivesIndicator();
        int BombsLeft() => GameDriver.Field<int>(wheel, "bombCount");
        Vector2 above = new Vector2(4.5f, 8f);
        void Fall()
        {
            for (int i = 0; i < 60; i++)
            {
                world.Step(1 / 60f);
            }
        }

        Body crate = BodyFactory.CreateRectangle(world, 0.3f, 0.3f, 1f, above);
        crate.BodyType = BodyType.Dynamic;
        Fall();
        Assert.Equal(12, BombsLeft());
        crate.Enabled = false;

        for (int left = 11; left >= 0; left--)
        {
            new Player(above, false);
            Fall();
            Assert.Equal(left, BombsLeft());
            Assert.Equal(left <= 3 ? 1 : 0, GameplayScreen.Popups.Count);
        }
        new Player(above, false);
        Fall();
        Assert.Equal(0, BombsLeft());
        Assert.True(wheel.IsActive);
        wheel.Update(0.1f);
        Assert.False(wheel.IsActive);
    }

    /// <summary>A popup grows for 1 s, holds for its type's time, shrinks for 1 s, and is then reused.</summary>
    [Theory]
    [InlineData("Ready", 16)]   // 2 s hold
    [InlineData("Go", 15)]      // 1.8 s hold
    [InlineData("Run", 20)]     // 3 s hold
    public void Popup_LivesForGrowHoldAndShrink_ThenIsReused(string type, int quarterSeconds)
    {
        PopupList.AudioCue cue = Enum.Parse<PopupList.AudioCue>(type);
        using GameDriver game = Started();
        Popup.LoadTextures(game.Screens.GetContent());
        PopupList popups = new PopupList();
        popups.Spawn(cue);
        Popup popup = popups[0];

        for (int i = 1; i < quarterSeconds; i++)
        {
            popups.UpdateAll(0.25f);
        }
        Assert.True(popup.IsAlive);
        popups.UpdateAll(0.25f);
        Assert.False(popup.IsAlive);

        popups.Spawn(cue);
        Assert.Same(popup, Assert.Single(popups));
        Assert.True(popup.IsAlive);
    }
}
