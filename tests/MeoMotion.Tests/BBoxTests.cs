/*
 * Tests bounding boxes in the animation editor: creating a box keyed at two frames, scrubbing
 * between them, renaming it, changing the animation slot while creating it, and deleting box keys.
 * Editor builds a one-part character directly from fields instead of through dialogs. Tools opens
 * the Tools list at a given row, and Drag performs a press, hold, move and release. Boxes are read
 * back from the static Game1.box_anims list, which is indexed by animation slot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class BBoxTests
    {
        // A one-part character in the animation editor.
        static TestGame Editor()
        {
            // Sets up a 64x64 part with its pivot at the centre, then its vertices, bones and an
            // empty key 0, before switching the mode. One frame at (10, 100) with no button runs
            // before any click.
            TestGame g = new TestGame();
            g.sheetTex = new Texture2D(g.GraphicsDevice, 64, 64);
            g.cnt = 1;
            g.parts[0].rect = new Rectangle(0, 0, 64, 64);
            g.parts[0].pivot = new Vector2(32, 32);
            g.CalculateModelVertices(0);
            g.SetupBoneSystem();
            g.CreateEmptyKeyFrame(0);
            g.inputs1 = false;
            g.input_action = intype.animation_editor;
            g.Frame(10, 100);
            return g;
        }

        // Opens the Tools list and clicks its entry in this row (Create BBox 2, Edit BBox 4).
        static void Tools(TestGame g, int row)
        {
            // A row's y is 33 + 22 * row, so Create BBox is at 77 and Edit BBox at 121.
            g.HoverClick(90, 10);
            g.HoverClick(100, 33 + 22 * row);
        }

        static void Drag(TestGame g, int x1, int y1, int x2, int y2)
        {
            g.Frame(x1, y1);
            g.Frame(x1, y1, true);
            g.Frame(x2, y2, true);
            g.Frame(x2, y2);
        }

        [Fact]
        public void A_box_keyed_at_0_and_1000_is_halfway_at_500_and_can_be_renamed()
        {
            TestGame g = Editor();
            Tools(g, 2);
            Assert.Equal(intype.create_bbox, g.input_action);
            // The first drag gives the box its rectangle at key 0. ADD NEXT KEY then asks for a
            // name, typed here as arm.
            Drag(g, 600, 300, 700, 400);
            g.HoverClick(640, 540);                  // ADD NEXT KEY
            g.Press(Keys.A); g.Press(Keys.R); g.Press(Keys.M); g.Press(Keys.Enter);
            Assert.Equal(intype.add_bbox_frame, g.input_action);
            // KeyToX turns a frame into a timeline x. Clicking there at frame 1000 sets where the
            // second rectangle is keyed.
            g.HoverClick(g.keyControl.KeyToX(1000), 678);
            Drag(g, 700, 400, 900, 450);
            g.HoverClick(640, 555);                  // ALL DONE
            Assert.Equal(intype.animation_editor, g.input_action);

            // Scrubbing to frame 500 draws the box between its two keys, and last_drawn_midbox
            // records the rectangle drawn.
            g.HoverClick(g.keyControl.KeyToX(500), 678);
            Assert.Equal(500, g.keyControl.current_key);
            Assert.Equal(new Rectangle(650, 330, 150, 75), g.last_drawn_midbox);

            Tools(g, 4);
            g.HoverClick(60, 452);                   // RENAME
            // Back removes the last letter of arm and L adds one, giving arl. Renaming leaves both
            // keys in place.
            g.Press(Keys.Back); g.Press(Keys.L); g.Press(Keys.Enter);
            Bbox box = Game1.box_anims[0].bboxes[0];
            Assert.Equal("arl", box.name);
            Assert.Equal(intype.edit_bbox, g.input_action);
            Assert.Equal(2, box.active_key_count);
        }

        [Fact]
        public void A_box_being_made_stays_in_the_slot_it_was_started_in()
        {
            TestGame g = Editor();
            Tools(g, 2);
            Drag(g, 600, 300, 700, 400);
            g.HoverClick(640, 540);                  // ADD NEXT KEY
            g.Press(Keys.A); g.Press(Keys.Enter);
            // Stepping to the next slot while the box is still being made does not move it. Both
            // keys land in box_anims[0], and the editor ends on animation 0.
            g.HoverClick(363, 624);                  // ">" of the slot row
            g.HoverClick(g.keyControl.KeyToX(1000), 678);
            Drag(g, 700, 400, 900, 450);
            g.HoverClick(640, 555);                  // ALL DONE

            Assert.Equal(intype.animation_editor, g.input_action);
            Assert.Equal(0, Game1.animation_number);
            Assert.Equal(2, Game1.box_anims[0].bboxes[0].active_key_count);
        }

        [Fact]
        public void Deleting_a_picked_box_key_relinks_the_keys_around_it()
        {
            TestGame g = Editor();
            // Keys at 0, 400 and 1000 are added directly to a box, which is then selected so that
            // Edit BBox opens on it.
            Bbox box = new Bbox();
            box.AddBoxKey(0, new Rectangle(0, 0, 10, 10));
            box.AddBoxKey(400, new Rectangle(400, 0, 10, 10));
            box.AddBoxKey(1000, new Rectangle(1000, 0, 110, 10));
            box.last_key = 1000;
            Game1.box_anims[0].bboxes.Add(box);
            g.selected_bbox = 0;
            g.selected_bbox_anim = 0;
            Tools(g, 4);

            g.HoverClick(g.keyControl.KeyToX(400), 678); // picks key 400, scrubs there
            // Deleting the picked key 400 links keys 0 and 1000 to each other. Frame 400 now lies
            // 0.4 of the way from x 0, width 10 to x 1000, width 110, which gives x 400 and width
            // 10 + 40 = 50.
            g.Press(Keys.Delete);
            Assert.False(box.box_keys[400].active);
            Assert.Equal(1000, box.box_keys[0].next_key);
            Assert.Equal(0, box.box_keys[1000].prev_key);
            Assert.Equal(new Rectangle(400, 0, 50, 10), g.last_drawn_midbox);

            g.HoverClick(g.keyControl.KeyToX(0), 678);
            // Back deletes key 0 as well, so 1000 becomes first_key and its prev_key points to
            // itself.
            g.Press(Keys.Back);
            Assert.Equal(1000, box.first_key);
            Assert.Equal(1000, box.box_keys[1000].prev_key);

            // The last key stays: the Tools list removes whole boxes.
            g.HoverClick(g.keyControl.KeyToX(1000), 678);
            g.Press(Keys.Delete);
            Assert.True(box.box_keys[1000].active);
        }
    }
}
