using FarseerPhysics.Dynamics;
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
	private float speed = 10f;

	public Player(Vector2 position, bool flipped)
	{
		body = BodyFactory.CreateBody(MainGame.PhysicsWorld, position);
		body.BodyType = BodyType.Dynamic;
		body.CollisionCategories = Category.Cat4;
		// Excludes categories 3, 4 and 6. Since the body is itself Cat4, two players never collide
		// with each other.
		body.CollidesWith = Category.All & ~(Category.Cat3 | Category.Cat4 | Category.Cat6);
		body.UserData = this;

		// Main box, offset forward. The second, denser box sits behind it, and only that fixture
		// raises HandleCollision.
		FixtureFactory.AttachRectangle(0.15625f, 0.09375f, 1f, new Vector2(0.1171875f, 0f), body);
		Fixture sensor = FixtureFactory.AttachRectangle(0.078125f, 0.09375f, 100f, new Vector2(-0.1171875f, 0f), body);
		sensor.OnCollision += HandleCollision;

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
}
