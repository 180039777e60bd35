using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Copying a key's pose to another key, and blending keys.
    /// </summary>
    public partial class Game1 : Game
    {
        // The copied parts' values, by part index, kept from Ctrl+C until Ctrl+V.
        internal Key[] copy_keys = new Key[MAX_CHILDREN];

        /// <summary>
        /// Keeps the keycopy_index parts' values as shown at copy_key_srce, the frame Ctrl+C was
        /// pressed on (the working pose is that frame's, between keys too).
        /// </summary>
        internal void CapturePose()
        {
            foreach (int i in keycopy_index)
            {
                copy_keys[i] = PoseToKey(pose[i], -1);
            }
            CopyPose = copy_key_srce;
        }

        /// <summary>
        /// Writes the copied parts' values into the key at the current frame (only their colours
        /// when color_only); a frame without a key gets the working pose captured first. The
        /// frame goes on the key undo stack before it changes; each part keeps its own swap.
        /// </summary>
        internal void PasteKey()
        {
            int f = keyControl.current_key;
            StoreKeyBeforeEdit(0, f);
            foreach (int i in keycopy_index)
            {
                Key k = copy_keys[i];
                if (color_only == true) { k = WithColour(keys[i, f], copy_keys[i]); }
                k.part_swap = keys[i, f].part_swap;
                keys[i, f] = k;
                KeyToPose(k, pose[i]);
            }
        }

        /// <summary>
        /// The timeline with the key frames of the parts being blended. The first key clicked
        /// is the start (blend_key1, on to key_blend3); each next key clicked is blended to
        /// (blend_key2) and becomes the start of the next blend. Holding O (DEPTH_ONLY) copies
        /// the start key's layer order instead.
        /// </summary>
        internal void DrawTimeLine2()
        {
            DEPTH_ONLY = inp.KeyDown(Keys.O);
            Rectangle bar = keyControl.timeline_bar;
            bool over_bar = MouseInRect(bar.X, bar.Y, bar.Width, bar.Height);
            // The key nearest the mouse is the one a click picks.
            int near = -1;
            int f = 0;
            do
            {
                if (IsBlendKey(f) == true && (near < 0 || Math.Abs(keyControl.KeyToX(f) - mosV.X) < Math.Abs(keyControl.KeyToX(near) - mosV.X)))
                {
                    near = f;
                }
                f++;
            } while (f < MAX_KEYS);

            batch.FillRect(pixel, bar, new Color(30, 30, 30, 200));
            f = 0;
            do
            {
                if (IsBlendKey(f) == true)
                {
                    Color col = Color.Yellow;
                    if (f == blend_key1) { col = Color.Lime; }
                    else if (over_bar == true && f == near) { col = Color.Red; }
                    batch.FillRect(pixel, new Rectangle(keyControl.KeyToX(f) - 1, bar.Y, 3, bar.Height), col);
                }
                f++;
            } while (f < MAX_KEYS);
            batch.FillRect(pixel, new Rectangle(keyControl.KeyToX(keyControl.current_key), bar.Y - 4, 1, bar.Height + 8), Color.White);

            if (over_bar == true && mouseClick == true && near >= 0 && near != blend_key1)
            {
                reset_clicks();
                targ_snd.Play(0.5f, 0, 0);
                if (blend_key1 < 0)
                {
                    blend_key1 = near;
                    input_action = intype.key_blend3;
                }
                else
                {
                    blend_key2 = near;
                    BlendKeyRange(blend_key1, blend_key2);
                    blend_key1 = blend_key2;
                }
            }
        }

        // A frame where any of the parts being blended has a key.
        internal bool IsBlendKey(int f)
        {
            foreach (int i in keyblend_index)
            {
                if (keys[i, f].is_active == true) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Every key of the keyblend_index parts strictly between frames a and b becomes the
        /// linear blend of their keys at a and b (only the colours when color_only). With
        /// DEPTH_ONLY the key frames after a up to b take a's layer order instead. Each changed
        /// frame goes on the key undo stack, all of them as one edit.
        /// </summary>
        internal void BlendKeyRange(int a, int b)
        {
            int frames = 0;
            int step = b > a ? 1 : -1;
            int f = a + step;
            do
            {
                if (IsBlendKey(f) == true && (f != b || DEPTH_ONLY == true))
                {
                    StoreOldKey(f);
                    frames++;
                    float t = (f - a) / (float)(b - a);
                    foreach (int i in keyblend_index)
                    {
                        if (DEPTH_ONLY == true || keys[i, f].is_active == false || keys[i, a].is_active == false || keys[i, b].is_active == false)
                        {
                            continue;
                        }
                        Key k = BlendKeys(keys[i, a], keys[i, b], t);
                        if (color_only == true) { k = WithColour(keys[i, f], k); }
                        k.part_swap = keys[i, f].part_swap;
                        keys[i, f] = k;
                    }
                    if (DEPTH_ONLY == true)
                    {
                        for (int s = 0; s < cnt; s++) { DrawOrder[s, f] = DrawOrder[s, a]; }
                    }
                }
                f += step;
            } while (f != b + step);
            if (frames > 0)
            {
                StoreKeyEdit(frames);
                UpdateWorkingCharacter();
            }
        }
    }
}
