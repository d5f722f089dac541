using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Drawing.FloodedEffects;
using FloodedRenderEngine.SceneItems;

/// <summary>
/// Procedural splash screen
/// </summary>
sealed class SplashScreen : GameScreen
{
   /// <summary>
    /// Splash logo texture
    /// </summary>
    Texture2D _splashLogo = null;
            
    /// <summary>
    /// BTW logo
    /// </summary>
    Texture2D _btwImage = null;

    /// <summary>
    /// Emerging streak.
    /// </summary>
    Texture2D _streak = null;

    /// <summary>
    /// Offsets for title emergance procedural effect
    /// </summary>
    float _playOffset;
    /// <summary>
    /// Offset for background streaks appearance proecdural effect
    /// </summary>
    float _streakOffset;

    // Logo fading
    float _fadeOffset;
    /// <summary>
    /// Seconds the logo keeps shaking after the title lands, before the slow fade begins.
    /// </summary>
    float _fadeTimeout;

    /// <summary>
    /// Transition out needed
    /// </summary>
    bool _queueCreation;
    /// <summary>
    /// Makes sure the smoke effects are spawned only once.
    /// </summary>
    bool _smokeSpawned;

    /// <summary>
    /// Intro animation still running
    /// </summary>
    bool _isIntroRunning;
    bool _isSoundAlreadyPlayed;

    /// <summary>
    /// Constructor. It defines timeouts, inits variables and set values for the screen.
    /// </summary>
    public SplashScreen()
    {
        // The sequence runs streaks in, then the title drop, then a shake, a slow fade and the
        // title screen; a key press skips to a fast fade.
        SetTransitionOnTime(TimeSpan.FromSeconds(1.0));
    
        SetTransitionOffTime(TimeSpan.FromSeconds(0.4));
        
        SetPopup(true);

        _playOffset = 0.0f;
        _streakOffset = 0.0f;

        _fadeOffset = 1.0f;
        _fadeTimeout = 0.4f;

        _queueCreation = false;
        _smokeSpawned = false;

        _isSoundAlreadyPlayed = false;
        _isIntroRunning = true;
    }

    /// <summary>
    /// Executes at <see cref="GameScreen.LoadContent"/> super call
    /// </summary>
    public override void LoadContent()
    {
        // Load splash screen resources
        System.Threading.Thread thread = new System.Threading.Thread(LoadSplashContent);
        // Assets are loaded on a worker thread; Draw skips frames until all three textures are
        // set.
        thread.Start();
    }

            
    /// <summary>
    /// Executes at <see cref="GameScreen.UnloadContent"/> super call
    /// </summary>
    public override void UnloadContent()
    {
        
        // Release assets from memory
        _splashLogo = null;
        _btwImage = null;
        _streak = null;

        // The smoke effects registered in LoadSplashContent are removed by the same ids, 0 and 1.
        SceneManager.ParticleEffectManager.UnregisterParticleEffect(0);
        SceneManager.ParticleEffectManager.UnregisterParticleEffect(1);
        
        base.UnloadContent();
    }


