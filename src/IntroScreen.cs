/*
 * Plays a skippable intro over the gameplay scene: after a one-second fade-in, four walkers slide
 * in while the shared camera scrolls left, a row of pursuers catches up and the camera slows to
 * their pace while each walker shows a message, then the walkers leave and the screen fades out
 * and exits. Each frame Update drives two state machines, UpdatePhase for the script and
 * UpdateFade for the overlay, and each hands over to the other: a finished fade-in starts DriveIn,
 * and a finished DriveOut starts the fade-out. Indices into the layers list are hard-wired into
 * ScrollCamera and WrapLayer.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BombThoseWheelers;

internal sealed class IntroScreen : GameScreen
{
    internal enum IntroPhase
    {
        Waiting,
        DriveIn,
        Chase,
        DriveOut
    }

    internal enum FadeState
    {
        Idle,
        FadingIn,
        FadingOut
    }

    /// <summary>
    /// Converts between pixels and physics meters, so the -1.5625 m/s pursuer velocity is 100 px/s
    /// leftward.
    /// </summary>
    private const float PixelsPerMeter = 64f;
    private const DrawingBlendingType LayerBlending = DrawingBlendingType.MaskedColor;

    /// <summary>
    /// Its length, four, sets how many walkers PlaceWalkers moves, so at least four must exist.
    /// </summary>
    private static readonly float[] WalkerOffsets = { 0f, -50f, 50f, -20f };

    private IntroPhase phase;
    private float phaseTime;
    private FadeState fadeState;
    private float fadeAlpha;
    private Body ground;
    private ParticlePool2 pursuers;
    private WalkerList walkers;
    private List<TileSprite> layers;
    private Camera camera;
    private float exitTime;
    /// <summary>
    /// Starts as Waiting, the enum default and the constructor's phase, so only a real phase change
    /// triggers a reset.
    /// </summary>
    private IntroPhase lastPhase;

    public IntroScreen()
    {
        camera = GameplayScreen.SceneCamera;
        CameraPosition = camera.ScreenCenter;
        phase = IntroPhase.Waiting;
        fadeState = FadeState.FadingIn;
        phaseTime = 0f;
        fadeAlpha = 1f;
        exitTime = 0f;
        // Update and HandleInput test for transition position 0, so nothing runs until this 1.5 s
        // transition completes.
        SetTransitionOnTime(TimeSpan.FromSeconds(1.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
    }

    private Vector2 CameraPosition
    {
        get { return camera.Position; }
        set { camera.Position = value; }
    }

    public override void LoadContent()
    {
        // Without loaded content nothing is created, so ground, walkers and layers stay null.
        if (!Features.ContentLoaded)
        {
            return;
        }

        // Center sits 44 px above the bottom and the box is 1.375 m (88 px) tall, so it spans from
        // 88 px above the bottom to the bottom edge.
        Vector2 groundCenter = new Vector2(GameContext.ReferenceResolution.X / 2f / PixelsPerMeter, (GameContext.ReferenceResolution.Y - 44) / PixelsPerMeter);
        ground = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, GameContext.ReferenceResolution.X * 1.2f / PixelsPerMeter, 1.375f, 1f, groundCenter);
        ground.IsStatic = true;
        ground.Restitution = 0.3f;
        ground.Friction = 0.5f;

        pursuers = new ParticlePool2();

        walkers = new WalkerList();
        walkers.SpawnWalkerDetailed(100f, true, true, 0f, Buttons.Y, GameContext.ActivePlayerIndex);
        walkers.SpawnWalkerDetailed(200f, true, true, 0.1f, Buttons.X, GameContext.ActivePlayerIndex);
        walkers.SpawnWalkerDetailed(300f, true, true, 0.2f, Buttons.B, GameContext.ActivePlayerIndex);
        walkers.SpawnWalkerDetailed(400f, true, true, 0.3f, Buttons.A, GameContext.ActivePlayerIndex);

        // List order is both the draw order and the index scheme: 7 and 8 are the scrolling tile
        // strips, 9, 10 and 12 the props WrapLayer recycles; reordering shifts them.
        layers = new List<TileSprite>();
        TileSprite backdrop = new TileSprite(StringTable.ResolveString(488859517), camera.ScreenCenter, 8, LayerBlending);
        backdrop.SetScale(new Vector2(GameContext.ReferenceResolution.X, 1f));
        layers.Add(backdrop);
        layers.Add(new SceneSprite(StringTable.ResolveString(488859488), new Vector2(660f, 300f), 2f));
        layers.Add(new SceneSprite(StringTable.ResolveString(488859542), new Vector2(225f, 335f), 2f));
        layers.Add(new SceneSprite(StringTable.ResolveString(488859524), new Vector2(1025f, 300f), 2f));
        layers.Add(new SceneSprite(StringTable.ResolveString(488859562), new Vector2(500f, 250f), 2f));
        layers.Add(new SceneSprite(StringTable.ResolveString(488859608), new Vector2(1030f, 150f), 4f));
        layers.Add(new SceneSprite(StringTable.ResolveString(488859599), new Vector2(795f, 400f), 4f));
        layers.Add(new TileSprite(StringTable.ResolveString(488859646), new Vector2(120f, GameContext.ReferenceResolution.Y), new Vector2(0f, 1f), true, true, new Vector2(365.7f, 0f), 6, LayerBlending));
        layers.Add(new TileSprite(StringTable.ResolveString(488859618), new Vector2(0f, GameContext.ReferenceResolution.Y), new Vector2(0f, 1f), true, true, new Vector2(400f, 0f), 6, LayerBlending));
        layers.Add(new TileSprite(StringTable.ResolveString(488859158), new Vector2(400f, 585f), false, 6, LayerBlending));
        layers.Add(new TileSprite(StringTable.ResolveString(488859142), new Vector2(900f, 585f), false, 6, LayerBlending));
        layers.Add(new TileSprite(StringTable.ResolveString(488859190), new Vector2(GameContext.ReferenceResolution.X / 2f, GameContext.ReferenceResolution.Y - 52), 6, LayerBlending));
        layers.Add(new TileSprite(StringTable.ResolveString(488859208), new Vector2(1180f, 628f), false, 4, LayerBlending));
        layers.Add(new SceneSprite(StringTable.ResolveString(488859261), new Vector2(107f, 229f), 4f));

        base.LoadContent();
    }

    public override void UnloadContent()
    {
        MainGame.PhysicsWorld.RemoveBody(ground);
        base.UnloadContent();
    }

    public override void HandleInput(InputState input)
    {
        // A counts only once fully transitioned on, and it jumps to the fade-out from any phase.
        if (GetTransitionPosition() == 0f && input.IsNewButtonPress(Buttons.A, GameContext.ActivePlayerIndex))
        {
            fadeState = FadeState.FadingOut;
            GameplayScreen2.IsPaused = true;
        }
        base.HandleInput(input);
    }

    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Once ExitScreen has run, GetIsExiting stops all script, fade and layer updates.
        if (!otherScreenHasFocus && !coveredByOtherScreen && GetTransitionPosition() == 0f && !GetIsExiting())
        {
            // Catches a phase change made last frame so the new phase starts at 0; without it
            // Chase would begin at DriveIn's final 1 and end at once.
            if (lastPhase != phase)
            {
                phaseTime = 0f;
                lastPhase = phase;
            }

            // Phase runs first so a phase that ends this frame can set fadeState and have
            // UpdateFade act on it immediately.
            UpdatePhase(elapsed);
            UpdateFade(elapsed);

            pursuers.UpdateParticles(elapsed);
            walkers.UpdateAll(elapsed);
            camera.Update(elapsed);
            foreach (TileSprite layer in layers)
            {
                layer.Update(elapsed);
            }
        }
        base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
    }

    private void UpdatePhase(float elapsed)
    {
        switch (phase)
        {
            case IntroPhase.DriveIn:
                // At 0.2 per second DriveIn lasts 5 s, the walkers sliding from 750 px right of
                // their places to their offsets; Math.Min clamps to exactly 1f, so the equality
                // test below fires.
                phaseTime = Math.Min(1f, phaseTime + elapsed * 0.2f);
                PlaceWalkers(750f * (1f - phaseTime));
                ScrollCamera(new Vector2(400f, 0f), elapsed);
                if (phaseTime == 1f)
                {
                    LinePursuers();
                    phase = IntroPhase.Chase;
                }
                break;

            case IntroPhase.Chase:
                // Chase lasts 20 s; the message windows fall at 2–6 s, 6–12 s, 12–16 s and 16–20
                // s, with ShowMessage called on every frame inside a window.
                phaseTime = Math.Min(1f, phaseTime + elapsed * 0.05f);
                PlaceWalkers(0f);
                if (!(phaseTime < 0.1f))
                {
                    if (phaseTime < 0.3f)
                    {
                        walkers[0].ShowMessage(StringTable.ResolveString(488860819), 1.1f);
                    }
                    else if (phaseTime < 0.6f)
                    {
                        walkers[2].ShowMessage(StringTable.ResolveString(488860890), 1.1f);
                    }
                    else if (phaseTime < 0.8f)
                    {
                        walkers[3].ShowMessage(StringTable.ResolveString(488862465), 1.1f);
                    }
                    else
                    {
                        walkers[1].ShowMessage(StringTable.ResolveString(488862539), 1.1f);
                    }
                }

                Vector2 speed = layers[8].ScrollSpeed;
                // Pursuer 7 starts 1950 px left of the camera (−3000 + 7×150), and both move left
                // with the camera 300 px/s faster, so it passes after about 6.5 s; from then on
                // the camera slows by 100 px/s each second until it holds at the pursuers' 100
                // px/s.
                if (pursuers[7].GetPosition().X * PixelsPerMeter > CameraPosition.X)
                {
                    if (speed.X > 100f)
                    {
                        speed.X = speed.X - elapsed * 100f;
                    }
                    else
                    {
                        speed = new Vector2(100f, 0f);
                    }
                }
                ScrollCamera(speed, elapsed);
                if (phaseTime == 1f)
                {
                    phase = IntroPhase.DriveOut;
                }
                break;

            case IntroPhase.DriveOut:
                phaseTime = Math.Min(1f, phaseTime + elapsed * 0.5f);
                PlaceWalkers(-(750f * phaseTime));
                ScrollCamera(new Vector2(100f, 0f), elapsed);
                if (phaseTime == 1f)
                {
                    // Phase stays DriveOut, so PlaceWalkers keeps running, but UpdateFade's
                    // parking at full fade comes later in the frame and wins.
                    fadeState = FadeState.FadingOut;
                }
                break;

            default:
                CameraPosition = CameraPosition - new Vector2(400f, 0f) * elapsed;
                break;
        }
    }

    private void UpdateFade(float elapsed)
    {
        switch (fadeState)
        {
            case FadeState.FadingOut:
                fadeAlpha = Math.Min(1f, fadeAlpha + elapsed);
                if (fadeAlpha == 1f)
                {
                    // Parks every walker 2500 px right of the screen center, then holds the
                    // covered screen one more second.
                    for (int i = 0; i < walkers.Count; i++)
                    {
                        walkers[i].SetPosition(new Vector2((camera.ScreenCenter.X + 2500f) / PixelsPerMeter, walkers[i].GetPosition().Y));
                    }
                    exitTime = Math.Min(1f, exitTime + elapsed);
                    if (exitTime == 1f)
                    {
                        GameplayScreen.SkipDraw = false;
                        CameraPosition = new Vector2(camera.ScreenCenter.X + 700f, camera.ScreenCenter.Y);
                        ExitScreen();
                    }
                }
                break;

            case FadeState.FadingIn:
                // On the first fade-in frame, while still fully opaque, pauses the gameplay
                // screen.
                if (fadeAlpha == 1f)
                {
                    GameplayScreen2.IsPaused = true;
                }
                fadeAlpha = Math.Max(0f, fadeAlpha - elapsed);
                if (fadeAlpha == 0f)
                {
                    phase = IntroPhase.DriveIn;
                    fadeState = FadeState.Idle;
                }
                break;

            default:
                fadeAlpha = Math.Max(0f, fadeAlpha - elapsed);
                break;
        }
    }

    /// <summary>
    /// World X in meters is (camera X + offset + shift) / 64, keeping the walker's Y; camera 640,
    /// offset -50 and shift 750 give 1340 / 64 ≈ 20.9 m.
    /// </summary>
    private void PlaceWalkers(float shift)
    {
        for (int i = 0; i < WalkerOffsets.Length; i++)
        {
            walkers[i].SetPosition(new Vector2((CameraPosition.X + WalkerOffsets[i] + shift) / PixelsPerMeter, walkers[i].GetPosition().Y));
        }
    }

    private void LinePursuers()
    {
        for (int i = 0; i < 15; i++)
        {
            pursuers.Spawn(true);
        }

        float spacing = 0f;
        for (int i = 0; i < pursuers.Count; i++)
        {
            pursuers[i].SetPosition(new Vector2((CameraPosition.X - 3000f + spacing) / PixelsPerMeter, pursuers[i].GetPosition().Y));
            spacing += 150f;
            pursuers[i].SetVelocity(new Vector2(-1.5625f, 0f));

            // With 15 pursuers a sixth is 2.5: indices 13–14 get variant 0, 11–12 get 1, 8–10 get
            // 2, 6–7 get 3, 3–5 get 4, and 0–2 keep their variant.
            double sixth = pursuers.Count / 6d;
            if (i > sixth * 5d)
            {
                pursuers[i].Variant = 0;
            }
            else if (i > sixth * 4d)
            {
                pursuers[i].Variant = 1;
            }
            else if (i > sixth * 3d)
            {
                pursuers[i].Variant = 2;
            }
            else if (i > sixth * 2d)
            {
                pursuers[i].Variant = 3;
            }
            else if (i > sixth)
            {
                pursuers[i].Variant = 4;
            }
        }
    }

    /// <summary>
    /// Layer 7 scrolls at 91% of layer 8 for parallax, and Chase reads layer 8's speed back as the
    /// current camera speed.
    /// </summary>
    private void ScrollCamera(Vector2 speed, float elapsed)
    {
        CameraPosition = CameraPosition - speed * elapsed;
        layers[7].ScrollSpeed = speed * 0.91f;
        layers[8].ScrollSpeed = speed;
        WrapLayer(12, 1280f);
        WrapLayer(9, 1100f);
        WrapLayer(10, 900f);
    }

    /// <summary>
    /// Recycles a prop ahead of the leftward camera: layer 12 at X 1180 with distance 1280 jumps
    /// once the camera X drops below -100, and at -150 it moves to -1430.
    /// </summary>
    private void WrapLayer(int index, float distance)
    {
        if (CameraPosition.X < layers[index].GetPosition().X - distance)
        {
            layers[index].SetPosition(new Vector2(CameraPosition.X - distance, layers[index].GetPosition().Y));
        }
    }

    public override void Draw(float elapsed)
    {
        DrawingManager.ActiveDrawingCamera = 0;
        if (GetCurrentState() == GameState.Active)
        {
            DrawingManager.DrawGPUParticles(5);
            foreach (TileSprite layer in layers)
            {
                layer.Draw(elapsed);
            }
            pursuers.DrawParticles(elapsed);
            walkers.DrawAll(elapsed);
        }
        if (fadeAlpha != 0f)
        {
            // Overlay strength is the screen's transition alpha times the script's own fade.
            GetScreenManager().DrawFade(TransitionAlpha() * fadeAlpha, 1);
        }
        DrawingManager.ActiveDrawingCamera = 4;
        base.Draw(elapsed);
    }
}
