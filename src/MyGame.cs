/*
 * Hosts the game loop: it reads window settings from the command line, loads every texture and
 * sound, creates the background, map and UI components, and keeps the high score in a text file
 * between runs. Each frame, Update polls the keyboard and the first gamepad into public flags that
 * components read during base.Update. Draw then lets the components render into a 160 by 144
 * off-screen target before scaling it, centred, into the window. The SwitchTo methods change
 * CurrentGameMode while showing or hiding the seven-digit high-score display and toggling music.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace MiraTro
{
    public class MyGame : Microsoft.Xna.Framework.Game
    {
        public GraphicsDeviceManager Graphics;
        public SpriteBatch SpriteBatch;

        public Texture2D TitleScreenTexture;
        public Texture2D HelpScreenTexture;
        public Texture2D ConfigureScreenTexture;
        public Texture2D GameWinScreenTexture;
        public Texture2D GameOverScreenTexture;
        public Texture2D IngameScreenTexture;
        public Texture2D BlankScreenTexture;
        public Texture2D TilesTexture;
        /// <summary>
        /// Off-screen 160 by 144 surface that the sprites draw into; Draw scales it to the window.
        /// </summary>
        public RenderTarget2D BackgroundRenderTarget;

        public SoundEffect MenuNavSound;
        public SoundEffect MenuSelectSound;

        public SoundEffect PlayerFireShotSound;
        public SoundEffect EnemyFireShotSound;
        public SoundEffect EnemyFireMissileSound;
        public SoundEffect SmallHitSound;
        public SoundEffect MediumHitSound;
        public SoundEffect LargeHitSound;
        public SoundEffect StageClearSound;
        public SoundEffect GameWinSound;
        public SoundEffect GameLossSound;

        public Song TitlescreenMusic;

        private BackgroundPlateGameVisual backgroundPlateVisual;
        private MapManagerGameComponent mapManagerComponent;
        private UiManagerGameComponent uiManagerComponent;

        /// <summary>
        /// Starts on the title screen; PreviousGameMode is written only by SwitchToGameMode.
        /// </summary>
        public GameMode CurrentGameMode = GameMode.Title;
        public GameMode PreviousGameMode;
        public bool SfxOn = true;
        private bool musicOn = true;
        /// <summary>
        /// Setting this stores the choice and sets music volume to 0.25 or silence; EnableMusic
        /// changes the volume alone, so StartNewGame can mute play while this stored value lets
        /// SwitchToTitleScreen restore it.
        /// </summary>
        public bool MusicOn
        {
            get
            {
                return musicOn;
            }

            set
            {
                musicOn = value;
                if (musicOn == true)
                {
                    MediaPlayer.Volume = 0.25f;
                }
                else
                {
                    MediaPlayer.Volume = 0.0f;
                }
            }
        }

        /// <summary>
        /// Set by QuitApplication; Update exits only while on the title screen.
        /// </summary>
        private bool quitGame;


        public MyGame()
        {
            Graphics = new GraphicsDeviceManager(this);
            // The asset paths in LoadContent are relative to this folder.
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // Set the window properties - these may get modified by command-line directives
            int windowWidth = 960;
            // 960 by 864 is exactly six times the 160 by 144 target, so by default the picture
            // fills the window with no bars.
            int windowHeight = 864;
            bool fullscreen = false;


            // Arguments take the form key=value, such as w=1280 h=720 f=yes; anything without '='
            // or with an unknown key is ignored.
            try
            {

                // Get command-line directives
                string[] args = System.Environment.GetCommandLineArgs();
                if (args.Length > 1)
                {
                    // Index 0 holds the program path, so parsing starts at 1.
                    for (int i = 1; i < args.Length; i++)
                    {
                        string argItem = args[i];

                        if (argItem.Contains("="))
                        {
                            // Split the item at the '='
                            char[] charSeps = { '=' };
                            string[] argBits = argItem.Split(charSeps);


                            // argBits[0] - text to left of '='
                            // argBits[1] - text to right of '='

                            if (argBits[0].Equals("w"))
                            {
                                int width = 0;
                                // TryParse leaves 0 for text that is not a number, and 0 is
                                // ignored, so w=abc keeps the default width; h= works the same
                                // way.
                                Int32.TryParse(argBits[1], out width);
                                if (width != 0)
                                {
                                    windowWidth = width;
                                }
                            }
                            else if (argBits[0].Equals("h"))
                            {
                                int height = 0;
                                Int32.TryParse(argBits[1], out height);
                                if (height != 0)
                                {
                                    windowHeight = height;
                                }
                            }
                            else if (argBits[0].Equals("f"))
                            {
                                // Any value other than yes, in any letter case, e.g. f=no, selects
                                // windowed mode.
                                if (argBits[1].ToLower().Equals("yes"))
                                {
                                    fullscreen = true;
                                }
                                else
                                {
                                    fullscreen = false;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            finally
            {
                // This finally block runs even when parsing throws, so values read before the
                // failure still apply and the rest keep their defaults.
                this.Window.Title = "Assault On Metaluna 6 - v1.1";
                Graphics.IsFullScreen = fullscreen;
                Graphics.PreferredBackBufferWidth = windowWidth;
                Graphics.PreferredBackBufferHeight = windowHeight;
                Graphics.ApplyChanges();
            }

            // base.Initialize calls LoadContent, so the graphics settings above are applied before
            // content and components are created.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            TitleScreenTexture = Content.Load<Texture2D>("Images/title");
            HelpScreenTexture = Content.Load<Texture2D>("Images/help");
            ConfigureScreenTexture = Content.Load<Texture2D>("Images/configure");
            GameWinScreenTexture = Content.Load<Texture2D>("Images/game_won");
            GameOverScreenTexture = Content.Load<Texture2D>("Images/game_over");
            IngameScreenTexture = Content.Load<Texture2D>("Images/ingame");
            BlankScreenTexture = Content.Load<Texture2D>("Images/blank");
            // Must be loaded before the high-score sprites below, which cut their glyphs from it.
            TilesTexture = Content.Load<Texture2D>("Images/tiles1");

            MenuNavSound = Content.Load<SoundEffect>("SoundFX/menu_nav");
            MenuSelectSound = Content.Load<SoundEffect>("SoundFX/menu_select1");
            PlayerFireShotSound = Content.Load<SoundEffect>("SoundFX/shoot6");
            EnemyFireShotSound = Content.Load<SoundEffect>("SoundFX/shoot2");
            EnemyFireMissileSound = Content.Load<SoundEffect>("SoundFX/missileShoot1");
            SmallHitSound = Content.Load<SoundEffect>("SoundFX/hit1");
            MediumHitSound = Content.Load<SoundEffect>("SoundFX/hit2");
            LargeHitSound = Content.Load<SoundEffect>("SoundFX/hit3");
            StageClearSound = Content.Load<SoundEffect>("SoundFX/stageClear3");
            GameWinSound = Content.Load<SoundEffect>("SoundFX/stageClear3");
            GameLossSound = Content.Load<SoundEffect>("SoundFX/stageClear1");

            // The title music loops, and setting MusicOn here gives it volume 0.25.
            TitlescreenMusic = Content.Load<Song>("SoundFX/02 HHavok-main");
            MediaPlayer.Play(TitlescreenMusic);
            MediaPlayer.IsRepeating = true;
            MusicOn = true;

            // Its size matches the 160 by 144 logical screen used in Draw.
            BackgroundRenderTarget = new RenderTarget2D(base.GraphicsDevice, 160, 144, false, base.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);


            // Components are added in this order; the background plate has Enabled false so it is
            // drawn but not updated, while the map and UI managers are updated each frame.
            backgroundPlateVisual = new BackgroundPlateGameVisual(this);
            backgroundPlateVisual.Enabled = false;
            backgroundPlateVisual.Visible = true;
            Components.Add(backgroundPlateVisual);

            mapManagerComponent = new MapManagerGameComponent(this);
            mapManagerComponent.Enabled = true;
            Components.Add(mapManagerComponent);

            uiManagerComponent = new UiManagerGameComponent(this);
            uiManagerComponent.Enabled = true;
            Components.Add(uiManagerComponent);


            // Grab High Score
            Hiscore = 0;
            // A missing or unreadable file is passed over by the empty catch; the finally block
            // parses only the first line read.
            string highscoreValue = string.Empty;
            try
            {
                StreamReader inStreamReader = new StreamReader("hiscore.txt");
                highscoreValue = inStreamReader.ReadLine();
                inStreamReader.Close();


            }
            catch
            {

            }
            finally
            {
                // TryParse writes 0 into Hiscore when the text is not a number, so a corrupt file
                // gives a zero high score.
                Int32.TryParse(highscoreValue, out Hiscore);  
            }


            // Create player hiscore displays
            playerHiscoreTextSprite = new SpriteGameVisual(this);
            // A 57 by 9 label drawn at (22, 4) of the 160 by 144 screen, just left of the digits.
            playerHiscoreTextSprite.DrawOrder = (int)(DisplayLayer.MenuContent);
            playerHiscoreTextSprite.Enabled = false;
            playerHiscoreTextSprite.UpdateOrder = 1;
            playerHiscoreTextSprite.SourceImage = this.TilesTexture;
            playerHiscoreTextSprite.SourceRectangle = new Rectangle(32, 288, 57, 9);
            playerHiscoreTextSprite.TargetPosition = new Vector2(22, 4);
            playerHiscoreTextSprite.TargetSize = new Vector2(57, 9);
            playerHiscoreTextSprite.Visible = true;
            Components.Add(playerHiscoreTextSprite);
            // Seven digit sprites, millions first, placed 8 pixels apart from x = 82, so digit i
            // sits at 82 + 8i, e.g. the units digit at 130; each starts on the glyph at x = 48
            // until UpdatePlayerHiscoreDisplay picks the real digit.
            playerHiscoreSprites = new SpriteGameVisual[7];
            for (int i = 0; i <= 6; i++)
            {
                playerHiscoreSprites[i] = new SpriteGameVisual(this);
                playerHiscoreSprites[i].DrawOrder = (int)(DisplayLayer.MenuContent);
                playerHiscoreSprites[i].Enabled = false;
                playerHiscoreSprites[i].UpdateOrder = 1;
                playerHiscoreSprites[i].SourceImage = this.TilesTexture;
                playerHiscoreSprites[i].SourceRectangle = new Rectangle(48, 240, 8, 8);
                playerHiscoreSprites[i].TargetPosition = new Vector2((82 + i * 8),4);
                playerHiscoreSprites[i].TargetSize = new Vector2(8, 8);
                playerHiscoreSprites[i].Visible = true;
                this.Components.Add(playerHiscoreSprites[i]);
            }
            // Sets the digits from the loaded Hiscore at once.
            this.UpdatePlayerHiscoreDisplay();
        }

        /// <summary>
        /// Writes the high score back as plain text on shutdown, replacing the file read in
        /// LoadContent.
        /// </summary>
        protected override void UnloadContent()
        {

            // Save High Scores
            File.WriteAllText("hiscore.txt", Hiscore.ToString());
        }

        protected override void Update(GameTime gameTime)
        {
            // Input is polled once per frame before the components update, so they all see the
            // same snapshot; each action is true if either its key or the matching player-one
            // gamepad button is held, e.g. W or D-pad up for MoveUpPressed.
            GamePadState gps = GamePad.GetState(PlayerIndex.One);
            KeyboardState ks = Keyboard.GetState();

            MoveUpPressed = ks.IsKeyDown(Keys.W) || gps.DPad.Up == ButtonState.Pressed;
            MoveDownPressed = ks.IsKeyDown(Keys.S) || gps.DPad.Down == ButtonState.Pressed;
            MoveLeftPressed = ks.IsKeyDown(Keys.A) || gps.DPad.Left == ButtonState.Pressed;
            MoveRightPressed = ks.IsKeyDown(Keys.D) || gps.DPad.Right == ButtonState.Pressed;
            FirePressed = ks.IsKeyDown(Keys.K) || gps.Buttons.A == ButtonState.Pressed;
            PausePressed = ks.IsKeyDown(Keys.P) || gps.Buttons.B == ButtonState.Pressed;
            BackPressed = ks.IsKeyDown(Keys.Escape) || gps.Buttons.Back == ButtonState.Pressed;

            // The program can only be left from the title screen, by Back or Escape or after
            // QuitApplication; in other modes this method ignores these flags.
            if (CurrentGameMode == GameMode.Title)
            {
                // Fully exit game
                if ((BackPressed == true) || (quitGame == true))
                {
                    base.Exit();
                }
            }


            // Update all Components
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // We want to maintain an 10:9 aspect ratio
            float gbScreenWidth = 160;
            float gbScreenHeight = 144;
            float realScreenWidth = base.GraphicsDevice.PresentationParameters.BackBufferWidth;
            float realScreenHeight = base.GraphicsDevice.PresentationParameters.BackBufferHeight;
            float drawWidth = realScreenWidth;
            float drawHeight = realScreenHeight;
            int drawXoffset = 0;
            int drawYoffset = 0;

            // A window at least as wide as 10:9 is limited by height and a narrower one by width,
            // so the picture never overflows the window.
            if (realScreenWidth * gbScreenHeight >= realScreenHeight * gbScreenWidth)
            {
                // E.g. 1280 by 720: 1280 * 144 = 184320 is at least 720 * 160 = 115200, so
                // drawWidth = 720 / 144 * 160 = 800 and drawXoffset = (1280 - 800) / 2 = 240,
                // leaving black bars at both sides.
                drawWidth = (realScreenHeight / gbScreenHeight) * gbScreenWidth;
                drawXoffset = (int)((realScreenWidth - drawWidth) / 2);
            }
            else
            {
                // E.g. 800 by 900: drawHeight = 800 / 160 * 144 = 720 and drawYoffset = (900 -
                // 720) / 2 = 90.
                drawHeight = (realScreenWidth / gbScreenWidth) * gbScreenHeight;
                drawYoffset = (int)((realScreenHeight - drawHeight) / 2);
            }

            // Call Draw on the GameComponents
            base.Draw(gameTime);

            // Draw resulting content
            GraphicsDevice.SetRenderTarget(null);

            // Clearing to black fills the bars around the scaled picture.
            GraphicsDevice.Clear(Color.Black);

            // PointClamp keeps the scaled-up pixels sharp instead of blurred.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                     SamplerState.PointClamp, DepthStencilState.Default,
                     RasterizerState.CullNone, null, null);

            // The whole 160 by 144 target is stretched into the centred rectangle computed above.
            SpriteBatch.Draw(BackgroundRenderTarget, new Rectangle(drawXoffset, drawYoffset, (int)drawWidth, (int)drawHeight), Color.White);

            SpriteBatch.End();
        }

        /// <summary>
        /// Refreshed at the start of every Update; each says only whether a control is held now,
        /// not whether it was just pressed.
        /// </summary>
        public bool MoveUpPressed;
        public bool MoveDownPressed;
        public bool MoveLeftPressed;
        public bool MoveRightPressed;
        public bool FirePressed;
        public bool PausePressed;
        public bool BackPressed;

        public void SwitchToGameMode(GameMode newGameMode)
        {
            // Switching to the current mode returns early, so PreviousGameMode keeps the mode
            // before it.
            if (newGameMode == this.CurrentGameMode)
            {
                return;
            }
            PreviousGameMode = CurrentGameMode;
            CurrentGameMode = newGameMode;
        }

        public void SwitchToTitleScreen()
        {
            // Restores music volume from the stored MusicOn choice after StartNewGame muted it,
            // and redraws the digits from Hiscore before showing them.
            EnableMusic(MusicOn);
            SwitchToGameMode(GameMode.Title);
            UpdatePlayerHiscoreDisplay();
            ShowHiscoreSprites(true);
        }

        public void StartNewGame()
        {
            // Mutes music through EnableMusic without touching MusicOn, then resets the map before
            // switching mode.
            EnableMusic(false);       
            ShowHiscoreSprites(false);
            mapManagerComponent.PrepareNewGame();
            SwitchToGameMode(GameMode.Ingame);
        }

        public void SwitchToHelpScreen()
        {
            ShowHiscoreSprites(false);
            SwitchToGameMode(GameMode.Help);
        }

        public void SwitchToConfigureScreen()
        {
            ShowHiscoreSprites(false);
            SwitchToGameMode(GameMode.Configure);
        }

        public void SwitchToGameWinScreen()
        {
            ShowHiscoreSprites(false);
            // The sound plays only while SfxOn is set; the mode changes either way.
            if (this.SfxOn)
            {
                this.GameWinSound.Play();
            }
            SwitchToGameMode(GameMode.GameWin);
        }

        public void SwitchToGameOverScreen()
        {
            ShowHiscoreSprites(false);
            if (this.SfxOn)
            {
                this.GameLossSound.Play();
            }
            SwitchToGameMode(GameMode.GameOver);
        }

        public void QuitApplication()
        {
            // Only records the request; Update performs the exit on its next run in title mode.
            quitGame = true;
        }


        /// <summary>
        /// Read from and written to hiscore.txt; the seven digit sprites show it.
        /// </summary>
        public int Hiscore;
        private SpriteGameVisual playerHiscoreTextSprite;
        private SpriteGameVisual[] playerHiscoreSprites;

        private void ShowHiscoreSprites(bool flag)
        {
            // Visible is written only when it differs from the requested value.
            if (playerHiscoreTextSprite.Visible != flag)
            {
                playerHiscoreTextSprite.Visible = flag;
            }
            for (int i = 0; i <= 6; i++)
            {
                if(playerHiscoreSprites[i].Visible != flag)
                {
                    playerHiscoreSprites[i].Visible = flag;
                }
            }
        }

        private void UpdatePlayerHiscoreDisplay()
        {
            // Split up the score
            int scoreTemp = Hiscore;

            // Splits Hiscore into seven decimal digits by repeated division, e.g. 1234567 gives 1,
            // 2, 3, 4, 5, 6, 7 from millions down to units.
            int oneMillions = scoreTemp / 1000000;
            int scoreTemp1 = scoreTemp - oneMillions * 1000000;
            int hundredThousands = scoreTemp1 / 100000;
            int scoreTemp2 = scoreTemp1 - hundredThousands * 100000;
            int tenThousands = scoreTemp2 / 10000;
            int scoreTemp3 = scoreTemp2 - tenThousands * 10000;
            int thousands = scoreTemp3 / 1000;
            int scoreTemp4 = scoreTemp3 - thousands * 1000;
            int hundreds = scoreTemp4 / 100;
            int scoreTemp5 = scoreTemp4 - hundreds * 100;
            int tens = scoreTemp5 / 10;
            int units = scoreTemp5 - tens * 10;

            // Digit glyphs sit side by side, 8 pixels wide, from x = 48 on the tile sheet, so
            // digit 5 is read from x = 88.
            this.playerHiscoreSprites[0].SourceRectangle.X = 48 + oneMillions * 8;
            this.playerHiscoreSprites[1].SourceRectangle.X = 48 + hundredThousands * 8;
            this.playerHiscoreSprites[2].SourceRectangle.X = 48 + tenThousands * 8;
            this.playerHiscoreSprites[3].SourceRectangle.X = 48 + thousands * 8;
            this.playerHiscoreSprites[4].SourceRectangle.X = 48 + hundreds * 8;
            this.playerHiscoreSprites[5].SourceRectangle.X = 48 + tens * 8;
            this.playerHiscoreSprites[6].SourceRectangle.X = 48 + units * 8;
        }

        public void EnableMusic(bool flag)
        {
            // Changes only the volume, not MusicOn, so the stored choice survives a temporary
            // mute.
            if (flag)
            {
                MediaPlayer.Volume = 0.25f;
            }
            else
            {
                MediaPlayer.Volume = 0.0f;
            }
        }
    }
}
