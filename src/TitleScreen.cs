using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using FloodedRenderEngine.Drawing;

/// <summary>
/// The first screen that appears on powerup does not contain a menu.
/// We still need a "press start" screen before presenting the game,
/// due to the current rules about with the XNA Framework requires
/// user input before starting certain features like displaying the
/// signin menu.
/// </summary>
sealed class TitleScreen : GameScreen
{
    #region Properties

    private Texture2D image;
    private Texture2D signInLogo;
    private Texture2D extraImage;

    /// <summary>Countdown before the game starts once a profile is loaded</summary>
    private float startDelay;
    /// <summary>Fade-in alpha of the title</summary>
    private float titleAlpha;
    /// <summary>Still waiting for a player to choose a profile</summary>
    private bool awaitingPlayer;
    private Vector2 imagePosition;
    private Rectangle effectBounds;
    /// <summary>Signing in or loading the profile</summary>
    private bool profileDataLoading;
    /// <summary>The signing in message has been shown</summary>
    private bool signingInShown;
    /// <summary>Player is attempting to sign in</summary>
    private bool attemptingSignIn;
    /// <summary>The storage device selector is open</summary>
    private bool isSelectorOpen;
    /// <summary>Has started exiting the screen</summary>
    private bool isExiting;
    private int pressedPlayer;
    private int newPlayer = -1;

    #endregion

