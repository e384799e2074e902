using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNA4;

namespace XNA4SkinnedModel
{
    /// <summary>
    /// Both nodes get the same World each frame, so they always move and turn together.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        private ModelNode myModel = null;
        private SkinnedModelNode myDude = null;

        private float aspectRatio;
        private Vector3 modelPosition = Vector3.Zero;
        private float modelRotation = 0.0f;
        private float modelRotationPitch = 0.0f;
        private Vector3 modelVelocity = Vector3.Zero;
        private Vector3 cameraPosition = new Vector3(0f, 0f, 1000f);

        private Matrix world, view, projection;

        private static InputHandler inputs; // Declare input processing here so everyone can use this instance without having to have a global
        private static FpsCounter fpsCounter; // Another example of a service

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // We might have services that don't draw anything but give us stuff we need
            // once added to the list of GameComponents, a service will have update() called on it in coordination with the rest of the game components
            //

            inputs = new InputHandler(this);
            // Added first, so among components with equal UpdateOrder it updates before the model
            // nodes.
            Components.Add(inputs);
            // Making the service available as a service means that any object that has access to this Game object will be able to request the
            // inputs object.  Without this, the inputs object wouldn't be available at all since it is a non-public member of Game1.
            // This means that if we follow certain conventions when working with this game engine, we won't have to pass references around constantly.
            Services.AddService(typeof(InputHandler), inputs);

            fpsCounter = new FpsCounter(this);
            Components.Add(fpsCounter);

            world = Matrix.Identity;
            view = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up);

            // The aspect ratio is read once here, so resizing the window does not change the
            // projection.
            aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width / graphics.GraphicsDevice.Viewport.Height;
            // The near plane is 1 and the far plane is 10000, which keeps the camera at z=1000 and
            // the origin well inside the view.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 10000.0f);

            myModel = new ModelNode(this, @"Model\p1_wedge", Vector3.Zero, 0.2f, Quaternion.Identity, false);
            myModel.World = world;
            myModel.View = view;
            myModel.Projection = projection;

            Components.Add(myModel);

            // Throws if the model has no SkinningData tag; the clip name must exist in the model's
            // clips.
            myDude = new SkinnedModelNode(this, @"SkinnedModel\dude", @"Take 001", Vector3.Zero, 5, Quaternion.Identity);
            myDude.World = world;
            myDude.View = view;
            myDude.Projection = projection;

            Components.Add(myDude);

            // This comes after the Components.Add calls so that those components receive
            // Initialize and LoadContent.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }


        protected override void UnloadContent()
        {

        }

        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // This runs before base.Update, so the input reflects states captured during the
            // previous frame's component update.
            UpdateInput();

            // Velocity decays 5% per frame without scaling by elapsed time, so movement depends on
            // frame rate. For example, 10 becomes 9.5, then 9.025.
            modelPosition += modelVelocity;
            modelVelocity *= 0.95f;

            // Yaw is applied before pitch, then the translation.
            Matrix transformations = Matrix.CreateRotationY(modelRotation) * Matrix.CreateRotationX(modelRotationPitch) * Matrix.CreateTranslation(modelPosition);

            myModel.World = transformations;
            myDude.World = transformations;

            base.Update(gameTime);
        }

        protected void UpdateInput()
        {
            float speed = 50f;

            // PauseGame calls IsKeyPressed, so it can also raise the KeyPressed event.
            if (inputs.PauseGame)
            {
                this.Exit();
            }

            // Only the first matching key in this chain acts in a frame, and each press moves the
            // model 50 units once.
            if (inputs.IsKeyPressed(Keys.Up))
            {
                modelPosition += Vector3.Up * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            } else if (inputs.IsKeyPressed(Keys.Down))
            {
                modelPosition += Vector3.Down * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            } else if (inputs.IsKeyPressed(Keys.Right))
            {
                modelPosition += Vector3.Right * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            } else if (inputs.IsKeyPressed(Keys.Left))
            {
                modelPosition += Vector3.Left * speed;
                System.Diagnostics.Trace.WriteLine("modelPosition=" + modelPosition);
            } else if (inputs.IsKeyPressed(Keys.Space))
            {
                modelPosition = Vector3.Zero;
                modelVelocity = Vector3.Zero;
                modelRotation = 0.0f;
                modelRotationPitch = 0.0f;
            }

            // Remainder of options are all continuous keypresses
            if (inputs.IsKeyDown(Keys.A))
            {
                modelRotation += .1f;
            } else if (inputs.IsKeyDown(Keys.D))
            {
                modelRotation -= .1f;
            } else if (inputs.IsKeyDown(Keys.W))
            {
                modelRotationPitch += .1f;
            } else if (inputs.IsKeyDown(Keys.S))
            {
                modelRotationPitch -= .1f;
            } 

            // You can always work with the gamepad state directly, but if you have multiple gamepads or like the idea of a centralized service,
            // you'll like the InputHandler service
            GamePadState padstate = inputs.CurrentGamePadState;

            if (padstate.IsConnected)
            {
                // Stick X ranges from -1 to 1, so turning is at most 0.1 radians per frame, and
                // pushing right decreases yaw.
                modelRotation -= padstate.ThumbSticks.Left.X * .1f;

                Vector3 padMove = Vector3.Zero;
                // At rotation 0 this points to -Z, away from the camera. With a steady trigger
                // value t, velocity settles at 19t, so the model moves 20t units per frame.
                padMove.X = -(float)Math.Sin(modelRotation);
                padMove.Z = -(float)Math.Cos(modelRotation);
                padMove *= padstate.Triggers.Right;
                modelVelocity += padMove;

                // Set every frame while connected, so releasing the trigger sets vibration back to
                // 0.
                GamePad.SetVibration(PlayerIndex.One, padstate.Triggers.Right, padstate.Triggers.Right);

                // Unlike Space, A leaves the pitch unchanged.
                if (padstate.Buttons.A == ButtonState.Pressed)
                {
                    modelPosition = Vector3.Zero;
                    modelVelocity = Vector3.Zero;
                    modelRotation = 0.0f;
                }
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // Using the DrawableGameComponent automates the content loading and draw calls...all that is handled for us
            this.GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }
    }
}
