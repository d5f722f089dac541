// Stand-in for the maker's renderer (FloodedRenderEngine.Drawing): draw requests are queued by layer and
// drawn with a SpriteBatch into the Main render target by FloodedCore.RenderIceCream.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems;

namespace FloodedRenderEngine.Drawing
{
    public enum DrawingBlendingType
    {
        AlphaBlend,
        Additive,
        MaskedColor,
        SubtractAlpha,
        ColorDestinationSourceBlend
    }

    public enum RenderTargetInstance
    {
        BackBuffer,
        Main
    }

    /// <summary>One sprite or one string to draw. A pivot is in pixels, or a fraction of the size when relative.</summary>
    public struct DrawRequest
    {
        public Texture2D texture;
        public Rectangle? sourceRectangle;
        public SpriteFont font;
        public string text;
        public Vector2 position;
        public Vector2 pivot;
        public bool isPivotRelative;
        public Vector2 scaleRatio;
        public float rotation;
        public Color tint;
        public bool hFlip;
        public bool vFlip;
        public bool IgnoreCamera;

        // The effect is not applied: the game passes none.
        public DrawRequest(Texture2D texture, Vector2 position, bool ignoreCamera, Rectangle? sourceRectangle, float rotation,
            Vector2 scaleRatio, Vector2 pivot, bool isPivotRelative, Color tint, bool hFlip, bool vFlip, Effect effect = null)
        {
            this.texture = texture;
            this.position = position;
            IgnoreCamera = ignoreCamera;
            this.sourceRectangle = sourceRectangle;
            this.rotation = rotation;
            this.scaleRatio = scaleRatio;
            this.pivot = pivot;
            this.isPivotRelative = isPivotRelative;
            this.tint = tint;
            this.hFlip = hFlip;
            this.vFlip = vFlip;
        }

        public DrawRequest(SpriteFont font, string text, Vector2 position, Vector2 pivot, bool isPivotRelative, bool ignoreCamera,
            float rotation, Vector2 scaleRatio, Color tint)
        {
            this.font = font;
            this.text = text;
            this.position = position;
            this.pivot = pivot;
            this.isPivotRelative = isPivotRelative;
            IgnoreCamera = ignoreCamera;
            this.rotation = rotation;
            this.scaleRatio = scaleRatio;
            this.tint = tint;
        }
    }

    public sealed class RenderTargetManager
    {
        private readonly GraphicsDevice device;
        private RenderTarget2D main;

        internal RenderTargetManager(GraphicsDevice device)
        {
            this.device = device;
        }

        /// <summary>Main is a target the size of the back buffer, made again when the back buffer changes size.</summary>
        public void SwitchTo(RenderTargetInstance target)
        {
            if (target == RenderTargetInstance.BackBuffer)
            {
                device.SetRenderTarget(null);
                return;
            }
            PresentationParameters pp = device.PresentationParameters;
            if (main == null || main.Width != pp.BackBufferWidth || main.Height != pp.BackBufferHeight)
            {
                main?.Dispose();
                main = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, false, pp.BackBufferFormat,
                    pp.DepthStencilFormat, 0, RenderTargetUsage.PreserveContents);
            }
            device.SetRenderTarget(main);
        }

        /// <summary>A RenderTarget2D is already its own texture once it is no longer bound.</summary>
        public void ResolveToTexture(RenderTargetInstance target)
        {
        }

