/*
 * Builds a one-shot explosion animation whose eight frames are each a separate 16 by 16 map item
 * cut from one row of the shared tile sheet. PrepareItem creates the frames and registers their
 * sprites with the game's component list, so the game loop draws them. The two overrides add or
 * remove every frame sprite together, and both skip missing frames.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MiraTro
{
    public class MediumExplosion : AnimatedMapItem
    {


        public MediumExplosion()
            : base()
        {
        }



        public override void PrepareItem(MyGame game)
        {
            base.PrepareItem(game);

            // Playback is switched on here, before the frames exist, with the counter at the first
            // frame.
            this.AutoFrameAdvance = true;
            this.IsPlaying = true;
            this.StopOnPlayComplete = true;
            FrameIndex = 0;
            NosFrames = 8;
            FrameHold = 2; 

            // One map item per frame, so MapItems.Length equals NosFrames (8); frame i takes its
            // picture from x = i * 16 on row 176 of the tile sheet, e.g. frame 3 from x = 48.
            MapItems = new MapTileItem[NosFrames];
            for (int i = 0; i < NosFrames; i++)
            {
                MapItems[i] = new MapTileItem();
                MapItems[i].Type = MapItemType.Explosion; 
                MapItems[i].Position = new Vector2(0, 0);
                MapItems[i].Height = 0;
                MapItems[i].PixelSize = new int[2] { 16, 16 };
                MapItems[i].State = MapItemState.None;
                MapItems[i].HitPoints = 1;
                MapItems[i].Sprite = new SpriteGameVisual(this.myGame);
                MapItems[i].Sprite.DrawOrder = (int)(DisplayLayer.Effects);
                // Enabled false keeps the sprite's Update from being called, while Visible true
                // still lets it be drawn on the Effects layer.
                MapItems[i].Sprite.Enabled = false;
                MapItems[i].Sprite.UpdateOrder = 1;
                MapItems[i].Sprite.SourceImage = this.myGame.TilesTexture;
                MapItems[i].Sprite.SourceRectangle = new Rectangle(i * 16, 176, 16, 16);
                MapItems[i].Sprite.TargetPosition = new Vector2(0, 0);
                MapItems[i].Sprite.TargetSize = new Vector2(16, 16);
                MapItems[i].Sprite.Visible = true;

            }

            AddAllSpritesToComponents();
        }

        protected override void AddAllSpritesToComponents()
        {
            // Returns at once if PrepareItem has not built the frames yet; any null frame or frame
            // without a sprite is skipped.
            if (MapItems == null)
            {
                return;
            }

            foreach (MapTileItem mti in MapItems)
            {
                if ((mti != null) && (mti.Sprite != null))
                {
                    myGame.Components.Add(mti.Sprite);
                }
            }
        }

        protected override void RemoveAllSpritesFromComponents()
        {
            if (MapItems == null)
            {
                return;
            }

            foreach (MapTileItem mti in MapItems)
            {
                if ((mti != null) && (mti.Sprite != null))
                {
                    myGame.Components.Remove(mti.Sprite);
                }
            }
        }






    }
}
