/*
 * Counts down a stack of twelve bombs beside a wheel, using two static Farseer bodies; each
 * contact they report with a Player or FlameBullet removes one bomb. HandleCollision changes the
 * count and sets shake, popup and rumble state. Update runs a highlight sweep over the stack and,
 * once the count reaches zero, disables the bodies through Deactivate. Draw renders the wheel,
 * bombs, balloons, and the low-bomb warning or the game-over countdown. ResetState restores the
 * count, positions and message sprites for another round; physics units are pixels divided by 64.
 */
using System;
using System.Linq;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BombThoseWheelers;

/// <summary>
/// Represents the bomb wheel and the stack of bombs beside it.
/// Takes care of the hit logic, bomb animation and graphic drawing.
/// </summary>
internal sealed class LivesIndicator
{
    private const int LOW_BOMBS_WARNING_THRESHOLD = 3;
    private const float END_COUNTDOWN_SECONDS = 4f;

    public static SpriteFont CountFont = null;

    /// <summary>
    /// One highlight level per bomb slot, from 0 to 1; its length matches the starting count of 12
    /// set in ResetState.
    /// </summary>
    private float[] bombDrawing = new float[12];
    /// <summary>
    /// Index of the bomb currently brightening in the sweep. It can run past bombCount after bombs
    /// are lost, which Update treats as a finished sweep.
    /// </summary>
    private int nextAnimatingBomb = 0;
    private float bombResetTimer = 6f;

    /// <summary>
    /// The last whole second shown in the end countdown; -1 makes the first second always
    /// play its sound.
    /// </summary>
    private int shownCountdownSecond = -1;

    /// <summary>
    /// Body of wheel
    /// </summary>
    private Body body;

    /// <summary>
    /// Wheel Stopper
    /// </summary>
    private Body stopper;

    private bool gameover;

    public bool IsActive;

    public bool IsVisible;

    /// <summary>
    /// Number of bombs left on the wheel
    /// </summary>
    private int bombCount;

    private DrawRequest drawInfoWheel;
    private int indexTileWheel;

    private DrawRequest drawInfoBomb;
    private Rectangle drawBombSourceRect;

    private TileSprite balloonSprite;
    private TileSprite gameOverSprite;
    private TileSprite warningSprite;

    /// <summary>
    /// Seconds of random jitter left for the bombs and the messages; float.MaxValue keeps it
    /// shaking until ResetState clears it.
    /// </summary>
    private float objIndicatorShakeTimer;

    public LivesIndicator()
    {
        // The wheel body is 3.984375 by 0.9375 units, which is 255 by 60 pixels, and it collides
        // with everything except categories 2 and 6.
        body = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 3.984375f, 0.9375f, 1, Vector2.Zero);
        body.BodyType = BodyType.Static;
        body.CollisionCategories = Category.Cat7;
        body.CollidesWith = Category.All & ~(Category.Cat2 | Category.Cat6);
        body.UserData =  this;
        body.OnCollision += HandleCollision;

