#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.SceneManager;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
#endregion

/// <summary>
/// The background screen sits behind all the other menu screens.
/// It draws a background image with drifting birds on its own camera.
/// </summary>
internal sealed class GameplayScreen2 : GameScreen
{
	#region Fields
	List<TileSprite> sprites;
	#endregion

	#region Constructor

	/// <summary>
	/// Static, so it is shared by every instance; the constructor resets it.
	/// </summary>
	public static bool IsPaused;

	public GameplayScreen2()
	{
		IsPaused = false;

		// Camera 0 covers the whole reference resolution at zoom 1 and is centred on the screen.
		// It replaces whatever was in slot 0.
		Camera camera = new Camera();
		camera.ViewPortPosition = new Point(0, 0);
		camera.ViewPortSize = GameContext.ReferenceResolution;
		camera.ZoomTarget = new Vector2(1.0f);
		camera.ViewPortIndex = 0;
		camera.Enabled = true;
		camera.Position = camera.ScreenCenter;
		DrawingManager.Cameras[0] = camera;
	}
	
	#endregion
	#region Loading
	/// <summary>
	/// Loads graphics content for this screen.
	/// </summary>
	public override void LoadContent()
	{
		// Draw order follows this list: background, then birds, then the blackout strip.
		sprites = new List<TileSprite>();

		// backgrounds
		TileSprite bg = new TileSprite (Asset.BG_Menu, 
		  new Vector2 (GameContext.ReferenceResolution.X, GameContext.ReferenceResolution.Y) * 0.5f, 9, DrawingBlendingType.AlphaBlend);
		// X scale equals the reference width, so the background spans the screen.
		bg.SetScale (new Vector2 (GameContext.ReferenceResolution.X, 1));
		sprites.Add (bg);
		// birds
		sprites.Add(new SceneSprite (Asset.BG_Birds, new Vector2(660, 300), 4.0f, 9));
		sprites.Add(new SceneSprite (Asset.BG_Birds, new Vector2(225, 600), 4.0f, 9));
		sprites.Add(new SceneSprite (Asset.BG_Birds, new Vector2(1025, 450), 4.0f, 9));
		sprites.Add(new SceneSprite (Asset.BG_Birds, new Vector2(150, 250), 4.0f, 9));

		sprites.Add(new SceneSprite (Asset.BG_Birds, new Vector2(900, 150), 8.0f, 9));
		sprites.Add(new SceneSprite (Asset.BG_Birds, new Vector2(400, 670), 8.0f, 9));


		// Pivot (0, 1) anchors the strip at the bottom-left corner. It sits on layer 6 and is
		// tinted black.
		TileSprite blackout = new TileSprite (Asset.BG_Set_Blackout,
		                                      new Vector2 (0, GameContext.ReferenceResolution.Y), new Vector2(0, 1), true, true, new Vector2(0, 0),
		                                      6, DrawingBlendingType.AlphaBlend);
		blackout.SetTint (Color.Black);
		sprites.Add(blackout);

		base.LoadContent();
	}
	
	#endregion
	#region Unloading
	/// <summary>
	/// Unloads content for this screen.
	/// </summary>
	public override void UnloadContent()
	{
		base.UnloadContent();
	}
	#endregion
	#region Update and Draw
	/// <summary>
	/// Updates the background sprites. Nothing is updated while the
	/// screen is paused.
	/// </summary>
	public override void Update(float deltaTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{	
		// Returning early also skips base Update, so the transition does not advance while paused.
		if (IsPaused) {
			return;
		}

		foreach (TileSprite sprite in sprites)
		{
			sprite.Update (deltaTime);
		}

		base.Update(deltaTime, otherScreenHasFocus, coveredByOtherScreen);
	}
	/// <summary>
	/// Draws the background sprites on the background camera. Nothing is
	/// drawn while the screen is paused.
	/// </summary>
	public override void Draw(float deltaTime)
	{
		if (IsPaused)
		{
			return;
		}
		
		// Background drawing uses camera 0, and the active camera is then set to 4 for the drawing
		// that follows.
		DrawingManager.ActiveDrawingCamera = 0;
		foreach (TileSprite sprite in sprites)
		{
			sprite.Draw (deltaTime);
		}
		DrawingManager.ActiveDrawingCamera = 4;            
		base.Draw(deltaTime);
	}
	#endregion
}
