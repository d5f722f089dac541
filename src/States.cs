/*
 * Two screen types are here: a popup message box and the component that runs every screen. The
 * message box draws a title and message, or a large image, over a dimmed screen. It fires its
 * accept or cancel handlers and then exits. The component loads the shared fonts, textures,
 * particle template and tile material, and keeps a bottom-to-top list of screens plus one separate
 * background screen. Each frame it updates that list from the top down, passing focus and cover
 * flags. It then draws the background and the list from the bottom up into the main render target
 * and copies that to the back buffer.
 */
#region Using Statements
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.SceneItems.TileGridClasses;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Serialization;
using System.Collections.Generic;
using FloodedData;
#endregion

#region Generic Game States

/// <summary>
/// Generic message box, usually used to give the player information or ask
/// a Yes or No question.
/// </summary>
public sealed class MessageBoxScreen : GameScreen
{
    /// <summary>
    /// The main body of the message to display.
    /// </summary>
    string message;
    /// <summary>
    /// Drawn only when not empty; its measured height also sets where the message body starts.
    /// </summary>
    string messageTitle;

    /// <summary>
    /// Panel texture drawn centred in the viewport; its top-left corner is also the origin from
    /// which the button positions are offset.
    /// </summary>
    Texture2D nullImage;

    /// <summary>
    /// Measured once at load with the scales in effect then, and used only for layout; a later
    /// shrink of the message scale in Draw does not update these sizes.
    /// </summary>
    Vector2 messageSize;
    Vector2 messageTitleSize;

    /// <summary>
    /// Copied from camera slot 4 at load time; all centring in this class is relative to it, not to
    /// the graphics device viewport.
    /// </summary>
    Vector2 viewPortSize;
    /// <summary>
    /// Top-left draw positions set by LoadContentThread; they stay at zero until that thread has
    /// run.
    /// </summary>
    Vector2 locationBeforeTitle = Vector2.Zero;
    Vector2 locationBeforeMessage = Vector2.Zero;

    /// <summary>
    /// When true, Draw shows bigImage in place of the title and message and draws no buttons, but
    /// HandleInput still accepts and cancels as usual.
    /// </summary>
    private bool isBigImageConfirmationBox;
    private Texture2D bigImage;

    /// <summary>
    /// -1 means input from any controller is accepted; any other value is cast to PlayerIndex and
    /// only that controller is read.
    /// </summary>
    int playerIndex;

    /// <summary>
    /// Applied to both button textures; the button labels are drawn at scale 1.
    /// </summary>
    float buttonScale = 0.7f;

    /// <summary>
    /// Button centres recorded on each Draw from the same offsets used to draw them.
    /// </summary>
    Vector2 okButtonPosition;
    Vector2 cancelButtonPosition;

    /// <summary>
    /// Multicast handler lists changed only through the Add/Remove methods; whether Accepted is
    /// null also decides whether Draw shows the Confirm button.
    /// </summary>
    EventHandler<PlayerIndexEventArgs> Accepted;
    EventHandler<PlayerIndexEventArgs> Cancelled;

    /// <summary>
    /// The message scale is per instance and can shrink in Draw, while the title scale is static
    /// and shared by every box.
    /// </summary>
    float adjustableMessageScale = 0.6f;
    static float adjustableTitleScale = 0.9f;

    /// <summary>
    /// Every "&lt;&gt;" in the message becomes "|". The box is marked as a popup, so the manager
    /// does not mark screens beneath it as covered. Fade-in and fade-out each last 0.5 s.
    /// </summary>
    public MessageBoxScreen( string messageTitle, string message)
    {
        this.message = message.Replace("<>", "|");
        this.messageTitle = messageTitle;
        playerIndex = -1;
        
        SetPopup(true);

        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
    }

    /// <summary>
    /// Restricts input to one controller; the index is stored as an int and cast to PlayerIndex
    /// when input is read.
    /// </summary>
    public MessageBoxScreen(string messageTitle, string message, int playerIndex)
        : this(messageTitle, message)
    {
        this.playerIndex = playerIndex;
    }

    // We take an extended constructor to provide if the box will be an image box or not
    public MessageBoxScreen(string messageTitle, string message, int playerIndex, bool isBigImageConfirmationBox)
        : this(messageTitle, message, playerIndex)
    {
        // Only the flag is stored here; the image itself is loaded in LoadContentThread.
        this.isBigImageConfirmationBox = isBigImageConfirmationBox;
    }

