using Microsoft.Xna.Framework;

namespace MeoMotion
{
    /// <summary>
    /// A part's pose stored at one frame of the 0-1000 timeline. A struct, so a whole
    /// animation's keys copy with one array clone.
    /// </summary>
    public struct Key
    {
        public bool is_active;
        public Vector2 offset;
        public float rot;
        public Vector2 scale;
        public Vector2 scale_pos;
        public float red, green, blue, alpha;
        public Vector2 o1, o2, o3, o4;
        // The part whose rectangle is drawn instead at this key, -1 for none.
        public int part_swap;
    }
}
