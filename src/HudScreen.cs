/*
 * Builds the main menu's five entries in LoadContent, each wired to a handler that opens another
 * screen or asks to quit, and fades the menu in and out over half a second each way. In trial mode
 * it also draws an extra prompt and lets a held X open the loading screen. Cancel leads to the
 * same quit confirmation as the quit entry, and only that confirmation's accept handler exits the
 * game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;
using BombThoseWheelers;

/// <summary>
/// The main menu with its start, options, credits, help and quit entries.
/// </summary>
public sealed class HudScreen : MenuScreen
{
	public HudScreen()
	{
		SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
		SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
	}

	public override void LoadContent()
	{
		// Cleared first so that loading again does not add a second set of entries; the order of
		// the adds below is the order shown.
		GetEntries().Clear();

		MenuEntry startEntry = new MenuEntry(StringTable.ResolveString(488860410));
		startEntry.Selected += OnStartSelected;
		GetEntries().Add(startEntry);

		MenuEntry highScoresEntry = new MenuEntry(StringTable.ResolveString(488860393));
		highScoresEntry.Selected += OnHighScoresSelected;
		GetEntries().Add(highScoresEntry);

		MenuEntry creditsEntry = new MenuEntry(StringTable.ResolveString(488859935));
		creditsEntry.Selected += OnCreditsSelected;
		GetEntries().Add(creditsEntry);

		MenuEntry helpEntry = new MenuEntry(StringTable.ResolveString(488859913));
		helpEntry.Selected += OnHelpSelected;
		GetEntries().Add(helpEntry);

		MenuEntry quitEntry = new MenuEntry(StringTable.ResolveString(488859960));
		quitEntry.Selected += OnQuitSelected;
		GetEntries().Add(quitEntry);

		base.LoadContent();
	}

	public override void UnloadContent()
	{
		base.UnloadContent();
	}

	public override void HandleInput(InputState input)
	{
		// IsButtonPressed is true on every frame that any player holds X, not only on the first.
		if (GameContext.IsTrialMode && input.IsButtonPressed(Buttons.X))
			GetScreenManager().AddLoadingScreen();

		base.HandleInput(input);
	}

	protected void OnStartSelected(object sender, PlayerIndexEventArgs e)
	{
		// The menu starts its own exit before the two new screens are added, with IntroScreen
		// added after GameplayScreen.
		ExitScreen();
		GetScreenManager().AddScreen(new GameplayScreen());
		GetScreenManager().AddScreen(new IntroScreen());
	}

	protected void OnHighScoresSelected(object sender, PlayerIndexEventArgs e)
	{
		GetScreenManager().AddScreen(new HighScoresScreen());
	}

	protected void OnCreditsSelected(object sender, PlayerIndexEventArgs e)
	{
		GetScreenManager().AddScreen(new CreditsScreen());
	}

	protected void OnHelpSelected(object sender, PlayerIndexEventArgs e)
	{
		GetScreenManager().AddScreen(new ImageCarouselScreen());
	}

	protected void OnQuitSelected(object sender, PlayerIndexEventArgs e)
	{
		MessageBoxScreen confirmQuit = new MessageBoxScreen(string.Empty, StringTable.ResolveString(488857668), (int)e.GetPlayerIndex(), true);
		confirmQuit.AddAccepted(OnQuitConfirmed);
		GetScreenManager().AddScreen(confirmQuit);
	}

	protected void OnQuitConfirmed(object sender, PlayerIndexEventArgs e)
	{
		// This guard means a repeated accept while the menu is already exiting does not act again.
		if (!GetIsExiting())
		{
			GetScreenManager().GetGame().Exit();
			ExitScreen();
		}
	}

	public override void Draw(float deltaTime)
	{
		if (GameContext.IsTrialMode)
		{
			Vector2 position = new Vector2(800, GameContext.ReferenceResolution.Y - 100);
			DrawingManager.DrawOnHudLayer(GetScreenManager().CursorTexture, position, null, Color.White * TransitionAlpha(), 0, Vector2.Zero,
				0.5f, SpriteEffects.None, 0, 1);

			string upgradeText = StringTable.ResolveString(488859944);
			// The text starts 10 pixels past the right edge of the half-scale cursor texture.
			position.X += GetScreenManager().CursorTexture.Width * 0.5f + 10;
			DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), upgradeText, position, Color.White * TransitionAlpha(), 0, Vector2.Zero,
				0.6f, SpriteEffects.None, 0, 1);
		}

		base.Draw(deltaTime);
	}

	protected override void OnCancel()
	{
		// Passes a null sender and the active player's index, which OnQuitSelected hands on to the
		// message box.
		OnQuitSelected(null, new PlayerIndexEventArgs(GameContext.ActivePlayerIndex));
	}
}