        // The stopper is a 50 by 50 pixel sensor. It reports contacts through the same handler
        // without pushing bodies apart, so a Player or FlameBullet touching it also costs a bomb.
        stopper = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 0.78125f, 0.78125f, 1, Vector2.Zero);
        stopper.BodyType = BodyType.Static;
        stopper.IsSensor = true;
        stopper.IsStatic = true;
        stopper.CollisionCategories = Category.Cat5;
        stopper.UserData = this;
        stopper.OnCollision += HandleCollision;

        indexTileWheel = GameContext.SurfaceMaterial.GetTileByName("Wheel").TileIndex;

        drawInfoWheel = new DrawRequest();
        drawInfoWheel.texture = GameContext.SurfaceMaterial.Texture;
        drawInfoWheel.pivot = new Vector2(0.5f, 1);
        drawInfoWheel.isPivotRelative = true;
        drawInfoWheel.tint = Color.White;
        drawInfoWheel.scaleRatio = new Vector2(1);
        drawInfoWheel.rotation = stopper.Rotation;

        drawInfoBomb = new DrawRequest();
        drawInfoBomb.texture = GameContext.SurfaceMaterial.Texture;
        drawInfoBomb.pivot = new Vector2(0.5f, 1);
        drawInfoBomb.isPivotRelative = true;
        drawInfoBomb.tint = Color.White;
        drawInfoBomb.scaleRatio = new Vector2(1);
        drawBombSourceRect = GameContext.SurfaceMaterial.GetTileByName("Bomb").SourceRectangle;
        drawInfoBomb.sourceRectangle = drawBombSourceRect;

        balloonSprite = new TileSprite("Baloon", Vector2.Zero, false, 5, DrawingBlendingType.AlphaBlend);

        ResetState();
    }

    /// <summary>
    /// Resets and reactivates the wheel
    /// </summary>
    public void ResetState()
    {
        IsActive = true;
        IsVisible = true;
        gameover = false;

        bombCount = 12;
        objIndicatorShakeTimer = 0;
        shownCountdownSecond = -1;

        // The wheel centre sits 195 pixels from the left and 113 pixels above the bottom of the
        // reference resolution, and the stopper sits 30 pixels to its left.
        Vector2 position = new Vector2(3.046875f, (GameContext.ReferenceResolution.Y - 113f) / 64f);    //Set the wheel to be in the proper position itself to start
        body.Position = position;
        body.Rotation = 0;
        body.Enabled = true;
        body.ResetDynamics();

        stopper.Position = position - new Vector2(0.46875f, 0);
        stopper.Rotation = 0;
        stopper.Enabled = true;
        stopper.ResetDynamics();

        // The wheel sprite is placed in pixels, 4 right of the body centre and 75 above the
        // bottom, pivoted at its bottom middle.
        drawInfoWheel.position = new Vector2(body.Position.X * 64 + 4, GameContext.ReferenceResolution.Y - 75);
        drawInfoWheel.sourceRectangle = GameContext.SurfaceMaterial.Tiles[indexTileWheel].SourceRectangle;

        balloonSprite.SetPosition(new Vector2(body.Position.X * 64 + 28, GameContext.ReferenceResolution.Y - 274));

        // Both message sprites are rebuilt on every reset, replacing the ones from the previous
        // round.
        gameOverSprite = new TileSprite(StringTable.ResolveString(488861132), new Vector2(194, 525), false, 2, DrawingBlendingType.AlphaBlend);
        warningSprite = new TileSprite(StringTable.ResolveString(488861174), new Vector2(194, 525), false, 2, DrawingBlendingType.AlphaBlend);
    }

    /// <summary>
    /// Collision handler for when the wheel hits something
    /// </summary>
    /// <param name="fixtureA"></param>
    /// <param name="fixtureB"></param>
    /// <param name="contact"></param>
    /// <returns></returns>
    private bool HandleCollision(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
    {
        if (gameover)
        {
            return true;
        }

        // Either fixture may belong to the wheel, so both sides are checked. Returning true in
        // every case lets Farseer keep the contact.
        if (fixtureA.Body.UserData is Player || fixtureB.Body.UserData is Player || fixtureA.Body.UserData is FlameBullet || fixtureB.Body.UserData is FlameBullet)
        {
            bombCount--;
            if (bombCount <= 0)
            {
                gameover = true;
            }
            else 
            {
                // At exactly three bombs the popup plays once and the shake becomes indefinite. At
                // two and one bombs the timer is left alone, so the shake goes on, while counts
                // above three get a 0.2 second jolt.
                if (bombCount == LOW_BOMBS_WARNING_THRESHOLD)
                {
                    GameplayScreen.Popups.Spawn(PopupList.AudioCue.Ready);
                    objIndicatorShakeTimer = float.MaxValue;
                }
                else if (bombCount > LOW_BOMBS_WARNING_THRESHOLD)
                {
                    objIndicatorShakeTimer = 0.2f;
                }

                // Each joined player, marked by a non-negative PlayerJoined entry, gets 0.9 added
                // to the Y rumble component. The hit that reaches zero takes the gameover branch
                // and gives no rumble.
                for (int i = 0; i < 4; i++)
                {
                    if (GameplayScreen.PlayerJoined[i] >= 0)
                    {
                        GameplayScreen.RumbleLevels[i].Y += 0.9f;
                    }
                }
            }
        }
        return true;
    }

    public void Update(float elapsedTime)
    {
        if (!IsActive)
        {
            return;
        }


        balloonSprite.Update(elapsedTime);

        // The sweep brightens one bomb at a time at 4 per second, so 0.25 seconds each, and fades
        // the rest at 2 per second. With 12 bombs a full pass takes about 3 seconds, followed by
        // the 6 second pause.
        for (int k = 0; k < bombDrawing.Length; k++)
        {
            if (k >= bombCount)
                break;
            if (k == nextAnimatingBomb)
            {
                bombDrawing[k] = Math.Min(1f, bombDrawing[k] + elapsedTime * 4f);
                if (bombDrawing[k] == 1)
                {
                    nextAnimatingBomb++;
                }
            }
            else
            {
                bombDrawing[k] = Math.Max(0f, bombDrawing[k] - elapsedTime * 2f);
            }
        }

        if (nextAnimatingBomb >= bombCount)
        {
            bombResetTimer -= elapsedTime;
            if (bombResetTimer < 0)
            {
                bombResetTimer = 6f;
                nextAnimatingBomb = 0;
            }
        }

        // Deactivate runs after the sweep in the same call. Once IsActive is false, Update returns
        // early, so this runs once per game over.
        if(gameover)
        {
           Deactivate();
        }
    }

    /// <summary>
    /// Draws the wheel, the remaining bombs and the balloons
    /// </summary>
    /// <param name="elapsedTime"></param>
    public void Draw(float elapsedTime)
    {
        if (!IsVisible)
        {
            return;
        }


        DrawingManager.DrawOnLayer(drawInfoWheel, 4, DrawingBlendingType.AlphaBlend);

        Vector2 shakeOffset = Vector2.Zero;
        // The jitter is rolled fresh each frame, up to 2 pixels each way, and its timer is spent
        // here in Draw rather than in Update.
        if (objIndicatorShakeTimer > 0)
        {
            shakeOffset = new Vector2(MathHelper2.NextFloat(-2, 2), MathHelper2.NextFloat(-2, 2));
            objIndicatorShakeTimer -= elapsedTime;
        }

        if(bombCount > 0)
        for (int i = 0; i < bombCount; i++)
        {
            // A fully highlighted bomb is drawn at 40 percent brightness, since 1 - 1 × 0.6 = 0.4.
            // The stack rises 18 pixels per bomb, starting 95 pixels above the bottom.
            drawInfoBomb.tint = Color.White * (1 - bombDrawing[i] * 0.6f);
            drawInfoBomb.position = new Vector2(shakeOffset.X + body.Position.X * 64 - 2, shakeOffset.Y + GameContext.ReferenceResolution.Y - 95 - i * 18);
            drawInfoBomb.sourceRectangle = new Rectangle(drawBombSourceRect.X, drawBombSourceRect.Y, drawBombSourceRect.Width, drawBombSourceRect.Height);

            DrawingManager.DrawOnLayer(drawInfoBomb, 4, DrawingBlendingType.AlphaBlend);
        }

        // The single balloon sprite is moved and drawn twice per frame, once on each side of the
        // wheel.
        balloonSprite.SetPosition(new Vector2(body.Position.X * 64 + 157, GameContext.ReferenceResolution.Y - 215));
        balloonSprite.Draw(elapsedTime);

        balloonSprite.SetPosition(new Vector2(body.Position.X * 64 - 150, GameContext.ReferenceResolution.Y - 212));
        balloonSprite.Draw(elapsedTime);

        if (bombCount == 0)
        {
            gameOverSprite.SetPosition(new Vector2(194 + shakeOffset.Y, 525 + shakeOffset.X));
            gameOverSprite.Draw(elapsedTime);

            if (GameplayScreen.EndTimer > 0)
            {
                // Truncates END_COUNTDOWN_SECONDS minus EndTimer, so an EndTimer of 0.3 shows 3
                // and 1.2 shows 2. The sound plays whenever that whole number changes.
                int waitTimeAsInt = (int)(END_COUNTDOWN_SECONDS - GameplayScreen.EndTimer);
                if (waitTimeAsInt != shownCountdownSecond)
                {
                    shownCountdownSecond = waitTimeAsInt;
                    AudioManager.Play(SoundCategory.SFX, "FloorNum");
                }
                string countdownText = shownCountdownSecond.ToString();
                // The origin at half the measured text size centres the number on its point; it is
                // drawn at 0.7 scale in black.
                DrawingManager.DrawOnLayer(new DrawRequest(CountFont, countdownText
                    , new Vector2(194 + shakeOffset.Y, 533 + shakeOffset.X), CountFont.MeasureString(countdownText) * 0.5f
                    , false, false, 0, new Vector2(0.7f), Color.Black), 2, DrawingBlendingType.AlphaBlend);
            }
        }
        else if (bombCount <= LOW_BOMBS_WARNING_THRESHOLD)
        {
            warningSprite.SetPosition(new Vector2(194 + shakeOffset.Y, 525 + shakeOffset.X));
            warningSprite.Draw(elapsedTime);
        }
    }

    /// <summary>
    /// Hides the wheel and blows it up with particles,
    /// sounds, screen shake and rumble
    /// </summary>
    public void Explode()
    {
        // Only drawing stops here; the bodies stay enabled until Deactivate.
        IsVisible = false;

        // 150 particles from system 9 and 30 from system 10 all start at the wheel's pixel
        // position with no velocity.
        ParticleSystem particleSystem = FloodedRenderEngine.SceneManager.ParticleEffectManager.GetParticleSystem(9);
        for (int i = 0; i < 150; i++)
        {
            particleSystem.AddParticle(new Vector3(drawInfoWheel.position, 0), Vector3.Zero);
        }
        particleSystem = FloodedRenderEngine.SceneManager.ParticleEffectManager.GetParticleSystem(10);
        for (int i = 0; i < 30; i++)
        {
            particleSystem.AddParticle(new Vector3(drawInfoWheel.position, 0), Vector3.Zero);
        }

        AudioManager.Play(SoundCategory.SFX, "Game_BigBoom");
        AudioManager.Play(SoundCategory.SFX, "Game_Scare");
        GameplayScreen.CameraShake = 5f;
        for (int k=0; k < 4; k++)
        {
            if (GameplayScreen.PlayerJoined[k] >= 0)
            {
                // The X rumble component is set, not added, to half the camera shake, which is
                // 2.5.
                GameplayScreen.RumbleLevels[k].X = GameplayScreen.CameraShake * 0.5f;
            }
        }
    }


    /// <summary>
    /// Disables both bodies so no further hits register. IsVisible is untouched, so the wheel keeps
    /// drawing until Explode hides it.
    /// </summary>
    public void Deactivate()
    {
        IsActive = false;
        stopper.Enabled = false;
        body.Enabled = false;
    }
}