    /// <summary>
    /// Adds a handler called when the user accepts the message box.
    /// </summary>
    public void AddAccepted(EventHandler<PlayerIndexEventArgs> handle)
    {
        // This is a lock-free add. It reads the current list and builds a combined copy. It stores
        // the copy only if the field still holds the value it read. If another thread changed
        // Accepted in between, CompareExchange returns that newer value, and the loop retries from
        // it. That way no concurrent addition is lost.
        EventHandler<PlayerIndexEventArgs> handler = Accepted;
        EventHandler<PlayerIndexEventArgs> exchangedHandler;

        do
        {
            exchangedHandler = handler;
            EventHandler<PlayerIndexEventArgs> newHandler = (EventHandler<PlayerIndexEventArgs>)Delegate.Combine(exchangedHandler, handle);

            handler = Interlocked.CompareExchange<EventHandler<PlayerIndexEventArgs>>(ref Accepted, newHandler, exchangedHandler);
        }
        while (handler != exchangedHandler);
        
    }
    /// <summary>
    /// This is the same compare-and-swap retry as AddAccepted, using Delegate.Remove. Removing a
    /// handler that is not in the list leaves it unchanged, and removing the last handler sets
    /// Accepted to null.
    /// </summary>
    public void RemoveAccepted(EventHandler<PlayerIndexEventArgs> handle)
    {
        EventHandler<PlayerIndexEventArgs> handler = Accepted;
        EventHandler<PlayerIndexEventArgs> exchangedHandler;

        do
        {
            exchangedHandler = handler;
            EventHandler<PlayerIndexEventArgs> newHandler = (EventHandler<PlayerIndexEventArgs>)Delegate.Remove(exchangedHandler, handle);

            handler = Interlocked.CompareExchange<EventHandler<PlayerIndexEventArgs>>(ref Accepted, newHandler, exchangedHandler);
        }
        while (handler != exchangedHandler);

    }

    /// <summary>
    /// Adds a handler called when the user cancels the message box.
    /// </summary>
    public void AddCancelled(EventHandler<PlayerIndexEventArgs> handle)
    {
        // Same retry loop as AddAccepted, applied to the Cancelled list.
        EventHandler<PlayerIndexEventArgs> handler = Cancelled;
        EventHandler<PlayerIndexEventArgs> exchangedHandler;

        do
        {
            exchangedHandler = handler;
            EventHandler<PlayerIndexEventArgs> newHandler = (EventHandler<PlayerIndexEventArgs>)Delegate.Combine(exchangedHandler, handle);

            handler = Interlocked.CompareExchange<EventHandler<PlayerIndexEventArgs>>(ref Cancelled, newHandler, exchangedHandler);
        }
        while (handler != exchangedHandler);

    }
    /// <summary>
    /// Same retry loop as RemoveAccepted, applied to the Cancelled list; emptying it leaves
    /// Cancelled null.
    /// </summary>
    public void RemoveCancelled(EventHandler<PlayerIndexEventArgs> handle)
    {
        EventHandler<PlayerIndexEventArgs> handler = Cancelled;
        EventHandler<PlayerIndexEventArgs> exchangedHandler;

        do
        {
            exchangedHandler = handler;
            EventHandler<PlayerIndexEventArgs> newHandler = (EventHandler<PlayerIndexEventArgs>)Delegate.Remove(exchangedHandler, handle);

            handler = Interlocked.CompareExchange<EventHandler<PlayerIndexEventArgs>>(ref Cancelled, newHandler, exchangedHandler);
        }
        while (handler != exchangedHandler);

    }

    /// <summary>
    /// Returns at once; loading and layout run on a new thread, which calls base.LoadContent
    /// through FinishLoading only after every field Draw reads has been set.
    /// </summary>
    public override void LoadContent()
    {
        new Thread(LoadContentThread).Start();
    }

    /// <summary>
    /// Only the references are dropped; the textures come from the shared content manager, which
    /// unloads them in its own UnloadContent.
    /// </summary>
    public override void UnloadContent()
    {
        nullImage = null;
        bigImage = null;
        
        base.UnloadContent();
    }

    /// <summary>
    /// Both actions are read each frame, but accept is checked first, so pressing both in the same
    /// frame counts as accept. Handlers run before ExitScreen, so they still see the box while it
    /// is on the stack.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        bool acceptTheAction = false;
        bool cancelTheAction = false;

        
        if (playerIndex >= 0)
        {
            if (input.NextAccepted((PlayerIndex)playerIndex))
            {
                acceptTheAction = true;
            }

            if (input.NextCancel((PlayerIndex)playerIndex))
            {
                cancelTheAction = true;
            }
        }
        else
        {
            if (input.NextAccepted())
            {
                acceptTheAction = true;
            }
            
            if (input.NextCancel())
            {
                cancelTheAction = true;
            }
        }

