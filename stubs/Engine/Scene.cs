// Stand-in for the maker's engine scenes (FloodedRenderEngine.SceneItems, .SceneManager, .Serialization and
// .Drawing.FloodedEffects). No scene file is written, so a scene holds only what the game puts in it, and a
// template the game asks for is a blank particle effect that plays for half a second.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace FloodedRenderEngine.SceneItems
{
    public class SceneItem
    {
        public string Name;
        public Vector2 Position;
        public int Layer;

        public virtual void Update(float dt)
        {
        }
    }

    /// <summary>Shows the world around Position in the middle of its viewport, scaled by ZoomTarget.</summary>
    public sealed class Camera : SceneItem
    {
        public Point ViewPortPosition;
        public Point ViewPortSize;
        public int ViewPortIndex;
        public Vector2 ZoomTarget = Vector2.One;
        public bool Enabled;

        public Vector2 ScreenCenter
        {
            get { return new Vector2(ViewPortPosition.X + ViewPortSize.X * 0.5f, ViewPortPosition.Y + ViewPortSize.Y * 0.5f); }
        }

        internal Vector2 ToScreen(Vector2 world)
        {
            return (world - Position) * ZoomTarget + ScreenCenter;
        }
    }

    public sealed class FloodedScene
    {
        public List<Material> Materials = new List<Material>();
        public List<MaterialTile> AnimatedTiles = new List<MaterialTile>();
        public List<SceneItem> SceneItems = new List<SceneItem>();
        private readonly Dictionary<string, ParticleEffect> templates = new Dictionary<string, ParticleEffect>();

        public void RegisterSceneItem(SceneItem item)
        {
            SceneItems.Add(item);
        }

        /// <summary>Null when no item has that name.</summary>
        public SceneItem GetSceneItem(string name)
        {
            return SceneItems.Find(item => item.Name == name);
        }

        public ParticleEffect GetTemplateItem(string name)
        {
            if (!templates.TryGetValue(name, out ParticleEffect template))
            {
                template = new ParticleEffect { Name = name };
                templates.Add(name, template);
            }
            return template;
        }
    }

    public static class SceneManager
    {
        public static FloodedScene ActiveScene;
        public static ParticleEffectManager ParticleEffectManager;

        /// <summary>The engine's embedded shaders and fonts are not part of this stand-in: there is nothing to load.</summary>
        public static void LoadEmbedded(ContentManager content, string name)
        {
        }
    }

    public sealed class ParticleEffectManager
    {
        private readonly Dictionary<int, ParticleSystem> systems = new Dictionary<int, ParticleSystem>();
        private readonly Dictionary<int, ParticleEffect> effects = new Dictionary<int, ParticleEffect>();

        public ParticleEffectManager(ContentManager content, GraphicsDevice device)
        {
        }

        public void RegisterParticleSystem(int id, string name)
        {
            lock (effects)
                systems[id] = new ParticleSystem();
        }

        public void UnregisterParticleSystem(int id)
        {
            lock (effects)
                systems.Remove(id);
        }

        /// <summary>Null when no system is registered under that id.</summary>
        public ParticleSystem GetParticleSystem(int id)
        {
            lock (effects)
                return systems.TryGetValue(id, out ParticleSystem system) ? system : null;
        }

        public void RegisterParticleEffect(int id, string name, int layer)
        {
            lock (effects)
                effects[id] = new ParticleEffect { Name = name, Layer = layer };
        }

        public void UnregisterParticleEffect(int id)
        {
            lock (effects)
                effects.Remove(id);
        }

        /// <summary>Plays the effect again from the start at that position; a blank effect has nothing to tint.</summary>
        public void SpawnEffect(int id, Vector2 position, Color tint)
        {
            lock (effects)
            {
                ParticleEffect effect = effects[id];
                effect.Position = position;
                effect.Reset();
                effect.Play();
            }
        }

        internal void Update(float dt)
        {
            lock (effects)
            {
                foreach (ParticleEffect effect in effects.Values)
                    effect.Update(dt);
                foreach (ParticleSystem system in systems.Values)
                    system.Update(dt);
            }
        }

        internal void DrawParticles(Texture2D pixel, int layer)
        {
            lock (effects)
            {
                foreach (ParticleSystem system in systems.Values)
                    system.Draw(pixel, layer);
            }
        }
    }

    public sealed class ParticleType
    {
        public int TotalParticleCount;
        public int FreeParticleCount;
    }

    public sealed class ParticleEmitter
    {
        public List<ParticleType> ParticleTypes = new List<ParticleType> { new ParticleType() };
    }

    /// <summary>A blank effect: one particle type with no particles, playing for PlayTime seconds of Update.</summary>
    public sealed class ParticleEffect : SceneItem
    {
        private const float PlayTime = 0.5f;
        private float playedTime;

        public ParticleEmitter Emitter = new ParticleEmitter();

        public bool IsPlaying { get; private set; }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Reset()
        {
            playedTime = 0f;
        }

        public override void Update(float dt)
        {
            if (!IsPlaying)
                return;
            playedTime += dt;
            if (playedTime >= PlayTime)
                IsPlaying = false;
        }

        /// <summary>A blank effect has no particles to draw.</summary>
        public void Draw(float dt)
        {
        }

        public void CopyValuesTo(ParticleEffect target)
        {
            target.Name = Name;
            target.Position = Position;
            target.Layer = Layer;
        }

        /// <summary>A blank effect has no materials.</summary>
        public void LoadMaterials(ContentManager content)
        {
        }

        public void UnloadMaterials()
        {
        }
    }
}

namespace FloodedRenderEngine.SceneManager
{
    /// <summary>
    /// The game reaches the particle systems both as FloodedRenderEngine.SceneManager.ParticleEffectManager and,
    /// with this namespace imported, as ParticleEffectManager: both lead to the active manager's systems.
    /// </summary>
    public static class ParticleEffectManager
    {
        public static ParticleSystem GetParticleSystem(int id)
        {
            return global::FloodedRenderEngine.SceneItems.SceneManager.ParticleEffectManager.GetParticleSystem(id);
        }
    }
}

namespace FloodedRenderEngine.Serialization
{
    public static class SceneSerializer
    {
        /// <summary>No scene file is written: nothing is read into the scene.</summary>
        public static void DeSerializeScene(string fileName, SceneItems.FloodedScene scene)
        {
        }
    }
}

namespace FloodedRenderEngine.Drawing.FloodedEffects
{
    public sealed class BloomEffect
    {
    }

    /// <summary>A scene item that would animate a post-process effect; it holds only its name and layer.</summary>
    public sealed class PostProcessAnimation : SceneItems.SceneItem
    {
        public PostProcessAnimation(BloomEffect effect)
        {
        }
    }
}
