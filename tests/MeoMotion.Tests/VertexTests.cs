using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class VertexTests
    {
        /// <summary>
        /// A loaded project as the sheet, pivot and bone editors leave it: a 64 x 64 sheet of
        /// three 32 px parts (root 0 at the screen centre, 1 to its right, 2 below), in the
        /// animation editor at key 0.
        /// </summary>
        internal static TestGame Project()
        {
            TestGame g = new TestGame();
            Color[] px = new Color[64 * 64];
            for (int i = 0; i < px.Length; i++) { px[i] = new Color(i % 64 * 4, i / 64 * 4, 128); }
            g.sheetTex = new Texture2D(g.GraphicsDevice, 64, 64);
            g.sheetTex.SetData(px);
            g.cnt = 3;
            Rectangle[] rect = { new Rectangle(0, 0, 32, 32), new Rectangle(32, 0, 32, 32), new Rectangle(0, 32, 32, 32) };
            Vector2[] off = { Vector2.Zero, new Vector2(40, 0), new Vector2(0, 40) };
            for (int i = 0; i < 3; i++)
            {
                g.parts[i].rect = rect[i];
                g.parts[i].pivot = new Vector2(16, 16);
                g.parts[i].offset = off[i];
                g.parts[i].parent = i == 0 ? -1 : 0;
                g.CalculateModelVertices(i);
            }
            g.root_select = 0;
            g.inputs1 = false;
            g.first_pivot_edit = false;
            g.SetupBoneSystem();
            g.CreateEmptyKeyFrame(0);
            g.CopyToTemp(0);
            g.key_count = 1;
            g.input_action = intype.animation_editor;
            return g;
        }

        [Fact]
        public void A_corner_drag_is_undone_and_keyed()
        {
            TestGame g = Project();
            g.Frame(680, 360);
            g.Press(Keys.LeftAlt, Keys.V);
            Assert.Equal(intype.vertex_animation, g.input_action);
            // Part 1's top-left corner sits at (664, 344).
            Drag(g, 664, 344, 684, 334);
            Assert.Equal(new Vector2(20, -10), g.pose[1].o1);
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(Vector2.Zero, g.pose[1].o1);

            Drag(g, 664, 344, 670, 350);
            g.Click(40, 170);   // DONE
            Assert.Equal(intype.animation_editor, g.input_action);
            g.Click(68, 678);   // add key
            Assert.Equal(new Vector2(6, 6), g.keys[1, 0].o1);
            Assert.Equal(new Vector2(6, 6), g.parts[1].v1 - g.parts[1].final_pivot - new Vector2(-16, -16));
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(Vector2.Zero, g.keys[1, 0].o1);
            Assert.Equal(Vector2.Zero, g.pose[1].o1);
        }

        [Fact]
        public void Part_swap_is_kept_in_the_key_and_the_same_part_twice_clears_it()
        {
            TestGame g = Project();
            g.Click(20, 590);   // Part Options
            Swap(g, 2);
            Assert.Equal(2, g.keys[1, 0].part_swap);
            Assert.Equal(-1, g.keys[0, 0].part_swap);

            // At a frame without a key the swap makes one from the working pose.
            g.Click(640, 678);
            Swap(g, 0);
            Assert.True(g.keys[2, 500].is_active);
            Assert.Equal(0, g.keys[1, 500].part_swap);
            Assert.Equal(2, g.keys[1, 0].part_swap);
            Swap(g, 1);
            Assert.Equal(-1, g.keys[1, 500].part_swap);
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(0, g.keys[1, 500].part_swap);
        }

        [Fact]
        public void Colour_goes_to_one_part_or_to_all_and_is_undone()
        {
            TestGame g = Project();
            g.Click(20, 590);   // Part Options
            g.Click(20, 500);   // Colors
            g.Click(48, 36);    // part 1 on the sheet
            Assert.Equal(intype.choose_color, g.input_action);
            g.Click(980, 108);  // green to 0
            g.Click(640, 590);  // DONE
            Assert.Equal(0, g.pose[1].green);
            Assert.Equal(1, g.pose[0].green);
            g.Click(68, 678);   // add key
            Assert.Equal(0, g.keys[1, 0].green);

            g.Click(20, 500);
            g.Press(Keys.LeftControl, Keys.A);
            g.Click(1108, 180);  // alpha to the middle
            g.Click(640, 590);
            Assert.Equal(0.5f, g.pose[0].alpha, 2);
            Assert.Equal(0.5f, g.pose[2].alpha, 2);
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(1, g.pose[2].alpha);
            Assert.Equal(0, g.pose[1].green);
        }

        // Press at a corner, move, let go.
        internal static void Drag(TestGame g, int x1, int y1, int x2, int y2)
        {
            g.Frame(x1, y1);
            g.Frame(x1, y1, true);
            g.Frame(x2, y2, true);
            g.Frame(x2, y2);
        }

        // Part Swap (Part Options open), part 1 on the character, then part idx on the sheet.
        internal static void Swap(TestGame g, int idx)
        {
            g.Click(20, 590);
            g.HoverClick(680, 360);
            Assert.Equal(intype.swap_parts2, g.input_action);
            g.Click(16 + 32 * (idx % 2), 36 + 32 * (idx / 2));
            Assert.Equal(intype.animation_editor, g.input_action);
        }
    }
}
