/*
 * Records undo snapshots for the editor and clears a few UI and background states. Each store
 * method pushes a type code onto a type stack, either stack_edit_type or stack_arrange_type, and
 * pushes the saved data onto matching stacks, so an undo step can tell what to pop. Pose and part
 * snapshots go through the same steps: Push the live object, then overwrite that top slot with its
 * Copy().
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


using System.Xml.Serialization;

namespace MeoMotion {
    public partial class Game1 : Microsoft.Xna.Framework.Game {
        
        /// <summary>
        /// Clears both click flags and sets was_over_click_text, so the current click is treated as
        /// handled.
        /// </summary>
        private void reset_clicks() {
            text.was_over_click_text = true;
            mouseClick = false;
            leftClick = false;
        }
       
        private void StoreZOrders() {
            // Code 2 marks this edit as a z-order change. The values are saved per part, into each
            // part's own stack.
            stack_edit_type.Push(2);
            int ii = 0;
            do {
                stack_z_orders[ii].Push(drawOrder[ii]);
                ii++;
            } while (ii < cnt);

        }
               
        private void StoreOldRGBA() {
            // Code 1 marks a colour edit. Every part's red, green, blue and alpha are saved, one
            // RGBA per part stack.
            stack_edit_type.Push(1);
            int index = 0;

            do {
                RGBA old_rgba = new RGBA(pose[index].red, pose[index].green, pose[index].blue, pose[index].alpha);
                stack_pose_rgba[index].Push(old_rgba);
                index++;
            } while (index < cnt);

            
        }
        private void StoreOldPose (int s) {
            // A negative index means no pose is selected, so nothing is pushed and the undo stacks
            // stay in step.
            if (s < 0) return;
            stack_edit_type.Push(0); //edited pose[]
            stack_edit_index1.Push(s);
            stack_pose.Push(pose[s]);
            int t = stack_pose.count-1;
            // Push reserves the slot, and the top entry is then replaced with the Copy() result
            // rather than the live pose[s].
            stack_pose.items[t] = pose[s].Copy();
        }

        private void StoreOldPoseVerts (int s) {
            if (s < 0) return;
            // The steps match StoreOldPose, but code 100 lets undo tell a vertex edit apart from a
            // plain pose edit.
            stack_edit_type.Push(100); //edited pose[]
            stack_edit_index1.Push(s);
            stack_pose.Push(pose[s]);
            int t = stack_pose.count - 1;
            stack_pose.items[t] = pose[s].Copy();
        }

        private void store_arrange (int type=0) {
            if (hovering_over < 0) return;
            int g = hovering_over;
            stack_arrange_type.Push(type);
            
            // When type is above 0, the whole drawOrder is saved. When type is 0, only a copy of
            // the hovered part is saved. Both cases push the part index.
            if (type > 0) {
                //all z orders were changed ( brought farthest to front or to back)
                stack_parts_int.Push(g);
                int b = 0;
                do {
                    stack_arrange_orders[b].Push(drawOrder[b]);
                    b++;
                } while (b < cnt);
            } else {
                //regular arranging, only store this part
                stack_parts_int.Push(g);
                stack_parts.Push(parts[g]);
                int c = stack_parts.count - 1;
                stack_parts.items[c] = parts[g].Copy();
            }
        }
        
        private void store_arrange_i (int h) {
            if (h < 0) return;
            stack_arrange_type.Push(0); //to know how many to remove later
            stack_parts_int.Push(h);
            stack_parts.Push(parts[h]);
            int c = stack_parts.count - 1;
            stack_parts.items[c] = parts[h].Copy();
        }

        private void store_arrange_i(int h, int h2) {
            if (h < 0 || h2 < 0) return;
            // Each of the two parts gets its own type-10 entry, so popping the type stack twice
            // pairs with the two stored parts.
            stack_arrange_type.Push(10); //to know how many to remove later, != 0 but == 10
            
            {
                stack_parts_int.Push(h);
                stack_parts.Push(parts[h]);
                int c = stack_parts.count - 1;
                stack_parts.items[c] = parts[h].Copy();

                //Seemed easier this way
                stack_arrange_type.Push(10); //to know how many to remove later, != 0 but == 10
                stack_parts_int.Push(h2);
                stack_parts.Push(parts[h2]);
                c = stack_parts.count - 1;
                stack_parts.items[c] = parts[h2].Copy();
            }
        }


        private void reset_store_arrange() {
            // Setting the counts to zero empties the three arrange stacks without freeing their
            // items.
            stack_arrange_type.count = 0;
            stack_parts_int.count = 0;
            stack_parts.count = 0;
        }

        private void remove_background () {
            background_loaded = false;
            // Besides clearing the file name and flag, this resets the offset to zero and the
            // scale to one, so the next background starts untransformed.
            BackgroundFileName = "";
            reset_clicks();
            backPos = Vector2.Zero;
            backScale = Vector2.One;
        }
    }
}
