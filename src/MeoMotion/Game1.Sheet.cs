using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Dialogs, loading and making sprite sheets, and the part geometry of the pivot editor.
    /// </summary>
    public partial class Game1 : Game
    {
        // Each dialog starts where the user last was and hands its path to the field its
        // wait_for_* state reads once done is set.
        internal void LoadSpriteSheet()
        {
            done = false;
            RunFileDialog("open", "Load SpriteSheet", "PNG images (*.png)|*.png", RecentProjectFolder, path => fileStr = path);
        }

        internal void MakeSpriteSheet_GetFiles()
        {
            done = false;
            RunFileDialog("folder", "Folder of part images", "", RecentProjectFolder, path => fileStr = path);
        }

        internal void LoadProject()
        {
            done = false;
            RunFileDialog("open", "Open Project", "Projects (*.xml)|*.xml", RecentProjectFolder, path => ProjectFileName = path);
        }

        internal void SaveProjectAs()
        {
            done = false;
            RunFileDialog("save", "Save Project As", "Projects (*.xml)|*.xml", RecentProjectFolder, path => ProjectFileName = path);
        }

        internal void ExportAs()
        {
            done = false;
            RunFileDialog("save", "Export Animation", "Animation files (*.txt)|*.txt", RecentExportFolder, path => ExportFileName = path);
        }

        internal void ImportBackground()
        {
            done = false;
            RunFileDialog("open", "Import Background", "Images (*.png;*.jpg)|*.png;*.jpg", RecentProjectFolder, path => BackgroundFileName = path);
        }

        /// <summary>
        /// Empties the project's data: parts, poses, keys, orders, animation slots and boxes.
        /// </summary>
        internal void ClearProject()
        {
            int i = 0;
            do
            {
                parts[i] = new Part();
                pose[i] = new Pose();
                drawOrder[i] = i;
                i++;
            } while (i < MAX_CHILDREN);
            keys = new Key[MAX_CHILDREN, MAX_KEYS];
            DrawOrder = new int[MAX_CHILDREN, MAX_KEYS];
            // Key 0 holds the working order from the start: leaving arrange mode reads it back.
            for (int n = 0; n < MAX_CHILDREN; n++) { DrawOrder[n, 0] = n; }
            key_store.Clear();
            order_store.Clear();
            name_store.Clear();
            loop_store.Clear();
            box_anims.Clear();
            box_anims.Add(new BboxAnim());
            animation_number = 0;
            total_animations = 1;
            cnt = 0;
            key_count = 0;
        }

        /// <summary>
        /// Puts the editor's own state back to that of an empty project.
        /// </summary>
        internal void reset_project_variables()
        {
            root_select = -1;
            current_parent = -1;
            bone_mode = EditBone.none;
            hovering_over = selected = prev_selected = scale_select = mov_selected = prev_mov_selected = -1;
            isolated_part = isolated_arrange = i_red = replace_index = selected_bbox = -1;
            copy_key_srce = CopyPose = blend_key1 = blend_key2 = move_key = -1;
            vert_mov = old_vert_mov = 0;
            first_pivot_edit = true;
            arrange_edited = animated_before = false;
            ProjectFileName = "";
            animation_name = "animation";
            pan_offset = store_pan_offset = Vector2.Zero;
            selection_group.Clear();
            keycopy_index.Clear();
            keyblend_index.Clear();
            alpha_on_all = 1;
            if (keyControl != null) { keyControl.current_key = 0; keyControl.last_key = 0; }
            stack_pivot_int.count = 0;
            stack_pivot_vector2.count = 0;
            reset_store_arrange();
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
        /// The part's corners around its pivot, before any transform: top-left, top-right,
        /// bottom-right, bottom-left.
        /// </summary>
        internal void CalculateModelVertices(int i)
        {
            Part p = parts[i];
            p.m1 = new Vector2(-p.pivot.X, -p.pivot.Y);
            p.m2 = new Vector2(p.rect.Width - p.pivot.X, -p.pivot.Y);
            p.m3 = new Vector2(p.rect.Width - p.pivot.X, p.rect.Height - p.pivot.Y);
            p.m4 = new Vector2(-p.pivot.X, p.rect.Height - p.pivot.Y);
        }

        /// <summary>
        /// Corners of every part as arranged (offset, rot, scale), relative to the screen centre.
        /// final_pivot is left to the animation solver, which Update reads while posing.
        /// </summary>
        internal void CalculateTransformedParts()
        {
            for (int i = 0; i < cnt; i++)
            {
                Part p = parts[i];
                p.v1 = p.offset + Turn(p.m1 * p.scale, p.rot);
                p.v2 = p.offset + Turn(p.m2 * p.scale, p.rot);
                p.v3 = p.offset + Turn(p.m3 * p.scale, p.rot);
                p.v4 = p.offset + Turn(p.m4 * p.scale, p.rot);
            }
        }

        internal static Vector2 Turn(Vector2 v, float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
        }

        internal bool MakeSpriteSheet() { throw new NotImplementedException(); }
        internal void CopyImageData(ref Color[] src, Rectangle src_rect, ref Color[] dest, Vector2 dest_pos, int src_width, int dest_width) { throw new NotImplementedException(); }
    }
}