        // A box with no handler for the chosen action still exits; the handler list only adds a
        // callback.
        if (acceptTheAction)
        {
            if (Accepted != null)
            {
                Accepted(this, new PlayerIndexEventArgs((PlayerIndex)playerIndex));
            }

            ExitScreen();
        }
        else if (cancelTheAction)
        {
            if (Cancelled != null)
            {
                Cancelled(this, new PlayerIndexEventArgs((PlayerIndex)playerIndex));
            }

            ExitScreen();
        }
    }

    /// <summary>
    /// The screen is darkened to 0.9 of the transition alpha, and the panel is centred. Example:
    /// with a 1280x720 viewport and an 800x400 panel, the panel's corner is at ((1280-800)/2,
    /// (720-400)/2) = (240, 160).
    /// </summary>
    public override void Draw(float dt)
    {
        GetScreenManager().DrawFade(TransitionAlpha() * 0.9f, 1);
        Color color = new Color(255, 255, 255) * TransitionAlpha();
        
        DrawingManager.DrawOnHudLayer(nullImage, 
            new Vector2(((viewPortSize.X - nullImage.Width) / 2f),
            (viewPortSize.Y - nullImage.Height) / 2f),
            color, 1);

        // The origin is the image's horizontal centre at 90% of its height, placed 0.35 heights
        // below the viewport centre. So the image spans from 0.55 heights above the centre to 0.45
        // heights below it.
        if (isBigImageConfirmationBox)
        {
            DrawingManager.DrawOnHudLayer(bigImage,
                new Vector2(viewPortSize.X / 2f,
                    (viewPortSize.Y / 2f + (bigImage.Height * 0.35f))),
                null, color, 0f, 
                new Vector2(bigImage.Width * .5f, bigImage.Height * .9f),
                1f, 
                SpriteEffects.None, 0f, 1);
        }
        else
        {
            if(messageTitle.Length > 0)
            {
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), messageTitle, locationBeforeTitle,
                    color, 0f, Vector2.Zero, adjustableTitleScale, SpriteEffects.None, 0f, 1);
            }

            if (GetScreenManager().GetMainFont().MeasureString(this.message).Y * adjustableMessageScale > 270)
            {
                // adjustableMessageScale belongs to this box, so a shrink made here stays with this
                // message. Example: a message 600 high at scale 0.6 would draw 360, over the 270
                // limit, so the scale becomes 270 / 600 = 0.45 and it draws exactly 270 high.
                adjustableMessageScale = 270 / GetScreenManager().GetMainFont().MeasureString(this.message).Y;
            }

            if (this.message.Length > 0)
            {
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), this.message, locationBeforeMessage,
                    color, 0f, Vector2.Zero, adjustableMessageScale, SpriteEffects.None, 0f, 1);
            }
        }

        // The buttons are placed from the panel corner. The confirm centre is at +100,+310, and
        // its label is 43 right and 3 up, left-aligned and vertically centred. The cancel button
        // sits 350 to the right at the same height. Example: corner (240,160) gives confirm
        // (340,470), label (383,467), cancel (733,470), label (776,467).
        if (!isBigImageConfirmationBox)
        {
            Vector2 buttonPosition = new Vector2(((viewPortSize.X - nullImage.Width) / 2f),
                (viewPortSize.Y - nullImage.Height) / 2f);
            if (Accepted != null)
            {
                buttonPosition.X += 100;
                buttonPosition.Y += 310;

                //Confirm Button
                okButtonPosition = buttonPosition;
                DrawingManager.DrawOnHudLayer(GetScreenManager().AcceptButtonTexture,
                    buttonPosition,
                    null, color, 0, new Vector2(GetScreenManager().AcceptButtonTexture.Width * 0.5f,
                    GetScreenManager().AcceptButtonTexture.Height * 0.5f),
                    buttonScale,
                    SpriteEffects.None, 0, 1);

                buttonPosition.X += 43;
                buttonPosition.Y -= 3;
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(),
                    "Confirm",
                    buttonPosition,
                    color, 0, new Vector2(0, GetScreenManager().GetMainFont().MeasureString("Confirm").Y * 0.5f),
                    1, SpriteEffects.None, 0, 1);
            }
            else
            {
                // The same offsets are applied with no confirm drawn, so Cancel lands in the same
                // place whether or not an accept handler exists.
                buttonPosition.X += 100;
                buttonPosition.Y += 310;

                buttonPosition.X += 43;
                buttonPosition.Y -= 3;
            }

            buttonPosition.X += 350;
            buttonPosition.Y += 3;
            //cancelButton location
            cancelButtonPosition = buttonPosition;

            //Cancel Button
            DrawingManager.DrawOnHudLayer(GetScreenManager().CancelButtonTexture,
                buttonPosition,
                null, color, 0, new Vector2(GetScreenManager().CancelButtonTexture.Width * 0.5f,
                GetScreenManager().CancelButtonTexture.Height * 0.5f),
                buttonScale,
                SpriteEffects.None, 0, 1);

            buttonPosition.X += 43;
            buttonPosition.Y -= 3;
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(),
                "Cancel",
                buttonPosition,
                color, 0, new Vector2(0, GetScreenManager().GetMainFont().MeasureString("Cancel").Y * 0.5f),
                1, SpriteEffects.None, 0, 1);
        }
    }
    
    /// <summary>
    /// Runs on the loading thread as its last step, so base.LoadContent follows all field setup.
    /// </summary>
    private void FinishLoading()
    {
        base.LoadContent();
    }

    /// <summary>
    /// Loads the panel, measures the text and lays it out. Example: in a 1280x720 viewport, a
    /// 200x40 title and 600x100 message put the title at (540, 340-140) = (540,200). The message
    /// goes to (340, 340-140+45) = (340,245), 5 px below the title's bottom edge.
    /// </summary>
    void LoadContentThread()
    {
        //Load Images
        nullImage = GetScreenManager().GetContent().Load<Texture2D>("NullMessageBox");
        viewPortSize = new Vector2(DrawingManager.Cameras[4].ViewPortSize.X,
            DrawingManager.Cameras[4].ViewPortSize.Y);

        messageSize = (GetScreenManager().GetMainFont().MeasureString(this.message) * adjustableMessageScale);
        messageTitleSize = (GetScreenManager().GetMainFont().MeasureString(this.messageTitle) * adjustableTitleScale);

        // With an empty message the title alone is centred, and locationBeforeMessage stays zero;
        // Draw skips the empty message anyway.
        if (this.message.Length < 1)
        {
            locationBeforeTitle = (viewPortSize - messageTitleSize) / 2;
        }
        else
        {
            locationBeforeTitle = (viewPortSize - messageTitleSize) / 2 - new Vector2(0, 140);
            locationBeforeMessage = (viewPortSize - new Vector2(messageSize.X, messageTitleSize.Y)) / 2
                - new Vector2(0, 140) + new Vector2(0,messageTitleSize.Y + 5);
        }

        // The big image is loaded only for image boxes; the title position is lowered by 40% of
        // the image height.
        if (isBigImageConfirmationBox)
        {
            bigImage = GetScreenManager().GetContent().Load<Texture2D>("BigScoreObtainedMessageBox");

            locationBeforeTitle.Y += this.bigImage.Height * .4f;
        }
        
        FinishLoading();
    }
}

