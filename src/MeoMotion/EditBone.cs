namespace MeoMotion
{
    /// <summary>
    /// Stages of linking bones: none until a root is picked, then children are picked for the
    /// current parent, or a new parent is picked to start another branch.
    /// </summary>
    public enum EditBone
    {
        none,
        pick_child,
        pick_parent
    }
}
