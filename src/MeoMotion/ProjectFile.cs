using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MeoMotion
{
    /// <summary>
    /// A saved project as XmlSerializer writes it: everything needed to carry on editing.
    /// Public fields only, as XmlSerializer needs.
    /// </summary>
    public class ProjectFile
    {
        public string image_filename;
        public int cnt;
        public int root_select;
        public int total_animations;
        public Part[] parts;
        // The working layer order, which is all the order a project without keys has.
        public int[] draw_order;
        public List<Slot> slots = new List<Slot>();

        public class Slot
        {
            public string name;
            public bool loop;
            // Empty for a slot that was never filled; it is made from the arrangement again.
            public List<Frame> frames = new List<Frame>();
            public List<Box> boxes = new List<Box>();
        }

        // One key frame: every part's key (inactive ones included) and the layer order there.
        public class Frame
        {
            public int frame;
            public Key[] keys;
            public int[] order;
        }

        // One bounding box with its active keys; the key links are rebuilt by AddBoxKey.
        public class Box
        {
            public string name;
            public int first_key, last_key;
            public Color col;
            public int bbox_type_id;
            public string bbox_type_name;
            public List<int> key_frames = new List<int>();
            public List<Rectangle> key_rects = new List<Rectangle>();
        }
    }
}
