using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MiraTro
{
    /// <summary>
    /// A single textured quad drawn into the shared low-resolution render target, in its 160x144
    /// coordinates.
    /// </summary>
    public class SpriteGameVisual : GameVisual
    {
        public Texture2D SourceImage;
        public Rectangle SourceRectangle;
        public Vector2 TargetPosition;
        public Vector2 TargetSize;

        public SpriteGameVisual(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Position and size are cut down to whole pixels here, so fractional movement only
            // shows once it crosses a pixel.
            Rectangle drawRect = new Rectangle((int)(TargetPosition.X), (int)(TargetPosition.Y), (int)TargetSize.X, (int)TargetSize.Y);

            // Draw the content off-screen because we want to maintain an aspect ratio of 10:9 regardless of window size; we'll render this to the screen with a scale applied
            myGame.GraphicsDevice.SetRenderTarget(myGame.BackgroundRenderTarget);

            // Each sprite runs its own batch, so overlap between sprites follows component
            // DrawOrder and not any sort inside the batch.
            myGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                               SamplerState.PointClamp, DepthStencilState.Default,
                               RasterizerState.CullNone, null, null);

            myGame.SpriteBatch.Draw(SourceImage, drawRect, SourceRectangle, Color.White);

            myGame.SpriteBatch.End();
        }

    }
}
