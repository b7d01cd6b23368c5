namespace Agilent.CommandExpert.Common.XDiff
{
    /// <summary>
    /// The warning type of XDiff
    /// </summary>
    public enum XDiffWarningType
    {
        /// <summary>
        /// The child to be created is not found at least one more than expected.
        /// </summary>
        ChildNotCreated,
        /// <summary>
        /// Found extra child.
        /// </summary>
        ChildNotFound,
        /// <summary>
        /// The text on target to be replaced was not found.
        /// </summary>
        TextNotFound
    }
}