/// <summary>
/// Manages the game's screens and the content they share.
/// </summary>
public sealed class Features : DrawableGameComponent
{
    /// <summary>
    /// Looked up in the constructor, which throws if it is absent; later calls check it again
    /// before loading or unloading screen content.
    /// </summary>
    IGraphicsDeviceService graphicsDeviceService;

    /// <summary>
    /// Running sum of elapsed seconds from Update.
    /// </summary>
    float totalTime;

    ContentManager content;

    SpriteBatch m_spriteBatch;
    SpriteFont debugFont;
    SpriteFont bigFont;

    public Texture2D BackgroundImage;
    public Texture2D CancelButtonTexture;
    public Texture2D AcceptButtonTexture;
    public Texture2D CursorTexture;
    public Texture2D HighlightTexture;

    /// <summary>
    /// True only while UserSignedOut is exiting screens and pushing the title screen, so
    /// IsSignedOut reads true only to code run inside that call.
    /// </summary>
    bool signedInGamerChanged;

    public Camera MainCamera;

    /// <summary>
    /// At most one GameplayScreen2, kept outside the list; it is updated and drawn before the list
    /// screens, and replaced when another is added.
    /// </summary>
    GameplayScreen2 backgroundScreen;

    /// <summary>
    /// Kept in a field so the same delegate instance can be unsubscribed in UnloadContent.
    /// </summary>
    private EventHandler<SignedOutEventArgs> UserHasSignedOut;

    /// <summary>
    /// Static and set at the end of LoadContent; until then AddScreen does not load screens, and
    /// LoadContent loads those left unloaded.
    /// </summary>
    public static bool ContentLoaded;

