using System;
using Microsoft.Xna.Framework.Input;

namespace XNA4
{
    // The key that InputHandler.KeyPressed reports
    public class KeyboardEventArgs : EventArgs
    {
        public Keys Key;
    }
}
