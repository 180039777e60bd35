/*
 * Drives the editor through its sprite-sheet workflows as a user would, one simulated TestGame
 * frame at a time. The tests cover loading a PNG with its rectangle TXT, images that fail to load,
 * a sheet with no TXT, moving a pivot, and building a sheet from a folder of images. Test images
 * come from SavePng and Pattern, so any part's pixels can be checked against the formula at their
 * local coordinates. Each test makes its files under a fresh folder from TempFolder, so no two
 * tests share files.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class SheetTests
    {
        // Every pixel differs from its neighbours, so a rectangle copied one pixel off shows.
        static Color Pattern(int x, int y, int seed)
        {
            // The seed goes into the red and blue channels, so images with different seeds differ;
            // for example Pattern(2, 3, 10) is (24, 33, 10, 255).
            return new Color((x * 7 + seed) % 256, (y * 11) % 256, seed, 255);
        }

        static void SavePng(TestGame g, string file, int w, int h, int seed)
        {
            Color[] data = new Color[w * h];
            // Row-major order: with w = 300, index 301 is pixel (1, 1).
            for (int i = 0; i < data.Length; i++) { data[i] = Pattern(i % w, i / w, seed); }
            // This needs the game's GraphicsDevice, so a TestGame must exist before any image is
            // written.
            Texture2D tex = new Texture2D(g.GraphicsDevice, w, h);
            tex.SetData(data);
            using (FileStream s = File.Create(file)) { tex.SaveAsPng(s, w, h); }
        }

        // As the user does it: click the start prompt, pick the file in the dialog.
        static TestGame LoadSheet(string png, string txt)
        {
            TestGame g = new TestGame();
            SavePng(g, png, 300, 200, 0);
            // The rectangles file shares the image's name, so hero.png pairs with hero.txt; a null
            // txt writes no file.
            if (txt != null) { File.WriteAllText(Path.ChangeExtension(png, ".txt"), txt); }
            g.Click(640, 320);
            g.FinishDialog(png);
            return g;
        }

        [Fact]
        public void Loaded_sheet_is_cut_into_parts_from_its_txt()
        {
            TestGame g = LoadSheet(Path.Combine(TestGame.TempFolder(), "hero.png"),
                "head = 0 0 100 80\n\nbody = 120  0 80 120\nlegs = 10 130 280 60\n");

            Assert.Equal(intype.set_pivot_points, g.input_action);
            // The blank line and the doubled space in the text still give three parts, in file
            // order.
            Assert.Equal(3, g.cnt);
            Assert.Equal("body", g.parts[1].name);
            Assert.Equal(new Rectangle(120, 0, 80, 120), g.parts[1].rect);
            // Pivot in the middle; offset puts the part where it sits on the sheet, 20 px down.
            Assert.Equal(new Vector2(40, 60), g.parts[1].pivot);
            // Worked through: (120 - 640, 0 - 360 + 20) = (-520, -340).
            Assert.Equal(new Vector2(120 - 640, 0 - 360 + 20), g.parts[1].offset);
            // Legs are 280 by 60, so the default pivot is half of that.
            Assert.Equal(new Vector2(140, 30), g.parts[2].pivot);
        }

        [Fact]
        public void An_image_that_does_not_load_is_let_go_as_a_sheet_or_a_background()
        {
            string broken = Path.Combine(TestGame.TempFolder(), "broken.png");
            // This is text under a .png name, so decoding fails even though the paired TXT is
            // valid.
            File.WriteAllText(broken, "not an image");
            File.WriteAllText(Path.ChangeExtension(broken, ".txt"), "head = 0 0 10 10\n");
            TestGame g = new TestGame();
            g.Click(640, 320);
            Assert.ThrowsAny<Exception>(() => g.FinishDialog(broken));
            // Opening with FileShare.None throws if the editor still holds the file, so this shows
            // the failed load let it go.
            using (new FileStream(broken, FileMode.Open, FileAccess.Read, FileShare.None)) { }

            // The same check is repeated through Import Background, starting from an editor that
            // already has a sheet loaded.
            g = ArrangeTests.LoadSheet();
            g.HoverClick(90, 10);               // Tools
            g.HoverClick(100, 30);              // Import Background
            Assert.ThrowsAny<Exception>(() => g.FinishDialog(broken));
            using (new FileStream(broken, FileMode.Open, FileAccess.Read, FileShare.None)) { }
        }

        [Fact]
        public void Sheet_without_txt_shows_error_and_editor_stays_usable()
        {
            TestGame g = LoadSheet(Path.Combine(TestGame.TempFolder(), "lonely.png"), null);

            Assert.Equal("Could not find TXT file containing rectangles for sprite-sheet.", g.show_error);
            Assert.Equal(0, g.cnt);
            // A click on the menu bar still opens the file menu, so the failed load left input
            // working.
            g.Click(30, 10);
            Assert.Equal(intype.file_menu_mode, g.input_action);
        }

        [Fact]
        public void Pivot_click_moves_pivot_undo_puts_it_back_and_done_arranges()
        {
            TestGame g = LoadSheet(Path.Combine(TestGame.TempFolder(), "hero.png"), "head = 0 0 100 80\nbody = 120 0 80 120\n");

            // The sheet sits 20 px down, so (130, 40) is sheet point (130, 20), which is (10, 20)
            // inside body's rectangle at (120, 0).
            g.Click(130, 40);
            Assert.Equal(new Vector2(10, 20), g.parts[1].pivot);
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(new Vector2(40, 60), g.parts[1].pivot);

            // Only the press frame: arrange mode's drawing belongs to another area.
            g.Frame(640, 660, true);
            Assert.Equal(intype.arrange_parts, g.input_action);
            // Arranging adds the pivot to the offset: (-520 + 40, -340 + 60) = (-480, -280), using
            // the restored centre pivot and not the undone click.
            Assert.Equal(new Vector2(120 - 640 + 40, 0 - 360 + 20 + 60), g.parts[1].offset);
        }

        // Three images of different sizes in a folder; the made sheet sits beside the folder.
        static TestGame MakeFromFolder(out string folder)
        {
            TestGame g = new TestGame();
            folder = Path.Combine(TestGame.TempFolder(), "pieces");
            Directory.CreateDirectory(folder);
            // The three images have different sizes and seeds (40x90 seed 10, 60x50 seed 20,
            // 120x70 seed 30), so each one's pixels can be told apart.
            SavePng(g, Path.Combine(folder, "arm.png"), 40, 90, 10);
            SavePng(g, Path.Combine(folder, "leg.png"), 60, 50, 20);
            SavePng(g, Path.Combine(folder, "torso.png"), 120, 70, 30);
            return g;
        }

        static void AssertPartHoldsImage(TestGame g, Color[] sheet, int width, string name, int seed)
        {
            Part p = Array.Find(g.parts, q => q.name == name);
            // Every pixel in the part's rectangle must equal Pattern at its position inside the
            // rectangle, which shows the image was copied unscaled to exactly that place.
            for (int y = 0; y < p.rect.Height; y++)
                for (int x = 0; x < p.rect.Width; x++)
                    Assert.Equal(Pattern(x, y, seed), sheet[(p.rect.Y + y) * width + p.rect.X + x]);
        }

        [Fact]
        public void Folder_of_images_becomes_sheet_and_txt_and_loads()
        {
            TestGame g = MakeFromFolder(out string folder);
            // Clicking lower on the start screen begins making a sheet from a folder rather than
            // loading one.
            g.Click(640, 400);
            g.FinishDialog(folder);
            g.Frame(300, 500);

            string png = folder + ".png";
            // The TXT gets one line per image.
            Assert.Equal(3, File.ReadAllLines(folder + ".txt").Length);
            Assert.Equal(intype.set_pivot_points, g.input_action);
            Assert.Equal(3, g.cnt);
            Texture2D sheet = g.LoadTexture(png);
            // Smallest shelf packing: all three on one 90 px shelf, 220 wide.
            Assert.Equal(new Point(220, 90), new Point(sheet.Width, sheet.Height));
            Color[] data = new Color[sheet.Width * sheet.Height];
            sheet.GetData(data);
            AssertPartHoldsImage(g, data, sheet.Width, "leg", 20);
            AssertPartHoldsImage(g, data, sheet.Width, "torso", 30);
        }

        [Fact]
        public void Existing_sheet_is_overwritten_only_after_enter()
        {
            TestGame g = MakeFromFolder(out string folder);
            File.WriteAllText(folder + ".png", "old");
            g.Click(640, 400);
            g.FinishDialog(folder);
            g.Frame(300, 500);

            // At stage 1 the editor is waiting, so the old PNG is untouched and no TXT has been
            // written.
            Assert.Equal(1, g.make_spr_stage);
            Assert.Equal("old", File.ReadAllText(folder + ".png"));
            Assert.False(File.Exists(folder + ".txt"));

            g.Press(Keys.Enter);
            g.Frame(300, 500);
            Assert.Equal(intype.set_pivot_points, g.input_action);
            Assert.Equal(3, g.cnt);
            // A width of 220 shows the packed sheet replaced the old text file.
            Assert.Equal(220, g.LoadTexture(folder + ".png").Width);
        }
    }
}
