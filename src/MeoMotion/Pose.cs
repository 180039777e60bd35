using Microsoft.Xna.Framework;

namespace MeoMotion
{
    /// <summary>
    /// The working pose of one part in the animation editor. The root's offset is absolute;
    /// any other part's offset is a displacement from where its bone puts it.
    /// </summary>
    public class Pose
    {
        public Vector2 offset;
        // Added to the part's arranged rotation.
        public float rot;
        public Vector2 scale = Vector2.One;
        // The scale handed on to child positions when children scale with their parent.
        public Vector2 scale_pos = Vector2.One;
        public float red = 1, green = 1, blue = 1, alpha = 1;
        // Corner offsets for vertex animation, in the order of Part.v1 to v4.
        public Vector2 o1, o2, o3, o4;
    }
}
