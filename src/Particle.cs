/*
 * Keeps a growable pool of small physics sparks that bounce, fade and switch themselves off. Emit
 * brings back the first dead particle it finds, or adds a new one only when all are alive, so the
 * list never shrinks. Each particle owns a dynamic circle body in the shared physics world;
 * Respawn gives it a random upward velocity and a two-second life, and Update fades it out and
 * disables it once it has faded or left the level. The pool's Update and Draw skip dead entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FloodedRenderEngine.Drawing;

#region Particle List

sealed class ParticlePool : List<Particle>
{
    #region Initializations

    public ParticlePool() {}

    #endregion

    #region Handle Creation

    /// <summary>
    /// Scans in list order, so the earliest dead particle is reused first.
    /// </summary>
    public void Emit(Vector2 pos)
    {
        foreach (Particle item in this)
        {
            if (item.IsAlive)
            {
                continue;
            }
            
            item.Respawn(pos);
            return;
        }

        // A new particle is already alive when it is added, because its constructor calls Respawn.
        Add(new Particle(pos));
    }

    #endregion

    #region Update Particles

    public void Update(float elapsedTime)
    {
        foreach (Particle item in this)
        {
            if (!item.IsAlive)
            {
                continue;
            }

            item.Update(elapsedTime);
        }
    }

    #endregion

    #region Draw
    /// <summary>
    /// Draw the living particles with additive blending.
    /// </summary>
    public void Draw(float elapsedTime)
    {
        foreach (Particle item in this)
        {
            if (!item.IsAlive)
            {
                continue;
            }

            item.Draw(elapsedTime);
        }
    }
    #endregion
}
#endregion

#region Particle
sealed class Particle
{
    #region Properties

    public bool IsAlive;
    /// <summary>
    /// Owned by this particle; it is disabled rather than removed when the particle dies, so the
    /// same body is reused on respawn.
    /// </summary>
    private Body body;
    bool isDying;
    float timer;
    float alpha;
    int tileIndex;
    DrawRequest drawRequest;
   
    #endregion

    #region Initialization

    public Particle(Vector2 pos)
    {
        // Create a physics circle
        body = BodyFactory.CreateCircle(MainGame.PhysicsWorld, 0.1328125f, 0.4f, pos);
        body.BodyType = BodyType.Dynamic; // Will move when hit
        // Uses its own collision category, separate from the bomb bodies' Cat2.
        body.CollisionCategories = Category.Cat6;
        body.Restitution = 0.7f; // Bounce back
        body.UserData = this; // Particle can be accessed this way
        tileIndex = GameContext.SurfaceMaterial.GetTileByName("particle_Small").TileIndex;
        drawRequest = new DrawRequest();
        drawRequest.texture = GameContext.SurfaceMaterial.Texture;
        drawRequest.pivot = new Vector2(.5f, .5f);
        drawRequest.isPivotRelative = true;
        drawRequest.tint = Color.White;
        drawRequest.scaleRatio = new Vector2(1f, 1f);
        drawRequest.sourceRectangle = GameContext.SurfaceMaterial.Tiles[tileIndex].SourceRectangle;

        Respawn(pos);
    }
    
    #endregion

    #region Initial Setup and Creation

    /// <summary>
    /// Create a new particle in a random direction
    /// </summary>
    public void Respawn(Vector2 pos)
    {
        // Start creating our Particle
        IsAlive = true;
        isDying = false;
        // Start shifting
        body.Position = pos;
        body.Rotation = 0f;
        body.Enabled = true;
        // Dynamics are reset before the new velocity is set, so the velocity below is not wiped
        // out.
        body.ResetDynamics();
        // The shared generator, so sparks emitted at the same position scatter.
        Random rand = MathHelper2.GetRandom();
        // Next's upper bound is exclusive, so X falls in -5..4 and Y in -10..-6, always upward in
        // the level's coordinates.
        body.LinearVelocity = new Vector2(rand.Next(0, 10) - 5, rand.Next(0, 5) - 10);
        // Full opacity for 2 seconds, then alpha drops by 2 per second, so a particle fades out
        // over about half a second after that.
        timer = 2.0f;
        alpha = 1f;
    }

    #endregion

    #region Update Particle

    public void Update(float elapsedTime)
    {
        // Update timer so particle fades out a bit later.
        timer -= elapsedTime;
        // Alpha is clamped at 0, so the equality test below is reached exactly and isDying gets
        // set.
        if (timer < 0)
        {
            alpha = Math.Max(0, alpha - elapsedTime * 2);
            if (alpha == 0)
            {
                isDying = true;
            }
        }
        // The level runs from 0 to Level2DBoundaries on each axis; leaving it on any side ends the
        // particle early, before it has faded.
        if (body.Position.X < 0 || body.Position.X > GameContext.Level2DBoundaries.X ||
            body.Position.Y < 0 || body.Position.Y > GameContext.Level2DBoundaries.Y || isDying)
        {
            Deactivate();
        }
    }

    #endregion

    #region Draw
    /// <summary>
    /// Draw the particle to the screen.
    /// </summary>
    public void Draw(float elapsedTime)
    {
        drawRequest.position = body.Position * 64;
        drawRequest.rotation = body.Rotation;
        // The tint is scaled by alpha, so with additive blending a fading particle adds less light
        // rather than showing through.
        drawRequest.tint = Color.White * alpha;

        DrawingManager.DrawOnLayer(drawRequest, 5, DrawingBlendingType.Additive);
    }
    #endregion

    /// <summary>
    /// Turning the body off stops its simulation and collisions, but it stays in the world for
    /// Respawn to enable again.
    /// </summary>
    public void Deactivate()
    {
        IsAlive = false;
        body.Enabled = false;
    }
}
#endregion
