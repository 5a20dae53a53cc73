using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MiraTro
{
	public class MapManagerGameComponent : GameComponent
	{
		// reference of my game object
		protected MyGame myGame;

		// flag to request title screen appearance
		private bool RequestReturnToTitleScreen;

		// flag to allow input player processing
		public bool AllowUserInput;

		// allow map scroll flag
		public bool AllowMapScrolling;

		// request restart level flag
		public bool InitiateRestartLevel;

		// pause flag
		public bool GamePaused;
		/// <summary>
		/// Starts true so the first pause press is accepted; after a toggle it stays false until
		/// the pause button is released, so holding the button toggles only once.
		/// </summary>
		public bool GamePausedReset = true;

		// map visual sprites
		private SpriteGameVisual playerSprite;
		private SpriteGameVisual[] playerShadowSprites;
		private SpriteGameVisual leftBarSprite;
		private SpriteGameVisual rightBarSprite;
		private SpriteGameVisual heightBarSprite;
		private SpriteGameVisual goalBarSprite;
		private SpriteGameVisual[] playerLifeSprites;
		private SpriteGameVisual[] playerScoreSprites;
		private SpriteGameVisual[] playerLevelSprites;
		private SpriteGameVisual getReadySprite;
		private SpriteGameVisual pausedSprite;
		private SpriteGameVisual stageClearSprite;

		// points along player movement
		private Vector2 playerLeftMostScreenAnchorPosition = new Vector2(11f, 105f);
		/// <summary>
		/// The player slides along a diagonal from (11,105) to (85,142); a factor of 0.5 gives
		/// (48,123.5).
		/// </summary>
		private Vector2 playerScreenRange = new Vector2(74f, 37f);

		// player left right movement
		private float playerLeftRightFactor = 0f;
		/// <summary>
		/// At 0.015 per frame a full sweep from 0 to 1 takes about 67 frames, a little over a
		/// second at 60 frames a second.
		/// </summary>
		private float playerLeftRightSpeed = 0.015f;

		// player map moving position
		public Vector2 PlayerScreenAnchorPosition = new Vector2(49f, 124f);

		// player height control
		private float playerClimbSinkSpeed = 0.35f;
		public float PlayerMinMapHeight = 0f;
		/// <summary>
		/// Heights up to 34 give a height index of 34 / 7 = 4, the last shadow sprite; a maximum of
		/// 35 or more would index past the five shadow sprites.
		/// </summary>
		public float PlayerMaxMapHeight = 34f;

		// goal reach factor
		private float goalReachFactor = 0f;
		/// <summary>
		/// At 0.00015 per frame the goal is reached after about 6667 frames, roughly 111 seconds at
		/// 60 frames a second, not counting paused frames.
		/// </summary>
		private float goalReachFactorIncrementPerFrame = 0.00015f;

		// spawn position
		private Vector2 levelStartPosition;
		private Vector2 levelEndPosition;

		// frame counter
		public int FrameCounter = 0;
		public int StartLevelFrameCounter = 0;
		public int EndRestartLevelFrameCounter = 0;
		/// <summary>
		/// Only one of the end level and end restart countdowns is handled per frame, and the end
		/// level countdown is checked first.
		/// </summary>
		public int EndLevelOrGameActiveFrameCounter = 0;

		// player stat indicator value
		public int CurrentPlayerLevel;
		public int CurrentPlayerLives;
		public int CurrentPlayerScore;
		/// <summary>
		/// The shown score counts up by one per frame until it reaches this value, so points roll
		/// up on the display rather than jumping.
		/// </summary>
		public int RequestedPlayerScore;
		/// <summary>
		/// Score at the start of the current level, restored when a life is lost.
		/// </summary>
		private int levelStartPlayerScore;

		// max player level
		public int MaxPlayerLevel = 10;

		// map unit vector
		public Vector2 UnitMapForward;
		/// <summary>
		/// Both units are recalculated on each level restart.
		/// </summary>
		public Vector2 UnitMapRight;

		// level manager
		private LevelManager levelManager;

		public MapManagerGameComponent(Game game)
			: base(game)
		{
			// The cast fails if the component is given any other game type.
			myGame = (MyGame)game;

			// set this component to be enabled for updating per frame
			this.Enabled = true;

			// set this is the first component being updated per frame
			this.UpdateOrder = 0;

			// initialize all the requirements for scene transition
			// based behavior
			InitializeSprites();
		}

		/// <summary>
		/// Runs once per frame. Level restarts are handled before anything else and return at once,
		/// so the new level is fully built before any display code reads it.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			// if the game is inside the ingame game mode
			if (myGame.CurrentGameMode == GameMode.Ingame)
			{
				// check if current score is grater then hiscore
				if (CurrentPlayerScore > myGame.Hiscore) myGame.Hiscore = CurrentPlayerScore;

				// check if player needs to restart level
				if (InitiateRestartLevel)
				{
					// reset restart flag
					InitiateRestartLevel = false;

					// restart level
					RestartLevel();

					// exit game update
					return;
				}

				// check if player end level active
				if (EndLevelOrGameActiveFrameCounter > 0)
				{
					// decrease active frame counter
					EndLevelOrGameActiveFrameCounter--;

					// when its finished
					if (EndLevelOrGameActiveFrameCounter == 0)
					{
						// increment level
						CurrentPlayerLevel++;

						// check if game over
						if (CurrentPlayerLevel <= MaxPlayerLevel)
						{
							// request for level restart
							InitiateRestartLevel = true;

							// exit game update
							return;
						}
						else
						{
							// hide stage clear sprite
							if (stageClearSprite.Visible) stageClearSprite.Visible = false;

							// unprepare map manager for next game play
							if (levelManager != null) levelManager.SubUnprepare();

							// switch to game win screen
							myGame.SwitchToGameWinScreen();

							// exit game update
							return;
						}
					}
				}
				// check if player restart level
				else if (EndRestartLevelFrameCounter > 0)
				{
					// decrease end restart level frame counter
					EndRestartLevelFrameCounter--;

					// when its finished
					if (EndRestartLevelFrameCounter == 0)
					{
						// revert back level score
						RequestedPlayerScore = levelStartPlayerScore;
						// Both values are reset so the roll up does not resume toward points
						// earned in the failed attempt.
						CurrentPlayerScore = levelStartPlayerScore;

						// reduce player lives
						CurrentPlayerLives--;

						// check if we still have lives
						if (CurrentPlayerLives > 0)
						{
							// request level restart
							InitiateRestartLevel = true;

							// exit game update
							return;
						}
						else
						{
							// unprepare map manager for next game play
							if (levelManager != null) levelManager.SubUnprepare();

							// swtich to game over screen
							myGame.SwitchToGameOverScreen();

							// exit game update
							return;
						}
					}
				}
				// check when start level is finished
				else if (StartLevelFrameCounter == 0)
				{
					// start enabling user input
					if (!AllowUserInput) AllowUserInput = true;

					// check if pause button is pressed and para reset is true
					if (GamePausedReset && myGame.PausePressed)
					{
						// reverse the state of the pause
						GamePaused = !GamePaused;

						// reset pause state
						GamePausedReset = false;

						// play sfx
						if (myGame.SfxOn) myGame.MenuSelectSound.Play();

						// check is game is pause
						if (GamePaused)
						{
							// make sure game paused sprite is visible
							if (!pausedSprite.Visible) pausedSprite.Visible = true;
						}
						else
						{
							// make sure game paused sprite is invisible
							if (pausedSprite.Visible) pausedSprite.Visible = false;
						}
					}
					else if (!GamePausedReset && !myGame.PausePressed)
					{
						// update game pause state
						GamePausedReset = true;
					}

					// check if game is currently paused
					if (GamePaused)
					{
						// check if back button is pressed and back button state is restored to false then request to exit to title screen
						if (RequestReturnToTitleScreen && !myGame.BackPressed)
						{
							// reset back exit state
							RequestReturnToTitleScreen = false;

							// hide paused sprite
							if (pausedSprite.Visible) pausedSprite.Visible = false;

							// unprepare map manager for next game play
							if (levelManager != null) levelManager.SubUnprepare();

							// play sfx
							if (myGame.SfxOn) myGame.MenuSelectSound.Play();

							// switch to title screen
							myGame.SwitchToTitleScreen();

							// exit game update
							return;
						}
						else if (!RequestReturnToTitleScreen && myGame.BackPressed)
						{
							// if back button is pressed and back button state is reset then flag true for title exit

							// request true for title screen exit request flag
							RequestReturnToTitleScreen = true;
						}
					}
					else if (!GamePaused)
					{
						// check if player is climbing up
						if (myGame.MoveUpPressed)
						{
							// increment player map height
							levelManager.PlayerMapHeight += playerClimbSinkSpeed;

							// check upper limit
							if (levelManager.PlayerMapHeight > PlayerMaxMapHeight) levelManager.PlayerMapHeight = PlayerMaxMapHeight;
						}
						else if (myGame.MoveDownPressed)
						{
							// decrement player map height
							levelManager.PlayerMapHeight -= playerClimbSinkSpeed;

							// check lower limit
							if (levelManager.PlayerMapHeight < PlayerMinMapHeight) levelManager.PlayerMapHeight = PlayerMinMapHeight;
						}

						// check if player moves left
						if (myGame.MoveLeftPressed)
						{
							// decrement left right towards left by factor
							playerLeftRightFactor -= playerLeftRightSpeed;

							// check lower limit
							if (playerLeftRightFactor < 0f) playerLeftRightFactor = 0f;
						}
						else if (myGame.MoveRightPressed)
						{
							// increment left right towards right by factor
							playerLeftRightFactor += playerLeftRightSpeed;

							// check upper limit
							if (playerLeftRightFactor > 1f) playerLeftRightFactor = 1f;
						}

						// check scroll map
						if (AllowMapScrolling)
						{
							// progress towards goal factor
							goalReachFactor += goalReachFactorIncrementPerFrame;

							// check if goal is reach
							if (goalReachFactor >= 1f)
							{
								// put goal factor to upper limit
								goalReachFactor = 1f;

								// stop user input
								AllowUserInput = false;

								// set level end active counter for 300 frames (5 seconds)
								EndLevelOrGameActiveFrameCounter = 300;

								// show stage clear sprite
								if (!stageClearSprite.Visible) stageClearSprite.Visible = true;
							}
						}

						// set get ready sprite off
						if (getReadySprite.Visible) getReadySprite.Visible = false;
					}
				}
				else
				{
					// decrease start level frame counter
					StartLevelFrameCounter--;

					// blink get ready label in intervals
					int idx = FrameCounter % 60;

					// check blink delay of 30 frames
					if (idx < 30 && !getReadySprite.Visible)
					{
						// show get ready sprite
						getReadySprite.Visible = true;
					}
					else if (idx >= 30 && getReadySprite.Visible)
					{
						// hide get ready sprite
						getReadySprite.Visible = false;
					}
				}

				// adjust starting position sprite
				ShowSpritesForIngameMode(true);

				// adjust tiles visibility to ingame mode
				ShowTilesForIngameMode(true);

				// update player map moving position
				InterpolatePlayerMapPosition();

				// update player sprite and shwon shadow sprite
				UpdatePlayerAndShadowDisplay();

				// update player dynamic bars
				UpdatePlayerHeightBarDisplay();
				// Bars and counters are refreshed every in game frame, including paused ones and
				// countdowns.
				UpdateGoalReachFactorDisplay();

				// update player static value displays
				UpdatePlayerScoreDisplay();
				// Lives are shown after the decrement above, so a lost life disappears when the
				// hold ends.
				UpdatePlayerLivesDisplay();
				// Level 10 shows as the two digits 1 and 0.
				UpdatePlayerLevelDisplay();

				// adjust current score towards requested score
				if (CurrentPlayerScore < RequestedPlayerScore) CurrentPlayerScore++;

				// frame conunter
				FrameCounter++;
				while (FrameCounter >= 1000) FrameCounter -= 1000;
			}
			else
			{
				// adjust components visibility to title screen mode
				ShowSpritesForIngameMode(false);
				// Sprites are hidden outside the in game mode, but the level manager below is
				// still updated.
				ShowTilesForIngameMode(false);
			}

			// update level manager regardless of in game mode or not
			if (levelManager != null) levelManager.SubUpdate();

			// call the base game function
			base.Update(gameTime);
		}

		/// <summary>
		/// The map position follows the goal factor in a straight line from start to end, while the
		/// screen anchor follows the left right factor; the offset ties the two together.
		/// </summary>
		private void InterpolatePlayerMapPosition()
		{
			// interpolate the player position on the map towards level end goal
			levelManager.PlayerMapPosition.X = (levelStartPosition.X + ((levelEndPosition.X - levelStartPosition.X) * goalReachFactor));
			// With factor 0 the player sits at the start point, with factor 1 exactly at the end
			// point.
			levelManager.PlayerMapPosition.Y = (levelStartPosition.Y + ((levelEndPosition.Y - levelStartPosition.Y) * goalReachFactor));

			// interpolate the screen anchor position of the player
			PlayerScreenAnchorPosition.X = playerLeftMostScreenAnchorPosition.X + (playerLeftRightFactor * playerScreenRange.X);
			// Screen anchor moves 74 pixels right and 37 down across the full factor range.
			PlayerScreenAnchorPosition.Y = playerLeftMostScreenAnchorPosition.Y + (playerLeftRightFactor * playerScreenRange.Y);

			// adjust player offset based on actual movement
			levelManager.PlayerOffsetMapPosition = levelManager.PlayerMapPosition - (levelManager.MapScreenCenterAnchorPosition - PlayerScreenAnchorPosition);
		}

		/// <summary>
		/// Visibility is assigned only when it differs, so a visual is never set to a state it
		/// already has.
		/// </summary>
		private void ShowSpritesForIngameMode(bool flag)
		{
			// adjust player starting sprite
			if (playerSprite.Visible != flag) playerSprite.Visible = flag;

			// adjust player shadow sprites
			foreach (SpriteGameVisual spriteGameVisual in playerShadowSprites)
				if (spriteGameVisual.Visible != flag) spriteGameVisual.Visible = flag;

			// adjust bars starting sprite
			if (leftBarSprite.Visible != flag) leftBarSprite.Visible = flag;
			// The bars use the same flag as the player, so they show and hide together.
			if (rightBarSprite.Visible != flag) rightBarSprite.Visible = flag;
			if (heightBarSprite.Visible != flag) heightBarSprite.Visible = flag;
			if (goalBarSprite.Visible != flag) goalBarSprite.Visible = flag;

			// adjust player lives
			for (int i = 0; i <= 2; i++)
				if (playerLifeSprites[i].Visible != flag) playerLifeSprites[i].Visible = flag;

			// adjust player score
			for (int i = 0; i <= 6; i++)
				if (playerScoreSprites[i].Visible != flag) playerScoreSprites[i].Visible = flag;

			// adjust player level
			for (int i = 0; i <= 1; i++)
				if (playerLevelSprites[i].Visible != flag) playerLevelSprites[i].Visible = flag;
		}

		/// <summary>
		/// Tiles are left alone when no level has been created yet.
		/// </summary>
		private void ShowTilesForIngameMode(bool flag)
		{
			// adjust player level sprite
			if (levelManager != null) levelManager.ShowAllMapSprites(flag);
		}

		/// <summary>
		/// Every shadow is hidden and then exactly one shown, so only the shadow for the current
		/// height band is visible.
		/// </summary>
		private void UpdatePlayerAndShadowDisplay()
		{
			// update player position
			playerSprite.TargetPosition.X = PlayerScreenAnchorPosition.X - 8f;
			// The 8 pixel shift centres the 16 by 16 sprite on its anchor; height lifts the player
			// straight up on screen.
			playerSprite.TargetPosition.Y = PlayerScreenAnchorPosition.Y - (levelManager.PlayerMapHeight) - 8f;

			// adjust player draw order to create illusion
			int currentHeightIndex = (int)levelManager.PlayerMapHeight / 7;
			// Heights 0 to 6 use draw order 4, each further band of 7 adds 3, up to 16 for heights
			// 28 to 34, all below the bars at 17.
			if (currentHeightIndex == 0) playerSprite.DrawOrder = (int)DisplayLayer.MapLayer0Sprites;
			if (currentHeightIndex == 1) playerSprite.DrawOrder = (int)DisplayLayer.MapLayer1Sprites;
			if (currentHeightIndex == 2) playerSprite.DrawOrder = (int)DisplayLayer.MapLayer2Sprites;
			if (currentHeightIndex == 3) playerSprite.DrawOrder = (int)DisplayLayer.MapLayer3Sprites;
			if (currentHeightIndex == 4) playerSprite.DrawOrder = (int)DisplayLayer.MapLayer4Sprites;

			// update player shadow position
			playerShadowSprites[0].TargetPosition = new Vector2(PlayerScreenAnchorPosition.X - 8f, PlayerScreenAnchorPosition.Y - 8f);
			// All shadows sit under the player at ground level regardless of height.
			playerShadowSprites[1].TargetPosition = new Vector2(PlayerScreenAnchorPosition.X - 8f, PlayerScreenAnchorPosition.Y - 8f);
			playerShadowSprites[2].TargetPosition = new Vector2(PlayerScreenAnchorPosition.X - 8f, PlayerScreenAnchorPosition.Y - 8f);
			playerShadowSprites[3].TargetPosition = new Vector2(PlayerScreenAnchorPosition.X - 8f, PlayerScreenAnchorPosition.Y - 8f);
			playerShadowSprites[4].TargetPosition = new Vector2(PlayerScreenAnchorPosition.X - 8f, PlayerScreenAnchorPosition.Y - 8f);

			// hide all player shadow
			playerShadowSprites[0].Visible = false;
			playerShadowSprites[1].Visible = false;
			playerShadowSprites[2].Visible = false;
			playerShadowSprites[3].Visible = false;
			playerShadowSprites[4].Visible = false;

			// show player shadow from current map height
			int currentMapHeightIndex = (int)(levelManager.PlayerMapHeight / DisplayPixelLayerDepth.BASEHEIGHT);
			// Height 20 gives index 20 / 7 = 2, the third shadow.
			playerShadowSprites[currentMapHeightIndex].Visible = true;
		}

		/// <summary>
		/// The bar grows upward from y 112 and is at most 80 pixels tall.
		/// </summary>
		private void UpdatePlayerHeightBarDisplay()
		{
			// calculate map current hiehgt reatio
			int playerHeightRatio = ((80 * (int)levelManager.PlayerMapHeight) / ((int)PlayerMaxMapHeight - (int)PlayerMinMapHeight));

			// update the height sprite with the given ratio
			heightBarSprite.TargetPosition.Y = 112f - playerHeightRatio;
			// Integer maths: height 17 gives 80 * 17 / 34 = 40 pixels, height 34 gives the full
			// 80.
			heightBarSprite.TargetSize.Y = playerHeightRatio;
		}

		/// <summary>
		/// The marker rises from y 109 at factor 0 to y 32 at factor 1; factor 0.5 puts it at 70.5.
		/// </summary>
		private void UpdateGoalReachFactorDisplay()
		{
			// update goal reach status
			goalBarSprite.TargetPosition.Y = 109f - (goalReachFactor * 77f);
		}

		/// <summary>
		/// Splits the score into seven decimal digits, most significant first, and picks each digit
		/// glyph from the strip starting at x 48, 8 pixels per digit.
		/// </summary>
		private void UpdatePlayerScoreDisplay()
		{
			// reference score
			int valueScore = CurrentPlayerScore;

			// millions
			int valueMillions = valueScore / 1000000;
			// Score 1234567 gives digits 1,2,3,4,5,6,7, and the first sprite uses source x 48 + 1
			// * 8 = 56.
			int remValueMillions = valueScore - (valueMillions * 1000000);

			// hundred thousands
			int valueHundredThousands = remValueMillions / 100000;
			int remValueHundredThousands = remValueMillions - (valueHundredThousands * 100000);

			// ten thousands
			int valueTenThousands = remValueHundredThousands / 10000;
			int remValueTenThousands = remValueHundredThousands - (valueTenThousands * 10000);

			// thousands
			int valueThousands = remValueTenThousands / 1000;
			int remValueThousands = remValueTenThousands - (valueThousands * 1000);

			// hundreds
			int valueHundreds = remValueThousands / 100;
			int remValueHundreds = remValueThousands - (valueHundreds * 100);

			// tens
			int valueTens = remValueHundreds / 10;
			int remValueTens = remValueHundreds - (valueTens * 10);

			// adjust individual visual sprites
			playerScoreSprites[0].SourceRectangle.X = 48 + (valueMillions * 8);
			playerScoreSprites[1].SourceRectangle.X = 48 + (valueHundredThousands * 8);
			playerScoreSprites[2].SourceRectangle.X = 48 + (valueTenThousands * 8);
			playerScoreSprites[3].SourceRectangle.X = 48 + (valueThousands * 8);
			playerScoreSprites[4].SourceRectangle.X = 48 + (valueHundreds * 8);
			playerScoreSprites[5].SourceRectangle.X = 48 + (valueTens * 8);
			// The units digit is what is left after removing tens, so values from 0 to 9,999,999
			// map to glyphs 0 to 9.
			playerScoreSprites[6].SourceRectangle.X = 48 + (remValueTens * 8);
		}

		private void UpdatePlayerLivesDisplay()
		{
			// adjust individual visual sprites
			playerLifeSprites[2].Visible = CurrentPlayerLives >= 3;
			playerLifeSprites[1].Visible = CurrentPlayerLives >= 2;
			playerLifeSprites[0].Visible = CurrentPlayerLives >= 1;
		}

		/// <summary>
		/// Shows the level as two decimal digits from the same glyph strip as the score.
		/// </summary>
		private void UpdatePlayerLevelDisplay()
		{
			// reference value
			int valueLevel = CurrentPlayerLevel;

			// tens
			int valueTens = valueLevel / 10;
			// Level 7 gives digits 0 and 7, shown as source x 48 and 104.
			int remValueTens = valueLevel - (valueTens * 10);

			// adjust individual visual sprites
			playerLevelSprites[0].SourceRectangle.X = 48 + (valueTens * 8);
			playerLevelSprites[1].SourceRectangle.X = 48 + (remValueTens * 8);
		}

		/// <summary>
		/// Creates every in game visual once and registers it with the game, so the same instances
		/// are shown and hidden for every level and game.
		/// </summary>
		private void InitializeSprites()
		{
			// initialize player sprite
			playerSprite = new SpriteGameVisual(myGame);
			// Player draw order is changed each frame by height; 4 is only the starting value.
			playerSprite.DrawOrder = (int)DisplayLayer.MapLayer0Sprites;
			playerSprite.Enabled = false;
			playerSprite.UpdateOrder = 1;
			playerSprite.SourceImage = myGame.TilesTexture;
			playerSprite.SourceRectangle.X = 0;
			playerSprite.SourceRectangle.Y = 320;
			playerSprite.SourceRectangle.Width = 16;
			playerSprite.SourceRectangle.Height = 16;
			playerSprite.TargetPosition.X = 0f;
			playerSprite.TargetPosition.Y = 0f;
			playerSprite.TargetSize.X = 16f;
			playerSprite.TargetSize.Y = 16f;
			// add to the game list
			myGame.Components.Add(playerSprite);

			// initialize player shadow sprites
			playerShadowSprites = new SpriteGameVisual[5];

			// initialize player shadow sprite level 0
			playerShadowSprites[0] = new SpriteGameVisual(myGame);
			// Shadows use draw order 3 so they are drawn beneath the player at any height.
			playerShadowSprites[0].DrawOrder = (int)DisplayLayer.MapLayer0Shadow;
			playerShadowSprites[0].Enabled = false;
			playerShadowSprites[0].UpdateOrder = 1;
			playerShadowSprites[0].SourceImage = myGame.TilesTexture;
			playerShadowSprites[0].SourceRectangle.X = 0;
			playerShadowSprites[0].SourceRectangle.Y = 336;
			playerShadowSprites[0].SourceRectangle.Width = 16;
			playerShadowSprites[0].SourceRectangle.Height = 16;
			playerShadowSprites[0].TargetPosition.X = 0f;
			playerShadowSprites[0].TargetPosition.Y = 0f;
			playerShadowSprites[0].TargetSize.X = 16f;
			playerShadowSprites[0].TargetSize.Y = 16f;
			// add to the game list
			myGame.Components.Add(playerShadowSprites[0]);

			// initialize player shadow sprite level 1
			playerShadowSprites[1] = new SpriteGameVisual(myGame);
			playerShadowSprites[1].DrawOrder = (int)DisplayLayer.MapLayer0Shadow;
			playerShadowSprites[1].Enabled = false;
			playerShadowSprites[1].UpdateOrder = 1;
			playerShadowSprites[1].SourceImage = myGame.TilesTexture;
			// Each shadow level takes the next 16 pixel cell to the right on the same row.
			playerShadowSprites[1].SourceRectangle.X = 16;
			playerShadowSprites[1].SourceRectangle.Y = 336;
			playerShadowSprites[1].SourceRectangle.Width = 16;
			playerShadowSprites[1].SourceRectangle.Height = 16;
			playerShadowSprites[1].TargetPosition.X = 0f;
			playerShadowSprites[1].TargetPosition.Y = 0f;
			playerShadowSprites[1].TargetSize.X = 16f;
			playerShadowSprites[1].TargetSize.Y = 16f;
			// add to the game list
			myGame.Components.Add(playerShadowSprites[1]);

			// initialize player shadow sprite level 2
			playerShadowSprites[2] = new SpriteGameVisual(myGame);
			playerShadowSprites[2].DrawOrder = (int)DisplayLayer.MapLayer0Shadow;
			playerShadowSprites[2].Enabled = false;
			playerShadowSprites[2].UpdateOrder = 1;
			playerShadowSprites[2].SourceImage = myGame.TilesTexture;
			playerShadowSprites[2].SourceRectangle.X = 32;
			playerShadowSprites[2].SourceRectangle.Y = 336;
			playerShadowSprites[2].SourceRectangle.Width = 16;
			playerShadowSprites[2].SourceRectangle.Height = 16;
			playerShadowSprites[2].TargetPosition.X = 0f;
			playerShadowSprites[2].TargetPosition.Y = 0f;
			playerShadowSprites[2].TargetSize.X = 16f;
			playerShadowSprites[2].TargetSize.Y = 16f;
			// add to the game list
			myGame.Components.Add(playerShadowSprites[2]);

			// initialize player shadow sprite level 3
			playerShadowSprites[3] = new SpriteGameVisual(myGame);
			playerShadowSprites[3].DrawOrder = (int)DisplayLayer.MapLayer0Shadow;
			playerShadowSprites[3].Enabled = false;
			playerShadowSprites[3].UpdateOrder = 1;
			playerShadowSprites[3].SourceImage = myGame.TilesTexture;
			playerShadowSprites[3].SourceRectangle.X = 48;
			playerShadowSprites[3].SourceRectangle.Y = 336;
			playerShadowSprites[3].SourceRectangle.Width = 16;
			playerShadowSprites[3].SourceRectangle.Height = 16;
			playerShadowSprites[3].TargetPosition.X = 0f;
			playerShadowSprites[3].TargetPosition.Y = 0f;
			playerShadowSprites[3].TargetSize.X = 16f;
			playerShadowSprites[3].TargetSize.Y = 16f;
			// add to the game list
			myGame.Components.Add(playerShadowSprites[3]);

			// initialize player shadow sprite level 4
			playerShadowSprites[4] = new SpriteGameVisual(myGame);
			playerShadowSprites[4].DrawOrder = (int)DisplayLayer.MapLayer0Shadow;
			playerShadowSprites[4].Enabled = false;
			playerShadowSprites[4].UpdateOrder = 1;
			playerShadowSprites[4].SourceImage = myGame.TilesTexture;
			playerShadowSprites[4].SourceRectangle.X = 64;
			playerShadowSprites[4].SourceRectangle.Y = 336;
			playerShadowSprites[4].SourceRectangle.Width = 16;
			playerShadowSprites[4].SourceRectangle.Height = 16;
			playerShadowSprites[4].TargetPosition.X = 0f;
			playerShadowSprites[4].TargetPosition.Y = 0f;
			playerShadowSprites[4].TargetSize.X = 16f;
			playerShadowSprites[4].TargetSize.Y = 16f;
			// add to the game list
			myGame.Components.Add(playerShadowSprites[4]);

			// initialize left side bar
			leftBarSprite = new SpriteGameVisual(myGame);
			// Draw order 17 keeps the side bars above the player and shadows at any height.
			leftBarSprite.DrawOrder = (int)DisplayLayer.MapForeground;
			leftBarSprite.Enabled = false;
			leftBarSprite.UpdateOrder = 1;
			leftBarSprite.SourceImage = myGame.IngameScreenTexture;
			leftBarSprite.SourceRectangle.X = 0;
			leftBarSprite.SourceRectangle.Y = 0;
			leftBarSprite.SourceRectangle.Width = 8;
			leftBarSprite.SourceRectangle.Height = 144;
			leftBarSprite.TargetPosition.X = 0f;
			leftBarSprite.TargetPosition.Y = 0f;
			leftBarSprite.TargetSize.X = 8f;
			leftBarSprite.TargetSize.Y = 144f;
			// add to the game list
			myGame.Components.Add(leftBarSprite);

			// initialize right side bar
			rightBarSprite = new SpriteGameVisual(myGame);
			rightBarSprite.DrawOrder = (int)DisplayLayer.MapForeground;
			rightBarSprite.Enabled = false;
			rightBarSprite.UpdateOrder = 1;
			rightBarSprite.SourceImage = myGame.IngameScreenTexture;
			rightBarSprite.SourceRectangle.X = 152;
			rightBarSprite.SourceRectangle.Y = 0;
			rightBarSprite.SourceRectangle.Width = 8;
			rightBarSprite.SourceRectangle.Height = 144;
			rightBarSprite.TargetPosition.X = 152f;
			rightBarSprite.TargetPosition.Y = 0f;
			rightBarSprite.TargetSize.X = 8f;
			rightBarSprite.TargetSize.Y = 144f;
			// add to the game list
			myGame.Components.Add(rightBarSprite);

			// initialize player height level bar
			heightBarSprite = new SpriteGameVisual(myGame);
			heightBarSprite.DrawOrder = (int)DisplayLayer.MapForeground;
			heightBarSprite.Enabled = false;
			heightBarSprite.UpdateOrder = 1;
			heightBarSprite.SourceImage = myGame.TilesTexture;
			heightBarSprite.SourceRectangle.X = 1;
			heightBarSprite.SourceRectangle.Y = 240;
			heightBarSprite.SourceRectangle.Width = 6;
			heightBarSprite.SourceRectangle.Height = 80;
			heightBarSprite.TargetPosition.X = 1f;
			// The bar starts full, top at y 32 and 80 pixels tall.
			heightBarSprite.TargetPosition.Y = 112f - 80f;
			heightBarSprite.TargetSize.X = 6f;
			heightBarSprite.TargetSize.Y = 80f;
			// add to the game list
			myGame.Components.Add(heightBarSprite);

			// initialize goal leveler bar
			goalBarSprite = new SpriteGameVisual(myGame);
			goalBarSprite.DrawOrder = (int)DisplayLayer.MapForeground;
			goalBarSprite.Enabled = false;
			goalBarSprite.UpdateOrder = 1;
			goalBarSprite.SourceImage = myGame.TilesTexture;
			goalBarSprite.SourceRectangle.X = 15;
			goalBarSprite.SourceRectangle.Y = 240;
			goalBarSprite.SourceRectangle.Width = 6;
			goalBarSprite.SourceRectangle.Height = 3;
			goalBarSprite.TargetPosition.X = 153f;
			goalBarSprite.TargetPosition.Y = 109f;
			goalBarSprite.TargetSize.X = 6f;
			goalBarSprite.TargetSize.Y = 3f;
			// add to the game list
			myGame.Components.Add(goalBarSprite);

			// initialize player life sprites
			playerLifeSprites = new SpriteGameVisual[3];

			// assign each sprite for each life
			for (int i = 0; i <= 2; i++)
			{
				// initialize a player life sprite
				playerLifeSprites[i] = new SpriteGameVisual(myGame);
				// Draw order 18 puts lives, score and level digits above the side bars they sit
				// on.
				playerLifeSprites[i].DrawOrder = (int)DisplayLayer.UI;
				playerLifeSprites[i].Enabled = false;
				playerLifeSprites[i].UpdateOrder = 1;
				playerLifeSprites[i].SourceImage = myGame.TilesTexture;
				playerLifeSprites[i].SourceRectangle.X = 32;
				playerLifeSprites[i].SourceRectangle.Y = 240;
				playerLifeSprites[i].SourceRectangle.Width = 8;
				playerLifeSprites[i].SourceRectangle.Height = 8;
				// Life icons sit side by side in 8 pixel steps starting at x 12.
				playerLifeSprites[i].TargetPosition.X = 12f + (i * 8f);
				playerLifeSprites[i].TargetPosition.Y = 14f;
				playerLifeSprites[i].TargetSize.X = 8f;
				playerLifeSprites[i].TargetSize.Y = 8f;
				// add to the game list
				myGame.Components.Add(playerLifeSprites[i]);
			}

			// initialize player score sprites
			playerScoreSprites = new SpriteGameVisual[7];

			// assign each sprite for each digit
			for (int i = 0; i <= 6; i++)
			{
				// initialize a player score digit sprite
				playerScoreSprites[i] = new SpriteGameVisual(myGame);
				playerScoreSprites[i].DrawOrder = (int)DisplayLayer.UI;
				playerScoreSprites[i].Enabled = false;
				playerScoreSprites[i].UpdateOrder = 1;
				playerScoreSprites[i].SourceImage = myGame.TilesTexture;
				playerScoreSprites[i].SourceRectangle.X = 48;
				playerScoreSprites[i].SourceRectangle.Y = 240;
				playerScoreSprites[i].SourceRectangle.Width = 8;
				playerScoreSprites[i].SourceRectangle.Height = 8;
				// Score digits sit side by side in 8 pixel steps from x 12 to x 60.
				playerScoreSprites[i].TargetPosition.X = 12f + (i * 8f);
				playerScoreSprites[i].TargetPosition.Y = 4f;
				playerScoreSprites[i].TargetSize.X = 8f;
				playerScoreSprites[i].TargetSize.Y = 8f;
				// add to the game list
				myGame.Components.Add(playerScoreSprites[i]);
			}

			// initialize player level sprites
			playerLevelSprites = new SpriteGameVisual[7];

			// assign each sprite for each digit
			for (int i = 0; i <= 1; i++)
			{
				// initialize a player level digit sprite
				playerLevelSprites[i] = new SpriteGameVisual(myGame);
				playerLevelSprites[i].DrawOrder = (int)DisplayLayer.UI;
				playerLevelSprites[i].Enabled = false;
				playerLevelSprites[i].UpdateOrder = 1;
				playerLevelSprites[i].SourceImage = myGame.TilesTexture;
				playerLevelSprites[i].SourceRectangle.X = 48;
				playerLevelSprites[i].SourceRectangle.Y = 240;
				playerLevelSprites[i].SourceRectangle.Width = 8;
				playerLevelSprites[i].SourceRectangle.Height = 8;
				// Level digits are placed at x 130 and 138.
				playerLevelSprites[i].TargetPosition.X = 130f + (i * 8f);
				playerLevelSprites[i].TargetPosition.Y = 132f;
				playerLevelSprites[i].TargetSize.X = 8f;
				playerLevelSprites[i].TargetSize.Y = 8f;
				// add to the game list
				myGame.Components.Add(playerLevelSprites[i]);
			}

			// initialize get ready sprite
			getReadySprite = new SpriteGameVisual(myGame);
			getReadySprite.DrawOrder = (int)DisplayLayer.MapForeground;
			getReadySprite.Enabled = false;
			getReadySprite.UpdateOrder = 1;
			getReadySprite.SourceImage = myGame.TilesTexture;
			getReadySprite.SourceRectangle.X = 32;
			getReadySprite.SourceRectangle.Y = 256;
			getReadySprite.SourceRectangle.Width = 80;
			getReadySprite.SourceRectangle.Height = 32;
			getReadySprite.TargetPosition.X = 40f;
			getReadySprite.TargetPosition.Y = 56f;
			getReadySprite.TargetSize.X = 80f;
			getReadySprite.TargetSize.Y = 32f;
			// Hidden at creation; shown only by the blink during the start countdown.
			getReadySprite.Visible = false;
			// add to the game list
			myGame.Components.Add(getReadySprite);

			// initialize paused sprite
			pausedSprite = new SpriteGameVisual(myGame);
			pausedSprite.DrawOrder = (int)DisplayLayer.MapForeground;
			pausedSprite.Enabled = false;
			pausedSprite.UpdateOrder = 1;
			pausedSprite.SourceImage = myGame.TilesTexture;
			pausedSprite.SourceRectangle.X = 112;
			pausedSprite.SourceRectangle.Y = 256;
			pausedSprite.SourceRectangle.Width = 96;
			pausedSprite.SourceRectangle.Height = 32;
			pausedSprite.TargetPosition.X = 32f;
			pausedSprite.TargetPosition.Y = 56f;
			pausedSprite.TargetSize.X = 96f;
			pausedSprite.TargetSize.Y = 32f;
			pausedSprite.Visible = false;
			// add to the game list
			myGame.Components.Add(pausedSprite);

			// initialize stage clear sprite
			stageClearSprite = new SpriteGameVisual(myGame);
			stageClearSprite.DrawOrder = (int)DisplayLayer.MapForeground;
			stageClearSprite.Enabled = false;
			stageClearSprite.UpdateOrder = 1;
			stageClearSprite.SourceImage = myGame.TilesTexture;
			stageClearSprite.SourceRectangle.X = 112;
			stageClearSprite.SourceRectangle.Y = 288;
			stageClearSprite.SourceRectangle.Width = 84;
			stageClearSprite.SourceRectangle.Height = 9;
			stageClearSprite.TargetPosition.X = 38f;
			stageClearSprite.TargetPosition.Y = 56f;
			stageClearSprite.TargetSize.X = 84f;
			stageClearSprite.TargetSize.Y = 9f;
			stageClearSprite.Visible = false;
			// add to the game list
			myGame.Components.Add(stageClearSprite);
		}

		/// <summary>
		/// Resets lives, level and score before building level 1.
		/// </summary>
		public void PrepareNewGame()
		{
			// reset player information for new game
			CurrentPlayerLevel = 1;
			// Three lives match the three life icons.
			CurrentPlayerLives = 3;
			CurrentPlayerScore = 0;
			RequestedPlayerScore = 0;

			// call restart level function
			RestartLevel();
		}

		/// <summary>
		/// Rebuilds the level for the current level number and resets the per level state; the
		/// score stays as it is, and the requested score, which the shown one may still be rolling
		/// up to, is stored as the level start score.
		/// </summary>
		private void RestartLevel()
		{
			// remember score at level start
			levelStartPlayerScore = RequestedPlayerScore;

			// remove all map obtained during last level
			if (levelManager != null)
			{
				// Old map sprites are removed from the game components before the manager is
				// replaced.
				levelManager.RemoveAllMapSpritesFromComponents();
				levelManager = null;
			}

			// create a new level
			levelManager = new LevelManager();
			// The current level number selects the level that is loaded.
			levelManager.SubPrepare(myGame, this, CurrentPlayerLevel);

			// check loaded level
			if (levelManager.IsValidLevelLoaded)
			{
				// adjust the goal area of the map
				levelStartPosition = new Vector2(40f, levelManager.MapHeight * 4f - 10f);
				// Start and end are only recalculated for a valid level; otherwise the previous
				// values are kept.
				levelEndPosition = new Vector2(levelManager.MapWidth * 16f - 33f, 27f);

				// set the player position
				levelManager.PlayerMapPosition = levelStartPosition;
			}

			// set player height to the middle
			levelManager.PlayerMapHeight = ((PlayerMaxMapHeight - PlayerMinMapHeight) / 2f) + PlayerMinMapHeight;

			// reset the player map to start position
			goalReachFactor = 0f;

			// allow map scrolling
			AllowMapScrolling = true;

			// player to the middle
			playerLeftRightFactor = 0.5f;

			// retract player control at start level countdown
			AllowUserInput = false;

			// request 5 seconds of start level countdown at 60 frames a second
			StartLevelFrameCounter = 300;

			// end restart level frame countdown
			EndRestartLevelFrameCounter = 0;

			// end level active frame countdown
			EndLevelOrGameActiveFrameCounter = 0;

			// calculate forward unit
			UnitMapForward = levelEndPosition - levelStartPosition;
			// Forward points from start to end.
			UnitMapForward.Normalize();

			// calculate right unit
			UnitMapRight = playerScreenRange;
			// Right follows the player's slide direction: (74,37) normalises to about
			// (0.894,0.447).
			UnitMapRight.Normalize();

			// pause flag
			GamePaused = false;

			// make sure paused sprite is hidden
			if (pausedSprite.Visible) pausedSprite.Visible = false;

			// make sure stage clear sprite is hidden
			if (stageClearSprite.Visible) stageClearSprite.Visible = false;
		}

		/// <summary>
		/// Starts a 180 frame hold; when it ends the level score is restored, one life is removed
		/// and the level restarts or the game ends.
		/// </summary>
		public void PlayEndHoldSequence()
		{
			// do not allow user input during all death states
			AllowUserInput = false;

			// request 3 seconds of hold state at 60 frames a second
			EndRestartLevelFrameCounter = 180;
		}

		/// <summary>
		/// Level 1 of 10 gives 0.1 and level 10 gives 1.0.
		/// </summary>
		public float GetLevelProgressFactor()
		{
			// Float division, so intermediate levels give fractions rather than 0.
			return ((float)CurrentPlayerLevel / MaxPlayerLevel);
		}

		/// <summary>
		/// Ranges from 0.6 on level 1 to 1.5 on level 10.
		/// </summary>
		public float GetLevelProgressSpeedFactor()
		{
			// adjust progress based on level factor
			return 0.5f + GetLevelProgressFactor();
		}
	}
}
