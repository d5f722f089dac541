/*
 * Shows a looping credit roll: LoadContent fills a list of credit lines, Update moves a shared
 * vertical offset upward each frame, and Draw lays the lines out from that offset. Lines fade in
 * near the top and bottom of a band, and a cancel hint is drawn at the bottom. Because posY is
 * static, the scroll position is shared by every instance and carries over between visits to the
 * screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Displays the Credits
/// </summary>
sealed class CreditsScreen : GameScreen
{
    #region Properties

    /// <summary>The credit lines</summary>
    private List<string> credits;
    /// <summary>Counter for calculating scroll time</summary>
    static float posY = GameContext.ReferenceResolution.Y;

    #endregion

    #region Initialization

    /// <summary>
    /// Set the TransitionOff and TransitionOn times
    /// </summary>
    public CreditsScreen()
    {
        SetPopup(false);
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
    }

    /// <summary>
    /// Setup the credit list and data
    /// </summary>
    public override void LoadContent()
    {
        // The list is rebuilt on each LoadContent. Empty strings act as spacers: they take up a
        // 40-unit row in Draw but draw no text.
        credits = new List<string>();

        credits.Add(StringTable.ResolveString(488861385));
        credits.Add(string.Empty);
        credits.Add(StringTable.ResolveString(488861418));
        credits.Add(StringTable.ResolveString(488861412));
        credits.Add(string.Empty);
        credits.Add(StringTable.ResolveString(488860929));
        credits.Add(StringTable.ResolveString(488860990));
        credits.Add(string.Empty);
        credits.Add(StringTable.ResolveString(488860966));
        credits.Add(StringTable.ResolveString(488861009));
        credits.Add(string.Empty);
        credits.Add(StringTable.ResolveString(488861050));
        credits.Add(StringTable.ResolveString(488861045));
        credits.Add(StringTable.ResolveString(488861075));

        // The base call comes after the list is filled, so credits is never null when Update or
        // Draw read credits.Count.
        base.LoadContent();
    }

    public override void UnloadContent()
    {
        base.UnloadContent();
    }

    #endregion

    #region Handle Input

    /// <summary>
    /// Leave the credits when the player cancels.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        // ExitScreen only starts the exit. base.HandleInput still runs for this frame afterwards.
        if (input.IsMenuCancel(GameContext.ActivePlayerIndex))
        {
            ExitScreen();
        }

        base.HandleInput(input);
    }

    #endregion

    #region Update

    /// <summary>
    /// Perform the credit scroll
    /// </summary>
    public override void Update(float elapsedTime,
                       bool screenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(elapsedTime, screenHasFocus, coveredByOtherScreen);

        // The roll moves up 100 units per unit of elapsedTime, scaled by ResolutionScale. At scale
        // 1 and elapsedTime 0.016, posY drops by 1.6.
        posY -= elapsedTime * (100f * GameContext.ResolutionScale);
        // The roll restarts once the last line has passed the top. With 14 lines at scale 1 the
        // threshold is -560, and posY then jumps back to the bottom of the reference height.
        if (posY < -(credits.Count * (40f * GameContext.ResolutionScale)))
        {
            posY = GameContext.ReferenceResolution.Y;
        }
    }

    #endregion

    #region Draw

    /// <summary>
    /// Draw the credits and back indicator
    /// </summary>
    public override void Draw(float elapsedTime)
    {
        base.Draw(elapsedTime);

        float scale = 0.4f * GameContext.ResolutionScale;
        // Every line starts at the same scaled x of 300. Only y changes, starting from the scroll
        // offset.
        Vector2 position = new Vector2(300f * GameContext.ResolutionScale, posY);

        for (int i = 0; i < credits.Count; ++i)
        {
            // Lines above -40 (scaled) or below the reference height are skipped, but y still
            // advances so the rows after them keep their spacing.
            if (position.Y < -40f * GameContext.ResolutionScale || position.Y > GameContext.ReferenceResolution.Y)
            {
                position.Y += 40f * GameContext.ResolutionScale;
                continue;
            }

            // The fade band is scaled by HeightScale rather than ResolutionScale. At HeightScale
            // 1, lines between 260 and 820 are fully opaque.
            float fadeTop = 260f * GameContext.HeightScale;
            float fadeBottom = 820f * GameContext.HeightScale;
            float fadeBand = 40f * GameContext.HeightScale;

            float alpha;
            if (position.Y < fadeTop)
            {
                // Above fadeTop, alpha ramps from 0 at fadeTop - fadeBand up to 1 at fadeTop. For
                // example, y = 240 gives (240 - 220) / 40 = 0.5.
                float distance = position.Y - (fadeTop - fadeBand);
                // Math.Max keeps alpha at 0 for lines above the band instead of letting it go
                // negative.
                alpha = Math.Max(0, distance / fadeBand);
            }
            else if (position.Y > fadeBottom)
            {
                // The bottom fade mirrors the top. At y = 840, (820 + 40 - 840) / 40 gives 0.5,
                // and from 860 down alpha is 0.
                float distance = fadeBottom + fadeBand - position.Y;
                alpha = Math.Max(0, distance / fadeBand);
            }
            else
            {
                alpha = 1f;
            }

            string data = credits[i];
            // Blank spacer lines are not drawn but still advance y below.
            if (data != string.Empty)
            {
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), credits[i], position,
                    new Color(1f, 1f, 1f) * alpha * TransitionAlpha(), 0f, Vector2.Zero, scale,
                    SpriteEffects.None, 0f, 1);
            }
            position.Y += 40f * GameContext.ResolutionScale;
        }

        // The hint is the cancel button texture at half size, followed by its label placed 10
        // units past the scaled texture width.
        Vector2 hintPosition = new Vector2(150f, GameContext.ReferenceResolution.Y - 100);
        DrawingManager.DrawOnHudLayer(GetScreenManager().CancelButtonTexture, hintPosition, null,
            Color.White * TransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
        string description = StringTable.ResolveString(488858344);
        hintPosition.X += GetScreenManager().CancelButtonTexture.Width * 0.5f + 10f;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), description, hintPosition, Color.White * TransitionAlpha(),
            0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f, 1);
    }

    #endregion
}
