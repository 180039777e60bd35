using Microsoft.Xna.Framework;

namespace MeoMotion
{
    /// <summary>
    /// One rectangle of the sprite sheet as arranged in the character's rest pose.
    /// </summary>
    public class Part
    {
        public string name = "";
        // In sheet pixels.
        public Rectangle rect;
        // From the rect's top-left corner.
        public Vector2 pivot;
        // Screen position of the pivot, relative to the screen centre.
        public Vector2 offset;
        public float rot;
        public Vector2 scale = Vector2.One;
        public float alpha = 1;
        public int parent = -1;
        public int[] child_list = new int[Game1.MAX_CHILDREN];
        public int num_children;
        public bool additive;
        public int particle = -1;
        // Where the bone editor was clicked, so a loose bone can be drawn from there.
        public Vector2 temp_point;
        // Corners around the pivot before any transform: top-left, top-right, bottom-right,
        // bottom-left.
        public Vector2 m1, m2, m3, m4;
        // The same corners transformed, relative to the screen centre.
        public Vector2 v1, v2, v3, v4;
        // Results of solving the bones.
        public Vector2 final_pivot;
        public float final_rot;
    }
}
