/*
 * Pages through six help images with left and right, wrapping at both ends, and exits on menu
 * cancel. The textures load on a worker thread started by LoadContent, which calls the base
 * LoadContent only after all six are in. Until then IsLoaded stays false and GameScreen.Update
 * holds back the fade-in. Draw fades and lifts the current image with the transition and shows a
 * back prompt.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Shows a series of help images that the player pages through left and right.
/// </summary>
internal sealed class ImageCarouselScreen : GameScreen
{
	private Texture2D[] images;
	private int currentImage;

	public ImageCarouselScreen()
	{
		SetPopup(false);
		currentImage = 0;
		SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
		SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
	}

	public override void LoadContent()
	{
		new Thread(ThreadedLoadContent).Start();
	}

	public override void UnloadContent()
	{
		images = null;
		base.UnloadContent();
	}

	public override void HandleInput(InputState input)
	{
		PlayerIndex player = GameContext.ActivePlayerIndex;

		// The branches are exclusive, so a frame handles at most one of cancel, next and previous.
		if (input.IsMenuCancel(player))
		{
			ExitScreen();
		}
		else if (input.IsNewPress(Buttons.DPadRight, player) || input.IsNewPress(Buttons.LeftThumbstickRight, player))
		{
			// Wraps forward: after the last image, index 5, comes index 0. Stepping left from 0
			// goes to Length - 1.
			currentImage++;
			if (currentImage >= images.Length)
				currentImage = 0;
		}
		else if (input.IsNewPress(Buttons.DPadLeft, player) || input.IsNewPress(Buttons.LeftThumbstickLeft, player))
		{
			currentImage--;
			if (currentImage < 0)
				currentImage = images.Length - 1;
		}

		base.HandleInput(input);
	}

	public override void Update(float deltaTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		base.Update(deltaTime, otherScreenHasFocus, coveredByOtherScreen);
	}

	public override void Draw(float deltaTime)
	{
		// Squaring the transition position eases the lift. At position 0.5 the fade is 0.25 and
		// the image sits 5 pixels above center, rising to 20 pixels when fully off.
		float screenFade = (float)Math.Pow(GetTransitionPosition(), 2);
		float imageOffset = -screenFade * 20;

		// The origin is half the texture size, so the image is centered on that point.
		DrawingManager.DrawOnHudLayer(images[currentImage], new Vector2(GameContext.ReferenceResolution.X * 0.5f, GameContext.ReferenceResolution.Y * 0.5f + imageOffset), null, Color.White * TransitionAlpha(), 0,
			new Vector2(images[currentImage].Width * 0.5f, images[currentImage].Height * 0.5f), 1f, SpriteEffects.None, 0, 1);

		Vector2 position = new Vector2(150, GameContext.ReferenceResolution.Y - 100);
		DrawingManager.DrawOnHudLayer(GetScreenManager().CancelButtonTexture, position, null, Color.White * TransitionAlpha(), 0, Vector2.Zero,
			0.5f, SpriteEffects.None, 0, 1);

		string backText = StringTable.ResolveString(488858344);
		position.X += GetScreenManager().CancelButtonTexture.Width * 0.5f + 10;
		DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), backText, position, Color.White * TransitionAlpha(), 0, Vector2.Zero,
			0.6f, SpriteEffects.None, 0, 1);

		base.Draw(deltaTime);
	}

	private void FinishLoading()
	{
		base.LoadContent();
	}

	private void ThreadedLoadContent()
	{
		// HandleInput wraps over this array's length, so the length must match the six loads
		// below.
		images = new Texture2D[6];
		images[0] = GetScreenManager().GetContent().Load<Texture2D>(StringTable.ResolveString(488858341));
		images[1] = GetScreenManager().GetContent().Load<Texture2D>(StringTable.ResolveString(488857918));
		images[2] = GetScreenManager().GetContent().Load<Texture2D>(StringTable.ResolveString(488857938));
		images[3] = GetScreenManager().GetContent().Load<Texture2D>(StringTable.ResolveString(488857974));
		images[4] = GetScreenManager().GetContent().Load<Texture2D>(StringTable.ResolveString(488857993));
		images[5] = GetScreenManager().GetContent().Load<Texture2D>(StringTable.ResolveString(488858022));

		FinishLoading();
	}
}
