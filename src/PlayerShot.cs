/*
 * Builds the player's shot as a three-frame animation, each frame a 6 by 4 map item cut from one
 * row of the shared tile sheet. PrepareItem sets the playback fields and a lifetime of 25, creates
 * the frames and registers their sprites with the game's component list so the game loop draws
 * them. The two overrides add or remove every frame sprite together, skipping missing frames.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MiraTro
{
    public class PlayerShot : AnimatedMapItem
    {
        public int LifetimeFrames;

        public PlayerShot()
            : base()
        {
        }

        public override void PrepareItem(MyGame game)
        {
            base.PrepareItem(game);

            // Unlike the explosions, the shot is not playing when prepared and StopOnPlayComplete
            // is false.
            this.AutoFrameAdvance = true;
            this.StopOnPlayComplete = false;
            this.IsPlaying = false;
            FrameIndex = 0;
            NosFrames = 3;
            FrameHold = 1;
            // Each prepared shot starts with a lifetime of 25.
            LifetimeFrames = 25;

            // One map item per frame, so MapItems.Length equals NosFrames (3); frame i takes its
            // picture from x = 16 + i * 6 on row 320, e.g. frame 2 from x = 28.
            MapItems = new MapTileItem[NosFrames];
            for (int i = 0; i < NosFrames; i++)
            {
                MapItems[i] = new MapTileItem();
                MapItems[i].Type = MapItemType.PlayerShot;
                MapItems[i].Position = new Vector2(0, 0);
                MapItems[i].Height = 0;
                MapItems[i].PixelSize = new int[2] { 6, 4 };
                MapItems[i].State = MapItemState.None;
                MapItems[i].HitPoints = 1;
                MapItems[i].Sprite = new SpriteGameVisual(this.myGame);
                MapItems[i].Sprite.DrawOrder = (int)(DisplayLayer.Effects);
                // Enabled false keeps the sprite's Update from being called, while Visible true
                // still lets it be drawn on the Effects layer.
                MapItems[i].Sprite.Enabled = false;
                MapItems[i].Sprite.UpdateOrder = 1;
                MapItems[i].Sprite.SourceImage = this.myGame.TilesTexture;
                MapItems[i].Sprite.SourceRectangle = new Rectangle(16 + i * 6, 320, 6, 4);
                MapItems[i].Sprite.TargetPosition = new Vector2(0, 0);
                MapItems[i].Sprite.TargetSize = new Vector2(6, 4);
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
