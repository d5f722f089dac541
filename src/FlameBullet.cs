/*
 * Runs one falling bomb through its life: it spawns at a fixed point, drifts left under physics,
 * explodes on contact with the player and then waits for its explosion effect to finish. The
 * constructor builds six physics bodies and six tile indices, one per model size, and Variant
 * picks which pair is in use. Position and velocity go through the current body when there is one,
 * or through the saved fields otherwise. The collision handler only sets flags and starts effects;
 * Update reads those flags on the next frame and calls Explode. After that, Update and Draw only
 * service the explosion until IsActive drops to false.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;

/// <summary>
/// Falling bullet that explodes on impact.
/// </summary>
sealed class FlameBullet
{
    /// <summary>
    /// Set true by Reset; it becomes false only once a dead bullet's explosion has stopped and its
    /// particles are all back in the free pool.
    /// </summary>
    public bool IsActive;
    /// <summary>
    /// Set by the collision handler on player contact and read by Update, which then calls Explode;
    /// it also makes the handler ignore later contacts.
    /// </summary>
    private bool impact;
    private bool dead;
    /// <summary>
    /// Once set, Update turns off the body's physics and moves it by hand from then on, so it
    /// passes through everything until it goes offscreen.
    /// </summary>
    private bool hitIndicator;

    /// <summary>
    /// One body per model size, all in the same world and all disabled until Reset enables the one
    /// Variant selects; the array stays all null when the bullet is built without bodies.
    /// </summary>
    private Body[] physicsBody = new Body[6];
    /// <summary>
    /// Indexes both physicsBody and tiles, so it must stay within 0..5 or currentBody and
    /// currentTile throw.
    /// </summary>
    public int Variant;

    private DrawRequest drawReq;
    private DrawRequest drawReqPropeller;

    /// <summary>
    /// Accumulated angle in radians, shared by both propeller sprites.
    /// </summary>
    float propellerRotation;
    private int[] tiles = new int[6];
    private ParticlePool particlePool;
    private ParticleEffect explosion;

    /// <summary>
    /// Used only when there is no body, standing in for the body's position and velocity.
    /// </summary>
    private Vector2 savedPosition;
    private Vector2 savedVelocity;

    private Body currentBody
    {
        get
        {
            return this.physicsBody[this.Variant];
        }
    }
    private int currentTile
    {
        get
        {
            return this.tiles[this.Variant];
        }
    }

    /// <summary>
    /// Creates a new bullet.
    /// </summary>
    /// <param name="aParticlePool">Pool that receives the impact sparks.</param>
    /// <param name="aWithoutBody">Run without physics bodies?</param>
    public FlameBullet(ParticlePool aParticlePool, Boolean aWithoutBody)
    {
        this.particlePool = aParticlePool;

        // we'll be using fixed size colliders for now
        if (!aWithoutBody)
        {
            // Widths rise by 0.15625 per variant, which is 10 units once scaled by 64, from
            // 0.65625 up to 1.4375; height and density are the same for all six.
            this.physicsBody[0] = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 0.65625f, 0.5f, 1.0f, Vector2.Zero);
            this.physicsBody[1] = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 0.8125f, 0.5f, 1.0f, Vector2.Zero);
            this.physicsBody[2] = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 0.96875f, 0.5f, 1.0f, Vector2.Zero);
            this.physicsBody[3] = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 1.125f, 0.5f, 1.0f, Vector2.Zero);
            this.physicsBody[4] = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 1.28125f, 0.5f, 1.0f, Vector2.Zero);
            this.physicsBody[5] = BodyFactory.CreateRectangle(MainGame.PhysicsWorld, 1.4375f, 0.5f, 1.0f, Vector2.Zero);

            for (int i = 0; i < this.physicsBody.Length; i++)
            {
                this.physicsBody[i].BodyType = BodyType.Dynamic;
                this.physicsBody[i].Restitution = 0.3f;
                this.physicsBody[i].Friction = 0.1f;
                this.physicsBody[i].CollisionCategories = Category.Cat2;
                // All six fixtures share one handler, and UserData lets other objects' collision
                // code recognise the bomb.
                this.physicsBody[i].FixtureList[0].OnCollision += new OnCollisionEventHandler(handleBodyCollision);
                this.physicsBody[i].UserData = this;
                // Bodies start disabled so the five unused sizes never collide; Reset enables only
                // the current one.
                this.physicsBody[i].Enabled = false;
            }
        }

        // Tile lookups must happen before the draw request below, because currentTile reads this
        // array.
        this.tiles[0] = GameContext.SurfaceMaterial.GetTileByName("Bomb-model-01").TileIndex;
        this.tiles[1] = GameContext.SurfaceMaterial.GetTileByName("Bomb-model-02").TileIndex;
        this.tiles[2] = GameContext.SurfaceMaterial.GetTileByName("Bomb-model-03").TileIndex;
        this.tiles[3] = GameContext.SurfaceMaterial.GetTileByName("Bomb-model-04").TileIndex;
        this.tiles[4] = GameContext.SurfaceMaterial.GetTileByName("Bomb-model-05").TileIndex;
        this.tiles[5] = GameContext.SurfaceMaterial.GetTileByName("Bomb-model-06").TileIndex;

        this.drawReq = new DrawRequest();
        this.drawReq.texture = GameContext.SurfaceMaterial.Texture;
        this.drawReq.pivot = new Vector2(0.5f);
        this.drawReq.isPivotRelative = true;
        this.drawReq.tint = Color.White;
        this.drawReq.scaleRatio = new Vector2(1.0f);
        // Variant is still 0 here, so this is the smallest model; Draw refreshes the rectangle
        // every frame after Reset changes Variant.
        this.drawReq.sourceRectangle = GameContext.SurfaceMaterial.Tiles[this.currentTile].SourceRectangle;

        this.drawReqPropeller = new DrawRequest();
        this.drawReqPropeller.texture = GameContext.SurfaceMaterial.Texture;
        this.drawReqPropeller.pivot = new Vector2(0.5f);
        this.drawReqPropeller.isPivotRelative = true;
        this.drawReqPropeller.tint = Color.White;
        this.drawReqPropeller.scaleRatio = new Vector2(1.0f);
        this.drawReqPropeller.sourceRectangle = GameContext.SurfaceMaterial.GetTileByName("propeller-spin").SourceRectangle;

        this.explosion = new ParticleEffect();
        // The effect copies its settings from a scene template and is stopped at once, so it plays
        // only when a hit restarts it.
        SceneManager.ActiveScene.GetTemplateItem("ParticleEffect-bomb-explosion").CopyValuesTo(this.explosion);
        this.explosion.Layer = 1;
        this.explosion.Stop();

        // off we go
        this.Reset(aWithoutBody);
    }

    /// <summary>
    /// These four accessors let Update and Draw work the same way with or without a body.
    /// </summary>
    public Vector2 GetPosition()
    {
        if (this.currentBody != null)
            return this.currentBody.Position;
        else
            return this.savedPosition;
    }

    public void SetPosition(Vector2 value)
    {
        if (this.currentBody != null)
            this.currentBody.Position = value;
        else
            this.savedPosition = value;
    }

    public Vector2 GetVelocity()
    {
        if (this.currentBody != null)
            return this.currentBody.LinearVelocity;
        else
            return this.savedVelocity;
    }

    public void SetVelocity(Vector2 value)
    {
        if (this.currentBody != null)
            this.currentBody.LinearVelocity = value;
        else
            this.savedVelocity = value;
    }

    /// <summary>
    /// Resets the bullet.
    /// </summary>
    /// <param name="aWithoutBody">Run without physics bodies?</param>
    public void Reset(Boolean aWithoutBody)
    {
        // get one of our models
        this.Variant = Math.Max(0, 5 - (GameContext.GetLevel() / 5));

        // The Variant just chosen drops by one every five levels: level 0 gives 5 (the widest
        // body), level 12 gives 3, and level 25 or above gives 0.
        this.IsActive = true;
        this.impact = false;
        this.dead = false;
        this.hitIndicator = false;

        // Every bullet starts from this same point; with a body this writes the body's position
        // directly.
        this.SetPosition(new Vector2(20.34375f, 9.375f));

        if (!aWithoutBody)
        {
            // The body is enabled before ResetDynamics so it restarts with no leftover velocity or
            // spin.
            this.currentBody.Rotation = 0;
            this.currentBody.Enabled = true;
            this.currentBody.ResetDynamics();
        }
    }

    /// <summary>
    /// Always returns true, so the physics contact always goes ahead and the bomb bounces off
    /// whatever it touches.
    /// </summary>
    bool handleBodyCollision(Fixture f1, Fixture f2, Contact c)
    {
        // already hit something
        if (this.impact || this.hitIndicator)
            return true;

        // The UserData check works from either fixture because Farseer may pass the bomb's fixture
        // as either f1 or f2.
        if (f1.Body.UserData is Player || f2.Body.UserData is Player)
        {
            // hit the player, explode and then disappear
            this.impact = true;
            
            // The effect works in drawing coordinates, which are body coordinates times 64.
            this.explosion.Position = this.currentBody.Position * 64.0f;
            this.explosion.Reset();
            this.explosion.Play();

            // Two sparks are emitted 0.15625 to each side of the centre; the pool reuses dead
            // particles before creating new ones.
            this.particlePool.Emit(this.currentBody.Position + new Vector2(-0.15625f, 0));
            this.particlePool.Emit(this.currentBody.Position + new Vector2(0.15625f, 0));

            AudioManager.Play(SoundCategory.SFX, "sfxFireball");
        }
        else if (f1.Body.UserData is LivesIndicator || f2.Body.UserData is LivesIndicator)
        {
            // hit the indicator
            this.hitIndicator = true;
        }

        // The flags alone change behaviour; Update acts on them during the next frame.
        return true;
    }

    /// <summary>
    /// Updates the bullet.
    /// </summary>
    /// <param name="aSeconds">Elapsed time.</param>
    public void Update(float aSeconds)
    {
        // do our die
        if (this.dead)
        {
            // TotalParticleCount above FreeParticleCount means some explosion particles are still
            // live, so the bullet stays active until those have faded as well as the effect
            // itself.
            if (this.explosion.IsPlaying || this.explosion.Emitter.ParticleTypes[0].TotalParticleCount > this.explosion.Emitter.ParticleTypes[0].FreeParticleCount)
                this.explosion.Update(aSeconds);
            else
            {
                this.explosion.Stop();
                this.IsActive = false;
            }

            // A dead bullet stops here. Below, the body's X velocity is forced every frame to -(1
            // + 0.1 × level), for example -1.5 at level 5, while Y keeps what physics gives it;
            // the propeller angle changes by 2.5 × that X velocity per second.
            return;
        }

        // our horizontal velocity only
        if (this.currentBody != null)
            this.currentBody.LinearVelocity = 
                new Vector2(-(1.0f + (GameContext.GetLevel() * 0.1f)), this.currentBody.LinearVelocity.Y);
        
        // propeller spins too
        this.propellerRotation += aSeconds * this.GetVelocity().X * 2.5f;

        // dumb collider
        if (this.currentBody == null)
        {
            // With no body, the position is moved by the saved velocity, and the return means the
            // offscreen and impact checks below never run on this path.
            this.SetPosition(this.GetPosition() + (this.GetVelocity() * aSeconds));
            return;
        }
        else
        {
            // The first frame after hitting the indicator only disables the body; on later frames
            // the body is moved by hand, because the physics step no longer moves a disabled body.
            if (this.hitIndicator)
            {
                // Disabling a body also stops it from colliding, so it cannot touch the player
                // after passing the indicator.
                if (this.currentBody.Enabled)
                    this.currentBody.Enabled = false;
                else
                    this.currentBody.Position += this.currentBody.LinearVelocity * aSeconds;
            }
        }

        // if offscreen, away we go
        if (this.currentBody.Position.X < (-this.drawReq.sourceRectangle.Value.Width * 0.5f) / 64.0f || 
            (this.currentBody.Position.Y > GameContext.Level2DBoundaries.Y + this.drawReq.sourceRectangle.Value.Height * 0.5f / 64.0f) || 
            this.impact)
        {
            // Reached when the sprite's right edge is past x = 0 (Position.X below minus half its
            // width divided by 64), when its top is below the level's lower boundary, or when the
            // player was hit.
            this.Explode();
        }
    }

    /// <summary>
    /// Draws the bullet.
    /// </summary>
    /// <param name="aSeconds">Elapsed time.</param>
    public void Draw(float aSeconds)
    {
        // While dead, only the explosion is drawn, so the bomb and propellers vanish the moment
        // Explode runs.
        if (this.dead)
        {
            this.explosion.Draw(aSeconds);
            return;
        }

        // bomb itself
        this.drawReq.position = this.GetPosition() * 64.0f;
        
        // Without a body, the rotation keeps whatever value it was last given.
        if (this.currentBody != null)
            this.drawReq.rotation = this.currentBody.Rotation;
        
        // Refreshed each frame because Reset may have switched Variant since the last draw.
        this.drawReq.sourceRectangle = GameContext.SurfaceMaterial.Tiles[this.currentTile].SourceRectangle;
        DrawingManager.DrawOnLayer(this.drawReq, 5, DrawingBlendingType.AlphaBlend);
        
        // propeller
        this.drawReqPropeller.position = this.GetPosition() * 64.0f + 
            new Vector2(-(15.0f + (5 * this.Variant)), 10.0f);
        // Both propellers share this one request and rotation; only the position changes between
        // the two calls.
        this.drawReqPropeller.rotation = this.propellerRotation;
        DrawingManager.DrawOnLayer(this.drawReqPropeller, 5, DrawingBlendingType.AlphaBlend);

        // Mirror of the left propeller. Each offset grows by 5 per variant, half of the body's
        // 10-unit width step, so the propellers follow the edges: ±15 for variant 0 and ±40 for
        // variant 5.
        this.drawReqPropeller.position = this.GetPosition() * 64.0f + 
            new Vector2(15.0f + (5 * this.Variant), 10.0f);
        DrawingManager.DrawOnLayer(this.drawReqPropeller, 5, DrawingBlendingType.AlphaBlend);
    }

    /// <summary>
    /// Kills the bullet.
    /// </summary>
    public void Explode()
    {
        // boom
        this.dead = true;
        // Needs a body; only the physics path reaches this through Update.
        this.currentBody.Enabled = false;
    }
}