    public override void Update(float deltaSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Exit path, reached by a key press or after the slow fade: logos fade at 3 per second
        // (about 0.33 s), then streaks fade at 1 per second, then the title screen is opened once.
        if (_queueCreation)
        {
            // Fade logos from screen
            if (_fadeOffset > 0.0f)
                _fadeOffset = Math.Max(_fadeOffset - deltaSeconds * 3.0f, 0.0f);

            if (_fadeOffset <= 0.0f)
            {
                _fadeOffset = 0.0f;

                // Fade out streaks
                if (_streakOffset > 0.0f)
                {
                    _streakOffset = Math.Max(_streakOffset - deltaSeconds, 0.0f);
                }
                else
                {
                    _streakOffset = 0.0f;

                    if (!GetIsExiting())
                    {
                        // We've completed, change to title screen
                        transitionToTitle();
                    }
                }
            }
        }
        else if (_isIntroRunning)
        {
            // Fade in streaks
            if (_streakOffset < 1.0f)
            {
                _streakOffset = Math.Min(_streakOffset + deltaSeconds, 1.0f);
            }
            else
            {
                _streakOffset = 1.0f;
                if (_playOffset < 1.0f)
                {
                    // The title drop takes 4 seconds (0.25 per second) once the streaks are fully
                    // shown after 1 second.
                    _playOffset = Math.Min(_playOffset + deltaSeconds * 0.25f, 1.0f);
                }
                else
                {
                    // After the drop, the 0.4-second timeout counts down; once it reaches zero the
                    // intro is over.
                    if (_fadeTimeout > 0.0f)
                    {
                        _fadeTimeout -= deltaSeconds;
                    }
                    else if (_fadeTimeout<2.0f)
                    {
                        _isIntroRunning = false;
                        _fadeTimeout = 0.0f;
                    }

                    // The landing sounds play once, on the first frame after the drop completes.
                    if ((_playOffset >= 1.0f) && (_isSoundAlreadyPlayed==false))
                    {
                        _playOffset = 1.0f;
                        _isSoundAlreadyPlayed = true;
                        AudioManager.PlaySound(SoundCategory.SFX, StringTable.ResolveString(488859993));
                        AudioManager.PlaySound(SoundCategory.SFX, StringTable.ResolveString(488859435));
                    }
                }

                // Spawn smoke effects at both sides of the title, 40 pixels below the center
                if (_playOffset > 0.98 && _smokeSpawned == false)
                {
                    // Smoke spawns at the left and right edges of the title, 40 pixels below the
                    // centre of the screen; _btwImage must be loaded by now.
                    SceneManager.ParticleEffectManager.SpawnEffect(0,
                        new Vector2((GetScreenManager().GetGraphicsDevice().Viewport.Width - _btwImage.Width) * 0.5f,
                         (GetScreenManager().GetGraphicsDevice().Viewport.Height * 0.5f) + 40.0f), Color.Gray);

                    SceneManager.ParticleEffectManager.SpawnEffect(1,
                       new Vector2((GetScreenManager().GetGraphicsDevice().Viewport.Width + _btwImage.Width) * 0.5f,
                           (GetScreenManager().GetGraphicsDevice().Viewport.Height * 0.5f) + 40.0f), Color.Gray);
                    _smokeSpawned = true;
                }
            }
        }
        else if (!_isIntroRunning)
        {
            // Slowly fade logos from screen
            if (_fadeOffset > 0.0f)
                _fadeOffset = Math.Max(_fadeOffset - deltaSeconds * 0.3f, 0.0f);

            // The slow fade takes about 3.3 seconds (0.3 per second) and then hands over to the
            // exit path.
            if (_fadeOffset <= 0.0f)
            {
                _fadeOffset = 0.0f;

                if (_streakOffset > 0.0f)
                {
                    _streakOffset = Math.Max(_streakOffset - deltaSeconds, 0.0f);
                }
                else
                {
                    _streakOffset = 0.0f;
                }

                _queueCreation = true;
            }
        }

        base.Update(deltaSeconds, otherScreenHasFocus, coveredByOtherScreen);
    }

    
    public override void HandleInput(InputState input)
    {
        // Once leaving has started, further input is ignored and the base handler is no longer
        // called.
        if (_queueCreation == false) // We're still in the Splashing state...
        {
            if (input.IsNewButtonPress(Buttons.A) ||      // A from Xbox 360 controller
                input.IsNewButtonPress(Buttons.Start) ||  // Start from Xbox 360 controller
                input.IsNewKeyPress(Keys.A) ||            // A from Keyboard
                input.IsNewKeyPress(Keys.Enter)           // Enter from Keyboard
                )
            {
                _queueCreation = true;
            }

            base.HandleInput(input);  
        }
    }

