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
            bone_order.Clear();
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
            clear_stacks();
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

        /// <summary>
        /// Packs every PNG of the folder in fileStr into one sheet, written beside the folder as
        /// folder.png with its "name = x y w h" folder.txt, and sets image_filename to it. Called
        /// each frame while the folder state waits: when the PNG already exists it asks first
        /// (make_spr_stage 1, Draw's prompt; 2 once answered) and writes nothing until then.
        /// True once written; a cancel or an error returns to the start prompts instead.
        /// </summary>
        internal bool MakeSpriteSheet()
        {
            if (make_spr_stage == 1) { return false; }
            if (fileStr.Length < 1)
            {
                done = false;
                input_action = intype.starting_new_project;
                return false;
            }
            string folder = fileStr.TrimEnd(Path.DirectorySeparatorChar);
            string name = Path.GetFileName(folder);
            image_filename = Path.Combine(Path.GetDirectoryName(folder), name + ".png");
            if (make_spr_stage == 0 && File.Exists(image_filename) == true)
            {
                // Draw shows the prompt only once the start prompts are gone (inputs1 false).
                make_spr_stage = 1;
                inputs1 = false;
                new_image_filename = name;
                return false;
            }
            if (make_spr_stage == 2 && new_image_filename != name)
            {
                image_filename = Path.Combine(Path.GetDirectoryName(folder), Path.ChangeExtension(new_image_filename, ".png"));
            }
            make_spr_stage = 0;
            str_report = "ok";
            Texture2D[] images = new Texture2D[0];
            try
            {
                string[] files = Directory.GetFiles(folder, "*.png");
                Array.Sort(files, StringComparer.Ordinal);
                images = new Texture2D[files.Length];
                for (int i = 0; i < files.Length; i++) { images[i] = LoadTexture(files[i]); }
                Rectangle[] rects = PackRects(images);
                if (files.Length < 1) { str_report = "No PNG images found in folder."; }
                else if (files.Length > MAX_CHILDREN) { str_report = "Too many images in folder (most is " + MAX_CHILDREN + ")."; }
                else if (rects == null) { str_report = "Images will not fit on a 4096x4096 sprite-sheet."; }
                else { WriteSheet(images, rects, files); }
            }
            catch (Exception e)
            {
                str_report = e.Message;
            }
            for (int i = 0; i < images.Length; i++) { images[i]?.Dispose(); }
            if (str_report == "ok") { return true; }
            // Only the start screen makes sheets, so the error goes back there, prompt or not.
            inputs1 = true;
            done = false;
            error_show = 300;
            show_error = str_report;
            input_action = intype.starting_new_project;
            return false;
        }

        /// <summary>
        /// Shelf packing, tallest first, tried at every sheet width; the smallest area wins.
        /// Null when no width up to 4096 keeps the height within 4096 too.
        /// </summary>
        Rectangle[] PackRects(Texture2D[] images)
        {
            int[] order = new int[images.Length];
            int widest = 1;
            for (int i = 0; i < images.Length; i++) { order[i] = i; widest = Math.Max(widest, images[i].Width); }
            Array.Sort(order, (a, b) => images[b].Height.CompareTo(images[a].Height));
            Rectangle[] best = null;
            long best_area = long.MaxValue;
            for (int width = widest; width <= 4096; width++)
            {
                Rectangle[] rects = new Rectangle[images.Length];
                int x = 0, y = 0, shelf = 0, used = 0;
                foreach (int i in order)
                {
                    if (x + images[i].Width > width) { x = 0; y += shelf; shelf = 0; }
                    rects[i] = new Rectangle(x, y, images[i].Width, images[i].Height);
                    x += images[i].Width;
                    shelf = Math.Max(shelf, images[i].Height);
                    used = Math.Max(used, x);
                }
                long area = (long)used * (y + shelf);
                if (y + shelf <= 4096 && area < best_area) { best = rects; best_area = area; }
            }
            return best;
        }

        void WriteSheet(Texture2D[] images, Rectangle[] rects, string[] files)
        {
            int width = 1, height = 1;
            for (int i = 0; i < rects.Length; i++)
            {
                width = Math.Max(width, rects[i].Right);
                height = Math.Max(height, rects[i].Bottom);
            }
            Color[] sheet_data = new Color[width * height];
            using (StreamWriter sw = new StreamWriter(Path.ChangeExtension(image_filename, ".txt")))
            {
                for (int i = 0; i < images.Length; i++)
                {
                    Color[] image_data = new Color[images[i].Width * images[i].Height];
                    images[i].GetData(image_data);
                    CopyImageData(ref image_data, images[i].Bounds, ref sheet_data, new Vector2(rects[i].X, rects[i].Y), images[i].Width, width);
                    Rectangle r = rects[i];
                    sw.WriteLine(Path.GetFileNameWithoutExtension(files[i]) + " = " + r.X + " " + r.Y + " " + r.Width + " " + r.Height);
                }
            }
            Texture2D sheet = new Texture2D(GraphicsDevice, width, height);
            sheet.SetData(sheet_data);
            using (FileStream stream = new FileStream(image_filename, FileMode.Create))
            {
                sheet.SaveAsPng(stream, width, height);
            }
            sheet.Dispose();
        }

        /// <summary>
        /// Copies the src_rect pixels of src (rows src_width long) into dest (rows dest_width
        /// long) with their top-left at dest_pos.
        /// </summary>
        internal void CopyImageData(ref Color[] src, Rectangle src_rect, ref Color[] dest, Vector2 dest_pos, int src_width, int dest_width)
        {
            for (int y = 0; y < src_rect.Height; y++)
            {
                Array.Copy(src, (src_rect.Y + y) * src_width + src_rect.X, dest, ((int)dest_pos.Y + y) * dest_width + (int)dest_pos.X, src_rect.Width);
            }
        }
    }
}
