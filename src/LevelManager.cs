/*
 * Loads a CSV-encoded Tiled .tmx level into five integer tile layers and turns each non-empty cell
 * into a MapTileItem whose sprite is registered with the game's component collection. It then
 * pulls ground and air enemies out of those tiles. Each frame, SubUpdate handles firing with a
 * cooldown, player collisions with the map and with air enemies, and enemy thinking. It then
 * repositions tiles, shots and explosions relative to PlayerMapPosition and
 * MapScreenCenterAnchorPosition. Tiles share one flat array indexed layer*W*H + y*W + x, used by
 * the loaders, the nearest-tile search and shot collision. SubPrepare must run first because it
 * sets MyGame and MyManager, which the load and update paths dereference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MiraTro
{
    /// <summary>
    /// Owns one level's map, the player's shots, explosions and enemies, and drives their per-frame
    /// logic through SubPrepare, SubUpdate and SubUnprepare.
    /// </summary>
    public class LevelManager
    {
        /// <summary>
        /// Set by SubPrepare before loading. It supplies the component collection the tile sprites
        /// join, the tile texture, the sounds, the fire input and the current game mode.
        /// </summary>
        public MyGame MyGame = null;
        /// <summary>
        /// Set by SubPrepare. Supplies the pause and input flags, the UnitMapForward direction for
        /// shots, the RequestedPlayerScore counter and the end sequence started by DestroyPlayer.
        /// </summary>
        public MapManagerGameComponent MyManager = null;

        // The xml document handle for the current level
        private XmlDocument doc = null;


        // STATUS / STATISTIC VARIABLEs OF CURRENT MAP LEVEL
        public int MapWidth = 0;
        /// <summary>
        /// Read from the map element's height attribute. Together with MapWidth it fixes the
        /// row-major layout of every layer in mapBinaryData and of each layer slice of
        /// MapTileItems.
        /// </summary>
        public int MapHeight = 0;
        /// <summary>
        /// Set to true as soon as the XML parses, before the map is built, because the build steps
        /// return early while it is false. An exception during loading sets it back to false, and
        /// SubUpdate then skips input and collisions.
        /// </summary>
        private bool isValidLevelLoaded = false;

        // PLAYER POSITION INFO
        // A 2d vector of the player map position [x, y]
        public Vector2 MapScreenCenterAnchorPosition = new Vector2(48.0f, 123.0f);
        /// <summary>
        /// Passed as the map centre to every UpdateBasedOnMapCenterPosition call, so it decides
        /// where tiles, shots and explosions land on screen. Collision and firing use
        /// PlayerOffsetMapPosition instead.
        /// </summary>
        public Vector2 PlayerMapPosition = new Vector2(8.0f, 8);
        /// <summary>
        /// The player's position in tile-centre map coordinates. Shots spawn here, the map and air
        /// collision checks measure from here, and DestroyPlayer places its explosion here.
        /// </summary>
        public Vector2 PlayerOffsetMapPosition = new Vector2(0.0f, 0.0f);
        // A floating point of the player map height [1-27] (16*xf, 4 * yf, 7 * zf)
        public float PlayerMapHeight = 0.0f;

        /// <summary>
        /// Map units a shot advances per frame along MyManager.UnitMapForward. With a forward
        /// vector of (0,-1), a shot moves 4 units up each frame.
        /// </summary>
        public float PlayerShotSpeed = 4.0f;
        /// <summary>
        /// Frames left before the next shot may fire; 0 means ready. Firing sets it to
        /// maxShotFrameInterval and SubUpdate counts it down once per frame.
        /// </summary>
        private int shotFrameInterval = 0;
        /// <summary>
        /// Cooldown length. A shot on frame F sets 30, frames F+1 to F+30 count it down to 0, and
        /// the earliest next shot is frame F+31.
        /// </summary>
        private int maxShotFrameInterval = 30;

        /// <summary>
        /// Tile number BuildCraterInMap draws. On the 64-column sheet it selects the source
        /// rectangle at (7*16, 0) = (112, 0).
        /// </summary>
        private int craterTileNr = 7;

        // MAP DATA ARRAYS AND RELATED LISTS
        // Binary 'sprite' data for the map = 5 x [Width*Height]
        // X and Y are derived from MapWidth, MapHeight
        private int[][] mapBinaryData = new int[5][];
        // Sprite representation of the map [5][x,y]
        public MapTileItem[] MapTileItems = null;

        // Player shots
        private List<PlayerShot> playerShots = new List<PlayerShot>();

        // Explosions
        private List<LargeExplosion> largeExplosions = new List<LargeExplosion>();
        /// <summary>
        /// Explosions are kept per size. Each list is advanced and pruned by its own
        /// Update...BasedOnMapCenterPosition method once the explosion stops playing.
        /// </summary>
        private List<MediumExplosion> mediumExplosions = new List<MediumExplosion>();
        private List<SmallExplosion> smallExplosions = new List<SmallExplosion>();

        // Ground Based Enemy List
        private List<GroundEnemy> groundEnemyList = new List<GroundEnemy>();

        // Air Based Enemy List
        private List<AirEnemy> airEnemyList = new List<AirEnemy>();


        #region ACCESSORS
        /// <summary>
        /// Read-only view of the load flag, so callers can tell whether SubPrepare's load
        /// succeeded; SubPrepare discards LoadXmlFile's result.
        /// </summary>
        public bool IsValidLevelLoaded
        {
            get
            {
                return this.isValidLevelLoaded;
            }
        }

        #endregion

        #region CONSTRUCTOR
        public LevelManager()
        {
            this.isValidLevelLoaded = false;
        }
        #endregion

        #region CORE FUNCTIONALITY
        /// <summary>
        /// Stores the game and manager first, because the load builds sprites from MyGame. It then
        /// loads the numbered level file; levelNr 3 resolves to "../../Levels/level3.tmx" relative
        /// to the process working directory.
        /// </summary>
        public void SubPrepare(MyGame game, MapManagerGameComponent manager, int levelNr)
        {
            this.MyGame = game;
            this.MyManager = manager;

            String filename = String.Format("../../Levels/level{0}.tmx", levelNr);
            this.LoadXmlFile(filename);
        }

        /// <summary>
        /// Takes the level down by removing tile sprites from the game components and hiding and
        /// releasing shots and explosions. It also calls Unprepare on every ground and air enemy.
        /// It needs MyGame, so it assumes SubPrepare has run.
        /// </summary>
        public void SubUnprepare()
        {
            // Remove all the visual sprites; a level file that failed to load may have left none
            if (this.MapTileItems != null)
            {
                foreach (MapTileItem mti in this.MapTileItems)
                {
                    if (mti != null)
                    {
                        if (mti.Sprite != null)
                        {
                            this.MyGame.Components.Remove(mti.Sprite);
                        }
                    }
                }
            }

            // Shots are hidden before UnprepareItem so none stays drawn.
            foreach (PlayerShot ps in this.playerShots)
            {
                ps.Show(false);
                ps.UnprepareItem();
            }

            foreach (PlayerShot ps in this.playerShots)
            {
                ps.Show(false);
                ps.UnprepareItem();
            }

            foreach (LargeExplosion le in this.largeExplosions)
            {
                le.Show(false);
                le.UnprepareItem();
            }

            foreach (MediumExplosion me in this.mediumExplosions)
            {
                me.Show(false);
                me.UnprepareItem();
            }

            foreach (SmallExplosion se in this.smallExplosions)
            {
                se.Show(false);
                se.UnprepareItem();
            }

            // Enemies release their own visuals through Unprepare instead of Show/UnprepareItem.
            foreach (GroundEnemy ge in this.groundEnemyList)
            {
                ge.Unprepare();
            }

            foreach (AirEnemy ae in this.airEnemyList)
            {
                ae.Unprepare();
            }
        }
        /// <summary>
        /// Per-frame entry point. Firing, collisions and enemy thinking run only in game mode with
        /// user input allowed and a valid level. The repositioning passes below run in every mode,
        /// and each one checks the mode itself.
        /// </summary>
        public void SubUpdate()
        {
            // Pausing returns before the repositioning passes too, so every sprite keeps its last
            // on-screen placement while paused.
            if (this.MyManager.GamePaused == true)
            {
                return;
            }

            if (this.MyGame.CurrentGameMode == GameMode.Ingame)
            {
                if (this.MyManager.AllowUserInput == true && this.isValidLevelLoaded == true)
                {
                    // Spawn a player shot when fire is pressed and the cooldown has run out
                    if (this.shotFrameInterval == 0)
                    {
                        if (this.MyManager.AllowUserInput == true)
                        {
                            if (this.MyGame.FirePressed == true)
                            {
                                // Start frame cooldown
                                this.shotFrameInterval = maxShotFrameInterval;

                                // The shot starts at the player's own map position and height and
                                // then flies along the manager's forward vector.
                                SpawnPlayerShot(this.PlayerOffsetMapPosition, this.PlayerMapHeight);

                                // Play sound effect
                                if (this.MyGame.SfxOn == true)
                                {
                                    this.MyGame.PlayerFireShotSound.Play();
                                }
                            }
                        }
                    }
                    else if (this.shotFrameInterval > 0)
                    {
                        // Counts down only on frames where no shot was fired; the branch above
                        // resets the counter when firing.
                        this.shotFrameInterval--;
                    }

                    // The player checks run before the enemies think, so a collision found this
                    // frame starts DestroyPlayer before HandleGroundEnemy and HandleAirEnemy run.
                    this.CheckPlayerMapCollision();
                    this.CheckPlayerAirCollision();
                    this.HandleGroundEnemy();
                    this.HandleAirEnemy();
                }
            }


            // Update map sprites [Must be done last]
            this.UpdateMapBasedOnMapCenterPosition();
            // Update playerShots
            this.UpdatePlayerShotBasedOnMapCenterPosition();
            // Update Larger Explosion
            this.UpdateLargeExplosionBasedOnMapCenterPosition();
            // Update Medium Explosion
            this.UpdateMediumExplosionBasedOnMapCenterPosition();
            // Update Small Explosion
            this.UpdateSmallExplosionBasedOnMapCenterPosition();
        }
        #endregion


        /// <summary>
        /// Row-major lookup. With MapWidth 20, cell (x=3, y=2) is element 2*20+3 = 43 of that
        /// layer. Values are the file's IDs minus one, so -1 marks an empty cell.
        /// </summary>
        private int ReadMapTileNr(int layer, int x, int y)
        {
            return this.mapBinaryData[layer][(y * this.MapWidth) + x];
        }
        /// <summary>
        /// Writes with the same row-major index as ReadMapTileNr, so the two stay interchangeable.
        /// </summary>
        private void SetMapTileNr(int tileNr, int layer, int x, int y)
        {
            this.mapBinaryData[layer][(y * this.MapWidth) + x] = tileNr;
        }

        /// <summary>
        /// Classifies a cell by which 64-wide band its tile number falls in; for example, 195 gives
        /// EnemyGround and 200 gives EnemyAir. An empty cell (-1) or any number above 255 falls
        /// through to Empty.
        /// </summary>
        private MapItemType ReadMapItemTypeFromTileNr(int layer, int x, int y)
        {
            int tileNr = this.ReadMapTileNr(layer, x, y);

            //* 256 total tiles
            //* 64 floor tiles              - start at 0
            //* 64 indestructable tiles     - start at 64
            //* 64 enemy structure tiles    - start at 128
            //* 6 enemy ground tiles        - start at 192
            //* 58 enemy air tiles          - start at 198 . end at 255

            // Floor tile
            if (tileNr >= 0 && tileNr <= 63)
            {
                return MapItemType.Floor;
            }

            // Indestructable tile
            if (tileNr >= 64 && tileNr <= 127)
            {
                return MapItemType.IndestructableTile;
            }

            // Enemy structure
            if (tileNr >= 128 && tileNr <= 191)
            {
                return MapItemType.EnemyStructure;
            }


            // Enemy ground
            if (tileNr >= 192 && tileNr <= 197)
            {
                return MapItemType.EnemyGround;
            }

            // Enemy air
            if (tileNr >= 198 && tileNr <= 255)
            {
                return MapItemType.EnemyAir;
            }

            return MapItemType.Empty;
        }

        /// <summary>
        /// Linear scan over every layer of MapTileItems. It measures the 2D distance from position
        /// to each tile's centre (its Position plus (8,12)) and breaks exact distance ties by the
        /// smaller height difference. Null and Empty tiles are skipped. If nothing qualifies it
        /// returns -1 and finalMinDistance gets the int.MaxValue sentinel.
        /// </summary>
        private int FindNearestMapTileToPositionAndHeight(Vector2 position, float height, 
            ref float finalMinDistance)
        {
            int minTileIndex = -1;
            // Both minimums start at int.MaxValue converted to float, so the first real tile
            // always wins the comparison.
            float minDistance = int.MaxValue;
            float minHeightDistance = int.MaxValue;

            for (int i = 0; i < this.MapTileItems.Length; i++)
            {
                if (this.MapTileItems[i] != null)
                {
                    if (this.MapTileItems[i].Type == MapItemType.Empty)
                        continue;

                    // Calculate the distance of this tile from player position - which is at center of this tile
                    Vector2 tilePosition = this.MapTileItems[i].Position;
                    // A tile at Position (32, 8) has its centre at (40, 20). A player at (40, 24)
                    // is then 4 units from it.
                    tilePosition.X += 8.0f;
                    tilePosition.Y += 12.0f;
                    tilePosition = tilePosition - position;
                    float distance = tilePosition.Length();
                    float heightDistance = Math.Abs(this.MapTileItems[i].Height - height);

                    if (distance < minDistance)
                    {
                        minTileIndex = i;
                        minDistance = distance;
                        minHeightDistance = heightDistance;
                    }
                    else if (distance == minDistance)
                    {
                        // If same 2d distance then choose closest height tile
                        if (heightDistance < minHeightDistance)
                        {
                            minTileIndex = i;
                            minDistance = distance;
                            minHeightDistance = heightDistance;
                        }
                    }
                }
            }

            finalMinDistance = minDistance;
            return minTileIndex;
        }

        /// <summary>
        /// Truncates height / BASEHEIGHT to pick a tile draw layer. A height of 2.5 * BASEHEIGHT
        /// gives 2 and so MapLayer2Tiles. Quotients outside 0 to 4 hit the default and keep
        /// MapLayer0Tiles.
        /// </summary>
        private DisplayLayer FindTileLayerForHeight(float height)
        {
            DisplayLayer layer = DisplayLayer.MapLayer0Tiles;

            switch ((int)(height / DisplayPixelLayerDepth.BASEHEIGHT))
            {
                case 0: layer = DisplayLayer.MapLayer0Tiles; break;
                case 1: layer = DisplayLayer.MapLayer1Tiles; break;
                case 2: layer = DisplayLayer.MapLayer2Tiles; break;
                case 3: layer = DisplayLayer.MapLayer3Tiles; break;
                case 4: layer = DisplayLayer.MapLayer4Tiles; break;
                default: break;
            }

            return layer;
        }

        /// <summary>
        /// Ends the run. It unprepares every enemy, spawns a large explosion at the player's offset
        /// position, plays the hit sound if effects are on, and asks the manager for the end hold
        /// sequence.
        /// </summary>
        public void DestroyPlayer()
        {
            // Clear ground enemy list - deletes the tiles
            foreach (GroundEnemy ge in this.groundEnemyList)
            {
                ge.Unprepare();
            }

            // Clear air enemy list - deletes the tiles
            foreach (AirEnemy ae in this.airEnemyList)
            {
                ae.Unprepare();
            }

            // Spawn a LARGE explosion at player position
            this.SpawnLargeExplosion(this.PlayerOffsetMapPosition, this.PlayerMapHeight);
            // Play large explosion sound
            if (this.MyGame.SfxOn == true)
            {
                this.MyGame.LargeHitSound.Play();
            }

            // Play end scene
            this.MyManager.PlayEndHoldSequence();
        }

        /// <summary>
        /// Treats the single nearest non-empty tile in 2D as the only collision candidate, however
        /// far away it is. Floor tiles are passed over. Any other type within 4 height units kills;
        /// a player at height 10 against a wall at height 7 differs by 3 and is destroyed.
        /// </summary>
        private void CheckPlayerMapCollision()
        {
            float minDistance = 0.0f;
            int minDistanceIndex = FindNearestMapTileToPositionAndHeight(this.PlayerOffsetMapPosition, this.PlayerMapHeight, ref minDistance);
            if (minDistanceIndex != -1)
            {
                // The tile we might have collided with
                MapTileItem collideItem = MapTileItems[minDistanceIndex];
                float heightDistance = Math.Abs(this.PlayerMapHeight - collideItem.Height);

                // Player colliding with floor tile is allowed
                if (collideItem.Type != MapItemType.Floor)
                {
                    if (heightDistance <= 4.0f)
                    {
                        DestroyPlayer();
                    }
                }
            }
        }

        /// <summary>
        /// An air enemy kills the player when their centres are closer than 8 map units (strictly)
        /// and their heights differ by at most 4. The collider sits at its tile's centre, so both
        /// sides compare centre points.
        /// </summary>
        private void CheckPlayerAirCollision()
        {
            for (int i = 0; i < this.airEnemyList.Count; i++)
            {
                AirEnemy enemy = this.airEnemyList[i];

                if ((this.PlayerOffsetMapPosition - enemy.MapItem.GetPosition()).Length() < 8.0f)
                {
                    if (Math.Abs(this.PlayerMapHeight - enemy.MapItem.GetHeight()) <= 4.0f)
                    {
                        DestroyPlayer();
                    }
                }
            }
        }

        // Loads XML filename and creates and initializes apropriate map tile sets including their 'collidingness' and their
        // sprite visuals.
        // If successful => returns true.
        // If failure => return false
        private bool LoadXmlFile(string filename)
        {
            // The document lives only for this call; BuildMapBinaryData reads it through the field
            // while the try block runs.
            doc = new XmlDocument();

            try
            {
                doc.Load(filename);
                // Set before building because BuildMapBinaryData and BuildMapSprites both return
                // early while the flag is false.
                this.isValidLevelLoaded = true;

                // Load map information into our binary map representation.
                this.BuildMapBinaryData();

                // Old sprites must leave the components before BuildMapSprites replaces the array,
                // since removal walks the current MapTileItems.
                this.RemoveAllMapSpritesFromComponents();

                // From the current binary map representation we build the MapItems
                this.BuildMapSprites();

                // Enemy extraction runs after the sprites are added, because air extraction
                // removes its tiles' sprites from the components again.
                this.AddAllMapSpritesToComponents();

                // Find all ground enemies
                this.ExtractGroundEnemiesFromMap();

                // Find all air enemies
                this.ExtractAirEnemiesFromMap();

                return true;
            }
            catch (Exception)
            {
                // Any parse or file error ends up here. The method clears the flag, so the
                // per-frame updates skip the level, returns false and leaves whatever was built up
                // to that point.
                this.isValidLevelLoaded = false;
                return false;
            }
            finally
            {
                // Drops the document on both success and failure, so the parsed XML is not kept
                // beyond the load.
                doc = null;
            }
        }

        // Build the binary representation of the map from TiledMap XmlDocument
        private void BuildMapBinaryData()
        {
            // Num layers... but before we find them .. throw away data
            this.mapBinaryData = new int[5][];

            // Every exit leaves five fresh layer slots. An early return leaves them all null and
            // keeps the previous MapWidth and MapHeight.
            if (this.isValidLevelLoaded == false)
                return;

            // Find map node's size info
            XmlNodeList mapNodes = doc.GetElementsByTagName("map");
            if (mapNodes.Count == 0)
            {
                return;
            }

            // Find layers
            XmlNodeList layerNodes = doc.GetElementsByTagName("layer");
            if (layerNodes.Count == 0)
            {
                return;
            }

            // Get map size info
            this.MapWidth = int.Parse(mapNodes[0].Attributes.GetNamedItem("width").Value);
            this.MapHeight = int.Parse(mapNodes[0].Attributes.GetNamedItem("height").Value);

            // Iterate over layers and grab binary representation
            for (int layerId = 0; layerId < layerNodes.Count; layerId++)
            {
                // Get the current layer
                XmlNode layerNode = layerNodes[layerId];

                // Get the name of the current layer
                int layerName = int.Parse(layerNode.Attributes.GetNamedItem("name").Value);

                // Loop over all children of this layer
                foreach (XmlNode dataNode in layerNode.ChildNodes)
                {
                    if (dataNode.Name != "data")
                    {
                        // Continue for other childnodes
                        continue;
                    }

                    // We have found data node, parse the value
                    String[] dataStrValues = dataNode.InnerText.Replace("\r\n", "").Split(new char[] { ',' });
                    int dataIntValuesLen = dataStrValues.Count();
                    int[] dataIntValues = new int[dataIntValuesLen];
                    for (int x = 0; x < dataIntValuesLen; x++)
                    {
                        int val = int.Parse(dataStrValues[x]);
                        // Tiled writes 0 for an empty cell and 1-based IDs otherwise. After the
                        // shift, empty becomes -1 and the sheet's first tile becomes 0, which
                        // BuildMapSprites relies on.
                        dataIntValues[x] = val - 1;
                    }

                    // Store in our format
                    this.mapBinaryData[layerName] = dataIntValues;
                }
            }
        }
        /// <summary>
        /// Creates one MapTileItem per non-empty cell across five layers. Each gets its type, grid
        /// coordinates, staggered map position, layer height, one hit point and a SpriteGameVisual
        /// cut from the tile sheet. Empty cells stay null. The array is reallocated before the
        /// validity check, so even a failed load leaves it sized to the current dimensions.
        /// </summary>
        private void BuildMapSprites()
        {
            // Resize tiles
            this.MapTileItems = new MapTileItem[5 * this.MapWidth * this.MapHeight];

            if (this.isValidLevelLoaded == false)
                return;

            // Every layer 0 to 4 is read, so each mapBinaryData slot must be filled by then or
            // ReadMapTileNr throws into LoadXmlFile's catch.
            for (int layer = 0; layer <= 4; layer++)
            {
                // Each layer gets its own draw order, so higher map layers draw over lower ones.
                int drawOrder = (int)DisplayLayer.MapLayer0Tiles;
                if (layer == 0) { drawOrder = (int)DisplayLayer.MapLayer0Tiles; }
                else if (layer == 1) { drawOrder = (int)DisplayLayer.MapLayer1Tiles; }
                else if (layer == 2) { drawOrder = (int)DisplayLayer.MapLayer2Tiles; }
                else if (layer == 3) { drawOrder = (int)DisplayLayer.MapLayer3Tiles; }
                else if (layer == 4) { drawOrder = (int)DisplayLayer.MapLayer4Tiles; }

                // Height is layer * BASEHEIGHT, and odd rows shift 8 units right to form the
                // isometric stagger while each row advances only 4 units down.
                for (int mapY = 0; mapY < this.MapHeight; mapY++)
                {
                    // Offset every other row for isoprojection
                    int offsetXMultiplier = mapY % 2;

                    // Worked example with MapWidth 20 and MapHeight 10: layer 2, x=3, y=5 lands at
                    // index 2*200 + 5*20 + 3 = 503. Row 5 is odd, so the position is (3*16 + 8,
                    // 5*4) = (56, 20).
                    for (int mapX = 0; mapX < this.MapWidth; mapX++)
                    {
                        // Tile nr from binary data
                        int tileNr = ReadMapTileNr(layer, mapX, mapY);

                        // Calc index position of MapTileItem in our array
                        int currentIndex = (layer * (this.MapWidth * this.MapHeight)) + (mapY * this.MapWidth) + mapX;

                        // Only add SpriteGameVisual [Mapbased] if tile is not zero
                        if (tileNr >= 0)
                        {
                            // Create map tile item
                            this.MapTileItems[currentIndex] = new MapTileItem();

                            // Tiletype?
                            this.MapTileItems[currentIndex].Type = ReadMapItemTypeFromTileNr(layer, mapX, mapY);

                            // Store tilenr
                            this.MapTileItems[currentIndex].TileNr = tileNr;

                            // Store X, Y coordinates
                            this.MapTileItems[currentIndex].XCoordinate = mapX;
                            // Grid coordinates and layer index stay on the item; shot collision
                            // later reads LayerIndex to decide whether a crater is drawn.
                            this.MapTileItems[currentIndex].YCoordinate = mapY;

                            // Store LayerIndex
                            this.MapTileItems[currentIndex].LayerIndex = layer;

                            // Position on map canvas
                            this.MapTileItems[currentIndex].Position = new Vector2(mapX * 16.0f + (offsetXMultiplier * 8.0f), mapY * 4.0f);

                            // Height in virtual 3d map coordinates [0 - 27] (Always ads up to 7/16/7)
                            this.MapTileItems[currentIndex].Height = layer * DisplayPixelLayerDepth.BASEHEIGHT;

                            // Pixel Size of the Position aabb
                            this.MapTileItems[currentIndex].PixelSize = new int[] { 16, 16 };

                            // Map Item State
                            this.MapTileItems[currentIndex].State = MapItemState.Alive;

                            // Hit Points left
                            this.MapTileItems[currentIndex].HitPoints = 1;

                            // Create gamecomponent visual
                            this.MapTileItems[currentIndex].Sprite = new SpriteGameVisual(this.MyGame);
                            // The sprite is created with Enabled false and Visible true. It joins
                            // the game components only later, in AddAllMapSpritesToComponents.
                            this.MapTileItems[currentIndex].Sprite.DrawOrder = drawOrder;
                            this.MapTileItems[currentIndex].Sprite.Enabled = false;
                            this.MapTileItems[currentIndex].Sprite.UpdateOrder = 1;
                            this.MapTileItems[currentIndex].Sprite.SourceImage = this.MyGame.TilesTexture;
                            // The tile sheet is 64 tiles wide and 16 pixels per tile; tile 130 is
                            // cut from (130 % 64 * 16, 130 / 64 * 16) = (32, 32).
                            this.MapTileItems[currentIndex].Sprite.SourceRectangle = new Rectangle((tileNr % 64) * 16, (tileNr / 64) * 16, 16, 16);
                            this.MapTileItems[currentIndex].Sprite.TargetPosition = new Vector2(0, 0);
                            this.MapTileItems[currentIndex].Sprite.TargetSize = new Vector2(16.0f, 16.0f);
                            this.MapTileItems[currentIndex].Sprite.Visible = true;
                        }
                        else
                        {
                            // No tile here
                            this.MapTileItems[currentIndex] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the ground enemy list by unpreparing the old entries and scanning every layer
        /// for EnemyGround tiles (numbers 192 to 197). Each tile's number picks a type, shot timing
        /// and view range. The enemy keeps its tile index so shot collision can later find it
        /// through DestroyGroundEnemy. Unlike air enemies, the tile and its sprite stay on the map.
        /// </summary>
        private void ExtractGroundEnemiesFromMap()
        {
            if (this.groundEnemyList.Count > 0)
            {
                // Remove them all !
                foreach (GroundEnemy ge in this.groundEnemyList)
                {
                    ge.Unprepare();
                }
            }

            // A fresh list is created instead of cleared, after the old entries have been
            // unprepared.
            this.groundEnemyList = new List<GroundEnemy>();

            // Scan for Ground Enemies
            for (int i = 0; i < this.MapTileItems.Length; i++)
            {
                MapTileItem tileItem = this.MapTileItems[i];

                if (tileItem == null)
                    continue;

                if (tileItem.Type == MapItemType.EnemyGround)
                {
                    // Found item !
                    GroundEnemy enemy = new GroundEnemy();
                    GroundEnemyType type = GroundEnemyType.None;
                    int tileNr = tileItem.TileNr;

                    // Ranges are in map units, where one tile is 16 wide. Bunker1 sees 7*16 = 112
                    // units and RocketLauncher1 sees 9*16 = 144 units with a 360 shot counter
                    // against 300 for the rest.
                    switch (tileNr)
                    {
                        case 192:
                            type = GroundEnemyType.Turret1;
                            enemy.LastShotCounter = 0;
                            enemy.MaxShotCounter = 300;
                            enemy.ViewRange = 80.0f;
                            break;
                        case 193:
                            type = GroundEnemyType.Turret2;
                            enemy.LastShotCounter = 0;
                            enemy.MaxShotCounter = 300;
                            enemy.ViewRange = 80.0f;
                            break;
                        case 194:
                            type = GroundEnemyType.Turret3;
                            enemy.LastShotCounter = 0;
                            enemy.MaxShotCounter = 300;
                            enemy.ViewRange = 80.0f;
                            break;
                        case 195:
                            type = GroundEnemyType.Turret4;
                            enemy.LastShotCounter = 0;
                            enemy.MaxShotCounter = 300;
                            enemy.ViewRange = 80.0f;
                            break;
                        case 196:
                            type = GroundEnemyType.Bunker1;
                            enemy.LastShotCounter = 0;
                            enemy.MaxShotCounter = 300;
                            enemy.ViewRange = (7.0f * 16.0f);
                            break;
                        case 197:
                            type = GroundEnemyType.RocketLauncher1;
                            enemy.LastShotCounter = 0;
                            enemy.MaxShotCounter = 360;
                            enemy.ViewRange = (9.0f * 16.0f);
                            break;
                    }

                    // Store it's type
                    enemy.Type = type;

                    // Add to the list
                    enemy.mapTileItemIndex = i;

                    // Prepare receives this manager, so the enemy can reach level data through it.
                    enemy.Prepare(this);

                    this.groundEnemyList.Add(enemy);
                }
            }
        }

        /// <summary>
        /// Replaces the air enemy list by scanning for EnemyAir tiles. Tile 198 gets a collider at
        /// the tile centre, 4 units above the tile's height, and a shadow at ground height 0. It
        /// also gets a view range of 5*16 = 80 and a die range of 15*16 = 240. Every EnemyAir tile,
        /// listed or not, is then removed from the map array and its sprite dropped from the
        /// components, so map collision and drawing no longer see it.
        /// </summary>
        private void ExtractAirEnemiesFromMap()
        {
            if (this.airEnemyList.Count > 0)
            {
                // Remove them all !
                foreach (AirEnemy ae in this.airEnemyList)
                {
                    ae.Unprepare();
                }
            }

            this.airEnemyList = new List<AirEnemy>();

            // Scan for Air Enemies
            for (int i = 0; i < this.MapTileItems.Length; i++)
            {
                MapTileItem tileItem = this.MapTileItems[i];

                if (tileItem == null)
                    continue;

                if (tileItem.Type == MapItemType.EnemyAir)
                {
                    // Found item !
                    AirEnemy enemy = new AirEnemy();

                    // Create its 'collider'
                    enemy.MapItem = null;

                    // Switch by tile nr given
                    int tileNr = tileItem.TileNr;

                    // Only tile 198 gets a collider, a shadow and its ranges. Other air tile
                    // numbers leave MapItem and MapItemShadow null and are not listed.
                    if (tileNr == 198)
                    {
                        // For this thing create a standard collider
                        // Prepare the logic MapItem for this visual => connect visual -> logic
                        EnemyAirCollider collider = new EnemyAirCollider();
                        // The collider is prepared and shown here, so the air enemy's visual is
                        // its collider and not the map tile.
                        collider.PrepareItem(this.MyGame);
                        collider.Phase = AirEnemyColliderPhase.None;
                        collider.SetPosition(tileItem.Position + new Vector2(8.0f, 12.0f));
                        collider.SetHeight(tileItem.Height + 4.0f);
                        collider.Show(true);

                        enemy.LastShotCounter = 0;
                        enemy.MaxShotCounter = 300;
                        enemy.ViewRange = (5.0f * 16.0f);
                        enemy.DieRange = (15.0f * 16.0f);
                        
                        enemy.MapItem = collider;

                        GenericAirShadow shadow = new GenericAirShadow();
                        shadow.PrepareItem(this.MyGame);
                        // Same centre offset (8, 12) as the collider, but at height 0, so the
                        // shadow marks the ground point under the enemy.
                        shadow.SetPosition(tileItem.Position + new Vector2(8.0f, 12.0f));
                        shadow.SetHeight(0.0f);

                        enemy.MapItemShadow = shadow;
                    }

                    // Add to the list
                    enemy.mapTileItemIndex = i;
                    // Prepare runs for every EnemyAir tile, but only enemies that received a
                    // collider are kept in the list.
                    enemy.Prepare(this);

                    if (enemy.MapItem != null) this.airEnemyList.Add(enemy);

                    // Now destroy tile ! We do not want it -_-
                    if (this.MapTileItems[i].Sprite != null)
                    {
                        // Removing the sprite from the components works here because LoadXmlFile
                        // added all map sprites before this scan.
                        this.MapTileItems[i].Sprite.Visible = false;
                        this.MyGame.Components.Remove(this.MapTileItems[i].Sprite);
                        this.MapTileItems[i].Sprite = null;
                    }
                    // Nulling the slot makes FindNearestMapTileToPositionAndHeight and the sprite
                    // passes skip this cell from now on.
                    this.MapTileItems[i] = null;
                }
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries still to be visited. It removes every
        /// enemy tied to the tile index, not just the first.
        /// </summary>
        private void DestroyGroundEnemy(int tileIndex)
        {
            for (int i = this.groundEnemyList.Count - 1; i >= 0; i--)
            {
                if (this.groundEnemyList[i].mapTileItemIndex == tileIndex)
                {
                    this.groundEnemyList[i].Unprepare();
                    this.groundEnemyList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Lets each ground enemy act once per frame; nothing is removed here, so a foreach over
        /// the list is used.
        /// </summary>
        private void HandleGroundEnemy()
        {
            // Iterate over all ground enemies and spawn shots
            foreach (GroundEnemy ge in this.groundEnemyList)
            {
                ge.Think();
            }
        }

        /// <summary>
        /// Think returning true means the enemy is finished. Its collider and shadow are hidden and
        /// released, and it is dropped. The loop runs backwards so RemoveAt leaves unvisited
        /// entries in place.
        /// </summary>
        private void HandleAirEnemy()
        {
            // Iterate over all air enemies and spawn shots
            for (int i = this.airEnemyList.Count - 1; i >= 0; i--)
            {
                AirEnemy ae = this.airEnemyList[i];

                if (ae.Think() == true)
                {
                    ae.MapItem.Show(false);
                    ae.MapItem.UnprepareItem();
                    ae.MapItemShadow.Show(false);
                    ae.MapItemShadow.UnprepareItem();
                    this.airEnemyList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Rewrites an existing tile as a floor crater: Type becomes Floor and the sprite is
        /// redrawn from craterTileNr at layer 0 draw order. Floor is skipped by the player
        /// collision check and matches no branch in shot collision, so later shots and the player
        /// pass over it. It assumes the tile and its sprite are non-null.
        /// </summary>
        private void BuildCraterInMap(int index)
        {
            this.MapTileItems[index].Type = MapItemType.Floor;
            this.MapTileItems[index].Sprite.DrawOrder = (int)DisplayLayer.MapLayer0Tiles;
            this.MapTileItems[index].Sprite.Enabled = false;
            this.MapTileItems[index].Sprite.UpdateOrder = 1;
            this.MapTileItems[index].Sprite.SourceImage = this.MyGame.TilesTexture;
            this.MapTileItems[index].Sprite.SourceRectangle = new Rectangle((craterTileNr % 64) * 16, (craterTileNr / 64) * 16, 16, 16);
            this.MapTileItems[index].Sprite.TargetPosition = new Vector2(0, 0);
            this.MapTileItems[index].Sprite.TargetSize = new Vector2(16.0f, 16.0f);
            this.MapTileItems[index].Sprite.Visible = true;
        }

        /// <summary>
        /// Registers every tile sprite with the game components. Calling it twice adds the same
        /// sprites twice, so it is paired with RemoveAllMapSpritesFromComponents in LoadXmlFile.
        /// </summary>
        public void AddAllMapSpritesToComponents()
        {
            if (this.MapTileItems != null)
            {
                foreach (MapTileItem mti in this.MapTileItems)
                {
                    if (mti != null)
                    {
                        if (mti.Sprite != null)
                        {
                            this.MyGame.Components.Add(mti.Sprite);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Null-safe on the array, on empty cells and on sprites already dropped by air enemy
        /// extraction.
        /// </summary>
        public void RemoveAllMapSpritesFromComponents()
        {
            if (this.MapTileItems != null)
            {
                foreach (MapTileItem mti in this.MapTileItems)
                {
                    if (mti != null)
                    {
                        if (mti.Sprite != null)
                        {
                            this.MyGame.Components.Remove(mti.Sprite);
                        }
                    }
                }
            }
        }

        // Set visibility of all graphical elements in map
        public void ShowAllMapSprites(bool flag)
        {
            // Assigns Visible only when it differs from the requested flag, leaving unchanged
            // sprites untouched.
            if (this.MapTileItems != null)
            {
                foreach (MapTileItem mti in this.MapTileItems)
                {
                    if (mti != null)
                    {
                        if (mti.Sprite != null)
                        {
                            if (mti.Sprite.Visible != flag)
                            {
                                mti.Sprite.Visible = flag;
                            }
                        }
                    }
                }
            }
        }

        // Move all map tiles around according to the MapCenter position
        public void UpdateMapBasedOnMapCenterPosition()
        {
            // Skipped outside game mode and before a valid load, so a failed level never walks a
            // half-built array.
            if (this.MyGame.CurrentGameMode == GameMode.Ingame)
            {
                if (this.isValidLevelLoaded == false)
                {
                    return;
                }

                // Walks layer, row and column with the same index formula as BuildMapSprites. Air
                // enemy shadows are then repositioned, because their tiles were removed from the
                // array.
                for (int layer = 0; layer <= 4; layer++)
                {
                    for (int mapY = 0; mapY < this.MapHeight; mapY++)
                    {
                        for (int mapX = 0; mapX < this.MapWidth; mapX++)
                        {
                            int currentIndex = (layer * (this.MapWidth * this.MapHeight)) + (mapY * this.MapWidth) + mapX;

                            if (MapTileItems[currentIndex] != null)
                            {
                                if (MapTileItems[currentIndex].Sprite != null)
                                {
                                    MapTileItems[currentIndex].UpdateBasedOnMapCenterPosition(this.PlayerMapPosition,
                                        this.MapScreenCenterAnchorPosition);
                                }
                            }
                        }
                    }
                }

                // Update air enemy shadows
                for (int i = 0; i < this.airEnemyList.Count; i++)
                {
                    this.airEnemyList[i].UpdateBasedOnMapCenterPosition();
                }
            }
        }

        // Spawn a player shot at a position
        private void SpawnPlayerShot(Vector2 mapPosition, float mapHeight)
        {
            // Each shot is a new object prepared against the game; it stays in playerShots until
            // its lifetime runs out.
            PlayerShot ps = new PlayerShot();
            ps.PrepareItem(this.MyGame);

            ps.SetPosition(mapPosition);
            ps.SetHeight(mapHeight);
            
            // Auto play
            ps.IsPlaying = true;
        

            // The update pass moves, shows and collides shots in this list.
            this.playerShots.Add(ps);
        }

        // Move all playershots around according to the MapCenter position
        private void UpdatePlayerShotBasedOnMapCenterPosition()
        {
            // Walks backwards because expired shots are removed with RemoveAt inside the loop.
            if (this.playerShots.Count > 0)
            {
                if (this.MyGame.CurrentGameMode == GameMode.Ingame)
                {
                    for (int i = this.playerShots.Count - 1; i >= 0; i--)
                    {
                        PlayerShot ps = this.playerShots[i];

                        if (ps.IsPlaying == true)
                        {
                            // Each frame adds UnitMapForward * PlayerShotSpeed to the position, so
                            // the shot keeps its height and flies in the manager's current forward
                            // direction.
                            Vector2 pos = ps.GetPosition() + (this.MyManager.UnitMapForward * this.PlayerShotSpeed);
                            
                            // Move it in the forward map direction
                            ps.SetPosition(pos);

                            ps.UpdateBasedOnMapCenterPosition(this.PlayerMapPosition,
                                this.MapScreenCenterAnchorPosition);
                            ps.Show(true);
                            // A shot is moved and shown before its lifetime is checked. A shot
                            // zeroed by a hit therefore draws one more moved frame, drops to -1
                            // and is removed on the next pass.
                            ps.LifetimeFrames--;

                            if (ps.LifetimeFrames <= 0)
                            {
                                ps.IsPlaying = false;
                                ps.UnprepareItem();
                                this.playerShots.RemoveAt(i);
                            }
                            else
                            {
                                // Collide with map
                                {
                                    // The seed is overwritten by the search; a -1 result means
                                    // there was no tile to hit.
                                    float minDistance = int.MaxValue;
                                    int minDistanceIndex = FindNearestMapTileToPositionAndHeight(ps.GetPosition(), ps.GetHeight(), ref minDistance);

                                    if (minDistanceIndex != -1)
                                    {
                                        // The tile we might have collided with
                                        MapTileItem collideItem = MapTileItems[minDistanceIndex];
                                        float heightDistance = Math.Abs(ps.GetHeight() - collideItem.Height);

                                        // Only allow if height distance is withing 1 step (7 units)
                                        if (heightDistance <= 7.0f)
                                        {
                                            Vector2 collideCenter = collideItem.GetPosition();
                                            collideCenter.X += 8.0f;
                                            collideCenter.Y += 12.0f;
                                            float collideHeight = collideItem.GetHeight();

                                            // Destroy
                                            if (collideItem.Type == MapItemType.DestructableTile)
                                            {
                                                ps.LifetimeFrames = 0;
                                                this.SpawnMediumExplosion(collideCenter, collideHeight);
                                                if (collideItem.LayerIndex == 0)
                                                {
                                                    this.BuildCraterInMap(minDistanceIndex);
                                                }
                                                this.MyManager.RequestedPlayerScore += 10;
                                            }
                                            // Indestructable
                                            else if (collideItem.Type == MapItemType.IndestructableTile)
                                            {
                                                ps.LifetimeFrames = 0;
                                                this.SpawnSmallExplosion(ps.GetPosition(), ps.GetHeight());
                                                
                                                if (this.MyGame.SfxOn == true)
                                                {
                                                    this.MyGame.SmallHitSound.Play();
                                                }
                                            }
                                            // Structure
                                            else if (collideItem.Type == MapItemType.EnemyStructure)
                                            {
                                                ps.LifetimeFrames = 0;
                                                this.SpawnLargeExplosion(collideCenter, collideHeight);
                                                
                                                if (this.MyGame.SfxOn == true)
                                                {
                                                    this.MyGame.LargeHitSound.Play();
                                                }

                                                // 'Destroy'
                                                if (collideItem.LayerIndex == 0)
                                                {
                                                    this.BuildCraterInMap(minDistanceIndex);
                                                }
                                                this.MyManager.RequestedPlayerScore += 25;
                                            }
                                            // Ground Enemy
                                            else if (collideItem.Type == MapItemType.EnemyGround)
                                            {
                                                ps.LifetimeFrames = 0;
                                                this.SpawnLargeExplosion(collideCenter, collideHeight);
                                                
                                                if (this.MyGame.SfxOn == true)
                                                {
                                                    this.MyGame.LargeHitSound.Play();
                                                }

                                                // 'Destroy'
                                                if (collideItem.LayerIndex == 0)
                                                {
                                                    this.BuildCraterInMap(minDistanceIndex);
                                                }
                                                this.MyManager.RequestedPlayerScore += 25;
                                                this.DestroyGroundEnemy(minDistanceIndex);
                                            }
                                        }
                                    }
                                }

                                // Collide with opponent
                                if (ps.LifetimeFrames > 0)
                                {
                                    // The loop does not stop after a kill. Two air enemies within
                                    // 8 units and 4 height of the same shot both die, each adding
                                    // 20 points.
                                    for (int j = this.airEnemyList.Count - 1; j >= 0; j--)
                                    {
                                        AirEnemy enemy = this.airEnemyList[j];
                                        Vector2 enemyCenter = enemy.MapItem.GetPosition();
                                        float enemyHeight = enemy.MapItem.GetHeight();

                                        if ((ps.GetPosition() - enemyCenter).Length() <= 8.0f)
                                        {
                                            if (Math.Abs(ps.GetHeight() - enemyHeight) <= 4.0f)
                                            {
                                                // Kill it
                                                enemy.MapItem.Show(false);
                                                enemy.MapItem.UnprepareItem();
                                                enemy.MapItemShadow.Show(false);
                                                enemy.MapItemShadow.UnprepareItem();
                                                this.airEnemyList.RemoveAt(j);
                                                ps.LifetimeFrames = 0;
                                                this.SpawnMediumExplosion(enemy.MapItem.GetPosition(), enemy.MapItem.GetHeight());
                                                this.MyManager.RequestedPlayerScore += 20;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Shots no longer playing stay in the list but are hidden each frame.
                            ps.Show(false);
                        }
                    }
                }
                else
                {
                    // Find playerShots and make sure they are 'ingame' only 
                    foreach (PlayerShot ps in this.playerShots)
                    {
                        if (ps.IsPlaying == true)
                        {
                            ps.Show(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Large explosions start playing at once; the update pass drops them after IsPlaying turns
        /// false.
        /// </summary>
        private void SpawnLargeExplosion(Vector2 mapPosition, float mapHeight)
        {
            LargeExplosion le = new LargeExplosion();
            le.PrepareItem(this.MyGame);

            le.SetPosition(mapPosition);
            le.SetHeight(mapHeight);

            // Auto play
            le.IsPlaying = true;

            // Start at index 0
            // ... we are auto playing

            this.largeExplosions.Add(le);
        }

        // Move all largeExplosions around according to the MapCenter position
        private void UpdateLargeExplosionBasedOnMapCenterPosition()
        {
            // Playing explosions are repositioned and shown. Finished ones are hidden, released
            // and removed, walking backwards so RemoveAt is safe. Outside game mode they are only
            // hidden.
            if (this.largeExplosions.Count > 0)
            {
                if (this.MyGame.CurrentGameMode == GameMode.Ingame)
                {
                    for (int i = this.largeExplosions.Count - 1; i >= 0; i--)
                    {
                        LargeExplosion le = this.largeExplosions[i];

                        if (le.IsPlaying == true)
                        {
                            le.UpdateBasedOnMapCenterPosition(this.PlayerMapPosition,
                                this.MapScreenCenterAnchorPosition);
                            le.Show(true);
                        }
                        else
                        {
                            le.Show(false);
                            le.UnprepareItem();
                            this.largeExplosions.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    // Find large explosions and make sure they are 'ingame' only 
                    foreach (LargeExplosion le in this.largeExplosions)
                    {
                        if (le.IsPlaying == true)
                        {
                            le.Show(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same life cycle as the large explosion. It is used for destructible tiles and air enemy
        /// kills.
        /// </summary>
        private void SpawnMediumExplosion(Vector2 mapPosition, float mapHeight)
        {
            MediumExplosion me = new MediumExplosion();
            me.PrepareItem(this.MyGame);

            me.SetPosition(mapPosition);
            me.SetHeight(mapHeight);

            // Auto play
            me.IsPlaying = true;

            // Start at index 0
            // ... we are auto playing

            this.mediumExplosions.Add(me);
        }

        // Move all mediumExplosions around according to the MapCenter position
        private void UpdateMediumExplosionBasedOnMapCenterPosition()
        {
            // Mirrors the large explosion pass: reposition and show while playing, then release
            // and remove once finished.
            if (this.mediumExplosions.Count > 0)
            {
                if (this.MyGame.CurrentGameMode == GameMode.Ingame)
                {
                    for (int i = this.mediumExplosions.Count - 1; i >= 0; i--)
                    {
                        MediumExplosion me = this.mediumExplosions[i];

                        if (me.IsPlaying == true)
                        {
                            me.UpdateBasedOnMapCenterPosition(this.PlayerMapPosition,
                                this.MapScreenCenterAnchorPosition);
                            me.Show(true);
                        }
                        else
                        {
                            me.Show(false);
                            me.UnprepareItem();
                            this.mediumExplosions.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    // Find mediumExplosions and make sure they are 'ingame' only 
                    foreach (MediumExplosion me in this.mediumExplosions)
                    {
                        if (me.IsPlaying == true)
                        {
                            me.Show(false);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same life cycle as the other explosions. It is used when a shot strikes an
        /// indestructible tile.
        /// </summary>
        private void SpawnSmallExplosion(Vector2 mapPosition, float mapHeight)
        {
            SmallExplosion se = new SmallExplosion();
            se.PrepareItem(this.MyGame);

            se.SetPosition(mapPosition);
            se.SetHeight(mapHeight);

            // Auto play
            se.IsPlaying = true;

            // Start at index 0
            // ... we are auto playing

            this.smallExplosions.Add(se);
        }

        // Move all smallExplosions around according to the MapCenter position
        private void UpdateSmallExplosionBasedOnMapCenterPosition()
        {
            // Mirrors the other explosion passes. The reverse walk lets finished explosions be
            // removed in place.
            if (this.smallExplosions.Count > 0)
            {
                if (this.MyGame.CurrentGameMode == GameMode.Ingame)
                {
                    for (int i = this.smallExplosions.Count - 1; i >= 0; i--)
                    {
                        SmallExplosion se = this.smallExplosions[i];

                        if (se.IsPlaying == true)
                        {
                            se.UpdateBasedOnMapCenterPosition(this.PlayerMapPosition,
                                this.MapScreenCenterAnchorPosition);
                            se.Show(true);
                        }
                        else
                        {
                            se.Show(false);
                            se.UnprepareItem();
                            this.smallExplosions.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    // Find smallExplosions and make sure they are 'ingame' only 
                    foreach (SmallExplosion se in this.smallExplosions)
                    {
                        if (se.IsPlaying == true)
                        {
                            se.Show(false);
                        }
                    }
                }
            }
        }
    }
}