        public Texture2D GetTexture(RenderTargetInstance target)
        {
            return target == RenderTargetInstance.Main ? main : null;
        }
    }

    public static class DrawingManager
    {
        private struct QueuedDraw
        {
            public DrawRequest Request;
            public DrawingBlendingType Blending;
        }

        private static readonly BlendState fadeToBlack = new BlendState
        {
            ColorSourceBlend = Blend.Zero,
            AlphaSourceBlend = Blend.Zero,
            ColorDestinationBlend = Blend.InverseSourceColor,
            AlphaDestinationBlend = Blend.InverseSourceColor
        };

        // World layers (through a camera) are drawn first, then HUD layers; in each, the highest layer number
        // is drawn first, so layer 0 is in front.
        private static readonly IComparer<int> highestFirst = Comparer<int>.Create((a, b) => b.CompareTo(a));
        private static SortedDictionary<int, List<QueuedDraw>> worldLayers;
        private static SortedDictionary<int, List<QueuedDraw>> hudLayers;
        private static SpriteBatch spriteBatch;
        private static Texture2D pixel;

        public static Camera[] Cameras = new Camera[5];
        public static int ActiveDrawingCamera = 4;
        public static bool IgnoreClearBeforeRendering;
        public static RenderTargetManager RenderTargetManager;
        // Slot 1 holds the bloom effect, the only one the game asks for.
        public static object[] EmbeddedFloodedEffects = { null, new FloodedEffects.BloomEffect() };

        public static void Intialize()
        {
            worldLayers = new SortedDictionary<int, List<QueuedDraw>>(highestFirst);
            hudLayers = new SortedDictionary<int, List<QueuedDraw>>(highestFirst);
        }

        // The three switches turn on engine features (post-processing and the like) that this stand-in lacks.
        public static void LoadContent(GraphicsDevice device, bool postProcessing, bool lighting, bool shadows)
        {
            spriteBatch = new SpriteBatch(device);
            pixel = new Texture2D(device, 1, 1);
            pixel.SetData(new[] { Color.White });
            RenderTargetManager = new RenderTargetManager(device);
        }

        public static void DrawOnLayer(DrawRequest request, int layer, DrawingBlendingType blending)
        {
            Camera camera = Cameras[ActiveDrawingCamera];
            if (!request.IgnoreCamera && camera != null)
            {
                request.position = camera.ToScreen(request.position);
                request.scaleRatio *= camera.ZoomTarget;
            }
            Queue(worldLayers, layer, request, blending);
        }

        public static void DrawOnHudLayer(DrawRequest request, int layer, DrawingBlendingType blending)
        {
            Queue(hudLayers, layer, request, blending);
        }

        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Color color, int layer)
        {
            DrawOnHudLayer(texture, position, null, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f, layer);
        }

        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth, int layer)
        {
            DrawOnHudLayer(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale), effects, layerDepth, layer);
        }

        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth, int layer)
        {
            DrawOnHudLayer(new DrawRequest(texture, position, true, sourceRectangle, rotation, scale, origin, false, color,
                (effects & SpriteEffects.FlipHorizontally) != 0, (effects & SpriteEffects.FlipVertically) != 0),
                layer, DrawingBlendingType.AlphaBlend);
        }

        public static void DrawOnHudLayer(SpriteFont font, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth, int layer)
        {
            DrawRequest request = new DrawRequest(font, text, position, origin, false, true, rotation, new Vector2(scale), color);
            request.hFlip = (effects & SpriteEffects.FlipHorizontally) != 0;
            request.vFlip = (effects & SpriteEffects.FlipVertically) != 0;
            DrawOnHudLayer(request, layer, DrawingBlendingType.AlphaBlend);
        }

        public static void DrawFilledRectangle(int layer, Vector2 position, Vector2 size, Color color, bool onHudLayer,
            DrawingBlendingType blending)
        {
            DrawRequest request = new DrawRequest(pixel, position, onHudLayer, null, 0f, size, Vector2.Zero, false, color, false, false);
            if (onHudLayer)
                DrawOnHudLayer(request, layer, blending);
            else
                DrawOnLayer(request, layer, blending);
        }

        /// <summary>Queues every live particle of the registered particle systems as a small dot.</summary>
        public static void DrawGPUParticles(int layer)
        {
            SceneItems.SceneManager.ParticleEffectManager?.DrawParticles(pixel, layer);
        }

        private static void Queue(SortedDictionary<int, List<QueuedDraw>> layers, int layer, DrawRequest request,
            DrawingBlendingType blending)
        {
            if (!layers.TryGetValue(layer, out List<QueuedDraw> list))
            {
                list = new List<QueuedDraw>();
                layers.Add(layer, list);
            }
            list.Add(new QueuedDraw { Request = request, Blending = blending });
        }

        internal static void Render()
        {
            RenderTargetManager.SwitchTo(RenderTargetInstance.Main);
            if (!IgnoreClearBeforeRendering)
            {
                spriteBatch.GraphicsDevice.Clear(Color.Black);
            }
            BlendState current = null;
            foreach (SortedDictionary<int, List<QueuedDraw>> layers in new[] { worldLayers, hudLayers })
            {
                foreach (List<QueuedDraw> layer in layers.Values)
                {
                    foreach (QueuedDraw queued in layer)
                    {
                        BlendState blend = ToBlendState(queued.Blending);
                        if (blend != current)
                        {
                            if (current != null)
                                spriteBatch.End();
                            spriteBatch.Begin(SpriteSortMode.Deferred, blend);
                            current = blend;
                        }
                        Draw(queued.Request);
                    }
                    layer.Clear();
                }
            }
            if (current != null)
                spriteBatch.End();
        }

        private static BlendState ToBlendState(DrawingBlendingType blending)
        {
            switch (blending)
            {
                case DrawingBlendingType.Additive:
                    return BlendState.Additive;
                case DrawingBlendingType.ColorDestinationSourceBlend:
                    return fadeToBlack;
                default:
                    return BlendState.AlphaBlend;
            }
        }

        private static void Draw(DrawRequest r)
        {
            SpriteEffects effects = (r.hFlip ? SpriteEffects.FlipHorizontally : SpriteEffects.None)
                | (r.vFlip ? SpriteEffects.FlipVertically : SpriteEffects.None);
            if (r.font != null && r.text != null)
            {
                Vector2 origin = r.isPivotRelative ? r.pivot * r.font.MeasureString(r.text) : r.pivot;
                spriteBatch.DrawString(r.font, r.text, r.position, r.tint, r.rotation, origin, r.scaleRatio, effects, 0f);
            }
            else if (r.texture != null)
            {
                Rectangle source = r.sourceRectangle ?? r.texture.Bounds;
                Vector2 origin = r.isPivotRelative ? r.pivot * new Vector2(source.Width, source.Height) : r.pivot;
                spriteBatch.Draw(r.texture, r.position, source, r.tint, r.rotation, origin, r.scaleRatio, effects, 0f);
            }
        }
    }
}
