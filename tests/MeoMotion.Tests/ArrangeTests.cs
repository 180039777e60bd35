/*
 * Drives the part-arranging screen with simulated mouse frames and key presses on a TestGame, then
 * checks part offsets, rotation, scale, layer order, group moves and the background image.
 * LoadSheet is also used by the bones tests. It writes a 240x160 one-colour PNG and a same-named
 * .txt of four part rectangles, then clicks through loading so each test starts in arrange_parts.
 * Each test reads the game's fields right after the frames that should change them. Ctrl+Z steps
 * are checked in the reverse order of the changes they take back.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class ArrangeTests
    {
        // Screen pivots after loading: body (50, 95), arm (140, 70), hand (195, 35), leg (225, 50).
        internal static TestGame LoadSheet()
        {
            TestGame g = new TestGame();
            string png = Path.Combine(TestGame.TempFolder(), "hero.png");
            Texture2D tex = new Texture2D(g.GraphicsDevice, 240, 160);
            Color[] data = new Color[240 * 160];
            for (int i = 0; i < data.Length; i++) { data[i] = Color.CornflowerBlue; }
            tex.SetData(data);
            using (FileStream f = File.Create(png)) { tex.SaveAsPng(f, 240, 160); }
            // The .txt beside the PNG shares its base name and gives each part's x, y, width and
            // height on the sheet; the four rectangles sit side by side along the top edge.
            File.WriteAllText(Path.ChangeExtension(png, ".txt"),
                "body = 0 0 100 150\narm = 120 0 40 100\nhand = 180 0 30 30\nleg = 215 0 20 60\n");
            // The click at (640, 320) opens the file dialog that FinishDialog answers with the
            // PNG; the click at (640, 660) then moves on to arranging, as the assertion checks.
            g.Click(640, 320);
            g.FinishDialog(png);
            g.Click(640, 660);
            Assert.Equal(intype.arrange_parts, g.input_action);
            return g;
        }

        /// <summary>
        /// Ctrl+Z pressed together; in the checks below it steps back one change at a time.
        /// </summary>
        static void Undo(TestGame g)
        {
            g.Press(Keys.LeftControl, Keys.Z);
        }

        [Fact]
        public void Drag_rotate_scale_and_layer_a_part_then_undo_each_step()
        {
            TestGame g = LoadSheet();
            Vector2 start = g.parts[0].offset;
            // A press over the body's pivot (50, 95), held while moving to (300, 300) and then
            // released, grows the body's offset by (300 - 50, 300 - 95) = (250, 205).
            g.Frame(50, 95);
            g.Frame(50, 95, true);
            g.Frame(300, 300, true);
            g.Frame(300, 300);
            Assert.Equal(start + new Vector2(250, 205), g.parts[0].offset);
            // The period key turns the body, whose pivot is now under the mouse at (300, 300), by
            // 0.1.
            g.Press(Keys.OemPeriod);
            Assert.Equal(0.1f, g.parts[0].rot, 4);
            // The same kind of drag with the other button flag scales instead: 40 pixels to the
            // right takes scale X from 1 to 1.4, and with no vertical move Y stays 1.
            g.Frame(300, 300, false, true);
            g.Frame(340, 300, false, true);
            g.Frame(340, 300);
            Assert.Equal(new Vector2(1.4f, 1), g.parts[0].scale);
            // Up moves the body one slot later in the draw order, so it swaps places with the arm.
            g.Press(Keys.Up);
            Assert.Equal(new[] { 1, 0, 2, 3 }, g.drawOrder[..4]);

            // Four undos in reverse order (layer, scale, rotation, then the drag) each restore
            // only their own change.
            Undo(g);
            Assert.Equal(new[] { 0, 1, 2, 3 }, g.drawOrder[..4]);
            Undo(g);
            Assert.Equal(Vector2.One, g.parts[0].scale);
            Undo(g);
            Assert.Equal(0, g.parts[0].rot);
            Undo(g);
            Assert.Equal(start, g.parts[0].offset);
        }

        [Fact]
        public void Ctrl_box_picks_a_group_that_moves_together_cancels_and_drops()
        {
            TestGame g = LoadSheet();
            Vector2 body = g.parts[0].offset, arm = g.parts[1].offset, hand = g.parts[2].offset;
            // A box dragged with Ctrl held from (10, 25) to (170, 200) takes in the body pivot
            // (50, 95) and the arm pivot (140, 70). It does not reach the hand (195, 35) or the
            // leg (225, 50), so selection_group is {0, 1}.
            g.Frame(10, 25, true, false, Keys.LeftControl);
            g.Frame(170, 200, true, false, Keys.LeftControl);
            g.Frame(170, 200, false, false, Keys.LeftControl);
            Assert.Equal(new[] { 0, 1 }, g.selection_group);

            // A Ctrl-press inside the group picks it up as arrange_group. The drag to (150, 120)
            // moves both members by (50, 20) and leaves the hand where it was.
            g.Frame(100, 100, true, false, Keys.LeftControl);
            Assert.Equal(intype.arrange_group, g.input_action);
            g.Frame(150, 120, true);
            g.Frame(150, 120);
            Assert.Equal(body + new Vector2(50, 20), g.parts[0].offset);
            Assert.Equal(arm + new Vector2(50, 20), g.parts[1].offset);
            Assert.Equal(hand, g.parts[2].offset);
            // The other button flag cancels the group move: both offsets return and the mode goes
            // back to arrange_parts.
            g.Frame(150, 120, false, true);
            Assert.Equal(intype.arrange_parts, g.input_action);
            Assert.Equal(body, g.parts[0].offset);
            Assert.Equal(arm, g.parts[1].offset);

            // The group is picked up again at (100, 100), and a click at (130, 100) drops it 30 to
            // the right. Two undos then bring body and arm back.
            g.Frame(10, 25, true, false, Keys.LeftControl);
            g.Frame(170, 200, true, false, Keys.LeftControl);
            g.Frame(170, 200, false, false, Keys.LeftControl);
            g.Frame(100, 100, true, false, Keys.LeftControl);
            g.HoverClick(130, 100);
            Assert.Equal(intype.arrange_parts, g.input_action);
            Assert.Equal(body + new Vector2(30, 0), g.parts[0].offset);
            Undo(g);
            Undo(g);
            Assert.Equal(body, g.parts[0].offset);
            Assert.Equal(arm, g.parts[1].offset);
        }

        [Fact]
        public void Background_is_imported_moved_resized_and_removed_on_leaving_for_animation()
        {
            TestGame g = LoadSheet();
            g.HoverClick(90, 10);               // Tools
            g.HoverClick(100, 30);              // Import Background
            g.FinishDialog(g.image_filename);
            Assert.Equal(intype.position_background, g.input_action);
            // A drag from (400, 300) to (450, 320) places the background at (50, 20), the distance
            // dragged.
            g.Frame(400, 300, true);
            g.Frame(450, 320, true);
            g.Frame(450, 320);
            // Ctrl+B switches from placing to resizing. The drag with the other flag covers (100,
            // 50) and gives scale (2, 1.5), so each pixel adds 0.01.
            g.Press(Keys.LeftControl, Keys.B);
            Assert.Equal(intype.resize_background, g.input_action);
            g.Frame(400, 300, false, true);
            g.Frame(500, 350, false, true);
            g.Frame(500, 350);
            g.HoverClick(640, 680);             // DONE
            Assert.Equal(intype.arrange_parts, g.input_action);
            Assert.True(g.background_loaded);
            Assert.Equal(new Vector2(50, 20), g.backPos);
            Assert.Equal(new Vector2(2, 1.5f), g.backScale);

            // Leaving for the animation editor drops the background imported while arranging and
            // zeroes its position.
            g.HoverClick(1060, 628);            // Animation
            Assert.Equal(intype.animation_editor, g.input_action);
            Assert.False(g.background_loaded);
            Assert.Equal(Vector2.Zero, g.backPos);

            // Imported in the animation editor, it stays for the part editor, whose parts are
            // drawn (the arm found under the mouse) while Shift+B moves it.
            g.HoverClick(90, 10);               // Tools
            g.HoverClick(100, 55);              // Import Background
            g.FinishDialog(g.image_filename);
            g.Click(640, 680);                  // DONE
            g.HoverClick(1040, 558);            // Move Parts
            Assert.Equal(intype.arrange_parts, g.input_action);
            // Shift+B in arrange_parts goes straight to positioning the background.
            g.Press(Keys.LeftShift, Keys.B);
            Assert.Equal(intype.position_background, g.input_action);
            g.Frame(140, 70);
            Assert.Equal(1, g.hovering_over);
        }

        [Fact]
        public void Layer_keys_step_send_to_front_and_back_and_undo_on_key_0()
        {
            TestGame g = LoadSheet();
            // With the mouse over the hand's pivot, the layer keys act on part 2.
            g.Frame(195, 35);
            // Up moves it one slot later. It is then in the last slot, so the second Up changes
            // nothing.
            g.Press(Keys.Up);
            Assert.Equal(new[] { 0, 1, 3, 2 }, g.drawOrder[..4]);
            g.Press(Keys.Up);
            Assert.Equal(new[] { 0, 1, 3, 2 }, g.drawOrder[..4]);
            // Shift+Down sends it to slot 0, and Shift+Up sends it to the last slot.
            g.Press(Keys.LeftShift, Keys.Down);
            Assert.Equal(new[] { 2, 0, 1, 3 }, g.drawOrder[..4]);
            g.Press(Keys.LeftShift, Keys.Up);
            Assert.Equal(new[] { 0, 1, 3, 2 }, g.drawOrder[..4]);
            // Here the working drawOrder and key 0's column of DrawOrder agree slot for slot.
            for (int slot = 0; slot < 4; slot++) { Assert.Equal(g.drawOrder[slot], g.DrawOrder[slot, 0]); }

            // The first undo takes back Shift+Up. After three more, both the order and key 0's
            // column are back to the start.
            Undo(g);
            Assert.Equal(new[] { 2, 0, 1, 3 }, g.drawOrder[..4]);
            Undo(g);
            Undo(g);
            Undo(g);
            Assert.Equal(new[] { 0, 1, 2, 3 }, g.drawOrder[..4]);
            Assert.Equal(2, g.DrawOrder[2, 0]);
        }
    }
}
