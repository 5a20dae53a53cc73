using System;
using Microsoft.Xna.Framework;

namespace MiraTro
{
    /// <summary>
    /// One tile or animation frame placed on the map, optionally carrying the sprite that draws it.
    /// </summary>
    public class MapTileItem
    {
        public SpriteGameVisual Sprite;
        public Vector2 Position;
        public float Height;
        public int[] PixelSize;     // [0]=X, [1]=Y
        public MapItemType Type;
        public int TileNr;
        public MapItemState State;
        public int HitPoints;
        public int XCoordinate;
        public int YCoordinate;
        public int LayerIndex;

        public MapTileItem()
        {
            Sprite = null;
            Position = new Vector2(0, 0);
            Height = 0;
            PixelSize = new int[2];
            Type = MapItemType.Empty;
            // TileNr starts at -1 so a fresh item reads as unused until a tile number is assigned.
            TileNr = -1;    // -1 means not in use
            State = MapItemState.None;
            HitPoints = 1;
            XCoordinate = 0;
            YCoordinate = 0;
            LayerIndex = 0;
        }

        public void SetPosition(Vector2 newPosition)
        {
            Position = newPosition;
        }

        public Vector2 GetPosition()
        {
            return Position;
        }

        /// <summary>
        /// Changing height also moves the sprite to the matching draw layer, so setting Height
        /// directly skips the layer change.
        /// </summary>
        public void SetHeight(float newHeight)
        {
            Height = newHeight;

            // The sprite has to be adjusted to reflect the correct Height sprite layer as well as position
            if (this.Sprite != null)
            {
                this.Sprite.DrawOrder = (int)(FindTileLayerForHeight(Height));
            }
        }

        public float GetHeight()
        {
            return Height;
        }

        /// <summary>
        /// Without a sprite the item reports the lowest tile layer.
        /// </summary>
        public DisplayLayer GetDrawOrder()
        {
            if (this.Sprite != null)
            {
                return (DisplayLayer)(this.Sprite.DrawOrder);
            }
            else
            {
                return DisplayLayer.MapLayer0Tiles;
            }
        }

        // The magic numbers are used because the bottom of the tile should be drawn near the location where it actually sits inn the map level, or it will appear to be floating.  But we may change the sprites at some point and the offset can change.
        public void UpdateBasedOnMapCenterPosition(Vector2 mapCenterPosition, Vector2 screenAnchorPosition)
        {
            if (this.Sprite != null)
            {
                // Converts map coordinates to screen space: offset from the map centre, centred on
                // the sprite, then nudged by a fixed pixel offset tied to the current sprite art.
                Sprite.TargetPosition.X = Position.X - mapCenterPosition.X - Sprite.TargetSize.X / 2 + 8;
                // Height lifts the sprite upward on screen; for example a 16 high sprite at height
                // 7 with the centre on its position lands at Y = -8 - 7 + 12 = -3 before the
                // anchor is added.
                Sprite.TargetPosition.Y = Position.Y - mapCenterPosition.Y - Sprite.TargetSize.Y / 2 - Height + 12;
                Sprite.TargetPosition.X += screenAnchorPosition.X;
                Sprite.TargetPosition.Y += screenAnchorPosition.Y;
            }
        }

        /// <summary>
        /// Each 7 units of height is one layer: 0 to under 7 is layer 0, 28 to under 35 is layer 4.
        /// Negative heights and heights of 35 or more fall back to layer 0, not to the top layer.
        /// </summary>
        private DisplayLayer FindTileLayerForHeight(float height)
        {
            DisplayLayer layer = DisplayLayer.MapLayer0Tiles;
            int index = (int)(height / DisplayPixelLayerDepth.BASEHEIGHT);
            if (index < 0 || index > 4)
            {
                layer = DisplayLayer.MapLayer0Tiles;
            }
            else
            {
                switch (index)
                {
                    case 0:
                        layer = DisplayLayer.MapLayer0Tiles; break;
                    case 1:
                        layer = DisplayLayer.MapLayer1Tiles; break;
                    case 2:
                        layer = DisplayLayer.MapLayer2Tiles; break;
                    case 3:
                        layer = DisplayLayer.MapLayer3Tiles; break;
                    case 4:
                        layer = DisplayLayer.MapLayer4Tiles; break;
                    default:
                        break;
                }
            }
            return layer;
        }
    }
}
