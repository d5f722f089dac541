/*
 * Runs one match of the game: the physics floor, waves of bombers, four walkers that joined pads
 * share, a lives indicator, the HUD, the game-over summary and the background music. The
 * constructor calls RestartGame before LoadContent has built the sprite list, so the match opens
 * with a camera scroll that Update plays until the camera reaches screen center and GameStarted
 * turns on. After that, Update spawns waves until the lives indicator goes inactive. An end timer
 * then runs a fade, saves the score and switches to the game-over view, where HandleInput offers
 * restart, exit or sharing. Music loads on worker threads that coordinate with UnloadContent
 * through songLock. Several static fields are shared with other screens and objects: the camera,
 * camera shake, rumble levels, joined pads, popups, SkipDraw and EndTimer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Drawing.FloodedEffects;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Media;
using System.Threading;

namespace BombThoseWheelers
{
    /// <summary>
    /// Screen that hosts the gameplay
    /// </summary>
    sealed class GameplayScreen : GameScreen
    {
        #region Fields
        /// <summary>
        /// Static Farseer rectangle that serves as the ground. CreateFloor rebuilds it each time
        /// the physics world is cleared.
        /// </summary>
        Body floor;
        /// <summary>
        /// Registered as DrawingManager camera slot 0, which Draw selects before drawing the scene.
        /// </summary>
        public static Camera SceneCamera;
        /// <summary>
        /// Shake strength that also counts down in seconds. Each frame the camera is offset by up
        /// to ±2×CameraShake on each axis, and CameraShake drops by the frame time. For example, a
        /// value of 1.5 gives up to ±3 px at first and fades to no shake after 1.5 s.
        /// </summary>
        public static float CameraShake;
        /// <summary>
        /// Base of the spawn interval, max(0.5, GAME_SETUP_TIME + 1 − wave/10). Wave 2 gives 2.8 s
        /// between bombers, and from wave 25 on the interval stays at the 0.5 s floor.
        /// </summary>
        const float GAME_SETUP_TIME = 2f;
        /// <summary>
        /// One entry per controller: X drives the left motor and Y the right. Update lowers each
        /// level by one per second and clamps it to 0..5, but sends at most 1 to the pad. A level
        /// of 3 therefore gives full vibration for 2 s and then a 1 s fade.
        /// </summary>
        public static Vector2[] RumbleLevels = new Vector2[] { Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero };
        /// <summary>
        /// Countdown to the next bomber spawn. RestartGame sets it to 6 and StartNextWave sets it
        /// to 4, and it goes below zero between spawns before being refilled.
        /// </summary>
        float currentSetupTime = GAME_SETUP_TIME;
        ParticlePool2 bombers;
        LivesIndicator livesIndicator;
        /// <summary>
        /// Always holds four walkers while a match runs. Their indices matter for which pad
        /// controls them and which walker speaks each intro message.
        /// </summary>
        WalkerList walkers;
        /// <summary>
        /// The game-over fade has three phases. While fadingOut is set, fadeAmount climbs to 1 over
        /// one second. fadeHoldTime then holds it for 0.5 s, and after that it falls back to 0.
        /// HandleInput ignores all input until fadeAmount is back at 0.
        /// </summary>
        bool fadingOut;
        float fadeAmount;
        float fadeHoldTime;
        /// <summary>
        /// Also stored in gfxObjs, at index 12.
        /// </summary>
        SceneSprite bannerSprite;
        /// <summary>
        /// Pads in the order they joined. CreateFloor replays this order to hand walkers back to
        /// the same pads after a restart.
        /// </summary>
        List<PlayerIndex> joinedPlayers = new List<PlayerIndex>();
        /// <summary>
        /// Indexed by pad number: -1 means not joined and 1 means joined. The array is static, so
        /// the constructor resets it for each new screen.
        /// </summary>
        public static int[] PlayerJoined = new int[] { -1, -1, -1, -1 };
        /// <summary>
        /// Counted on from 1 as pads join. It picks which walkers the new pad takes over and is
        /// stored with the score entry.
        /// </summary>
        int joinedPlayerCount;
        /// <summary>
        /// Seconds since the last restart. It drives the schedule of intro messages in Update.
        /// </summary>
        float playerStartTime;
        List<TileSprite> gfxObjs;
        public static PopupList Popups;
        /// <summary>
        /// Draw returns at once while this is true. The constructor sets it.
        /// </summary>
        public static bool SkipDraw;
        /// <summary>
        /// Set at the end of a match when the score beats the first entry of the score list. It
        /// enables the Y share option and the high-score lines on the game-over view.
        /// </summary>
        bool newHighScore;

        /// <summary>
        /// Starts at 0, so the first unmuted Update checks the music at once. After that it checks
        /// every totalCheckTime seconds.
        /// </summary>
        float backgroundSongCheckTime;
        float totalCheckTime = 3.0f;
        /// <summary>
        /// Written by the loader threads just before PlayUnlessStopped plays it.
        /// </summary>
        Song currentSong;
        /// <summary>
        /// Shared between the game thread and the song loader threads. It stops
        /// ChangeBackgroundSong from starting a second loader while one is running.
        /// </summary>
        bool songChanging = false;
        // Set by UnloadContent under songLock, so a loader thread that finishes later does not play.
        readonly object songLock = new object();
        bool songStopped = false;

        /// <summary>
        /// These three draw requests are built once in LoadContent. Draw then changes their
        /// position, tint and rotation every frame instead of allocating new ones.
        /// </summary>
        DrawRequest playerIconBK;
        DrawRequest playerIcon;
        DrawRequest playerGlow;
        /// <summary>
        /// Opacity of the player icons, from 0 to 1. Once a second pad has joined it rises by one
        /// per second and stays at 1.
        /// </summary>
        float playerBarAmount = 0;
        /// <summary>
        /// Bombers still to spawn in the current wave. waveSpawnCount keeps the wave's starting
        /// count, so "equal" means no spawn has happened yet.
        /// </summary>
        int spawnsLeft = 0;
        int waveSpawnCount = 0;

        /// <summary>
        /// Score text captured when a wave starts. The HUD shows it instead of the live counter
        /// while waveStarting is set.
        /// </summary>
        string waveStartScoreText;
        bool waveStarting = false;
        /// <summary>
        /// Static end-of-match timer. It climbs to exactly 3 after the lives run out and then steps
        /// past 3 once, so the explode-and-fade step runs a single time.
        /// </summary>
        public static float EndTimer = 0f;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen()
        {
            // The camera starts 1400 px right of screen center. Update's pre-start branch scrolls
            // it back to center as the opening sequence.
            SceneCamera = new Camera();
            SceneCamera.ViewPortPosition = new Point(0, 0);
            SceneCamera.ViewPortSize = GameContext.ReferenceResolution;
            SceneCamera.ZoomTarget = new Vector2(1f);
            SceneCamera.ViewPortIndex = 0;
            SceneCamera.Enabled = true;
            SceneCamera.Position = new Vector2(SceneCamera.ScreenCenter.X + 1400f, SceneCamera.ScreenCenter.Y);
            DrawingManager.Cameras[0] = SceneCamera;
            // At this point gfxObjs is still null. RestartGame therefore leaves GameStarted false,
            // which makes Update play the intro scroll. It also sets the first wave's counters.
            RestartGame(null, new PlayerIndexEventArgs(GameContext.ActivePlayerIndex));
            // PlayerJoined and joinedPlayers are reset after RestartGame. Only the pad that opened
            // the screen starts out joined, and it owns all four walkers.
            PlayerJoined = new int[] { -1, -1, -1, -1 };
            PlayerJoined[(int)GameContext.ActivePlayerIndex] = 1;
            joinedPlayerCount = 1;

            joinedPlayers = new List<PlayerIndex>();
            joinedPlayers.Add(GameContext.ActivePlayerIndex);
            playerBarAmount = 0;
            SetTransitionOnTime(TimeSpan.FromSeconds(1.5));
            SetTransitionOffTime(TimeSpan.FromSeconds(0));
            CameraShake = 0;
            fadingOut = false;
            SkipDraw = true;
        }
        #endregion

        #region Load/Unload Content
        /// <summary>
        ///  Load content and setup resources
        /// </summary>
        public override void LoadContent()
        {
            // Without loaded content it returns before creating anything, including the base load.
            if (!Features.ContentLoaded) return;

            // The surface material is added to the scene only once. The icon draw requests below
            // take their texture and tile rectangles from it.
            if (!SceneManager.ActiveScene.Materials.Contains(GameContext.SurfaceMaterial))
            {
                SceneManager.ActiveScene.Materials.Add(GameContext.SurfaceMaterial);
            }

            // The bloom post-process is found by its "BMFX" name, so entering this screen again
            // does not register it twice.
            if (SceneManager.ActiveScene.GetSceneItem("BMFX") == null)
            {
                BloomEffect bloomEffect = (BloomEffect)DrawingManager.EmbeddedFloodedEffects[1];
                PostProcessAnimation bloomAnimation = new PostProcessAnimation(bloomEffect);
                bloomAnimation.Layer = 1;
                bloomAnimation.Name = "BMFX";
                SceneManager.ActiveScene.RegisterSceneItem(bloomAnimation);
            }

            // Clearing the world first means CreateFloor starts from an empty physics world.
            MainGame.PhysicsWorld.Clear();
            // Eleven particle systems are registered under slot ids 0 to 10. UnloadContent
            // unregisters the same ids.
            SceneManager.ParticleEffectManager.RegisterParticleSystem(1, EffectKind.BombExplosion.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(2, EffectKind.BombExplosion2.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(0, EffectKind.BombSmoke.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(3, EffectKind.CarExplosion.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(4, EffectKind.CarExplosion2.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(5, EffectKind.ShipSmoke.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(6, EffectKind.StarFilled.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(7, EffectKind.StarThin.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(8, EffectKind.StarEmpty.ToString());

            SceneManager.ParticleEffectManager.RegisterParticleSystem(9, EffectKind.MothershipExplosion.ToString());
            SceneManager.ParticleEffectManager.RegisterParticleSystem(10, EffectKind.MothershipExplosion2.ToString());

            // Runs before the sprite list exists, so the bombers, lives indicator and walkers are
            // ready before the first Update.
            CreateFloor();

            // Other code reaches these sprites by index: 0 is the background, 7 and 8 are the
            // scrolling tiles, 9, 10 and 13 are rotated at game over, and 11 and 12 follow.
            // Changing the order of the Add calls changes those meanings.
            gfxObjs = new List<TileSprite>();
            // The background is stretched horizontally to the full reference width.
            TileSprite background = new TileSprite(StringTable.ResolveString(488859517), SceneCamera.ScreenCenter, 8, DrawingBlendingType.MaskedColor);
            background.SetScale(new Vector2(GameContext.ReferenceResolution.X, 1f));
            gfxObjs.Add(background);
            gfxObjs.Add(new SceneSprite(StringTable.ResolveString(488859488), new Vector2(660f, 300f), 2f));
            gfxObjs.Add(new SceneSprite(StringTable.ResolveString(488859542), new Vector2(225f, 335f), 2f));
            gfxObjs.Add(new SceneSprite(StringTable.ResolveString(488859524), new Vector2(1025f, 300f), 2f));
            gfxObjs.Add(new SceneSprite(StringTable.ResolveString(488859562), new Vector2(500f, 250f), 2f));
            gfxObjs.Add(new SceneSprite(StringTable.ResolveString(488859608), new Vector2(1030f, 150f), 4f));
            gfxObjs.Add(new SceneSprite(StringTable.ResolveString(488859599), new Vector2(795f, 400f), 4f));
            // Indexes 7 and 8 tile horizontally with their own scroll speeds. The intro scroll
            // drives 7 at 0.91 of 8's speed, which gives a parallax effect.
            gfxObjs.Add(new TileSprite(StringTable.ResolveString(488859646), new Vector2(760f, GameContext.ReferenceResolution.Y), new Vector2(0f, 1f), true, true, new Vector2(365.7f, 0f), 6, DrawingBlendingType.MaskedColor));
            gfxObjs.Add(new TileSprite(StringTable.ResolveString(488859618), new Vector2(700f, GameContext.ReferenceResolution.Y), new Vector2(0f, 1f), true, true, new Vector2(400f, 0f), 6, DrawingBlendingType.MaskedColor));
            gfxObjs.Add(new TileSprite(StringTable.ResolveString(488859158), new Vector2(400f, 585f), false, 6, DrawingBlendingType.MaskedColor));
            gfxObjs.Add(new TileSprite(StringTable.ResolveString(488859142), new Vector2(900f, 585f), false, 6, DrawingBlendingType.MaskedColor));
            gfxObjs.Add(new TileSprite(StringTable.ResolveString(488859190), new Vector2(GameContext.ReferenceResolution.X / 2f, GameContext.ReferenceResolution.Y - 52), 6, DrawingBlendingType.MaskedColor));
            bannerSprite = new SceneSprite(StringTable.ResolveString(488859173), new Vector2(650f, 105f), 4f);
            gfxObjs.Add(bannerSprite);
            gfxObjs.Add(new TileSprite(StringTable.ResolveString(488859208), new Vector2(1180f, 628f), false, 4, DrawingBlendingType.MaskedColor));
            gfxObjs.Add(new SceneSprite(StringTable.ResolveString(488859261), new Vector2(107f, 229f), 4f));

            // Background plate behind the player icons. Draw fades it with playerBarAmount and
            // draws it after the icons.
            playerIconBK = new DrawRequest(GameContext.SurfaceMaterial.Texture, new Vector2(150, 100), true,
                    new Rectangle?(GameContext.SurfaceMaterial.GetTileByName(StringTable.ResolveString(488859244)).SourceRectangle),
                        0.0f, Vector2.One, new Vector2(0.5f), true, Color.White, false, false);

            // Player icon. Draw rotates it a quarter turn for each pad and tints it according to
            // whether that pad has joined.
            playerIcon = new DrawRequest(GameContext.SurfaceMaterial.Texture, new Vector2(150, 100), true,
                    new Rectangle?(GameContext.SurfaceMaterial.GetTileByName(StringTable.ResolveString(488859285)).SourceRectangle),
                    0.0f, Vector2.One, new Vector2(1),true, Color.White, false, false);

            // Glow dot that Draw places around the icon, once for each walker a joined pad
            // controls.
            playerGlow = new DrawRequest(GameContext.SurfaceMaterial.Texture, new Vector2(150, 100), true,
                    new Rectangle?(GameContext.SurfaceMaterial.GetTileByName(StringTable.ResolveString(488859313)).SourceRectangle),
                    0.0f, Vector2.One, new Vector2(0.5f), true, Color.White, false, false);

            Popups = new PopupList();

            // Popup textures and fonts are static and must be set before Update or Draw use
            // Popups. UnloadContent releases the textures.
            Popup.LoadTextures(GetScreenManager().GetContent());
            Popup.Font = GetScreenManager().GetMainFont();
            Walker.MessageFont = GetScreenManager().GetSecondaryFont();
            LivesIndicator.CountFont = GetScreenManager().GetMainFont();

            if (!GameContext.IsMuted)
            {
                // songChanging is set before the thread starts. The first music check in Update
                // then sees a load already under way and does not start a second one.
                songChanging = true;
                new Thread(BackgroundSetSong_Beginning).Start();
            }
            base.LoadContent();
        }

        /// <summary>
        /// Releases the particle systems, music, physics and controller rumble.
        /// </summary>
        public override void UnloadContent()
        {
            // These are the same eleven slot ids that LoadContent registered.
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(1);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(2);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(0);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(3);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(4);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(5);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(6);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(7);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(8);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(9);
            SceneManager.ParticleEffectManager.UnregisterParticleSystem(10);

            // songStopped is set and playback stopped inside the same lock that PlayUnlessStopped
            // takes. A loader can therefore not start a song between these two steps.
            lock (songLock)
            {
                songStopped = true;
                MediaPlayer.Stop();
            }

            MainGame.PhysicsWorld.Clear();
            Popup.UnloadTextures();
            // The stored levels are zeroed as well as the motors. Otherwise, if this screen
            // updated again, the next Update would send the old levels to the pads.
            for (int i = 0; i < 4; i++)
            {
                if (RumbleLevels != null &&
                    RumbleLevels.Length == 4)
                {
                    RumbleLevels[i] = Vector2.Zero;
                }
                GamePad.SetVibration((PlayerIndex)i, 0, 0);
            }
            base.UnloadContent();
        }
        #endregion

        #region Input Handling
        /// <summary>
        /// Responds to user input: restarting, leaving or sharing the score after
        /// the game is over, and pausing or joining players while playing.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // No input is taken during any part of the game-over fade, up or down.
            if (fadingOut || fadeAmount > 0)
            {
                return;
            }

            // Game-over view: X restarts in place, A leaves for the HUD and high-score screens,
            // and Y opens a message with the score, but only after a new high score. All three
            // read only the active pad.
            if (GameContext.GameOver)
            {
                if (input.IsNewButtonPress(Buttons.X, GameContext.ActivePlayerIndex))
                {
                    RestartGame(null, new PlayerIndexEventArgs(GameContext.ActivePlayerIndex));
                }
                else if (input.IsNewButtonPress(Buttons.A, GameContext.ActivePlayerIndex))
                {
                    ExitScreen();
                    GetScreenManager().AddScreen(new HudScreen());
                    GetScreenManager().AddScreen(new HighScoresScreen());
                }
                else if (newHighScore && input.IsNewButtonPress(Buttons.Y, GameContext.ActivePlayerIndex))
                {
                    GetScreenManager().ShowMessageComposer(GameContext.ActivePlayerIndex, String.Format(StringTable.ResolveString(488859359), GameContext.GetTargetCounterValue().ToString()));
                }
            }
            else if (GameContext.GameStarted && livesIndicator.IsActive)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (PlayerJoined[i] >= 0)
                    {
                        // A joined pad's Start opens a title menu. Its controller-selected event
                        // calls RestartGame.
                        if (input.IsNewButtonPress(Buttons.Start, (PlayerIndex)i))
                        {
                            TitleMenuScreen resumeScreen = new TitleMenuScreen((PlayerIndex)i);
                            resumeScreen.AddControllerSelected(new EventHandler<PlayerIndexEventArgs>(RestartGame));
                            GetScreenManager().AddScreen(resumeScreen);
                        }
                    }
                    else if (input.IsNewButtonPress(Buttons.A, (PlayerIndex)i))
                    {
                        if (GameContext.IsTrialMode)
                        {
                            GetScreenManager().AddScreen(new MessageBoxScreen(StringTable.ResolveString(488858186), StringTable.ResolveString(488858943)));
                        }
                        else
                        {
                            //Players desired to play
                            if (joinedPlayerCount == 1)
                            {
                                walkers[1].ControllingPlayer = (PlayerIndex)i;
                                walkers[2].ControllingPlayer = (PlayerIndex)i;
                            }
                            else if (joinedPlayerCount == 2)
                            {
                                walkers[1].ControllingPlayer = (PlayerIndex)i;
                            }
                            else if (joinedPlayerCount == 3)
                            {
                                walkers[0].ControllingPlayer = (PlayerIndex)i;
                            }

                            PlayerJoined[i] = 1;
                            joinedPlayers.Add((PlayerIndex)i);
                            // joinedPlayerCount counts the joined players and is also saved with
                            // the score.
                            joinedPlayerCount++;
                        }
                    }
                }
            }

            base.HandleInput(input);
        }

        /// <summary>
        /// Exits the screen.
        /// </summary>
        public override void ExitScreen()
        {
            // The static pause flag of GameplayScreen2 is cleared before the base exit.
            GameplayScreen2.IsPaused = false;
            base.ExitScreen();
        }

        /// <summary>
        /// Resets score, setting, wave multiplier, timers and flags for a new match. It is called
        /// from the constructor, from the X button on the game-over view and from the Start menu
        /// during play.
        /// </summary>
        void RestartGame(object sender, PlayerIndexEventArgs e)
        {
            GameContext.SetTargetCounterValue(0);
            GameContext.SetIntSettingValue(0);
            GameContext.SetWaveMultiplier(1f);
            GameContext.PlayTime = 0;
            playerStartTime = 0;
            EndTimer = 0;
            waveStarting = false;
            GameContext.GameOver = false;
            newHighScore = false;

            // gfxObjs is null only for the call from the constructor, before LoadContent. In that
            // case GameStarted stays false so the intro scroll plays. A later restart skips the
            // intro.
            if (gfxObjs != null)
            {
                // This puts the camera and scrolling tiles in the same state the intro scroll
                // leaves them in when it reaches center.
                SceneCamera.Position = SceneCamera.ScreenCenter;
                gfxObjs[7].ScrollSpeed = Vector2.Zero;
                gfxObjs[7].SetPosition(new Vector2(0, gfxObjs[7].GetPosition().Y));
                gfxObjs[8].ScrollSpeed = Vector2.Zero;
                gfxObjs[8].SetPosition(new Vector2(0, gfxObjs[8].GetPosition().Y));
                gfxObjs[8].SetIgnoreCamera(false);
                gfxObjs[11].SetIgnoreCamera(false);

                GameContext.GameStarted = true;
                // Clearing the world drops the old floor and bodies; CreateFloor then rebuilds the
                // floor together with fresh bombers, lives indicator and walkers.
                MainGame.PhysicsWorld.Clear();
                CreateFloor();

                // Undoes the game-over tints and rotations that Update applies at the peak of the
                // fade.
                gfxObjs[0].SetTint(Color.White);
                gfxObjs[7].SetTint(Color.White);
                gfxObjs[8].SetTint(Color.White);
                gfxObjs[9].SetTint(Color.White);
                gfxObjs[9].SetRotation(0);
                gfxObjs[10].SetTint(Color.White);
                gfxObjs[10].SetRotation(0);
                gfxObjs[11].SetTint(Color.White);
                gfxObjs[13].SetTint(Color.White);
                gfxObjs[13].SetRotation(0);
            }
            else
            {
                GameContext.GameStarted = false;
            }

            CameraShake = 0;
            // With spawnsLeft at 1, the first wave is a single spawn after a six second
            // delay that covers the intro messages.
            currentSetupTime = 6f;
            spawnsLeft = 1;
            waveSpawnCount = spawnsLeft;
        }

        private void CreateFloor()
        {
            // Pixel values are divided by 64 to get physics units. The body is 1.2 screen widths
            // wide and 1.375 units (88 px) tall, centered 44 px above the bottom edge, so it
            // covers the lowest 88 px. For example, at 1280×720 the center is (10, 10.5625) and
            // the width is 24.
            Vector2 pos = new Vector2((GameContext.ReferenceResolution.X / 2.0f) / 64f, (GameContext.ReferenceResolution.Y - 44) / 64f);
            floor = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, ((GameContext.ReferenceResolution.X * 1.2f) / 64f), 1.375f, 1, pos);
            floor.IsStatic = true;
            floor.Restitution = .3f;
            floor.Friction = 0.5f;
            bombers = new ParticlePool2();
            livesIndicator = new LivesIndicator();
            walkers = new WalkerList();
            // Four walkers are spawned at x 100 to 400. Each is bound to a different face button,
            // and the active pad controls all of them at first.
            walkers.SpawnWalker(100f, false, 0f, Buttons.Y, GameContext.ActivePlayerIndex);
            walkers.SpawnWalker(200f, true, 1f, Buttons.X, GameContext.ActivePlayerIndex);
            walkers.SpawnWalker(300f, false, 2f, Buttons.B, GameContext.ActivePlayerIndex);
            walkers.SpawnWalker(400f, true, 3f, Buttons.A, GameContext.ActivePlayerIndex);

            // Replays the join order in the same way HandleInput hands out walkers, so pads that
            // joined before a restart keep the walkers they had.
            if (joinedPlayers.Count > 1)
            {
                for (int i = 1; i < joinedPlayers.Count; i++)
                {
                    if (i == 1)
                    {
                        walkers[1].ControllingPlayer = joinedPlayers[i];
                        walkers[2].ControllingPlayer = joinedPlayers[i];
                    }
                    else if (i == 2)
                    {
                        walkers[1].ControllingPlayer = joinedPlayers[i];
                    }
                    else if (i == 3)
                    {
                        walkers[0].ControllingPlayer = joinedPlayers[i];
                    }
                }
            }
        }
        #endregion

        #region Update and Draw
        private void StartNextWave()
        {
            // The current score text is frozen for the HUD, and waveStarting stays set until the
            // wave-start cue in Update clears it.
            waveStarting = true;
            waveStartScoreText = GameContext.GetAnimatedCounterText();
            GameContext.SetWaveMultiplier(GameContext.GetWaveMultiplier() + 1);
            // The number of spawns in a wave grows with the wave number, for example wave 2 gives
            // 2 + 6 = 8 and wave 3 gives 11; waveSpawnCount keeps the starting count so
            // the update can tell whether any spawn of this wave has happened yet.
            spawnsLeft = 2 + (int)(3f * GameContext.GetWaveMultiplier());
            waveSpawnCount = spawnsLeft;
            // Four seconds pass before the wave's first bomber. The wave-start cue falls inside
            // this window.
            currentSetupTime = 4f;
        }

        /// <summary>
        /// Updates the scene, the waves, the controller rumble, the end of the game
        /// and the background music.
        /// </summary>
        public override void Update(float timeDelta, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Nothing advances while another screen has focus or covers this one. The else branch
            // only silences the pads.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                if (GameContext.GameStarted)
                {
                    // Play time counts only while the match is live. playerStartTime keeps
                    // counting so the message schedule goes on.
                    if (!GameContext.GameOver && livesIndicator.IsActive)
                    {
                        GameContext.PlayTime += timeDelta;
                    }
                    playerStartTime += timeDelta;
                    if (walkers.Count > 0 && playerStartTime >= 1)
                    {
                        // Intro messages run on a fixed schedule. Walker 0 speaks from 1 to 4.5 s,
                        // walker 3 from 5 to 7 s, walker 0 again from 9.5 to 13.5 s, and walker 1
                        // from 19 to 23 s. Nothing is shown in the gaps. ShowMessage is called on
                        // every frame inside a window.
                        if (playerStartTime < 4.5f)
                        {
                            walkers[0].ShowMessage(StringTable.ResolveString(488858946), 1.1f);
                        }
                        else if (playerStartTime >= 5f)
                        {
                            if (playerStartTime < 7f)
                            {
                                walkers[3].ShowMessage(StringTable.ResolveString(488859008), 1.1f);
                            }
                            else if (playerStartTime >= 9.5f)
                            {
                                if (playerStartTime < 13.5f)
                                {
                                    walkers[0].ShowMessage(StringTable.ResolveString(488859091), 1.7f);
                                }
                                else if (playerStartTime >= 19f && playerStartTime < 23f)
                                {
                                    walkers[1].ShowMessage(StringTable.ResolveString(488858634), 1.1f);
                                }
                            }
                        }
                    }
                    // A new random offset is chosen each frame, with amplitude given by the
                    // remaining CameraShake. Once it reaches zero the camera snaps back to center.
                    if (CameraShake > 0)
                    {
                        Vector2 shake = new Vector2(MathHelper2.NextFloat(-2f, 2f) * CameraShake, MathHelper2.NextFloat(-2f, 2f) * CameraShake);
                        CameraShake -= timeDelta;
                        SceneCamera.Position = SceneCamera.ScreenCenter + shake;
                    }
                    else
                    {
                        SceneCamera.Position = SceneCamera.ScreenCenter;
                    }
                }
                else if (SceneCamera.Position.X > SceneCamera.ScreenCenter.X)
                {
                    Vector2 scrollSpeed = gfxObjs[8].ScrollSpeed;
                    scrollSpeed.X = Math.Max(5f, scrollSpeed.X - timeDelta * 110.0f);
                    SceneCamera.Position -= scrollSpeed * timeDelta;
                    gfxObjs[7].ScrollSpeed = scrollSpeed * 0.91f;
                    gfxObjs[8].ScrollSpeed = scrollSpeed;
                    // On reaching or passing center, the camera and tiles are pinned and the match
                    // starts. RestartGame sets the same state for a restart.
                    if (SceneCamera.Position.X <= SceneCamera.ScreenCenter.X)
                    {
                        SceneCamera.Position = SceneCamera.ScreenCenter;
                        gfxObjs[7].ScrollSpeed = Vector2.Zero;
                        gfxObjs[7].SetPosition(new Vector2(0, gfxObjs[7].GetPosition().Y));
                        gfxObjs[8].ScrollSpeed = Vector2.Zero;
                        gfxObjs[8].SetPosition(new Vector2(0, gfxObjs[8].GetPosition().Y));
                        gfxObjs[8].SetIgnoreCamera(false);
                        gfxObjs[11].SetIgnoreCamera(false);
                        GameContext.GameStarted = true;
                    }
                }

                // The icon bar fades in only once a second pad has joined.
                if (joinedPlayerCount > 1)
                {
                    playerBarAmount = Math.Min(1f, playerBarAmount + timeDelta);
                }
                // Levels decay and are sent every frame while focused. Values above 1 act as extra
                // hold time before the fade.
                for (int v = 0; v < 4; v++)
                {
                    RumbleLevels[v].X = MathHelper.Clamp(RumbleLevels[v].X - timeDelta, 0, 5);
                    RumbleLevels[v].Y = MathHelper.Clamp(RumbleLevels[v].Y - timeDelta, 0, 5);
                    GamePad.SetVibration((PlayerIndex)v, Math.Min(1f, RumbleLevels[v].X), Math.Min(1f, RumbleLevels[v].Y));
                }

                if (MainGame.PhysicsWorld != null)
                {
                    // The step is capped at 0.033 s, so a slow frame does not advance the physics
                    // by one large step.
                    MainGame.PhysicsWorld.Step(Math.Min(timeDelta, 0.033f));
                }
                if (GameContext.GameStarted)
                {
                    if (!livesIndicator.IsActive)
                    {
                        // EndTimer is reset to 0 only by RestartGame, so the game-over
                        // message and cue play on the first frame after the lives run out.
                        if (EndTimer == 0)
                        {
                            walkers[2].ShowMessage(StringTable.ResolveString(488858718), 3f);
                            Popups.Spawn(PopupList.AudioCue.Go);
                        }

                        // Math.Min makes EndTimer land on exactly 3, so the equality test below
                        // matches. For example, 2.99 + 0.016 becomes 3.
                        if (EndTimer < 3)
                        {
                            EndTimer = Math.Min(3f, EndTimer + timeDelta);
                        }
                        else if (EndTimer == 3)
                        {
                            livesIndicator.Explode();
                            fadingOut = true;
                            fadeAmount = 0;
                            // It counts as a new high score if the list is empty or its first
                            // entry is below the current score.
                            ScoreList scores = GameContext.Instance.BuildEntryList(true, 1);
                            if (scores.Count == 0 || scores.Count > 0 && scores[0].Score < GameContext.GetTargetCounterValue())
                            {
                                newHighScore = true;
                            }
                            // Pushing EndTimer past 3 keeps both branches from running again, so
                            // the explosion and fade start only once.
                            EndTimer = EndTimer + timeDelta;
                        }
                    }
                    else
                    {
                        // A new wave begins only when every spawn of the current wave has been
                        // used up and no bombers are still active.
                        if (spawnsLeft == 0 && bombers.ActiveCount == 0)
                        {
                            StartNextWave();
                        }

                        // A bomber spawns when the countdown goes below zero and the wave still
                        // has spawns left. The countdown is then refilled with the interval
                        // formula described at GAME_SETUP_TIME.
                        if (currentSetupTime < 0 && spawnsLeft > 0)
                        {
                            currentSetupTime = Math.Max(0.5f, GAME_SETUP_TIME + 1 - (GameContext.GetWaveMultiplier() / 10.0f));
                            bombers.Spawn();
                            spawnsLeft--;
                        }

                        // Taken before the countdown drops, so it reflects whether more than one
                        // second remained at the start of this frame.
                        bool turnOnLabel = false;
                        if (currentSetupTime > 1)
                        {
                            turnOnLabel = true;
                        }

                        currentSetupTime -= timeDelta;

                        // The wave-start cue plays only before the first spawn of the wave, once
                        // the pool is empty and under three seconds of setup remain; clearing
                        // waveStarting keeps it from repeating and switches the score label
                        // back to live text.
                        if (GameContext.GetWaveMultiplier() > 0 &&
                            waveSpawnCount == spawnsLeft &&
                            bombers.ActiveCount == 0 &&
                            currentSetupTime < 3f)
                        {
                            // Together with the condition above, the cue fires only while 1 to 3 s
                            // remain in the wave intro. After a restart waveStarting is false, so
                            // the first single-spawn wave plays no cue.
                            if (turnOnLabel && waveStarting)
                            {
                                Popups.Spawn(PopupList.AudioCue.Run);
                                waveStarting = false;
                            }
                        }
                    }

                    bombers.UpdateParticles(timeDelta);

                    // When UpdateAll returns true a title menu is pushed. Unlike the Start button
                    // path, no restart handler is attached to it.
                    if (walkers.UpdateAll(timeDelta))
                    {
                        GetScreenManager().AddScreen(new TitleMenuScreen());
                    }
                }

                // The lives indicator updates every focused frame, including during the intro and
                // the game-over view.
                livesIndicator.Update(timeDelta);

                if (fadingOut)
                {
                    fadeAmount = Math.Min(1f, fadeAmount + timeDelta);
                    // Math.Min makes fadeAmount reach exactly 1. That frame runs once: it saves
                    // the score with the player count, level and play time, clears the pools,
                    // applies the game-over tints and rotations, and sets GameOver.
                    if (fadeAmount == 1f)
                    {
                        GameContext.Instance.AddEntryForPlayer(GameContext.ActivePlayerIndex, GameContext.GetTargetCounterValue(), string.Empty, joinedPlayerCount, GameContext.GetLevel(), GameContext.PlayTime);
                        bombers.Clear();
                        walkers.Clear();
                        fadingOut = false;
                        fadeHoldTime = 0.5f;
                        gfxObjs[0].SetTint(Color.Red);
                        gfxObjs[7].SetTint(Color.Brown);
                        gfxObjs[8].SetTint(Color.Black);
                        gfxObjs[9].SetTint(Color.Black);
                        gfxObjs[9].SetRotation(1f);
                        gfxObjs[10].SetTint(Color.Black);
                        gfxObjs[10].SetRotation(1.3f);
                        gfxObjs[11].SetTint(Color.Brown);
                        gfxObjs[13].SetTint(Color.Black);
                        gfxObjs[13].SetRotation(1.5f);
                        GameContext.GameOver = true;
                    }
                }
                else if (fadeAmount > 0)
                {
                    fadeHoldTime -= timeDelta;
                    if (fadeHoldTime < 0)
                    {
                        fadeAmount = Math.Max(0f, fadeAmount - timeDelta);
                    }
                }

                SceneCamera.Update(timeDelta);
                foreach (TileSprite sprite in gfxObjs)
                {
                    sprite.Update(timeDelta);
                }
                Popups.UpdateAll(timeDelta);

                // The music is checked every three seconds while unmuted. Any exception from the
                // check is caught so the frame goes on.
                backgroundSongCheckTime -= timeDelta;
                if (backgroundSongCheckTime < 0 && !GameContext.IsMuted)
                {
                    try
                    {
                        ChangeBackgroundSong();
                    }
                    catch
                    {
                    }
                    backgroundSongCheckTime = totalCheckTime;
                }
            }
            else
            {
                // While paused or covered the rumble levels are kept but the pads are stilled; the
                // loop above sends the levels again on resume.
                for (int v = 0; v < 4; v++)
                {
                    GamePad.SetVibration((PlayerIndex)v, 0f, 0f);
                }
            }

            base.Update(timeDelta, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(float timeDelta)
        {
            if (SkipDraw)
            {
                return;
            }

            // The scene is drawn through camera slot 0, and the draw camera is switched to slot 4
            // before the base draw.
            DrawingManager.ActiveDrawingCamera = 0;

            DrawingManager.DrawGPUParticles(5);

            // Sprites are drawn in list order, so the later entries in LoadContent are drawn after
            // the earlier ones.
            for (int i = 0; i < gfxObjs.Count; i++)
            {
                gfxObjs[i].Draw(timeDelta);
            }

            if (GameContext.GameStarted)
            {
                bombers.DrawParticles(timeDelta);
                walkers.DrawAll(timeDelta);
            }
            livesIndicator.Draw(timeDelta);

            // The live HUD shows the level setting text, the wave text and the score, each with
            // its own label.
            if (!GameContext.GameOver)
            {
                string defaultLabel = StringTable.ResolveString(488858690);
                DrawingManager.DrawOnLayer(new DrawRequest(GetScreenManager().GetMainFont(), defaultLabel, new Vector2(130, 70), Vector2.Zero,
                    false, true, 0.0f, new Vector2(0.5f), Color.White), 6, DrawingBlendingType.MaskedColor);

                DrawingManager.DrawOnLayer(new DrawRequest(GetScreenManager().GetMainFont(), GameContext.IntSettingText, new Vector2(200, 68), Vector2.Zero,
                    false, true, 0.0f, new Vector2(0.55f), Color.White), 6, DrawingBlendingType.MaskedColor);

                defaultLabel = GameContext.WaveMultiplierText;
                DrawingManager.DrawOnLayer(new DrawRequest(GetScreenManager().GetMainFont(), defaultLabel, new Vector2(130, 100), Vector2.Zero,
                    false, true, 0.0f, new Vector2(0.55f), Color.White), 6, DrawingBlendingType.MaskedColor);

                defaultLabel = StringTable.ResolveString(488858750);
                DrawingManager.DrawOnLayer(new DrawRequest(GetScreenManager().GetMainFont(), defaultLabel, new Vector2(1120, 70), new Vector2(GetScreenManager().GetMainFont().MeasureString(defaultLabel).X * 0.5f, 0),
                    false, true, 0.0f, new Vector2(0.5f), Color.White), 6, DrawingBlendingType.MaskedColor);

                // During the wave intro the score label shows the text captured in StartNextWave,
                // so it holds still until the wave-start cue clears waveStarting.
                defaultLabel = waveStarting ? waveStartScoreText : GameContext.GetAnimatedCounterText();
                DrawingManager.DrawOnLayer(new DrawRequest(GetScreenManager().GetMainFont(), defaultLabel, new Vector2(1120, 100), new Vector2(GetScreenManager().GetMainFont().MeasureString(defaultLabel).X * 0.5f, 0),
                    false, true, 0.0f, new Vector2(0.65f), Color.White), 6, DrawingBlendingType.MaskedColor);

                //Draw Lights
                if (playerBarAmount > 0)
                {
                    playerIconBK.tint = Color.White * playerBarAmount;
                    playerIconBK.position = new Vector2(320, 105);
                    playerIcon.position = new Vector2(320, 105);

                    for (int i = 0; i < 4; i++)
                    {
                        int r = i;
                        if (i == 2)
                        {
                            r = 3;
                        }
                        else if (i == 3)
                        {
                            r = 2;
                        }

                        playerIcon.rotation = r * (float)Math.PI * 0.5f;
                        // A joined pad's icon is yellow-green and fades with playerBarAmount. An
                        // unjoined pad's icon is drawn white at full opacity.
                        if (PlayerJoined[i] == 1)
                        {
                            playerIcon.tint = Color.YellowGreen * playerBarAmount;
                            int glowIndex = 0;
                            for (int p = 0; p < 4; p++)
                            {
                                // There is one glow for each walker this pad controls. Each glow
                                // sits 45 px from the icon, and successive glows are 0.3 rad
                                // further around, tinted with that walker's color.
                                if ((int)walkers[p].ControllingPlayer == i)
                                {
                                    Matrix rot = Matrix.CreateRotationZ(r * (float)Math.PI * 0.5f + (glowIndex * 0.3f) + 0.3f);
                                    Vector2 direction = Vector2.Transform(new Vector2(-1, 0), rot);
                                    playerGlow.position = playerIcon.position + direction * 45;
                                    playerGlow.tint = walkers[p].GetTint() * playerBarAmount;
                                    DrawingManager.DrawOnLayer(playerGlow, 6, DrawingBlendingType.MaskedColor);
                                    glowIndex++;
                                }
                            }
                        }
                        else
                        {
                            playerIcon.tint = Color.White;
                        }

                        DrawingManager.DrawOnLayer(playerIcon, 6, DrawingBlendingType.MaskedColor);
                    }
                    // The background plate is drawn after the icons.
                    DrawingManager.DrawOnLayer(playerIconBK, 6, DrawingBlendingType.MaskedColor);
                }
            }

            // Game-over view: score and wave on either side, a yellow high-score line, a share
            // prompt only when the pad can communicate, and button hints. Everything fades with
            // the screen transition.
            if (GameContext.GameOver)
            {
                Vector2 loc = new Vector2(GameContext.ReferenceResolution.X * 0.5f, 200);
                string label = StringTable.ResolveString(488858731);
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetSecondaryFont(), label, loc,
                    Color.White * TransitionAlpha(), 0f, GetScreenManager().GetSecondaryFont().MeasureString(label) * .5f,
                    1f, SpriteEffects.None, 0f, 1);

                loc = new Vector2(GameContext.ReferenceResolution.X * .4f, 330);
                label = StringTable.ResolveString(488858778);
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetSecondaryFont(), label, loc,
                    Color.White * TransitionAlpha(), 0f, GetScreenManager().GetSecondaryFont().MeasureString(label) * .5f,
                    .7f, SpriteEffects.None, 0f, 1);

                loc = new Vector2(GameContext.ReferenceResolution.X * .4f, 380);
                label = GameContext.GetAnimatedCounterText();
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), label, loc,
                    Color.White * TransitionAlpha(), 0f, GetScreenManager().GetMainFont().MeasureString(label) * .5f,
                    1f, SpriteEffects.None, 0f, 1);

                loc = new Vector2(GameContext.ReferenceResolution.X * .6f, 330);
                label = StringTable.ResolveString(488858774);
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetSecondaryFont(), label, loc,
                    Color.White * TransitionAlpha(), 0f, GetScreenManager().GetSecondaryFont().MeasureString(label) * .5f,
                    .7f, SpriteEffects.None, 0f, 1);

                loc = new Vector2(GameContext.ReferenceResolution.X * .6f, 380);
                label = GameContext.WaveMultiplierText;
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), label, loc,
                    Color.White * TransitionAlpha(), 0f, GetScreenManager().GetMainFont().MeasureString(label) * .5f,
                    1f, SpriteEffects.None, 0f, 1);

                if (newHighScore)
                {
                    loc = new Vector2(GameContext.ReferenceResolution.X * 0.5f, GameContext.ReferenceResolution.Y - 200);
                    label = StringTable.ResolveString(488858753);
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetSecondaryFont(), label, loc,
                         Color.Yellow * TransitionAlpha(), 0f, GetScreenManager().GetSecondaryFont().MeasureString(label) * .5f,
                        .9f, SpriteEffects.None, 0f, 1);
                }

                if (newHighScore && GetScreenManager().CanPlayerCommunicate(GameContext.ActivePlayerIndex))
                {
                    loc = new Vector2(490, GameContext.ReferenceResolution.Y - 160);
                    DrawingManager.DrawOnHudLayer(GetScreenManager().HighlightTexture, loc, null, Color.White * TransitionAlpha(), 0, Vector2.Zero, .5f, SpriteEffects.None, 0f, 1);
                    label = StringTable.ResolveString(488858804);
                    loc.X += GetScreenManager().HighlightTexture.Width * .5f + 10;
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetSecondaryFont(), label, loc,
                        Color.White * TransitionAlpha(), 0f, Vector2.Zero, .6f, SpriteEffects.None, 0f, 1);
                }

                loc = new Vector2(150, GameContext.ReferenceResolution.Y - 160);
                DrawingManager.DrawOnHudLayer(GetScreenManager().AcceptButtonTexture, loc, null, Color.White * TransitionAlpha(), 0, Vector2.Zero, .5f, SpriteEffects.None, 0f, 1);
                label = StringTable.ResolveString(488858844);
                loc.X += GetScreenManager().AcceptButtonTexture.Width * .5f + 10;
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetSecondaryFont(), label, loc,
                    Color.White * TransitionAlpha(), 0f, Vector2.Zero, .6f, SpriteEffects.None, 0f, 1);

                loc = new Vector2(900, GameContext.ReferenceResolution.Y - 160);
                DrawingManager.DrawOnHudLayer(GetScreenManager().CursorTexture, loc, null, Color.White * TransitionAlpha(), 0, Vector2.Zero, .5f, SpriteEffects.None, 0f, 1);
                label = StringTable.ResolveString(488858828);
                loc.X += GetScreenManager().CursorTexture.Width * .5f + 10;
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetSecondaryFont(), label, loc,
                    Color.White * TransitionAlpha(), 0f, Vector2.Zero, .6f, SpriteEffects.None, 0f, 1);
            }

            //Fade to black on game over
            if (fadeAmount > 0)
            {
                // The fade rectangle covers the whole reference area, with strength fadeAmount.
                DrawingManager.DrawFilledRectangle(1, Vector2.Zero,
                    new Vector2(GameContext.ReferenceResolution.X, GameContext.ReferenceResolution.Y), Color.White * fadeAmount, true, DrawingBlendingType.ColorDestinationSourceBlend);
            }

            Popups.DrawAll(timeDelta);

            DrawingManager.ActiveDrawingCamera = 4;

            base.Draw(timeDelta);
        }

        /// <summary>
        /// Runs on a worker thread. It loads the opening track, sets the volume, plays the track
        /// unless the screen has unloaded, and then clears songChanging.
        /// </summary>
        private void BackgroundSetSong_Beginning()
        {
            songChanging = true;
            currentSong = GetScreenManager().GetContent().Load<Song>("Audio/Music/Simple-Minded");
            MediaPlayer.Volume = GameContext.MusicVolume;
            PlayUnlessStopped();
            songChanging = false;
        }

        private void BackgroundChangeSong()
        {
            songChanging = true;
            // Next(0, 4) returns 0 to 3, so each of the four tracks is equally likely. The default
            // case covers 3.
            switch (MathHelper2.GetRandom().Next(0, 4))
            {
                case 0:
                    currentSong = GetScreenManager().GetContent().Load<Song>("Audio/Music/Connection-To-The-People");
                    break;
                case 1:
                    currentSong = GetScreenManager().GetContent().Load<Song>("Audio/Music/Heroes-For-Hire");
                    break;
                case 2:
                    currentSong = GetScreenManager().GetContent().Load<Song>("Audio/Music/Humanoid");
                    break;
                default:
                    currentSong = GetScreenManager().GetContent().Load<Song>("Audio/Music/Simple-Minded");
                    break;
            }

            MediaPlayer.Volume = GameContext.MusicVolume;
            PlayUnlessStopped();
            songChanging = false;
        }

        /// <summary>
        /// Checks songStopped under the lock, so a load that finishes after UnloadContent does not
        /// start playback.
        /// </summary>
        private void PlayUnlessStopped()
        {
            lock (songLock)
            {
                if (!songStopped)
                {
                    MediaPlayer.Play(currentSong);
                }
            }
        }

        private void ChangeBackgroundSong()
        {
            // songChanging is set before the loader thread starts and cleared by it, so only one new
            // song load is started while playback is stopped.
            if (MediaPlayer.State != MediaState.Playing && !songChanging)
            {
                // Create our song thread
                songChanging = true;
                new Thread(BackgroundChangeSong).Start();
            }
        }
        #endregion
    }
}
