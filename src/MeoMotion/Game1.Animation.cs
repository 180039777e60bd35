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
            do
            {
                key_store.Add(null);
                order_store.Add(null);
                name_store.Add("");
                loop_store.Add(true);
            } while (key_store.Count <= slot);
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

        internal void ScaleChildren(int part, Vector2 scale) { throw new NotImplementedException(); }
        internal void DrawAnimatedCharacter(bool pan) { throw new NotImplementedException(); }
        internal void DrawTimeLine() { throw new NotImplementedException(); }
        internal void DrawToolsMenu() { throw new NotImplementedException(); }
    }
}