    /// <summary>
    /// The master list is bottom-to-top; the two scratch lists are cleared and refilled each frame
    /// so screens may add or remove others while being updated or drawn.
    /// </summary>
    List<GameScreen> screens = new List<GameScreen>();
    List<GameScreen> screensToUpdate = new List<GameScreen>();
    List<GameScreen> screensToDraw = new List<GameScreen>();

    InputState input = new InputState();

    /// <summary>
    /// Sets up a camera at the reference resolution in slot 4, centred on the active camera's
    /// screen centre. The message box reads that slot's viewport for its layout. This runs before
    /// DrawingManager.Intialize, and an empty FloodedScene becomes the active scene.
    /// </summary>
    public Features(Game game)
        : base(game)
    {
        content = new ContentManager(game.Services, "Content");

        graphicsDeviceService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
        if (graphicsDeviceService == null)
        {
            throw new InvalidOperationException("No Graphics Device Service");
        }

        // Main initialize
        FloodedScene scene = new FloodedScene();

        MainCamera = new Camera();
        MainCamera.Enabled = true;
        MainCamera.ViewPortSize = GameContext.ReferenceResolution;
        DrawingManager.Cameras[4] = MainCamera;
        DrawingManager.Cameras[4].Position = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        DrawingManager.Cameras[4].Update(0);

        DrawingManager.Intialize(); // Gotta call this so it doesn't crash
        SceneManager.ActiveScene = scene;
        AudioManager.ApplyVolume(SoundCategory.SFX);
        UserHasSignedOut = new EventHandler<SignedOutEventArgs>(UserSignedOut);
    }

    public InputState GetInput()
    {
        return this.input;
    }

    public Game GetGame()
    {
        return this.Game;
    }
    public GraphicsDevice GetGraphicsDevice()
    {
        return this.GraphicsDevice;
    }

    public float GetTotalTime()
    {
        return this.totalTime;
    }

    public ContentManager GetContent()
    {
        return this.content;
    }
    public SpriteBatch GetSpriteBatch()
    {
        return this.m_spriteBatch;
    }

    public SpriteFont GetMainFont()
    {
        return this.debugFont;
    }

    public SpriteFont GetSecondaryFont()
    {
        return this.bigFont;
    }
    
    public bool IsSignedOut()
    {
        return signedInGamerChanged;
    }