    /// <summary>
    /// Draws splash screen and all its animations
    /// </summary>
    public override void  Draw(float deltaSeconds)
    {
        // Textures are loaded on a background thread
        if (_splashLogo == null || _btwImage == null || _streak == null)
            return;

        // Calculate explosion offset
        float explosionOffset = (float)Math.Pow(_playOffset, 4.0f);

        
        // Calculate play logo shake offset
        float playLogoOffset = 0;
        // The shake is strong (10 to 16 units) for the first 0.1 s of the timeout, then weak (-2
        // to 4 units) until it runs out.
        if (_playOffset >= 1.0f && _fadeTimeout > 0.3f)
        {
            playLogoOffset = MathHelper2.NextFloat(10 * GameContext.ResolutionScale, 16 * GameContext.ResolutionScale);
        }
        else if (_playOffset >= 1.0f && _fadeTimeout > 0.0f)
        {
            playLogoOffset = MathHelper2.NextFloat(-2 * GameContext.ResolutionScale, 4 * GameContext.ResolutionScale);
        }
        
        // Calculate play logo position
        Vector2 playLogoPosition = new Vector2((GameContext.ReferenceResolution.X - _splashLogo.Width * GameContext.ResolutionScale) / 2.0f - 6*GameContext.ResolutionScale, (int)playLogoOffset + 576*GameContext.ResolutionScale + ((1.0f-explosionOffset) * 900*GameContext.ResolutionScale) );

        // Draw play logo
        DrawingManager.DrawOnHudLayer(
            new DrawRequest(_splashLogo, playLogoPosition, true, null, 0, new Vector2(GameContext.ResolutionScale), Vector2.Zero, false, new Color(255, 255, 255) * _fadeOffset, false, false, null),
                            1, DrawingBlendingType.AlphaBlend);

        // Draw background streaks
        DrawingManager.DrawOnHudLayer(_streak, new Vector2(0,
            (int)playLogoOffset + GetScreenManager().GetGraphicsDevice().Viewport.Height - _streak.Height * GameContext.ResolutionScale),
            null,
            new Color(255, 255, 255) * (Math.Max(Math.Min(_streakOffset,1.0f),0.0f)), 
            0f, Vector2.Zero, GameContext.ResolutionScale, SpriteEffects.None, 0.0f,1);
        
        // Calculate title position
        Vector2 titlePosition = new Vector2((GameContext.ReferenceResolution.X - _btwImage.Width * GameContext.ResolutionScale) / 2.0f,
                              (int)playLogoOffset + 418 * GameContext.ResolutionScale - ((1.0f - explosionOffset) * 1200 * GameContext.ResolutionScale));

        // Draw title
        DrawingManager.DrawOnHudLayer(_btwImage, titlePosition,null,
                              new Color(255, 255, 255) * _fadeOffset, 0.0f,
                              Vector2.Zero , GameContext.ResolutionScale, SpriteEffects.None, 0.0f,1);
    }

    /// <summary>
    /// Transition to the title screen from the splash screen
    /// </summary>
    private void transitionToTitle()
    {
        // Get bloom effect
        BloomEffect bloomEffect = (BloomEffect)DrawingManager.EmbeddedFloodedEffects[1];
        
        // Apply bloom effect animation using PostProcessAnimation
        PostProcessAnimation itemEffect = new PostProcessAnimation(bloomEffect);
        // The bloom animation goes on the same layer as the splash HUD drawings.
        itemEffect.Layer = 1;
        itemEffect.Name = StringTable.ResolveString(488859476);
        SceneManager.ActiveScene.RegisterSceneItem(itemEffect);

        // The title screen is added before this screen exits.
        GetScreenManager().AddScreen(new TitleScreen());
        ExitScreen();
    }

    /// <summary>
    /// Runs the base LoadContent on the loader thread, after all textures are assigned.
    /// </summary>
    private void FinishLoading()
    {
        base.LoadContent();
    }
    
    private void LoadSplashContent()
    {
        SceneItem sceneItem;
            
        // Check for already existing effect and remove it
        if (SceneManager.ActiveScene.GetSceneItem(StringTable.ResolveString(488859476)) != null)
        {
            // A bloom item left by an earlier splash is removed first, so the item registered
            // later under the same name is the only one.
            sceneItem = SceneManager.ActiveScene.GetSceneItem(StringTable.ResolveString(488859476));
            SceneManager.ActiveScene.SceneItems.Remove(sceneItem);
        }
        // Get content manager
        ContentManager content = GetScreenManager().GetContent();
        
        // Load splash screen resources
        SceneManager.ParticleEffectManager.RegisterParticleEffect(0, IntroSmokeSide.IntroSmokeLeft.ToString(), 1);
        SceneManager.ParticleEffectManager.RegisterParticleEffect(1, IntroSmokeSide.IntroSmokeRight.ToString(), 1);
        _btwImage = content.Load<Texture2D>(StringTable.ResolveString(488859977));
        _splashLogo = content.Load<Texture2D>(StringTable.ResolveString(488860009));
        _streak = content.Load<Texture2D>(StringTable.ResolveString(488860034));
        
        FinishLoading();

    }
}
