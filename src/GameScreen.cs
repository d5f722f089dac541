/*
 * Base for the game's screens: it keeps each screen's transition position between 0 (fully shown)
 * and 1 (fully off), moves it in Update and exposes it to drawing as TransitionAlpha. Update
 * chooses the state from the exiting flag and from the covered flag the screen manager passes in,
 * and it only runs once LoadContent has set IsLoaded. Subclasses that load on another thread call
 * the base LoadContent last, so their fade-in waits until then. ExitScreen either removes the
 * screen at once or flags it, so that Update fades it off and then calls the manager's
 * RemoveScreen.
 */
using System;
using Microsoft.Xna.Framework;
using FloodedRenderEngine.Drawing;

/// <summary>
/// The transition state a screen is in.
/// </summary>
public enum GameState
{
	TransitionOn,
	Active,
	TransitionOff,
	Hidden
}

/// <summary>
/// A screen is a single layer with its own update and draw logic that fades
/// on and off as it is added to or removed from the screen manager.
/// </summary>
public abstract class GameScreen
{
	public bool IsLoaded;

	private bool isPopup;
	private GameState currentState;
	private bool isActive;
	private bool isExiting;
	private bool otherScreenHasFocus;
	private bool coveredByOtherScreen;
	private Features screenManager;
	private float loadingFade;
	private TimeSpan transitionOnTime = TimeSpan.Zero;
	private TimeSpan transitionOffTime = TimeSpan.Zero;
	/// <summary>
	/// Starts at 1, fully off, so a new screen fades in from alpha 0.
	/// </summary>
	private float transitionPosition = 1;

	public bool IsPopup()
	{
		return isPopup;
	}

	protected void SetPopup(bool value)
	{
		isPopup = value;
	}

	public TimeSpan GetTransitionOnTime()
	{
		return transitionOnTime;
	}

	protected void SetTransitionOnTime(TimeSpan value)
	{
		transitionOnTime = value;
	}

	public TimeSpan GetTransitionOffTime()
	{
		return transitionOffTime;
	}

	protected void SetTransitionOffTime(TimeSpan value)
	{
		transitionOffTime = value;
	}

	public float GetTransitionPosition()
	{
		return transitionPosition;
	}

	public void SetTransitionPosition(float value)
	{
		transitionPosition = value;
	}

	public float TransitionAlpha()
	{
		return 1 - GetTransitionPosition();
	}

	public GameState GetCurrentState()
	{
		return currentState;
	}

	protected void SetCurrentState(GameState value)
	{
		currentState = value;
	}

	public bool GetIsActive()
	{
		return isActive;
	}

	protected void SetActive(bool value)
	{
		isActive = value;
	}

	public bool GetIsExiting()
	{
		return isExiting;
	}

	protected void SetExiting(bool value)
	{
		isExiting = value;
	}

	public bool IsActiveForInput()
	{
		// Input goes to a screen only while no other screen has focus and the screen is fading on
		// or fully active, so a covered or exiting screen gets none.
		return !otherScreenHasFocus &&
			(currentState == GameState.TransitionOn || currentState == GameState.Active);
	}

	public bool IsCoveredByOtherScreen()
	{
		return coveredByOtherScreen;
	}

	public Features GetScreenManager()
	{
		return screenManager;
	}

	internal void SetScreenManager(Features value)
	{
		screenManager = value;
	}

	public virtual void LoadContent()
	{
		IsLoaded = true;
		isActive = true;
	}

	public virtual void UnloadContent()
	{
		IsLoaded = false;
	}

	public virtual void Update(float deltaTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		// These are stored before the IsLoaded check, so IsActiveForInput and
		// IsCoveredByOtherScreen stay current while content is still loading.
		this.otherScreenHasFocus = otherScreenHasFocus;
		this.coveredByOtherScreen = coveredByOtherScreen;

		if (!IsLoaded)
			return;

		if (isExiting)
		{
			// the screen is going away to die
			currentState = GameState.TransitionOff;

			// UpdateTransition returns false once the position reaches 1; only then is the screen
			// removed and the flag cleared.
			if (!UpdateTransition(deltaTime, transitionOffTime, 1))
			{
				GetScreenManager().RemoveScreen(this);
				isExiting = false;
			}
		}
		else if (coveredByOtherScreen)
		{
			if (UpdateTransition(deltaTime, transitionOffTime, 1))
				currentState = GameState.TransitionOff;
			else
				currentState = GameState.Hidden;
		}
		else
		{
			if (UpdateTransition(deltaTime, transitionOnTime, -1))
			{
				currentState = GameState.TransitionOn;
			}
			else
			{
				currentState = GameState.Active;
				isActive = true;
			}
		}
	}

	public virtual bool UpdateTransition(float deltaTime, TimeSpan time, int direction)
	{
		float transitionDelta;

		if (time == TimeSpan.Zero)
			transitionDelta = 1;
		else
			transitionDelta = (float)(deltaTime * 1000f / time.TotalMilliseconds);

		transitionPosition += transitionDelta * direction;

		// did we reach the end of the transition?
		if (transitionPosition <= 0 || transitionPosition >= 1)
		{
			// Clamped so that a large step never leaves the position outside 0 to 1.
			transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
			return false;
		}

		return true;
	}

	public virtual void HandleInput(InputState input)
	{
	}

	public void DrawDebugOverlay(float deltaTime)
	{
		if (!IsLoaded && GetScreenManager() != null && GetScreenManager().GetMainFont() != null)
		{
			// Fades the loading message up at 0.2 per second and caps it at 0.3 alpha.
			loadingFade = Math.Min(loadingFade + deltaTime * 0.2f, 0.3f);

			string message = StringTable.ResolveString(488858202);
			// The origin is half the measured text size, so the message is centered on the active
			// camera's screen center.
			DrawingManager.DrawOnHudLayer(new DrawRequest(GetScreenManager().GetSecondaryFont(), message,
				DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter,
				GetScreenManager().GetSecondaryFont().MeasureString(message) * 0.5f, false, true, 0f, Vector2.One,
				new Color(1f, 1f, 1f) * loadingFade), 1, DrawingBlendingType.AlphaBlend);
		}
	}

	public virtual void Draw(float deltaTime)
	{
	}

	public virtual void PreRender(float deltaTime)
	{
	}

	public virtual void ExitScreen()
	{
		if (GetTransitionOffTime() == TimeSpan.Zero)
		{
			// with no transition time the screen is removed straight away
			GetScreenManager().RemoveScreen(this);
			return;
		}

		isExiting = true;
	}
}
