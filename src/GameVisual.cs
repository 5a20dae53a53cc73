/*
 * Base drawable component bound to the game: it requires the game to be a MyGame, keeps that
 * reference for subclasses, and starts visible and enabled with update order 1 and draw order 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MiraTro
{
    public class GameVisual : Microsoft.Xna.Framework.DrawableGameComponent
    {
        protected MyGame myGame;
  
        public GameVisual(Game game) :
            base(game)
        {
            // The cast throws if the game passed in is not a MyGame.
            this.myGame = (MyGame)game;
            this.Visible = true;
            this.Enabled = true;
            this.UpdateOrder = 1;
            this.DrawOrder = 0;
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
