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
        /// <summary>
        /// Writes this sheet alone to ExportFileName in the format ExportCombine reads: header,
        /// parts, every animation with its keys and boxes, END_ANIMATION_DATA.
        /// </summary>
        internal void Export()
        {
            // The wait state calls this also when the dialog was cancelled (no file name).
            if (ExportFileName.Length < 1)
            {
                input_action = last_action;
                return;
            }
            int slot = animation_number;
            int frame = keyControl.current_key;
            int total = ExportTotal(out _);
            using (StreamWriter sw = new StreamWriter(ExportFileName))
            {
                sw.WriteLine("SPRITESHEET_FILENAME," + image_filename);
                sw.WriteLine("TOTAL_NUM_PARTS," + cnt);
                sw.WriteLine("ROOT_INDEX," + root_select);
                sw.WriteLine("TOTAL_ANIMATIONS," + total);
                int z = 0;
                do
                {
                    sw.WriteLine("PART_INDEX," + z);
                    sw.WriteLine("PART_NAME," + parts[z].name);
                    sw.WriteLine("PART_RECTANGLE," + parts[z].rect.X + "," + parts[z].rect.Y + "," + parts[z].rect.Width + "," + parts[z].rect.Height);
                    sw.WriteLine("LOCAL_POINTS_M1M2M3M4," + parts[z].m1.X + "," + parts[z].m1.Y + "," + parts[z].m2.X + "," + parts[z].m2.Y + "," + parts[z].m3.X + "," + parts[z].m3.Y + "," + parts[z].m4.X + "," + parts[z].m4.Y);
                    sw.WriteLine("PART_PIVOT," + parts[z].pivot.X + "," + parts[z].pivot.Y);
                    sw.WriteLine("PART_PARENT," + parts[z].parent);
                    if (parts[z].additive == true)
                        sw.WriteLine("ADDITIVE");
                    z++;
                } while (z < cnt);
                WriteAnimations(sw, total, 0);
                sw.WriteLine("END_ANIMATION_DATA");
            }
            // Back to the slot and frame the user was on.
            keyControl.current_key = frame;
            ReadKeyInfo(slot);
            reset_clicks();
            input_action = last_action;
        }

        /// <summary>
        /// Reads ExportFileName: true when it already lists this sheet. old_matching_total and
        /// old_non_matching_total get the animations it holds of this sheet and of the others,
        /// which ExportCombine and ExportOverwrite put in the COMBO_FILENAME total.
        /// </summary>
        internal bool TestExportForMatches()
        {
            old_matching_total = 0;
            old_non_matching_total = 0;
            bool found = false;
            bool matching = false;
            // A missing file lists nothing; ExportCombine then reports it.
            if (File.Exists(ExportFileName) == false)
                return false;
            foreach (string line in File.ReadAllLines(ExportFileName))
            {
                string[] strs = line.Split(',');
                if (strs[0] == "SPRITESHEET_FILENAME")
                {
                    matching = strs[1] == image_filename;
                    if (matching == true)
                        found = true;
                }
                if (strs[0] == "TOTAL_ANIMATIONS")
                {
                    if (matching == true)
                        old_matching_total += Convert.ToInt32(strs[1]);
                    else
                        old_non_matching_total += Convert.ToInt32(strs[1]);
                }
            }
            return found;
        }

        /// <summary>
        /// Rewrites ExportFileName with this sheet's animations replaced by the current ones.
        /// The sheet's header and parts stay as the file has them (in a combined file they point
        /// into the combined image); other sheets are copied as they are. Returns "ok" or an error.
        /// </summary>
        internal string ExportOverwrite()
        {
            // The file may have gone while the editor waited for X or A.
            if (File.Exists(ExportFileName) == false)
                return "The export file trying to overwrite doesn't exist.";
            string[] lines = File.ReadAllLines(ExportFileName);
            int slot = animation_number;
            int frame = keyControl.current_key;
            int total = ExportTotal(out int max_keys);
            bool matching = false;
            bool skipping = false;
            int first_number = -1;
            using (StreamWriter sw = new StreamWriter(ExportFileName))
            {
                foreach (string line in lines)
                {
                    string[] strs = line.Split(',');
                    switch (strs[0])
                    {
                        case "COMBO_FILENAME":
                            int ib = Convert.ToInt32(strs[6]);
                            if (ib < max_keys)
                                ib = max_keys;
                            sw.WriteLine("COMBO_FILENAME," + strs[1] + "," + strs[2] + "," + strs[3] + "," + strs[4] + "," + (old_non_matching_total + total) + "," + ib);
                            continue;
                        case "SPRITESHEET_FILENAME":
                            matching = strs[1] == image_filename;
                            break;
                        case "TOTAL_ANIMATIONS":
                            if (matching == true)
                            {
                                sw.WriteLine("TOTAL_ANIMATIONS," + total);
                                continue;
                            }
                            break;
                        case "ANIMATION_NAME":
                            skipping = matching;
                            break;
                        case "ANIMATION_NUMBER":
                            // The new animations keep the numbering the file gave the old ones.
                            if (matching == true && first_number < 0)
                                first_number = Convert.ToInt32(strs[1]);
                            break;
                        case "END_ANIMATION_DATA":
                            if (matching == true)
                            {
                                WriteAnimations(sw, total, Math.Max(first_number, 0));
                                first_number = -1;
                            }
                            skipping = false;
                            break;
                    }
                    if (skipping == false)
                        sw.WriteLine(line);
                }
            }
            // Back to the slot and frame the user was on.
            keyControl.current_key = frame;
            ReadKeyInfo(slot);
            reset_clicks();
            input_action = last_action;
            return "ok";
        }

        /// <summary>
        /// Stores the working slot and counts the slots an export writes: slot 0 and every later
        /// one up to the first with fewer than two keys, as ExportCombine counts them (here
        /// without cutting total_animations). max_keys: the most keys of one of them.
        /// </summary>
        internal int ExportTotal(out int max_keys)
        {
            StoreKeyInfo(animation_number);
            max_keys = 0;
            int n = 0;
            do
            {
                ReadKeyInfo(n);
                if (n > 0 && count_active_keys() < 2)
                    break;
                max_keys = Math.Max(max_keys, find_max_keys());
                n++;
            } while (n < total_animations);
            return n;
        }

        /// <summary>
        /// Writes slots 0 to total-1 numbered from number, with the lines, order and values of
        /// ExportCombine's animation writer: each key frame of part 0 (and, when looping, frame
        /// 1000 as a LOOPING copy of key 0) solved by UpdateWorkingCharacter and UpdateAnimation,
        /// then the animation's boxes relative to the root.
        /// </summary>
        internal void WriteAnimations(TextWriter sw, int total, int number)
        {
            float k = (1000f / (keyControl.time_scale * 800f));
            int jj = 0;
            do
            {
                ReadKeyInfo(jj);
                sw.WriteLine("ANIMATION_NAME," + animation_name);
                sw.WriteLine("ANIMATION_NUMBER," + (number + jj));
                List<int> frames = new List<int>();
                for (int f = 0; f < MAX_KEYS; f++)
                {
                    if (keys[0, f].is_active == true || (f == 1000 && loop == true))
                        frames.Add(f);
                }
                sw.WriteLine("ANIMATION_KEY_COUNT," + frames.Count);
                for (int n = 0; n < frames.Count; n++)
                {
                    int at = frames[n];
                    sw.WriteLine("KEY," + n);
                    // The looping key is timed at frame 1000 but holds key 0.
                    if (loop == true && at >= 1000)
                    {
                        at = 0;
                        sw.WriteLine("LOOPING");
                    }
                    sw.WriteLine("TIME," + (int)(frames[n] * k));
                    keyControl.current_key = at;
                    UpdateWorkingCharacter();
                    UpdateAnimation();
                    for (int i = 0; i < cnt; i++)
                    {
                        if (keys[i, at].is_active == false)
                            continue;
                        if (keys[i, at].part_swap >= 0)
                            sw.WriteLine("PART," + keys[i, at].part_swap);
                        else
                            sw.WriteLine("PART," + i);
                        sw.WriteLine("ORDER," + DrawOrder[i, at]);
                        if (i != root_select && parts[i].parent < 0)
                            sw.WriteLine("NOT_ACTIVE");
                        sw.WriteLine("K_SCALE," + pose[i].scale.X + "," + pose[i].scale.Y);
                        sw.WriteLine("K_ROT," + (parts[i].final_rot + parts[i].rot));
                        sw.WriteLine("K_POS," + parts[i].final_pivot.X + "," + parts[i].final_pivot.Y);
                        sw.WriteLine("K_ALPHA," + keys[i, at].alpha);
                        // Only offsets that move a corner are written; a reader takes a missing
                        // one as (0,0).
                        Vector2[] o = { pose[i].o1, pose[i].o2, pose[i].o3, pose[i].o4 };
                        for (int v = 0; v < 4; v++)
                        {
                            if (o[v].X != 0.0f || o[v].Y != 0.0f)
                                sw.WriteLine("K_VERT_OFF" + (v + 1) + "," + o[v].X + "," + o[v].Y);
                        }
                        sw.WriteLine("K_RGB," + keys[i, at].red + "," + keys[i, at].green + "," + keys[i, at].blue);
                    }
                }
                int box_count = 0;
                foreach (Bbox abox in box_anims[jj].bboxes)
                {
                    // A box with one key, or none, is not written.
                    int b_key_count = abox.sorted_active_box_keys.Count;
                    if (abox.last_key == abox.first_key || b_key_count < 1)
                        continue;
                    sw.WriteLine("BOX_ANIM_INDEX," + jj);
                    sw.WriteLine("BOX_INDEX," + box_count);
                    sw.WriteLine("BOX_NAME," + abox.name);
                    sw.WriteLine("BOX_TYPE," + abox.bbox_type_id + "," + abox.bbox_type_name);
                    sw.WriteLine("BOX_FIRST_KEY," + abox.first_key);
                    sw.WriteLine("BOX_LAST_KEY," + abox.last_key);
                    sw.WriteLine("BOX_KEY_COUNT," + b_key_count);
                    for (int b = 0; b < b_key_count; b++)
                    {
                        BoxKey b_key = abox.sorted_active_box_keys[b];
                        sw.WriteLine("B_K_INDEX," + b);
                        sw.WriteLine("B_K_FRAME," + b_key.frame);
                        sw.WriteLine("B_K_PREV_KEY," + b_key.prev_key);
                        sw.WriteLine("B_K_NEXT_KEY," + b_key.next_key);
                        // Boxes are kept in screen space; the game gets them relative to the root.
                        float sx = (float)b_key.rec.X - (keys[root_select, b_key.frame].offset.X + screen_center.X);
                        float sy = (float)b_key.rec.Y - (keys[root_select, b_key.frame].offset.Y + screen_center.Y - 20);
                        sw.WriteLine("B_K_RECT," + (int)(sx) + "," + (int)(sy) + "," + b_key.rec.Width + "," + b_key.rec.Height);
                    }
                    box_count++;
                }
                jj++;
            } while (jj < total);
        }
    }
}
