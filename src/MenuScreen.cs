using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// Base for menus: keeps a list of entries, a selection index and the player allowed to steer.
/// </summary>
public abstract class MenuScreen : GameScreen
{
    /// <summary>
    /// The currently selected entry in the menu.
    /// </summary>
    protected int SelectedIndex;

    /// <summary>
    /// Menu current entries list.
    /// </summary>
    private List<MenuEntry> menuEntries = new List<MenuEntry>();

    /// <summary>
    /// Player allowed to navigate through the menu; -1 lets
    /// all players navigate through the menu.
    /// </summary>
    protected int ControllingPlayer = -1;

    /// <summary>
    /// When set, the screens behind the menu are darkened
    /// </summary>
    protected Boolean IsPopup;

    /// <summary>
    /// Sets transition times and resets the controlling player to the starting player.
    /// </summary>
    protected MenuScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(1.0));
        SetTransitionOffTime(TimeSpan.FromSeconds(1.0));
        
        // Every menu starts under the starting player's control; subclasses set -1 to accept input
        // from any player.
        ControllingPlayer = (int)GameContext.ActivePlayerIndex;
        IsPopup = false;
    }

    protected IList<MenuEntry> GetEntries()
    {
        return menuEntries;
    }

    protected void SetSelectedIndex (int index) {
        SelectedIndex = index;
    }

    protected int GetSelectedIndex()
    {
        return SelectedIndex;
    }

    public override void LoadContent()
    {
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    public static void LoadEntryContent(ContentManager content)
    {
        MenuEntry.LoadContent(content);
    }

    public static void UnloadEntryContent()
    {
        MenuEntry.UnloadContent();
    }

    /// <summary>
    /// Handles input for the screen. It pretty much handles the menu navigation
    /// and logic.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        // With a controlling player, up and down still move the selection during transitions; only
        // select and cancel wait.
        if (ControllingPlayer > -1)
        {
            if (input.MenuUp((PlayerIndex)ControllingPlayer))
            {
                // The selection stops at the first entry and does not wrap around.
                SelectedIndex = Math.Max(--SelectedIndex, 0);
                AudioManager.PlaySound(SoundCategory.SFX, StringTable.ResolveString(488858110));
            }

            if (input.MenuDown((PlayerIndex)ControllingPlayer))
            {
                SelectedIndex++;
                // The selection stops at the last entry. With an empty list it stays at -1 after
                // the increment and decrement.
                if (SelectedIndex >= menuEntries.Count)
                {
                    SelectedIndex--;
                }
                AudioManager.PlaySound(SoundCategory.SFX, StringTable.ResolveString(488858110));
            }

            // Select and cancel count only near the ends of a transition (position above 0.9 or
            // below 0.1), so a half-shown menu ignores them.
            if (GetTransitionPosition() > 0.9f || GetTransitionPosition() < 0.1f)
            {
                if (input.MenuSelect((PlayerIndex)ControllingPlayer))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, StringTable.ResolveString(488857626));
                    OnSelectEntry(SelectedIndex, (PlayerIndex)ControllingPlayer);
                }
                else if (input.MenuCancel((PlayerIndex)ControllingPlayer))
                {
                    AudioManager.PlaySound(SoundCategory.SFX, StringTable.ResolveString(488857608));
                    OnCancel();
                }
            }

        }

        // Read generic input events
        else
        {
            // With no controlling player, navigation is also held off during transitions, and no
            // sounds are played.
            if (GetTransitionPosition() > 0.9f || GetTransitionPosition() < 0.1f)
            {
                if (input.MenuUp())
                {
                    SelectedIndex = Math.Max(--SelectedIndex, 0);
                }

                if (input.MenuDown())
                {
                    SelectedIndex++;
                    if (SelectedIndex >= menuEntries.Count)
                    {
                        SelectedIndex--;
                    }
                }


                if (input.MenuSelect())
                {
                    OnSelectEntry(SelectedIndex, GameContext.ActivePlayerIndex);
                }
                else if (input.MenuCancel())
                {
                    OnCancel();
                }
            } 
        }
        
    }

    /// <summary>
    /// This method is called when the user selects a menu entry.
    /// </summary>
    protected virtual void OnSelectEntry(int i, PlayerIndex index)
    {
        // If the index has no entry, the index-only overload runs instead, so subclasses can
        // handle selections beyond the list.
        if (menuEntries.Count > SelectedIndex)
        {
            menuEntries[SelectedIndex].OnSelectEntry(index);
        }
        else
        {
            OnSelectEntry(SelectedIndex);
        }
    }

    protected virtual void OnSelectEntry(int index)
    {

    }

    protected abstract void OnCancel();

    /// <summary>
    /// Updates the menu.
    /// </summary>
    public override void Update(float deltaSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);

        // Update each nested MenuEntry object.
        for (int i = 0; i < menuEntries.Count; i++)
        {
            // Entries are shown as selected only while this screen is active.
            bool isSelected = IsActiveForInput() && (i == SelectedIndex);

            menuEntries[i].Update(this, isSelected, deltaSeconds);
        }
    }

    /// <summary>
    /// Draws the menu.
    /// </summary>
    public override void Draw(float deltaSeconds)
    {
        // Make the menu slide into place during transitions, using a
        // power curve to make things look more interesting (this makes
        // the movement slow down as it nears the end).
        Vector2 position = new Vector2(GameContext.ReferenceResolution.X * 0.5f, 200.0f);

        if (IsPopup)
        {
            // Popups darken what lies behind them: up to 60% when fully shown, fading as the
            // transition position goes to 1.
            GetScreenManager().DrawFade((1.0f-GetTransitionPosition()) * 0.6f, 2);
        }

        // Move up or down depending on the transition
        float trans=(float)Math.Pow(GetTransitionPosition(), 2.0);
        // The offset is trans * 18 pixels at most; at transition position 0.5, trans is 0.25,
        // giving 4.5 pixels.
        float slideFactor = 0.6f;
        // An exiting menu slides down, one covered by a new screen slides up, one being uncovered
        // comes from below, and one opening comes from above.
        if (((GetCurrentState() == GameState.TransitionOn) || (GetCurrentState() == GameState.TransitionOff)) && GetIsExiting())
        {
            position.Y+=(trans*(30.0f*slideFactor));
        }
        else if ((GetCurrentState() == GameState.TransitionOff) && !GetIsExiting())
        {
            position.Y -= (trans * (30.0f * slideFactor));
        }
        else if ((GetCurrentState() == GameState.TransitionOn) && IsCoveredByOtherScreen())
        {
            position.Y += (trans * (30.0f * slideFactor));

        }
        else if ((GetCurrentState() == GameState.TransitionOn))
        {
            position.Y -= (trans * (30.0f * slideFactor));
        }

        // Draw each menu entry in turn.
        for (int i = 0; i < menuEntries.Count; i++)
        {
            MenuEntry menuEntry = menuEntries[i];

            bool isSelected = IsActiveForInput() && (i == SelectedIndex);

            menuEntry.Draw(this, position, isSelected,deltaSeconds);
             
            // Entries are stacked 80 pixels apart, starting from Y 200 plus the slide offset.
            position.Y += 80;
        }
    }
}