    /// <summary>
    /// Loads graphics content for the game.
    /// </summary>
    protected override void LoadContent()
    {
        // The sprite batch and drawing manager come first, then fonts and textures. The particle
        // template, material and embedded scene follow, then the UI textures and menu content.
        // Screens waiting for content are loaded only after all of these are ready.
        m_spriteBatch = new SpriteBatch(GetGraphicsDevice());
        DrawingManager.LoadContent(GetGraphicsDevice(), true, false, false);

        BackgroundImage = content.Load<Texture2D>("MainBackgroundImage");
        debugFont = content.Load<SpriteFont>("DebugFont");
        bigFont = content.Load<SpriteFont>("BigFont");

        //Quick flooded rending engine initialization
        if (SceneManager.ParticleEffectManager == null)
        {
            // The particle effect manager is created only once and survives later content reloads.
            SceneManager.ParticleEffectManager = new ParticleEffectManager(GetContent(), GetGraphicsDevice());
        }
        // The template scene is deserialized into the active scene, and its "Debris" item is cast
        // to ParticleEffect; a missing or different item throws here.
        SceneSerializer.DeSerializeScene("DebrisParticleEffectTemplateOnlyOne", SceneManager.ActiveScene);

        ParticleEffect debrisEffect = (ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("Debris");
        debrisEffect.LoadMaterials(content);

        // The tile material is built once and kept in GameContext. Each tile takes its rectangle
        // and animation data from the loaded tile set, and its index i becomes its tile index.
        // Animated tiles are also registered with the active scene.
        if (GameContext.SurfaceMaterial == null)
        {
            Material mat = new Material();
            mat.Texture = GetContent().Load<Texture2D>(Path.Combine(StringTable.ResolveString(488860651),
                "SpriteSheet.png"));
            TileSet tileSet = GetContent().Load<TileSet>(Path.Combine(StringTable.ResolveString(488860651), "SpriteSheet"));
            mat.Name = tileSet.MaterialName;

            for (int i = 0; i < tileSet.Tiles.Count; i++)
            {
                MaterialTile newTile = new MaterialTile();
                newTile.AnimationProperties = tileSet.Tiles[i].AnimationProperties;
                newTile.TileName = tileSet.Tiles[i].TileName;
                newTile.Initialize(mat, new Rectangle(tileSet.Tiles[i].X, tileSet.Tiles[i].Y,
                    tileSet.Tiles[i].W, tileSet.Tiles[i].H), i);
                if (newTile.IsAnimated)
                {
                    SceneManager.ActiveScene.AnimatedTiles.Add(newTile);
                }
                mat.Tiles.Add(newTile);
            }
            GameContext.SurfaceMaterial = mat;
        }

        SceneManager.LoadEmbedded(content, StringTable.ResolveString(488860209));

        CancelButtonTexture = content.Load<Texture2D>("buttonCancel");
        AcceptButtonTexture = content.Load<Texture2D>("buttonConfirm");
        CursorTexture = content.Load<Texture2D>(StringTable.ResolveString(488860310));
        HighlightTexture = content.Load<Texture2D>(StringTable.ResolveString(488860332));

        //end of load content

        MenuScreen.LoadEntryContent(content);
        // Set before the loop, so screens loaded here and any they add during loading go through
        // the normal AddScreen path.
        ContentLoaded = true;
        foreach (GameScreen screen in screens)
        {
            if (!screen.IsLoaded)
            {
                screen.LoadContent();
            }
        }

        // Global physics solver settings: diagnostics off, 5 velocity and 3 position iterations
        // per step.
        FarseerPhysics.Settings.EnableDiagnostics = false;
        FarseerPhysics.Settings.VelocityIterations = 5;
        FarseerPhysics.Settings.PositionIterations = 3;
        
        // Subscribed last; UnloadContent removes the same handler first, so a sign-out cannot
        // arrive while content is being released.
        SignedInGamer.SignedOut += UserHasSignedOut;
    }

    /// <summary>
    /// Unloads graphics content for the game.
    /// </summary>
    protected override void UnloadContent()
    {
        // Unsubscribes before content is released. The Debris template's materials are then
        // unloaded, and every screen, including the background one, is told to unload.
        SignedInGamer.SignedOut -= UserHasSignedOut;
        content.Unload();

        ParticleEffect tempEffect =
            (ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("Debris");
        tempEffect.UnloadMaterials();

        debugFont = null;
        bigFont = null;
        BackgroundImage = null;
        CancelButtonTexture = null;
        AcceptButtonTexture = null;
        CursorTexture = null;
        HighlightTexture = null;
        MenuScreen.UnloadEntryContent();

        foreach (GameScreen screen in screens)
        {
            screen.UnloadContent();
        }

        if (backgroundScreen != null)
        {
            backgroundScreen.UnloadContent();
        }
    }

    #region Update and Draw

    /// <summary>
    /// Updates the input state and then the background screen. It then walks a copy of the list
    /// from top to bottom. Only the first screen that is transitioning on or active gets
    /// HandleInput, and every screen below a non-popup one is told it is covered.
    /// </summary>
    public override void Update(GameTime gameTime)
    {
        // Read the keyboard and gamepad.
        float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        totalTime += dt;
        GameContext.IsSignedInOnline = GameContext.IsPlayerSignedInToLive(GameContext.ActivePlayerIndex);
        input.Update(dt);
        if (backgroundScreen != null && backgroundScreen.IsLoaded)
        {
            // The background screen lives outside the stack and is updated first, every frame, told
            // it is unfocused and covered, so it never gets HandleInput from this loop.
            backgroundScreen.Update(dt, true, true);
        }
        // Make a copy of the master screen list, to avoid confusion if
        // the process of updating one screen adds or removes others.
        screensToUpdate.Clear();

        foreach (GameScreen screen in screens)
        {
            screensToUpdate.Add(screen);
        }

        // Starts true when the game window is inactive, so no screen receives input that frame.
        bool otherScreenHasFocus = !GetGame().IsActive;
        bool coveredByOtherScreen = false;
        // Loop as long as there are screens waiting to be updated.
        while (screensToUpdate.Count > 0)
        {
            // Pop the topmost screen off the waiting list.
            GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

            // Example: with list [A, B, C], C is taken first. If C is active it handles input; if
            // C is also a popup, B is not covered but still gets no input.
            screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

            // Update the screen.
            if (screen.IsLoaded)
            {
                screen.Update(dt, otherScreenHasFocus, coveredByOtherScreen);
            }
            // Unloaded screens are skipped for Update and input, but an active unloaded screen
            // still takes focus and can cover the screens below it.
            if (screen.GetCurrentState() == GameState.TransitionOn || screen.GetCurrentState() == GameState.Active)
            {
                // If this is the first active screen we came across,
                // give it a chance to handle input.
                if (!otherScreenHasFocus)
                {
                    if (screen.IsLoaded)
                    {
                        screen.HandleInput(input);
                    }
                    otherScreenHasFocus = true;
                }
                // If this is an active non-popup, inform any subsequent
                // screens that they are covered by it.
                if (!screen.IsPopup())
                    coveredByOtherScreen = true;
            }
        }
        // Runs after all screen updates, every frame.
        FloodedCore.UpdateIceCream(dt);

        // While in trial mode, MaxFrameRate counts down seconds. Example: with 0.01 left and dt
        // 0.0167 it reaches -0.0067 and one quit screen is added. On later frames the value is no
        // longer above zero, so it is not added again.
        if (GameContext.IsTrialMode && GameContext.MaxFrameRate > 0f)
        {
            GameContext.MaxFrameRate -= dt;
            if (GameContext.MaxFrameRate <= 0f)
            {
                AddLoadingScreen();
            }
        }
    }

    /// <summary>
    /// Everything is drawn into the main render target, in this order: the scene, the background
    /// screen, the visible list screens bottom to top, and then a PreRender pass. The result is
    /// rendered and copied opaquely to the back buffer.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Main);
        float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

        FloodedCore.DrawIceCreamScene(GetGraphicsDevice(), dt, SceneManager.ActiveScene);

        if (backgroundScreen != null && backgroundScreen.IsLoaded)
        {
            // The background is drawn before the stack so every screen in the list draws over it; the
            // list is drawn in order, bottom screen first.
            backgroundScreen.Draw(dt);
        }

        screensToDraw.Clear();

        foreach (GameScreen screen in screens)
        {
            screensToDraw.Add(screen);
        }

        foreach (GameScreen screen in screensToDraw)
        {
            if (screen.GetCurrentState() != GameState.Hidden)
            {
                if (screen.IsLoaded)
                {
                    screen.Draw(dt);
                }
                else
                {
                    // Non-hidden screens that have not finished loading get only their debug
                    // overlay.
                    screen.DrawDebugOverlay(dt);
                }
            }
        }

        // PreRender runs in a second pass after every screen's Draw, and only for loaded,
        // non-hidden screens.
        foreach (GameScreen screen in screensToDraw)
        {
            if (screen.GetCurrentState() != GameState.Hidden && screen.IsLoaded)
            {
                screen.PreRender(dt);
            }
        }

        // Clears the device and sets IgnoreClearBeforeRendering before RenderIceCream, then
        // switches to the back buffer and resolves the main target so it can be drawn as a
        // texture.
        GetGraphicsDevice().Clear(Color.Black);
        DrawingManager.IgnoreClearBeforeRendering = true;

        FloodedCore.RenderIceCream();
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.BackBuffer);
        DrawingManager.RenderTargetManager.ResolveToTexture(RenderTargetInstance.Main);
        m_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
        m_spriteBatch.Draw(DrawingManager.RenderTargetManager.GetTexture(RenderTargetInstance.Main), Vector2.Zero, Color.White);
        m_spriteBatch.End();
    }

