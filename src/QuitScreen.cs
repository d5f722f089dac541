/*
 * Shows an upgrade image, loaded on a worker thread, and answers two choices. A new A press from a
 * gamepad or the keyboard opens the marketplace for a signed-in gamer who may buy, or else adds a
 * message box. B or Back raises the confirmed handlers and exits. Both handler lists are filled
 * through the Add and Remove methods and are raised only while the screen is not already exiting.
 */
#region Using Statements
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;
#endregion

public sealed class QuitScreen : GameScreen
{
	private Texture2D upgradeSprite;

	private EventHandler<EventArgs> confirmed;
	private EventHandler<EventArgs> purchased;

	public QuitScreen()
	{
		SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
		SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
	}

	public void AddConfirmed(EventHandler<EventArgs> handler)
	{
		confirmed += handler;
	}

	public void RemoveConfirmed(EventHandler<EventArgs> handler)
	{
		confirmed -= handler;
	}

	public void AddPurchased(EventHandler<EventArgs> handler)
	{
		purchased += handler;
	}

	public void RemovePurchased(EventHandler<EventArgs> handler)
	{
		purchased -= handler;
	}
	
	public override void LoadContent()
	{
		new Thread (ThreadedLoadContent).Start ();
	}
	public override void UnloadContent()
	{
		this.upgradeSprite = null;
		base.UnloadContent();
	}
	public override void HandleInput(InputState input)
	{
		PlayerIndex activeController = GameContext.ActivePlayerIndex;

		// look for any person pressing the join button
		if (input.IsNewPress(Buttons.A) || input.IsNewPress(Keys.A))
		{
			// Picks the last signed-in gamer whose controller made the new A press. A press from a
			// controller with no signed-in gamer leaves the choice at ActivePlayerIndex.
			for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
			{
				if (input.IsNewPress(Buttons.A, Gamer.SignedInGamers[i].PlayerIndex) ||
					input.IsNewPress(Keys.A, Gamer.SignedInGamers[i].PlayerIndex))
				{
					activeController = Gamer.SignedInGamers[i].PlayerIndex;
				}
			}

			SignedInGamer gamer = Gamer.SignedInGamers[activeController];

			if (gamer != null && gamer.IsSignedInToLive == true &&
				gamer.Privileges.AllowPurchaseContent == true)
			{
				if (purchased != null && GetIsExiting() == false)
					purchased(this, EventArgs.Empty);
				Guide.ShowMarketplace(activeController);
				ExitScreen();
				return;
			}
			else if (gamer == null || gamer.IsSignedInToLive == false)
			{
				MessageBoxScreen messageBox = new MessageBoxScreen(Text.MSG_UPGRADE_ERROR, Text.MSG_UPGRADE_CANNOT);
				GetScreenManager().AddScreen(messageBox);
				return;
			}
			else
			{
				// This case is a gamer who is on Live but lacks the purchase privilege. In both
				// message cases the screen stays open.
				MessageBoxScreen messageBox = new MessageBoxScreen(Text.MSG_UPGRADE_ERROR, Text.MSG_UPGRADE_TRIAL);
				GetScreenManager().AddScreen(messageBox);
				return;
			}
		}
		else if (input.IsNewPress(Buttons.B) || input.IsNewPress(Buttons.Back))
		{
			// With MaxFrameRate at zero or below, the game exits at once and the confirmed
			// handlers are not raised.
			if (GameContext.MaxFrameRate <= 0) {
				GetScreenManager().GetGame().Exit ();
				return;
			}

			if (confirmed != null && GetIsExiting() == false) 
				confirmed(this, EventArgs.Empty);
			ExitScreen();
		}
	}

	public override void Update(float deltaTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		base.Update(deltaTime, otherScreenHasFocus, coveredByOtherScreen);
	}

	public override void Draw(float deltaTime)
	{
		// The same eased lift as the carousel: the square of the transition position times 20
		// pixels above center.
		float screenFade = (float)Math.Pow(GetTransitionPosition(), 2);
		float upgradeOffset = -screenFade * 20;

		DrawingManager.DrawOnHudLayer(upgradeSprite, new Vector2(GameContext.ReferenceResolution.X * 0.5f, GameContext.ReferenceResolution.Y * 0.5f + upgradeOffset), null, Color.White * TransitionAlpha(), 0, new Vector2(upgradeSprite.Width * 0.5f, upgradeSprite.Height * 0.5f),
					1f, SpriteEffects.None, 0, 1);
	}

	private void ThreadedUnload()
	{
		// Marks the screen loaded only once the texture is in, so the fade-in waits for it.
		base.LoadContent ();
	}

	private void ThreadedLoadContent()
	{
		this.upgradeSprite = GetScreenManager().GetContent().Load<Texture2D>(@"Menus\Upgrade");

		ThreadedUnload ();
	}
}
