namespace MeoMotion
{
    // Which end of a string its draw position names.
    public enum Alignment
    {
        LeftAlign,
        RightAlign,
        Center
    }
}
