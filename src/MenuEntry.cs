using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Helper class represents a single entry in a MenuScreen. By default this
/// just draws the entry text string, but it can be customized to display menu
/// entries in different ways. This also provides an event that will be raised
/// when the menu entry is selected.
/// </summary>
public sealed class MenuEntry
{
	#region Fields

	protected string text;
	protected float selectionFade;
	float time;

	#endregion

	#region Menu Arrows

	static Texture2D arrowTexture;
	static Rectangle arrowRectangle;

	/// <summary>
	/// Loads the texture drawn behind every entry and finds the selection arrow's tile in the
	/// surface material, which must already be loaded.
	/// </summary>
	public static void LoadContent(ContentManager content)
	{
		arrowTexture = content.Load<Texture2D>(@"Gui/tutorialArrow");
		arrowRectangle = GameContext.SurfaceMaterial.GetTileByName("Bomb").SourceRectangle;
	}

	public static void UnloadContent()
	{
		arrowTexture = null;
		arrowRectangle = Rectangle.Empty;
	}

	#endregion

	#region Events

	public event EventHandler<PlayerIndexEventArgs> Selected;

	/// <summary>
	/// Method for raising the Selected event.
	/// </summary>
	protected internal void OnSelectEntry(PlayerIndex controllingPlayer)
	{
		if (Selected != null)
			Selected(this, new PlayerIndexEventArgs(controllingPlayer));
	}
	
	#endregion

	#region Construction 

	/// <summary>
	/// Constructs a new Menu Entry with default values.
	/// </summary>
	/// <param name="text"></param>
	public MenuEntry(string text)
	{
		this.text = text;
	}

	#endregion

	#region Update and Draw

	/// <summary>
	/// Moves selectionFade toward 1 while selected and toward 0 otherwise, at 4 units per second,
	/// so a full fade takes 0.25 s. It always stays within 0..1.
	/// </summary>
	public void Update(MenuScreen screen, bool isSelected, float deltaTime)
	{
		float fadeSpeed = deltaTime * 4;
		if (isSelected)
			selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
		else
			selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
	}

	/// <summary>
	/// Draws the menu Entry.
	/// </summary>
	public void Draw(MenuScreen screen, Vector2 position, bool isSelected, float deltaTime)
	{
		// The field accumulates the per-frame argument; the text pulse and the arrow use this
		// running total.
		this.time += deltaTime;

		Color color = isSelected ? Color.Red : Color.Yellow;

		// Entries without a Selected handler have their fade factor capped at 1.
		if (Selected == null)
			color *= Math.Min(1, screen.TransitionAlpha());
		else
			color *= screen.TransitionAlpha();

		float pulsate = (float)Math.Sin(this.time * 6) + 1;
		// pulsate lies in 0..2, so scale lies in 1..1.1. For example, selectionFade 0.5 with
		// pulsate 2 gives 1.05.
		float scale = 1 + pulsate * 0.05f * selectionFade;

		SpriteFont font = screen.GetScreenManager().GetMainFont();

		DrawingManager.DrawOnHudLayer(arrowTexture, position, null, Color.Red * screen.TransitionAlpha(), 0,
			new Vector2 (arrowTexture.Width * 0.5f, arrowTexture.Height * 0.5f), 1.1f, SpriteEffects.None, 0, 1);

		// Half the measured size, so the text is centred on position.
		Vector2 origin = font.MeasureString(text) / 2;

		// Drawn first, one pixel down and right, as a red shadow behind the main text.
		DrawingManager.DrawOnHudLayer(font, text, position + new Vector2(1, 1), Color.Red * screen.TransitionAlpha(), 0, origin,
			0.5f * scale, SpriteEffects.None, 0, 1);

		DrawingManager.DrawOnHudLayer(font, text, position, color, 0, origin,
			0.5f * scale, SpriteEffects.None, 0, 1);

		if (isSelected == true)
		{
			// The arrow sits 170 reference units left of the entry, scaled to the current
			// resolution.
			position.X -= 170 * GameContext.ResolutionScale;
			// Rotation is 1 - scale, so the arrow swings between 0 and -0.1 radians.
			DrawingManager.DrawOnHudLayer(GameContext.SurfaceMaterial.Texture, position, arrowRectangle, Color.White, 1 - scale, 
				new Vector2(arrowRectangle.Width * 0.5f, arrowRectangle.Height * 0.5f), 1, SpriteEffects.FlipHorizontally, 0, 1);
		}
	}

	#endregion

	#region Height

	/// <summary>
	/// Queries how much space this menu entry requires.
	/// </summary>
	public int GetHeight (MenuScreen screen)
	{
		// Each entry reserves two line spacings of the main font.
		return (int)(screen.GetScreenManager().GetMainFont().LineSpacing * 2);
	}

	#endregion
}
