/*
 * Builds a 13-frame, 32-by-32 explosion animation from the shared tiles texture and registers each
 * frame's sprite with the game's components when prepared. Stepping through the frames is left to
 * the base animated item, and the remove override undoes the registration.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MiraTro
{
    public class LargeExplosion : AnimatedMapItem
    {
        public LargeExplosion()
            : base()
        {
        }

        public override void PrepareItem(MyGame game)
        {
            base.PrepareItem(game);
            this.AutoFrameAdvance = true;
            this.IsPlaying = true;
            this.StopOnPlayComplete = true;
            this.FrameIndex = 0;
            // Frame i is cut from the texture at x = i*32 and y = 144, so the 13 frames lie in one
            // row spanning x from 0 to 415.
            this.NosFrames = 13;
            this.FrameHold = 2;
            this.MapItems = new MapTileItem[this.NosFrames];
            for(int i = 0; i < this.NosFrames; i++)
            {
                this.MapItems[i] = new MapTileItem();
                this.MapItems[i].Type = MapItemType.Explosion;
                this.MapItems[i].Position = new Vector2(0.0f, 0.0f);
                this.MapItems[i].Height = 0.0f;
                this.MapItems[i].PixelSize = new int[]{32, 32};
                this.MapItems[i].State = MapItemState.None;
                this.MapItems[i].HitPoints = 1;
                this.MapItems[i].Sprite = new SpriteGameVisual(this.myGame);
                this.MapItems[i].Sprite.DrawOrder = (int)DisplayLayer.MapLayer4Sprites;
                // With Enabled false the game does not run the sprite's Update, while Visible
                // stays on here.
                this.MapItems[i].Sprite.Enabled = false;
                this.MapItems[i].Sprite.UpdateOrder = 1;
                this.MapItems[i].Sprite.SourceImage = this.myGame.TilesTexture;
                this.MapItems[i].Sprite.SourceRectangle = new Rectangle(i * 32, 144, 32, 32);
                this.MapItems[i].Sprite.TargetPosition = new Vector2(0, 0);
                this.MapItems[i].Sprite.TargetSize = new Vector2(32, 32);
                this.MapItems[i].Sprite.Visible = true;
            }
            this.AddAllSpritesToComponents();
        }
        /// <summary>
        /// Null items and sprites are skipped, so a missing or partly built frame array adds
        /// nothing instead of throwing.
        /// </summary>
        protected override void AddAllSpritesToComponents()
        {
            if(this.MapItems == null) { return; }
            foreach (MapTileItem anItem in this.MapItems)
            {
                if (anItem != null && anItem.Sprite != null)
                {
                    this.myGame.Components.Add(anItem.Sprite);
                }
            }
        }
        /// <summary>
        /// Mirrors the add, so each frame's sprite leaves the game's component list.
        /// </summary>
        protected override void RemoveAllSpritesFromComponents()
        {
            if(this.MapItems == null) { return; }
            foreach (MapTileItem anItem in this.MapItems)
            {
                if (anItem != null && anItem.Sprite != null)
                {
                    this.myGame.Components.Remove(anItem.Sprite);
                }
            }
        }
    }
}