    #endregion

    /// <summary>
    /// Pushes a QuitScreen onto the top of the list.
    /// </summary>
    public void AddLoadingScreen()
    {
        QuitScreen quitScreen = new QuitScreen();
        quitScreen.SetScreenManager(this);
        AddScreen(quitScreen);
    }

    /// <summary>
    /// Sets the manager if the screen has none. It loads content only once ContentLoaded is true;
    /// otherwise LoadContent picks the screen up later. A GameplayScreen2 replaces the background
    /// screen instead of joining the list.
    /// </summary>
    public void AddScreen(GameScreen screen)
    {
        if (screen.GetScreenManager() == null)
        {
            screen.SetScreenManager(this);
        }

        // If we have a graphics device, tell the screen to load content.
        if (graphicsDeviceService != null && graphicsDeviceService.GraphicsDevice != null
            && !screen.IsLoaded && ContentLoaded)
        {
            screen.LoadContent();
        }

        if (screen is GameplayScreen2)
        {
            backgroundScreen = (GameplayScreen2)screen;
            return;
        }

        screens.Add(screen);
    }

    /// <summary>
    /// Puts the screen at the bottom of the list. Unlike AddScreen, it loads even before
    /// ContentLoaded and treats GameplayScreen2 as an ordinary list screen.
    /// </summary>
    public void InsertScreen(GameScreen screen)
    {
        if (screen.GetScreenManager() == null)
        {
            screen.SetScreenManager(this);
        }

        if (graphicsDeviceService != null && graphicsDeviceService.GraphicsDevice != null && !screen.IsLoaded)
        {
            screen.LoadContent();
        }

        screens.Insert(0, screen);
    }

