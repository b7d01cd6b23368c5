using System;  
using System.Collections.Generic;  
using System.Xml;  
  
namespace Agilent.CommandExpert.Common.XDiff  
{  
    /// <summary>  
    /// Based on  
    /// http://blogs.msdn.com/b/xmlteam/archive/2007/09/10/refining-the-xml-diff-algorithm-part-1.aspx  
    /// </summary>  
  
    /// <summary>  
    /// Provides customization functionality for the XmlDiff.  
    /// </summary>  
    public class XDiffCustomization
    {
        public XDiffCustomization() { }

        /// <summary>  
        /// Provides customization for the generated diff (optional).  
        /// </summary>  
        /// <param name="action"></param>  
        /// <returns></returns>  
        public virtual string CreateNodeInfo(XDiffAction action) {
            // Default diff info is just the key of the action.
            if (action == null) throw new ArgumentNullException("action");
            return action.Key;
        }

        /// <summary>  
        /// Gets the key and subKeys from a node. It must be overriden and  
        /// defined for each kind of node we're going to use in the workflows.  
        /// </summary>  
        /// <param name="node">The node from which to extract the key and subkeys.</param>  
        /// <param name="key">The name of the node (the key)</param>  
        /// <param name="subKeys"></param>  
        public virtual void GetNodeInfo(XmlNode node, out string key, out List<string> subKeys) {
            if (node == null) throw new ArgumentNullException("node");
            key = null;
            subKeys = null;
            // Other node types (for example CDATA or processing instructions) leave key null, and
            // subKeys is always null here.
            switch (node.NodeType) {
                case XmlNodeType.Element:
                case XmlNodeType.Attribute:
                    key = node.Name;
                    break;
                case XmlNodeType.Text:
                case XmlNodeType.Comment:
                case XmlNodeType.XmlDeclaration:
                    // Text-like nodes are keyed by content, so two identical text nodes share a
                    // key.
                    key = node.Value;
                    break;
            }
        }

        /// <summary>  
        /// Fires when action is created (optional).  
        /// </summary>  
        /// <param name="action"></param>  
        /// <param name="targetNode"></param>  
        public virtual void OnCreateAction(XDiffAction action, XmlNode targetNode) {
        }

        /// <summary>  
        /// Fires when action is applied."/>  
        /// </summary>  
        /// <param name="action"></param>  
        /// <param name="targetNode"></param>  
        public virtual void OnApplyAction(XDiffAction action, XmlNode targetNode) {
        }
    }

    /// <summary>
    /// A CachedCustomization class that simply forwards all actions to the default customization class.
    /// This is for OPTIMIZATION. The GetNodeInfo method is called a LOT and if not cached, it creates a great deal of work.
    /// </summary>
    public class CachedCustomization : XDiffCustomization
    {
        /// <summary>
        /// Keys are cached per node instance by reference; edits to a node after first lookup are
        /// not seen until Reset.
        /// </summary>
        private Dictionary<XmlNode, string> _keys = new Dictionary<XmlNode, string>();
        private Dictionary<XmlNode, List<string>> _subKeys = new Dictionary<XmlNode, List<string>>();


        public CachedCustomization(XDiffCustomization customization) {
            if (customization == null) throw new ArgumentNullException("customization");
            Customization = customization;
        }

        /// <summary>
        /// Resets the cache of nodes that already have been checked
        /// </summary>
        public void Reset() {
            _keys.Clear();
            _subKeys.Clear();
        }

        public XDiffCustomization Customization {  
            get; 
            private set;
        }  
  

        public override string CreateNodeInfo(XDiffAction action) {
            return Customization.CreateNodeInfo(action);
        }

        public override void GetNodeInfo(XmlNode node, out string key, out List<string> subKeys) {
            // TryGetValue overwrites key, so this line only satisfies definite assignment.
            key = null;
            if (!_keys.TryGetValue(node, out key))
            {
                // A null node reaches the wrapped customization and throws there only on a cache
                // miss; the dictionary lookup itself throws ArgumentNullException first.
                Customization.GetNodeInfo(node, out key, out subKeys);
                _keys[node] = key;
                // Both dictionaries are filled together, so a hit in _keys guarantees the matching
                // _subKeys entry exists.
                _subKeys[node] = subKeys;
            }
            else
            {
                subKeys = _subKeys[node];
            }
        }

        public override void OnCreateAction(XDiffAction action, XmlNode targetNode) {
            Customization.OnCreateAction(action, targetNode);
        }
    
        public override void OnApplyAction(XDiffAction action, XmlNode targetNode) {
            Customization.OnApplyAction(action, targetNode);
        }
    }
}  
