/*
 * Animates one HUD popup (a text message, an image, or both) between three keyframes of scale,
 * alpha, rotation, position and tints. Restart fills the keyframes with defaults and then
 * overrides them per type. Advance eases from keyframe 0 to 1 in phase 1, waits out holdTime, then
 * eases from 1 to 2 in phase 3 and clears IsAlive. LoadTextures must run before the first Restart,
 * because Restart looks up the static texture table, and Font must be set before a popup with a
 * message is drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

/// <summary>
/// A simple, reusable help popup drawn on the HUD.
/// </summary>
sealed class Popup
{
    /// <summary>
    /// Static and keyed by the popup type's int value, so all popups share one texture per type.
    /// </summary>
    private static Dictionary<int, Texture2D> tex;
    public bool IsAlive;
    private PopupList.AudioCue type;

    /// <summary>
    /// Each array holds three keyframes: index 0 at appear, 1 while holding, 2 at disappear.
    /// </summary>
    private float[] scale;
    private float[] imageScale;
    private float[] alpha;
    private float[] rotation;
    private Vector2[] position;
    private Color[] tint;
    private Color[] altTint;
    /// <summary>
    /// Progress through the current transition, clamped to 0..1; with speed 1 each transition lasts
    /// one second.
    /// </summary>
    private float timer;
    /// <summary>
    /// Only 1 (growing in) or 3 (going out) is ever used.
    /// </summary>
    private float phase;
    private float speed;
    /// <summary>
    /// Seconds to stay at keyframe 1. It is already negative when phase 3 ends, so the popup dies
    /// as soon as that transition completes.
    /// </summary>
    private float holdTime;

    private float currentScale;
    private float currentImageScale;
    private float currentAlpha;
    private float currentRotation;
    private Vector2 currentPosition = Vector2.Zero;
    private Color currentTint = Color.White;
    private Color currentAltTint = Color.White;
    private string message = String.Empty;
    /// <summary>
    /// -1 means no texture for this type, so Draw shows only the text.
    /// </summary>
    private int currentType = -1;
    /// <summary>
    /// Static and shared by every popup; nothing in this class assigns it.
    /// </summary>
    public static SpriteFont Font;

    /// <summary>
    /// Creates a popup.
    /// </summary>
    /// <param name="type">Type of the popup.</param>
    public Popup(PopupList.AudioCue type)
    {
        // All state is set up in Restart, so PopupList can recycle a dead popup without building a
        // new one.
        this.Restart(type);
    }

    /// <summary>
    /// Starts the popup display phase with the given type.
    /// </summary>
    /// <param name="type">Type of the popup.</param>
    public void Restart(PopupList.AudioCue type)
    {
        this.type = type;
        this.IsAlive = true;
        this.timer = 0;
        this.phase = 1;
        this.holdTime = 0;
        this.message = String.Empty;

        // check our textures first
        if (!tex.ContainsKey((int)this.type))
            this.currentType = -1;
        else
            this.currentType = (int)this.type;

        // Speed scales the timer step in Advance; 1 means each transition takes one second.
        this.speed = 1;

        // we'll define our settings for all three phases here already
        // quick 2x zoom, expand
        this.scale = new float[3];
        // The defaults grow the text to 1 and then 2 while alpha runs 0, 1, 0, so it fades out as
        // it expands.
        this.scale[0] = 0.0f;
        this.scale[1] = 1.0f;
        this.scale[2] = 2.0f;

        this.imageScale = new float[3];
        this.imageScale[0] = 0.0f;
        this.imageScale[1] = 1.0f;
        this.imageScale[2] = 2.0f;

        this.alpha = new float[3];
        this.alpha[0] = 0;
        this.alpha[1] = 1;
        this.alpha[2] = 0;

        this.rotation = new float[3];
        this.rotation[0] = 0.0f;
        this.rotation[1] = 0.0f;
        this.rotation[2] = 0.0f;

        this.position = new Vector2[3];
        // All three keyframes sit at the active camera's screen centre, so by default the popup
        // does not move.
        this.position[0] = (Vector2)DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        this.position[1] = (Vector2)DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        this.position[2] = (Vector2)DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;

        this.tint = new Color[3];
        this.tint[0] = Color.White;
        this.tint[1] = Color.White;
        this.tint[2] = Color.White;

        this.altTint = new Color[3];
        this.altTint[0] = Color.White;
        this.altTint[1] = Color.White;
        this.altTint[2] = Color.White;

        switch (this.type)
        {
            case PopupList.AudioCue.Run:
                // The message text appends the value returned by GameContext.GetIntSettingValue to
                // a fixed prefix.
                this.message = ("Run max. distance! " + GameContext.GetIntSettingValue());
                this.holdTime = 3;

                this.tint[0] = Color.Black;
                this.tint[1] = Color.Plum;
                this.tint[2] = Color.Black;

                this.altTint[0] = Color.Black;
                this.altTint[1] = Color.Plum;
                this.altTint[2] = Color.Black;

                this.scale[0] = 0.0f;
                this.scale[1] = 1.5f;
                this.scale[2] = 0.0f;

                this.imageScale[0] = 0.0f;
                this.imageScale[1] = 1.0f;
                this.imageScale[2] = 0.0f;

                this.rotation[0] = MathHelper.ToRadians(0);
                // Lerp runs from 0 up to 335 degrees, so the popup turns almost a full circle
                // going in and turns back coming out, rather than tilting 25 degrees.
                this.rotation[1] = MathHelper.ToRadians(335);
                this.rotation[2] = MathHelper.ToRadians(0);
                break;
            case PopupList.AudioCue.Ready:
                this.holdTime = 2;
                this.imageScale[0] = 0;
                this.imageScale[1] = 1;
                this.imageScale[2] = 0;

                // Ready and Go set no message, so they draw only their texture, growing to full
                // size at this fixed HUD position and shrinking back.
                this.position[0] = new Vector2(195, 420);
                this.position[1] = new Vector2(195, 420);
                this.position[2] = new Vector2(195, 420);
                break;
            case PopupList.AudioCue.Go:
                // With one second in and one out, Go lasts about 3.8 seconds, Ready about 4 and
                // Run about 5.
                this.holdTime = 1.8f;
                this.imageScale[0] = 0;
                this.imageScale[1] = 1;
                this.imageScale[2] = 0;

                this.position[0] = new Vector2(195, 420);
                this.position[1] = new Vector2(195, 420);
                this.position[2] = new Vector2(195, 420);
                break;
        }
    }

    /// <summary>
    /// Registers a texture for each of the three types; the key must match the int cast that
    /// Restart uses for its lookup.
    /// </summary>
    public static void LoadTextures(Microsoft.Xna.Framework.Content.ContentManager Content)
    {
        tex = new Dictionary<int, Texture2D>();
        tex.Add((int)PopupList.AudioCue.Run, Content.Load<Texture2D>("Sprites/level"));
        tex.Add((int)PopupList.AudioCue.Ready, Content.Load<Texture2D>("Sprites/ready"));
        tex.Add((int)PopupList.AudioCue.Go, Content.Load<Texture2D>("Sprites/go"));
    }

    public static void UnloadTextures()
    {
        // The dictionary is emptied but kept, so popups restarted afterwards get currentType -1
        // and draw text only.
        tex.Clear();
    }

    /// <summary>
    /// Updates the popup.
    /// </summary>
    /// <param name="aSeconds">Elapsed time.</param>
    public void Advance(float aSeconds)
    {
        // our UI starts growing immediately
        this.timer = Math.Min(1.0f, this.timer + aSeconds * this.speed);

        // calculate our lerp here
        int start = 0, end = 1;
        // Phase 1 reads keyframes 0 and 1; phase 3 reads 1 and 2.
        if (this.phase == 3)
        {
            start = 1;
            end = 2;
        }

        this.currentScale = MathHelper.Lerp(this.scale[start], this.scale[end], this.timer);
        this.currentImageScale = MathHelper.Lerp(this.imageScale[start], this.imageScale[end], this.timer);
        this.currentAlpha = MathHelper.Lerp(this.alpha[start], this.alpha[end], this.timer);
        this.currentRotation = MathHelper.Lerp(this.rotation[start], this.rotation[end], this.timer);
        this.currentPosition = (Vector2)Vector2.Lerp(this.position[start], this.position[end], this.timer);
        // Multiplying by currentAlpha fades the whole colour, so at alpha 0 nothing shows whatever
        // the tint.
        this.currentTint = Color.Lerp(this.tint[start], this.tint[end], this.timer) * this.currentAlpha;
        this.currentAltTint = Color.Lerp(this.altTint[start], this.altTint[end], this.timer) * this.currentAlpha;

        // The hold countdown starts only once the transition has fully finished.
        if (this.timer == 1.0f)
        {
            this.holdTime -= aSeconds;
            if (this.holdTime < 0)
            {
                // Leaving phase 1 restarts the timer for the exit transition; after phase 3 the
                // popup is marked dead for PopupList to reuse.
                if (this.phase == 1)
                {
                    this.timer = 0;
                    this.phase = 3;
                }
                else
                    this.IsAlive = false;
            }
        }
    }

    /// <summary>
    /// Draws the popup.
    /// </summary>
    /// <param name="aSeconds">Elapsed time.</param>
    public void Draw(float aSeconds)
    {
        // The origin is set to the texture's centre, so scaling and rotation pivot around
        // currentPosition.
        if (this.currentType >= 0)
        {
            DrawingManager.DrawOnHudLayer(tex[this.currentType], this.currentPosition, null, 
                this.currentAltTint, this.currentRotation, new Vector2(tex[this.currentType].Width * 0.5f, 
                tex[this.currentType].Height * 0.5f), this.currentImageScale, SpriteEffects.None, 0f, 1);
        }

        // The text is centred on the same point as the image but uses the plain tint and the text
        // scale.
        if (this.message.Length > 0)
        {
            DrawingManager.DrawOnHudLayer(Font, this.message, this.currentPosition, this.currentTint, 
                this.currentRotation, Font.MeasureString(this.message) * 0.5f, this.currentScale, 
                SpriteEffects.None, 0f, 1);
        }
    }
}
