/*
 * Drives one figure that walks across the screen, carrying bombs that it drops into a shared
 * ParticleHub while its gamepad's assigned button is held. Spawn places it just off one edge and
 * resets its load, message and tint; the constructor calls it, and so does WalkerList when it
 * recycles an inactive walker. Update moves it at a set speed and turns it around once it is fully
 * off screen, refilling its bombs and rolling a new speed. Update also reports whether the
 * controlling pad is disconnected. Draw renders the figure, the throwing arm, the held bombs and a
 * timed message, with positions in physics units of pixels divided by 64.
 */
using System;
using System.Linq;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using BombThoseWheelers;

internal sealed class Walker
{
    public bool IsActive;

    private Body body;
    private float movementSpeed;
    private float moveDirection;
    private ParticleHub bombs;
    private float nextBombDropTimer;
    private int bombHoldCount;
    private float moveStartDelay;
    private int idleTileIndex;
    private DrawRequest drawingInfo;
    private bool bombDropping;
    private float armSwing;
    private DrawRequest drawingInfoBombs;
    private DrawRequest drawingInfoArms;
    private Rectangle messageIconSourceRect;
    private Buttons dropButton;
    public PlayerIndex ControllingPlayer;
    private PersonalParticleEmittor[] trailEmitters;
    private float messageTimer;
    private string messageText;
    private float messageAlpha;
    public static SpriteFont MessageFont = null;
    /// <summary>
    /// Holds the position for walkers created without a body; GetPosition and SetPosition use it
    /// only when body is null.
    /// </summary>
    private Vector2 positionWithoutBody;
    public Walker(ParticleHub bombs, float spawnHeight, bool spawnOnRight
        , bool withoutBody, float startDelay, Buttons dropButton
        , PlayerIndex controllingPlayer)
    {
        this.bombs = bombs;
        if (!withoutBody)
        {
            // The body is 102 by 47 pixels and ignores gravity. With CollidesWith set to None it
            // collides with nothing and moves only by the velocity Update assigns.
            body = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 1.59375f, 0.734375f, 1, Vector2.Zero);
            body.BodyType = BodyType.Dynamic;
            body.Restitution = 0.3f;
            body.Friction = 0.1f;
            body.FixedRotation = true;
            body.IgnoreGravity = true;

            body.CollidesWith = Category.None;
            body.CollisionCategories = Category.Cat3;
            body.UserData = this;
        }

        // These starting values are set only here; Spawn does not reset speed or direction, so a
        // recycled walker keeps the ones it had.
        movementSpeed = 3f;
        moveDirection = 1;

        idleTileIndex = GameContext.SurfaceMaterial.GetTileByName("MainCharIdle").TileIndex;


        drawingInfo = new DrawRequest();
        drawingInfo.texture = GameContext.SurfaceMaterial.Texture;
        drawingInfo.pivot = new Vector2(0.5f);
        drawingInfo.isPivotRelative = true;
        drawingInfo.scaleRatio = new Vector2(1);
        drawingInfo.sourceRectangle = GameContext.SurfaceMaterial.Tiles[idleTileIndex].SourceRectangle;
        drawingInfo.rotation = 0;

        drawingInfoBombs = new DrawRequest();
        drawingInfoBombs.texture = GameContext.SurfaceMaterial.Texture;
        drawingInfoBombs.pivot = new Vector2(0.5f);
        drawingInfoBombs.isPivotRelative = true;
        drawingInfoBombs.tint = Color.White;
        drawingInfoBombs.scaleRatio = new Vector2(1);
        // When there is no body, the bomb and arm drawing in Draw read body, so
        // Draw needs a body whenever bombs are held or the arm animation is running.
        drawingInfoBombs.sourceRectangle = GameContext.SurfaceMaterial.GetTileByName(StringTable.ResolveString(488860673)).SourceRectangle;

        drawingInfoArms = new DrawRequest();
        drawingInfoArms.texture = GameContext.SurfaceMaterial.Texture;
        drawingInfoArms.pivot = new Vector2(0.5f);
        drawingInfoArms.isPivotRelative = true;
        drawingInfoArms.tint = Color.White;
        drawingInfoArms.scaleRatio = new Vector2(1);
        drawingInfoArms.sourceRectangle = GameContext.SurfaceMaterial.GetTileByName("MainCharThrow").SourceRectangle;

        // Three trail emitters fed from particle systems 6, 7 and 8; Update keeps them 50 pixels
        // behind the walker.
        trailEmitters = new PersonalParticleEmittor[3];
        trailEmitters[0] = new PersonalParticleEmittor(15f, FloodedRenderEngine.SceneManager.ParticleEffectManager.GetParticleSystem(6), Vector2.Zero, Vector2.Zero, false);
        trailEmitters[1] = new PersonalParticleEmittor(40f, FloodedRenderEngine.SceneManager.ParticleEffectManager.GetParticleSystem(7), Vector2.Zero, Vector2.Zero, false);
        trailEmitters[2] = new PersonalParticleEmittor(15f, FloodedRenderEngine.SceneManager.ParticleEffectManager.GetParticleSystem(8), Vector2.Zero, Vector2.Zero, false);

