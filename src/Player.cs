using System;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneManager;
using Microsoft.Xna.Framework;

internal sealed partial class Player
{
	public bool IsCollected;
	private Body body;
	private bool isActive;
	private int tileIndex;
	private DrawRequest drawRequest;
	private float timer;
	private bool isExploding;
	private PersonalParticleEmittor emitter;
	private Vector2 velocity;
	private float maxFallSpeed = 10f;
	/// <summary>What a bomber is worth before the wave multiplier.</summary>
	private const int Points = 10;

	public Player(Vector2 position, bool flipped)
	{
		body = BodyFactory.CreateBody(MainGame.PhysicsWorld, position);
		body.BodyType = BodyType.Dynamic;
		body.CollisionCategories = Category.Cat4;
		// Excludes categories 3, 4 and 6. Since the body is itself Cat4, two players never collide
		// with each other.
		body.CollidesWith = Category.All & ~(Category.Cat3 | Category.Cat4 | Category.Cat6);
		body.UserData = this;

		// The main box is offset forward. The second, denser box sits behind it, and only that
		// fixture raises HandleCollision; it is attached first, so its contacts are met first and
		// HandleCollision ends the bomb before the main box can touch anything.
		Fixture sensor = FixtureFactory.AttachRectangle(0.078125f, 0.09375f, 100f, new Vector2(-0.1171875f, 0f), body);
		sensor.OnCollision += HandleCollision;
		FixtureFactory.AttachRectangle(0.15625f, 0.09375f, 1f, new Vector2(0.1171875f, 0f), body);

		tileIndex = GameContext.SurfaceMaterial.GetTileByName(StringTable.ResolveString(488858570)).TileIndex;

		// Starts from default so any member not set below is zero.
		drawRequest = default(DrawRequest);
		drawRequest.texture = GameContext.SurfaceMaterial.Texture;
		drawRequest.pivot = new Vector2(0.5f);
		drawRequest.isPivotRelative = true;
		drawRequest.tint = Color.White;
		drawRequest.scaleRatio = new Vector2(1f);

		emitter = new PersonalParticleEmittor(500f, ParticleEffectManager.GetParticleSystem(0), Vector2.Zero, Vector2.Zero, false, true);

		// Runs last, once the body, fixtures, draw request and emitter all exist.
		Reset(position, flipped);
	}

	/// <summary>
	/// Drops the bomb at position; flipped means the walker was moving right, and the bomb keeps
	/// going that way.
	/// </summary>
	public void Reset(Vector2 position, bool flipped)
	{
		IsCollected = false;
		isActive = true;
		isExploding = false;
		timer = 0f;

		// The walkers' base pace, 3 units per second, in their direction.
		velocity = new Vector2(flipped ? 3f : -3f, 0f);
		drawRequest.hFlip = flipped;

		body.Position = position;
		body.Rotation = 0f;
		body.Enabled = true;
		body.ResetDynamics();
		body.LinearVelocity = velocity;
	}

	/// <summary>
	/// Raised by the sensor fixture. The bomb can only touch the floor, the wheel and bombers, so
	/// any first contact sets it off; only a bomber (a FlameBullet) scores, Points times the
	/// wave multiplier. The body is disabled at once, so the hit is handled once and the wheel
	/// loses one bomb at most.
	/// </summary>
	bool HandleCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
	{
		if (!isActive)
			return true;

		isActive = false;
		isExploding = true;
		timer = 0.2f;
		body.Enabled = false;

		if (fixtureA.Body.UserData is FlameBullet || fixtureB.Body.UserData is FlameBullet)
		{
			GameContext.SetTargetCounterValue(GameContext.GetTargetCounterValue() + (int)(Points * GameContext.GetWaveMultiplier()));
		}
		return true;
	}

	public void Update(float elapsedTime)
	{
		if (isActive)
		{
			// Keeps its sideways pace while gravity pulls it down, falling no faster than speed.
			body.LinearVelocity = new Vector2(velocity.X, Math.Min(body.LinearVelocity.Y, maxFallSpeed));

			// Lost if it falls below the world area without touching anything.
			if (body.Position.Y > GameContext.Level2DBoundaries.Y)
			{
				Deactivate();
			}
		}
		else if (isExploding)
		{
			// The body stopped where it hit, and the smoke bursts there for the timer's length.
			emitter.Position = body.Position * 64;
			emitter.Update(elapsedTime);

			timer -= elapsedTime;
			if (timer < 0)
			{
				Deactivate();
			}
		}
	}

	/// <summary>
	/// Draws the falling bomb; the explosion is the smoke particles, drawn with the particle
	/// systems.
	/// </summary>
	public void Draw(float elapsedTime)
	{
		if (!isActive)
			return;

		// 64 pixels per physics unit.
		drawRequest.position = body.Position * 64;
		drawRequest.rotation = body.Rotation;
		drawRequest.sourceRectangle = GameContext.SurfaceMaterial.Tiles[tileIndex].SourceRectangle;
		DrawingManager.DrawOnLayer(drawRequest, 5, DrawingBlendingType.AlphaBlend);
	}

	/// <summary>
	/// Ends the bomb: its body is disabled and IsCollected tells ParticleHub it can be reused.
	/// </summary>
	private void Deactivate()
	{
		isActive = false;
		isExploding = false;
		IsCollected = true;
		body.Enabled = false;
	}
}
