using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNA4
{
    // Here is an example of a game object that is non-visual and only provides some service back to the game
    // We'll call this sort of component a service
    class InputHandler : GameComponent
    {
        // Variables used by the application
        public GamePadState CurrentGamePadState, PrevGamePadState;
        public KeyboardState CurrentKeyboardState, PrevKeyboardState;
        public MouseState CurrentMouseState, PrevMouseState;
        // Added properties for the application
        private Point mouseLocation;
        public Point MouseLocation { get { return mouseLocation; } }

        private Vector2 mouseMoved;
        public Vector2 MouseMoved { get { return mouseMoved; } }

        public bool MouseLeftClicked;

        public InputHandler(Game game)
            : base(game)
        {
            this.Enabled = true;
        }

        // Think in terms of input and gameloop here!
        public override void Update(GameTime gameTime)
        {
            // Handle all of the Input operations 
            PrevGamePadState = CurrentGamePadState;
            // Only player one's gamepad is read.
            CurrentGamePadState = GamePad.GetState(PlayerIndex.One);

            // Prev is copied before Current is refreshed, which is what the edge tests compare. On
            // the first update Prev is the default state, so keys already held at startup count as
            // pressed.
            PrevKeyboardState = CurrentKeyboardState;
            CurrentKeyboardState = Keyboard.GetState();

            PrevMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState(); // Gets the position of the mouse pointer at the time Mouse.GetState() is called.
            // This is previous minus current, so moving the mouse from X=100 to X=110 gives -10.
            mouseMoved = new Vector2(PrevMouseState.X - CurrentMouseState.X, PrevMouseState.Y - CurrentMouseState.Y);

            // Calculate the current mouse position once.  Otherwise it is possible for it to change while
            // the Update method is running.
            mouseLocation = new Point(CurrentMouseState.X, CurrentMouseState.Y);

            // True only in the update where the button changes from released to pressed.
            if (CurrentMouseState.LeftButton == ButtonState.Pressed &&
                PrevMouseState.LeftButton == ButtonState.Released)
            {
                MouseLeftClicked = true;
            }
            else
            {
                MouseLeftClicked = false;
            }
        }

        public Point MousePoint()
        {
            return mouseLocation;
        }

        /// <summary>
        /// Passing Released tests that the button is not held.
        /// </summary>
        public bool MouseLeftButtonPressed(ButtonState button)
        {
            return CurrentMouseState.LeftButton == button;
        }

        public bool MouseMiddleButtonPressed(ButtonState button)
        {
            return CurrentMouseState.MiddleButton == button;
        }

        public bool MouseRightButtonPressed(ButtonState button)
        {
            return CurrentMouseState.RightButton == button;
        }

        public event EventHandler<KeyboardEventArgs> KeyPressed;
        /// <summary>
        /// Fires KeyPressed on every call that returns true, so two calls in one frame raise the
        /// event twice.
        /// </summary>
        public bool IsKeyPressed(Keys key)
        {
            if (CurrentKeyboardState.IsKeyDown(key) && PrevKeyboardState.IsKeyUp(key))
            {
                if (KeyPressed != null)
                    KeyPressed(this, new KeyboardEventArgs() { Key = key });
                return true;
            }
            return false;
        }

        public bool IsKeyDown(Keys key)
        {
            return CurrentKeyboardState.IsKeyDown(key);
        }

        public bool PauseGame // Pause button pressed
        {
            // Escape, Back or Start each count only in the frame they go down.
            get { return (IsKeyPressed(Keys.Escape) || (CurrentGamePadState.Buttons.Back == ButtonState.Pressed &&
                                                        PrevGamePadState.Buttons.Back == ButtonState.Released) ||
                          (CurrentGamePadState.Buttons.Start == ButtonState.Pressed &&
                           PrevGamePadState.Buttons.Start == ButtonState.Released));
            }
        }

    }
}
