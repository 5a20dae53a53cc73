/*
 * Checks single game rules through small test levels and directly built objects. These cover how
 * tile numbers become tiles and enemies, how a hit depends on its target, how close a crash is,
 * the draw layers by height, the score and menu display, ground enemy firing and missile steering.
 * Some tests set map counters or player positions by hand to reach a state at once. Others rely on
 * exact frame counts and heights, with 17 at the start and 0.35 a frame.
 */
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MiraTro.Tests
{
    /// <summary>The rules the jobs rest on, each through the game's own classes in a running game.</summary>
    public class RuleTests
    {
        [Fact]
        public void TileNumbersFallIntoTheirRanges()
        {
            using (var d = new GameDriver("types"))
            {
                d.Press(Keys.K);
                // Skipping 4 * 6 * 20 = 480 items reaches what the test takes as layer 4. Its
                // first nine slots hold two tiles of each kind in order, then an empty slot.
                var layer4 = d.Level.MapTileItems.Skip(4 * 6 * 20).Take(9).ToArray();
                Assert.Equal(new MapItemType?[] { MapItemType.Floor, MapItemType.Floor, MapItemType.IndestructableTile, MapItemType.IndestructableTile,
                    MapItemType.EnemyStructure, MapItemType.EnemyStructure, MapItemType.EnemyGround, MapItemType.EnemyGround, null }, layer4.Select(t => t?.Type));
                // The ground tiles make one Turret1 and one RocketLauncher1, in tile order.
                var ground = GameDriver.Get<IList>(d.Level, "groundEnemyList").Cast<GroundEnemy>().Select(g => g.Type);
                Assert.Equal(new[] { GroundEnemyType.Turret1, GroundEnemyType.RocketLauncher1 }, ground);
                Assert.Equal(1, d.Count("airEnemyList"));      // air tile 199 makes no enemy
                d.Frame(300);                                   // and play runs past it
            }
        }

        [Fact]
        public void AMalformedLevelLoadsAsInvalidAndPlayGoesOnWithoutIt()
        {
            using (var d = new GameDriver("malformed"))
            {
                d.StartGame();
                // The malformed level reports IsValidLevelLoaded as false, yet after 60 frames of
                // fire the game is still in play.
                Assert.False(d.Level.IsValidLevelLoaded);
                d.Frame(60, Keys.K);
                Assert.Equal(GameMode.Ingame, d.Game.CurrentGameMode);
            }
        }

        [Theory]
        [InlineData(2, true)]       // 17.7 is 3.7 above the wall on layer 2: a crash
        [InlineData(3, false)]      // 18.05 is 4.05 above it: clear
        public void TheShipCrashesIntoATileWithinFourHeightUnits(int climbFrames, bool crashes)
        {
            // Height rises 0.35 a frame from 17, so 2 and 3 frames of climbing give 17.7 and
            // 18.05. Against the wall on layer 2, 3.7 above it crashes and 4.05 clears.
            using (var d = new GameDriver("crash"))
            {
                d.StartGame();
                d.Frame(climbFrames, Keys.W);
                d.Frame(60, Keys.D);
                Assert.Equal(crashes, d.Map.EndRestartLevelFrameCounter > 0);
            }
        }

        [Theory]
        [InlineData("wall", 0, "smallExplosions", 0)]
        [InlineData("turret", 31, "largeExplosions", 25)]
        [InlineData("air", 0, "mediumExplosions", 20)]
        public void AShotHitsByTheTypeOfWhatItMeets(string level, int sinkFrames, string explosions, int points)
        {
            // Each level puts one target straight ahead. The wall gives a small explosion and no
            // points; the turret, reached after sinking 31 frames, gives a large one and 25; the
            // air enemy gives a medium one and 20. In no case does the player die.
            using (var d = new GameDriver(level))
            {
                d.StartGame();
                d.Frame(sinkFrames, Keys.S);
                d.Frame(1, Keys.K);
                d.Until(() => d.Count(explosions) == 1, 20);
                Assert.Equal(points, d.Map.RequestedPlayerScore);
                Assert.Equal(0, d.Map.EndRestartLevelFrameCounter);
                if (level == "turret")
                {
                    Assert.Equal(0, d.Count("groundEnemyList"));
                    Assert.Contains(d.Level.MapTileItems, t => t != null && t.Sprite.SourceRectangle.X == 112);
                }
                if (level == "air") Assert.Equal(0, d.Count("airEnemyList"));
            }
        }

        [Fact]
        public void ALifeLostAfterAStageClearKeepsThePointsStillRollingUpWhenItEnded()
        {
            using (var d = new GameDriver("crash"))
            {
                d.StartGame();
                d.Frame(31, Keys.S);
                d.Until(() => d.Map.RequestedPlayerScore == 25, 60, Keys.K);
                // Setting the counter to 1 makes the game treat the goal as reached without flying
                // there.
                d.Map.EndLevelOrGameActiveFrameCounter = 1;     // the goal is reached now
                d.Frame(2);
                // Two frames later level 2 has begun with 25 requested, but the shown score is
                // still rolling up.
                Assert.Equal((2, 25), (d.Map.CurrentPlayerLevel, d.Map.RequestedPlayerScore));
                Assert.True(d.Map.CurrentPlayerScore < 25);
                // After the 300-frame get ready the ship crashes and the 180-frame hold passes.
                // One life is lost, but the 25 earned before the clear stay, even though their
                // roll-up had not finished, and the shown score has caught up.
                d.Frame(300);
                d.Until(() => d.Map.EndRestartLevelFrameCounter > 0, 400, Keys.D);
                d.Frame(180);
                Assert.Equal((2, 25, 25), (d.Map.CurrentPlayerLives, d.Map.CurrentPlayerScore, d.Map.RequestedPlayerScore));
            }
        }

        [Theory]
        [InlineData(0f, 2)]
        [InlineData(6.9f, 2)]
        [InlineData(7f, 5)]
        [InlineData(21f, 11)]
        [InlineData(34.9f, 14)]
        [InlineData(35f, 2)]
        public void AHeightDrawsOnItsLayer(float height, int drawOrder)
        {
            // The cases fit draw order 2 + 3 × floor(height / 7) below 35; for example 21 gives 2
            // + 3 × 3 = 11, and 35 falls back to 2. Map tiles and player shots use the same bands.
            using (var d = new GameDriver())
            {
                var tile = new MapTileItem { Sprite = new SpriteGameVisual(d.Game) };
                tile.SetHeight(height);
                var shot = new PlayerShot();
                shot.PrepareItem(d.Game);
                shot.SetHeight(height);
                Assert.Equal((drawOrder, drawOrder), (tile.Sprite.DrawOrder, shot.MapItems[0].Sprite.DrawOrder));
            }
        }

        [Fact]
        public void ScoreLevelAndLivesShowAsDigitsAndIcons()
        {
            using (var d = new GameDriver("floor"))
            {
                d.StartGame();
                // Score and requested score are set together, so no roll-up changes the number
                // before it is drawn.
                d.Map.CurrentPlayerScore = d.Map.RequestedPlayerScore = 1234567;
                d.Map.CurrentPlayerLevel = 10;
                d.Map.CurrentPlayerLives = 2;
                d.Frame();
                // Each digit sprite's source X is 48 plus 8 per digit value, so (X - 48) / 8 reads
                // the digit back; 1234567 fills all seven sprites.
                var score = GameDriver.Get<SpriteGameVisual[]>(d.Map, "playerScoreSprites").Select(s => (s.SourceRectangle.X - 48) / 8);
                var level = GameDriver.Get<SpriteGameVisual[]>(d.Map, "playerLevelSprites").Take(2).Select(s => (s.SourceRectangle.X - 48) / 8);
                // Two lives show as the first two of the three icons.
                var lives = GameDriver.Get<SpriteGameVisual[]>(d.Map, "playerLifeSprites").Select(s => s.Visible);
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, score);
                Assert.Equal(new[] { 1, 0 }, level);
                Assert.Equal(new[] { true, true, false }, lives);
            }
        }

        [Fact]
        public void TheTitleMenuWrapsAround()
        {
            using (var d = new GameDriver())
            {
                // Four D presses bring the highlight from entry 0 back to 0, so the title menu has
                // four entries; A from 0 then wraps to 3, the quit entry.
                for (int i = 0; i < 4; i++) d.Press(Keys.D);
                Assert.Equal(0, GameDriver.Get<int>(d.Ui, "mainMenuHoveredIndex"));
                d.Press(Keys.A);
                Assert.Equal(3, GameDriver.Get<int>(d.Ui, "mainMenuHoveredIndex"));
                Assert.True(GameDriver.Get<SpriteGameVisual>(d.Ui, "mainMenuQuitSpriteHovered").Visible);
            }
        }

        [Theory]
        [InlineData(GroundEnemyType.Turret1, -10, 10, 1)]
        [InlineData(GroundEnemyType.Turret1, 10, 10, 0)]
        [InlineData(GroundEnemyType.Turret2, -10, -10, 1)]
        [InlineData(GroundEnemyType.Turret2, -10, 10, 0)]
        [InlineData(GroundEnemyType.Turret3, 10, 10, 1)]
        [InlineData(GroundEnemyType.Turret3, 10, -10, 0)]
        [InlineData(GroundEnemyType.Turret4, 10, -10, 1)]
        [InlineData(GroundEnemyType.Turret4, 10, 10, 0)]
        [InlineData(GroundEnemyType.Bunker1, -10, 0, 3)]
        [InlineData(GroundEnemyType.Bunker1, 10, 0, 0)]
        [InlineData(GroundEnemyType.Turret1, -70, 70, 0)]     // out of its range of 80
        public void EachGroundEnemyFiresIntoItsQuadrantThenCoolsDown(GroundEnemyType type, float dx, float dy, int shots)
        {
            using (var d = new GameDriver("floor"))
            {
                d.StartGame();
                // A ground enemy is built by hand on tile 50 with a range of 80. The player is
                // placed at the tile position plus (8, 12) plus the offset, so dx and dy are
                // measured from that point.
                var enemy = new GroundEnemy { Type = type, mapTileItemIndex = 50, ViewRange = 80f };
                enemy.Prepare(d.Level);
                d.Level.PlayerOffsetMapPosition = d.Level.MapTileItems[50].Position + new Vector2(8f + dx, 12f + dy);
                // A turret fires once when the player is in its quadrant: Turret1 for negative dx
                // and positive dy, Turret2 negative and negative, Turret3 positive and positive,
                // Turret4 positive and negative. Bunker1 fires three shots when dx is negative. At
                // (-70, 70) the distance is about 99, beyond 80, so nothing fires.
                enemy.Think();
                Assert.Equal(shots, GameDriver.Get<IList>(enemy, "shots").Count);
                if (shots == 0) return;
                // A shot sets the cooldown to 300, and the next Think lowers it to 299 without
                // firing again.
                Assert.Equal(300, enemy.LastShotCounter);
                enemy.Think();
                Assert.Equal((shots, 299), (GameDriver.Get<IList>(enemy, "shots").Count, enemy.LastShotCounter));
            }
        }

        [Fact]
        public void AMissileTurnsTowardThePlayerEvery15Moves()
        {
            using (var d = new GameDriver())
            {
                var missile = new EnemyMissile();
                missile.PrepareItem(d.Game);
                missile.Speed = 1f;
                // At speed 1, aiming at (100, 0) moves the missile one unit along X; after this
                // first move its height is 0.25 and its frame index is 5.
                missile.Move(new Vector2(100f, 0f), 10f);
                Assert.Equal((new Vector2(1f, 0f), 5, 0.25f), (missile.GetPosition(), missile.FrameIndex, missile.GetHeight()));
                // Moves 2 to 15 aim at (0, 100) yet keep flying along X to (15, 0), so the heading
                // holds. The 16th move turns toward (15, 100), reaches (15, 1) and switches to
                // frame index 7.
                for (int i = 1; i < 15; i++) missile.Move(new Vector2(0f, 100f), 10f);
                Assert.Equal(new Vector2(15f, 0f), missile.GetPosition());
                missile.Move(new Vector2(15f, 100f), 10f);
                Assert.Equal((new Vector2(15f, 1f), 7), (missile.GetPosition(), missile.FrameIndex));
            }
        }
    }
}
