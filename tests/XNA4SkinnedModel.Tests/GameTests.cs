/*
 * Drives Game1 in-process. TestGame adds a Draw that reads the back buffer back. Each test sets
 * InputHandler's keyboard, pad and mouse states directly and steps frames with RunOneFrame. It
 * then checks node matrices, pixels, the window title or the Exiting event. xUnit makes a new
 * GameTests, and so a new game, for each test and disposes it afterwards, and the assembly
 * attribute runs the tests one at a time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;
using XNA4;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XNA4SkinnedModel.Tests
{
    // Each test runs Game1 as Program does, a frame at a time; a game needs a display (xvfb-run).
    public class GameTests : IDisposable
    {
        private class TestGame : Game1
        {
            // Draws a frame as the game loop does, without presenting it, and reads it back.
            public Color[] DrawFrame()
            {
                // A default GameTime has zero elapsed time; as nothing is presented, the back
                // buffer still holds this frame for GetBackBufferData.
                Draw(new GameTime());
                var pixels = new Color[GraphicsDevice.Viewport.Width * GraphicsDevice.Viewport.Height];
                GraphicsDevice.GetBackBufferData(pixels);
                return pixels;
            }
        }

        private TestGame game = new TestGame();
        private InputHandler inputs;
        private ModelNode wedge;
        private SkinnedModelNode dude;

        public GameTests()
        {
            // With a variable step each RunOneFrame updates once with the wall time since the last
            // frame, so the Thread.Sleep calls below move the clip on by about their length.
            game.IsFixedTimeStep = false;
            game.RunOneFrame();
            inputs = (InputHandler)game.Services.GetService(typeof(InputHandler));
            dude = game.Components.OfType<SkinnedModelNode>().Single();
            // SkinnedModelNode is a ModelNode, so OfType<ModelNode> finds both nodes and the
            // skinned one has to be filtered out.
            wedge = game.Components.OfType<ModelNode>().Single(node => node != dude);
        }

        public void Dispose()
        {
            game.Dispose();
        }

        // One frame in which these keys have just gone down (or, held, were down already)
        private void Press(params Keys[] keys)
        {
            // An empty previous state makes every listed key count as newly pressed in this frame.
            inputs.PrevKeyboardState = new KeyboardState();
            inputs.CurrentKeyboardState = new KeyboardState(keys);
            game.RunOneFrame();
        }

        private void Hold(params Keys[] keys)
        {
            // Previous and current are the same state, so the keys are down but none counts as
            // newly pressed.
            inputs.PrevKeyboardState = inputs.CurrentKeyboardState = new KeyboardState(keys);
            game.RunOneFrame();
        }

        private void Pad(GamePadState state)
        {
            // Only the current pad state is set; the previous one is left as it was.
            inputs.CurrentGamePadState = state;
            game.RunOneFrame();
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual);
        }

        [Fact]
        public void ContentIsBuiltWithTheSkinnedModelsAnimation()
        {
            Model model = game.Content.Load<Model>(@"SkinnedModel\dude");
            SkinningData skinningData = Assert.IsType<SkinningData>(model.Tag);
            Assert.True(skinningData.AnimationClips["Take 001"].Duration > TimeSpan.Zero);
            // The processor's DefaultEffect gives the skinned model SkinnedEffect, while the wedge
            // keeps BasicEffect.
            Assert.IsType<SkinnedEffect>(model.Meshes[0].Effects[0]);
            Assert.IsType<BasicEffect>(game.Content.Load<Model>(@"Model\p1_wedge").Meshes[0].Effects[0]);
        }

        [Fact]
        public void DrawsBothModelsAndTheirSpheresOnCornflowerBlue()
        {
            Color[] pixels = game.DrawFrame();
            // The top-left pixel shows the clear colour, not either model.
            Assert.Equal(Color.CornflowerBlue, pixels[0]);
            Assert.Contains(Color.White, pixels);
            // The wedge's material is red (R about 1.9 G when lit), the skinned model's texture tan
            // (about 1.3 G).
            Assert.Contains(pixels, p => p.R * 10 > p.G * 17);
            Assert.Contains(pixels, p => p.R > p.G && p.G > p.B && p.R * 10 < p.G * 15);
        }

        [Fact]
        public void SkinnedModelKeepsPlayingItsClip()
        {
            Color[] start = game.DrawFrame();
            Thread.Sleep(300);
            game.RunOneFrame();
            // The pose 300 ms on must give a different frame.
            Assert.NotEqual(start, game.DrawFrame());
            // Past the end of the two-second clip it loops on.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(400);
                game.RunOneFrame();
            }
            // With the 300 ms before the loop and 5 × 400 ms in it, about 2.3 s of game time has
            // passed here.
            Color[] later = game.DrawFrame();
            Thread.Sleep(300);
            game.RunOneFrame();
            Assert.NotEqual(later, game.DrawFrame());
        }

        [Fact]
        public void KeysMoveAndTurnBothModels()
        {
            // Only the first key of the chain acts, once a press.
            Press(Keys.Right, Keys.Down);
            Hold(Keys.Down);
            Assert.Equal(new Vector3(0, -50, 0), wedge.World.Translation);
            Hold(Keys.A);
            Hold(Keys.W);
            // Held A turns 0.1 about Y and held W 0.1 about X, composed in that order before the
            // translation, as XNA matrices apply left to right.
            Assert.Equal(Matrix.CreateRotationY(0.1f) * Matrix.CreateRotationX(0.1f) * Matrix.CreateTranslation(0, -50, 0), wedge.World);
            // Both nodes are given the same world matrix.
            Assert.Equal(wedge.World, dude.World);
            Press(Keys.Space);
            // Space clears rotation and translation alike.
            Assert.Equal(Matrix.Identity, wedge.World);
        }

        [Theory]
        [InlineData(Keys.Escape, (Buttons)0)]
        [InlineData(Keys.None, Buttons.Back)]
        [InlineData(Keys.None, Buttons.Start)]
        public void EscapeBackOrStartEndsTheGame(Keys key, Buttons button)
        {
            bool exiting = false;
            game.Exiting += (sender, e) => exiting = true;
            // (Buttons)0 means no button and Keys.None no key, so each case ends the game through
            // one input alone.
            inputs.CurrentGamePadState = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button);
            Press(key);
            // The Exiting event has to fire within that one frame.
            Assert.True(exiting);
        }

        [Fact]
        public void GamePadTurnsPushesAndResets()
        {
            Hold(Keys.W);
            Pad(new GamePadState(new Vector2(0.5f, 0), Vector2.Zero, 0, 1, (Buttons)0));
            // The expected yaw for a left stick X of 0.5.
            float yaw = -0.05f;
            // A unit push along -Z turned by the yaw; with the right trigger at 1 the wedge moves
            // exactly this far in one frame.
            Vector3 push = new Vector3(-(float)Math.Sin(yaw), 0, -(float)Math.Cos(yaw));
            AssertNear(push, wedge.World.Translation);
            // Taking off the translation leaves the rotation: the yaw, then the pitch from W.
            Assert.Equal(Matrix.CreateRotationY(yaw) * Matrix.CreateRotationX(0.1f), wedge.World * Matrix.CreateTranslation(-wedge.World.Translation));
            // With the pad let go, the velocity goes on, 5% less each frame.
            game.RunOneFrame();
            // The next frame adds 0.95 of the push, so the wedge is at 1 + 0.95 = 1.95 times it.
            AssertNear(push * 1.95f, wedge.World.Translation);
            // A keeps the pitch.
            Pad(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
            // Buttons.A also clears the translation and the yaw.
            Assert.Equal(Matrix.CreateRotationX(0.1f), wedge.World);
        }

        [Fact]
        public void FpsCounterShowsFramesPerSecondInTheTitle()
        {
            int frames = 0;
            Stopwatch watch = Stopwatch.StartNew();
            // 1.2 s is past the one second of game time after which FpsCounter first writes the
            // title.
            while (watch.Elapsed < TimeSpan.FromSeconds(1.2))
            {
                game.RunOneFrame();
                frames++;
            }
            Assert.EndsWith(" fps", game.Window.Title);
            // FpsCounter counts Draw calls, and the constructor's frame is one more than this loop
            // ran, hence the upper bound frames + 1.
            Assert.InRange(int.Parse(game.Window.Title.Split(' ')[0]), 1, frames + 1);
        }

        [Fact]
        public void InputServiceTellsKeyEdgesAndMouse()
        {
            Keys reported = Keys.None;
            inputs.KeyPressed += (sender, e) => reported = e.Key;
            inputs.PrevKeyboardState = new KeyboardState();
            inputs.CurrentKeyboardState = new KeyboardState(Keys.Q);
            // IsKeyPressed compares the two states and raises KeyPressed itself, with no Update in
            // between.
            Assert.True(inputs.IsKeyPressed(Keys.Q));
            Assert.Equal(Keys.Q, reported);
            inputs.PrevKeyboardState = inputs.CurrentKeyboardState;
            Assert.False(inputs.IsKeyPressed(Keys.Q));
            Assert.True(inputs.IsKeyDown(Keys.Q));
            Assert.False(inputs.PauseGame);

            // The arguments are x 100, y 50, scroll 0, then the left, middle and right buttons and
            // the two extra buttons.
            inputs.CurrentMouseState = new MouseState(100, 50, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Pressed, ButtonState.Released, ButtonState.Released);
            // Each of these asks whether the button is in the given state, so all three hold.
            Assert.True(inputs.MouseLeftButtonPressed(ButtonState.Pressed));
            Assert.True(inputs.MouseMiddleButtonPressed(ButtonState.Released));
            Assert.True(inputs.MouseRightButtonPressed(ButtonState.Pressed));
            // Update reads the real mouse, and MouseMoved is the earlier state's (100, 50) minus
            // the new position, e.g. a mouse at (40, 30) gives (60, 20).
            inputs.Update(new GameTime());
            MouseState mouse = Mouse.GetState();
            Assert.Equal(new Point(mouse.X, mouse.Y), inputs.MouseLocation);
            Assert.Equal(new Vector2(100 - mouse.X, 50 - mouse.Y), inputs.MouseMoved);
            // The button was down before this update, so no click starts in it.
            Assert.False(inputs.MouseLeftClicked);
        }

        [Fact]
        public void ShortConstructorsGiveWorkingNodes()
        {
            var model = new ModelNode(game, @"Model\p1_wedge");
            var skinned = new SkinnedModelNode(game, @"SkinnedModel\dude", "Take 001");
            foreach (ModelNode node in new[] { model, skinned })
            {
                Assert.Equal(Vector3.Zero, node.Position);
                Assert.Equal(1.0f, node.Scale);
                Assert.Equal(Quaternion.Identity, node.Rotation);
                // The new nodes share the wedge's camera, and the two starting nodes are hidden
                // below, so the frames compared show only the new ones.
                node.World = Matrix.Identity;
                node.View = wedge.View;
                node.Projection = wedge.Projection;
                game.Components.Add(node);
            }
            wedge.Visible = dude.Visible = false;
            game.RunOneFrame();
            Color[] start = game.DrawFrame();
            Thread.Sleep(300);
            game.RunOneFrame();
            Assert.NotEqual(start, game.DrawFrame());
        }
    }
}
