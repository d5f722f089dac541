using Microsoft.Xna.Framework;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Sprite cut from the shared game tileset; it either moves by Velocity or scrolls in a loop by
/// ScrollSpeed, never both in one update.
/// </summary>
class TileSprite
{
    /// <summary>
    /// Index of tile in tileset
    /// </summary>
    protected int TileIndex;

    /// <summary>
    /// Default display element draw request
    /// </summary>
    protected DrawRequest Request;

    /// <summary>
    /// Display element draw layer
    /// </summary>
    protected int Layer;

    protected DrawingBlendingType BlendingType;

    public Vector2 Velocity;

    public Vector2 ScrollSpeed;

    /// <summary>
    /// Shorthand: pivot at the centre (0.5, 0.5, relative), ignores the camera, no scroll speed.
    /// </summary>
    public TileSprite(string tileName, Vector2 position, int drawLayer, DrawingBlendingType blendingType) :
        this(tileName, position, new Vector2(0.5f, 0.5f), true, true, Vector2.Zero, drawLayer, blendingType)
    { }

    public TileSprite(string tileName, Vector2 position, bool ignoreCamera, int drawLayer, DrawingBlendingType blendingType) :
        this(tileName, position, new Vector2(0.5f, 0.5f), true, ignoreCamera, Vector2.Zero, drawLayer, blendingType)
    { }

    public TileSprite(string tileName, Vector2 position, Vector2 pivotPoint, bool isPivotRelative, int drawLayer, DrawingBlendingType blendingType) :
        this(tileName, position, pivotPoint, isPivotRelative, true, Vector2.Zero, drawLayer, blendingType)
    { }

    /// <summary>
    /// The tile name must exist in the tileset; its index is looked up once here and kept.
    /// </summary>
    public TileSprite(string tileName, Vector2 position, Vector2 pivotPoint, bool isPivotRelative, bool ignoreCamera, Vector2 vectorSpeed, int drawLayer,
        DrawingBlendingType blendingType)
    {
        this.Layer = drawLayer;
        this.BlendingType = blendingType;
        ScrollSpeed = vectorSpeed;
        this.TileIndex = GameContext.SurfaceMaterial.GetTileByName(tileName).TileIndex;

        Request = new DrawRequest();

        Request.texture = GameContext.SurfaceMaterial.Texture;
        Request.sourceRectangle = GameContext.SurfaceMaterial.Tiles[TileIndex].SourceRectangle;
        Request.pivot = pivotPoint;
        Request.isPivotRelative = isPivotRelative;
        Request.tint = Color.White;
        Request.scaleRatio = new Vector2(1.0f);
        Request.rotation = 0.0f;

        Request.position = position;
        Request.IgnoreCamera = ignoreCamera;
    }

    /// <summary>
    /// Position getter
    /// </summary>
    public Vector2 GetPosition()
    {
        return Request.position;
    }

    /// <summary>
    /// Position setter
    /// </summary>
    public void SetPosition(Vector2 position)
    {
        Request.position = position;
    }

    /// <summary>
    /// Scale getter
    /// </summary>
    public Vector2 GetScale()
    {
        return Request.scaleRatio;
    }

    /// <summary>
    /// Scale setter
    /// </summary>
    public void SetScale(Vector2 scale)
    {
        Request.scaleRatio = scale;
    }

    /// <summary>
    /// Ignore camera getter
    /// </summary>
    public bool GetIgnoreCamera()
    {
        return Request.IgnoreCamera;
    }

    /// <summary>
    /// Ignore camera setter
    /// </summary>
    public void SetIgnoreCamera(bool ignoreCamera)
    {
        Request.IgnoreCamera = ignoreCamera;
    }

    /// <summary>
    /// Tint property; changes tile color (multiplied and then bounded to (0, 255))
    /// </summary>
    public Color GetTint()
    {
        return Request.tint;
    }

    /// <summary>
    /// Tint property; changes tile color (multiplied and then bounded to (0, 255))
    /// </summary>
    public void SetTint(Color tint)
    {
        Request.tint = tint;
    }

    /// <summary>
    /// Rotation property; rotates tile clockwise (in radians)
    /// </summary>
    public float GetRotation()
    {
        return Request.rotation;
    }

    /// <summary>
    /// Rotation property; rotates tile clockwise (in radians)
    /// </summary>
    public void SetRotation(float rotation)
    {
        Request.rotation = rotation;
     }

    /// <summary>
    /// Overridable update method
    /// </summary>
    /// <param name="deltaSeconds">Elapsed seconds</param>
    public virtual void Update(float deltaSeconds)
    {
        // The source rectangle is read again every frame so that a tile whose rectangle changes in
        // the tileset is followed.
        Request.sourceRectangle = GameContext.SurfaceMaterial.Tiles[TileIndex].SourceRectangle;
        
        // A nonzero Velocity takes priority and skips scrolling altogether, so a moving sprite
        // never wraps.
        if (Velocity.Length() > 0)
        {
            Request.position += Velocity * deltaSeconds;
            return;
        }

        if (ScrollSpeed.Length() > 0)
        {
            Request.position += ScrollSpeed*deltaSeconds;
            // Wrapping only looks at X: once the sprite has shifted by one full tile width it
            // returns to 0. With width 256 and speed 100, X goes 0 to 256 in about 2.56 seconds
            // and then jumps back to 0. Y scrolling never wraps.
            if (ScrollSpeed.X > 0 && Request.position.X >= Request.sourceRectangle.Value.Width)
            {
                Request.position.X = 0;
            }
            else if (ScrollSpeed.X < 0 && Request.position.X <= -Request.sourceRectangle.Value.Width)
            {
                Request.position.X = 0;
            }
        }
    }
    
    /// <summary>
    /// Overridable draw method
    /// </summary>
    /// <param name="deltaSeconds">Elapsed seconds</param>
    public virtual void Draw(float deltaSeconds)
    {
        // A horizontally scrolling tile is drawn twice, the second copy one tile width behind it,
        // so the gap left while it slides stays covered.
        DrawingManager.DrawOnLayer(Request, Layer, BlendingType);
        if (ScrollSpeed.X!=0)
        {
            // The position is restored after the second draw, so Update keeps working on the real
            // position.
            Vector2 initialPosition = Request.position;
            if (ScrollSpeed.X > 0)
            {
                Request.position = new Vector2(Request.position.X - Request.sourceRectangle.Value.Width,Request.position.Y);
            }
            else if (ScrollSpeed.X < 0)
            {
                Request.position = new Vector2(Request.position.X + Request.sourceRectangle.Value.Width, Request.position.Y);
            }
           
            DrawingManager.DrawOnLayer(Request, Layer, BlendingType);
            Request.position = initialPosition;
        }
    }
}