    #region Initialization
    /// <summary>
    /// Constructor.
    /// </summary>
    public TitleScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(1.0));
        SetTransitionOffTime(TimeSpan.FromSeconds(1.0));

        // Seconds counted down after the profile loads before gameplay is started.
        startDelay = 2f;
        titleAlpha = 0f;
        awaitingPlayer = true;
        isExiting = false;
        
        imagePosition = new Vector2(GameContext.ReferenceResolution.X * 0.5f, GameContext.ReferenceResolution.Y * 0.5f);
        effectBounds = new Rectangle(0, 0, GameContext.ReferenceResolution.X, GameContext.ReferenceResolution.Y);

        SetPopup(true);
    }
    #endregion

    #region Load Content
    /// <summary>
    /// Load graphics content for the game screen.
    /// </summary>
    public override void LoadContent()
    {
        // Textures load on a worker thread; Draw uses image, so base.LoadContent runs only after
        // both are loaded.
        new Thread(LoadingThread).Start();
    }

    public override void UnloadContent()
    {
        image = null;
        signInLogo = null;
        extraImage = null;
        base.UnloadContent();
    }

    private void FinishLoading()
    {
        base.LoadContent();
    }

    /// <summary>
    /// Loads the title images away from the main thread, so the main thread
    /// can keep drawing while this thread is doing its job.
    /// </summary>
    private void LoadingThread()
    {
        ContentManager content = GetScreenManager().GetContent();
        image = content.Load<Texture2D>(@"Gui/BTWIntro");
        signInLogo = content.Load<Texture2D>(@"Gui/SignUpLogoAlpha");

        FinishLoading();
    }
    #endregion

    #region Update
    /// <summary>
    /// Updates the state of this screen based on profiles
    /// </summary>
    public override void Update(float elapsedTime,
                                 bool screenHasFocus, bool coveredByOtherScreen)
    {
        if (awaitingPlayer)
        {
            titleAlpha = Math.Min(titleAlpha + elapsedTime * 0.5f, 1f);
        }
        else
        {
            startDelay -= elapsedTime;
            
            // isExiting guards against queueing gameplay twice in the frames before ExitScreen
            // takes effect.
            if (startDelay < 0f && !GetIsExiting() && !isExiting)
            {
                preExitScreen();
            }
        }

        if (isExiting)
        {
            ExitScreen();
            isExiting = false;
        }
        
        // The storage selector opens only after the sign-in message has been drawn and the guide
        // is closed, since it cannot show while the guide is visible.
        if (awaitingPlayer && attemptingSignIn && signingInShown && !isSelectorOpen && !Guide.IsVisible)
        {
            try{
                // The user has indicated who they are trying to choose to play as,
                // now let them choose where the profile data is stored.
                attemptingSignIn = false;
                profileDataLoading = true;
                // The selector completes asynchronously in OnStorageDeviceSelected; if the call
                // throws, the loading state is dropped so the player can press again.
                StorageDevice.BeginShowSelector(OnStorageDeviceSelected, null);
                isSelectorOpen = true;
            }
            catch
            {
                profileDataLoading = false;
                newPlayer = -1;
            }
        }

        base.Update(elapsedTime, screenHasFocus, coveredByOtherScreen);
    }
    #endregion

    #region Handle Input
    /// <summary>
    /// Wait for a player to press a button, then sign them in.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        // Input is taken only until a player has been chosen.
        if (awaitingPlayer && newPlayer < 0)
        {
            pressedPlayer = -1;
            PlayerIndex player = PlayerIndex.One;
            if (input.IsNewButtonPress(Buttons.A, out player) ||
                input.IsNewButtonPress(Buttons.Start, out player) || input.IsNewKeyPress(Keys.A, out player) || input.IsNewKeyPress(Keys.Enter, out player))
            {
                pressedPlayer = (int)player;

                // Already signed-in players with a connected pad go straight to storage selection;
                // anyone else is shown the sign-in guide.
                if (Gamer.SignedInGamers[player] != null && GamePad.GetCapabilities(player).IsConnected)
                {
                    // Since this is all async we need to wait for the
                    // requests to come back.
                    if (!Guide.IsVisible)
                    {
                        newPlayer = pressedPlayer;
                        attemptingSignIn = true;
                        profileDataLoading = true;
                    }
                }
                else
                {
                    // Otherwise we need to show the sign in screen, this will let
                    // users select who is playing, and also add new users as needed.
                    if (!Guide.IsVisible)
                    {
                        Guide.ShowSignIn(1, false);
                    }
                }
            }

            base.HandleInput(input);
        }
    }
    #endregion

    #region Draw
    /// <summary>
    /// This is called when the screen should draw itself.
    /// </summary>
    public override void Draw(float elapsedTime)
    {
        float alpha;
        
        if (awaitingPlayer)
        {
            GetScreenManager().DrawFade(1f, 1);
            alpha = titleAlpha;
        } else
        {
            GetScreenManager().DrawFade(1f - TransitionAlpha(), 1);
            alpha = MathHelper.Clamp(titleAlpha * (1f - TransitionAlpha()), 0f, 1f);
        }

        Color col = new Color(1f, 1f, 1f) * alpha;
        
        DrawingManager.DrawOnHudLayer(
            image, imagePosition, null, col,
            0f, new Vector2(image.Width * 0.5f, image.Height * 0.5f),
            GameContext.ResolutionScale, SpriteEffects.None, 0f, 1);
        if (!profileDataLoading && !isExiting)
        {
            if(GameContext.IsPlayingOnWindows || GameContext.IsPlayingOnXbox){
                DrawingManager.DrawOnHudLayer(signInLogo,
                    new Vector2(GameContext.ReferenceResolution.X - (150 + signInLogo.Width) * GameContext.ResolutionScale, GameContext.ReferenceResolution.Y - (100 + signInLogo.Height) * GameContext.ResolutionScale), null,
                    col, 0f, Vector2.Zero, GameContext.ResolutionScale, SpriteEffects.None, 0f,
                    1);
            }
        }
        
        if(profileDataLoading || isExiting){
            // Set from Draw, so the storage selector in Update waits until this message has
            // appeared at least once.
            signingInShown = true;
            string text = "Signing In...";
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), text,
                new Vector2(GameContext.ReferenceResolution.X * 0.5f, GameContext.ReferenceResolution.Y - 300f * GameContext.ResolutionScale),
                new Color(1f, 1f, 1f) * (1f - TransitionAlpha()) * 0.3f, 0f,
                GetScreenManager().GetMainFont().MeasureString(text) * 0.5f, GameContext.ResolutionScale * 0.6f,
                SpriteEffects.None, 0f, 1);
        }
    }
    #endregion

    #region Async Guide Calls
    protected void OnStorageDeviceSelected(IAsyncResult result)
    {
        if (result.IsCompleted)
        {
            // Cleared before EndShowSelector; a cancelled selection resets newPlayer so another
            // button press can start over.
            isSelectorOpen = false;

            // We test to see if the player followed through with choosing
            // a storage device.
            StorageDevice device = StorageDevice.EndShowSelector(result);
            if (device != null)
            {
                // Set activePlayer properly
                GameContext.ActivePlayerIndex = (PlayerIndex)newPlayer;
                GameContext.Instance.LoadContent(GetScreenManager().GetContent(), device);

                // Make sure we load preferences for later purposes!
                AudioManager.LoadPreferences();

                // Leaving the waiting state starts the startDelay countdown in Update.
                awaitingPlayer = false;
                return;
            }

            profileDataLoading = false;
            newPlayer = -1;
        }
    }

    private void preExitScreen()
    {
        // Gameplay and HUD are queued before this screen exits, so there is no frame with no
        // screen.
        GetScreenManager().AddScreen(new GameplayScreen2());
        GetScreenManager().AddScreen(new HudScreen());
        GameplayScreen2.IsPaused = false;

        _ = GameContext.MessageTimer;

        isExiting = true;
    }

    #endregion
}
