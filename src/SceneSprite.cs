/*
 * Moves a tile sprite sideways by speed times deltaTime on each update. Past x 1400 it wraps to
 * -120, and below -120 it wraps to 1400.
 */
using Microsoft.Xna.Framework;
using FloodedRenderEngine.Drawing;

/// <summary>
/// A sprite that drifts horizontally and wraps around the edges of the screen.
/// </summary>
internal sealed class SceneSprite : TileSprite
{
	private float speed;

	/// <summary>
	/// Defaults to layer 6.
	/// </summary>
	public SceneSprite(string asset, Vector2 position, float speed)
		: this(asset, position, speed, 6)
	{
	}

	public SceneSprite(string asset, Vector2 position, float speed, int layer)
		: base(asset, position, new Vector2(0.5f), true, layer, DrawingBlendingType.AlphaBlend)
	{
		this.speed = speed;
	}

	public override void Update(float deltaTime)
	{
		// The wrap is checked before the move, so the sprite can end a frame just past either
		// bound.
		if (GetPosition().X > 1400)
			SetPosition(new Vector2(-120, GetPosition().Y));
		else if (GetPosition().X < -120)
			SetPosition(new Vector2(1400, GetPosition().Y));

		SetPosition(new Vector2(GetPosition().X + speed * deltaTime, GetPosition().Y));

		base.Update(deltaTime);
	}
}