        messageIconSourceRect = GameContext.SurfaceMaterial.GetTileByName("NiceProgressBar").SourceRectangle;

        Spawn(spawnHeight, spawnOnRight, withoutBody, startDelay, dropButton, controllingPlayer);
    }
    public Vector2 GetPosition()
    {
        if (body != null)
        {
            return body.Position;
        }
        return positionWithoutBody;
    }
    public void SetPosition(Vector2 value)
    {
        if (body != null)
        {
            body.Position = value;
            return;
        }
        positionWithoutBody = value;
    }
    public Color GetTint()
    {
        return drawingInfo.tint;
    }

    public void Spawn(float spawnHeight, bool spawnOnRight
        , bool withoutBody, float startDelay, Buttons dropButton
        , PlayerIndex controllingPlayer)
    {
        this.dropButton = dropButton;
        ControllingPlayer = controllingPlayer;
        moveStartDelay = startDelay;
        IsActive = true;
        // The walker starts 100 pixels off the chosen edge, so -100 pixels becomes -1.5625 units
        // after dividing by 64.
        float spawnX = -100f;
        if (spawnOnRight)
        {
            spawnX = GameContext.ReferenceResolution.X + 100f;
        }
        Vector2 spawnPosition = new Vector2(spawnX / 64f, spawnHeight / 64f);
        SetPosition(spawnPosition);
        if (!withoutBody)
        {
            body.Rotation = 0;
            body.Enabled = true;
            body.ResetDynamics();
            // Uses integer division, so a RandomInt of 12 gives 1 + 2 = 3 bombs. A bodyless walker
            // carries none, so it never drops and draws no bombs.
            bombHoldCount = 1 + GameContext.RandomInt() / 5;
        }
        else
        {
            bombHoldCount = 0;
        }

        messageTimer = 0;
        messageText = string.Empty;
        messageAlpha = 0;

        // The figure and arm tint follow the drop button: A is green, B red, X blue and Y yellow.
        // Any other button keeps the previous tint.
        if (this.dropButton == Buttons.A)
        {
            drawingInfo.tint = Color.Green;
        }
        else if (this.dropButton == Buttons.B)
        {
            drawingInfo.tint = Color.Red;
        }
        else if (this.dropButton == Buttons.X)
        {
            drawingInfo.tint = new Color(1, 112, 225);
        }
        else if (this.dropButton == Buttons.Y)
        {
            drawingInfo.tint = Color.Yellow;
        }
        drawingInfoArms.tint = drawingInfo.tint;
    }

    public void ShowMessage(string content, float timer)
    {
        // messageAlpha is not reset, so a message shown over an older one starts from the current
        // fade level.
        messageTimer = timer;
        messageText = content;
    }

    /// <summary>
    /// Updates the walker; returns true when its gamepad is not connected
    /// </summary>
    public bool Update(float elapsedTime)
    {
        if (body != null)
        {
            // A drop needs the button held, the 0.5 second cooldown spent and a bomb in hand.
            // Holding the button therefore drops one bomb every half second.
            if (GamePad.GetState(ControllingPlayer).IsButtonDown(dropButton) && nextBombDropTimer < 0 && bombHoldCount > 0)
            {
                // No drop while more than 10 pixels past the left edge heading left, or past
                // 20.15625 units (1290 pixels) heading right.
                if (!(body.Position.X < -0.15625f && moveDirection < 0))
                {
                    if (!(body.Position.X> 20.15625f && moveDirection > 0))
                    {
                        // The bomb starts 12 pixels below the body centre, and the second argument
                        // is true when the walker moves right.
                        bombs.Emit(body.Position + new Vector2(0, 0.1875f), moveDirection > 0);
                        nextBombDropTimer = 0.5f;
                        bombHoldCount--;
                        bombDropping = true;
                        // Adds to the Y rumble component of the pad whose index matches
                        // ControllingPlayer.
                        GameplayScreen.RumbleLevels[(int)ControllingPlayer].Y += 0.5f;
                    }
                }
            }
            nextBombDropTimer -= elapsedTime;

            // After a drop the arm swings out over 0.25 seconds, then back over 0.25 seconds.
            if (bombDropping)
            {
                armSwing = Math.Min(1, armSwing + elapsedTime * 4);
                if (armSwing == 1)
                {
                    bombDropping = false;
                }
            }
            else
            {
                armSwing = Math.Max(0, armSwing - elapsedTime * 4);
            }
            // Until the start delay runs out, the body keeps whatever velocity it had; after that,
            // velocity is reassigned every frame.
            if (moveStartDelay < 0)
            {
                body.LinearVelocity = new Vector2(movementSpeed * moveDirection, 0);
            }
            else
            {
                moveStartDelay -= elapsedTime;
            }
            // Turns 100 pixels past either edge. The refill is 1 + RandomInt() / 10 bombs and the
            // new speed is 2.9 + 0.1 × RandomInt(), so a roll of 5 gives 3.4 units, about 218
            // pixels, per second.
            if ((body.Position.X < -1.5625f && moveDirection < 0) || (body.Position.X > 21.5625f && moveDirection > 0))
            {
                moveDirection = -moveDirection;
                bombHoldCount = 1 + GameContext.RandomInt() / 10;
                movementSpeed = 2.9f + GameContext.RandomInt() * 0.1f;
            }
        }
        else
        {
            // A bodyless walker always faces left, so it is drawn unflipped and its trails sit to
            // its right.
            moveDirection = -1;
        }
        int i = 0;
        while (i < trailEmitters.Length )
        {
            if (moveDirection > 0)
            {
                trailEmitters[i].Position = GetPosition() * 64 + new Vector2(-50, 4);
            }
            else
            {
                trailEmitters[i].Position = GetPosition() * 64 + new Vector2(50, 4);
            }
            trailEmitters[i].Update(elapsedTime);
            i++;
        }
        // The return value only reports a disconnected pad; the walker keeps moving either way.
        if (GamePad.GetCapabilities(ControllingPlayer).IsConnected)
        {
            return false;
        }
        return true;
    }

    public void Draw(float elapsedTime)
    {
        bool flipHorizontal = false;
        if (moveDirection > 0)
        {
            flipHorizontal = true;
        }

        drawingInfo.position = GetPosition() * 64;
        drawingInfo.hFlip = flipHorizontal;

        DrawingManager.DrawOnLayer(drawingInfo, 5, DrawingBlendingType.AlphaBlend);

        // The arm pivots at its shoulder end and turns up to a quarter circle, Pi / 2, in the
        // direction the walker faces.
        if (armSwing > 0)
        {
            if (flipHorizontal)
            {
                drawingInfoArms.position = body.Position * 64 + new Vector2(-6.5f, 16);
                drawingInfoArms.pivot = new Vector2(1, 0.5f);
                drawingInfoArms.rotation = armSwing * -MathHelper.Pi * 0.5f;
            }
            else
            {
                drawingInfoArms.position = body.Position * 64 + new Vector2(6.5f, 16);
                drawingInfoArms.pivot = new Vector2(0, 0.5f);
                drawingInfoArms.rotation = armSwing * MathHelper.Pi * 0.5f;
            }
            DrawingManager.DrawOnLayer(drawingInfoArms, 5, DrawingBlendingType.AlphaBlend);
        }
        // Held bombs sit 30 pixels above the centre in a row 13 pixels apart, starting 25 pixels
        // toward the back. Facing right, three bombs sit at -25, -12 and 1 pixels.
        for (int i = 0; i < bombHoldCount; i++)
        {
            if (flipHorizontal)
            {
                drawingInfoBombs.position = body.Position * 64 + new Vector2(-25 + i * 13, -30);
            }
            else
            {
                drawingInfoBombs.position = body.Position * 64 + new Vector2((25 - i * 13), -30);
            }
            drawingInfoBombs.rotation = 0;

            DrawingManager.DrawOnLayer(drawingInfoBombs, 5, DrawingBlendingType.AlphaBlend);
        }

        // The message timer is spent in Draw. Alpha climbs 1 per second while more than a second
        // remains and falls during the last second, so a 3 second message is fully opaque after
        // one second and fades out over its final second.
        if (messageTimer > 0)
        {
            messageTimer -= elapsedTime;

            if (messageTimer > 1)
            {
                messageAlpha = Math.Min(1, messageAlpha + elapsedTime);
            }
            else
            {
                messageAlpha = Math.Max(0, messageAlpha - elapsedTime);
            }
            Vector2 messageScale = new Vector2(0.4f);
            // The icon sits 10 pixels right of and 40 below the figure's centre, pivoted at its
            // left middle; the text sits 60 pixels further right at 0.4 scale.
            DrawRequest drInfo = new DrawRequest(GameContext.SurfaceMaterial.Texture
                    , drawingInfo.position + new Vector2(10, 40), false, messageIconSourceRect
                    , 0, Vector2.One
                    , new Vector2(0, 0.5f), true
                    , Color.White * messageAlpha, false
                    , false, null);
            DrawingManager.DrawOnLayer(drInfo, 3, DrawingBlendingType.AlphaBlend);
            drInfo = new DrawRequest(MessageFont
                    , messageText
                    , drawingInfo.position + new Vector2(70, 38)
                    , new Vector2(0, MessageFont.MeasureString(messageText).Y * 0.5f)
                    , false, false, 0
                    , messageScale, Color.White * messageAlpha);
            DrawingManager.DrawOnLayer(drInfo, 3, DrawingBlendingType.AlphaBlend);
        }
    }

    /// <summary>
    /// Clears IsActive so WalkerList can hand this walker to the next spawn, and disables the body.
    /// </summary>
    public void Deactivate()
    {
        IsActive = false;
        body.Enabled = false;
    }
}
