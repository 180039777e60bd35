/*
 * Tests saving a project to XML and opening it again, and the Open command's offer to save first.
 * MakeProject loads a two-part sheet, gives each part its own field values and links the arm under
 * the body. It then fills two animations with keys, layer orders and one box each, storing each
 * with StoreKeyInfo. The save test compares the public fields of Part by reflection, plus the
 * stored key, order, name and loop arrays and every box key. A field that save or open drops
 * therefore fails there.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class FilesTests
    {
        /// <summary>
        /// A two-part sheet loaded as a user loads one, then given a skeleton, two animations
        /// and a box in each, set directly as the other areas' editors would leave them.
        /// </summary>
        static TestGame MakeProject(string folder)
        {
            TestGame g = new TestGame();
            string png = Path.Combine(folder, "hero.png");
            using (FileStream s = File.Create(png)) { new Texture2D(g.GraphicsDevice, 64, 32).SaveAsPng(s, 64, 32); }
            File.WriteAllLines(Path.ChangeExtension(png, ".txt"), new[] { "body = 0 0 32 32", "arm = 32 0 32 32" });
            g.Click(640, 320);
            g.FinishDialog(png);
            g.first_pivot_edit = false;
            for (int i = 0; i < g.cnt; i++)
            {
                Part p = g.parts[i];
                // The values depend on i, so parts swapped on the way back show up in the
                // comparison. Vertices are worked out again from the new pivot.
                p.pivot = new Vector2(3 + i, 4); p.offset = new Vector2(-20 * i, 7); p.rot = 0.5f + i;
                p.scale = new Vector2(1.5f, 2 + i); p.alpha = 0.25f; p.additive = i == 1;
                p.particle = i == 1 ? 2 : -1; p.temp_point = new Vector2(9, i);
                g.CalculateModelVertices(i);
            }
            g.parts[1].parent = 0;
            g.root_select = 0;
            g.SetupBoneSystem();
            // Animation 1 is built first so that animation 0 is left in the live fields, which the
            // Open test reads back as walk0.
            for (int s = 1; s >= 0; s--)
            {
                // Each animation gets fresh arrays so that the second one does not keep the first
                // one's keys.
                g.keys = new Key[Game1.MAX_CHILDREN, Game1.MAX_KEYS];
                g.DrawOrder = new int[Game1.MAX_CHILDREN, Game1.MAX_KEYS];
                foreach (int f in new[] { 0, 250 + s })
                {
                    for (int i = 0; i < g.cnt; i++)
                    {
                        // v mixes frame, part and animation: part 1 at frame 251 in animation 1
                        // gets 251 + 1 + 0.5 = 252.5.
                        float v = f + i + s * 0.5f;
                        g.keys[i, f] = new Key { is_active = true, offset = new Vector2(v, 1), rot = v, scale = new Vector2(2, v),
                            scale_pos = new Vector2(v, 3), red = 0.1f, green = 0.2f, blue = 0.3f, alpha = 0.4f,
                            o1 = new Vector2(v, 5), o2 = new Vector2(6, v), o3 = new Vector2(v, 7), o4 = new Vector2(8, v), part_swap = 1 - i };
                        g.DrawOrder[i, f] = 1 - i;
                    }
                }
                g.animation_name = "walk" + s;
                g.loop = s == 0;
                Game1.animation_number = s;
                // box_anims is static and is grown until slot s exists.
                while (Game1.box_anims.Count <= s) { Game1.box_anims.Add(new BboxAnim()); }
                Bbox b = new Bbox();
                b.name = "fist" + s; b.col = new Color(10, 20, 30 + s, 40); b.bbox_type_id = 2 + s; b.bbox_type_name = " (gives hit)";
                b.AddBoxKey(10 + s, new Rectangle(1, 2, 3, 4)); b.AddBoxKey(300, new Rectangle(5, 6, 7, 8 + s));
                b.first_key = 10 + s;
                Game1.box_anims[s].bboxes.Add(b);
                g.StoreKeyInfo(s);
            }
            g.total_animations = 2;
            return g;
        }

        [Fact]
        public void Save_then_open_in_a_new_editor_gives_back_every_saved_field()
        {
            string file = Path.Combine(TestGame.TempFolder(), "hero.xml");
            TestGame a = MakeProject(Path.GetDirectoryName(file));
            // With a file name already set, Ctrl+S writes the file without any dialog.
            a.ProjectFileName = file;
            a.Press(Keys.LeftControl, Keys.S);
            // Game1.box_anims is static and shared with the editor that opens the file, so the
            // saved boxes are kept in a copy of the list first.
            List<BboxAnim> boxes = new List<BboxAnim>(Game1.box_anims);

            TestGame b = new TestGame();
            b.Press(Keys.LeftControl, Keys.O);
            b.FinishDialog(file);

            // Opening lands in the animation editor with pivot editing already done.
            Assert.Equal(intype.animation_editor, b.input_action);
            Assert.False(b.first_pivot_edit);
            Assert.False(b.inputs1);
            Assert.Equal(64, b.sheetTex.Width);
            Assert.Equal(a.image_filename, b.image_filename);
            Assert.Equal(a.cnt, b.cnt);
            Assert.Equal(a.root_select, b.root_select);
            Assert.Equal(2, b.total_animations);
            for (int i = 0; i < a.cnt; i++)
            {
                foreach (FieldInfo f in typeof(Part).GetFields())
                {
                    // Solver results, worked out again from the saved fields.
                    if (f.Name.StartsWith("final_") == true || f.Name.Length == 2 && f.Name[0] == 'v') { continue; }
                    Assert.Equal(f.GetValue(a.parts[i]), f.GetValue(b.parts[i]));
                }
            }
            for (int s = 0; s < 2; s++)
            {
                Assert.Equal(a.key_store[s], b.key_store[s]);
                Assert.Equal(a.order_store[s], b.order_store[s]);
                Assert.Equal(a.name_store[s], b.name_store[s]);
                Assert.Equal(a.loop_store[s], b.loop_store[s]);
                Bbox x = boxes[s].bboxes[0], y = Game1.box_anims[s].bboxes[0];
                Assert.Single(Game1.box_anims[s].bboxes);
                Assert.Equal((x.name, x.col, x.bbox_type_id, x.bbox_type_name, x.first_key, x.last_key, x.active_key_count),
                    (y.name, y.col, y.bbox_type_id, y.bbox_type_name, y.first_key, y.last_key, y.active_key_count));
                // Box keys are compared at every frame from 0 to 1000, whether active or not.
                for (int k = 0; k <= 1000; k++)
                {
                    Assert.Equal((x.box_keys[k].active, x.box_keys[k].rec, x.box_keys[k].next_key, x.box_keys[k].prev_key),
                        (y.box_keys[k].active, y.box_keys[k].rec, y.box_keys[k].next_key, y.box_keys[k].prev_key));
                }
            }
            Assert.Equal(a.keys, b.keys);
        }

        [Fact]
        public void Open_answered_Y_saves_the_project_first_then_opens()
        {
            string file = Path.Combine(TestGame.TempFolder(), "hero.xml");
            TestGame g = MakeProject(Path.GetDirectoryName(file));
            // Never saved, as a loaded sheet leaves it (FinishDialog gave it the sheet's path).
            g.ProjectFileName = "";
            g.Press(Keys.LeftControl, Keys.O);
            Assert.Equal(intype.open_project, g.input_action);

            // Never saved: Y opens Save As alone; the Open dialog follows once the file is written.
            g.Press(Keys.Y);
            Assert.Equal(intype.wait_for_filename_save, g.input_action);
            g.FinishDialog(file);
            Assert.True(File.Exists(file));
            // One more frame lets the pending Open go ahead after the save.
            g.Frame(0, 600);
            Assert.Equal(intype.wait_for_filename_open, g.input_action);
            g.FinishDialog(file);

            // The opened project shows animation 0, walk0, with part 0's rot at 0.5 as MakeProject
            // set it.
            Assert.Equal(intype.animation_editor, g.input_action);
            Assert.Equal("walk0", g.animation_name);
            Assert.Equal(0.5f, g.parts[0].rot);
        }
    }
}
