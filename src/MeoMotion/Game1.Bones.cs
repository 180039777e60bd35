using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Bones: parent and child links and the lines drawn between pivots.
    /// </summary>
    public partial class Game1 : Game
    {
        /// <summary>
        /// Makes the links ready for the solver: child lists from the parent links and the
        /// solving order from the root down. Without a picked root part 0 leads, so the
        /// animation editor and export always have one.
        /// </summary>
        internal void SetupBoneSystem()
        {
            if (root_select < 0 && cnt > 0) { root_select = 0; }
            CalculateChildren();
            bone_order.Clear();
            if (root_select < 0) { return; }
            bone_order.Add(root_select);
            // Breadth first over the child lists, so parents are always solved first.
            for (int n = 0; n < bone_order.Count; n++)
            {
                Part p = parts[bone_order[n]];
                for (int c = 0; c < p.num_children; c++)
                {
                    if (bone_order.Contains(p.child_list[c]) == false) { bone_order.Add(p.child_list[c]); }
                }
            }
        }

        /// <summary>
        /// Rebuilds every child list from the parent links, in part order.
        /// </summary>
        internal void CalculateChildren()
        {
            for (int i = 0; i < cnt; i++)
            {
                parts[i].num_children = 0;
            }
            for (int i = 0; i < cnt; i++)
            {
                int q = parts[i].parent;
                if (q >= 0 && q != i && parts[q].num_children < MAX_CHILDREN)
                {
                    parts[q].child_list[parts[q].num_children] = i;
                    parts[q].num_children++;
                }
            }
        }

        internal void DeleteBone(int part) { throw new NotImplementedException(); }
        internal void DrawConnectingBone(int child, int parent, bool pan) { throw new NotImplementedException(); }
        internal void DrawBoneToPoint(int part, Vector2 point, bool pan) { throw new NotImplementedException(); }
        internal void DrawConnecting_MAP_Bone(int child, int parent, bool pan) { throw new NotImplementedException(); }
        internal void DrawBoneTo_MAP_Point(int part, Vector2 point, bool pan) { throw new NotImplementedException(); }
    }
}
