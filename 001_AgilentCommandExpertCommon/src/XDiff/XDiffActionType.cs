using Agilent.CommandExpert.DataModel;

namespace Agilent.CommandExpert.Common.XDiff
{
    /// <summary>
    /// XDiff action type
    /// </summary>
    public enum XDiffActionType
    {
        /// <summary>
        /// Traverse the child node of hierarchy
        /// </summary>
        TraverseChild,

        /// <summary>
        /// Traverse the parent node of hierarchy 
        /// </summary>
        TraverseParent,

        /// <summary>
        /// Insert the child node to hierarchy
        /// </summary>
        InsertChild,

        /// <summary>
        /// Remove the child node to hierarchy
        /// </summary>
        RemoveChild,

        /// <summary>
        /// Insert the child node and then continue traverse the child
        /// </summary>
        InsertAndTraverseChild
    }
}
