// Stand-in for the maker's content data (FloodedData): a tile set naming rectangles of a sprite sheet, read
// from an XNB whose reader is "FloodedData.TileSetReader, Stubs". Payload: string MaterialName; int32 count;
// then count x (string TileName, int32 X, int32 Y, int32 W, int32 H).
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace FloodedData
{
    public sealed class TileSetTile
    {
        public string TileName;
        public int X;
        public int Y;
        public int W;
        public int H;
        // The XNB carries no animations, so this stays null.
        public object AnimationProperties;
    }

    public sealed class TileSet
    {
        public string MaterialName;
        public List<TileSetTile> Tiles = new List<TileSetTile>();
    }

    public sealed class TileSetReader : ContentTypeReader<TileSet>
    {
        protected override TileSet Read(ContentReader input, TileSet existingInstance)
        {
            TileSet tileSet = new TileSet();
            tileSet.MaterialName = input.ReadString();
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                tileSet.Tiles.Add(new TileSetTile
                {
                    TileName = input.ReadString(),
                    X = input.ReadInt32(),
                    Y = input.ReadInt32(),
                    W = input.ReadInt32(),
                    H = input.ReadInt32()
                });
            }
            return tileSet;
        }
    }
}
