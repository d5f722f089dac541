using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Dynamics;

/// <summary>
/// The main Game, This is the first thing that runs on the console when the game is started.
/// </summary>
public sealed class MainGame : Game
{
    #region Properties

    /// <summary>Main graphics controller manager</summary>
    private GraphicsDeviceManager graphics;
    /// <summary>The physics simulation</summary>
    public static World PhysicsWorld;
    private Features screenManager;

    #endregion

    #region Initialization

    /// <summary>
    /// Intial access to the game class is through here.  Set resolution and audio, create the
    /// components and the physics world.
    /// </summary>
    public MainGame()
    {
        graphics = new GraphicsDeviceManager(this);
        Content.RootDirectory = "Content";

        // Gamer services are added first; later screens read signed-in gamers and show the guide.
        Components.Add(new GamerServicesComponent(this));
        Components.Add(new GameContext(this));

        #region Set resolution and audio
        
        // Resolution is applied before the back buffer size is read from ScaledBackBufferSize.
        GameContext.ComputeScaledResolution(GameContext.ReferenceResolution.X, GameContext.ReferenceResolution.Y);
        graphics.PreferredBackBufferWidth = GameContext.ScaledBackBufferSize.X;
        graphics.PreferredBackBufferHeight = GameContext.ScaledBackBufferSize.Y;

        AudioManager.Initialize(this, StringTable.ResolveString(488861289));

        #endregion

        // When another application controls the music, this flag is set.
        if (!MediaPlayer.GameHasControl)
        {
            GameContext.IsMuted = true;
        }

        // Gravity points down the positive Y axis, matching screen coordinates.
        PhysicsWorld = new World(new Vector2(0, 20f));
        screenManager = new Features(this);
        Components.Add(screenManager);
    }

    /// <summary>
    /// Initialize supporting variables
    /// </summary>
    protected override void OnActivated(Object sender, EventArgs args)
    {
        // Trial state is read on every activation, so a purchase made while the game is in the
        // background is seen on return.
        GameContext.IsTrialMode = Guide.IsTrialMode;

        base.OnActivated(sender, args);
    }

    /// <summary>
    /// Load initial startup screen.
    /// </summary>
    protected override void Initialize()
    {
        screenManager.AddScreen(new SplashScreen());

        base.Initialize();
    }

    protected override void LoadContent()
    {
    }

    protected override void UnloadContent()
    {
    }

    #endregion

    #region Update Game
    
    protected override void Update(GameTime gameTime)
    {
        // The real update logic is in the screen manager component.
        base.Update(gameTime);
    }

    #endregion

    #region Draw Game
    
    protected override void Draw(GameTime gameTime)
    {
        base.Draw(gameTime);
    }

    #endregion
}
