/*
 * Drives whole play scenarios through GameDriver, which steps the real game frame by frame with
 * chosen keys held, presses single keys, and reads private fields by name through GameDriver.Get.
 * Each test loads a named test level, usually calls StartGame to reach play, then checks counters,
 * sprite visibility and object lists as frames pass. Until steps frames until its condition holds,
 * takes a frame budget, and returns how many frames it used. Frame counts are exact, so any change
 * to speeds, timers or menu order moves these numbers.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace MiraTro.Tests
{
    /// <summary>One test a job of the game, each through the real MyGame.</summary>
    public class PlayTests
    {
        /// <summary>
        /// Reads the named private SpriteGameVisual of the given owner and reports whether it is
        /// shown; the tests use it for menu highlights and on-screen banners.
        /// </summary>
        private static bool Visible(object owner, string sprite) => GameDriver.Get<SpriteGameVisual>(owner, sprite).Visible;

        [Fact]
        public void HelpOpensFromTheTitleAndKReturns()
        {
            using (var d = new GameDriver())
            {
                // D moves the title highlight from the first entry to the second, help, and K
                // chooses it; on the help page the same K then acts as the back button.
                d.Press(Keys.D);
                d.Press(Keys.K);
                Assert.Equal(GameMode.Help, d.Game.CurrentGameMode);
                Assert.True(Visible(d.Ui, "helpMenuBackSpriteHovered"));
                d.Press(Keys.K);
                Assert.Equal(GameMode.Title, d.Game.CurrentGameMode);
            }
        }

        [Fact]
        public void ConfigureTogglesSoundEffectsAndMusicAndGoesBack()
        {
            using (var d = new GameDriver())
            {
                // Two D presses reach the third title entry, configure.
                d.Press(Keys.D);
                d.Press(Keys.D);
                d.Press(Keys.K);
                Assert.Equal(GameMode.Configure, d.Game.CurrentGameMode);
                d.Press(Keys.S);                    // from back (2) around to SFX (0)
                d.Press(Keys.K);
                Assert.False(d.Game.SfxOn);
                d.Press(Keys.D);
                d.Press(Keys.K);
                Assert.False(d.Game.MusicOn);
                // Turning music off sets the MediaPlayer volume to 0, and turning it on again
                // restores 0.25, so the volume follows MusicOn at once.
                Assert.Equal(0f, MediaPlayer.Volume);
                d.Press(Keys.K);
                Assert.True(d.Game.MusicOn);
                Assert.Equal(0.25f, MediaPlayer.Volume);
                // W moves up from music (1) to SFX (0).
                d.Press(Keys.W);
                d.Press(Keys.A);                    // from SFX (0) around to back (2)
                d.Press(Keys.K);
                Assert.Equal(GameMode.Title, d.Game.CurrentGameMode);
            }
        }

        [Fact]
        public void NewGameMutesTheMusicLoadsLevelOneAndBlinksGetReadyFor300Frames()
        {
            using (var d = new GameDriver("floor"))
            {
                // K on the first title entry starts a new game.
                d.Press(Keys.K);
                Assert.Equal(GameMode.Ingame, d.Game.CurrentGameMode);
                // Play begins with the music at volume 0 even though music is still switched on.
                Assert.Equal(0f, MediaPlayer.Volume);
                Assert.True(d.Level.IsValidLevelLoaded);
                // A new game starts at level 1 with 3 lives and score 0.
                Assert.Equal((1, 3, 0), (d.Map.CurrentPlayerLevel, d.Map.CurrentPlayerLives, d.Map.CurrentPlayerScore));
                Assert.True(Visible(d.Map, "getReadySprite"));
                // The get ready banner blinks in 30-frame halves: it is hidden after 30 frames and
                // shown again after 60. The steps 30 + 30 + 239 + 1 add up to 300, so input stays
                // locked through frame 299 and opens on frame 300, when the banner is also gone.
                d.Frame(30);
                Assert.False(Visible(d.Map, "getReadySprite"));
                d.Frame(30);
                Assert.True(Visible(d.Map, "getReadySprite"));
                d.Frame(239);
                Assert.False(d.Map.AllowUserInput);
                d.Frame();
                Assert.True(d.Map.AllowUserInput);
                Assert.False(Visible(d.Map, "getReadySprite"));
            }
        }

        [Fact]
        public void FlyingChangesHeightSlidesAndScrollsTowardTheGoal()
        {
            using (var d = new GameDriver("floor"))
            {
                d.StartGame();
                Vector2 start = d.Level.PlayerMapPosition;
                // Height starts at 17 and rises 0.35 a frame, so 60 frames would reach 38; reading
                // 34 means the climb stops at a ceiling of 34. At that height the height bar is at
                // its full 80 and the ship draws at order 16.
                d.Frame(60, Keys.W, Keys.A);
                Assert.Equal(34f, d.Level.PlayerMapHeight);
                Assert.Equal(new Vector2(11f, 105f), d.Map.PlayerScreenAnchorPosition);
                Assert.Equal(80f, GameDriver.Get<SpriteGameVisual>(d.Map, "heightBarSprite").TargetSize.Y);
                Assert.Equal(16, GameDriver.Get<SpriteGameVisual>(d.Map, "playerSprite").DrawOrder);
                // 120 frames down at 0.35 would drop 42 from 34, so 0 is the floor. There the bar
                // is empty and the ship draws at order 4, while holding D with S moves the screen
                // anchor to the right and down.
                d.Frame(120, Keys.S, Keys.D);
                Assert.Equal(0f, d.Level.PlayerMapHeight);
                Assert.Equal(new Vector2(85f, 142f), d.Map.PlayerScreenAnchorPosition);
                Assert.Equal(0f, GameDriver.Get<SpriteGameVisual>(d.Map, "heightBarSprite").TargetSize.Y);
                Assert.Equal(4, GameDriver.Get<SpriteGameVisual>(d.Map, "playerSprite").DrawOrder);
                Vector2 now = d.Level.PlayerMapPosition;
                // On the map the ship has moved to a larger X and a smaller Y, and the goal bar's
                // Y has dropped below 109.
                Assert.True(now.X > start.X && now.Y < start.Y);
                Assert.True(GameDriver.Get<SpriteGameVisual>(d.Map, "goalBarSprite").TargetPosition.Y < 109f);
            }
        }

        [Fact]
        public void ShootingAStructureExplodesItLeavesACraterAndRollsUp25()
        {
            using (var d = new GameDriver("structure"))
            {
                d.StartGame();
                d.Frame(31, Keys.S);                // down to 6.15, low enough for layer 0
                // Finds the first enemy-structure tile, so that the same index can be checked
                // after the structure is destroyed.
                int structure = System.Array.FindIndex(d.Level.MapTileItems, t => t != null && t.Type == MapItemType.EnemyStructure);
                d.Frame(1, Keys.K);
                // One frame with K held spawns exactly one shot.
                Assert.Equal(1, d.Count("playerShots"));
                // Fire stays held for up to 10 frames while the test waits for the shot's large
                // explosion.
                d.Until(() => d.Count("largeExplosions") == 1, 10, Keys.K);
                // The destroyed structure's tile turns into floor and takes the crater sprite at X
                // 112.
                Assert.Equal(MapItemType.Floor, d.Level.MapTileItems[structure].Type);
                Assert.Equal(new Rectangle(112, 0, 16, 16), d.Level.MapTileItems[structure].Sprite.SourceRectangle);
                // The 25 points go into the requested score at once, and the shown score climbs
                // toward it by 1 a frame.
                Assert.Equal(25, d.Map.RequestedPlayerScore);
                int shown = d.Map.CurrentPlayerScore;
                d.Frame(1, Keys.K);
                Assert.Equal(shown + 1, d.Map.CurrentPlayerScore);
                // Shots are collected by identity over 60 frames, so a shot that stays on many
                // frames counts once; reading the list before each step also catches shots that
                // leave it later.
                var shots = new HashSet<object>();
                for (int i = 0; i < 60; i++)
                {
                    foreach (object shot in GameDriver.Get<IList>(d.Level, "playerShots")) shots.Add(shot);
                    d.Frame(1, Keys.K);
                }
                Assert.Equal(2, shots.Count);       // held fire shoots once per 31 frames
                // The 25 frames of roll-up have passed, so the shown score now equals the
                // requested 25.
                Assert.Equal(25, d.Map.CurrentPlayerScore);
            }
        }

        private static List<object> Fired(GameDriver d, string list)
        {
            var all = new List<object>();
            foreach (GroundEnemy enemy in GameDriver.Get<IList>(d.Level, "groundEnemyList"))
                foreach (object item in GameDriver.Get<IList>(enemy, list)) all.Add(item);
            return all;
        }

        [Theory]
        [InlineData("turret", "shots", 1, 0)]
        [InlineData("bunker", "shots", 3, 0)]
        [InlineData("rocket", "missiles", 1, 5)]
        public void GroundEnemiesFireAtThePlayerAndAHitDestroysIt(string level, string list, int fired, int sink)
        {
            using (var d = new GameDriver(level))
            {
                d.StartGame();
                // For the rocket, 5 × 7 = 35 frames down at 0.35 a frame take the ship from 17 to
                // 4.75; in the other cases it stays at 17.
                d.Frame(sink * 7, Keys.S);          // a missile climbs slowly: meet it low
                d.Frame(1);
                // One frame later a turret has fired one shot, a bunker three at once, and a
                // rocket launcher one missile.
                Assert.Equal(fired, Fired(d, list).Count);
                // EndRestartLevelFrameCounter turning positive marks the player's death, which
                // must come within 600 frames and bring one large explosion.
                d.Until(() => d.Map.EndRestartLevelFrameCounter > 0, 600);
                Assert.Equal(1, d.Count("largeExplosions"));
            }
        }

        [Fact]
        public void AnAirEnemyClimbsToThePlayerAndChargesIntoIt()
        {
            using (var d = new GameDriver("air"))
            {
                d.StartGame();
                // Takes the first air enemy's map item as its collider, so the test can watch its
                // phase, height and position.
                var plane = (EnemyAirCollider)((AirEnemy)GameDriver.Get<IList>(d.Level, "airEnemyList")[0]).MapItem;
                Vector2 from = plane.GetPosition();
                // The plane starts at height 11, below the ship's 17.
                Assert.Equal(11f, plane.GetHeight());
                d.Until(() => plane.Phase == AirEnemyColliderPhase.Attack, 10);
                // In the attack phase the plane aims for 17, the ship's height, and within 10
                // frames it is already between 13 and 21.
                Assert.Equal(17f, plane.TargetHeight);
                Assert.InRange(plane.GetHeight(), 13f, 21f);
                d.Until(() => d.Map.EndRestartLevelFrameCounter > 0, 200);
                // By the time the ship dies, the plane has travelled more than 20 units from its
                // start.
                Assert.True((plane.GetPosition() - from).Length() > 20f);
            }
        }

        [Fact]
        public void DeathHoldsThenCostsALifeAndTheLevelScoreAndTheLastLifeEndsTheGame()
        {
            using (var d = new GameDriver("crash"))
            {
                d.StartGame();
                // Sinking 31 frames to 6.15 puts the ship on the structure's layer, and fire is
                // held until the 25 points are shown.
                d.Frame(31, Keys.S);
                d.Until(() => d.Map.CurrentPlayerScore == 25, 60, Keys.K);
                // 31 frames up bring the ship back to 17 before it flies right.
                d.Frame(31, Keys.W);
                d.Until(() => d.Map.EndRestartLevelFrameCounter > 0, 60, Keys.D);   // into the wall on layer 2
                LevelManager crashed = d.Level;
                Assert.Equal(1, d.Count("largeExplosions"));
                // For 179 frames after the crash nothing is charged. On frame 180 a life goes, and
                // the 25 points won on this level go with it, leaving 2 lives and 0.
                d.Frame(179);
                Assert.Equal((3, 25), (d.Map.CurrentPlayerLives, d.Map.CurrentPlayerScore));
                d.Frame();
                Assert.Equal((2, 0), (d.Map.CurrentPlayerLives, d.Map.CurrentPlayerScore));
                // The next frame restarts the level with a new LevelManager, a fresh 300-frame get
                // ready, and the destroyed structure back in place.
                d.Frame();
                Assert.NotSame(crashed, d.Level);
                Assert.Equal(300, d.Map.StartLevelFrameCounter);
                Assert.Contains(d.Level.MapTileItems, t => t != null && t.Type == MapItemType.EnemyStructure);
                // Each remaining life is spent the same way: hold right into the wall, then wait
                // 182 frames to pass the 180-frame hold; after the last life the game is over.
                for (int life = 2; life >= 1; life--)
                {
                    d.Until(() => d.Map.EndRestartLevelFrameCounter > 0, 400, Keys.D);
                    d.Frame(182, Keys.K);           // fire held from play is no press on game over
                }
                Assert.Equal(GameMode.GameOver, d.Game.CurrentGameMode);
                // An idle frame releases K, so the following Press counts as a new press and
                // leaves game over for the title.
                d.Frame();
                d.Press(Keys.K);
                Assert.Equal(GameMode.Title, d.Game.CurrentGameMode);
            }
        }

        [Fact]
        public void ReachingTheGoalClearsTheStageLoadsTheNextLevelAndLevelTenWinsTheGame()
        {
            using (var d = new GameDriver("floor"))
            {
                d.StartGame();
                for (int level = 1; level <= 10; level++)
                {
                    Assert.Equal(level, d.Map.CurrentPlayerLevel);
                    // Every level takes 6666 to 6668 frames to reach the goal: at 0.00015 of the
                    // way a frame, 1 / 0.00015 is about 6666.7.
                    int frames = d.Until(() => d.Map.EndLevelOrGameActiveFrameCounter > 0, 7000);
                    Assert.InRange(frames, 6666, 6668);     // 0.00015 of the way a frame
                    Assert.True(Visible(d.Map, "stageClearSprite"));
                    Assert.False(d.Map.AllowUserInput);
                    // Stage clear holds for 300 frames: after 299 the level is unchanged, and the
                    // 300th frame moves on.
                    d.Frame(299);
                    Assert.Equal(level, d.Map.CurrentPlayerLevel);
                    d.Frame(1);
                    // The 301 frames cover the next level's get ready before flying resumes; after
                    // level 10 the game is won instead.
                    if (level < 10) d.Frame(301);
                }
                Assert.Equal(GameMode.GameWin, d.Game.CurrentGameMode);
                d.Press(Keys.K);
                Assert.Equal(GameMode.Title, d.Game.CurrentGameMode);
            }
        }

        [Fact]
        public void PauseFreezesTheGameAndEscapeReturnsToTheTitle()
        {
            using (var d = new GameDriver("floor"))
            {
                d.StartGame();
                d.Frame(10, Keys.P);                // held: toggles once
                Assert.True(d.Map.GamePaused);
                Assert.True(Visible(d.Map, "pausedSprite"));
                Vector2 at = d.Level.PlayerMapPosition;
                // While paused, 30 frames of climbing and firing change nothing: the position is
                // the same, the height stays 17 and no shot appears.
                d.Frame(30, Keys.W, Keys.K);
                Assert.Equal((at, 17f, 0), (d.Level.PlayerMapPosition, d.Level.PlayerMapHeight, d.Count("playerShots")));
                // An idle frame releases P, so the next press toggles the pause again.
                d.Frame();
                d.Press(Keys.P);
                Assert.False(d.Map.GamePaused);
                d.Frame(1, Keys.W);
                Assert.NotEqual(17f, d.Level.PlayerMapHeight);
                // Pausing again and then pressing Escape returns to the title.
                d.Press(Keys.P);
                d.Press(Keys.Escape);
                Assert.Equal(GameMode.Title, d.Game.CurrentGameMode);
            }
        }

        [Fact]
        public void AScoreAboveTheHiscoreRaisesItAndTheTitleShowsIt()
        {
            using (var d = new GameDriver("structure", hiscore: "10"))
            {
                d.StartGame();
                d.Frame(31, Keys.S);
                d.Until(() => d.Map.CurrentPlayerScore == 25, 60, Keys.K);
                d.Frame();
                // One frame after the shown score reaches 25, the stored hiscore of 10 is replaced
                // by 25.
                Assert.Equal(25, d.Game.Hiscore);
                d.Press(Keys.P);
                d.Press(Keys.Escape);
                Assert.Equal(GameMode.Title, d.Game.CurrentGameMode);
                var digits = GameDriver.Get<SpriteGameVisual[]>(d.Game, "playerHiscoreSprites");
                // With digit = (X - 48) / 8, as in the score display test, the values 48 five
                // times, 64 and 88 read 0000025 on the title, and the last digit is visible.
                Assert.Equal(new[] { 48, 48, 48, 48, 48, 64, 88 }, System.Array.ConvertAll(digits, s => s.SourceRectangle.X));
                Assert.True(digits[6].Visible);
            }
        }
    }
}
