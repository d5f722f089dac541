// Stand-in for the maker's engine core (FloodedRenderEngine): the frame calls, materials cut into tiles,
// and particle systems kept as plain lists of moving dots.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace FloodedRenderEngine
{
    public static class FloodedCore
    {
        public static void UpdateIceCream(float dt)
        {
            FloodedScene scene = SceneItems.SceneManager.ActiveScene;
            // By index: a loader thread may take an item out of the list meanwhile.
            for (int i = 0; scene != null && i < scene.SceneItems.Count; i++)
            {
                scene.SceneItems[i].Update(dt);
            }
            SceneItems.SceneManager.ParticleEffectManager?.Update(dt);
        }

        /// <summary>Scene items of this stand-in (blank effects, bloom animations) draw nothing of their own.</summary>
        public static void DrawIceCreamScene(GraphicsDevice device, float dt, FloodedScene scene)
        {
        }

        /// <summary>Draws the queued requests into the Main target, layer by layer, and empties the queues.</summary>
        public static void RenderIceCream()
        {
            DrawingManager.Render();
        }
    }

    public sealed class Material
    {
        public string Name;
        public Texture2D Texture;
        public List<MaterialTile> Tiles = new List<MaterialTile>();

        /// <summary>Null when no tile has that name.</summary>
        public MaterialTile GetTileByName(string name)
        {
            return Tiles.Find(tile => tile.TileName == name);
        }
    }

    public sealed class ParticleSystem
    {
        private const float Lifetime = 1f;

        private struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float Age;
        }

        private readonly List<Particle> particles = new List<Particle>();

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            particles.Add(new Particle { Position = position, Velocity = velocity });
        }

        internal void Update(float dt)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.Position += p.Velocity * dt;
                p.Age += dt;
                if (p.Age >= Lifetime)
                    particles.RemoveAt(i);
                else
                    particles[i] = p;
            }
        }

        internal void Draw(Texture2D pixel, int layer)
        {
            foreach (Particle p in particles)
            {
                DrawingManager.DrawOnLayer(new DrawRequest(pixel, new Vector2(p.Position.X, p.Position.Y), false, null, 0f,
                    new Vector2(3f), new Vector2(0.5f), true, Color.White * (1f - p.Age / Lifetime), false, false),
                    layer, DrawingBlendingType.AlphaBlend);
            }
        }
    }

    /// <summary>Feeds a particle system at a steady rate from its position.</summary>
    public sealed class PersonalParticleEmittor
    {
        private readonly float particlesPerSecond;
        private readonly ParticleSystem particleSystem;
        private readonly Vector2 velocity;
        private readonly bool paused;
        private float owed;

        public Vector2 Position;

        // The last switch is a drawing hint that this stand-in has no use for.
        public PersonalParticleEmittor(float particlesPerSecond, ParticleSystem particleSystem, Vector2 position, Vector2 velocity,
            bool paused, bool additive = false)
        {
            this.particlesPerSecond = particlesPerSecond;
            this.particleSystem = particleSystem;
            Position = position;
            this.velocity = velocity;
            this.paused = paused;
        }

        public void Update(float dt)
        {
            if (paused)
                return;
            for (owed += particlesPerSecond * dt; owed >= 1f; owed--)
            {
                particleSystem.AddParticle(new Vector3(Position, 0f), new Vector3(velocity, 0f));
            }
        }
    }
}

namespace FloodedRenderEngine.SceneItems.TileGridClasses
{
    public sealed class MaterialTile
    {
        public int TileIndex;
        public string TileName;
        public Rectangle SourceRectangle;
        public object AnimationProperties;

        public bool IsAnimated
        {
            get { return AnimationProperties != null; }
        }

        public void Initialize(Material material, Rectangle sourceRectangle, int tileIndex)
        {
            SourceRectangle = sourceRectangle;
            TileIndex = tileIndex;
        }
    }
}
