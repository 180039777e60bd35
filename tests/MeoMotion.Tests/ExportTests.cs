/*
 * Tests the text export and its Combine option. The checks cover the export's lines for parts,
 * keys and boxes; appending to or rewriting a file of the same sheet; packing a second sheet into
 * a combined PNG; and the failures for a missing file, a combined image past 4096 pixels and a
 * base image that will not load. Project loads a one-colour sheet through the open dialog and
 * builds two animations by setting fields and calling the editor's key methods. ExportMenu goes
 * through File > Export and answers the save dialog, and Block cuts a run of lines out of the file
 * for comparison.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// A 60x20 sheet of one colour with two parts, body 40x20 at (0,0) and arm 20x10 at (40,0),
        /// loaded by the dialog that is open, then made a two-animation project: arm linked to body;
        /// animation 0 keys 0 and 400 (body moved 10 right, arm turned, moved, faded, tinted and a
        /// corner dragged) with a box keyed at 0 and 400; animation 1 "walk" keys 0 and 200.
        /// </summary>
        static string Project(TestGame g, string folder, string name, Color col)
        {
            string png = Path.Combine(folder, name + ".png");
            Texture2D t = new Texture2D(g.GraphicsDevice, 60, 20);
            t.SetData(Enumerable.Repeat(col, 60 * 20).ToArray());
            using (FileStream fs = File.Create(png)) { t.SaveAsPng(fs, 60, 20); }
            File.WriteAllText(Path.ChangeExtension(png, ".txt"), "body = 0 0 40 20\narm = 40 0 20 10\n");
            g.FinishDialog(png);
            // Pivot editing is marked done and the arm is parented to the body before
            // SetupBoneSystem builds the skeleton from those parents.
            g.first_pivot_edit = false;
            g.parts[1].parent = 0;
            g.SetupBoneSystem();
            // As entering the animation editor does.
            g.CreateEmptyKeyFrame(0);
            g.CopyToTemp(0);
            // The pose changes below are captured as the key at frame 400.
            g.key_count = 1;
            g.keyControl.current_key = 400;
            g.pose[0].offset.X += 10;
            g.pose[1].rot = 0.5f;
            g.pose[1].offset = new Vector2(3, 4);
            g.pose[1].alpha = 0.5f;
            g.pose[1].red = 0.25f;
            g.pose[1].o1 = new Vector2(2, -1);
            g.CaptureKeyframe();
            Bbox box = new Bbox();
            box.AddBoxKey(0, new Rectangle(5, 6, 30, 40));
            box.AddBoxKey(400, new Rectangle(25, 6, 30, 40));
            Game1.box_anims[0].bboxes.Add(box);
            // StoreKeyInfo(0) saves animation 0 before the slot changes. ReadKeyInfo(1) then loads
            // slot 1, named walk, where rot 1 is captured at frame 200.
            g.StoreKeyInfo(0);
            Game1.animation_number = 1;
            g.total_animations = 2;
            g.ReadKeyInfo(1);
            g.animation_name = "walk";
            g.keyControl.current_key = 200;
            g.pose[0].rot = 1;
            g.CaptureKeyframe();
            return png;
        }

        /// <summary>
        /// File > Export > Export (row 0) or Combine (row 1), then the dialog gives path.
        /// </summary>
        static void ExportMenu(TestGame g, int row, string path)
        {
            // The click at (10, 10) opens File, and the frame at (100, 108) hovers Export so its
            // list shows. Rows are 29 pixels apart from y 110, so Export is at 110 and Combine at
            // 139.
            g.Click(10, 10);
            g.Frame(100, 108);
            g.Click(300, 110 + row * 29);
            g.FinishDialog(path);
        }

        static string[] Block(string[] lines, string first, int count)
        {
            // Takes count lines from the first line equal to first. If first is absent, IndexOf
            // gives -1 and Skip(-1) skips nothing, so the block starts at the top of the file.
            return lines.Skip(Array.IndexOf(lines, first)).Take(count).ToArray();
        }

        [Fact]
        public void Export_writes_the_sheet_its_parts_and_each_key_as_solved()
        {
            TestGame g = new TestGame();
            string folder = TestGame.TempFolder();
            g.Click(640, 320);
            string png = Project(g, folder, "hero", Color.Red);
            string txt = Path.Combine(folder, "hero_anim.txt");
            ExportMenu(g, 0, txt);

            // Each TIME is the frame times 1.25: frame 400 is written as 500, and in the X test
            // frame 600 is written as 750. Only the arm, whose o1 is (2, -1), gets a K_VERT_OFF1
            // line. Box key 400's rectangle at x 25 is written as 15 because the body, which is
            // the root, has moved 10 right by then. The ends of the box key chain point to
            // themselves, so key 0's prev is 0 and key 400's next is 400.
            string[] lines = File.ReadAllLines(txt);
            // The body's local points are its rectangle's corners minus its pivot, from (0 - 20, 0
            // - 10) = (-20, -10) to (40 - 20, 20 - 10) = (20, 10). The key count of 3 covers keys
            // 0 and 400 plus the looping key.
            Assert.Equal(new[] { "SPRITESHEET_FILENAME," + png, "TOTAL_NUM_PARTS,2", "ROOT_INDEX,0", "TOTAL_ANIMATIONS,2",
                "PART_INDEX,0", "PART_NAME,body", "PART_RECTANGLE,0,0,40,20", "LOCAL_POINTS_M1M2M3M4,-20,-10,20,-10,20,10,-20,10",
                "PART_PIVOT,20,10", "PART_PARENT,-1", "PART_INDEX,1", "PART_NAME,arm", "PART_RECTANGLE,40,0,20,10",
                "LOCAL_POINTS_M1M2M3M4,-10,-5,10,-5,10,5,-10,5", "PART_PIVOT,10,5", "PART_PARENT,0",
                "ANIMATION_NAME,animation", "ANIMATION_NUMBER,0", "ANIMATION_KEY_COUNT,3" }, lines.Take(19));
            // Key 1 is frame 400; the arm's position follows the moved body; key 2 loops to key 0.
            Assert.Equal(new[] { "KEY,1", "TIME,500",
                "PART,0", "ORDER,0", "K_SCALE,1,1", "K_ROT,0", "K_POS,-630,-340", "K_ALPHA,1", "K_RGB,1,1,1",
                "PART,1", "ORDER,1", "K_SCALE,1,1", "K_ROT,0.5", "K_POS,-587,-336", "K_ALPHA,0.5", "K_VERT_OFF1,2,-1", "K_RGB,0.25,1,1",
                "KEY,2", "LOOPING", "TIME,1250", "PART,0", "ORDER,0", "K_SCALE,1,1", "K_ROT,0", "K_POS,-640,-340" }, Block(lines, "KEY,1", 25));
            // Box rectangles relative to the root at each box key.
            Assert.Equal(new[] { "BOX_ANIM_INDEX,0", "BOX_INDEX,0", "BOX_NAME,bbox1", "BOX_TYPE,0, (receives hit)", "BOX_FIRST_KEY,0",
                "BOX_LAST_KEY,400", "BOX_KEY_COUNT,2", "B_K_INDEX,0", "B_K_FRAME,0", "B_K_PREV_KEY,0", "B_K_NEXT_KEY,400",
                "B_K_RECT,5,6,30,40", "B_K_INDEX,1", "B_K_FRAME,400", "B_K_PREV_KEY,0", "B_K_NEXT_KEY,400", "B_K_RECT,15,6,30,40",
                "ANIMATION_NAME,walk", "ANIMATION_NUMBER,1", "ANIMATION_KEY_COUNT,3" }, Block(lines, "BOX_ANIM_INDEX,0", 20));
            // END_ANIMATION_DATA closes the file, and the Combine tests below check that it
            // appears only once.
            Assert.Equal("END_ANIMATION_DATA", lines.Last());
            // The editor is where it was: animation 1 at frame 200.
            Assert.Equal(1, Game1.animation_number);
            Assert.Equal(200, g.keyControl.current_key);
            Assert.Equal(1, g.pose[0].rot);
            Assert.Equal(intype.set_pivot_points, g.input_action);
        }

        [Fact]
        public void Combine_into_a_file_of_this_sheet_appends_on_A()
        {
            TestGame g = new TestGame();
            string folder = TestGame.TempFolder();
            g.Click(640, 320);
            Project(g, folder, "hero", Color.Red);
            string txt = Path.Combine(folder, "hero_anim.txt");
            ExportMenu(g, 0, txt);
            // A second export, this time Combine into the file just written for the same sheet,
            // stops at determine_export_type to ask how to join them. A appends.
            ExportMenu(g, 1, txt);
            Assert.Equal(intype.determine_export_type, g.input_action);
            g.Press(Keys.A);

            string[] lines = File.ReadAllLines(txt);
            // Appending doubles the animations to four, numbered on from 0 to 3, while the part
            // list is written only once.
            Assert.Contains("TOTAL_ANIMATIONS,4", lines);
            Assert.Equal(new[] { "animation", "walk", "animation", "walk" },
                lines.Where(l => l.StartsWith("ANIMATION_NAME,")).Select(l => l.Substring(15)));
            Assert.Equal(new[] { "ANIMATION_NUMBER,0", "ANIMATION_NUMBER,1", "ANIMATION_NUMBER,2", "ANIMATION_NUMBER,3" },
                lines.Where(l => l.StartsWith("ANIMATION_NUMBER,")));
            Assert.Equal(2, lines.Count(l => l.StartsWith("PART_INDEX,")));
            Assert.Equal("END_ANIMATION_DATA", lines.Last());
            Assert.Equal(intype.set_pivot_points, g.input_action);
        }

        [Fact]
        public void Combine_on_X_rewrites_the_animations_of_this_sheet()
        {
            TestGame g = new TestGame();
            string folder = TestGame.TempFolder();
            g.Click(640, 320);
            Project(g, folder, "hero", Color.Red);
            string txt = Path.Combine(folder, "hero_anim.txt");
            ExportMenu(g, 0, txt);
            // A key added at frame 600 to animation 1 after the export gives walk a fourth key. X
            // then replaces the file's animations, so the total stays 2 and TIME,750 appears for
            // frame 600.
            g.keyControl.current_key = 600;
            g.CaptureKeyframe();
            ExportMenu(g, 1, txt);
            g.Press(Keys.X);

            string[] lines = File.ReadAllLines(txt);
            Assert.Contains("TOTAL_ANIMATIONS,2", lines);
            Assert.Equal(new[] { "ANIMATION_KEY_COUNT,3", "ANIMATION_KEY_COUNT,4" }, lines.Where(l => l.StartsWith("ANIMATION_KEY_COUNT,")));
            Assert.Contains("TIME,750", lines);
            Assert.Single(lines, "END_ANIMATION_DATA");
            Assert.Equal(600, g.keyControl.current_key);
            Assert.Equal(intype.set_pivot_points, g.input_action);
        }

        [Fact]
        public void Combine_with_another_sheet_packs_both_into_a_combined_png()
        {
            TestGame g = new TestGame();
            string folder = TestGame.TempFolder();
            g.Click(640, 320);
            Project(g, folder, "hero", Color.Red);
            string txt = Path.Combine(folder, "hero_anim.txt");
            // A missing target file is an error with an OK button.
            ExportMenu(g, 1, txt);
            Assert.Equal(intype.no_combine, g.input_action);
            Assert.Equal("The export file trying to combine to doesn't exist.", g.str_report);
            // OK clears the error, and the plain Export then writes hero's file for the combine
            // below.
            g.Click(640, 680);
            ExportMenu(g, 0, txt);
            // File > New, no save, the second sheet.
            g.Click(10, 10);
            g.Click(100, 30);
            // N answers the save question with no.
            g.Press(Keys.N);
            string png = Project(g, folder, "foe", Color.Blue);
            ExportMenu(g, 1, txt);

            // The combined image is written beside the file, named after the second sheet with
            // _combo added.
            string combo = Path.Combine(folder, "foe_combo.png");
            string[] lines = File.ReadAllLines(txt);
            Assert.Equal("COMBO_FILENAME," + combo + ",122,0,4,4,3", lines[0]);
            Assert.Contains("SPRITESHEET_FILENAME," + png, lines);
            // foe's rectangles move right by 61: hero's 60 columns come first and column 60 is
            // left transparent. The combined image is therefore 121 wide, and the pixels checked
            // below are red at 0, clear at 60 and blue from 61 to the last.
            Assert.Equal(new[] { "PART_RECTANGLE,0,0,40,20", "PART_RECTANGLE,40,0,20,10", "PART_RECTANGLE,61,0,40,20", "PART_RECTANGLE,101,0,20,10" },
                lines.Where(l => l.StartsWith("PART_RECTANGLE,")));
            // Each sheet numbers its animations from 0.
            Assert.Equal(new[] { "ANIMATION_NUMBER,0", "ANIMATION_NUMBER,1", "ANIMATION_NUMBER,0", "ANIMATION_NUMBER,1" },
                lines.Where(l => l.StartsWith("ANIMATION_NUMBER,")));
            Color[] c = new Color[121 * 20];
            using (FileStream fs = File.OpenRead(combo)) { Texture2D.FromStream(g.GraphicsDevice, fs).GetData(c); }
            Assert.Equal(new[] { Color.Red, Color.Transparent, Color.Blue, Color.Blue }, new[] { c[0], c[60], c[61], c[121 * 20 - 1] });
        }

        [Fact]
        public void Combine_past_4096_keeps_the_export_file_and_a_base_image_that_does_not_load_is_let_go()
        {
            TestGame g = new TestGame();
            string folder = TestGame.TempFolder();
            g.Click(640, 320);
            Project(g, folder, "hero", Color.Red);
            string txt = Path.Combine(folder, "other_anim.txt");
            string other = "SPRITESHEET_FILENAME," + Path.Combine(folder, "other.png") + "\nTOTAL_NUM_PARTS,1\nROOT_INDEX,0\n" +
                "TOTAL_ANIMATIONS,0\nPART_INDEX,0\nPART_NAME,big\nPART_RECTANGLE,0,0,{0},{1}\nEND_ANIMATION_DATA\n";
            // Fits neither beside nor below the parts in the file; then a combined image whose
            // row is full and whose parts reach down to 4080, where the sheet would go below.
            foreach (string content in new[] { string.Format(other, 4090, 4090),
                "COMBO_FILENAME," + Path.Combine(folder, "combo.png") + ",4050,0,1,0,3\n" + string.Format(other, 4049, 4080) })
            {
                // After each failed combine the file is unchanged, and OK at (640, 680) clears the
                // report before the next case.
                File.WriteAllText(txt, content);
                ExportMenu(g, 1, txt);
                Assert.Equal("Unable to combine images. Ensure images will fit on 4096x4096 max size.", g.str_report);
                Assert.Equal(content, File.ReadAllText(txt));
                g.Click(640, 680);
            }

            // other.png now holds text, so loading the base image fails and the combine throws.
            // Opening the file with FileShare.None afterwards succeeds only if no stream on it was
            // left open.
            File.WriteAllText(Path.Combine(folder, "other.png"), "not an image");
            File.WriteAllText(txt, string.Format(other, 10, 10));
            Assert.ThrowsAny<Exception>(() => ExportMenu(g, 1, txt));
            using (new FileStream(Path.Combine(folder, "other.png"), FileMode.Open, FileAccess.Read, FileShare.None)) { }
        }
    }
}
