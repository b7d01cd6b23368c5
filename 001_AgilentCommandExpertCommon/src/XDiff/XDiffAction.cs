/*
 * Defines the data that diff actions and warnings carry. XDiffSearchContext holds the node type,
 * key, subkey and sibling index that address a node, and IsMatch compares two of them. XDiffAction
 * adds the action type and an insert position, so an action can be matched directly against a
 * search context. XDiffWarning records a failed action, the node it was applied at and how many
 * following actions were skipped.
 */
using System.Text;
using System.Xml;

namespace Agilent.CommandExpert.Common.XDiff
{
    public class XDiffSearchContext
    {
        /// <summary>
        /// Wildcard index: on either side of IsMatch it matches any Index.
        /// </summary>
        public const int AnyIndex = -1;

        public int Index
        {
            get;
            set;
        }
        public string Key
        {
            get;
            set;
        }
        public XmlNodeType NodeType
        {
            get;
            set;
        }
        public string SubKey
        {
            get;
            set;
        }
        /// <summary>
        /// Node type, key and subkey must be equal under ordinal, case-sensitive comparison, unlike
        /// the case-insensitive subkey test used while diffing; Index is checked last and passes
        /// when either side is AnyIndex.
        /// </summary>
        public bool IsMatch(XDiffSearchContext context)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }
            if (this.NodeType != context.NodeType)
                return false;
            if (this.Key != context.Key)
                return false;
            if (this.SubKey != context.SubKey)
                return false;
            if (this.Index == AnyIndex || context.Index == AnyIndex)
                return true;
            return this.Index == context.Index;
        }
    }

    public class XDiffAction : XDiffSearchContext
    {
        public int SuggestedOverallIndex
        {
            get;
            set;
        }
        public XDiffActionType Type
        {
            get;
            set;
        }
        /// <summary>
        /// Leaves out null keys and zero indexes, as WriteActions does, and keeps a trailing
        /// separator.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0}, Type={1}, ", Type, NodeType);
            if (Key != null)
            {
                builder.AppendFormat("Key={0}, ", Key);
            }
            if (SubKey != null)
            {
                builder.AppendFormat("SubKey={0}, ", SubKey);
            }
            if (Index != 0)
            {
                builder.AppendFormat("Index={0}, ", Index);
            }
            if (SuggestedOverallIndex != 0)
            {
                builder.AppendFormat("SuggestedIndex={0}, ", SuggestedOverallIndex);
            }
            return builder.ToString();
        }
    }

    public class XDiffWarning
    {
        public int ActionSkipCount
        {
            get;
            set;
        }
        public XmlNode Node
        {
            get;
            set;
        }
        public XDiffAction ResolutionAction
        {
            get;
            set;
        }
        public XDiffWarningType Type
        {
            get;
            set;
        }
        public XDiffAction WarningAction
        {
            get;
            set;
        }
        /// <summary>
        /// Lists the type and node type only when a node is set, and the skip count only when it is
        /// not zero.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            if (Node != null)
            {
                builder.AppendFormat("{0}, Type={1}, ", Type, Node.NodeType);
            }
            if (ActionSkipCount != 0)
            {
                builder.AppendFormat("ActionSkipCount={0}, ", ActionSkipCount);
            }
            return builder.ToString();
        }
    }
}
