using System;
using Microsoft.Xna.Framework;

namespace XNA4
{
    // Counts the frames drawn and shows the frames per second in the window title, once a second
    class FpsCounter : DrawableGameComponent
    {
        private int frames = 0;
        private TimeSpan elapsed = TimeSpan.Zero;

        public FpsCounter(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            elapsed += gameTime.ElapsedGameTime;
            if (elapsed >= TimeSpan.FromSeconds(1))
            {
                Game.Window.Title = frames + " fps";
                frames = 0;
                elapsed -= TimeSpan.FromSeconds(1);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            frames++;
        }
    }
}
