using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeoMotion
{
    /// <summary>
    /// Saving and opening projects, and the folders remembered between runs.
    /// </summary>
    public partial class Game1 : Game
    {
        /// <summary>
        /// Writes the project to ProjectFileName as XML, then goes back to the mode the save was
        /// asked from, or on to the Open that asked for it. A cancelled Save As leaves the name
        /// empty, so nothing is written.
        /// </summary>
        internal void SaveProject()
        {
            if (ProjectFileName.Length > 0)
            {
                // The slot being edited lives in the working arrays until it is stored.
                StoreKeyInfo(animation_number);
                ProjectFile pf = new ProjectFile();
                pf.image_filename = image_filename;
                pf.cnt = cnt;
                pf.root_select = root_select;
                pf.total_animations = total_animations;
                pf.parts = new Part[cnt];
                pf.draw_order = new int[cnt];
                Array.Copy(parts, pf.parts, cnt);
                Array.Copy(drawOrder, pf.draw_order, cnt);
                for (int s = 0; s < total_animations; s++)
                {
                    ProjectFile.Slot slot = new ProjectFile.Slot();
                    slot.name = name_store[s];
                    slot.loop = loop_store[s];
                    Key[,] k = key_store[s];
                    for (int f = 0; k != null && f < MAX_KEYS; f++)
                    {
                        bool is_key = false;
                        for (int i = 0; i < cnt; i++) { is_key = is_key || k[i, f].is_active; }
                        if (is_key == false) { continue; }
                        ProjectFile.Frame frame = new ProjectFile.Frame();
                        frame.frame = f;
                        frame.keys = new Key[cnt];
                        frame.order = new int[cnt];
                        for (int i = 0; i < cnt; i++)
                        {
                            frame.keys[i] = k[i, f];
                            frame.order[i] = order_store[s][i, f];
                        }
                        slot.frames.Add(frame);
                    }
                    if (s < box_anims.Count)
                    {
                        foreach (Bbox b in box_anims[s].bboxes)
                        {
                            ProjectFile.Box box = new ProjectFile.Box();
                            box.name = b.name;
                            box.first_key = b.first_key;
                            box.last_key = b.last_key;
                            box.col = b.col;
                            box.bbox_type_id = b.bbox_type_id;
                            box.bbox_type_name = b.bbox_type_name;
                            for (int f = 0; f <= 1000; f++)
                            {
                                if (b.box_keys[f].active == false) { continue; }
                                box.key_frames.Add(f);
                                box.key_rects.Add(b.box_keys[f].rec);
                            }
                            slot.boxes.Add(box);
                        }
                    }
                    pf.slots.Add(slot);
                }
                using (FileStream stream = new FileStream(ProjectFileName, FileMode.Create))
                {
                    new XmlSerializer(typeof(ProjectFile)).Serialize(stream, pf);
                }
            }
            // trip_open chains an Open after the save, so a pending open only proceeds once the
            // current project has been written, in place or through the Save As dialog.
            input_action = trip_open == true ? intype.load_project : return_to;
            trip_open = false;
        }

        /// <summary>
        /// Replaces the project with the one in ProjectFileName, sheet texture included, and
        /// goes on in the animation editor, or in arrange mode when it has no keys yet.
        /// </summary>
        internal void ReadProject()
        {
            ProjectFile pf;
            using (FileStream stream = new FileStream(ProjectFileName, FileMode.Open, FileAccess.Read))
            {
                pf = (ProjectFile)new XmlSerializer(typeof(ProjectFile)).Deserialize(stream);
            }
            string file_name = ProjectFileName;
            reset_project_variables();
            ClearProject();
            ProjectFileName = file_name;
            image_filename = pf.image_filename;
            sheetTex = LoadTexture(image_filename);
            cnt = pf.cnt;
            for (int i = 0; i < cnt; i++)
            {
                parts[i] = pf.parts[i];
                drawOrder[i] = pf.draw_order[i];
                CalculateModelVertices(i);
            }
            CalculateTransformedParts();
            root_select = pf.root_select;
            SetupBoneSystem();
            total_animations = pf.total_animations;
            for (int s = 0; s < pf.slots.Count; s++)
            {
                ProjectFile.Slot slot = pf.slots[s];
                Key[,] k = null;
                int[,] order = null;
                // A slot without keys stays empty, so reading it makes key 0 from the arrangement.
                if (slot.frames.Count > 0)
                {
                    k = new Key[MAX_CHILDREN, MAX_KEYS];
                    order = new int[MAX_CHILDREN, MAX_KEYS];
                }
                foreach (ProjectFile.Frame frame in slot.frames)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        k[i, frame.frame] = frame.keys[i];
                        order[i, frame.frame] = frame.order[i];
                    }
                }
                key_store.Add(k);
                order_store.Add(order);
                name_store.Add(slot.name);
                loop_store.Add(slot.loop);
                // Bbox names itself from the slot it is made in.
                animation_number = s;
                while (box_anims.Count <= s) { box_anims.Add(new BboxAnim()); }
                foreach (ProjectFile.Box box in slot.boxes)
                {
                    Bbox b = new Bbox();
                    b.name = box.name;
                    b.col = box.col;
                    b.bbox_type_id = box.bbox_type_id;
                    b.bbox_type_name = box.bbox_type_name;
                    for (int n = 0; n < box.key_frames.Count; n++) { b.AddBoxKey(box.key_frames[n], box.key_rects[n]); }
                    // Set after the keys, as adding them moves last_key.
                    b.first_key = box.first_key;
                    b.last_key = box.last_key;
                    box_anims[s].bboxes.Add(b);
                }
            }
            animation_number = 0;
            ReadKeyInfo(0);
            bool has_keys = pf.slots[0].frames.Count > 0;
            // key_count tells the way into the animation editor whether key 0 must be made.
            key_count = has_keys == true ? 1 : 0;
            first_pivot_edit = false;
            inputs1 = false;
            input_action = has_keys == true ? intype.animation_editor : intype.arrange_parts;
        }

        // The remembered folders live in the user's application-data folder, one a line.
        internal static readonly string recent_folders_file = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "MeoMotion", "recent_folders.txt");

        internal void StoreRecentFolders()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(recent_folders_file));
            File.WriteAllLines(recent_folders_file, new string[] { RecentProjectFolder, RecentExportFolder });
        }

        // Called at start; before the first save there is no file and the folders stay empty.
        internal void ReadRecentFolders()
        {
            if (File.Exists(recent_folders_file) == false) { return; }
            string[] lines = File.ReadAllLines(recent_folders_file);
            RecentProjectFolder = lines[0];
            RecentExportFolder = lines[1];
        }
    }
}
