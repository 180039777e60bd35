using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Saving and opening projects, and the folders remembered between runs.
    /// </summary>
    public partial class Game1 : Game
    {
        internal void SaveProject() { throw new NotImplementedException(); }
        internal void ReadProject() { throw new NotImplementedException(); }
        internal void StoreRecentFolders() { throw new NotImplementedException(); }
    }
}
