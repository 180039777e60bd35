using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Arrange mode: parts in their rest pose, groups, layer order and the arrange Tools menu.
    /// </summary>
    public partial class Game1 : Game
    {
        internal void DrawParts(bool pan) { throw new NotImplementedException(); }
        internal void DrawGroupSelector(bool pan) { throw new NotImplementedException(); }
        internal void DrawGroupParts(bool pan) { throw new NotImplementedException(); }
        internal void reset_group() { throw new NotImplementedException(); }
        internal void resort_z(int dir, int part) { throw new NotImplementedException(); }
        internal void send_front(int part) { throw new NotImplementedException(); }
        internal void send_back(int part) { throw new NotImplementedException(); }
        internal void FindTrueOrder() { throw new NotImplementedException(); }
        internal void clear_stacks() { throw new NotImplementedException(); }
        internal void DrawToolsMenu_for_arrange() { throw new NotImplementedException(); }
    }
}
