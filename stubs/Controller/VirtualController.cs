// Stand-in for an Xbox controller (a device): a virtual game controller made with SDL's virtual
// joystick in the SDL library that MonoGame loaded, fed from the keyboard every frame.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public sealed unsafe class VirtualController : GameComponent
{
    /// <summary>Buttons held down without a keyboard (for tests); joined with the keys every frame.</summary>
    public static Buttons Pressed;

    // A virtual joystick of SDL's game controller type maps its button i to SDL controller button i.
    private static readonly Buttons[] sdlButtons =
    {
        Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
        Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
        Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
    };

    private static readonly (Keys Key, Buttons Button)[] keyMap =
    {
        (Keys.A, Buttons.A), (Keys.B, Buttons.B), (Keys.X, Buttons.X), (Keys.Y, Buttons.Y),
        (Keys.Enter, Buttons.Start), (Keys.Back, Buttons.Back), (Keys.Escape, Buttons.Back),
        (Keys.Up, Buttons.DPadUp), (Keys.Down, Buttons.DPadDown), (Keys.Left, Buttons.DPadLeft), (Keys.Right, Buttons.DPadRight)
    };

    private readonly IntPtr sdl;
    private readonly IntPtr joystick;
    private readonly delegate* unmanaged<IntPtr, int, byte, int> setButton;
    private readonly delegate* unmanaged<void> updateControllers;

    /// <summary>Plugs the controller in; MonoGame sees it as the first game pad from its next SDL events.</summary>
    public static void Attach(Game game)
    {
        game.Components.Add(new VirtualController(game));
    }

    private VirtualController(Game game)
        : base(game)
    {
        UpdateOrder = int.MinValue;
        // MonoGame's own handle to the SDL library it loaded.
        sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
        // Buttons count even while the window has no focus (as under Xvfb, or when a test presses them).
        fixed (byte* hint = "SDL_JOYSTICK_ALLOW_BACKGROUND_EVENTS\0"u8, on = "1\0"u8)
        {
            ((delegate* unmanaged<byte*, byte*, int>)Function("SDL_SetHint"))(hint, on);
        }
        // SDL_JOYSTICK_TYPE_GAMECONTROLLER (1) with the standard 6 axes and 15 buttons.
        int index = ((delegate* unmanaged<int, int, int, int, int>)Function("SDL_JoystickAttachVirtual"))(1, 6, sdlButtons.Length, 0);
        if (index < 0)
        {
            throw new InvalidOperationException("SDL_JoystickAttachVirtual failed");
        }
        joystick = ((delegate* unmanaged<int, IntPtr>)Function("SDL_JoystickOpen"))(index);
        setButton = (delegate* unmanaged<IntPtr, int, byte, int>)Function("SDL_JoystickSetVirtualButton");
        updateControllers = (delegate* unmanaged<void>)Function("SDL_GameControllerUpdate");
    }

    /// <summary>Sets the buttons from the keyboard and Pressed, and lets SDL take them in at once.</summary>
    public override void Update(GameTime gameTime)
    {
        KeyboardState keyboard = Keyboard.GetState();
        Buttons down = Pressed;
        foreach ((Keys key, Buttons button) in keyMap)
        {
            if (keyboard.IsKeyDown(key))
            {
                down |= button;
            }
        }
        for (int i = 0; i < sdlButtons.Length; i++)
        {
            setButton(joystick, i, (byte)((down & sdlButtons[i]) != 0 ? 1 : 0));
        }
        updateControllers();
    }

    private IntPtr Function(string name)
    {
        return NativeLibrary.GetExport(sdl, name);
    }
}
