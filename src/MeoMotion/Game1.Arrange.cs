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
        // The Ctrl box of a group, in the pan-corrected space of start_box_select; group_boxing
        // is true while that box is being dragged out.
        internal Rectangle group_box;
        internal bool group_boxing, arrange_tools_open;

        /// <summary>
        /// Draws the arranged parts back to front and finds the topmost part under the mouse.
        /// In arrange mode a left press on it starts a drag, which Update carries on.
        /// </summary>
        internal void DrawParts(bool pan)
        {
            Vector2 shift = screen_center;
            if (pan == true) { shift += pan_offset; }
            Vector2 m = mosV - shift;
            hovering_over = -1;
            // Later slots are drawn over earlier ones, so the last hit is the topmost part.
            for (int slot = 0; slot < cnt; slot++)
            {
                int i = drawOrder[slot];
                if ((isolated_arrange < 0 || i == isolated_arrange) && InPart(m, parts[i]) == true) { hovering_over = i; }
            }
            // A dragged part keeps the hover, so parts it passes over take no keys or wheel.
            if (selected >= 0) { hovering_over = selected; }

            for (int slot = 0; slot < cnt; slot++)
            {
                int i = drawOrder[slot];
                Color c = Color.White;
                // Isolation fades the other parts so the isolated one shows even when covered.
                if (isolated_arrange >= 0 && i != isolated_arrange) { c = new Color(255, 255, 255, 70); }
                DrawArrangedPart(i, shift, c);
            }
            if (hovering_over >= 0)
            {
                DrawOutline(parts[hovering_over], shift, Color.Red);
            }

            // Only arrange mode drags; the bone editor, the file menu and the background modes
            // draw the parts too.
            if (input_action == intype.arrange_parts && hovering_over >= 0 && selected < 0 && mouseClick == true)
            {
                selected = hovering_over;
                start_mos = mosV;
                old_off = parts[selected].offset;
            }
        }

        /// <summary>
        /// With Ctrl held: a drag draws a box and every part whose pivot lies in it joins the
        /// group; a press inside the box of a chosen group picks the group up for Update to move.
        /// </summary>
        internal void DrawGroupSelector(bool pan)
        {
            Vector2 shift = Vector2.Zero;
            if (pan == true) { shift = pan_offset; }
            Vector2 m = mosV - shift;
            if (inp.LeftMouseClick() == true)
            {
                if (selection_group.Count > 0 && group_box.Contains(m) == true)
                {
                    start_mos = mosV;
                    for (int n = 0; n < selection_group.Count; n++)
                    {
                        old_group_off[selection_group[n]] = parts[selection_group[n]].offset;
                    }
                    input_action = intype.arrange_group;
                    reset_clicks();
                    return;
                }
                group_boxing = true;
            }
            if (inp.LeftMouseDown() == false) { group_boxing = false; }
            if (group_boxing == true)
            {
                Point a = new Point((int)Math.Min(start_box_select.X, m.X), (int)Math.Min(start_box_select.Y, m.Y));
                Point b = new Point((int)Math.Max(start_box_select.X, m.X), (int)Math.Max(start_box_select.Y, m.Y));
                group_box = new Rectangle(a.X, a.Y, b.X - a.X, b.Y - a.Y);
                selection_group.Clear();
                for (int i = 0; i < cnt; i++)
                {
                    if (group_box.Contains(screen_center + parts[i].offset) == true) { selection_group.Add(i); }
                }
            }
            if (group_box.IsEmpty == false)
            {
                Vector2 o = new Vector2(group_box.X, group_box.Y) + shift;
                Vector2 w = new Vector2(group_box.Width, 0);
                Vector2 h = new Vector2(0, group_box.Height);
                batch.DrawLine(pixel, o, o + w, Color.Yellow, 1);
                batch.DrawLine(pixel, o + w, o + w + h, Color.Yellow, 1);
                batch.DrawLine(pixel, o + w + h, o + h, Color.Yellow, 1);
                batch.DrawLine(pixel, o + h, o, Color.Yellow, 1);
            }
            for (int n = 0; n < selection_group.Count; n++)
            {
                DrawOutline(parts[selection_group[n]], screen_center + shift, Color.Lime);
            }
        }

        /// <summary>
        /// The parts while a group is carried: the group outlined, and how to drop or cancel it.
        /// </summary>
        internal void DrawGroupParts(bool pan)
        {
            Vector2 shift = screen_center;
            if (pan == true) { shift += pan_offset; }
            for (int slot = 0; slot < cnt; slot++)
            {
                DrawArrangedPart(drawOrder[slot], shift, Color.White);
            }
            for (int n = 0; n < selection_group.Count; n++)
            {
                DrawOutline(parts[selection_group[n]], shift, Color.Lime);
            }
            text.Color = Color.Orange;
            text.DrawCenteredText(0, s_height / 2 - 40, "Left-Click: drop group   Right-Click: cancel");
        }

        /// <summary>
        /// Ends a group move. A dropped group goes on the undo stack part by part, from where the
        /// move began; a cancelled one is back there already, so nothing is stored.
        /// </summary>
        internal void reset_group()
        {
            for (int n = 0; n < selection_group.Count; n++)
            {
                int p = selection_group[n];
                if (parts[p].offset != old_group_off[p])
                {
                    Vector2 moved = parts[p].offset;
                    parts[p].offset = old_group_off[p];
                    store_arrange_i(p);
                    parts[p].offset = moved;
                }
            }
            selection_group.Clear();
            group_box = Rectangle.Empty;
            group_boxing = false;
        }

        /// <summary>
        /// One layer step: dir is a change of depth, -1 brings the part one slot nearer the
        /// front (Up), 1 one slot further back (Down).
        /// </summary>
        internal void resort_z(int dir, int part)
        {
            int s = Array.IndexOf(drawOrder, part, 0, cnt);
            int t = s - dir;
            if (s >= 0 && t >= 0 && t < cnt)
            {
                drawOrder[s] = drawOrder[t];
                drawOrder[t] = part;
            }
            FindTrueOrder();
        }

        /// <summary>
        /// The part goes to the last slot, drawn over all others; the rest keep their order.
        /// </summary>
        internal void send_front(int part)
        {
            int s = Array.IndexOf(drawOrder, part, 0, cnt);
            for (; s >= 0 && s < cnt - 1; s++) { drawOrder[s] = drawOrder[s + 1]; }
            if (s >= 0) { drawOrder[cnt - 1] = part; }
            FindTrueOrder();
        }

        /// <summary>
        /// The part goes to slot 0, drawn under all others; the rest keep their order.
        /// </summary>
        internal void send_back(int part)
        {
            int s = Array.IndexOf(drawOrder, part, 0, cnt);
            for (; s > 0; s--) { drawOrder[s] = drawOrder[s - 1]; }
            if (s == 0) { drawOrder[0] = part; }
            FindTrueOrder();
        }

        /// <summary>
        /// The working order becomes the order kept at the current key, where the animation
        /// editor and the connection map read it back.
        /// </summary>
        internal void FindTrueOrder()
        {
            for (int i = 0; i < cnt; i++)
            {
                DrawOrder[i, keyControl.current_key] = drawOrder[i];
            }
        }

        /// <summary>
        /// Empties the undo stacks when the editor changes mode: what they hold belongs to the
        /// mode being left.
        /// </summary>
        internal void clear_stacks()
        {
            reset_store_arrange();
            stack_pivot_int.count = 0;
            stack_pivot_vector2.count = 0;
            stack_edit_type.count = 0;
            stack_edit_index1.count = 0;
            stack_pose.count = 0;
            stack_key_count.count = stack_key_frame.count = stack_key_column.count = stack_key_order.count = 0;
            for (int i = 0; i < MAX_CHILDREN; i++)
            {
                stack_arrange_orders[i].count = 0;
                stack_z_orders[i].count = 0;
                stack_pose_rgba[i].count = 0;
            }
        }

        /// <summary>
        /// The Tools button of the menu bar in arrange mode; a click opens its list, which stays
        /// open while the mouse is on the button or the list.
        /// </summary>
        internal void DrawToolsMenu_for_arrange()
        {
            int x = menu_rect.Width;
            bool over_button = MouseInRect(x, 0, tools_rect1.Width, tools_rect1.Height);
            batch.Draw(tools_rect1, new Vector2(x, 0), over_button == true ? Color.White : new Color(200, 200, 200), SpriteEffects.None);
            text.SaveStates();
            text.Size = 0.5f;
            text.dark_border = false;
            // The placeholder art has no label.
            text.Color = Color.Black;
            text.DrawText(x + 12, 1, "Tools");
            if (over_button == true && mouseClick == true)
            {
                arrange_tools_open = !arrange_tools_open;
                reset_clicks();
            }
            Rectangle list = new Rectangle(x, tools_rect1.Height, 190, 26);
            if (over_button == false && MouseInRect(list.X, list.Y, list.Width, list.Height) == false)
            {
                arrange_tools_open = false;
            }
            if (arrange_tools_open == true)
            {
                batch.FillRect(pixel, list, new Color(50, 50, 50, 230));
                text.Color = Color.White;
                if (text.DrawClickText(x + 8, list.Y + 3, "Import Background", ms.X, ms.Y, mouseClick) == true)
                {
                    last_action = input_action;
                    input_action = intype.import_background;
                    arrange_tools_open = false;
                    reset_clicks();
                }
            }
            text.RestoreStates();
        }

        // Drawn with the batch's own white pixel, so it shows on the sheet's batch as well.
        private void DrawOutline(Part p, Vector2 shift, Color c)
        {
            batch.DrawLine(p.v1 + shift, p.v2 + shift, c, 2);
            batch.DrawLine(p.v2 + shift, p.v3 + shift, c, 2);
            batch.DrawLine(p.v3 + shift, p.v4 + shift, c, 2);
            batch.DrawLine(p.v4 + shift, p.v1 + shift, c, 2);
        }

        private void DrawArrangedPart(int i, Vector2 shift, Color c)
        {
            Part p = parts[i];
            batch.DrawTransformedVertices(p.rect, shift, p.v1, p.v2, p.v3, p.v4, c, SpriteEffects.None);
        }
    }
}
