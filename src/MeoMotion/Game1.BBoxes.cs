using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Bounding boxes drawn over the animation.
    /// </summary>
    public partial class Game1 : Game
    {
        internal void DrawAnimatedCharacter_NoSelect(bool pan) { throw new NotImplementedException(); }
        internal void DrawBBoxes(bool pan, int alpha, bool selectable) { throw new NotImplementedException(); }
        internal void DrawBoxTimeLine() { throw new NotImplementedException(); }
    }
}
