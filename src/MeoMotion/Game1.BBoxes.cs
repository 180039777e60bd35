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
        // The box key picked on the box timeline, which Delete removes; -1 for none.
        internal int picked_box_key = -1;

        /// <summary>
        /// The solved character for the box modes, where the mouse draws and picks boxes, so no
        /// part is hovered or grabbed.
        /// </summary>
        internal void DrawAnimatedCharacter_NoSelect(bool pan)
        {
            DrawSolvedCharacter(pan);
        }

        /// <summary>
        /// The box at frame f: between two of its keys it moves and resizes linearly. Outside its
        /// first and last key it is empty, as the export gives a game only that span.
        /// </summary>
        internal static Rectangle BoxRectAt(Bbox b, int f)
        {
            int prev = f;
            while (prev >= 0 && b.box_keys[prev].active == false) { prev--; }
            if (prev < 0) { return Rectangle.Empty; }
            BoxKey a = b.box_keys[prev];
            if (a.next_key == prev)
            {
                // The last key: the box ends there.
                return prev == f ? a.rec : Rectangle.Empty;
            }
            Rectangle r2 = b.box_keys[a.next_key].rec;
            float t = (f - prev) / (float)(a.next_key - prev);
            return new Rectangle((int)Math.Round(MathHelper.Lerp(a.rec.X, r2.X, t)),
                (int)Math.Round(MathHelper.Lerp(a.rec.Y, r2.Y, t)),
                (int)Math.Round(MathHelper.Lerp(a.rec.Width, r2.Width, t)),
                (int)Math.Round(MathHelper.Lerp(a.rec.Height, r2.Height, t)));
        }

        /// <summary>
        /// Each box of this animation at the current frame, in its colour at this alpha, with
        /// its index, name and type. When selectable, the box under the mouse becomes the
        /// selected one, so the click that select_bbox's Update reads takes it.
        /// </summary>
        internal void DrawBBoxes(bool pan, int alpha, bool selectable)
        {
            List<Bbox> boxes = box_anims[animation_number].bboxes;
            if (selectable == true)
            {
                // Box rects lie 20 px above the screen, as the sheet is drawn 20 px down.
                Vector2 m = mosV - new Vector2(0, 20);
                if (pan == true) { m -= pan_offset; }
                for (int i = 0; i < boxes.Count; i++)
                {
                    // The last box drawn is the one on top.
                    if (BoxRectAt(boxes[i], keyControl.current_key).Contains(m) == true)
                    {
                        selected_bbox = i;
                        selected_bbox_anim = animation_number;
                    }
                }
            }
            for (int i = 0; i < boxes.Count; i++)
            {
                bool is_selected = i == selected_bbox && selected_bbox_anim == animation_number;
                // When selectable, the box a click would take stands out.
                DrawBBox(boxes[i], i, pan, selectable == true && is_selected == true ? 255 : alpha, is_selected);
            }
        }

        void DrawBBox(Bbox b, int i, bool pan, int alpha, bool is_selected)
        {
            Rectangle r = BoxRectAt(b, keyControl.current_key);
            if (is_selected == true)
            {
                // Becomes the ghost when the user goes on to add or edit a key of this box.
                last_drawn_midbox = r;
            }
            if (r.IsEmpty == true) { return; }
            Color c = new Color(b.col.R, b.col.G, b.col.B, (byte)alpha);
            DrawRect(r, c, pan);
            if (is_selected == true)
            {
                Rectangle r2 = r;
                r2.Inflate(1, 1);
                DrawRect(r2, c, pan);
            }
            Vector2 at = new Vector2(r.X + 3, r.Y + 22);
            if (pan == true) { at += pan_offset; }
            text.SaveStates();
            text.Size = 0.5f;
            text.Color = c;
            text.dark_border = true;
            text.DrawText((int)at.X, (int)at.Y, i + ": " + b.name + b.bbox_type_name + " " + b.bbox_type_id);
            text.RestoreStates();
        }

        /// <summary>
        /// The selected box on the character, and its keys on a timeline of their own. Clicking
        /// near a key's mark picks it; Delete removes the picked key, so the box blends between
        /// the keys around it instead. A box keeps at least one key: the whole box is removed
        /// from the Tools list.
        /// </summary>
        internal void DrawBoxTimeLine()
        {
            Bbox b = box_anims[selected_bbox_anim].bboxes[selected_bbox];
            Rectangle bar = keyControl.timeline_bar;
            DrawBBox(b, selected_bbox, pan_offset != Vector2.Zero, 255, true);

            if (mouseClick == true && ms.Y >= bar.Y && ms.Y < bar.Bottom)
            {
                picked_box_key = -1;
                for (int k = 0; k < MAX_KEYS; k++)
                {
                    if (b.box_keys[k].active == true && Math.Abs(keyControl.KeyToX(k) - ms.X) <= 4)
                    {
                        picked_box_key = k;
                    }
                }
            }
            if (picked_box_key >= 0 && b.box_keys[picked_box_key].active == true && b.active_key_count > 1 && inp.Delete() == true)
            {
                b.RemoveBoxKey(picked_box_key);
                // The export writes first_key; RemoveBoxKey moves only last_key.
                b.first_key = b.sorted_active_box_keys[0].frame;
                picked_box_key = -1;
            }

            batch.FillRect(pixel, bar, new Color(30, 30, 30, 200));
            Color mark = new Color(b.col.R, b.col.G, b.col.B);
            for (int k = 0; k < MAX_KEYS; k++)
            {
                if (b.box_keys[k].active == true)
                {
                    int x = keyControl.KeyToX(k);
                    if (k == picked_box_key)
                        batch.FillRect(pixel, new Rectangle(x - 3, bar.Y - 6, 7, bar.Height + 12), Color.White);
                    batch.FillRect(pixel, new Rectangle(x - 1, bar.Y, 3, bar.Height), mark);
                }
            }
            batch.FillRect(pixel, new Rectangle(keyControl.KeyToX(keyControl.current_key), bar.Y - 4, 1, bar.Height + 8), Color.Yellow);

            string help = "Keys of " + b.name + ": click a key to pick it, Delete removes it";
            batch.FillRect(pixel, new Rectangle(bar.X - 10, bar.Y - 24, 76 + (int)batch.font.MeasureString(help).X, 22), new Color(30, 30, 30, 200));
            text.SaveStates();
            text.Size = 0.5f;
            text.Color = Color.LimeGreen;
            text.dark_border = false;
            text.DrawText(bar.X - 5, bar.Y - 22, keyControl.current_key.ToString());
            text.DrawText(bar.X + 60, bar.Y - 22, help);
            text.RestoreStates();
        }
    }
}
