using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Holds the current and previous keyboard and gamepad states of all four players.
/// </summary>
public sealed class InputState
{
	public readonly KeyboardState[] CurrentKeyboard;
	public readonly GamePadState[] CurrentGamePad;
	public readonly KeyboardState[] PreviousKeyboard;
	public readonly GamePadState[] PreviousGamePad;

	/// <summary>
	/// Four slots each, one per PlayerIndex, indexed by the player's index.
	/// </summary>
	public InputState()
	{
		CurrentKeyboard = new KeyboardState[4];
		CurrentGamePad = new GamePadState[4];
		PreviousKeyboard = new KeyboardState[4];
		PreviousGamePad = new GamePadState[4];
	}

	/// <summary>
	/// Reads the keyboard and the four gamepads; last frame's states become the previous ones.
	/// There is one keyboard, so every slot gets the same keyboard state.
	/// </summary>
	public void Update(float elapsedTime)
	{
		for (int i = 0; i < 4; i++)
		{
			PreviousKeyboard[i] = CurrentKeyboard[i];
			PreviousGamePad[i] = CurrentGamePad[i];

			CurrentKeyboard[i] = Keyboard.GetState();
			CurrentGamePad[i] = GamePad.GetState((PlayerIndex)i);
		}
	}

	/// <summary>
	/// True when the test holds for any of the four players; the first such player is returned.
	/// </summary>
	private static bool AnyPlayer(Func<PlayerIndex, bool> test, out PlayerIndex playerIndex)
	{
		for (int i = 0; i < 4; i++)
		{
			playerIndex = (PlayerIndex)i;
			if (test(playerIndex))
				return true;
		}
		playerIndex = PlayerIndex.One;
		return false;
	}

	private static bool AnyPlayer(Func<PlayerIndex, bool> test)
	{
		PlayerIndex playerIndex;
		return AnyPlayer(test, out playerIndex);
	}

	#region New presses: down this frame and up the last

	public bool IsNewKeyPress(Keys key, PlayerIndex playerIndex)
	{
		int i = (int)playerIndex;
		return CurrentKeyboard[i].IsKeyDown(key) && PreviousKeyboard[i].IsKeyUp(key);
	}

	public bool IsNewKeyPress(Keys key, out PlayerIndex playerIndex)
	{
		return AnyPlayer(p => IsNewKeyPress(key, p), out playerIndex);
	}

	public bool IsNewKeyPress(Keys key)
	{
		return AnyPlayer(p => IsNewKeyPress(key, p));
	}

	public bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
	{
		int i = (int)playerIndex;
		return CurrentGamePad[i].IsButtonDown(button) && PreviousGamePad[i].IsButtonUp(button);
	}

	public bool IsNewButtonPress(Buttons button, out PlayerIndex playerIndex)
	{
		return AnyPlayer(p => IsNewButtonPress(button, p), out playerIndex);
	}

	public bool IsNewButtonPress(Buttons button)
	{
		return AnyPlayer(p => IsNewButtonPress(button, p));
	}

	public bool IsNewPress(Buttons button, PlayerIndex playerIndex)
	{
		return IsNewButtonPress(button, playerIndex);
	}

	public bool IsNewPress(Buttons button)
	{
		return IsNewButtonPress(button);
	}

	public bool IsNewPress(Keys key, PlayerIndex playerIndex)
	{
		return IsNewKeyPress(key, playerIndex);
	}

	public bool IsNewPress(Keys key)
	{
		return IsNewKeyPress(key);
	}

	#endregion

	/// <summary>
	/// True while any player holds the button down.
	/// </summary>
	public bool IsButtonPressed(Buttons button)
	{
		return AnyPlayer(p => CurrentGamePad[(int)p].IsButtonDown(button));
	}

	#region Menu queries

	/// <summary>
	/// Up arrow, D-pad up or left thumbstick up.
	/// </summary>
	public bool MenuUp(PlayerIndex playerIndex)
	{
		return IsNewKeyPress(Keys.Up, playerIndex) ||
			IsNewButtonPress(Buttons.DPadUp, playerIndex) ||
			IsNewButtonPress(Buttons.LeftThumbstickUp, playerIndex);
	}

	public bool MenuUp()
	{
		return AnyPlayer(MenuUp);
	}

	/// <summary>
	/// Down arrow, D-pad down or left thumbstick down.
	/// </summary>
	public bool MenuDown(PlayerIndex playerIndex)
	{
		return IsNewKeyPress(Keys.Down, playerIndex) ||
			IsNewButtonPress(Buttons.DPadDown, playerIndex) ||
			IsNewButtonPress(Buttons.LeftThumbstickDown, playerIndex);
	}

	public bool MenuDown()
	{
		return AnyPlayer(MenuDown);
	}

	/// <summary>
	/// Space, Enter, A or Start.
	/// </summary>
	public bool MenuSelect(PlayerIndex playerIndex)
	{
		return IsNewKeyPress(Keys.Space, playerIndex) ||
			IsNewKeyPress(Keys.Enter, playerIndex) ||
			IsNewButtonPress(Buttons.A, playerIndex) ||
			IsNewButtonPress(Buttons.Start, playerIndex);
	}

	public bool MenuSelect()
	{
		return AnyPlayer(MenuSelect);
	}

	/// <summary>
	/// Escape, B or Back.
	/// </summary>
	public bool IsMenuCancel(PlayerIndex playerIndex)
	{
		return IsNewKeyPress(Keys.Escape, playerIndex) ||
			IsNewButtonPress(Buttons.B, playerIndex) ||
			IsNewButtonPress(Buttons.Back, playerIndex);
	}

	public bool MenuCancel(PlayerIndex playerIndex)
	{
		return IsMenuCancel(playerIndex);
	}

	public bool MenuCancel()
	{
		return AnyPlayer(IsMenuCancel);
	}

	/// <summary>
	/// A message box is accepted and cancelled like a menu entry is selected and cancelled.
	/// </summary>
	public bool NextAccepted(PlayerIndex playerIndex)
	{
		return MenuSelect(playerIndex);
	}

	public bool NextAccepted()
	{
		return MenuSelect();
	}

	public bool NextCancel(PlayerIndex playerIndex)
	{
		return IsMenuCancel(playerIndex);
	}

	public bool NextCancel()
	{
		return MenuCancel();
	}

	#endregion
}
