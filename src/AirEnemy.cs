/*
 * Models a flying enemy on a scrolling map, drawn as tile sprites placed on screen relative to the
 * player. AirEnemy drives an EnemyAirCollider through three phases: wait, then match the player's
 * height, then fly against the map's forward vector. A GenericAirShadow follows the collider and
 * picks its frame from the collider's height, and Think returns true once the attacking collider
 * is DieRange or more from the player. Each UpdateBasedOnMapCenterPosition call moves and places
 * the enemy's shots, homing missiles and small explosions, removes expired ones and calls
 * DestroyPlayer on a hit. All these objects derive from AnimatedMapItem, which keeps one
 * MapTileItem per animation frame and registers their sprites with the game between PrepareItem
 * and UnprepareItem, while BackgroundPlateGameVisual separately draws a full-screen plate for the
 * current game mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MiraTro
{
    #region Air Enemy

    // the air enemy thinks to see if it should spawn its shadow and its plane, if it does not see it, it despawns
    public class AirEnemy
    {
        /// <summary>
        /// Set by Prepare. Think and every update method read the player's position, height and
        /// screen anchor through it, so Prepare must run before any of them.
        /// </summary>
        private LevelManager myLevelManager;

        /// <summary>
        /// Think resets this to MaxShotCounter on every call that finds the player within
        /// ViewRange.
        /// </summary>
        public int LastShotCounter = 0;
        public int MaxShotCounter = 300;

        public int mapTileItemIndex = -1;

        /// <summary>
        /// The flying body that Think drives. Only an EnemyAirCollider gets the phase logic; any
        /// other AnimatedMapItem is only range-checked and placed on screen. Unprepare dereferences
        /// this and MapItemShadow without a null check, so both must be assigned before Unprepare
        /// runs.
        /// </summary>
        public AnimatedMapItem MapItem = null;
        /// <summary>
        /// Kept in step with the collider: Think copies the collider's height into CasterHeight
        /// while climbing and copies its position while attacking.
        /// </summary>
        public GenericAirShadow MapItemShadow = null;


        /// <summary>
        /// Map-plane distance from the player's offset position within which Think advances the
        /// collider's phase; outside it the collider stays frozen in whatever phase it is in.
        /// </summary>
        public float ViewRange = 0;
        /// <summary>
        /// Distance at or beyond which an attacking collider makes Think return true. It is
        /// measured after that call's movement.
        /// </summary>
        public float DieRange = 0;


        #region Thinking

        /// <summary>
        /// Runs one step of the phase machine per call, so each phase change waits for the next
        /// call. Trace with height 0, player height 20 and ClimbSpeed 1: call 1 enters Acquisition,
        /// calls 2 to 17 climb to 16, and call 18 sees a gap of 4 and switches to Attack. Returns
        /// true only for an EnemyAirCollider in Attack that ends the call at least DieRange from
        /// the player; every other case returns false.
        /// </summary>
        public bool Think()
        {

            if (MapItem != null)
            {
                // Only the map-plane distance counts for the view test; the height difference is
                // ignored.
                Vector2 toPlayer = (myLevelManager.PlayerOffsetMapPosition - MapItem.GetPosition());
                float distance = toPlayer.Length();

                if (distance <= ViewRange)
                {
                    LastShotCounter = MaxShotCounter;

                    if (MapItem != null)
                    {

                        // Phases exist only on colliders; any other item type stands still here.
                        EnemyAirCollider enemyAirCollider = MapItem as EnemyAirCollider;
                        if (enemyAirCollider != null)
                        {


                            if (enemyAirCollider.Phase == AirEnemyColliderPhase.None)
                            {
                                // TargetHeight is captured once, on entering Acquisition; later
                                // changes of the player's height are not followed.
                                enemyAirCollider.TargetHeight = myLevelManager.PlayerMapHeight;
                                
                                enemyAirCollider.Phase = AirEnemyColliderPhase.Acquisition;
                                // Speed starts at zero so that Attack ramps up from a standstill.
                                enemyAirCollider.Speed = 0;


                            }
                            else if (enemyAirCollider.Phase == AirEnemyColliderPhase.Acquisition)
                            {
                                // The 4-unit tolerance lets a ClimbSpeed that does not divide the
                                // gap still finish, as long as one step cannot jump the whole
                                // 8-unit window. With ClimbSpeed 3 from 0 toward 20, the height
                                // goes 3, 6, ... 18, and at 18 the gap of 2 switches to Attack.
                                if (Math.Abs(enemyAirCollider.TargetHeight - enemyAirCollider.GetHeight()) <= 4)
                                {
                                    enemyAirCollider.Phase = AirEnemyColliderPhase.Attack;
                                }
                                else if (enemyAirCollider.TargetHeight > enemyAirCollider.GetHeight())
                                {
                                    enemyAirCollider.SetHeight(enemyAirCollider.GetHeight() + enemyAirCollider.ClimbSpeed);
                                    // The shadow frame is reselected from the new height on every
                                    // climb step; MapItemShadow must be assigned at this point.
                                    MapItemShadow.CasterHeight = enemyAirCollider.GetHeight();
                                }
                                else if (enemyAirCollider.TargetHeight < enemyAirCollider.GetHeight())
                                {
                                    enemyAirCollider.SetHeight(enemyAirCollider.GetHeight() - enemyAirCollider.ClimbSpeed);
                                    MapItemShadow.CasterHeight = enemyAirCollider.GetHeight();
                                }
                            }
                            else if (enemyAirCollider.Phase == AirEnemyColliderPhase.Attack)
                            {
                                Vector2 vec;
                                vec = enemyAirCollider.GetPosition();
                                // Moves against the map's forward unit vector by Speed map units
                                // per call; the collider's height stays at the value reached in
                                // Acquisition.
                                vec -= myLevelManager.MyManager.UnitMapForward * enemyAirCollider.Speed;
                                enemyAirCollider.SetPosition(vec);
                                // From 0, Speed grows by 0.025 per Attack call and stops growing
                                // once it reaches about 1, after roughly 40 calls.
                                if (enemyAirCollider.Speed < 1)
                                    enemyAirCollider.Speed += 0.025f;

                                // Only the position is copied; the shadow's own height stays at
                                // map level.
                                MapItemShadow.SetPosition(enemyAirCollider.GetPosition());

                            }
                        }
                    }

                }

                // The distance is recomputed so that this call's movement counts, and the check
                // runs even when the player is beyond ViewRange. Because Attack movement only
                // happens within ViewRange, a DieRange larger than ViewRange is reached only
                // through the player's own movement.
                Vector2 toPlayerAfterMove = (myLevelManager.PlayerOffsetMapPosition - MapItem.GetPosition());
                float distanceAfterMove = toPlayerAfterMove.Length();

                if (distanceAfterMove >= DieRange)
                {

                    EnemyAirCollider enemyAirCollider = MapItem as EnemyAirCollider;
                    if (enemyAirCollider != null)
                    {

                        if (enemyAirCollider.Phase == AirEnemyColliderPhase.Attack)
                        {
                            return true;

                        }



                    }
                }
            }

            return false;
        }

        #endregion



        /// <summary>
        /// Projectiles owned by this enemy. Each entry is removed from its list in the same update
        /// that hides and unprepares it.
        /// </summary>
        private List<EnemyShot> shots = new List<EnemyShot>();
        private List<EnemyMissile> missiles = new List<EnemyMissile>();
        /// <summary>
        /// Explosions spawned when a shot or missile runs out of lifetime.
        /// </summary>
        private List<SmallExplosion> smallExplosions = new List<SmallExplosion>();

        /// <summary>
        /// Order matters: shots and missiles update before explosions, so an explosion spawned by
        /// an expiring projectile is placed and shown in the same call. The main item is then
        /// placed from the player's map position and the screen anchor, and the shadow too, but
        /// only when MapItem is present.
        /// </summary>
        public void UpdateBasedOnMapCenterPosition()
        {

            #region Update Shot

            UpdateShotBasedOnMapCenterPosition();

            #endregion

            #region Update Missile

            UpdateMissileBasedOnMapCenterPosition();
            

            #endregion

            #region Update SmalLExplosion

            UpdateSmallExplosionBasedOnMapCenterPosition();

            #endregion

            #region Updates Main Object

            if (MapItem != null)
            {
                MapItem.UpdateBasedOnMapCenterPosition(myLevelManager.PlayerMapPosition, myLevelManager.MapScreenCenterAnchorPosition);

                if(MapItemShadow != null)
                    MapItemShadow.UpdateBasedOnMapCenterPosition(myLevelManager.PlayerMapPosition, myLevelManager.MapScreenCenterAnchorPosition);
            }

            #endregion


        }

        #region Shot

        /// <summary>
        /// Creates a shot and registers its sprites through PrepareItem. It then sets the position,
        /// height, direction, height rate and speed, which PrepareItem had reset to zero. Setting
        /// IsPlaying starts the shot's frame cycling, and each Move then adds newDirection*newSpeed
        /// to its map position and newHeight*newSpeed to its height.
        /// </summary>
        private void SpawnShot(Vector2 mapPosition, float mapHeight, Vector2 newDirection, float newHeight, float newSpeed)
        {
            EnemyShot pShot = new EnemyShot();
            pShot.PrepareItem(myLevelManager.MyGame);
            pShot.SetPosition(mapPosition);
            pShot.SetHeight(mapHeight);
            pShot.IsPlaying = true;
            pShot.DirectionUnitVector = newDirection;
            pShot.HeightUnitValue = newHeight;
            pShot.Speed = newSpeed;

            shots.Add(pShot);
        }

        /// <summary>
        /// Walks the list backwards so that RemoveAt(i) never shifts an entry not yet visited. Each
        /// live shot is moved, placed, shown and aged by one. It ends either by running out of
        /// lifetime, which leaves a small explosion, or by hitting the player, which destroys the
        /// player without an explosion. Shots whose IsPlaying is false are skipped but stay in the
        /// list.
        /// </summary>
        private void UpdateShotBasedOnMapCenterPosition()
        {
            if (shots.Count <= 0)
                return;

            for (int i = shots.Count-1; i >= 0; i--)
            { 
                EnemyShot pShot = shots[i];
                if (pShot.IsPlaying)
                {
                    pShot.Move();

                    pShot.UpdateBasedOnMapCenterPosition(myLevelManager.PlayerMapPosition, myLevelManager.MapScreenCenterAnchorPosition);
                    pShot.Show(true);
                    pShot.LifetimeFrames--;
                    // With the 120 set by PrepareItem, a shot expires on its 120th update, because
                    // the test is <= 0.
                    if (pShot.LifetimeFrames <= 0)
                    {
                        pShot.Show(false);
                        pShot.IsPlaying = false;
                        pShot.UnprepareItem();
                        shots.RemoveAt(i);
                        // Position and height can still be read after UnprepareItem because the
                        // frame tiles are kept; only their sprites leave the component list.
                        SpawnSmallExplosion(pShot.GetPosition(), pShot.GetHeight());
                        
                        
                    }
                    else
                    {
                        var toPlayer = (myLevelManager.PlayerOffsetMapPosition - pShot.GetPosition());
                        var distance = toPlayer.Length();
                        float heightDistance = Math.Abs(myLevelManager.PlayerMapHeight - pShot.GetHeight());

                        // Both gaps must be small: a shot within 8 map units but 5 height units
                        // off misses.
                        if (distance <= 8 && heightDistance <= 4)
                        {
                            pShot.Show(false);
                            pShot.IsPlaying = false;
                            pShot.UnprepareItem();
                            shots.RemoveAt(i);

                            myLevelManager.DestroyPlayer();
                        }
                    }

                }
            }
        }
        #endregion


        #region Missile

        /// <summary>
        /// Mirrors SpawnShot for an EnemyMissile. The Speed set here scales both its map step and
        /// its 0.25*Speed height step toward the player.
        /// </summary>
        private void SpawnMissile(Vector2 mapPosition, float mapHeight, Vector2 newDirection, float newHeight, float newSpeed)
        {
            EnemyMissile pMissile = new EnemyMissile();
            pMissile.PrepareItem(myLevelManager.MyGame);
            pMissile.SetPosition(mapPosition);
            pMissile.SetHeight(mapHeight);
            pMissile.IsPlaying = true;
            pMissile.DirectionUnitVector = newDirection;
            pMissile.HeightUnitValue = newHeight;
            pMissile.Speed = newSpeed;

            missiles.Add(pMissile);
        }

        /// <summary>
        /// Uses the same backward walk as the shots, but each missile steers toward the player's
        /// offset position and height before it is moved and placed.
        /// </summary>
        private void UpdateMissileBasedOnMapCenterPosition()
        {
            if (missiles.Count <= 0)
                return;

            for (int i = missiles.Count - 1; i >= 0; i--)
            {
                EnemyMissile pMissile = missiles[i];
                if (pMissile.IsPlaying)
                {
                    pMissile.Move(myLevelManager.PlayerOffsetMapPosition, myLevelManager.PlayerMapHeight);

                    pMissile.UpdateBasedOnMapCenterPosition(myLevelManager.PlayerMapPosition, myLevelManager.MapScreenCenterAnchorPosition);
                    pMissile.Show(true);
                    pMissile.LifetimeFrames--;
                    // The test is < 0 rather than <= 0, so a missile starting at 480 lasts 481
                    // updates.
                    if (pMissile.LifetimeFrames < 0)
                    {
                        pMissile.Show(false);
                        pMissile.IsPlaying = false;
                        pMissile.UnprepareItem();
                        missiles.RemoveAt(i);
                        SpawnSmallExplosion(pMissile.GetPosition(), pMissile.GetHeight());


                    }
                    else
                    {
                        var toPlayer = (myLevelManager.PlayerOffsetMapPosition - pMissile.GetPosition());
                        var distance = toPlayer.Length();
                        float heightDistance = Math.Abs(myLevelManager.PlayerMapHeight - pMissile.GetHeight());

                        // Same hit box as the shots: within 8 map units and 4 height units.
                        if (distance <= 8 && heightDistance <= 4)
                        {
                            pMissile.Show(false);
                            pMissile.IsPlaying = false;
                            pMissile.UnprepareItem();
                            missiles.RemoveAt(i);

                            myLevelManager.DestroyPlayer();
                        }
                    }

                }
            }
        }
        #endregion

        #region SmallExplosion

        /// <summary>
        /// The explosion starts with IsPlaying true; its frames and sprites come from
        /// SmallExplosion's own PrepareItem.
        /// </summary>
        private void SpawnSmallExplosion(Vector2 mapPosition, float mapHeight)
        {
            SmallExplosion pSmallExplosion = new SmallExplosion();
            pSmallExplosion.PrepareItem(myLevelManager.MyGame);
            pSmallExplosion.SetPosition(mapPosition);
            pSmallExplosion.SetHeight(mapHeight);
            pSmallExplosion.IsPlaying = true;

            smallExplosions.Add(pSmallExplosion);
        }
        /// <summary>
        /// Places and shows each explosion while its IsPlaying is true. The first update that finds
        /// it false hides it, unprepares it and drops it from the list; this method never clears
        /// IsPlaying itself.
        /// </summary>
        private void UpdateSmallExplosionBasedOnMapCenterPosition()
        {
            if (smallExplosions.Count <= 0)
                return;
            for (int i = smallExplosions.Count - 1; i >= 0; i--)
            {
                SmallExplosion pSmallExplosion = smallExplosions[i];
                if (pSmallExplosion.IsPlaying)
                {
                    pSmallExplosion.UpdateBasedOnMapCenterPosition(myLevelManager.PlayerMapPosition, myLevelManager.MapScreenCenterAnchorPosition);

                    pSmallExplosion.Show(true);

                }
                else
                {
                    pSmallExplosion.Show(false);
                    pSmallExplosion.UnprepareItem();
                    smallExplosions.RemoveAt(i);
                }
            }
        }
        #endregion


        #region Prepare & Unprepare

        public AirEnemy()
        {
            
            
        }


        /// <summary>
        /// Only stores the level manager. MapItem, MapItemShadow and the view and die ranges are
        /// assigned from outside.
        /// </summary>
        public void Prepare(LevelManager newLevelManager)
        {
            myLevelManager = newLevelManager;
            
        }

        /// <summary>
        /// Removes every sprite this enemy owns from the game's components and empties the three
        /// lists. MapItem and MapItemShadow are unprepared but stay referenced.
        /// </summary>
        public void Unprepare()
        {
            MapItem.Show(false);
            MapItem.UnprepareItem();

            MapItemShadow.Show(false);
            MapItemShadow.UnprepareItem();

            foreach (EnemyShot item in shots)
            {
                item.Show(false);
                item.UnprepareItem(); 
            }

            shots.Clear();

            foreach (EnemyMissile item in missiles)
            {
                item.Show(false);
                item.UnprepareItem();
            }

            missiles.Clear();

            foreach (SmallExplosion item in smallExplosions)
            {
                item.Show(false);
                item.UnprepareItem();
            }

            smallExplosions.Clear();

        }

        #endregion
    }

    /// <summary>
    /// A shadow that shows exactly one of five frames, chosen from its caster's height rather than
    /// from FrameIndex.
    /// </summary>
    public class GenericAirShadow : AnimatedMapItem
    {
        /// <summary>
        /// Write-only, and usable only after PrepareItem has built the frames. It hides every
        /// frame, then shows frame (int)(value / BASEHEIGHT), clamped to 0..NosFrames-1. For
        /// example, 2.5 times BASEHEIGHT shows frame 2, negative heights show frame 0, and 4 times
        /// BASEHEIGHT or more shows frame 4. A later Show(true) would show FrameIndex instead and
        /// lose this choice.
        /// </summary>
        public float CasterHeight {

            set
            {
                for (int i = 0; i < NosFrames; i++)
                {
                    MapItems[i].Sprite.Visible = false;
                }

                int mapHeight = (int)(value / DisplayPixelLayerDepth.BASEHEIGHT);
                if (mapHeight < 0)
                    mapHeight = 0;
                if (mapHeight > NosFrames - 1)
                    mapHeight = NosFrames - 1;

                MapItems[mapHeight].Sprite.Visible = true;


         
            }
        
        }



        public GenericAirShadow() { 

        
        }


        #region Game Stuff

        /// <summary>
        /// The base PrepareItem clears MapItems, so the frames are built after it and then
        /// registered by a second AddAllSpritesToComponents call. Five 16x16 frames are cut side by
        /// side from the tile sheet at y 336, x 80 to 144. All start hidden, and with
        /// AutoFrameAdvance off no update changes the frame.
        /// </summary>
        public override void PrepareItem(MyGame game)
        {
            base.PrepareItem(game);


            
            AutoFrameAdvance = false;
            StopOnPlayComplete = false;
            IsPlaying = false;
            FrameIndex = 0;
            NosFrames = 5;
            FrameHold = 1;


            
            MapItems = new MapTileItem[NosFrames];
            for (int i = 0; i < NosFrames; i++)
            {
                MapItems[i] = new MapTileItem();
                MapItems[i].Type = MapItemType.Shadow;
                MapItems[i].Position = new Vector2(0, 0);
                // This expression evaluates to 0, so every frame starts at map level.
                MapItems[i].Height = DisplayPixelLayerDepth.BASEHEIGHT * 0 + DisplayPixelLayerDepth.VISUALHEIGHT * 0;
                MapItems[i].PixelSize = new int[] { 16, 16 };
                MapItems[i].State = MapItemState.None;
                MapItems[i].HitPoints = 1;

                MapItems[i].Sprite = new SpriteGameVisual(myGame);
                // Draws on the layer-0 shadow layer. A SetHeight call would replace this with a
                // tile layer chosen from the height.
                MapItems[i].Sprite.DrawOrder = (int)DisplayLayer.MapLayer0Shadow;
                MapItems[i].Sprite.Enabled = false;
                MapItems[i].Sprite.UpdateOrder = 1;
                MapItems[i].Sprite.SourceImage = myGame.TilesTexture;
                MapItems[i].Sprite.SourceRectangle = new Rectangle((5 + i) * 16, 336, 16, 16);
                MapItems[i].Sprite.TargetPosition = new Vector2(0, 0);
                MapItems[i].Sprite.TargetSize = new Vector2(16, 16);
                MapItems[i].Sprite.Visible = false;
            }

            AddAllSpritesToComponents();
        }

        /// <summary>
        /// Adds each frame's sprite to the game's components so that the framework updates and
        /// draws it, skipping null frames or sprites.
        /// </summary>
        protected override void AddAllSpritesToComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Add(MapItems[i].Sprite);
                }
            }
        }

        /// <summary>
        /// Removes the same sprites from the components; UnprepareItem calls this.
        /// </summary>
        protected override void RemoveAllSpritesFromComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Remove(MapItems[i].Sprite);
                }
            }
        }

        #endregion


    }

    /// <summary>
    /// The enemy's one-frame body. AirEnemy.Think reads and writes its Phase, TargetHeight, Speed
    /// and ClimbSpeed.
    /// </summary>
    public class EnemyAirCollider : AnimatedMapItem
    {
        /// <summary>
        /// The default of 1 is overwritten with 0 by PrepareItem.
        /// </summary>
        public float Speed = 1f;
        /// <summary>
        /// Height units gained or lost per Think call during Acquisition.
        /// </summary>
        public float ClimbSpeed = 1;
        public int LifetimeFrames;
        public Vector2 DirectionUnitVector;
        public float HeightUnitValue;

        /// <summary>
        /// Set to None only by the constructor. PrepareItem does not reset it, so a re-prepared
        /// collider keeps its old phase.
        /// </summary>
        public AirEnemyColliderPhase Phase;

        /// <summary>
        /// The player's height, captured on the step from None to Acquisition.
        /// </summary>
        public float TargetHeight;



        public EnemyAirCollider()
        {

            Phase = AirEnemyColliderPhase.None;
        }

        #region Game Stuff

        /// <summary>
        /// Builds a single 16x16 frame from the sheet at (0, 64), drawn on the flying-items layer
        /// until a SetHeight call moves it to a tile layer chosen by height.
        /// </summary>
        public override void PrepareItem(MyGame game)
        {
            base.PrepareItem(game);


            // spawn up, it will move later
            AutoFrameAdvance = false;
            StopOnPlayComplete = false;
            IsPlaying = false;
            FrameIndex = 0;
            NosFrames = 1;
            FrameHold = 1;

            LifetimeFrames = 480;

            DirectionUnitVector = new Vector2(0, 0);
            HeightUnitValue = 0;

            Speed = 0;

            MapItems = new MapTileItem[NosFrames];
            for (int i = 0; i < NosFrames; i++)
            {
                MapItems[i] = new MapTileItem();
                MapItems[i].Type = MapItemType.EnemyAir;
                MapItems[i].Position = new Vector2(0, 0);
                MapItems[i].Height = DisplayPixelLayerDepth.BASEHEIGHT * 0 + DisplayPixelLayerDepth.VISUALHEIGHT * 0;
                MapItems[i].PixelSize = new int[] { 16, 16 };
                MapItems[i].State = MapItemState.None;
                MapItems[i].HitPoints = 1;

                MapItems[i].Sprite = new SpriteGameVisual(myGame);
                MapItems[i].Sprite.DrawOrder = (int)DisplayLayer.MapFlyingItems;
                MapItems[i].Sprite.Enabled = false;
                MapItems[i].Sprite.UpdateOrder = 1;
                MapItems[i].Sprite.SourceImage = myGame.TilesTexture;
                MapItems[i].Sprite.SourceRectangle = new Rectangle(i * 16, 64, 16, 16);
                MapItems[i].Sprite.TargetPosition = new Vector2(0, 0);
                MapItems[i].Sprite.TargetSize = new Vector2(16, 16);
                MapItems[i].Sprite.Visible = false;
            }

            AddAllSpritesToComponents();
        }

        /// <summary>
        /// Registers the frame sprite once PrepareItem has built MapItems.
        /// </summary>
        protected override void AddAllSpritesToComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Add(MapItems[i].Sprite);
                }
            }
        }

        protected override void RemoveAllSpritesFromComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Remove(MapItems[i].Sprite);
                }
            }
        }

        #endregion


    }

    #endregion


    #region Animated Map Item General

    /// <summary>
    /// Base class for map sprites: one MapTileItem per animation frame, all sharing one position
    /// and height, with Show(true) making only the FrameIndex frame visible. Subclasses override
    /// PrepareItem, call the base first, then fill MapItems and register its sprites.
    /// </summary>
    public class AnimatedMapItem
    {
        protected MyGame myGame;

        /// <summary>
        /// Indexed by frame number. GetPosition, GetHeight and GetDrawOrder read element 0 as
        /// standing for all frames.
        /// </summary>
        public MapTileItem[] MapItems;

        #region Properties

        /// <summary>
        /// When false, FrameIndex changes only when set from outside.
        /// </summary>
        public bool AutoFrameAdvance;
        /// <summary>
        /// At the end of play, true stops with FrameIndex left equal to NosFrames, so Show(true)
        /// then shows no frame; false wraps back to frame 0.
        /// </summary>
        public bool StopOnPlayComplete;

        public bool IsPlaying;

        public int FrameIndex;
        public int NosFrames;

        /// <summary>
        /// Updates counted since the last frame advance.
        /// </summary>
        public int frameHoldCounter;

        /// <summary>
        /// Number of updates each frame is held; the base default is 15.
        /// </summary>
        public int FrameHold;

        public int LayerIndex;
        #endregion

        public AnimatedMapItem()
        {
        }

        #region Game Stuff

        /// <summary>
        /// Resets the animation state and clears MapItems, so the AddAllSpritesToComponents call at
        /// the end finds nothing to register. Subclasses register their frames after building them.
        /// </summary>
        public virtual void PrepareItem(MyGame game)
        {
            myGame = game;
            MapItems = null;
            AutoFrameAdvance = true;
            StopOnPlayComplete = true;

            IsPlaying = false;

            FrameIndex = 0;
            NosFrames = 0;

            frameHoldCounter = 0;

            FrameHold = 15;

            AddAllSpritesToComponents();
        }

        /// <summary>
        /// Only takes the sprites out of the game's components; MapItems and their positions stay,
        /// so the getters still work afterwards.
        /// </summary>
        public virtual void UnprepareItem()
        {
            RemoveAllSpritesFromComponents();
        }



        /*
         * Util Functions
         */
        public void Show(bool flag)
        {

            // Show(true) makes only the FrameIndex frame visible and hides the rest; Show(false)
            // hides all. A FrameIndex outside 0..NosFrames-1 leaves every frame hidden.
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i].Sprite != null)
                {
                    if (flag)
                    {
                        if (i == FrameIndex)
                        {
                            MapItems[i].Sprite.Visible = true;
                        }
                        else
                        {
                            MapItems[i].Sprite.Visible = false;
                        }
                    }
                    else
                    {
                        MapItems[i].Sprite.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Every frame gets the same map position, so switching frames does not move the sprite.
        /// </summary>
        public void SetPosition(Vector2 newPosition)
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null)
                {
                    MapItems[i].Position = newPosition;
                }
            }
        }

        /// <summary>
        /// Reads frame 0. Returns Vector2.Zero before the frames exist or when the array is empty.
        /// </summary>
        public Vector2 GetPosition()
        {

            if (MapItems == null)
                return Vector2.Zero;
            
            if(MapItems.Length > 0)
                return MapItems[0].Position;

            return Vector2.Zero;
        }

        /// <summary>
        /// Sets every frame's height and moves its sprite to the draw layer for that height,
        /// replacing the DrawOrder chosen in PrepareItem. For example, a height between 2 and 3
        /// times BASEHEIGHT gives MapLayer2Tiles.
        /// </summary>
        public void SetHeight(float newHeight)
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null)
                {
                    MapItems[i].Height = newHeight;
                    if (MapItems[i].Sprite != null)
                        MapItems[i].Sprite.DrawOrder = (int)FindTileLayerForHeight(MapItems[i].Height);
                }
            }
        }

        /// <summary>
        /// Returns 0 when there is no frame to read.
        /// </summary>
        public float GetHeight()
        {
            if (MapItems == null)
                return 0f;

            if (MapItems.Length > 0)
                return MapItems[0].Height;

            return 0f;

        }

        /// <summary>
        /// Falls back to MapLayer0Tiles when there is no frame-0 sprite.
        /// </summary>
        public DisplayLayer GetDrawOrder()
        {
            if (MapItems == null)
                return DisplayLayer.MapLayer0Tiles;

            if(MapItems.Length > 0 && MapItems[0].Sprite != null)
                return (DisplayLayer)MapItems[0].Sprite.DrawOrder;

            return DisplayLayer.MapLayer0Tiles;
        }

        /// <summary>
        /// Screen position is the map position minus the map center, minus half the sprite size,
        /// minus the height, plus the screen anchor, so height lifts the sprite up the screen. For
        /// example, an item at (100, 50) with height 8, center (90, 40), size 16x16 and anchor
        /// (160, 120) lands at (162, 114).
        /// </summary>
        public void UpdateBasedOnMapCenterPosition(Vector2 mapCenterPosition, Vector2 screenAnchorPosition)
        {
            if (MapItems == null)
                return;


            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i].Sprite != null)
                {
                    MapItems[i].Sprite.TargetPosition.X = (MapItems[i].Position.X - mapCenterPosition.X - (MapItems[i].Sprite.TargetSize.X / 2));
                    MapItems[i].Sprite.TargetPosition.Y = (MapItems[i].Position.Y - mapCenterPosition.Y - (MapItems[i].Sprite.TargetSize.Y / 2) - MapItems[i].Height);

                    MapItems[i].Sprite.TargetPosition.X += (screenAnchorPosition.X);
                    MapItems[i].Sprite.TargetPosition.Y += (screenAnchorPosition.Y);
                }
            }


            #region Frame Controls

            // Frames advance only while playing with AutoFrameAdvance set. With FrameHold 15,
            // FrameIndex moves once every 15 calls; with FrameHold 1, on every call.
            if (IsPlaying && AutoFrameAdvance)
            {
                frameHoldCounter++;
                if (frameHoldCounter >= FrameHold)
                {
                    frameHoldCounter = 0;
                    FrameIndex++;
                    if (FrameIndex >= NosFrames)
                    {
                        if (StopOnPlayComplete)
                        {
                            IsPlaying = false;
                        }
                        else
                        {
                            FrameIndex = 0;
                        }
                    }
                }
            }

            #endregion


        }


        protected virtual void AddAllSpritesToComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Add(MapItems[i].Sprite);
                }
            }
        }

        protected virtual void RemoveAllSpritesFromComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Remove(MapItems[i].Sprite);
                }
            }
        }

        #endregion


        #region Util Function

        /// <summary>
        /// The cast truncates, so heights from 0 up to just under 5 times BASEHEIGHT map to layers
        /// 0 to 4. Negative layers and layers above 4 fall back to MapLayer0Tiles, so a very high
        /// item is drawn on the lowest tile layer.
        /// </summary>
        private DisplayLayer FindTileLayerForHeight(float height)
        {
            var newDisplayLayer = DisplayLayer.MapLayer0Tiles;
            int heightLayer = (int)(height / DisplayPixelLayerDepth.BASEHEIGHT);
            if (heightLayer >= 0 && heightLayer <= 4)
            {
                switch (heightLayer)
                {
                    case 0:
                        newDisplayLayer = DisplayLayer.MapLayer0Tiles;
                        break;

                    case 1:
                        newDisplayLayer = DisplayLayer.MapLayer1Tiles;
                        break;

                    case 2:
                        newDisplayLayer = DisplayLayer.MapLayer2Tiles;
                        break;

                    case 3:
                        newDisplayLayer = DisplayLayer.MapLayer3Tiles;
                        break;

                    case 4:
                        newDisplayLayer = DisplayLayer.MapLayer4Tiles;
                        break;

                    default:
                        break;
                }
            }
            return newDisplayLayer;
        }


        #endregion

    }
    #endregion

    #region Background Asset Visual
    /// <summary>
    /// Draws one full-screen plate into the game's background render target.
    /// </summary>
    class BackgroundPlateGameVisual : GameVisual
    {

        /// <summary>
        /// When true, BlankScreenTexture is drawn whatever the game mode.
        /// </summary>
        public bool DoBlankScreen = false;

        public BackgroundPlateGameVisual(Game game)
            : base(game)
        {

        }

        #region Main Game Functions
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// After the base draw, switches to BackgroundRenderTarget and draws one texture with point
        /// sampling, so the pixels are not smoothed. Game modes without a case draw nothing, but
        /// the target stays selected and the batch is still begun and ended.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            myGame.GraphicsDevice.SetRenderTarget(myGame.BackgroundRenderTarget);

            myGame.SpriteBatch.Begin(SpriteSortMode.Deferred,
            BlendState.AlphaBlend,
            SamplerState.PointClamp,
            DepthStencilState.Default,
            RasterizerState.CullNone);

            if (DoBlankScreen)
            {
                myGame.SpriteBatch.Draw(myGame.BlankScreenTexture, screenPos, Microsoft.Xna.Framework.Color.White);
            }
            else
            {
                switch (myGame.CurrentGameMode)
                {
                    case GameMode.Title:
                        myGame.SpriteBatch.Draw(myGame.TitleScreenTexture, screenPos, Microsoft.Xna.Framework.Color.White);
                        break;
                    case GameMode.Configure:
                        myGame.SpriteBatch.Draw(myGame.ConfigureScreenTexture, screenPos, Microsoft.Xna.Framework.Color.White);
                        break;
                    case GameMode.GameOver:
                        myGame.SpriteBatch.Draw(myGame.GameOverScreenTexture, screenPos, Microsoft.Xna.Framework.Color.White);
                        break;
                    case GameMode.GameWin:
                        myGame.SpriteBatch.Draw(myGame.GameWinScreenTexture, screenPos, Microsoft.Xna.Framework.Color.White);
                        break;
                    case GameMode.Help:
                        myGame.SpriteBatch.Draw(myGame.HelpScreenTexture, screenPos, Microsoft.Xna.Framework.Color.White);
                        break;
                    case GameMode.Ingame:
                        myGame.SpriteBatch.Draw(myGame.IngameScreenTexture, screenPos, Microsoft.Xna.Framework.Color.White);
                        break;
                    default:
                        break;
                }


            }


            myGame.SpriteBatch.End();
        }
        #endregion


        /// <summary>
        /// Fixed at the origin, so each plate's top-left corner sits at the target's top-left at
        /// the plate's own size.
        /// </summary>
        private Vector2 screenPos = new Vector2(0, 0);

    }
    #endregion



    #region Enemy Missile
    /// <summary>
    /// A homing missile with eight direction frames. It re-aims only every SensorRate moves and
    /// flies straight on its last heading in between.
    /// </summary>
    public class EnemyMissile : AnimatedMapItem
    {
        public int LifetimeFrames;
        public Vector2 DirectionUnitVector;
        public float HeightUnitValue;
        public float Speed;

        /// <summary>
        /// Countdown to the next aim; 0 means aim on this call, so a new missile aims on its first
        /// Move.
        /// </summary>
        private int currentSensorCount = 0;
        /// <summary>
        /// With 15, aiming happens on calls 1, 16, 31 and so on. With 0 or less, the counter drops
        /// below zero after the first aim and the heading never updates again.
        /// </summary>
        public int SensorRate = 15;

        #region Game Stuff

        public EnemyMissile()
        { 
        
        }


        /// <summary>
        /// Needs MapItems built by PrepareItem; an empty frame array makes this a no-op.
        /// </summary>
        public void Move(Vector2 targetPosition, float targetHeight)
        {

            if (MapItems.Length == 0)
                return;


            // compare sensed location every 15 frames
            if (currentSensorCount == 0)
            {
                Vector2 vec = (targetPosition - MapItems[0].Position);
                vec.Normalize();
                DirectionUnitVector = vec;

                // The angle is measured in map coordinates from +X: a target due right gives 0
                // degrees and frame 5, and a target along +Y gives 90 degrees and frame 7. The
                // loops move Atan2's -180..180 range into 0..360.
                double degree = Math.Atan2(vec.Y, vec.X) * 180 / Math.PI;
                while (degree < 0)
                {
                    degree += 360;
                }
                while (degree >= 360)
                {
                    degree -= 360;
                }


                // Each 45-degree sector centered on a multiple of 45 picks a frame, equal to
                // (sector number + 5) mod 8. So 0 degrees is frame 5, 135 degrees is frame 0, and
                // 315 degrees is frame 4.
                if (degree > 337.5 || degree <= 22.5)
                {
                    FrameIndex = 5; // 0 degree

                }
                else if (degree > 22.5 && degree <= 67.5)
                {
                    FrameIndex = 6; // 45 degree

                }
                else if (degree > 67.5 && degree <= 112.5)
                {
                    FrameIndex = 7; // 90 degree

                }
                else if (degree > 112.5 && degree <= 157.5)
                {
                    FrameIndex = 0; // 135 degree

                }
                else if (degree > 157.5 && degree <= 202.5)
                {
                    FrameIndex = 1; // 180 degree

                }
                else if (degree > 202.5 && degree <= 247.5)
                {
                    FrameIndex = 2; // 225 degree

                }
                else if (degree > 247.5 && degree <= 292.5)
                {
                    FrameIndex = 3; // 270 degree

                }
                else if (degree > 292.5 && degree <= 337.5)
                {
                    FrameIndex = 4; // 315 degree

                }

                currentSensorCount = SensorRate;
                
            }


            // Every frame tile moves by DirectionUnitVector*Speed and steps its height by
            // 0.25*Speed toward targetHeight. With Speed 2 that step is 0.5, and when the
            // remaining gap is smaller than the step the height overshoots and then alternates
            // around the target.
            for (int i = 0; i < NosFrames; i++)
            {

                MapItems[i].SetPosition(MapItems[i].GetPosition() + ((DirectionUnitVector) * Speed));

                if(MapItems[i].GetHeight() < targetHeight)
                    MapItems[i].SetHeight(MapItems[i].GetHeight() + (0.25f * Speed));
                else if (MapItems[i].GetHeight() > targetHeight)
                    MapItems[i].SetHeight(MapItems[i].GetHeight() - (0.25f * Speed));

            }

            // Makes the newly chosen direction frame visible at once.
            Show(true);


            currentSensorCount--;
        }


        /// <summary>
        /// Builds eight 16x16 frames from the sheet row at y 80, x 0 to 112. Auto-advance is off
        /// because the frames stand for directions, not time. Speed stays 0 until the spawner sets
        /// it.
        /// </summary>
        public override void PrepareItem(MyGame game)
        {
            base.PrepareItem(game);

            AutoFrameAdvance = false;
            StopOnPlayComplete = false;
            IsPlaying = false;
            FrameIndex = 0;
            NosFrames = 8;
            FrameHold = 1;

            LifetimeFrames = 480;

            DirectionUnitVector = new Vector2(0, 0);
            HeightUnitValue = 0;

            Speed = 0;

            MapItems = new MapTileItem[NosFrames];
            for (int i = 0; i < NosFrames; i++)
            {
                MapItems[i] = new MapTileItem();
                MapItems[i].Type = MapItemType.EnemyMissile;
                MapItems[i].Position = new Vector2(0, 0);
                MapItems[i].Height = DisplayPixelLayerDepth.BASEHEIGHT * 0 + DisplayPixelLayerDepth.VISUALHEIGHT * 0;
                MapItems[i].PixelSize = new int[] { 16, 16 };
                MapItems[i].State = MapItemState.None;
                MapItems[i].HitPoints = 1;

                MapItems[i].Sprite = new SpriteGameVisual(myGame);
                MapItems[i].Sprite.DrawOrder = (int)DisplayLayer.MapFlyingItems;
                MapItems[i].Sprite.Enabled = false;
                MapItems[i].Sprite.UpdateOrder = 1;
                MapItems[i].Sprite.SourceImage = myGame.TilesTexture;
                MapItems[i].Sprite.SourceRectangle = new Rectangle(i * 16, 80, 16, 16);
                MapItems[i].Sprite.TargetPosition = new Vector2(0, 0);
                MapItems[i].Sprite.TargetSize = new Vector2(16, 16);
                MapItems[i].Sprite.Visible = false;
            }

            AddAllSpritesToComponents();
        }

        /// <summary>
        /// Registers the eight direction sprites once PrepareItem has built them.
        /// </summary>
        protected override void AddAllSpritesToComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Add(MapItems[i].Sprite);
                }
            }
        }

        protected override void RemoveAllSpritesFromComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Remove(MapItems[i].Sprite);
                }
            }
        }

        #endregion
    }

    #endregion


    #region Enemy Shot

    /// <summary>
    /// A straight-line projectile: its position and height change by fixed rates on each call, and
    /// its three small frames cycle as animation.
    /// </summary>
    public class EnemyShot : AnimatedMapItem
    {
        public int LifetimeFrames;
        public Vector2 DirectionUnitVector;
        public float HeightUnitValue;
        public float Speed;

        #region Game Stuff

        public EnemyShot()
        { 
        
        }

        /// <summary>
        /// Writes the Position and Height fields directly, so, unlike SetHeight, the draw order
        /// does not change as the shot climbs or falls. All frames move together, and hit tests
        /// read frame 0.
        /// </summary>
        public void Move()
        {
            
            for (int i = 0; i < NosFrames; i++)
            {

                MapItems[i].Position.X += DirectionUnitVector.X * Speed;
                MapItems[i].Position.Y += DirectionUnitVector.Y * Speed;
                MapItems[i].Height += HeightUnitValue * Speed;

            }
        }


        /// <summary>
        /// AutoFrameAdvance with FrameHold 1 and no stop means that once IsPlaying is set the
        /// frames run 0, 1, 2, 0 on successive updates. Three 4x4 frames are cut at x 34, 38 and
        /// 42, y 320. The sprites start visible, so all three show until the first Show(true)
        /// narrows them to FrameIndex.
        /// </summary>
        public override void PrepareItem(MyGame game)
        {
            base.PrepareItem(game);

            AutoFrameAdvance = true;
            StopOnPlayComplete = false;
            IsPlaying = false;
            FrameIndex = 0;
            NosFrames = 3;
            FrameHold = 1;

            LifetimeFrames = 120;

            DirectionUnitVector = new Vector2(0, 0);
            HeightUnitValue = 0;

            Speed = 0;

            MapItems = new MapTileItem[NosFrames];
            for (int i = 0; i < NosFrames; i++)
            {
                MapItems[i] = new MapTileItem();
                MapItems[i].Type = MapItemType.EnemyShot;
                MapItems[i].Position = new Vector2(0, 0);
                MapItems[i].Height = DisplayPixelLayerDepth.BASEHEIGHT * 0 + DisplayPixelLayerDepth.VISUALHEIGHT * 0;
                MapItems[i].PixelSize = new int[] { 4, 4 };
                MapItems[i].State = MapItemState.None;
                MapItems[i].HitPoints = 1;

                MapItems[i].Sprite = new SpriteGameVisual(myGame);
                MapItems[i].Sprite.DrawOrder = (int)DisplayLayer.MapFlyingItems;
                MapItems[i].Sprite.Enabled = false;
                MapItems[i].Sprite.UpdateOrder = 1;
                MapItems[i].Sprite.SourceImage = myGame.TilesTexture;
                MapItems[i].Sprite.SourceRectangle = new Rectangle(34 + (i * 4), 320, 4, 4);
                MapItems[i].Sprite.TargetPosition = new Vector2(0, 0);
                MapItems[i].Sprite.TargetSize = new Vector2(4, 4);
                MapItems[i].Sprite.Visible = true;
            }

            AddAllSpritesToComponents();
        }

        /// <summary>
        /// Registers the three shot sprites once PrepareItem has built them.
        /// </summary>
        protected override void AddAllSpritesToComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Add(MapItems[i].Sprite);
                }
            }
        }

        protected override void RemoveAllSpritesFromComponents()
        {
            if (MapItems == null)
                return;
            for (int i = 0; i < MapItems.Length; i++)
            {
                if (MapItems[i] != null && MapItems[i].Sprite != null)
                {
                    myGame.Components.Remove(MapItems[i].Sprite);
                }
            }
        }

        #endregion

    }

    #endregion



}
