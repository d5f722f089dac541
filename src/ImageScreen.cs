using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Pop-up screen showing a single image; A accepts, B closes it.
/// </summary>
sealed class ImageScreen : GameScreen
{
    /// <summary>
    /// Displayed image
    /// </summary>
    private Texture2D _image;

    /// <summary>
    /// Raised when the player accepts the screen
    /// </summary>
    private EventHandler<PlayerIndexEventArgs> accepted;

    public ImageScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(1.0));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.3));
        SetPopup(true);
    }

    public void AddAccepted(EventHandler<PlayerIndexEventArgs> handler)
    {
        accepted += handler;
    }

    public void RemoveAccepted(EventHandler<PlayerIndexEventArgs> handler)
    {
        accepted -= handler;
    }

    public override void LoadContent()
    {
        ContentManager content = GetScreenManager().GetGame().Content;
        _image = content.Load<Texture2D>(StringTable.ResolveString(488857752));
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        _image = null;
        base.UnloadContent();
    }

    public override void HandleInput(InputState input)
    {
        // Only the starting player's controller is read; B is checked first, so pressing both in
        // one frame closes without accepting.
        if (input.IsNewButtonPress(Buttons.B, GameContext.ActivePlayerIndex))
        {
            ExitScreen();
        }
        else if (input.IsNewButtonPress(Buttons.A, GameContext.ActivePlayerIndex))
        {
            // The screen starts exiting before the accepted handlers run. They get the starting
            // player, the only one read here.
            ExitScreen();
            if (accepted != null)
            {
                accepted(this, new PlayerIndexEventArgs(GameContext.ActivePlayerIndex));
            }
        }
        base.HandleInput(input);
    }

    public override void Draw(float deltaSeconds)
    {
        base.Draw(deltaSeconds);
        // Darkens the screens behind it by up to 60%, using layer 1.
        GetScreenManager().DrawFade((1.0f - GetTransitionPosition()) * 0.6f, 1);

        // Image centered on screen, shrinking during the second half of the transition
        DrawingManager.DrawOnHudLayer(_image,
            new Vector2(GameContext.ReferenceResolution.X, GameContext.ReferenceResolution.Y) * 0.5f,
            null, Color.White, 0.0f,
            new Vector2(_image.Width, _image.Height) * 0.5f,
            GameContext.ResolutionScale * (1.0f - Math.Max(GetTransitionPosition() - 0.5f, 0.0f)),
            SpriteEffects.None, 0.0f, 1);
    }
}
