using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class AnimationTests
    {
        const int BAR_Y = 678;

        /// <summary>
        /// The animation editor on key 0 of a body -> arm -> hand skeleton, the way "Animation"
        /// enters it, plus a fourth part linked to nothing. The arm's pivot sits 16 px right of
        /// the screen centre and it is 64 px long.
        /// </summary>
        static TestGame Skeleton()
        {
            TestGame g = new TestGame();
            // Any texture serves as the sheet; the placeholder atlas is big enough.
            g.sheetTex = g.editorTex;
            g.cnt = 4;
            Part(g, 0, new Rectangle(0, 0, 32, 32), new Vector2(16, 16), Vector2.Zero, -1);
            Part(g, 1, new Rectangle(32, 0, 64, 16), new Vector2(0, 8), new Vector2(16, 0), 0);
            Part(g, 2, new Rectangle(96, 0, 32, 32), new Vector2(0, 16), new Vector2(80, 0), 1);
            Part(g, 3, new Rectangle(128, 0, 32, 32), new Vector2(16, 16), new Vector2(-100, 0), -1);
            g.root_select = 0;
            g.inputs1 = false;
            g.input_action = intype.animation_editor;
            g.SetupBoneSystem();
            g.CreateEmptyKeyFrame(0);
            g.CopyToTemp(0);
            g.key_count = 1;
            return g;
        }

        static void Part(TestGame g, int i, Rectangle rect, Vector2 pivot, Vector2 offset, int parent)
        {
            g.parts[i].rect = rect;
            g.parts[i].pivot = pivot;
            g.parts[i].offset = offset;
            g.parts[i].parent = parent;
            g.CalculateModelVertices(i);
        }

        // Scrub to the frame, drag the arm from its middle up by 60 px, and add the key there:
        // the arm turns to point at (44, -60) from its pivot.
        static float KeyArmUp(TestGame g, int frame)
        {
            g.Click(g.keyControl.KeyToX(frame), BAR_Y);
            g.Frame(700, 360, true);
            g.Frame(700, 300, true);
            g.Frame(700, 300);
            g.Click(g.keyControl.add_button.Center.X, BAR_Y);
            return -(float)Math.Atan2(60, 44);
        }

        static void RightDrag(TestGame g, int from, int to, params Keys[] held)
        {
            g.Frame(g.keyControl.KeyToX(from), BAR_Y, false, true, held);
            g.Frame(g.keyControl.KeyToX(to), BAR_Y, false, true, held);
            g.Frame(g.keyControl.KeyToX(to), BAR_Y, false, false, held);
        }

        [Fact]
        public void Keys_interpolate_and_the_hand_follows_the_turned_arm()
        {
            TestGame g = Skeleton();
            float up = KeyArmUp(g, 500);
            Assert.True(g.keys[0, 500].is_active);
            Assert.Equal(up, g.keys[1, 500].rot, 3);

            g.Click(g.keyControl.KeyToX(250), BAR_Y);
            Assert.Equal(up / 2, g.pose[1].rot, 3);
            // The hand sits at the arm's end, turned with the arm, and takes on its rotation.
            Vector2 hand = new Vector2(16, 0) + Game1.Turn(new Vector2(64, 0), up / 2);
            Assert.Equal(hand.X, g.parts[2].final_pivot.X, 2);
            Assert.Equal(hand.Y, g.parts[2].final_pivot.Y, 2);
            Assert.Equal(up / 2, g.parts[2].final_rot, 3);

            // The part linked to nothing is left out: not drawn, so never under the mouse.
            g.Frame(540, 360);
            Assert.Equal(-1, g.hovering_over);
        }

        [Fact]
        public void Set_Parent_keeps_a_part_from_itself_and_Add_Remove_from_a_full_root()
        {
            TestGame g = Skeleton();
            g.HoverClick(90, 10);               // Tools
            g.HoverClick(100, 33);              // Set Parent
            Assert.Equal(intype.set_parent, g.input_action);
            g.HoverClick(112, 36);              // the hand on the sheet, twice
            g.Click(112, 36);
            Assert.Equal(1, g.parts[2].parent);
            Assert.Equal(intype.set_parent, g.input_action);
            g.Press(Keys.Escape);

            g.parts[0].num_children = Game1.MAX_CHILDREN;
            g.HoverClick(40, 588);              // Part Options
            g.HoverClick(30, 528);              // Add/Remove
            Assert.Equal(intype.part_visibility, g.input_action);
            g.HoverClick(144, 36);              // the unlinked part
            Assert.Equal(-1, g.parts[3].parent);
        }

        [Fact]
        public void Keys_are_removed_moved_and_copied_and_each_change_undone()
        {
            TestGame g = Skeleton();
            float up = KeyArmUp(g, 500);

            g.Click(g.keyControl.remove_button.Center.X, BAR_Y);
            Assert.False(g.keys[0, 500].is_active);
            Assert.Equal(0, g.pose[1].rot, 3);
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.True(g.keys[0, 500].is_active);
            Assert.Equal(up, g.pose[1].rot, 3);

            // The pose goes with the moved key.
            RightDrag(g, 500, 700);
            Assert.False(g.keys[0, 500].is_active);
            Assert.True(g.keys[0, 700].is_active);
            Assert.Equal(700, g.keyControl.current_key);
            Assert.Equal(up, g.pose[1].rot, 3);
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.True(g.keys[0, 500].is_active);
            Assert.False(g.keys[0, 700].is_active);

            // Key 0 is never moved away, only copied with Shift.
            RightDrag(g, 0, 300);
            Assert.True(g.keys[0, 0].is_active);
            Assert.False(g.keys[0, 300].is_active);
            RightDrag(g, 0, 300, Keys.LeftShift);
            Assert.True(g.keys[0, 0].is_active);
            Assert.True(g.keys[0, 300].is_active);
        }

        [Fact]
        public void File_Exit_is_cancelled_back_to_the_editor_and_End_scales_children_with_their_parent()
        {
            TestGame g = Skeleton();
            g.HoverClick(30, 10);               // File
            Assert.Equal(intype.file_menu_mode, g.input_action);
            g.HoverClick(100, 135);             // Exit
            Assert.Equal(intype.exit_verify, g.input_action);
            g.HoverClick(640, 400);             // [CANCEL]
            Assert.Equal(intype.animation_editor, g.input_action);

            g.Press(Keys.End);
            Assert.True(g.scale_children);
            // A right drag of one rect width on the root doubles its width, and its children's.
            g.Frame(640, 360);
            g.Frame(640, 360, false, true);
            g.Frame(672, 360, false, true);
            g.Frame(672, 360);
            Assert.Equal(new Vector2(2, 1), g.pose[0].scale);
            Assert.Equal(new Vector2(2, 1), g.pose[1].scale);
            Assert.Equal(new Vector2(2, 1), g.pose[2].scale);
        }

        [Fact]
        public void Each_animation_slot_keeps_its_keys_and_name()
        {
            TestGame g = Skeleton();
            KeyArmUp(g, 500);

            g.Click(363, 624);   // ">"
            Assert.Equal(1, Game1.animation_number);
            Assert.Equal(2, g.total_animations);
            Assert.Equal(2, Game1.box_anims.Count);
            Assert.Equal(1, g.count_active_keys());
            g.Click(420, 624);   // the name
            Assert.Equal(intype.get_animation_name, g.input_action);
            g.Press(Keys.W);
            g.Press(Keys.Enter);
            g.Click(g.keyControl.KeyToX(300), BAR_Y);
            g.Click(g.keyControl.add_button.Center.X, BAR_Y);

            g.Click(203, 624);   // "<"
            Assert.Equal(0, Game1.animation_number);
            Assert.Equal("animation", g.animation_name);
            Assert.True(g.keys[0, 500].is_active);
            Assert.False(g.keys[0, 300].is_active);
            g.Click(363, 624);
            Assert.Equal("animation1w", g.animation_name);
            Assert.True(g.keys[0, 300].is_active);
            Assert.False(g.keys[0, 500].is_active);
        }
    }
}
