/*
 * Tests copying one key's values into another key, and blending the keys between two keys, for
 * chosen parts only and with pose or colour alone. AddKey writes a key at frame f for every part,
 * copied from key 0 but with a new rot and red and a reversed layer order, so each check can tell
 * where a value came from. Timeline clicks are one pixel per frame from x 140, so frame 600 is at
 * 740 and frame 1000 at 1140.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class CopyBlendTests
    {
        // Every part keyed at frame f as at key 0 but for rotation and red, the layer order
        // reversed.
        static void AddKey(TestGame g, int f, float rot, float red)
        {
            for (int i = 0; i < g.cnt; i++)
            {
                g.keys[i, f] = g.keys[i, 0];
                g.keys[i, f].rot = rot;
                g.keys[i, f].red = red;
                // Part i gets cnt - 1 - i, so with the three parts used here part 0 gets 2 and
                // part 2 gets 0.
                g.DrawOrder[i, f] = g.cnt - 1 - i;
            }
        }

        [Fact]
        public void Copy_writes_the_chosen_parts_pose_or_colour_into_another_key()
        {
            TestGame g = VertexTests.Project();
            AddKey(g, 600, 1, 0.5f);
            g.Press(Keys.LeftControl, Keys.C);
            // The Ctrl-click adds part 0 to the choice. The plain click on part 1 adds it and ends
            // the choice, copying from key 0.
            g.Click(16, 36, Keys.LeftControl);  // part 0 on the sheet
            g.Click(48, 36);                    // part 1, and copy
            g.Click(740, 678);                  // frame 600 on the timeline
            // Pasting at frame 600 gives parts 0 and 1 key 0's rotation and colour. Part 2 was not
            // chosen, so it keeps rot 1.
            g.Press(Keys.LeftControl, Keys.V);
            Assert.Equal(0, g.keys[0, 600].rot);
            Assert.Equal(1, g.keys[1, 600].red);
            Assert.Equal(0, g.pose[1].rot);
            Assert.Equal(1, g.keys[2, 600].rot);
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(1, g.keys[0, 600].rot);

            g.Click(140, 678);
            g.Press(Keys.LeftControl, Keys.C);
            // With COLOR only, the paste below changes part 2's red but not its rot. Part 1 is no
            // longer chosen and keeps red 0.5.
            g.Click(640, 690);                  // COLOR only
            g.Frame(16, 68);                    // the mouse leaves the line for part 2
            g.Click(16, 68);
            g.Click(740, 678);
            g.Press(Keys.LeftControl, Keys.V);
            Assert.Equal(1, g.keys[2, 600].red);
            Assert.Equal(1, g.keys[2, 600].rot);
            Assert.Equal(0.5f, g.keys[1, 600].red);
        }

        [Fact]
        public void Blend_sets_the_keys_between_for_the_chosen_parts_only()
        {
            TestGame g = VertexTests.Project();
            AddKey(g, 500, 5, 1);
            AddKey(g, 1000, 1, 0);
            g.Press(Keys.LeftControl, Keys.K);
            g.Click(16, 36, Keys.LeftControl);
            g.Click(48, 36);
            // Once the parts are chosen, the mode waits for the start key (key_blend2) and then
            // for the end key (key_blend3).
            Assert.Equal(intype.key_blend2, g.input_action);
            g.Click(140, 678);                  // START key 0
            Assert.Equal(intype.key_blend3, g.input_action);
            // The end click fills frame 500 halfway between keys 0 and 1000: part 0's rot is (0 +
            // 1) / 2 = 0.5 and part 1's red is (1 + 0) / 2 = 0.5. Part 2 keeps rot 5, and the
            // layer order is untouched.
            g.Click(1140, 678);                 // to key 1000
            Assert.Equal(0.5f, g.keys[0, 500].rot);
            Assert.Equal(0.5f, g.keys[1, 500].red);
            Assert.Equal(5, g.keys[2, 500].rot);
            Assert.Equal(2, g.DrawOrder[0, 500]);
            g.Click(640, 580);                  // DONE

            g.Press(Keys.LeftControl, Keys.K);
            g.Click(640, 690);                  // COLOR only
            g.HoverClick(16, 68);
            g.Click(140, 678);
            g.Click(1140, 678);
            // With COLOR only on part 2, its red is halved and its rot stays 5.
            Assert.Equal(0.5f, g.keys[2, 500].red);
            Assert.Equal(5, g.keys[2, 500].rot);
            g.Click(640, 580);

            // Holding O copies key 0's layer order to the keys after it instead.
            g.Press(Keys.LeftControl, Keys.K);
            g.Click(16, 68);
            g.Click(140, 678, Keys.O);
            g.Click(1140, 678, Keys.O);
            // DrawOrder[0, 500] and DrawOrder[0, 1000] become 0, key 0's value, while part 2's rot
            // at frame 500 stays 5.
            Assert.Equal(0, g.DrawOrder[0, 500]);
            Assert.Equal(0, g.DrawOrder[0, 1000]);
            Assert.Equal(5, g.keys[2, 500].rot);
        }
    }
}
