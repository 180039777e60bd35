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
        // Half the size of a corner handle; a press this close to a corner grabs it.
        internal const int HANDLE = 5;

        /// <summary>
        /// The solved character as the animation editor shows it, then the four corners of the
        /// part being edited with handles. That part stays the one hovered when the mode opened,
        /// so the mouse can leave it for a handle or RESET. Pressing a handle starts its drag:
        /// vert_mov 1-4, start_mos and old_off.
        /// </summary>
        internal void DrawVertexAnimatedCharacter(bool pan)
        {
            int h = hovering_over;
            DrawAnimatedCharacter(pan);
            hovering_over = h;
            Vector2 origin = screen_center;
            Vector2 m = mosV;
            if (pan == true)
            {
                origin += pan_offset;
                m = pan_mosV;
            }

            // The handles come from the editor art, so the batch changes texture and then
            // changes back for the rest of this frame's sheet drawing.
            batch.End();
            batch.Begin(editorTex, BLEND_TYPE, SAMPLE, DepthStencilState.None, Matrix.Identity);
            Part p = parts[h];
            Vector2[] corner = { p.v1, p.v2, p.v3, p.v4 };
            Vector2[] offs = { pose[h].o1, pose[h].o2, pose[h].o3, pose[h].o4 };
            int c = 0;
            do
            {
                batch.DrawLine(pixel, origin + corner[c], origin + corner[(c + 1) % 4], Color.Yellow, 1);
                Vector2 d = m - (screen_center + corner[c]);
                bool over = Math.Abs(d.X) <= HANDLE && Math.Abs(d.Y) <= HANDLE;
                if (over == true && mouseClick == true && vert_mov == 0)
                {
                    vert_mov = c + 1;
                    start_mos = m;
                    old_off = offs[c];
                    mouseClick = false;
                }
                Color col = (over == true || vert_mov == c + 1) ? Color.Red : Color.White;
                Point q = (origin + corner[c]).ToPoint();
                batch.FillRect(pixel, new Rectangle(q.X - HANDLE, q.Y - HANDLE, HANDLE * 2 + 1, HANDLE * 2 + 1), Color.Black);
                batch.FillRect(pixel, new Rectangle(q.X - HANDLE + 1, q.Y - HANDLE + 1, HANDLE * 2 - 1, HANDLE * 2 - 1), col);
                c++;
            } while (c < 4);
            batch.End();
            batch.Begin(sheetTex, BLEND_TYPE);
        }

        /// <summary>
        /// Part replace_index shows part idx's rectangle from the current key on; -1 shows its
        /// own again. The swap lives in the key, so a frame without one gets the working pose
        /// captured first; either way the key goes on the undo stack before it changes.
        /// </summary>
        internal void swap_parts(int idx)
        {
            int f = keyControl.current_key;
            StoreKeyBeforeEdit(replace_index, f);
            keys[replace_index, f].part_swap = idx;
        }

        /// <summary>
        /// Four bars, red, green, blue and alpha: pressing or dragging on a bar sets its value,
        /// 0 at the left end to 1 at the right; a swatch below shows the colour.
        /// </summary>
        internal void DrawColorPicker()
        {
            Rectangle bar = new Rectangle(s_width - 300, 60, 256, 24);
            float[] value = { red_sel, green_sel, blue_sel, alpha_sel };
            Color[] tint = { Color.Red, Color.Lime, Color.Blue, Color.White };
            string[] name = { "R", "G", "B", "A" };
            text.SaveStates();
            text.Size = 0.6f;
            text.Color = Color.White;
            text.dark_border = true;
            int c = 0;
            do
            {
                if (inp.LeftMouseDown() == true && MouseInRect(bar.X, bar.Y, bar.Width, bar.Height) == true)
                {
                    value[c] = (mosV.X - bar.X) / (bar.Width - 1);
                }
                batch.FillRect(pixel, new Rectangle(bar.X - 1, bar.Y - 1, bar.Width + 2, bar.Height + 2), Color.Black);
                batch.FillRect(pixel, new Rectangle(bar.X, bar.Y, (int)(value[c] * (bar.Width - 1)) + 1, bar.Height), tint[c]);
                text.DrawText(bar.X - 60, bar.Y, name[c] + " " + value[c].ToString("0.00"));
                bar.Y += 36;
                c++;
            } while (c < 4);
            text.RestoreStates();
            red_sel = value[0];
            green_sel = value[1];
            blue_sel = value[2];
            alpha_sel = value[3];
            batch.FillRect(pixel, new Rectangle(bar.X, bar.Y, bar.Width, 40), new Color(red_sel, green_sel, blue_sel, alpha_sel));
        }
    }
}
