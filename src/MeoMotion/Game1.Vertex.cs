using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Vertex animation and the part options of the animation editor.
    /// </summary>
    public partial class Game1 : Game
    {
        internal void DrawVertexAnimatedCharacter(bool pan) { throw new NotImplementedException(); }
        internal void swap_parts(int idx) { throw new NotImplementedException(); }
        internal void DrawColorPicker() { throw new NotImplementedException(); }
    }
}
