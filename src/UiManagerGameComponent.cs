/*
 * Drives the title, help, configure, game-over and game-win screens. On each Update it reads the
 * input flags and CurrentGameMode that MyGame exposes, then either moves a hovered index or acts
 * on Fire, and shows only the sprites that belong to the current mode. The constructor builds
 * every menu sprite once, as a separate component on the shared tiles texture; after that, only
 * their Visible flags change. One latch, lastMenuInputKey with lastMenuInputReleased, is shared by
 * every screen, so a single press acts once and nothing acts again until that key is released.
 * Starting a game, switching screens, quitting and toggling sound are all delegated to MyGame;
 * this component only chooses which of them to call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;


namespace MiraTro
{
    /// <summary>
    /// Game component with no drawing of its own: it holds the menu sprites and switches their
    /// visibility from Update, so it depends on MyGame's input flags already being current when
    /// Update runs.
    /// </summary>
    internal class UiManagerGameComponent : GameComponent
    {
        /// <summary>
        /// Records which key set the input latch, so Update can watch for that key's release.
        /// </summary>
        private enum KeysPressedLast
        {
            /// <summary>
            /// No key is latched. Update sets this value only after the latched key has been
            /// released.
            /// </summary>
            None,
            MoveUpPressedLast,
            MoveDownPressedLast,
            MoveLeftPressedLast,
            MoveRightPressedLast,
            FirePressedLast,
            PausePressedLast,
            BackPressedLast
        }

        /// <summary>
        /// The same Game passed to the constructor, cast once so the menu code can reach input
        /// flags, sounds, settings and screen switches.
        /// </summary>
        protected MyGame myGame;
        /// <summary>
        /// Only the key named here is checked for release. If Right is latched and Fire is then
        /// pressed as well, Fire is ignored until Right comes up; on the next Update Fire is still
        /// held and acts.
        /// </summary>
        private KeysPressedLast lastMenuInputKey;
        /// <summary>
        /// False from the moment a key triggers an action, or fire is held in play, until that
        /// same key is released. Every menu branch below checks it, so a held key never repeats.
        /// </summary>
        private bool lastMenuInputReleased = true;

        #region TITLE MENU

        /// <summary>
        /// Starts at 0 (Start) and wraps within 0..3. Nothing here resets it, so the title screen
        /// reopens on whichever option was last hovered.
        /// </summary>
        private int mainMenuHoveredIndex;   // 0 - start, 1 - help, 2 - configure, 3 - quit

        /// <summary>
        /// Each title option has a normal and a hovered sprite at the same position.
        /// UpdateMainMenuDisplay keeps exactly one of each pair visible, so swapping between them
        /// is what shows the highlight.
        /// </summary>
        private SpriteGameVisual mainMenuStartSpriteNormal;
        private SpriteGameVisual mainMenuStartSpriteHovered;
        private SpriteGameVisual mainMenuHelpSpriteNormal;
        private SpriteGameVisual mainMenuHelpSpriteHovered;
        private SpriteGameVisual mainMenuConfigureSpriteNormal;
        private SpriteGameVisual mainMenuConfigureSpriteHovered;
        private SpriteGameVisual mainMenuQuitSpriteNormal;
        private SpriteGameVisual mainMenuQuitSpriteHovered;

        #endregion

        #region HELP MENU

        /// <summary>
        /// The help screen has a single option, so only the hovered back sprite is ever shown and
        /// no normal one exists.
        /// </summary>
        private SpriteGameVisual helpMenuBackSpriteHovered;

        #endregion

        #region GAME OVER MENU

        /// <summary>
        /// Single-option screen like help: Fire always means back, so only the hovered sprite is
        /// needed.
        /// </summary>
        private SpriteGameVisual gameOverMenuBackSpriteHovered;

        #endregion

        #region GAME WIN MENU

        /// <summary>
        /// Same single hovered back sprite as the help and game-over screens, sharing their source
        /// rectangle and position.
        /// </summary>
        private SpriteGameVisual gameWinMenuBackSpriteHovered;

        #endregion


        #region CONFIGURE MENU

        /// <summary>
        /// Starts on the back option and wraps within 0..2. It is never reset here, so reopening
        /// the configure screen keeps the last hovered row.
        /// </summary>
        private int configureMenuHoveredIndex = 2;  // 0 - SFX on/off, 1 - music on/off, 2 - go back

        /// <summary>
        /// Each setting has four sprites at one position, off/on by normal/hovered.
        /// UpdateConfigureMenuDisplay picks the pair from the current setting and the sprite from
        /// the hovered index, leaving at most one of the four visible.
        /// </summary>
        private SpriteGameVisual configureMenuSfxToggleOffSpriteNormal;
        private SpriteGameVisual configureMenuSfxToggleOffSpriteHovered;
        private SpriteGameVisual configureMenuSfxToggleOnSpriteNormal;
        private SpriteGameVisual configureMenuSfxToggleOnSpriteHovered;
        private SpriteGameVisual configureMenuMusicToggleOffSpriteNormal;
        private SpriteGameVisual configureMenuMusicToggleOffSpriteHovered;
        private SpriteGameVisual configureMenuMusicToggleOnSpriteNormal;
        private SpriteGameVisual configureMenuMusicToggleOnSpriteHovered;
        /// <summary>
        /// Back on the configure screen has both states because it is one of three selectable rows,
        /// unlike the single-option screens.
        /// </summary>
        private SpriteGameVisual configureMenuBackSpriteNormal;
        private SpriteGameVisual configureMenuBackSpriteHovered;

        #endregion


        /// <summary>
        /// Creates all twenty-three menu sprites and registers them with the game's Components, so
        /// they are created once and live as long as the game does.
        /// </summary>
        public UiManagerGameComponent(Game game) : base(game)
        {
            // The cast throws InvalidCastException if the game passed in is not a MyGame;
            // everything in this class depends on MyGame members.
            myGame = (MyGame)game;
            this.Enabled = true;
            // MonoGame updates lower UpdateOrder values first, so this component runs before the
            // sprites (UpdateOrder 1) within each frame.
            this.UpdateOrder = 0;


            // Every sprite below follows the same recipe: UI draw layer, Enabled false, a 16 by 13
            // cell of TilesTexture drawn at the same 16 by 13 size, Visible true, then added to
            // Components.
            mainMenuStartSpriteNormal = new SpriteGameVisual(game);
            mainMenuStartSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            // Enabled false means MonoGame does not call the sprite's Update; only Visible is
            // driven from here.
            mainMenuStartSpriteNormal.Enabled = false;
            mainMenuStartSpriteNormal.UpdateOrder = 1;
            mainMenuStartSpriteNormal.SourceImage = myGame.TilesTexture;
            // Normal cells sit on the row at y = 208 and hovered cells on the row at y = 224, so
            // each hovered sprite differs from its normal twin only by +16 in Y.
            mainMenuStartSpriteNormal.SourceRectangle = new Rectangle(0, 208, 16, 13);
            // The four title options sit at x = 44, 62, 80 and 98 on y = 100: a step of 18 for
            // 16-pixel-wide cells, leaving 2 pixels between them.
            mainMenuStartSpriteNormal.TargetPosition = new Vector2(64.0f - 20.0f, 100f);
            mainMenuStartSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            // Starting visible is only a default. The first Update hides or shows every sprite
            // according to CurrentGameMode.
            mainMenuStartSpriteNormal.Visible = true;
            // Adding the sprite to Components is what lets the game draw it. This class keeps its
            // own reference only to toggle Visible.
            myGame.Components.Add(mainMenuStartSpriteNormal);

            mainMenuStartSpriteHovered = new SpriteGameVisual(game);
            mainMenuStartSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            mainMenuStartSpriteHovered.Enabled = false;
            mainMenuStartSpriteHovered.UpdateOrder = 1;
            mainMenuStartSpriteHovered.SourceImage = myGame.TilesTexture;
            mainMenuStartSpriteHovered.SourceRectangle = new Rectangle(0, 224, 16, 13);
            mainMenuStartSpriteHovered.TargetPosition = new Vector2(64.0f - 20.0f, 100f);
            mainMenuStartSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            mainMenuStartSpriteHovered.Visible = true;
            myGame.Components.Add(mainMenuStartSpriteHovered);

            mainMenuHelpSpriteNormal = new SpriteGameVisual(game);
            mainMenuHelpSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            mainMenuHelpSpriteNormal.Enabled = false;
            mainMenuHelpSpriteNormal.UpdateOrder = 1;
            mainMenuHelpSpriteNormal.SourceImage = myGame.TilesTexture;
            mainMenuHelpSpriteNormal.SourceRectangle = new Rectangle(64, 208, 16, 13);
            mainMenuHelpSpriteNormal.TargetPosition = new Vector2(64.0f - 2.0f, 100f);
            mainMenuHelpSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            mainMenuHelpSpriteNormal.Visible = true;
            myGame.Components.Add(mainMenuHelpSpriteNormal);

            mainMenuHelpSpriteHovered = new SpriteGameVisual(game);
            mainMenuHelpSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            mainMenuHelpSpriteHovered.Enabled = false;
            mainMenuHelpSpriteHovered.UpdateOrder = 1;
            mainMenuHelpSpriteHovered.SourceImage = myGame.TilesTexture;
            mainMenuHelpSpriteHovered.SourceRectangle = new Rectangle(64, 224, 16, 13);
            mainMenuHelpSpriteHovered.TargetPosition = new Vector2(64.0f - 2.0f, 100f);
            mainMenuHelpSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            mainMenuHelpSpriteHovered.Visible = true;
            myGame.Components.Add(mainMenuHelpSpriteHovered);

            mainMenuConfigureSpriteNormal = new SpriteGameVisual(game);
            mainMenuConfigureSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            mainMenuConfigureSpriteNormal.Enabled = false;
            mainMenuConfigureSpriteNormal.UpdateOrder = 1;
            mainMenuConfigureSpriteNormal.SourceImage = myGame.TilesTexture;
            mainMenuConfigureSpriteNormal.SourceRectangle = new Rectangle(48, 208, 16, 13);
            // 64 + 16 = 80, the third slot, matching index 2 in mainMenuHoveredIndex.
            mainMenuConfigureSpriteNormal.TargetPosition = new Vector2(64.0f + 16.0f, 100f);
            mainMenuConfigureSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            mainMenuConfigureSpriteNormal.Visible = true;
            myGame.Components.Add(mainMenuConfigureSpriteNormal);

            mainMenuConfigureSpriteHovered = new SpriteGameVisual(game);
            mainMenuConfigureSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            mainMenuConfigureSpriteHovered.Enabled = false;
            mainMenuConfigureSpriteHovered.UpdateOrder = 1;
            mainMenuConfigureSpriteHovered.SourceImage = myGame.TilesTexture;
            mainMenuConfigureSpriteHovered.SourceRectangle = new Rectangle(48, 224, 16, 13);
            mainMenuConfigureSpriteHovered.TargetPosition = new Vector2(64.0f + 16.0f, 100f);
            mainMenuConfigureSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            mainMenuConfigureSpriteHovered.Visible = true;
            myGame.Components.Add(mainMenuConfigureSpriteHovered);

            mainMenuQuitSpriteNormal = new SpriteGameVisual(game);
            mainMenuQuitSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            mainMenuQuitSpriteNormal.Enabled = false;
            mainMenuQuitSpriteNormal.UpdateOrder = 1;
            mainMenuQuitSpriteNormal.SourceImage = myGame.TilesTexture;
            mainMenuQuitSpriteNormal.SourceRectangle = new Rectangle(32, 208, 16, 13);
            // 64 + 34 = 98, the fourth slot, matching index 3 (Quit).
            mainMenuQuitSpriteNormal.TargetPosition = new Vector2(64.0f + 34.0f, 100f);
            mainMenuQuitSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            mainMenuQuitSpriteNormal.Visible = true;
            myGame.Components.Add(mainMenuQuitSpriteNormal);

            mainMenuQuitSpriteHovered = new SpriteGameVisual(game);
            mainMenuQuitSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            mainMenuQuitSpriteHovered.Enabled = false;
            mainMenuQuitSpriteHovered.UpdateOrder = 1;
            mainMenuQuitSpriteHovered.SourceImage = myGame.TilesTexture;
            mainMenuQuitSpriteHovered.SourceRectangle = new Rectangle(32, 224, 16, 13);
            mainMenuQuitSpriteHovered.TargetPosition = new Vector2(64.0f + 34.0f, 100f);
            mainMenuQuitSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            mainMenuQuitSpriteHovered.Visible = true;
            myGame.Components.Add(mainMenuQuitSpriteHovered);


            // The help, game-over, game-win and configure back sprites share the source cell (16,
            // 224) and the spot (72, 112), so the back button looks identical on every screen.
            helpMenuBackSpriteHovered = new SpriteGameVisual(game);
            helpMenuBackSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            helpMenuBackSpriteHovered.Enabled = false;
            helpMenuBackSpriteHovered.UpdateOrder = 1;
            helpMenuBackSpriteHovered.SourceImage = myGame.TilesTexture;
            helpMenuBackSpriteHovered.SourceRectangle = new Rectangle(16, 224, 16, 13);
            helpMenuBackSpriteHovered.TargetPosition = new Vector2(64.0f + 8.0f, 112f);
            helpMenuBackSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            helpMenuBackSpriteHovered.Visible = true;
            myGame.Components.Add(helpMenuBackSpriteHovered);


            gameOverMenuBackSpriteHovered = new SpriteGameVisual(game);
            gameOverMenuBackSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            gameOverMenuBackSpriteHovered.Enabled = false;
            gameOverMenuBackSpriteHovered.UpdateOrder = 1;
            gameOverMenuBackSpriteHovered.SourceImage = myGame.TilesTexture;
            gameOverMenuBackSpriteHovered.SourceRectangle = new Rectangle(16, 224, 16, 13);
            gameOverMenuBackSpriteHovered.TargetPosition = new Vector2(64.0f + 8.0f, 112f);
            gameOverMenuBackSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            gameOverMenuBackSpriteHovered.Visible = true;
            myGame.Components.Add(gameOverMenuBackSpriteHovered);


            gameWinMenuBackSpriteHovered = new SpriteGameVisual(game);
            gameWinMenuBackSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            gameWinMenuBackSpriteHovered.Enabled = false;
            gameWinMenuBackSpriteHovered.UpdateOrder = 1;
            gameWinMenuBackSpriteHovered.SourceImage = myGame.TilesTexture;
            gameWinMenuBackSpriteHovered.SourceRectangle = new Rectangle(16, 224, 16, 13);
            gameWinMenuBackSpriteHovered.TargetPosition = new Vector2(64.0f + 8.0f, 112f);
            gameWinMenuBackSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            gameWinMenuBackSpriteHovered.Visible = true;
            myGame.Components.Add(gameWinMenuBackSpriteHovered);




            // Configure rows are stacked vertically at x = 105: SFX on y = 56, music on y = 90 and
            // back at y = 112.
            configureMenuSfxToggleOffSpriteNormal = new SpriteGameVisual(game);
            configureMenuSfxToggleOffSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            configureMenuSfxToggleOffSpriteNormal.Enabled = false;
            configureMenuSfxToggleOffSpriteNormal.UpdateOrder = 1;
            configureMenuSfxToggleOffSpriteNormal.SourceImage = myGame.TilesTexture;
            // Off cells are at column x = 80 and on cells at x = 96. The SFX and music rows use
            // the same cells and differ only in target Y.
            configureMenuSfxToggleOffSpriteNormal.SourceRectangle = new Rectangle(80, 208, 16, 13);
            configureMenuSfxToggleOffSpriteNormal.TargetPosition = new Vector2(64.0f + 41.0f, 56.0f);
            configureMenuSfxToggleOffSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuSfxToggleOffSpriteNormal.Visible = true;
            myGame.Components.Add(configureMenuSfxToggleOffSpriteNormal);

            configureMenuSfxToggleOffSpriteHovered = new SpriteGameVisual(game);
            configureMenuSfxToggleOffSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            configureMenuSfxToggleOffSpriteHovered.Enabled = false;
            configureMenuSfxToggleOffSpriteHovered.UpdateOrder = 1;
            configureMenuSfxToggleOffSpriteHovered.SourceImage = myGame.TilesTexture;
            configureMenuSfxToggleOffSpriteHovered.SourceRectangle = new Rectangle(80, 224, 16, 13);
            configureMenuSfxToggleOffSpriteHovered.TargetPosition = new Vector2(64.0f + 41.0f, 56.0f);
            configureMenuSfxToggleOffSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuSfxToggleOffSpriteHovered.Visible = true;
            myGame.Components.Add(configureMenuSfxToggleOffSpriteHovered);

            configureMenuSfxToggleOnSpriteNormal = new SpriteGameVisual(game);
            configureMenuSfxToggleOnSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            configureMenuSfxToggleOnSpriteNormal.Enabled = false;
            configureMenuSfxToggleOnSpriteNormal.UpdateOrder = 1;
            configureMenuSfxToggleOnSpriteNormal.SourceImage = myGame.TilesTexture;
            configureMenuSfxToggleOnSpriteNormal.SourceRectangle = new Rectangle(96, 208, 16, 13);
            configureMenuSfxToggleOnSpriteNormal.TargetPosition = new Vector2(64.0f + 41.0f, 56.0f);
            configureMenuSfxToggleOnSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuSfxToggleOnSpriteNormal.Visible = true;
            myGame.Components.Add(configureMenuSfxToggleOnSpriteNormal);

            configureMenuSfxToggleOnSpriteHovered = new SpriteGameVisual(game);
            configureMenuSfxToggleOnSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            configureMenuSfxToggleOnSpriteHovered.Enabled = false;
            configureMenuSfxToggleOnSpriteHovered.UpdateOrder = 1;
            configureMenuSfxToggleOnSpriteHovered.SourceImage = myGame.TilesTexture;
            configureMenuSfxToggleOnSpriteHovered.SourceRectangle = new Rectangle(96, 224, 16, 13);
            configureMenuSfxToggleOnSpriteHovered.TargetPosition = new Vector2(64.0f + 41.0f, 56.0f);
            configureMenuSfxToggleOnSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuSfxToggleOnSpriteHovered.Visible = true;
            myGame.Components.Add(configureMenuSfxToggleOnSpriteHovered);


            // Music toggle sprites repeat the SFX toggle cells, moved down to y = 90.
            configureMenuMusicToggleOffSpriteNormal = new SpriteGameVisual(game);
            configureMenuMusicToggleOffSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            configureMenuMusicToggleOffSpriteNormal.Enabled = false;
            configureMenuMusicToggleOffSpriteNormal.UpdateOrder = 1;
            configureMenuMusicToggleOffSpriteNormal.SourceImage = myGame.TilesTexture;
            configureMenuMusicToggleOffSpriteNormal.SourceRectangle = new Rectangle(80, 208, 16, 13);
            configureMenuMusicToggleOffSpriteNormal.TargetPosition = new Vector2(64.0f + 41.0f, 90.0f);
            configureMenuMusicToggleOffSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuMusicToggleOffSpriteNormal.Visible = true;
            myGame.Components.Add(configureMenuMusicToggleOffSpriteNormal);

            configureMenuMusicToggleOffSpriteHovered = new SpriteGameVisual(game);
            configureMenuMusicToggleOffSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            configureMenuMusicToggleOffSpriteHovered.Enabled = false;
            configureMenuMusicToggleOffSpriteHovered.UpdateOrder = 1;
            configureMenuMusicToggleOffSpriteHovered.SourceImage = myGame.TilesTexture;
            configureMenuMusicToggleOffSpriteHovered.SourceRectangle = new Rectangle(80, 224, 16, 13);
            configureMenuMusicToggleOffSpriteHovered.TargetPosition = new Vector2(64.0f + 41.0f, 90.0f);
            configureMenuMusicToggleOffSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuMusicToggleOffSpriteHovered.Visible = true;
            myGame.Components.Add(configureMenuMusicToggleOffSpriteHovered);

            configureMenuMusicToggleOnSpriteNormal = new SpriteGameVisual(game);
            configureMenuMusicToggleOnSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            configureMenuMusicToggleOnSpriteNormal.Enabled = false;
            configureMenuMusicToggleOnSpriteNormal.UpdateOrder = 1;
            configureMenuMusicToggleOnSpriteNormal.SourceImage = myGame.TilesTexture;
            configureMenuMusicToggleOnSpriteNormal.SourceRectangle = new Rectangle(96, 208, 16, 13);
            configureMenuMusicToggleOnSpriteNormal.TargetPosition = new Vector2(64.0f + 41.0f, 90.0f);
            configureMenuMusicToggleOnSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuMusicToggleOnSpriteNormal.Visible = true;
            myGame.Components.Add(configureMenuMusicToggleOnSpriteNormal);

            configureMenuMusicToggleOnSpriteHovered = new SpriteGameVisual(game);
            configureMenuMusicToggleOnSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            configureMenuMusicToggleOnSpriteHovered.Enabled = false;
            configureMenuMusicToggleOnSpriteHovered.UpdateOrder = 1;
            configureMenuMusicToggleOnSpriteHovered.SourceImage = myGame.TilesTexture;
            configureMenuMusicToggleOnSpriteHovered.SourceRectangle = new Rectangle(96, 224, 16, 13);
            configureMenuMusicToggleOnSpriteHovered.TargetPosition = new Vector2(64.0f + 41.0f, 90.0f);
            configureMenuMusicToggleOnSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuMusicToggleOnSpriteHovered.Visible = true;
            myGame.Components.Add(configureMenuMusicToggleOnSpriteHovered);



            // The only normal-state back sprite, shown on the configure screen when SFX or music
            // is hovered.
            configureMenuBackSpriteNormal = new SpriteGameVisual(game);
            configureMenuBackSpriteNormal.DrawOrder = (int)DisplayLayer.UI;
            configureMenuBackSpriteNormal.Enabled = false;
            configureMenuBackSpriteNormal.UpdateOrder = 1;
            configureMenuBackSpriteNormal.SourceImage = myGame.TilesTexture;
            configureMenuBackSpriteNormal.SourceRectangle = new Rectangle(16, 208, 16, 13);
            configureMenuBackSpriteNormal.TargetPosition = new Vector2(64.0f + 8.0f, 112f);
            configureMenuBackSpriteNormal.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuBackSpriteNormal.Visible = true;
            myGame.Components.Add(configureMenuBackSpriteNormal);

            configureMenuBackSpriteHovered = new SpriteGameVisual(game);
            configureMenuBackSpriteHovered.DrawOrder = (int)DisplayLayer.UI;
            configureMenuBackSpriteHovered.Enabled = false;
            configureMenuBackSpriteHovered.UpdateOrder = 1;
            configureMenuBackSpriteHovered.SourceImage = myGame.TilesTexture;
            configureMenuBackSpriteHovered.SourceRectangle = new Rectangle(16, 224, 16, 13);
            configureMenuBackSpriteHovered.TargetPosition = new Vector2(64.0f + 8.0f, 112f);
            configureMenuBackSpriteHovered.TargetSize = new Vector2(16.0f, 13.0f);
            configureMenuBackSpriteHovered.Visible = true;
            myGame.Components.Add(configureMenuBackSpriteHovered);

        }

        #region UPDATE



        /// <summary>
        /// Runs the release check first, then the in-play Fire latch, then one block per menu mode.
        /// Each mode block either acts on a fresh press or does nothing, and in every case it sets
        /// its sprites' visibility for the current mode.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The chain only checks the latched key, so releasing any other key changes nothing.
            // When the latched key's flag reads false, both latch fields reset and a new press can
            // act later in this same call.
            if (lastMenuInputKey == KeysPressedLast.MoveUpPressedLast && !myGame.MoveUpPressed && !lastMenuInputReleased)
            {
                lastMenuInputKey = KeysPressedLast.None;
                lastMenuInputReleased = true;
            }
            else if (lastMenuInputKey == KeysPressedLast.MoveDownPressedLast && !myGame.MoveDownPressed && !lastMenuInputReleased)
            {
                lastMenuInputKey = KeysPressedLast.None;
                lastMenuInputReleased = true;
            }
            else if (lastMenuInputKey == KeysPressedLast.MoveLeftPressedLast && !myGame.MoveLeftPressed && !lastMenuInputReleased)
            {
                lastMenuInputKey = KeysPressedLast.None;
                lastMenuInputReleased = true;
            }
            else if (lastMenuInputKey == KeysPressedLast.MoveRightPressedLast && !myGame.MoveRightPressed && !lastMenuInputReleased)
            {
                lastMenuInputKey = KeysPressedLast.None;
                lastMenuInputReleased = true;
            }
            else if (lastMenuInputKey == KeysPressedLast.FirePressedLast && !myGame.FirePressed && !lastMenuInputReleased)
            {
                lastMenuInputKey = KeysPressedLast.None;
                lastMenuInputReleased = true;
            }
            else if (lastMenuInputKey == KeysPressedLast.PausePressedLast && !myGame.PausePressed && !lastMenuInputReleased)
            {
                lastMenuInputKey = KeysPressedLast.None;
                lastMenuInputReleased = true;
            }
            else if (lastMenuInputKey == KeysPressedLast.BackPressedLast && !myGame.BackPressed && !lastMenuInputReleased)
            {
                lastMenuInputKey = KeysPressedLast.None;
                lastMenuInputReleased = true;
            }

            // Fire held in play is latched too, so the screen that play switches to does not take
            // it as a press.
            if (myGame.CurrentGameMode == GameMode.Ingame && myGame.FirePressed)
            {
                // This comes after the release check, so a Fire that is still held re-latches in
                // the same frame in which it would otherwise have been released.
                lastMenuInputKey = KeysPressedLast.FirePressedLast;
                lastMenuInputReleased = false;
            }

            // On the title screen Fire has priority over Right, and Right over Left; Up and Down
            // are ignored. At most one branch acts per frame.
            if (myGame.CurrentGameMode == GameMode.Title)
            {
                if (myGame.FirePressed && lastMenuInputReleased)
                {
                    // The latch is set before the action is called. If the action changes
                    // CurrentGameMode at once, the block for the new mode later in this Update
                    // sees the latch closed and does not treat this same press as its own.
                    lastMenuInputKey = KeysPressedLast.FirePressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        // The select sound is gated on SfxOn here, as every menu sound in this
                        // method is.
                        myGame.MenuSelectSound.Play();
                    }

                    // The index is kept within 0..3 by the wrap below, so one of the four cases
                    // always matches.
                    switch (mainMenuHoveredIndex)
                    {
                        case 0:
                            myGame.StartNewGame();
                            break;
                        case 1:
                            myGame.SwitchToHelpScreen();
                            break;
                        case 2:
                            myGame.SwitchToConfigureScreen();
                            break;
                        case 3:
                            myGame.QuitApplication();
                            break;
                    }
                }
                else if (myGame.MoveRightPressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.MoveRightPressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuNavSound.Play();
                    }

                    // Moving right from Quit wraps: 3 + 1 = 4 is above 3, so the index becomes 0
                    // and Start is highlighted.
                    mainMenuHoveredIndex++;
                    if (mainMenuHoveredIndex > 3)
                    {
                        mainMenuHoveredIndex = 0;
                    }
                    // Redraws the highlight right away. The ShowSpritesForTitleMode call below
                    // would also do this in the same frame.
                    UpdateMainMenuDisplay();
                }
                else if (myGame.MoveLeftPressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.MoveLeftPressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuNavSound.Play();
                    }

                    // Moving left from Start wraps: 0 - 1 = -1 is below 0, so the index becomes 3
                    // and Quit is highlighted.
                    mainMenuHoveredIndex--;
                    if (mainMenuHoveredIndex < 0)
                    {
                        mainMenuHoveredIndex = 3;
                    }
                    UpdateMainMenuDisplay();
                }
                // Called on every title frame, not only on change, so all eight sprites are
                // re-made visible and the highlight is re-applied. If Fire just switched mode, the
                // title sprites stay visible until the next Update hides them.
                ShowSpritesForTitleMode(true);
            }
            else
            {
                // Any other mode hides all eight title sprites, which is how the title menu
                // disappears once play or another screen begins.
                ShowSpritesForTitleMode(false);
            }


            #region HELP MENU

            // The help screen has no navigation: any fresh Fire returns to the title.
            if (myGame.CurrentGameMode == GameMode.Help)
            {
                if (myGame.FirePressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.FirePressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuSelectSound.Play();
                    }
                    myGame.SwitchToTitleScreen();
                }
                // The back sprite's visibility follows the mode read at the top of this block, not
                // any mode set by the switch just above.
                ShowBackButtonSpriteForHelpMode(true);
            }
            else
            {
                ShowBackButtonSpriteForHelpMode(false);
            }

            #endregion

            #region GAME OVER



            // Reached after play ends. Because Fire held during play stays latched, the player
            // must release and press again before this screen returns to the title.
            if (myGame.CurrentGameMode == GameMode.GameOver)
            {
                if (myGame.FirePressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.FirePressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuSelectSound.Play();
                    }
                    myGame.SwitchToTitleScreen();
                }
                // Hides the sprite whenever the mode is not GameOver, so it never stays on screen
                // after the title returns.
                ShowBackButtonSpriteForGameOverMode(true);
            }
            else
            {
                ShowBackButtonSpriteForGameOverMode(false);
            }

            #endregion

            #region GAME WIN



            // Same handling as game over: a fresh Fire press returns to the title.
            if (myGame.CurrentGameMode == GameMode.GameWin)
            {
                if (myGame.FirePressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.FirePressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuSelectSound.Play();
                    }
                    myGame.SwitchToTitleScreen();
                }
                // This back sprite is the only one the game-win screen shows.
                ShowBackButtonSpriteForGameWinMode(true);
            }
            else
            {
                ShowBackButtonSpriteForGameWinMode(false);
            }

            #endregion


            #region CONFIGURE MENU

            // On the configure screen the priority is Fire, then Up, Down, Left, Right. Left acts
            // like Up and Right acts like Down, so either axis cycles the three rows.
            if (myGame.CurrentGameMode == GameMode.Configure)
            {
                if (myGame.FirePressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.FirePressedLast;
                    lastMenuInputReleased = false;
                    // The sound is chosen from SfxOn before the toggle below. Turning SFX off
                    // plays the select sound; turning it on plays nothing, because SfxOn is still
                    // false at this point.
                    if (myGame.SfxOn)
                    {
                        myGame.MenuSelectSound.Play();
                    }

                    // The toggle branches do not redraw the toggle sprites;
                    // ShowSpritesForConfigurationMode(true) at the end of this block does, so the
                    // new state shows in the same frame.
                    if (configureMenuHoveredIndex == 0)
                    {
                        myGame.SfxOn = !myGame.SfxOn;
                    }
                    else if (configureMenuHoveredIndex == 1)
                    {
                        myGame.MusicOn = !myGame.MusicOn;
                    }
                    else if (configureMenuHoveredIndex == 2)
                    {
                        // Back leaves configureMenuHoveredIndex at 2, so the next visit opens on
                        // back again.
                        myGame.SwitchToTitleScreen();
                    }
                }
                else if (myGame.MoveUpPressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.MoveUpPressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuNavSound.Play();
                    }

                    // Moving up from SFX wraps: 0 - 1 = -1, so the index becomes 2 and back is
                    // highlighted.
                    configureMenuHoveredIndex--;
                    if (configureMenuHoveredIndex < 0)
                    {
                        configureMenuHoveredIndex = 2;
                    }
                    UpdateConfigureMenuDisplay();
                }
                else if (myGame.MoveDownPressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.MoveDownPressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuNavSound.Play();
                    }

                    // Moving down from back wraps: 2 + 1 = 3 is above 2, so the index becomes 0
                    // and SFX is highlighted.
                    configureMenuHoveredIndex++;
                    if (configureMenuHoveredIndex > 2)
                    {
                        configureMenuHoveredIndex = 0;
                    }
                    UpdateConfigureMenuDisplay();
                }
                else if (myGame.MoveLeftPressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.MoveLeftPressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuNavSound.Play();
                    }

                    // Mirrors the Up branch, so Left from SFX also wraps to back.
                    configureMenuHoveredIndex--;
                    if (configureMenuHoveredIndex < 0)
                    {
                        configureMenuHoveredIndex = 2;
                    }
                    UpdateConfigureMenuDisplay();
                }
                else if (myGame.MoveRightPressed && lastMenuInputReleased)
                {
                    lastMenuInputKey = KeysPressedLast.MoveRightPressedLast;
                    lastMenuInputReleased = false;
                    if (myGame.SfxOn)
                    {
                        myGame.MenuNavSound.Play();
                    }

                    // Mirrors the Down branch, so Right from back also wraps to SFX.
                    configureMenuHoveredIndex++;
                    if (configureMenuHoveredIndex > 2)
                    {
                        configureMenuHoveredIndex = 0;
                    }
                    UpdateConfigureMenuDisplay();
                }

                // Runs every configure frame, which re-applies UpdateConfigureMenuDisplay and so
                // reflects any SfxOn or MusicOn change made this frame.
                ShowSpritesForConfigurationMode(true);
            } else
            {
                ShowSpritesForConfigurationMode(false);
            }


            #endregion

            // Called last, after all menu handling, so the base GameComponent update follows this
            // frame's mode and visibility changes.
            base.Update(gameTime);
        }

        #endregion

        #region UI UPDATE UTILS

        /// <summary>
        /// With flag true it first sets all eight title sprites visible and then lets
        /// UpdateMainMenuDisplay hide one of each pair. The end state is therefore four sprites
        /// showing, one of them highlighted.
        /// </summary>
        private void ShowSpritesForTitleMode(bool flag)
        {
            if (mainMenuStartSpriteNormal.Visible != flag)
            {
                mainMenuStartSpriteNormal.Visible = flag;
            }
            if (mainMenuStartSpriteHovered.Visible != flag)
            {
                mainMenuStartSpriteHovered.Visible = flag;
            }
            if (mainMenuHelpSpriteNormal.Visible != flag)
            {
                mainMenuHelpSpriteNormal.Visible = flag;
            }
            if (mainMenuHelpSpriteHovered.Visible != flag)
            {
                mainMenuHelpSpriteHovered.Visible = flag;
            }
            if (mainMenuConfigureSpriteNormal.Visible != flag)
            {
                mainMenuConfigureSpriteNormal.Visible = flag;
            }
            if (mainMenuConfigureSpriteHovered.Visible != flag)
            {
                mainMenuConfigureSpriteHovered.Visible = flag;
            }
            if (mainMenuQuitSpriteNormal.Visible != flag)
            {
                mainMenuQuitSpriteNormal.Visible = flag;
            }
            if (mainMenuQuitSpriteHovered.Visible != flag)
            {
                mainMenuQuitSpriteHovered.Visible = flag;
            }

            // When hiding, the highlight logic must be skipped; otherwise it would make four
            // sprites visible again.
            if (flag)
            {
                UpdateMainMenuDisplay();
            }
        }

        /// <summary>
        /// The help screen has one sprite to toggle, so flag maps straight onto its Visible.
        /// </summary>
        private void ShowBackButtonSpriteForHelpMode(bool flag)
        {
            if (helpMenuBackSpriteHovered.Visible != flag)
            {
                helpMenuBackSpriteHovered.Visible = flag;
            }
        }

        /// <summary>
        /// Same one-sprite toggle for the game-over back button.
        /// </summary>
        private void ShowBackButtonSpriteForGameOverMode(bool flag)
        {
            if (gameOverMenuBackSpriteHovered.Visible != flag)
            {
                gameOverMenuBackSpriteHovered.Visible = flag;
            }
        }

        /// <summary>
        /// Same one-sprite toggle for the game-win back button.
        /// </summary>
        private void ShowBackButtonSpriteForGameWinMode(bool flag)
        {
            if (gameWinMenuBackSpriteHovered.Visible != flag)
            {
                gameWinMenuBackSpriteHovered.Visible = flag;
            }
        }

        /// <summary>
        /// Sets every configure sprite's Visible to flag. When flag is true,
        /// UpdateConfigureMenuDisplay then narrows that to one sprite per row, so the order of
        /// these two steps matters.
        /// </summary>
        private void ShowSpritesForConfigurationMode(bool flag)
        {

            if (configureMenuSfxToggleOffSpriteNormal.Visible != flag)
            {
                configureMenuSfxToggleOffSpriteNormal.Visible = flag;
            }
            if (configureMenuSfxToggleOffSpriteHovered.Visible != flag)
            {
                configureMenuSfxToggleOffSpriteHovered.Visible = flag;
            }

            if (configureMenuMusicToggleOffSpriteNormal.Visible != flag)
            {
                configureMenuMusicToggleOffSpriteNormal.Visible = flag;
            }
            if (configureMenuMusicToggleOffSpriteNormal.Visible != flag)
            {
                configureMenuMusicToggleOffSpriteNormal.Visible = flag;
            }

            if (configureMenuSfxToggleOnSpriteNormal.Visible != flag)
            {
                configureMenuSfxToggleOnSpriteNormal.Visible = flag;
            }
            if (configureMenuSfxToggleOnSpriteHovered.Visible != flag)
            {
                configureMenuSfxToggleOnSpriteHovered.Visible = flag;
            }

            if (configureMenuMusicToggleOffSpriteNormal.Visible != flag)
            {
                configureMenuMusicToggleOffSpriteNormal.Visible = flag;
            }
            if (configureMenuMusicToggleOffSpriteHovered.Visible != flag)
            {
                configureMenuMusicToggleOffSpriteHovered.Visible = flag;
            }

            if (configureMenuMusicToggleOnSpriteNormal.Visible != flag)
            {
                configureMenuMusicToggleOnSpriteNormal.Visible = flag;
            }
            if (configureMenuMusicToggleOnSpriteHovered.Visible != flag)
            {
                configureMenuMusicToggleOnSpriteHovered.Visible = flag;
            }

            if (configureMenuBackSpriteNormal.Visible != flag)
            {
                configureMenuBackSpriteNormal.Visible = flag;
            }
            if (configureMenuBackSpriteHovered.Visible != flag)
            {
                configureMenuBackSpriteHovered.Visible = flag;
            }

            // Skipped when hiding, so no toggle sprite is brought back while another mode is
            // showing.
            if (flag)
            {
                UpdateConfigureMenuDisplay();
            }
        }

        /// <summary>
        /// Each pair's two assignments are complements of one test, so exactly one sprite per
        /// option is visible. For example, with index 2, Configure shows hovered and the other
        /// three show normal.
        /// </summary>
        private void UpdateMainMenuDisplay()
        {
            mainMenuStartSpriteNormal.Visible = mainMenuHoveredIndex != 0;
            mainMenuStartSpriteHovered.Visible = mainMenuHoveredIndex == 0;
            mainMenuHelpSpriteNormal.Visible = mainMenuHoveredIndex != 1;
            mainMenuHelpSpriteHovered.Visible = mainMenuHoveredIndex == 1;
            mainMenuConfigureSpriteNormal.Visible = mainMenuHoveredIndex != 2;
            mainMenuConfigureSpriteHovered.Visible = mainMenuHoveredIndex == 2;
            mainMenuQuitSpriteNormal.Visible = mainMenuHoveredIndex != 3;
            mainMenuQuitSpriteHovered.Visible = mainMenuHoveredIndex == 3;
        }

        /// <summary>
        /// For each setting, the current value picks the on or off pair and the hovered index picks
        /// normal or hovered. The other pair is forced hidden so that both states never overlap at
        /// the same position.
        /// </summary>
        private void UpdateConfigureMenuDisplay()
        {

            if (myGame.SfxOn)
            {
                // With SFX on and index 0, only the hovered on-sprite shows. With any other index,
                // the normal on-sprite shows instead.
                configureMenuSfxToggleOnSpriteNormal.Visible = configureMenuHoveredIndex != 0;
                configureMenuSfxToggleOnSpriteHovered.Visible = configureMenuHoveredIndex == 0;
                configureMenuSfxToggleOffSpriteNormal.Visible = false;
                configureMenuSfxToggleOffSpriteHovered.Visible = false;
            } else
            {
                // With SFX off, the same choice is made between the two off sprites, and both on
                // sprites are hidden.
                configureMenuSfxToggleOffSpriteNormal.Visible = configureMenuHoveredIndex != 0;
                configureMenuSfxToggleOffSpriteHovered.Visible = configureMenuHoveredIndex == 0;
                configureMenuSfxToggleOnSpriteNormal.Visible = false;
                configureMenuSfxToggleOnSpriteHovered.Visible = false;
            }

            if (myGame.MusicOn)
            {
                // The music row uses index 1 for its highlight, in the same pattern as the SFX row
                // above.
                configureMenuMusicToggleOnSpriteNormal.Visible = configureMenuHoveredIndex != 1;
                configureMenuMusicToggleOnSpriteHovered.Visible = configureMenuHoveredIndex == 1;
                configureMenuMusicToggleOffSpriteNormal.Visible = false;
                configureMenuMusicToggleOffSpriteHovered.Visible = false;
            }
            else
            {
                configureMenuMusicToggleOffSpriteNormal.Visible = configureMenuHoveredIndex != 1;
                configureMenuMusicToggleOffSpriteHovered.Visible = configureMenuHoveredIndex == 1;
                configureMenuMusicToggleOnSpriteNormal.Visible = false;
                configureMenuMusicToggleOnSpriteHovered.Visible = false;
            }

            // The back row has no on/off state, so only the index decides between its normal and
            // hovered sprite.
            configureMenuBackSpriteNormal.Visible = configureMenuHoveredIndex != 2;
            configureMenuBackSpriteHovered.Visible = configureMenuHoveredIndex == 2;
        }

        #endregion

    }
}
