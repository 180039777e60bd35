namespace MeoMotion
{
    /// <summary>
    /// One part's colour and alpha (0 to 1 each), kept on the undo stack by colour edits.
    /// </summary>
    public struct RGBA
    {
        public float r, g, b, a;

        public RGBA(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
