/*
 * Checks the bones editor and the connection map on the four-part sheet from
 * ArrangeTests.LoadSheet, clicking parts at their screen pivots to link parents and children.
 * Children returns the used part of a part's child_list, up to num_children, so both order and
 * count are compared.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeoMotion.Tests
{
    public class BonesTests
    {
        static int[] Children(TestGame g, int part)
        {
            return g.parts[part].child_list[..g.parts[part].num_children];
        }

        [Fact]
        public void Clicks_build_root_chain_and_branch_and_delete_undoes()
        {
            TestGame g = ArrangeTests.LoadSheet();
            g.Click(1030, 660);
            Assert.Equal(intype.edit_bones, g.input_action);
            // Clicking body, arm and hand builds a chain from the root. The click at (600, 500),
            // away from every pivot, ends the chain, and clicking body then leg adds a branch.
            g.HoverClick(50, 95);
            g.HoverClick(140, 70);
            g.HoverClick(195, 35);
            g.Click(600, 500);
            g.HoverClick(50, 95);
            g.HoverClick(225, 50);
            Assert.Equal(0, g.root_select);
            Assert.Equal(new[] { -1, 0, 1, 0 }, new[] { g.parts[0].parent, g.parts[1].parent, g.parts[2].parent, g.parts[3].parent });
            Assert.Equal(new[] { 1, 3 }, Children(g, 0));

            g.Frame(140, 70);
            // Delete over the arm cuts it from the body but keeps the hand under the arm.
            g.Press(Keys.Delete);
            Assert.Equal(-1, g.parts[1].parent);
            Assert.Equal(new[] { 3 }, Children(g, 0));
            Assert.Equal(new[] { 2 }, Children(g, 1));

            // Undo puts the arm back in its old place in the body's list, before the leg.
            g.Press(Keys.LeftControl, Keys.Z);
            Assert.Equal(0, g.parts[1].parent);
            Assert.Equal(new[] { 1, 3 }, Children(g, 0));
        }

        [Fact]
        public void Connection_map_links_set_up_bones_from_the_root_and_leave_out_an_unlinked_part()
        {
            TestGame g = ArrangeTests.LoadSheet();
            g.Click(1030, 660);
            // The click at (40, 590) opens the connection map from the bones editor. Links are
            // clicked the same way, and Escape applies them.
            g.Click(40, 590);
            Assert.Equal(intype.connection_mapper, g.input_action);
            g.HoverClick(50, 95);
            g.HoverClick(140, 70);
            g.Click(600, 500);
            g.HoverClick(50, 95);
            g.HoverClick(195, 35);
            g.Press(Keys.Escape);

            Assert.Equal(intype.edit_bones, g.input_action);
            // bone_order follows the links from the root. The leg was never linked, so it gets no
            // parent and no children.
            Assert.Equal(new[] { 0, 1, 2 }, g.bone_order);
            Assert.Equal(new[] { 1, 2 }, Children(g, 0));
            Assert.Equal(0, g.parts[3].num_children);
            Assert.Equal(-1, g.parts[3].parent);
        }

        [Fact]
        public void A_full_child_list_takes_no_more_children_in_the_bones_editor_or_the_connection_map()
        {
            TestGame g = ArrangeTests.LoadSheet();
            g.Click(1030, 660);
            g.HoverClick(50, 95);
            // The body's child count is forced to the limit before the arm is clicked, and the
            // count stays at MAX_CHILDREN in both editors.
            g.parts[0].num_children = Game1.MAX_CHILDREN;
            g.HoverClick(140, 70);
            Assert.Equal(0, g.parts[1].parent);
            Assert.Equal(Game1.MAX_CHILDREN, g.parts[0].num_children);

            g.Click(600, 500);
            g.Click(40, 590);
            Assert.Equal(intype.connection_mapper, g.input_action);
            g.HoverClick(50, 95);
            g.HoverClick(195, 35);
            Assert.Equal(0, g.parts[2].parent);
            Assert.Equal(Game1.MAX_CHILDREN, g.parts[0].num_children);
        }
    }
}