    public void RemoveScreen(GameScreen screen)
    {
        RemoveScreenWithUnload(screen, true);
    }

    /// <summary>
    /// Unloads the screen only when a graphics device exists. Removing it from screensToUpdate as
    /// well keeps a screen removed during Update from being updated later that frame.
    /// </summary>
    public void RemoveScreenWithUnload(GameScreen screen, bool unloadContent)
    {
        if (graphicsDeviceService != null && graphicsDeviceService.GraphicsDevice != null)
        {
            if (unloadContent)
            {
                screen.UnloadContent();
            }
        }

        if (screen is GameplayScreen2)
        {
            backgroundScreen = null;
            return;
        }

        screens.Remove(screen);
        screensToUpdate.Remove(screen);
    }

    public void ExitAllScreens()
    {
        ExitScreens(false);
    }

    /// <summary>
    /// Both paths call ExitScreen on every list screen and on the background screen. With
    /// removeScreens true, each screen that reports it is exiting is removed and unloaded at once,
    /// and the background reference is cleared.
    /// </summary>
    public void ExitScreens(bool removeScreens)
    {
        if (removeScreens)
        {
            // GetScreens returns an array copy, so RemoveScreen inside this loop does not change
            // the sequence being walked.
            foreach (GameScreen screen in GetScreens())
            {
                screen.ExitScreen();
                if (screen.GetIsExiting())
                {
                    RemoveScreen(screen);
                }
            }
            if (backgroundScreen != null)
            {
                backgroundScreen.ExitScreen();
                // backgroundScreen is read again after ExitScreen because RemoveScreen sets it to
                // null; it is cleared below either way.
                if (backgroundScreen != null && backgroundScreen.GetIsExiting())
                {
                    RemoveScreen(backgroundScreen);
                }
                backgroundScreen = null;
            }
        }
        else
        {
            foreach (GameScreen screen in GetScreens())
            {
                screen.ExitScreen();
            }
            if (backgroundScreen != null)
            {
                backgroundScreen.ExitScreen();
            }
        }
    }

    /// <summary>
    /// Returns a copy, so callers can change the list while iterating it.
    /// </summary>
    public GameScreen[] GetScreens()
    {
        return screens.ToArray();
    }
    public int GetScreenCount()
    {
        return screens.Count;
    }

    public bool ContainsScreenType(Type screenToCheck)
    {
        for (int i = 0; i < screens.Count; i++)
        {
            // Exact type match only; subclasses do not count, and the background screen is never
            // found here because it is not in the list.
            if (screens[i].GetType() == screenToCheck)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fills the whole device viewport with black scaled by alpha, on the drawing layer arrayIndex.
    /// </summary>
    public void DrawFade(float alphaTransparency, int arrayIndex)
    {
        Viewport viewport = GetGraphicsDevice().Viewport;
        DrawingManager.DrawFilledRectangle(arrayIndex, Vector2.Zero, new Vector2(viewport.Width, viewport.Height),
            new Color(0, 0, 0) * alphaTransparency, true, DrawingBlendingType.SubtractAlpha);
    }

    #region ShowMessageComposer

    /// <summary>
    /// Opens the compose-message guide only when the guide is closed and CanPlayerCommunicate
    /// allows it.
    /// </summary>
    public void ShowMessageComposer(PlayerIndex player, string message)
    {
        if (!Guide.IsVisible && CanPlayerCommunicate(player))
        {
            Guide.ShowComposeMessage(player, message, null);
        }
    }

    /// <summary>
    /// Returns false when no gamer is signed in for that index, when the gamer is not on Live, or
    /// when communication is blocked; otherwise it returns true.
    /// </summary>
    public bool CanPlayerCommunicate(PlayerIndex player)
    {
        bool canCommunicate = false;

        SignedInGamer gamer = Gamer.SignedInGamers[player];

        //Send a message
        if (gamer == null ||
            !gamer.IsSignedInToLive ||
            gamer.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
        {
            canCommunicate = false;
        }
        else
        {
            canCommunicate = true;
        }

        return canCommunicate;
    }
    #endregion

    #region Handle User Signing Out
    /// <summary>
    /// Reacts only when the active player signs out. It exits and removes all screens, including
    /// the background, then pushes a TitleScreen, with the sign-out flag raised for just that span.
    /// </summary>
    void UserSignedOut(object sender, SignedOutEventArgs e)
    {
        if (GameContext.ActivePlayerIndex == e.Gamer.PlayerIndex)
        {
            signedInGamerChanged = true;
            ExitScreens(true);
            AddScreen(new TitleScreen());
            signedInGamerChanged = false;
        }

    }

    #endregion
}

#endregion
