// Drives a real MainGame frame by frame for the job tests: made as Program.Main makes it, advanced
// by MonoGame's own Game.Tick with a fixed 1/60 s step, and pressed through the controller stand-in.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

// One MainGame at a time, and much of the game's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal sealed class GameDriver : IDisposable
{
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private static readonly Assembly MonoGame = typeof(Game).Assembly;

    public readonly MainGame Game;
    public readonly Features Screens;
    public readonly string SaveDir;
    /// <summary>Set once MonoGame has run the game's exit (Game.Exiting raised).</summary>
    public bool Exited;
    private readonly object platform;
    private readonly MethodInfo pumpEvents;
    private bool ownsSaveDir;

    private GameDriver(string saveDir)
    {
        SaveDir = saveDir;
        Environment.SetEnvironmentVariable("SAVE_DIR", saveDir);
        ResetStatics();
        Game = new MainGame();
        VirtualController.Attach(Game);
        Game.Exiting += (s, e) => Exited = true;
        // Frames are stepped by the test, not paced by the screen: present without waiting for a refresh.
        ((GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager))).SynchronizeWithVerticalRetrace = false;
        Screens = Game.Components.OfType<Features>().Single();
        platform = Field(Game, "Platform");
        pumpEvents = platform.GetType().GetMethod("SdlRunLoop", Any);
        // What Game.Run does before its loop, without the loop: device, Initialize, LoadContent.
        Game.RunOneFrame();
        Frames(2);
    }

    /// <summary>A new game (splash screen on the stack) with a fresh, empty save folder unless one is given.</summary>
    public static GameDriver Start(string saveDir = null)
    {
        GameDriver driver = new GameDriver(saveDir ?? Directory.CreateTempSubdirectory("game-save-").FullName);
        driver.ownsSaveDir = saveDir == null;
        return driver;
    }

    /// <summary>Runs n frames of exactly 1/60 s each: SDL events, one Update, one Draw, queued UI-thread work.</summary>
    public void Frames(int n)
    {
        for (int i = 0; i < n && !Exited; i++)
        {
            pumpEvents.Invoke(platform, null);
            // Tick adds the real time since the last frame to what is owed; owing exactly one step makes it run one Update.
            object timer = Field(Game, "_gameTimer");
            Set(Game, "_previousTicks", ((System.Diagnostics.Stopwatch)timer).Elapsed.Ticks);
            Set(Game, "_accumulatedElapsedTime", Game.TargetElapsedTime);
            Game.Tick();
            // Screens load content on worker threads, which wait for the UI thread to make their textures.
            MonoGame.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", Any).Invoke(null, null);
        }
    }

    /// <summary>Runs frames until the condition holds (true) or the frame limit passes (false).</summary>
    public bool Until(Func<bool> condition, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition())
            {
                return true;
            }
            Frames(1);
        }
        return condition();
    }

    /// <summary>Holds the buttons down for `frames` frames, then lets go for two.</summary>
    public void Press(Buttons buttons, int frames = 2)
    {
        VirtualController.Pressed = buttons;
        Frames(frames);
        VirtualController.Pressed = 0;
        Frames(2);
    }

    public GameScreen[] Stack => Screens.GetScreens();

    /// <summary>The topmost screen that is not on its way out.</summary>
    public GameScreen Top => Stack.LastOrDefault(s => !s.GetIsExiting());

    public T Find<T>() where T : GameScreen => Stack.OfType<T>().LastOrDefault(s => !s.GetIsExiting());

    /// <summary>Waits until a screen of that type is on the stack, loaded and fully on (input reaches it).</summary>
    public T WaitFor<T>(int maxFrames = 600) where T : GameScreen
    {
        T screen = null;
        Until(() => (screen = Find<T>()) != null && screen.IsLoaded && screen.GetCurrentState() == GameState.Active, maxFrames);
        Assert.True(screen != null && screen.GetCurrentState() == GameState.Active,
            typeof(T).Name + " not active; stack: " + string.Join(", ", Stack.Select(s => s.GetType().Name + ":" + s.GetCurrentState())));
        return screen;
    }

    /// <summary>From the splash screen to the main menu as a player does: A, A (sign-in and storage), wait.</summary>
    public HudScreen ToMainMenu()
    {
        WaitFor<SplashScreen>();
        Press(Buttons.A);
        WaitFor<TitleScreen>();
        Press(Buttons.A);
        // The first A signs the player in through the guide; the next picks the storage device.
        Press(Buttons.A);
        return WaitFor<HudScreen>();
    }

    public static object Field(object owner, string name)
    {
        Type type = owner as Type ?? owner.GetType();
        FieldInfo field = null;
        for (Type t = type; field == null && t != null; t = t.BaseType)
        {
            field = t.GetField(name, Any);
        }
        return field.GetValue(owner is Type ? null : owner);
    }

    public static T Field<T>(object owner, string name) => (T)Field(owner, name);

    public static void Set(object owner, string name, object value)
    {
        Type type = owner as Type ?? owner.GetType();
        FieldInfo field = null;
        for (Type t = type; field == null && t != null; t = t.BaseType)
        {
            field = t.GetField(name, Any);
        }
        field.SetValue(owner is Type ? null : owner, value);
    }

    /// <summary>What a new process would start with: static state the game or the stand-ins keep between games.</summary>
    private static void ResetStatics()
    {
        // MonoGame takes the thread that first touched it as its UI thread; each test runs on its own thread.
        Set(MonoGame.GetType("Microsoft.Xna.Framework.Threading"), "_mainThreadId", Environment.CurrentManagedThreadId);
        // MonoGame shuts OpenAL down with each game but keeps its "initialized" mark; clear it so the next game starts audio again.
        FieldInfo audio = typeof(Microsoft.Xna.Framework.Audio.SoundEffect).GetField("_systemState", Any);
        audio.SetValue(null, Enum.ToObject(audio.FieldType, 0));
        VirtualController.Pressed = 0;
        Guide.SimulateTrialMode = true;
        // No one signed in, and no sign-out handler of an earlier game left on the static event.
        ((IList)Field(Gamer.SignedInGamers, "list")).Clear();
        Set(typeof(SignedInGamer), "SignedOut", null);
        // Content made with an earlier game's device.
        Features.ContentLoaded = false;
        GameContext.SurfaceMaterial = null;
        Set(typeof(FloodedRenderEngine.SceneItems.SceneManager), "ParticleEffectManager", null);
        GameContext.GameOver = false;
        GameContext.GameStarted = false;
        GameplayScreen2.IsPaused = false;
    }

    public void Dispose()
    {
        VirtualController.Pressed = 0;
        Game.Dispose();
        if (ownsSaveDir)
        {
            Directory.Delete(SaveDir, true);
        }
    }
}
