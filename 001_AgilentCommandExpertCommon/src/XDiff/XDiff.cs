/*
 * Computes an edit script between two XmlDocuments and replays it onto another document. Diff
 * builds a Node tree for each document and pairs subtrees whose tree hash and keys match uniquely.
 * GenerateDiffActions then walks both trees level by level and emits a flat, depth-first list of
 * remove, traverse, insert and traverse-parent actions. Apply consumes that list recursively
 * through one shared action cursor, so each TraverseParent returns to the caller's level, and it
 * records warnings for nodes it cannot find or create. ReadActions and WriteActions persist the
 * list as XML, and the customization object supplies every node key used for matching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Agilent.CommandExpert.Common.XDiff
{
    /// <summary>
    /// All public members are static and no fields are shared between calls, so diffs of different
    /// documents do not interfere.
    /// </summary>
    public class XDiff
    {
        /// <summary>
        /// Replays an action list onto doc in place, starting at the document level, so the first
        /// actions address children of doc itself. Returns an empty list when every action found or
        /// created its node. Otherwise it returns one warning per failed action, in list order;
        /// actions skipped along with a failed one get no warning of their own.
        /// </summary>
        public static List<XDiffWarning> Apply(XmlDocument doc, List<XDiffAction> actions, XDiffCustomization customization)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            if (actions == null)
                throw new ArgumentNullException("actions");
            if (customization == null)
                throw new ArgumentNullException("customization");

            // actionIndex is passed by ref so that every recursive level advances the same cursor;
            // a TraverseParent reached at the top level ends the replay and any later actions are
            // ignored.
            int actionIndex = 0;
            List<XDiffWarning> warnings = new List<XDiffWarning>();
            Apply(doc, actions, customization, ref actionIndex, warnings);
            return warnings;
        }


        /// <summary>
        /// Both documents are only read; all matching state lives in the Node trees. The actions
        /// describe, relative to docStart, the removals, traversals and insertions that lead to
        /// docEnd's structure.
        /// </summary>
        public static List<XDiffAction> Diff(XmlDocument docStart, XmlDocument docEnd, XDiffCustomization customization)
        {
            if (docStart == null)
                throw new ArgumentNullException("docStart");
            if (docEnd == null)
                throw new ArgumentNullException("docEnd");
            if (customization == null)
                throw new ArgumentNullException("customization");

            // Registering 32-bit hash for xml nodes start tag.
            // Attributes are excluded in this hash so that similar elements with different attributes can be equal.
            // In other words, attributes can be traversed, inserted, and removed.

            // Create xml node tree for start document
            List<Node> startNodes = new List<Node>();
            // startNodes receives every node in preorder, including attribute nodes and the text
            // children that hold their values, so the tree hashes cover attributes too.
            Node startTree = CreateTree(docStart, null, startNodes, customization);
            // Generate hash
            Dictionary<int, List<Node>> startHash = HashNodes(startNodes);

            // Create xml node tree for end document
            List<Node> endNodes = new List<Node>();
            Node endTree = CreateTree(docEnd, null, endNodes, customization);
            // Generate hash
            Dictionary<int, List<Node>> endHash = HashNodes(endNodes);

            // Make unique matches. This process uses the hash as a heuristic to find good match pairs.
            // It finds exact matches.
            // First pass: whole subtrees with the same tree hash are paired, but only when a start
            // node has exactly one eligible end partner. Ambiguous candidates are left for
            // GenerateDiffActions to pair level by level.
            foreach (KeyValuePair<int, List<Node>> startHashPair in startHash)
            {
                // A shared TreeHashCode only narrows the candidates; the loop below still requires
                // equal node type, key and subkey, but the child subtrees are compared by hash
                // alone.
                int hash = startHashPair.Key;
                List<Node> endNodesSameHash;
                if (endHash.TryGetValue(hash, out endNodesSameHash))
                {
                    // These nodes have matches in the end

                    List<Node> startNodesSameHash = startHashPair.Value;

                    // Start nodes are tried in preorder within each hash bucket, and an end node
                    // taken by an earlier start node is no longer eligible. Example: start nodes
                    // A1 and A2 share a hash with a single end node E; A1 sees one candidate and
                    // takes E, then A2 sees none and stays unmatched.
                    foreach (Node startNode in startNodesSameHash)
                    {
                        Node endMatchNode = null;
                        foreach (Node endNode in endNodesSameHash)
                        {
                            if (endNode.Match == null && startNode.Xml.NodeType == endNode.Xml.NodeType)
                            {
                                string key;
                                List<string> subKeys;
                                customization.GetNodeInfo(endNode.Xml, out key, out subKeys);
                                bool isValidKey = IsValidKey(startNode.Key, key);
                                // The start node carries only its first subkey, which is accepted
                                // if it equals any of the end node's subkeys, ignoring case.
                                bool isValidSubKey = IsValidSubKey(startNode.SubKey, subKeys);
                                if (isValidKey && isValidSubKey)
                                {
                                    // This node matches
                                    if (endMatchNode == null)
                                    {
                                        endMatchNode = endNode;
                                    }
                                    else
                                    {
                                        // Not unique, cannot match
                                        endMatchNode = null;
                                        break;
                                    }
                                }
                            }
                        }

                        // Matches made here are provisional: GenerateDiffActions drops any pair
                        // whose end node sits under a different parent or out of sibling order.
                        if (endMatchNode != null)
                        {
                            // Exact match found.
                            // Mark as 'matched' for next stage
                            startNode.Match = endMatchNode;
                            endMatchNode.Match = startNode;
                        }
                    }
                }
            }

            // Generate the diff actions
            List<XDiffAction> actions = new List<XDiffAction>();
            // Starts at the two document nodes; only their children's Match links are consulted,
            // not their own.
            GenerateDiffActions(startTree, endTree, actions, customization);

            return actions;
        }

        /// <summary>
        /// Turns each Action child of the first top-level element named Actions into an
        /// XDiffAction, in document order, ignoring other node kinds and names. Absent attributes
        /// leave Index and SuggestedOverallIndex at 0 and NodeType and SubKey at their defaults,
        /// which mirrors how WriteActions leaves out zero and null values. Without an Actions
        /// element the result is empty.
        /// </summary>
        public static List<XDiffAction> ReadActions(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            XmlDocument doc = new XmlDocument();
            doc.Load(stream);

            // Find Actions element
            XmlElement actionsElement = null;
            // Only the document's own children are checked, so Actions has to be the root element.
            foreach (XmlNode childNode in doc)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    if (childNode.Name == "Actions")
                    {
                        actionsElement = (XmlElement)childNode;
                        break;
                    }
                }
            }

            // Parse Action elements and return list of diff actions
            List<XDiffAction> diffActions = new List<XDiffAction>();

            if (actionsElement != null)
            {
                foreach (XmlNode childNode in actionsElement)
                {
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        if (childNode.Name == "Action")
                        {
                            XmlElement actionElement = (XmlElement)childNode;

                            XDiffAction diffAction = new XDiffAction();
                            XmlAttribute a = actionElement.Attributes["type"];
                            // Enum.Parse is case-sensitive here and expects an XDiffActionType
                            // member name, as written by ToString in WriteActions.
                            diffAction.Type = (XDiffActionType)Enum.Parse(typeof(XDiffActionType), a.Value);
                            a = actionElement.Attributes["nodeType"];
                            if (a != null)
                            {
                                diffAction.NodeType = (XmlNodeType)Enum.Parse(typeof(XmlNodeType), a.Value);
                            }
                            // A non-empty Action element holds the key as its first child, while
                            // WriteActions marks a null key with an empty element, so a null key
                            // reads back as null.
                            if (!actionElement.IsEmpty)
                            {
                                // key is trimmed according to preserve space rules
                                XmlText elementText = (XmlText)actionElement.ChildNodes[0];
                                if (elementText != null)
                                {
                                    diffAction.Key = elementText.Value;
                                }
                            }
                            a = actionElement.Attributes["subKey"];
                            if (a != null)
                            {
                                diffAction.SubKey = a.Value;
                            }
                            a = actionElement.Attributes["index"];
                            if (a != null)
                            {
                                diffAction.Index = Int32.Parse(a.Value);
                            }
                            a = actionElement.Attributes["suggestedIndex"];
                            if (a != null)
                            {
                                diffAction.SuggestedOverallIndex = Int32.Parse(a.Value);
                            }
                            diffActions.Add(diffAction);
                        }
                    }
                }
            }
            return diffActions;
        }

        
        /// <summary>
        /// Finds the span of actions for a subtree named by a path of search contexts, one per
        /// level from the top. actionRef is the current depth in the action list, and contextRef is
        /// how many leading contexts are matched by the traversals still open. On success
        /// startIndex is the action entering the subtree and endIndex is one past its closing
        /// TraverseParent. An empty path returns true with the range 0 to actions.Count. It returns
        /// false when no match is closed, although startIndex may already be set.
        /// </summary>
        public static bool SearchActions(List<XDiffAction> actions, List<XDiffSearchContext> searchContext, out int startIndex, out int endIndex)
        {
            bool found = false;
            startIndex = 0;
            endIndex = actions.Count;
            if (searchContext.Count == 0)
                return true;

            int actionRef = 0;
            int contextRef = 0;
            for (int i = 0; i < actions.Count; i++)
            {
                // Only actions that open or close a level move the depth; RemoveChild and
                // InsertChild fall through the switch unchanged.
                switch (actions[i].Type)
                {
                    case XDiffActionType.TraverseChild:
                    case XDiffActionType.InsertAndTraverseChild:
                        // A context is tried only while every enclosing level has matched and no
                        // full match exists yet. Example: path [A, B] with TraverseChild A,
                        // TraverseChild B, RemoveChild, TraverseParent: A matches, making
                        // contextRef 1, and B matches at depth 1, so startIndex is 1. The
                        // TraverseParent drops depth to 1, below 2, so endIndex is 4.
                        if (!found && actionRef == contextRef)
                        {
                            if (searchContext[contextRef].IsMatch(actions[i]))
                            {
                                contextRef++;
                                if (contextRef == searchContext.Count)
                                {
                                    startIndex = i;
                                    found = true;
                                }
                            }
                        }

                        actionRef++;
                        break;

                    case XDiffActionType.TraverseParent:
                        actionRef--;
                        if (found && actionRef < contextRef)
                        {
                            endIndex = i + 1;
                            return true;
                        }
                        else if (contextRef > actionRef)
                        {
                            // Leaving a level that had matched a context undoes that match, so a
                            // later sibling can be tried for the same path entry; after A matched,
                            // a TraverseParent back to depth 0 resets contextRef to 0.
                            contextRef--;
                        }
                        break;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Writes one Action element per entry, in list order, inside an Actions root, with a UTF-8
        /// declaration, tab indentation and CRLF line ends. Zero and null fields are left out so
        /// that ReadActions restores them as defaults.
        /// </summary>
        public static void WriteActions(Stream stream, List<XDiffAction> actions)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (actions == null)
                throw new ArgumentNullException("actions");

            XmlDocument doc = new XmlDocument();

            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(declaration);

            XmlElement actionsElement = doc.CreateElement("Actions");
            doc.AppendChild(actionsElement);

            foreach (XDiffAction diffAction in actions)
            {
                XmlElement actionElement = doc.CreateElement("Action", actionsElement.NamespaceURI);

                XmlAttribute a = doc.CreateAttribute("type");
                a.Value = diffAction.Type.ToString();
                actionElement.Attributes.Append(a);

                // NodeType 0 is XmlNodeType.None, which is what a TraverseParent carries because
                // it is created without a node type.
                if (diffAction.NodeType != 0)
                {
                    a = doc.CreateAttribute("nodeType");
                    a.Value = diffAction.NodeType.ToString();
                    actionElement.Attributes.Append(a);
                }
                if (diffAction.Key != null)
                {
                    // key contains important whitespace.
                    XmlText elementText = doc.CreateTextNode(diffAction.Key);
                    actionElement.AppendChild(elementText);
                }
                else
                {
                    actionElement.IsEmpty = true;
                }
                if (diffAction.SubKey != null)
                {
                    a = doc.CreateAttribute("subKey");
                    a.Value = diffAction.SubKey;
                    actionElement.Attributes.Append(a);
                }
                if (diffAction.Index != 0)
                {
                    a = doc.CreateAttribute("index");
                    a.Value = diffAction.Index.ToString();
                    actionElement.Attributes.Append(a);
                }
                if (diffAction.SuggestedOverallIndex != 0)
                {
                    a = doc.CreateAttribute("suggestedIndex");
                    a.Value = diffAction.SuggestedOverallIndex.ToString();
                    actionElement.Attributes.Append(a);
                }

                actionsElement.AppendChild(actionElement);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineChars = "\r\n";
            
            // XmlWriter leaves the stream open by default, so the caller keeps ownership;
            // disposing the writer flushes the output.
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                doc.WriteTo(writer);
            }
        }

        /// <summary>
        /// Prints each warning as plain text: its type, the failed action, the number of skipped
        /// actions, then the path from the root to the node where the action failed, followed by a
        /// blank line.
        /// </summary>
        public static void WriteWarnings(Stream stream, List<XDiffWarning> warnings, XDiffCustomization customization)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (warnings == null)
                throw new ArgumentNullException("warnings");
            if (customization == null)
                throw new ArgumentNullException("customization");

            // Closing this StreamWriter at the end also closes the caller's stream, so the stream
            // cannot be used after the call.
            StreamWriter writer = new StreamWriter(stream);

            foreach (XDiffWarning warning in warnings)
            {
                writer.WriteLine("Warning: {0}", warning.Type);
                // XDiffAction.ToString lists only the fields of the action that are not null or
                // zero.
                writer.WriteLine("Action: {0}", warning.WarningAction.ToString());
                writer.WriteLine("XDiff Actions skipped: {0}", warning.ActionSkipCount);
                WriteNodePath(writer, warning.Node, customization);
                writer.WriteLine();

            }

            writer.Close();
        }


        /// <summary>
        /// Mirror of one XmlNode used only while diffing. It holds the customization's key and
        /// first subkey, the node's position among its parent's attributes or child nodes, and its
        /// partner in the other tree. Match is kept symmetric: whenever one side is set or cleared,
        /// the other side is set or cleared along with it.
        /// </summary>
        private class Node
        {
            /// <summary>
            /// Hash caches are computed on first read and never recomputed, so Key, SubKey and
            /// Children must be final before either hash is read; CreateTree sets them all before
            /// any hashing.
            /// </summary>
            private int _nodeHashCode;
            private int _treeHashCode;
            private bool _nodeHashValid;
            private bool _treeHashValid;

            public Node(XmlNode xmlNode, Node parent)
            {
                this.Xml = xmlNode;
                this.Parent = parent;
                this.Children = new List<Node>();
            }
            /// <summary>
            /// Holds attributes first, then child nodes, each in document order, as CreateTree adds
            /// them.
            /// </summary>
            public List<Node> Children
            {
                get;
                private set;
            }
            public string Key
            {
                get;
                set;
            }
            public Node Match
            {
                get;
                set;
            }
            public int NodeHashCode
            {
                get
                {
                    if (!_nodeHashValid)
                    {
                        // Combines node type, key and subkey by XOR and leaves children and
                        // attributes out, so elements that differ only in content share a node
                        // hash.
                        _nodeHashCode = this.Xml.NodeType.GetHashCode();
                        if (Key != null)
                            _nodeHashCode ^= Key.GetHashCode();
                        if (SubKey != null)
                            _nodeHashCode ^= SubKey.GetHashCode();
                        _nodeHashValid = true;
                    }
                    return _nodeHashCode;
                }
            }
            /// <summary>
            /// Position within its own group: an attribute's index among its owner's attributes, or
            /// a child's index among ChildNodes, both starting at 0. It becomes
            /// SuggestedOverallIndex when the node is inserted.
            /// </summary>
            public int OverallIndex
            {
                get;
                set;
            }
            public Node Parent
            {
                get;
                private set;
            }
            public string SubKey
            {
                get;
                set;
            }
            public int TreeHashCode
            {
                get
                {
                    if (!_treeHashValid)
                    {
                        // XOR keeps the tree hash independent of child order, so reordered
                        // siblings still hash alike; multiplying by 5 then mixes in this node.
                        // Example: children with tree hashes 3 and 6 give 3 ^ 6 = 5, and the
                        // result is 25 + NodeHashCode.
                        _treeHashCode = 0;
                        foreach (Node node in Children)
                        {
                            _treeHashCode ^= node.TreeHashCode;
                        }
                        _treeHashCode = _treeHashCode * 5 + this.NodeHashCode;
                        _treeHashValid = true;
                    }
                    return _treeHashCode;
                }
            }
            public XmlNode Xml
            {
                get;
                private set;
            }
            public override string ToString()
            {
                return String.Format("{0},Key={1},SubKey={2}", this.Xml.NodeType, this.Key, this.SubKey);
            }
        }

        /// <summary>
        /// Consumes actions at the level of node until a TraverseParent or the end of the list.
        /// Traverse and insert-and-traverse actions recurse into the child, and that call returns
        /// just past the matching TraverseParent. customization.OnApplyAction runs before each
        /// change, with the child found or created, or with node itself for TraverseParent.
        /// </summary>
        private static void Apply(XmlNode node, List<XDiffAction> actions, XDiffCustomization customization, ref int actionIndex, List<XDiffWarning> warnings)
        {
            while (actionIndex < actions.Count)
            {
                XDiffAction action = actions[actionIndex];
                // The cursor advances before the action runs, so SkipActions and the recursive
                // calls start at the action after this one.
                actionIndex++;

                switch (action.Type)
                {
                    case XDiffActionType.TraverseChild:
                        // Find child node for xmlNode
                        XmlNode child = FindChild(node, action, customization);
                        if (child != null)
                        {
                            customization.OnApplyAction(action, child);
                            Apply(child, actions, customization, ref actionIndex, warnings);
                        }
                        else
                        {
                            // Child node not found, skip to next sibling action and continue
                            XDiffWarning warning = new XDiffWarning();
                            warning.Type = XDiffWarningType.ChildNotFound;
                            warning.Node = node;
                            warning.WarningAction = action;
                            // The child's whole action block, through its closing TraverseParent,
                            // addresses a node that does not exist, so it is skipped; the count
                            // records how many actions were lost.
                            warning.ActionSkipCount = SkipActions(actions, ref actionIndex);
                            warnings.Add(warning);
                        }
                        break;
                    case XDiffActionType.TraverseParent:
                        customization.OnApplyAction(action, node);
                        // Ends this level; the caller resumes with the next action at its own
                        // node.
                        return;
                    case XDiffActionType.InsertChild:
                        // Create new node
                        XmlNode newNode = CreateChild(node, action, customization);
                        // CreateChild returns null for node types it does not build, such as CDATA
                        // or processing instructions.
                        if (newNode != null)
                        {
                            customization.OnApplyAction(action, newNode);
                            InsertChild(node, newNode, action, customization);
                        }
                        else
                        {
                            // Child node not created, issue warning and continue
                            XDiffWarning warning = new XDiffWarning();
                            warning.Type = XDiffWarningType.ChildNotCreated;
                            warning.Node = node;
                            warning.WarningAction = action;
                            warnings.Add(warning);
                        }
                        break;
                    case XDiffActionType.RemoveChild:
                        // Find child node
                        child = FindChild(node, action, customization);
                        if (child != null)
                        {
                            customization.OnApplyAction(action, child);
                            RemoveChild(node, child);
                        }
                        else
                        {
                            // Child node not found, issue warning and continue
                            XDiffWarning warning = new XDiffWarning();
                            // A RemoveChild opens no level, so no following actions belong to it
                            // and nothing is skipped.
                            warning.Type = XDiffWarningType.ChildNotFound;
                            warning.Node = node;
                            warning.WarningAction = action;
                            warnings.Add(warning);
                        }
                        break;
                    case XDiffActionType.InsertAndTraverseChild:
                        // Create new node
                        newNode = CreateChild(node, action, customization);
                        if (newNode != null)
                        {
                            customization.OnApplyAction(action, newNode);
                            InsertChild(node, newNode, action, customization);
                            // The actions up to the matching TraverseParent fill in the new node,
                            // for example its attributes, text and child elements.
                            Apply(newNode, actions, customization, ref actionIndex, warnings);
                        }
                        else
                        {
                            // Child node not created, skip to next sibling action and continue
                            XDiffWarning warning = new XDiffWarning();
                            warning.Type = XDiffWarningType.ChildNotCreated;
                            warning.Node = node;
                            warning.WarningAction = action;
                            warning.ActionSkipCount = SkipActions(actions, ref actionIndex);
                            warnings.Add(warning);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds an unattached node from the action: customization.CreateNodeInfo supplies its
        /// name or content, and action.NodeType selects its kind. Elements take the parent's
        /// namespace URI, while attributes are created by name alone. Any other node type gives
        /// null.
        /// </summary>
        private static XmlNode CreateChild(XmlNode node, XDiffAction action, XDiffCustomization customization)
        {
            XmlDocument document = node.OwnerDocument;
            // A document has no OwnerDocument, so when inserting directly under the document the
            // document itself creates the node.
            if (document == null && node is XmlDocument)
            {
                document = (XmlDocument)node;
            }
            XmlNode child = null;

            string key = customization.CreateNodeInfo(action);
            switch (action.NodeType)
            {
                case XmlNodeType.Element:
                    child = document.CreateElement(key, node.NamespaceURI);
                    break;
                case XmlNodeType.Attribute:
                    child = document.CreateAttribute(key);
                    break;
                case XmlNodeType.Comment:
                    child = document.CreateComment(key);
                    break;
                case XmlNodeType.Text:
                    child = document.CreateTextNode(key);
                    break;
                case XmlNodeType.XmlDeclaration:
                    string version;
                    string encoding;
                    string standalone;
                    // Any declaration part that is not found in the key is passed on as null.
                    ParseXmlDeclarationKey(key, out version, out encoding, out standalone);
                    child = document.CreateXmlDeclaration(version, encoding, standalone);
                    break;
            }

            return child;
        }

        /// <summary>
        /// Recursively mirrors node and everything below it, appending each Node to nodes in
        /// preorder and returning the mirror of node. Attributes are not in ChildNodes, so for
        /// elements they are visited separately and placed before the child nodes; each attribute
        /// is walked too, so its value appears as a text child.
        /// </summary>
        private static Node CreateTree(XmlNode node, Node parent, List<Node> nodes, XDiffCustomization customization)
        {
            Node diffNode = new Node(node, parent);
            nodes.Add(diffNode);

            // Get node info
            string key;
            List<string> subKeys;
            customization.GetNodeInfo(node, out key, out subKeys);
            diffNode.Key = key;
            if (subKeys != null && subKeys.Count > 0)
            {
                // Taking the first subkey until composite keys are introduced
                diffNode.SubKey = subKeys[0];
            }

            if (node.NodeType == XmlNodeType.Element)
            {
                // Add attributes to tree.
                // They are added as siblings of child elements because they can be traversed, added, removed, etc. like elements.
                for (int i = 0; i < node.Attributes.Count; i++)
                {
                    Node attribute = CreateTree(node.Attributes[i], diffNode, nodes, customization);
                    attribute.OverallIndex = i;
                    diffNode.Children.Add(attribute);
                }
            }

            // Add children to tree
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                Node child = CreateTree(node.ChildNodes[i], diffNode, nodes, customization);
                // OverallIndex restarts at 0 for child nodes, so an attribute and a child node can
                // share a value; each counts only within its own group.
                child.OverallIndex = i;
                diffNode.Children.Add(child);
            }
            return diffNode;
        }

        /// <summary>
        /// Returns the child or attribute that is the action.Index-th (from 0) among those with the
        /// action's node type, key and subkey, or null if there are not that many. Example: with
        /// children Item, text, Item, Item all keyed Item, Index 2 returns the third Item element;
        /// the text node is skipped without counting.
        /// </summary>
        private static XmlNode FindChild(XmlNode node, XDiffAction action, XDiffCustomization customization)
        {
            int index = 0;

            // Process attributes. These behave a bit differently.
            // They are not included in node traversing. e.g. FirstChild includes elements and text, but not attributes.
            // So, they are searched separately.
            if (action.NodeType == XmlNodeType.Attribute)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    string key;
                    List<string> subKeys;
                    customization.GetNodeInfo(attribute, out key, out subKeys);
                    bool isValidKey = IsValidKey(action.Key, key);
                    bool isValidSubKey = IsValidSubKey(action.SubKey, subKeys);
                    if (isValidKey && isValidSubKey)
                    {
                        if (action.Index != index)
                        {
                            // Not found yet
                            index++;
                        }
                        else
                        {
                            return attribute;
                        }
                    }
                }
            }
            else
            {
                foreach (XmlNode child in node)
                {
                    if (action.NodeType == child.NodeType)
                    {
                        // Node type matches
                        string key;
                        List<string> subKeys;
                        customization.GetNodeInfo(child, out key, out subKeys);
                        bool isValidKey = IsValidKey(action.Key, key);
                        bool isValidSubKey = IsValidSubKey(action.SubKey, subKeys);
                        if (isValidKey && isValidSubKey)
                        {
                            if (action.Index != index)
                            {
                                // Not found yet
                                index++;
                            }
                            else
                            {
                                return child;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Emits actions for one level and recurses for kept and inserted children, in three
        /// passes: removals, then traversals into kept children, then insertions. This order keeps
        /// the indexes valid at apply time. A removal's Index counts same-hash siblings not removed
        /// before it, a traversal's counts only kept start children, and an insertion's also counts
        /// earlier insertions. startTree is null inside an inserted subtree, which turns every end
        /// child into an insertion.
        /// </summary>
        private static void GenerateDiffActions(Node startTree, Node endTree, List<XDiffAction> actions, XDiffCustomization customization)
        {
            XDiffAction action;

            // Number of children for start node.
            // May be zero if the node is inserted.
            int startChildCount = startTree != null ? startTree.Children.Count : 0;
            int endChildCount = endTree != null ? endTree.Children.Count : 0;

            int i, j;
            // Position in endTree.Children of the last kept match; a match before it is out of
            // order, so that child is removed and inserted again.
            int lastMatch = -1;

            // Construct list of nodes in start tree from hash
            // Later nodes are removed
            // End state: count of all nodes with same hash = count of unmatched nodes
            Dictionary<int, List<Node>> startTreeHash = new Dictionary<int,List<Node>>();
            // Buckets the start children by NodeHashCode in sibling order, so a node's position in
            // its bucket is its index among siblings with the same hash.
            for (i = 0; i < startChildCount; i++)
            {
                Node n = startTree.Children[i];
                List<Node> nodes;
                if (!startTreeHash.TryGetValue(n.NodeHashCode, out nodes))
                {
                    nodes = new List<Node>();
                    startTreeHash.Add(n.NodeHashCode, nodes);
                }
                nodes.Add(n);
            }

            // Generate Remove actions.
            for (i = 0; i < startChildCount; i++)
            {
                Node endMatch = null;
                Node startNode = startTree.Children[i];
                // Example: start children [A, B] and end children [B, A], each paired by Diff. A's
                // partner is at end index 1, so lastMatch becomes 1. B's partner at index 0 is not
                // past 1, so that pair is dropped, no later end child fits, and B is removed; the
                // last pass inserts it again.
                if (startNode.Match != null)
                {
                    // Make sure match is still valid and keeps the sibling order.
                    if (startNode.Match.Parent == endTree && endTree.Children.IndexOf(startNode.Match) > lastMatch)
                    {
                        endMatch = startNode.Match;
                    }
                    else
                    {
                        startNode.Match.Match = null;
                        startNode.Match = null;
                    }
                }
                if (endMatch == null)
                {
                    // Find match (unique match already attempted)
                    for (j = lastMatch + 1; j < endChildCount; j++)
                    {
                        Node endNode = endTree.Children[j];
                        if (endNode.Match != null)
                        {
                            // Make sure match is still valid
                            if (endNode.Match.Parent == startTree)
                            {
                                continue;
                            }
                            else
                            {
                                endNode.Match.Match = null;
                                endNode.Match = null;
                            }
                        }
                        string key;
                        List<string> subKeys;
                        customization.GetNodeInfo(endNode.Xml, out key, out subKeys);
                        if (startNode.Xml.NodeType == endNode.Xml.NodeType
                            && IsValidKey(startNode.Key, key)
                            && IsValidSubKey(startNode.SubKey, subKeys))
                        {
                            startNode.Match = endNode;
                            endNode.Match = startNode;
                            endMatch = endNode;
                            break;
                        }
                    }
                }
                if (endMatch == null)
                {
                    // Create action for child, issue removal
                    action = new XDiffAction();
                    action.Type = XDiffActionType.RemoveChild;
                    action.NodeType = startNode.Xml.NodeType;
                    action.Key = startNode.Key;
                    action.SubKey = startNode.SubKey;
                    // Get count of nodes that have the same hash and calculate index of node
                    action.Index = startTreeHash[startNode.NodeHashCode].IndexOf(startNode);
                    actions.Add(action);
                    customization.OnCreateAction(action, startNode.Xml);

                    // remove node from start hash for better calculation of node indexes
                    startTreeHash[startNode.NodeHashCode].Remove(startNode);
                }
                else
                {
                    // Later start children may only pair with end children after this one, which
                    // keeps the kept pairs in the same relative order in both trees.
                    lastMatch = endTree.Children.IndexOf(endMatch);
                }
            }

            // Generate Traverse
            for (i = 0; i < startChildCount; i++)
            {
                Node startNode = startTree.Children[i];
                if (startNode.Match != null)
                {
                    // Create action for child, issue traversal
                    action = new XDiffAction();
                    action.Type = XDiffActionType.TraverseChild;
                    action.NodeType = startNode.Xml.NodeType;
                    action.Key = startNode.Key;
                    action.SubKey = startNode.SubKey;
                    // Get count of nodes that have the same hash and calculate index of node
                    action.Index = startTreeHash[startNode.NodeHashCode].IndexOf(startNode);
                    actions.Add(action);
                    customization.OnCreateAction(action, startNode.Xml);

                    // Recurse
                    int childCount = actions.Count;
                    GenerateDiffActions(startNode, startNode.Match, actions, customization);

                    if (actions.Count > childCount)
                    {
                        // Add traverse parent
                        action = new XDiffAction();
                        action.Type = XDiffActionType.TraverseParent;
                        actions.Add(action);
                        customization.OnCreateAction(action, startNode.Xml);
                    }
                    else
                    {
                        // Nothing added, remove traverse action.
                        // NOTE: This may be done other ways. It may cause extra child traversals and removals, etc.
                        actions.RemoveAt(childCount - 1);
                    }
                }
            }

            // Generate Insert and Traverse
            for (i = 0; i < endChildCount; i++)
            {
                Node endNode = endTree.Children[i];
                // With startTree null, every end child is inserted even if the global pass matched
                // it; so is one whose global match lies under another parent.
                if (endNode.Match == null || startTree == null || endNode.Match.Parent != startTree)
                {
                    // Adding node to start tree and hash for more efficient/accurate node index calculation
                    List<Node> nodes;
                    if (!startTreeHash.TryGetValue(endNode.NodeHashCode, out nodes))
                    {
                        nodes = new List<Node>();
                        startTreeHash.Add(endNode.NodeHashCode, nodes);
                    }
                    // The inserted end node goes after the kept start children in its bucket, so
                    // its Index counts kept siblings plus earlier insertions with the same hash;
                    // one kept Item plus an inserted Item gives Index 1.
                    nodes.Add(endNode);

                    // Create action for child, issue insertion
                    action = new XDiffAction();
                    action.Type = XDiffActionType.InsertAndTraverseChild;
                    action.NodeType = endNode.Xml.NodeType;
                    action.Key = endNode.Key;
                    action.SubKey = endNode.SubKey;
                    // Get count of nodes that have the same hash and calculate index of node
                    action.Index = startTreeHash[endNode.NodeHashCode].IndexOf(endNode);
                    // Position hint for InsertChild, which uses it to choose the preceding
                    // sibling.
                    action.SuggestedOverallIndex = endNode.OverallIndex;
                    actions.Add(action);
                    customization.OnCreateAction(action, endNode.Xml);

                    // Recurse
                    int childCount = actions.Count;
                    // With a null start tree, the recursion emits an insertion for every child of
                    // endNode, including attributes and text.
                    GenerateDiffActions(null, endNode, actions, customization);

                    if (actions.Count > childCount)
                    {
                        // Add traverse parent
                        action = new XDiffAction();
                        action.Type = XDiffActionType.TraverseParent;
                        actions.Add(action);
                        customization.OnCreateAction(action, endNode.Xml);
                    }
                    else
                    {
                        // Nothing added, remove traverse action.
                        XDiffAction prevAction = actions[childCount-1];
                        // An inserted node with no content needs only an InsertChild, which opens
                        // no level and so needs no TraverseParent.
                        if (prevAction.Type == XDiffActionType.InsertAndTraverseChild)
                        {
                            // Switch to insert only
                            prevAction.Type = XDiffActionType.InsertChild;
                        }
                        else
                        {
                            // New tree was empty and not inserted, so remove. This may be handled many other ways.
                            actions.RemoveAt(childCount - 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups nodes by TreeHashCode, keeping preorder within each group; reading TreeHashCode
        /// here fills the hash caches for every subtree.
        /// </summary>
        private static Dictionary<int, List<Node>> HashNodes(List<Node> nodes)
        {
            Dictionary<int, List<Node>> hash = new Dictionary<int, List<Node>>();
            List<Node> nodesWithSameHash;
            foreach (Node node in nodes)
            {
                if (!hash.TryGetValue(node.TreeHashCode, out nodesWithSameHash))
                {
                    nodesWithSameHash = new List<Node>();
                    hash[node.TreeHashCode] = nodesWithSameHash;
                }
                nodesWithSameHash.Add(node);
            }
            return hash;
        }

        /// <summary>
        /// Places the new node among the parent's children. The first loop finds the node after
        /// which to insert by counting same-key siblings up to action.Index. The second loop then
        /// replaces that choice with the sibling just before SuggestedOverallIndex, or none for 0.
        /// </summary>
        private static void InsertChild(XmlNode node, XmlNode child, XDiffAction action, XDiffCustomization customization)
        {
            XmlNode previousSibling = null;

            // Insert new node
            int index = 0;
            if (child.NodeType == XmlNodeType.Attribute)
            {
                // Process valid node for index
                for (int i = 0; i < node.Attributes.Count && index < action.Index; i++)
                {
                    previousSibling = node.Attributes[i];
                    string key;
                    List<string> subKeys;
                    customization.GetNodeInfo(previousSibling, out key, out subKeys);
                    bool isValidKey = IsValidKey(action.Key, key);
                    bool isValidSubKey = IsValidSubKey(action.SubKey, subKeys);
                    if (isValidKey && isValidSubKey)
                    {
                        index++;
                    }
                }
                // Process suggested index for insert position
                previousSibling = null;
                // Example: SuggestedOverallIndex 2 picks the attribute at position 1 and places
                // the new one after it, at position 2. With only one attribute present, the new
                // one goes after it, at the end.
                for (int i = 0; i < node.Attributes.Count && i < action.SuggestedOverallIndex; i++)
                {
                    previousSibling = node.Attributes[i];
                }
                if (previousSibling != null)
                {
                    node.Attributes.InsertAfter((XmlAttribute)child, (XmlAttribute)previousSibling);
                }
                else
                {
                    node.Attributes.Prepend((XmlAttribute)child);
                }
            }
            else
            {
                // Process valid node for index
                for (int i = 0; i < node.ChildNodes.Count && index < action.Index; i++)
                {
                    previousSibling = node.ChildNodes[i];
                    if (action.NodeType == previousSibling.NodeType)
                    {
                        string key;
                        List<string> subKeys;
                        customization.GetNodeInfo(previousSibling, out key, out subKeys);
                        bool isValidKey = IsValidKey(action.Key, key);
                        bool isValidSubKey = IsValidSubKey(action.SubKey, subKeys);
                        if (isValidKey && isValidSubKey)
                        {
                            index++;
                        }
                    }
                }
                // Process suggested index for insert position
                previousSibling = null;
                // Child nodes are placed the same way: a SuggestedOverallIndex beyond
                // ChildNodes.Count appends after the last child, and 0 prepends.
                for (int i = 0; i < node.ChildNodes.Count && i < action.SuggestedOverallIndex; i++)
                {
                    previousSibling = node.ChildNodes[i];
                }
                if (previousSibling != null)
                {
                    node.InsertAfter(child, previousSibling);
                }
                else
                {
                    node.PrependChild(child);
                }
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive equality, in which two null keys match.
        /// </summary>
        private static bool IsValidKey(string key, string realKey)
        {
            return key == realKey;
        }

        /// <summary>
        /// A node without subkeys accepts only an action whose subkey is null. Otherwise the subkey
        /// may equal any of the node's subkeys, compared ignoring case in the current culture; for
        /// example, abc matches a node with subkeys ABC and x.
        /// </summary>
        private static bool IsValidSubKey(string subKey, List<string> realSubKeys)
        {
            if (realSubKeys == null || realSubKeys.Count == 0)
            {
                return subKey == null;
            }
            else
            {
                foreach (string realSubKey in realSubKeys)
                {
                    if (String.Compare(subKey, realSubKey, true) == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Takes the quoted text after version=", encoding=" and standalone=" in the declaration
        /// key, each running to the next double quote; a part that is absent stays null. Example: a
        /// key holding version="1.0" yields version 1.0.
        /// </summary>
        private static void ParseXmlDeclarationKey(string key, out string version, out string encoding, out string standalone)
        {
            // Note: this is a hack
            version = null;
            encoding = null;
            standalone = null;

            string toFind = "version=\"";
            int startIndex = key.IndexOf(toFind);
            int endIndex = key.IndexOf("\"", startIndex + toFind.Length);
            if (startIndex >= 0 && endIndex >= 0)
            {
                version = key.Substring(startIndex + toFind.Length, endIndex - startIndex - toFind.Length);
            }

            toFind = "encoding=\"";
            startIndex = key.IndexOf(toFind);
            endIndex = key.IndexOf("\"", startIndex + toFind.Length);
            if (startIndex >= 0 && endIndex >= 0)
            {
                encoding = key.Substring(startIndex + toFind.Length, endIndex - startIndex - toFind.Length);
            }

            toFind = "standalone=\"";
            startIndex = key.IndexOf(toFind);
            endIndex = key.IndexOf("\"", startIndex + toFind.Length);
            if (startIndex >= 0 && endIndex >= 0)
            {
                standalone = key.Substring(startIndex + toFind.Length, endIndex - startIndex - toFind.Length);
            }
        }

        /// <summary>
        /// Attributes must be removed through the Attributes collection because they are not child
        /// nodes of the element.
        /// </summary>
        private static void RemoveChild(XmlNode node, XmlNode child)
        {
            if (child.NodeType == XmlNodeType.Attribute)
            {
                node.Attributes.Remove((XmlAttribute)child);
            }
            else
            {
                node.RemoveChild(child);
                // set empty flag if node is element and last child node removed
                if ((node is XmlElement) && !node.HasChildNodes)
                {
                    ((XmlElement)node).IsEmpty = true;
                }
            }
        }

        /// <summary>
        /// Advances actionIndex past the rest of a level that was entered but could not be applied,
        /// counting depth from 1 down to its closing TraverseParent. Example: TraverseChild,
        /// RemoveChild, TraverseParent, TraverseParent moves depth 1, 2, 2, 1, 0 and returns 4. At
        /// the end of the list it stops with whatever it has consumed.
        /// </summary>
        private static int SkipActions(List<XDiffAction> actions, ref int actionIndex)
        {
            int depth = 1;
            int skipCount = 0;
            while (depth > 0 && actionIndex < actions.Count)
            {
                if (actions[actionIndex].Type == XDiffActionType.TraverseParent)
                {
                    depth--;
                }
                else if (actions[actionIndex].Type == XDiffActionType.InsertAndTraverseChild
                    || actions[actionIndex].Type == XDiffActionType.TraverseChild)
                {
                    depth++;
                }
                actionIndex++;
                skipCount++;
            }
            return skipCount;
        }

        /// <summary>
        /// Writes one line per node from the root down to node by recursing to the parent first,
        /// adding one tab for each element ancestor. Only elements, attributes and text get a line,
        /// so the document node prints nothing. Example: a text node in Item in Root prints Root
        /// with no tab, Item with one tab and Text with two. Returns the tab count used for node.
        /// </summary>
        private static int WriteNodePath(StreamWriter writer, XmlNode node, XDiffCustomization customization)
        {
            int tabCount = 0;
            if (node.ParentNode != null)
            {
                tabCount = WriteNodePath(writer, node.ParentNode, customization);

                if (node.ParentNode.NodeType == XmlNodeType.Element)
                {
                    tabCount++;
                }
            }
            for (int i = 0; i < tabCount; i++)
            {
                writer.Write('\t');
            }
            string key;
            List<string> subKeys;
            customization.GetNodeInfo(node, out key, out subKeys);

            if (node.NodeType == XmlNodeType.Element)
            {
                writer.Write("<{0}>", key);
                if (subKeys != null && subKeys.Count > 0)
                {
                    writer.Write(" ({0})", subKeys[0]);
                }
                writer.WriteLine();
            }
            else if (node.NodeType == XmlNodeType.Attribute)
            {
                writer.WriteLine("Attribute: {0}", key);
            }
            else if (node.NodeType == XmlNodeType.Text)
            {
                writer.WriteLine("Text: {0}", key);
            }
            return tabCount;
        }

        private object[] LCS(List<object> listA, List<object> listB)
        {
            // Scan for beginning equal strings
            int beginningCount = 0;
            for (; beginningCount < listA.Count && beginningCount < listB.Count; beginningCount++)
            {
                if (listA[beginningCount] != listB[beginningCount])
                {
                    break;
                }
            }

            // Scan for end equal strings
            int endCount = 0;
            for (; endCount < listA.Count && endCount < listB.Count; endCount++)
            {
                if (listA[listA.Count - endCount - 1] != listB[listB.Count - endCount - 1])
                {
                    break;
                }
            }

            // Compute LCS of middle section
            int middleCountA = listA.Count - beginningCount - endCount;
            int middleCountB = listB.Count - beginningCount - endCount;
            int[,] values = new int[middleCountA, middleCountB];

            for (int i = 0; i < middleCountA; i++)
            {
                values[middleCountA, 0] = 0;
            }
            for (int j = 0; j < middleCountB; j++)
            {
                values[0, middleCountB] = 0;
            }
            for (int i = 0; i < middleCountA; i++)
            {
                for (int j = 0; j < middleCountB; j++)
                {
                    if (listA[i + beginningCount] == listB[j + beginningCount])
                    {
                        values[i, j] = values[i - 1, j - 1] + 1;
                    }
                    else
                    {
                        values[i, j] = Math.Max(values[i - 1, j], values[i, j - 1]);
                    }
                }
            }

            object[] commonSequence = new object[values[middleCountA - 1, middleCountB - 1]];
            int commonSequenceIndex = 0;

            int a = middleCountA - 1;
            int b = middleCountB - 1;

            // Find LCS by traversing the final increment backwards
            while (values[a, b] != 0)
            {
                if (listA[beginningCount + a] == listB[beginningCount + b])
                {
                    commonSequence[commonSequence.Length - commonSequenceIndex - 1] = listA[beginningCount + a];
                    a--;
                    b--;
                }
                else
                {
                    if (a > 0 && values[a, b] == values[a - 1, b])
                    {
                        a--;
                    }
                    else
                    {
                        b--;
                    }
                }
            }

            return commonSequence;
        }        
    }
}
