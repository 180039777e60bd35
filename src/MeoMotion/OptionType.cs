namespace MeoMotion
{
    /// <summary>
    /// Which option list the animation editor shows; part_options opens the part tools.
    /// </summary>
    public enum OptionType
    {
        none,
        part_options
    }
}
