using System;
using Microsoft.Xna.Framework;

/// <summary>
/// Menu screen whose last entry asks for confirmation before leaving.
/// </summary>
sealed class TitleMenuScreen : MenuScreen
{
    /// <summary>
    /// Event to delegate and return player index to gameplay
    /// </summary>
    private EventHandler<PlayerIndexEventArgs> controllerSelected;

    /// <summary>
    /// Accepts input from any player; the controller entry is never added in this case.
    /// </summary>
    public TitleMenuScreen()
        : base()
    {
        IsPopup = true;
        SetPopup(true);
        ControllingPlayer = -1;
    }

    /// <summary>
    /// Constructor; menu is navigated by the given player only
    /// </summary>
    public TitleMenuScreen(PlayerIndex index) : base()
    {
        IsPopup = true;
        SetPopup(true);
        ControllingPlayer = (int)index;
    }

    public void AddControllerSelected(EventHandler<PlayerIndexEventArgs> handler)
    {
        controllerSelected += handler;
    }

    public void RemoveControllerSelected(EventHandler<PlayerIndexEventArgs> handler)
    {
        controllerSelected -= handler;
    }

    /// <summary>
    /// Executes on super execution of <see cref="MenuScreen.LoadContent"/>
    /// </summary>
    public override void LoadContent()
    {
        GetEntries().Clear();

        // Entries to the menu.
        MenuEntry exitOption = new MenuEntry(StringTable.ResolveString(488857662));
        exitOption.Selected += OnExitEntrySelected;
        GetEntries().Add(exitOption);

        // The controller entry appears only for the starting player, and only if a handler was
        // attached before the content loads.
        if (ControllingPlayer >= 0 && ControllingPlayer == (int)GameContext.ActivePlayerIndex && controllerSelected != null)
        {
            MenuEntry controllerOption = new MenuEntry(StringTable.ResolveString(488857644));
            controllerOption.Selected += OnControllerEntrySelected;
            GetEntries().Add(controllerOption);
        }

        MenuEntry confirmOption = new MenuEntry(StringTable.ResolveString(488857692));
        confirmOption.Selected += OnConfirmEntrySelected;
        GetEntries().Add(confirmOption);

        base.LoadContent();
    }

    /// <summary>
    /// Execute when the exit option is selected.
    /// </summary>
    protected void OnExitEntrySelected(object sender, PlayerIndexEventArgs e)
    {
        ExitScreen();
    }

    protected void OnControllerEntrySelected(object sender, PlayerIndexEventArgs e)
    {
        if (controllerSelected != null)
        {
            // The event reports the controlling player, not the player from the entry's arguments,
            // and is sent with a null sender.
            controllerSelected(null, new PlayerIndexEventArgs((PlayerIndex)ControllingPlayer));
        }
        ExitScreen();
    }

    protected void OnConfirmEntrySelected(object sender, PlayerIndexEventArgs e)
    {
        // The confirm box is steered by the player who picked the entry.
        MessageBoxScreen confirmBox = new MessageBoxScreen(string.Empty, StringTable.ResolveString(488857668), (int)e.GetPlayerIndex(), true);
        confirmBox.AddAccepted(OnConfirmAccepted);
        GetScreenManager().AddScreen(confirmBox);
    }

    protected void OnConfirmAccepted(object sender, PlayerIndexEventArgs e)
    {
        // Guards against accepting twice while this screen is already exiting.
        if (!GetIsExiting())
        {
            GameplayScreen2.IsPaused = false;
            // The game being left exits too, as it does after game over.
            foreach (GameScreen screen in GetScreenManager().GetScreens())
            {
                if (screen is BombThoseWheelers.GameplayScreen)
                {
                    screen.ExitScreen();
                }
            }
            GetScreenManager().AddScreen(new HudScreen());
            ExitScreen();
        }
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    /// <summary>
    /// Executes <see cref="OnCancel"/> when player pushes back on a keyboard or controller.
    /// </summary>
    protected override void OnCancel()
    {
        ExitScreen();
    }
}
