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

        /// <summary>
        /// Deletes the part's bone, the link to its parent; the part keeps its own children, so
        /// linking it again brings its chain back, as "Add/Remove" detaches a part too.
        /// </summary>
        internal void DeleteBone(int part)
        {
            // Delete over empty space, the root or an unlinked part: there is no bone.
            if (part < 0 || parts[part].parent < 0) { return; }
            int q = parts[part].parent;
            // The caller stored only this part, but the parent's child list changes too, so that
            // entry becomes a child-and-parent pair (code 10): one Ctrl+Z puts both back.
            stack_arrange_type.count--;
            stack_parts_int.count--;
            stack_parts.count--;
            store_arrange_i(part, q);
            parts[part].parent = -1;
            CalculateChildren();
        }

        /// <summary>
        /// The bone from the parent's pivot to the child's, as arranged on screen.
        /// </summary>
        internal void DrawConnectingBone(int child, int parent, bool pan)
        {
            Vector2 shift = screen_center;
            if (pan == true) { shift += pan_offset; }
            DrawBoneLine(parts[parent].offset + shift, parts[child].offset + shift, Color.Yellow);
        }

        /// <summary>
        /// A loose bone from the part's pivot on screen to a point given in the same
        /// pan-corrected space (the mouse or a click point).
        /// </summary>
        internal void DrawBoneToPoint(int part, Vector2 point, bool pan)
        {
            Vector2 shift = Vector2.Zero;
            if (pan == true) { shift = pan_offset; }
            DrawBoneLine(screen_center + parts[part].offset + shift, point + shift, Color.Orange);
        }

        /// <summary>
        /// The same bone between the two pivots on the sheet, which is drawn 20 px down.
        /// </summary>
        internal void DrawConnecting_MAP_Bone(int child, int parent, bool pan)
        {
            Vector2 shift = new Vector2(0, 20);
            if (pan == true) { shift += pan_offset; }
            DrawBoneLine(SheetPivot(parent) + shift, SheetPivot(child) + shift, Color.Yellow);
        }

        /// <summary>
        /// A loose bone on the sheet from the part's pivot to a point.
        /// </summary>
        internal void DrawBoneTo_MAP_Point(int part, Vector2 point, bool pan)
        {
            // Draw passes the parent of a part with a click point, which the root lacks.
            if (part < 0) { return; }
            Vector2 shift = Vector2.Zero;
            if (pan == true) { shift = pan_offset; }
            DrawBoneLine(SheetPivot(part) + new Vector2(0, 20) + shift, point + shift, Color.Orange);
        }

        private Vector2 SheetPivot(int part)
        {
            return new Vector2(parts[part].rect.X, parts[part].rect.Y) + parts[part].pivot;
        }

        // A dark edge keeps the line visible on light and dark parts alike.
        private void DrawBoneLine(Vector2 a, Vector2 b, Color color)
        {
            batch.DrawLine(pixel, a, b, Color.Black, 5);
            batch.DrawLine(pixel, a, b, color, 3);
        }
    }
}
