using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// The animation editor: keys, interpolation, solving the bones and drawing the posed character.
    /// </summary>
    public partial class Game1 : Game
    {
        // Animation slots kept while another slot is being edited; index = slot number.
        internal List<Key[,]> key_store = new List<Key[,]>();
        internal List<int[,]> order_store = new List<int[,]>();
        internal List<string> name_store = new List<string>();
        internal List<bool> loop_store = new List<bool>();
        // Undo of key edits (code 4): how many frames one edit changed, then each frame with its
        // old key column and draw-order column.
        internal UndoStack<int> stack_key_count = new UndoStack<int>();
        internal UndoStack<int> stack_key_frame = new UndoStack<int>();
        internal UndoStack<Key[]> stack_key_column = new UndoStack<Key[]>();
        internal UndoStack<int[]> stack_key_order = new UndoStack<int[]>();
        // Parts in solving order: the root first, every parent before its children.
        internal List<int> bone_order = new List<int>();

        /// <summary>
        /// Key frame with every part as arranged: the root at its arranged offset, the others
        /// where their bones put them, and the current draw order.
        /// </summary>
        internal void CreateEmptyKeyFrame(int frame)
        {
            for (int i = 0; i < cnt; i++)
            {
                Key k = new Key();
                k.is_active = true;
                k.offset = (i == root_select) ? parts[i].offset : Vector2.Zero;
                k.scale = parts[i].scale;
                k.scale_pos = Vector2.One;
                k.red = k.green = k.blue = 1;
                k.alpha = parts[i].alpha;
                k.part_swap = -1;
                keys[i, frame] = k;
                DrawOrder[i, frame] = drawOrder[i];
            }
        }

        /// <summary>
        /// Loads a key frame into the working pose and order.
        /// </summary>
        internal void CopyToTemp(int frame)
        {
            for (int i = 0; i < cnt; i++)
            {
                KeyToPose(keys[i, frame], pose[i]);
                drawOrder[i] = DrawOrder[i, frame];
            }
        }

        internal static void KeyToPose(Key k, Pose p)
        {
            p.offset = k.offset;
            p.rot = k.rot;
            p.scale = k.scale;
            p.scale_pos = k.scale_pos;
            p.red = k.red;
            p.green = k.green;
            p.blue = k.blue;
            p.alpha = k.alpha;
            p.o1 = k.o1;
            p.o2 = k.o2;
            p.o3 = k.o3;
            p.o4 = k.o4;
        }

        internal static Key PoseToKey(Pose p, int part_swap)
        {
            Key k = new Key();
            k.is_active = true;
            k.offset = p.offset;
            k.rot = p.rot;
            k.scale = p.scale;
            k.scale_pos = p.scale_pos;
            k.red = p.red;
            k.green = p.green;
            k.blue = p.blue;
            k.alpha = p.alpha;
            k.o1 = p.o1;
            k.o2 = p.o2;
            k.o3 = p.o3;
            k.o4 = p.o4;
            k.part_swap = part_swap;
            return k;
        }

        /// <summary>
        /// Puts one frame's keys and order on the undo stack; a key edit stores each frame it is
        /// about to change, then StoreKeyEdit(n) closes the edit.
        /// </summary>
        internal void StoreOldKey(int frame)
        {
            Key[] column = new Key[cnt];
            int[] order = new int[cnt];
            for (int i = 0; i < cnt; i++)
            {
                column[i] = keys[i, frame];
                order[i] = DrawOrder[i, frame];
            }
            stack_key_frame.Push(frame);
            stack_key_column.Push(column);
            stack_key_order.Push(order);
        }

        internal void StoreKeyEdit(int frames)
        {
            stack_key_count.Push(frames);
            stack_edit_type.Push(4);
        }

        /// <summary>
        /// Frame f goes on the key undo stack before an edit changes it; a frame where part has
        /// no key gets the working pose captured first, which stores it as well.
        /// </summary>
        internal void StoreKeyBeforeEdit(int part, int f)
        {
            if (keys[part, f].is_active == true)
            {
                StoreOldKey(f);
                StoreKeyEdit(1);
            }
            else
            {
                CaptureKeyframe();
            }
        }

        /// <summary>
        /// The working pose and order become the key at the current frame; a part swap already
        /// set at this key stays.
        /// </summary>
        internal void CaptureKeyframe()
        {
            int f = keyControl.current_key;
            StoreOldKey(f);
            StoreKeyEdit(1);
            FindTrueOrder();
            for (int i = 0; i < cnt; i++)
            {
                int swap = keys[i, f].is_active == true ? keys[i, f].part_swap : -1;
                keys[i, f] = PoseToKey(pose[i], swap);
            }
        }

        /// <summary>
        /// Removes the key at the current frame; key 0 stays, as every animation starts there.
        /// </summary>
        internal void RemoveKeyframe()
        {
            int f = keyControl.current_key;
            if (f == 0) { return; }
            StoreOldKey(f);
            StoreKeyEdit(1);
            for (int i = 0; i < cnt; i++)
            {
                keys[i, f].is_active = false;
            }
            UpdateWorkingCharacter();
        }

        /// <summary>
        /// Undo code 4: puts back the frames of the last add, remove or move of a key.
        /// </summary>
        internal void RestoreOldKey()
        {
            if (stack_key_count.count < 1) { return; }
            int frames = stack_key_count.Pop();
            for (int n = 0; n < frames; n++)
            {
                int f = stack_key_frame.Pop();
                Key[] column = stack_key_column.Pop();
                int[] order = stack_key_order.Pop();
                for (int i = 0; i < column.Length; i++)
                {
                    keys[i, f] = column[i];
                    DrawOrder[i, f] = order[i];
                }
            }
            UpdateWorkingCharacter();
        }

        /// <summary>
        /// The pose at the current frame: each part's values are blended linearly between its
        /// key at or before the frame and its next key. After the last key a looping animation
        /// heads back to key 0 at frame 1000; otherwise the last key holds. The draw order is
        /// that of the latest key frame at or before the current one.
        /// </summary>
        internal void UpdateWorkingCharacter()
        {
            int f = keyControl.current_key;
            for (int i = 0; i < cnt; i++)
            {
                int prev = f;
                while (prev > 0 && keys[i, prev].is_active == false) { prev--; }
                if (keys[i, prev].is_active == false) { continue; }
                int next = f + 1;
                while (next < MAX_KEYS && keys[i, next].is_active == false) { next++; }
                Key a = keys[i, prev];
                Key b = a;
                float t = 0;
                if (prev != f)
                {
                    if (next < MAX_KEYS)
                    {
                        b = keys[i, next];
                        t = (f - prev) / (float)(next - prev);
                    }
                    else if (loop == true)
                    {
                        b = keys[i, 0];
                        t = (f - prev) / (float)(1000 - prev);
                    }
                }
                KeyToPose(BlendKeys(a, b, t), pose[i]);
            }
            int order_frame = f;
            while (order_frame > 0 && keys[0, order_frame].is_active == false) { order_frame--; }
            for (int i = 0; i < cnt; i++)
            {
                drawOrder[i] = DrawOrder[i, order_frame];
            }
        }

        // Key k with only the colour and alpha of c: what the colour-only copy and blend write.
        internal static Key WithColour(Key k, Key c)
        {
            k.red = c.red;
            k.green = c.green;
            k.blue = c.blue;
            k.alpha = c.alpha;
            return k;
        }

        internal static Key BlendKeys(Key a, Key b, float t)
        {
            Key k = a;
            k.offset = Vector2.Lerp(a.offset, b.offset, t);
            k.rot = MathHelper.Lerp(a.rot, b.rot, t);
            k.scale = Vector2.Lerp(a.scale, b.scale, t);
            k.scale_pos = Vector2.Lerp(a.scale_pos, b.scale_pos, t);
            k.red = MathHelper.Lerp(a.red, b.red, t);
            k.green = MathHelper.Lerp(a.green, b.green, t);
            k.blue = MathHelper.Lerp(a.blue, b.blue, t);
            k.alpha = MathHelper.Lerp(a.alpha, b.alpha, t);
            k.o1 = Vector2.Lerp(a.o1, b.o1, t);
            k.o2 = Vector2.Lerp(a.o2, b.o2, t);
            k.o3 = Vector2.Lerp(a.o3, b.o3, t);
            k.o4 = Vector2.Lerp(a.o4, b.o4, t);
            return k;
        }

        /// <summary>
        /// Solves the bones for the working pose: the root sits at its pose offset; a child sits
        /// at its parent's pivot plus the arranged parent-to-child vector, scaled by the
        /// parent's scale_pos and turned by the parent's rotation, plus its own pose offset.
        /// Then every part's corners follow its pivot, scale and rotation.
        /// </summary>
        internal void UpdateAnimation()
        {
            for (int n = 0; n < bone_order.Count; n++)
            {
                int i = bone_order[n];
                Part p = parts[i];
                if (i == root_select)
                {
                    p.final_pivot = pose[i].offset;
                    p.final_rot = pose[i].rot;
                }
                else
                {
                    Part q = parts[p.parent];
                    Vector2 arm = (p.offset - q.offset) * pose[p.parent].scale_pos;
                    p.final_rot = q.final_rot + pose[i].rot;
                    p.final_pivot = q.final_pivot + Turn(arm, q.final_rot) + pose[i].offset;
                }
                float angle = p.rot + p.final_rot;
                p.v1 = p.final_pivot + Turn(p.m1 * pose[i].scale, angle) + pose[i].o1;
                p.v2 = p.final_pivot + Turn(p.m2 * pose[i].scale, angle) + pose[i].o2;
                p.v3 = p.final_pivot + Turn(p.m3 * pose[i].scale, angle) + pose[i].o3;
                p.v4 = p.final_pivot + Turn(p.m4 * pose[i].scale, angle) + pose[i].o4;
            }
        }

        /// <summary>
        /// Re-reads and re-solves the working character after links or the arrangement changed.
        /// With scale_kids every part's current scale is handed on to its children again.
        /// </summary>
        internal void ModifyPose(bool scale_kids, bool refresh)
        {
            if (refresh == true) { UpdateWorkingCharacter(); }
            if (scale_kids == true)
            {
                for (int n = 0; n < bone_order.Count; n++)
                {
                    int i = bone_order[n];
                    if (parts[i].num_children > 0) { ScaleChildren(i, pose[i].scale); }
                }
            }
            UpdateAnimation();
        }

        /// <summary>
        /// Number of key frames in the current animation.
        /// </summary>
        internal int count_active_keys()
        {
            int n = 0;
            for (int f = 0; f < MAX_KEYS; f++)
            {
                for (int i = 0; i < cnt; i++)
                {
                    if (keys[i, f].is_active == true) { n++; break; }
                }
            }
            return n;
        }

        /// <summary>
        /// Key frames the export writes for the current animation: a looping one adds frame 1000
        /// as its wrap-around key.
        /// </summary>
        internal int find_max_keys()
        {
            int n = count_active_keys();
            if (loop == true && (cnt < 1 || keys[0, 1000].is_active == false)) { n++; }
            return n;
        }

        /// <summary>
        /// Keeps the working keys, orders, name and loop flag in animation slot n.
        /// </summary>
        internal void StoreKeyInfo(int slot)
        {
            // Only slots not yet there are added; a do-while here grew the lists on every store.
            while (key_store.Count <= slot)
            {
                key_store.Add(null);
                order_store.Add(null);
                name_store.Add("");
                loop_store.Add(true);
            }
            key_store[slot] = (Key[,])keys.Clone();
            order_store[slot] = (int[,])DrawOrder.Clone();
            name_store[slot] = animation_name;
            loop_store[slot] = loop;
        }

        /// <summary>
        /// Loads animation slot n into the working keys; a slot never stored starts with key 0
        /// made from the arrangement.
        /// </summary>
        internal void ReadKeyInfo(int slot)
        {
            if (slot < key_store.Count && key_store[slot] != null)
            {
                keys = (Key[,])key_store[slot].Clone();
                DrawOrder = (int[,])order_store[slot].Clone();
                animation_name = name_store[slot];
                loop = loop_store[slot];
            }
            else
            {
                keys = new Key[MAX_CHILDREN, MAX_KEYS];
                DrawOrder = new int[MAX_CHILDREN, MAX_KEYS];
                animation_name = "animation" + slot;
                CreateEmptyKeyFrame(0);
            }
            while (box_anims.Count <= slot) { box_anims.Add(new BboxAnim()); }
            UpdateWorkingCharacter();
            UpdateAnimation();
        }

        /// <summary>
        /// Scaling with children: the new scale goes to every child and on down the chain, and
        /// scale_pos records it so each child's own children sit as far out as it reaches.
        /// Locked scales stay as they are.
        /// </summary>
        internal void ScaleChildren(int part, Vector2 scale)
        {
            if (lock_scales == true) { return; }
            Part p = parts[part];
            for (int c = 0; c < p.num_children; c++)
            {
                int k = p.child_list[c];
                // A root given a parent would close a loop; the chain stops there.
                if (k == root_select) { continue; }
                pose[k].scale = scale;
                pose[k].scale_pos = scale;
                ScaleChildren(k, scale);
            }
        }

        // The Tools list of the animation editor is open; its rectangle keeps clicks on it from
        // grabbing a part underneath.
        internal bool tools_open;
        internal Rectangle tools_list_rect;

        /// <summary>
        /// Draws the solved character in draw order, the parts left out of the bones excepted,
        /// and finds the part under the mouse. In the animation editor a left press on it starts
        /// a rotation, or a move while M is held.
        /// </summary>
        internal void DrawAnimatedCharacter(bool pan)
        {
            // swap_parts draws without solving first.
            UpdateAnimation();
            int hit = DrawSolvedCharacter(pan);

            // The menu bar, the timeline strip and the open Tools list are not part of the
            // character; an isolated part counts as hovered wherever the mouse is.
            if (mosV.Y < 20 || mosV.Y >= s_height - 100 || (tools_open == true && tools_list_rect.Contains(mosV) == true)) { hit = -1; }
            if (isolated_part >= 0) { hit = isolated_part; }
            // A part being turned, moved or scaled stays hovered when the mouse leaves it.
            if (selected >= 0) { hit = selected; }
            else if (mov_selected >= 0) { hit = mov_selected; }
            else if (scale_select >= 0) { hit = scale_select; }
            hovering_over = hit;

            if (input_action != intype.animation_editor || hovering_over < 0 || leftClick == false) { return; }
            if (mosV.Y < 20 || mosV.Y >= s_height - 100 || selected >= 0 || mov_selected >= 0) { return; }
            if (move_only == true)
            {
                mov_selected = hovering_over;
                start_mos = msV;
                old_off = pose[hovering_over].offset;
            }
            else
            {
                selected = hovering_over;
                original_angle = pose[selected].rot;
                adding_angle = 0;
                // The same mouse angle as Update measures, so the first drag step is small.
                Vector2 p2 = msV - (parts[selected].final_pivot + screen_center);
                old_angle = (float)-Math.Atan2(p2.Y, p2.X);
                if (old_angle < 0) { old_angle += MathHelper.TwoPi; }
            }
        }

        /// <summary>
        /// The solved character in draw order, the parts left out of the bones excepted;
        /// returns the topmost part under the mouse, -1 for none. The box modes draw it too.
        /// </summary>
        internal int DrawSolvedCharacter(bool pan)
        {
            Vector2 origin = screen_center;
            if (pan == true) { origin += pan_offset; }
            Vector2 m = mosV - origin;
            int f = keyControl.current_key;
            int hit = -1;
            int slot = 0;
            do
            {
                int i = drawOrder[slot];
                if (bone_order.Contains(i) == true)
                {
                    Part p = parts[i];
                    Rectangle src = p.rect;
                    // A swap holds from its key on, like the pose of that key.
                    int kf = f;
                    while (kf > 0 && keys[i, kf].is_active == false) { kf--; }
                    if (keys[i, kf].is_active == true && keys[i, kf].part_swap >= 0) { src = parts[keys[i, kf].part_swap].rect; }
                    Color col = new Color(pose[i].red, pose[i].green, pose[i].blue, pose[i].alpha);
                    if (p.additive == true)
                    {
                        batch.End();
                        batch.Begin(sheetTex, BlendState.Additive);
                        batch.DrawTransformedVertices(src, origin, p.v1, p.v2, p.v3, p.v4, col, SpriteEffects.None);
                        batch.End();
                        batch.Begin(sheetTex, BLEND_TYPE);
                    }
                    else
                    {
                        batch.DrawTransformedVertices(src, origin, p.v1, p.v2, p.v3, p.v4, col, SpriteEffects.None);
                    }
                    // Later slots are drawn over earlier ones, so the last hit is the topmost.
                    if (InPart(m, p) == true) { hit = i; }
                }
                slot++;
            } while (slot < cnt);
            return hit;
        }

        /// <summary>
        /// Whether m (relative to the screen centre) lies inside the part's transformed corners,
        /// taken as the two triangles it is drawn with, so a vertex-animated part that is no
        /// longer convex hits where it shows.
        /// </summary>
        internal static bool InPart(Vector2 m, Part p)
        {
            return InTriangle(m, p.v1, p.v2, p.v3) == true || InTriangle(m, p.v1, p.v3, p.v4) == true;
        }

        // Inside or on the edge of triangle a b c; a triangle squashed flat (scale 0) holds nothing.
        static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = Cross(b - a, p - a);
            float d2 = Cross(c - b, p - b);
            float d3 = Cross(a - c, p - c);
            bool neg = d1 < 0 || d2 < 0 || d3 < 0;
            bool pos = d1 > 0 || d2 > 0 || d3 > 0;
            return (neg && pos) == false && (neg || pos) == true;
        }

        static float Cross(Vector2 u, Vector2 v)
        {
            return u.X * v.Y - u.Y * v.X;
        }

        // A frame holds a key of the current animation; every part is keyed at once, so the
        // root's keys stand for all.
        internal bool IsKey(int frame)
        {
            return keys[root_select >= 0 ? root_select : 0, frame].is_active;
        }

        /// <summary>
        /// The timeline with its key marks, the play, add and remove buttons, the alpha slider,
        /// moving keys by right drag and the animation slot with its name.
        /// </summary>
        internal void DrawTimeLine()
        {
            KeyControl kc = keyControl;
            if (kc.is_key == null) { kc.is_key = IsKey; }
            Rectangle bar = kc.timeline_bar;
            batch.FillRect(pixel, bar, new Color(30, 30, 30, 200));
            for (int t = 0; t <= KeyControl.LAST_KEY; t += 100)
            {
                batch.FillRect(pixel, new Rectangle(kc.KeyToX(t), bar.Bottom - 8, 1, 8), Color.Gray);
            }
            for (int f = 0; f < MAX_KEYS; f++)
            {
                if (IsKey(f) == true)
                {
                    batch.FillRect(pixel, new Rectangle(kc.KeyToX(f) - 1, bar.Y + 4, 3, bar.Height - 8), f == move_key ? Color.Orange : Color.Yellow);
                }
            }
            batch.FillRect(pixel, new Rectangle(kc.KeyToX(kc.current_key), bar.Y, 1, bar.Height), Color.Red);

            // Right drag on a key mark moves that key; with Shift on letting go it is copied.
            if (move_key < 0 && inp.RightMouseClick() == true && bar.Contains(ms.X, ms.Y) == true)
            {
                int best = 4;
                for (int f = 0; f < MAX_KEYS; f++)
                {
                    int d = Math.Abs(kc.KeyToX(f) - ms.X);
                    if (IsKey(f) == true && d < best) { best = d; move_key = f; }
                }
            }
            if (move_key >= 0)
            {
                int to = kc.XToKey(ms.X);
                if (inp.RightMouseDown() == true)
                {
                    batch.FillRect(pixel, new Rectangle(kc.KeyToX(to) - 1, bar.Y, 3, bar.Height), Color.Orange);
                }
                else
                {
                    bool copy = inp.ShiftDown();
                    if (move_key == 0 && copy == false && to != 0)
                    {
                        // Every animation starts at key 0, so it can be copied but not moved.
                        show_error = "Key 0 stays: Shift + right drag copies it";
                        error_show = 120;
                    }
                    else if (to != move_key)
                    {
                        StoreOldKey(move_key);
                        StoreOldKey(to);
                        StoreKeyEdit(2);
                        for (int i = 0; i < cnt; i++)
                        {
                            keys[i, to] = keys[i, move_key];
                            DrawOrder[i, to] = DrawOrder[i, move_key];
                            if (copy == false) { keys[i, move_key].is_active = false; }
                        }
                        kc.current_key = to;
                        UpdateWorkingCharacter();
                    }
                    move_key = -1;
                }
            }

            text.SaveStates();
            text.Size = 0.5f;
            text.dark_border = false;
            // The placeholder art has no button faces, so each button is a box with a word.
            TimeLineButton(kc.play_button, kc.playing == true ? "Stop" : "Play");
            TimeLineButton(kc.add_button, "Add");
            TimeLineButton(kc.remove_button, "Del");
            Rectangle slider = kc.alpha_slider;
            batch.FillRect(pixel, slider, new Color(30, 30, 30, 200));
            batch.FillRect(pixel, new Rectangle(slider.X, slider.Center.Y - 1, slider.Width, 2), Color.Gray);
            batch.FillRect(pixel, new Rectangle(kc.AlphaToX(kc.alpha_value) - 2, slider.Y + 4, 5, slider.Height - 8), Color.White);
            batch.FillRect(pixel, new Rectangle(slider.X, slider.Y - 22, slider.Width, 20), new Color(30, 30, 30, 200));
            text.Color = Color.White;
            text.DrawText(slider.X + 4, slider.Y - 21, "Alpha " + (int)Math.Round(kc.alpha_value * 100) + "%");

            // The animation slot: < and > store this slot and load the other; past the last
            // slot a new one is made. Fixed places, so the buttons stay put as numbers grow.
            int x = bar.X + 60;
            int y = bar.Y - 44;
            string name_text = "Name: " + animation_name;
            batch.FillRect(pixel, new Rectangle(x - 6, y - 2, 202 + (int)batch.font.MeasureString(name_text).X, 22), new Color(30, 30, 30, 200));
            // A box being made stays in the slot it was started in: its modes offer no switch.
            bool box_making = input_action == intype.create_bbox || input_action == intype.add_bbox_frame || input_action == intype.add_bbox_frame2;
            if (box_making == false && animation_number > 0 && text.DrawClickText(x, y, "<", ms.X, ms.Y, mouseClick) == true)
            {
                SwitchAnimation(animation_number - 1);
            }
            text.DrawText(x + 20, y, "Animation " + (animation_number + 1) + " of " + total_animations);
            if (box_making == false && text.DrawClickText(x + 160, y, ">", ms.X, ms.Y, mouseClick) == true)
            {
                SwitchAnimation(animation_number + 1);
            }
            text.Color = Color.Yellow;
            if (text.DrawClickText(x + 190, y, name_text, ms.X, ms.Y, mouseClick) == true)
            {
                input_action = intype.get_animation_name;
                reset_clicks();
            }
            text.RestoreStates();
        }

        void TimeLineButton(Rectangle r, string label)
        {
            bool over = r.Contains(ms.X, ms.Y);
            batch.FillRect(pixel, r, over == true ? new Color(90, 90, 90, 230) : new Color(50, 50, 50, 220));
            float w = batch.font.MeasureString(label).X;
            text.Color = Color.White;
            text.DrawText(r.X + (int)(r.Width - w) / 2, r.Y + 9, label);
        }

        /// <summary>
        /// Keeps this animation in its slot and loads slot n at key 0; its undo steps belonged
        /// to the other animation's keys, so they go.
        /// </summary>
        internal void SwitchAnimation(int n)
        {
            StoreKeyInfo(animation_number);
            animation_number = n;
            if (total_animations <= n) { total_animations = n + 1; }
            keyControl.current_key = 0;
            ReadKeyInfo(n);
            clear_stacks();
            reset_clicks();
        }

        /// <summary>
        /// The Tools button of the menu bar and its list: the modes nothing else enters and the
        /// switches the editor reads.
        /// </summary>
        internal void DrawToolsMenu()
        {
            Rectangle button = new Rectangle(menu_rect.Width, 0, tools_rect1.Width, tools_rect1.Height);
            bool over = button.Contains(mosV);
            batch.Draw(tools_rect1, new Vector2(button.X, 0), over == true || tools_open == true ? Color.White : new Color(200, 200, 200), SpriteEffects.None);
            text.SaveStates();
            text.Size = 0.5f;
            text.dark_border = false;
            text.Color = Color.Black;
            text.DrawText(button.X + 12, 1, "Tools");
            if (over == true && mouseClick == true)
            {
                tools_open = !tools_open;
                reset_clicks();
            }
            // Edit and Remove work on this slot's box list, so they are offered only for a box of it.
            bool box_ok = selected_bbox >= 0 && selected_bbox_anim == animation_number && selected_bbox < box_anims[animation_number].bboxes.Count;
            tools_list_rect = new Rectangle(button.X, button.Bottom, 210, (box_ok == true ? 10 : 8) * 22 + 8);
            // Like the File menu, the list closes when the mouse leaves it.
            if (tools_open == true && over == false && tools_list_rect.Contains(mosV) == false) { tools_open = false; }
            if (tools_open == false)
            {
                text.RestoreStates();
                return;
            }
            batch.FillRect(pixel, tools_list_rect, new Color(40, 40, 40, 230));
            text.Color = Color.White;
            int x = tools_list_rect.X + 8;
            int y = tools_list_rect.Y + 4;
            intype next = intype.none;
            if (ToolsEntry(x, ref y, "Set Parent") == true)
            {
                next = intype.set_parent;
                isolated_part = -1;
                i_red = -1;
                // The parent is picked on the sheet, unpanned; picking it puts the pan back.
                store_pan_offset = pan_offset;
                pan_offset = Vector2.Zero;
            }
            if (ToolsEntry(x, ref y, "Import Background") == true)
            {
                next = intype.import_background;
            }
            if (ToolsEntry(x, ref y, "Create BBox") == true)
            {
                next = intype.create_bbox;
                store_pan_offset = pan_offset;
                // The click that chose this must not start a box.
                transition = true;
                box_select_rect = Rectangle.Empty;
                box_ghost_rec = Rectangle.Empty;
                create_box_stage = 0;
                box_edit_mode = false;
            }
            if (ToolsEntry(x, ref y, "Select BBox") == true)
            {
                next = intype.select_bbox;
                store_pan_offset = pan_offset;
                box_select_stage = 0;
                selected_bbox_anim = animation_number;
            }
            if (box_ok == true && ToolsEntry(x, ref y, "Edit BBox " + (selected_bbox + 1)) == true)
            {
                next = intype.edit_bbox;
                store_pan_offset = pan_offset;
                box_select_stage = 0;
            }
            if (box_ok == true && ToolsEntry(x, ref y, "Remove BBox " + (selected_bbox + 1)) == true)
            {
                next = intype.remove_bbox;
            }
            if (ToolsEntry(x, ref y, "Loop: " + OnOff(loop)) == true) { loop = !loop; }
            if (ToolsEntry(x, ref y, "Key Snap: " + OnOff(keySnap)) == true) { keySnap = !keySnap; }
            if (ToolsEntry(x, ref y, "Lock Scales: " + OnOff(lock_scales)) == true) { lock_scales = !lock_scales; }
            if (ToolsEntry(x, ref y, "Show BBoxes: " + OnOff(show_bboxes)) == true) { show_bboxes = !show_bboxes; }
            if (next != intype.none)
            {
                // Escape and cancel in those modes go back to last_action.
                last_action = intype.animation_editor;
                input_action = next;
                tools_open = false;
                selected = -1;
                mov_selected = -1;
                scale_select = -1;
                hovering_over = -1;
            }
            text.RestoreStates();
        }

        bool ToolsEntry(int x, ref int y, string s)
        {
            bool clicked = text.DrawClickText(x, y, s, ms.X, ms.Y, mouseClick);
            y += 22;
            if (clicked == true) { reset_clicks(); }
            return clicked;
        }

        static string OnOff(bool b)
        {
            return b == true ? "on" : "off";
        }
    }
}
