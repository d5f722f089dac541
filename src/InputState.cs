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
}
