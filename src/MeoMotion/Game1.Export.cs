using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Export of the animations for a game, beside ExportCombine in Game1.3.cs.
    /// </summary>
    public partial class Game1 : Game
    {
        internal void Export() { throw new NotImplementedException(); }
        internal bool TestExportForMatches() { throw new NotImplementedException(); }
        internal string ExportOverwrite() { throw new NotImplementedException(); }
    }
}
