using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Copying a key's pose to another key, and blending keys.
    /// </summary>
    public partial class Game1 : Game
    {
        internal void CapturePose() { throw new NotImplementedException(); }
        internal void PasteKey() { throw new NotImplementedException(); }
        internal void DrawTimeLine2() { throw new NotImplementedException(); }
    }
}
