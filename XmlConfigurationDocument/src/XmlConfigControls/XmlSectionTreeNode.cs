/*
 * Shows one section or root element of a configuration XML document as a tree node, and builds
 * child nodes for its section children. It keeps the tree order and the XML section order in step
 * when nodes are added, deleted or pasted. Each edit (rename, enable or disable, lock, merge mode,
 * read-only, registry flag) first changes the element through XmlConfigNode, then calls
 * UpdateColorAndFont, which recomputes colours, font and icon indices from the element's flags.
 * Copy stores the node through ClipboardNodeData. Paste parses the stored XML into a fragment of
 * this document, checks it with CanPaste, then moves each fragment child into place. Admin mode,
 * simple icons and the document come from the owning XmlSectionTreeView, and read as off or absent
 * while the node is not in a view.
 */
#pragma warning disable 1591

using System;
using System.Windows.Forms;
using System.Xml;

using XmlConfigurationDocument;

namespace XmlConfigControls
{
	/// <summary>
	/// Summary description for XmlSectionTreeNode.
	/// </summary>

	public class XmlSectionTreeNode : TreeNode
	{	
        /// <summary>
        /// The section or root element this node stands for; it is set once in the constructor and
        /// never replaced.
        /// </summary>
        XmlElement xSection;

        /// <summary>
        /// Building a node builds its whole subtree, because InsertChildren creates a node for each
        /// section child and each of those builds its own children. UpdateColorAndFont runs here
        /// before the node is in a view, so ShowSimpleIcons is not yet applied; LoadFromXcd and
        /// Paste run it again once the nodes are attached.
        /// </summary>
        public XmlSectionTreeNode(XmlElement xSectionNode) : base (XmlConfigNode.GetNodeName(xSectionNode)) {
			if (xSectionNode == null) {
				throw new Exception("Attemp to create a XmlSectionTreeNode based on a null XmlElement");
			}
            if (!XmlConfigNode.IsSectionNode(xSectionNode) && !XmlConfigNode.IsRootNode(xSectionNode)) {
                throw new Exception("Attemp to create a XmlSectionTreeNode based on a non Section/Root Node");
            }

			this.xSection = xSectionNode;
			UpdateColorAndFont(false);
			InsertChildren();
        }

        /// <summary>
        /// Reads false while the node is not in a view; otherwise the view is cast to
        /// XmlSectionTreeView, so any other TreeView type throws InvalidCastException.
        /// </summary>
        bool fAdmin() { return TreeView != null && ((XmlSectionTreeView) TreeView).fAdmin; }
        public XmlElement XSectionNode { get { return xSection; } }
        /// <summary>
        /// True only when the node is in a view whose document exists and reports IsRegistryDoc.
        /// </summary>
        public bool IsRegistryDocument { get {return TreeView != null && ((XmlSectionTreeView) TreeView).XCD != null && ((XmlSectionTreeView) TreeView).XCD.IsRegistryDoc; }}

        /// <summary>
        /// These sibling helpers work only through Parent.Nodes and Index, so a node with no Parent
        /// (the root) has no next or previous node. For example, a node at Index 2 among 3 children
        /// has NextNode null, because 3 &gt;= 3.
        /// </summary>
        public TreeNode FirstNode {
            get {return Nodes.Count > 0 ? Nodes[0] : null;}
        }

        public TreeNode NextNode {
            get {return (Parent == null || Index + 1 >= Parent.Nodes.Count) ? null : Parent.Nodes[Index + 1];}
        }

        public TreeNode PrevNode {
            get {return (Parent == null || Index - 1 < 0) ? null : Parent.Nodes[Index - 1];}
        }

        /// <summary>
        /// Walks the element's direct children in XML order and appends a node only for section
        /// children. Keys and other nodes get no tree node, so tree index n is the n-th section
        /// child, not the n-th XML child.
        /// </summary>
        private void InsertChildren() {
            Nodes.Clear();
            for (XmlNode i = xSection.FirstChild; i != null; i = i.NextSibling) {
                if (XmlConfigNode.IsSectionNode(i)) {
                    AddChild(-1, (XmlElement) i);
                }
            }
        }

        /// <summary>
        /// Changes only the tree: the element must already sit in the XML, which is why an element
        /// with no parent is rejected. refIndex -1 appends; any other value inserts at that
        /// position. Either way the method returns the new node's index, e.g. -1 on a node with 3
        /// children returns 3. The caller must have placed the element so that the XML order
        /// matches this index.
        /// </summary>
        public int AddChild(int refIndex, XmlElement xChildSection) {
            if (xChildSection.ParentNode == null) {
                throw new Exception("Attempt to add an orphan Section to XmlTreeNode");
            }
            XmlSectionTreeNode treeNode;
            
            treeNode = new XmlSectionTreeNode(xChildSection);
            int i;
            if (refIndex == -1) {
                i = Nodes.Add(treeNode);
            } else {
                Nodes.Insert(refIndex, treeNode);
                i = refIndex;
            }

            treeNode.UpdateColorAndFont(false);
            return i;
        }

        /// <summary>
        /// Creates the XML section first, then adds the tree node at the same index. With refIndex
        /// -1 no reference element is passed, and XmlConfigNode decides where the element goes.
        /// </summary>
        public int AddChild(int refIndex, string sectionName, string sectionDesc) {
            XmlElement last = null;
            // The new section is placed in the XML before the element of the node at refIndex,
            // which keeps the XML order matching the tree order.
            if (refIndex >= 0) {
                last = ((XmlSectionTreeNode)Nodes[refIndex]).xSection;
            }

            XmlElement newSection = XmlConfigNode.AddChildSection(xSection, last, sectionName, sectionDesc);

            return AddChild(refIndex, newSection);
        }
    
        /// <summary>
        /// Recomputes the look from the element's flags alone, so it is safe to call after any flag
        /// change.
        /// </summary>
        internal void UpdateColorAndFont(bool fRecursive) {
                bool fEnabled = XmlConfigNode.IsNodeEnabled(xSection);
                bool fRenamable = XmlConfigNode.IsNodeRenamable(xSection);
                bool fLocked_Keys = XmlConfigNode.IsNodeLocked_Keys(xSection);
                bool fLocked_SubSections = XmlConfigNode.IsNodeLocked_SubSections(xSection);
                bool fMerge_Inclusive = XmlConfigNode.IsNodeMergeInclusive(xSection);
                bool fMerge_Exclusive = XmlConfigNode.IsNodeMergeExclusive(xSection);

                bool fRegistryNode = XmlConfigNode.IsNodeRegEntry(xSection);

                // Registry nodes change only ForeColor, and a disabled state overrides every other
                // colour. A top registry entry gets the user colour.
                if (fRegistryNode) {
                    bool fIsUserRegEntryNode = XmlConfigNode.IsNodeRegEntryUser(xSection) || XmlConfigNode.IsNodeRegEntryTop(xSection);
                    ForeColor = fEnabled ? (fIsUserRegEntryNode /* User Node*/ ? ControlColors.REGENTRYUSER : ControlColors.REGENTRY) : ControlColors.DISABLED;
                } else {
                    BackColor = ControlColors.BKGND;
                    ForeColor = ControlColors.TEXT;
                    NodeFont = ControlFonts.TEXT;

                    // Disabled takes precedence; after that, a node that cannot be renamed shows
                    // READONLY if it is read-only, otherwise NOT_RENAMABLE. A read-only node that
                    // can still be renamed keeps the normal text colour.
                    if (!fEnabled) {
                        ForeColor = ControlColors.DISABLED;
                    } else if (!fRenamable) {
                        ForeColor = XmlConfigNode.IsNodeReadOnly(xSection) ? ControlColors.READONLY : ControlColors.NOT_RENAMABLE;
                    }
                }
            

            int iconOffset;
            if (fRegistryNode)
            {
                // Registry icons are offsets from ICON_REGROOT. The root uses +0 when enabled and
                // +1 when disabled. Other entries use 2, plus 2 if disabled, plus 1 if not a user
                // entry, e.g. enabled non-user gives +3 and disabled user gives +4.
                if (XmlConfigNode.IsRootNode(xSection))
                {
                    ImageIndex = SelectedImageIndex = ControlIcons.ICON_REGROOT + (fEnabled ? 0 : 1);
                }
                else
                {
                    ImageIndex = SelectedImageIndex = ControlIcons.ICON_REGROOT + 2 + (fEnabled ? 0 : 2) + (XmlConfigNode.IsNodeRegEntryUser(xSection) ? 0 : 1);
                }
            }
            else
            {
                // Normal Nodes
                iconOffset = 0;
                // The lock bits give offsets 0 to 3: locked subsections add 1 and locked keys add
                // 2.
                if (fLocked_SubSections) {
                    iconOffset |= 1;
                }
                if (fLocked_Keys) {
                    iconOffset |= 2;
                }
                int iconOffsetLocks = iconOffset;
                // The mode offset depends on the state. Disabled overrides any merge mode, and
                // inclusive is tested before exclusive, so inclusive wins if both flags are set.
                // For example, an enabled inclusive node with only keys locked gets
                // ICON_FOLDER_CLOSED + 2 + ICON_MERGE_INCLUSIVE_OFFSET.
                int iconOffsetMode = fEnabled ?
                	(fMerge_Inclusive ? ControlIcons.ICON_MERGE_INCLUSIVE_OFFSET :
                	(fMerge_Exclusive ? ControlIcons.ICON_MERGE_EXCLUSIVE_OFFSET :
                	ControlIcons.ICON_MERGE_REPLACE_OFFSET)) :
                	ControlIcons.ICON_DISABLED_OFFSET;
                
                // Simple-icon mode drops the lock part of the offset and keeps only the mode
                // offset.
                if (TreeView != null && ((XmlSectionTreeView) TreeView).ShowSimpleIcons) {
                    iconOffsetLocks = 0;
                }

                // The root shows the closed folder even when selected; a section switches to the
                // open folder when selected.
                if (XmlConfigNode.IsRootNode(xSection)) {
                    ImageIndex = SelectedImageIndex = ControlIcons.ICON_FOLDER_CLOSED + iconOffsetLocks + iconOffsetMode;
                } else if (XmlConfigNode.IsSectionNode(xSection)) {
                    ImageIndex = ControlIcons.ICON_FOLDER_CLOSED + iconOffsetLocks + iconOffsetMode;
                    SelectedImageIndex = ControlIcons.ICON_FOLDER_OPEN + iconOffsetLocks + iconOffsetMode;
                } else {
                    ImageIndex = SelectedImageIndex = 0;
                }
            }

            // The cast holds because this class only ever adds XmlSectionTreeNode children.
            if (fRecursive) {
                    foreach (XmlSectionTreeNode child in Nodes) {
                    child.UpdateColorAndFont(fRecursive);
                }
            }
        }

        /// <summary>
        /// The node text changes only if the XML rename succeeded, so on false the tree and the XML
        /// still agree.
        /// </summary>
        public bool SetNodeName(string newName) {
                if (!XmlConfigNode.SetNodeName(xSection, newName)) {
                    return false;
                }
                Text = newName;
                return true;
        }

        /// <summary>
        /// Removes the element from this section and the tree node at the same index. This relies
        /// on tree index n matching the n-th section child, as InsertChildren and AddChild keep it.
        /// </summary>
        public void DeleteChild(int index) {
            xSection.RemoveChild(((XmlSectionTreeNode) Nodes[index]).xSection);
            Nodes.RemoveAt(index);
        }

        public void DeleteNode() {
            XmlSectionTreeNode xParent = (XmlSectionTreeNode) Parent;
            // A root node has no Parent.
            if (xParent == null) {
                throw new Exception("Attempt to delete Root node of XmlTreeView:"+Text);
            }
            // Deleting through the parent removes the XML element and the tree node together.
            xParent.DeleteChild(Index);
        }

		/// <summary>
		/// Sets the state of this element, then of its direct key children; child sections change
		/// only when fRecursive is set. The result is OR-ed over every change, and because |=
		/// always evaluates its right side, every call runs, unlike ||.
		/// </summary>
		bool SetNodeState(bool state, bool fRecursive) {
                bool fChanged;

                fChanged = state ? XmlConfigNode.EnableNode(xSection) : XmlConfigNode.DisableNode(xSection);
                UpdateColorAndFont(false);

                foreach (XmlNode xn in xSection.ChildNodes) {
                    if (XmlConfigNode.IsKeyNode(xn)) {
                        fChanged |= state ? XmlConfigNode.EnableNode(((XmlElement) xn)) : XmlConfigNode.DisableNode(((XmlElement) xn));
                    }
                }

                if (fRecursive) {
                    foreach (XmlSectionTreeNode child in Nodes) {
                        fChanged |= child.SetNodeState(state, fRecursive);
                    }
                }
            return (fChanged);
        }

        public bool EnableNode(bool fRecursive) { return SetNodeState(true, fRecursive); }
        public bool DisableNode(bool fRecursive) { return SetNodeState(false, fRecursive); }
        
        /// <summary>
        /// true marks this element as a user registry entry and false clears its registry flag to
        /// NONE. Only this node changes; its children and keys do not.
        /// </summary>
        public bool SetNodeRegEntryState(bool fValue) {
            bool fChanged;
            fChanged = XmlConfigNode.SetNodeRegEntry(xSection, fValue ? XmlConfigNodeRegFlags.REGENTRYUSER : XmlConfigNodeRegFlags.NONE);
            UpdateColorAndFont(false);
            return fChanged;
        }

        /// <summary>
        /// In the recursive path, direct key children are locked too, but their results are not
        /// counted in the return value. Each child section refreshes its own look inside its
        /// recursive call. The non-recursive path locks only this element but still redraws the
        /// whole subtree.
        /// </summary>
        public bool LockNode(bool fRecursive, XmlConfigNodeLockFlags lockType) {
            bool fChanged;
            fChanged = XmlConfigNode.LockNode(xSection, lockType);

            if (fRecursive) {
                foreach (XmlNode xn in xSection.ChildNodes) {
                    if (XmlConfigNode.IsKeyNode(xn)) {
                            XmlConfigNode.LockNode(((XmlElement) xn), lockType);
                    }
                }
                foreach (XmlSectionTreeNode child in Nodes) {
                    fChanged |= child.LockNode(fRecursive, lockType);
                }
                UpdateColorAndFont(false);
            } else {
                UpdateColorAndFont(true);		
            }
            return (fChanged);
        }


        /// <summary>
        /// Mirrors LockNode: the same key handling, the same result counting and the same redraw
        /// pattern.
        /// </summary>
        public bool UnlockNode(bool fRecursive, XmlConfigNodeLockFlags lockType) {
            bool fChanged;
            fChanged = XmlConfigNode.UnlockNode(xSection, lockType);

            if (fRecursive) {
                foreach (XmlNode xn in xSection.ChildNodes) {
                    if (XmlConfigNode.IsKeyNode(xn)) {
                        XmlConfigNode.UnlockNode(((XmlElement) xn), lockType);
                    }
                }
                foreach (XmlSectionTreeNode child in Nodes) {
                    fChanged |= child.UnlockNode(fRecursive, lockType);
                }
                UpdateColorAndFont(false);
            } else {
                UpdateColorAndFont(true);		
            }
		return fChanged;
	}

        /// <summary>
        /// Affects only this element, not its keys or child sections. Its colour changes only if
        /// the node also cannot be renamed (see UpdateColorAndFont).
        /// </summary>
        public bool SetReadOnly() {
            bool changeResult  = XmlConfigNode.SetNodeReadOnly(XSectionNode);
            UpdateColorAndFont(false);
            return changeResult;
        }

        public bool SetReadWrite() {
            bool changeResult = XmlConfigNode.SetNodeReadWrite(XSectionNode);
            UpdateColorAndFont(false);
            return changeResult;
        }

        /// <summary>
        /// Recursion reaches child sections only; keys keep their own merge mode.
        /// </summary>
        public bool SetMergeMode(XmlConfigNodeMergeModes mergeMode, bool fRecursive) {
            bool fChanged;
            fChanged = XmlConfigNode.SetNodeMergeMode(XSectionNode, mergeMode);
            if (fRecursive) {
                foreach (XmlSectionTreeNode child in Nodes) {
                    fChanged |= child.SetMergeMode(mergeMode, fRecursive);
                }
                UpdateColorAndFont(false);
            } else {
                UpdateColorAndFont(true);
            }
            return fChanged;
        }

        // Clipboard stuff
        public bool CanCopyToClipboard() {
            // Copy is allowed for every node, including the root and registry nodes; only cut and
            // paste carry rules.
            return true;
        }

        public bool CanCutToClipboard() {
            // Can't cut off a reg root
            if (XmlConfigNode.IsNodeRegEntry(xSection) && !XmlConfigNode.IsNodeRegEntryUser(xSection)) {
                return false;
            }

            // Can't cut off the root
            if (XmlConfigNode.IsRootNode(xSection)) {
                return false;
            }
            // Because && binds tighter than ||, this reads (parent locks subsections and not
            // admin) or parent disabled. Admin can cut from under a locked parent, but never from
            // under a disabled one.
            if (XmlConfigNode.IsNodeLocked_SubSections((XmlElement) xSection.ParentNode) && !fAdmin() || !XmlConfigNode.IsNodeEnabled((XmlElement)xSection.ParentNode)) 
			{
				return false;
			}
			return true;
		}
		
		public bool CanPasteFromClipboard(bool fAsChild) {
			// A clipboard that holds no node data converts to null, which CanPaste rejects.
			return CanPaste(XmlUICommon.DataObjectToCND(Clipboard.GetDataObject()), fAsChild);
		}
		
		/// <summary>
		/// Parses the clipboard XML into a throwaway fragment and inspects only its first child.
		/// Sections may go in as a child or as a sibling; keys may only go in as a child. Admin
		/// bypasses the lock checks but never the enabled check. For example, a section pasted as a
		/// sibling of an HKEY node fails at the HKEY check, and any node pasted as a child of the
		/// top registry node fails at the top-node check.
		/// </summary>
		internal bool CanPaste(ClipboardNodeData cnd, bool fAsChild) {
			if (cnd == null) {
				return false;
			}
			XmlDocumentFragment xToMove = XmlUICommon.CreateDocFragFromString(xSection.OwnerDocument, cnd.outerXml);
			if (xToMove == null) {
				return false;
			}
			XmlElement xNode = (XmlElement) xToMove.FirstChild;
			XmlElement xParent;

			if (cnd.fSection) {
                // Can't cut off the root
                if (XmlConfigNode.IsRootNode(xNode)) {
                    return false;
                }

                if (fAsChild) {
                    xParent = xSection;
                    // Can't cut to the Reg Top Node. Must cut to Reg HKEY* nodes
                    if (XmlConfigNode.IsNodeRegEntryTop(xSection)) {
                        return false;
                    }
                } else {
                    // Can't cut off the root
                    if (XmlConfigNode.IsRootNode(xSection)) {
                        return false;
                    }
                    // For a sibling paste, the rules below are checked against this node's parent,
                    // because that is where the node will land.
                    xParent = (XmlElement)xSection.ParentNode;
                    // Can't have siblings of reg HKEY* nodes
                    if (XmlConfigNode.IsNodeRegEntryHKey(xSection)) {
                        return false;
                    }
                }
                if (XmlConfigNode.IsNodeLocked_SubSections(xParent) && !fAdmin()) {
                    return false;
                }
            } else {
                xParent = xSection;
                // Can't add to the Reg Top Node. They must be added to HKEY* nodes
                if (XmlConfigNode.IsNodeRegEntryTop(xParent)) {
                    return false;
                }
                // Can't add as sibling
                if (!fAsChild) {
                    return false;
                }
                if (XmlConfigNode.IsNodeLocked_Keys(xParent) && !fAdmin()) {
                    return false;
                }
            }

            // Can't add an HKEY* node to xParent.  The HKEY* nodes must be under the Top Node
            if (XmlConfigNode.IsNodeRegEntryHKey(xNode)) {
                return false;
            }

            // Node types must be compatible with chosen parent
            if (XmlConfigNode.IsNodeRegEntry(xNode) != XmlConfigNode.IsNodeRegEntry(xParent)) {
                return false;
            }

            if (!XmlConfigNode.IsNodeEnabled(xParent)) {
                return false;
            }
			return true;
		}

        /// <summary>
        /// Passing true to Clipboard.SetDataObject keeps the data on the clipboard after the
        /// application exits.
        /// </summary>
        public void CopyToClipboard() {
			ClipboardNodeData cnd = new ClipboardNodeData(this);
			
			Clipboard.SetDataObject(XmlUICommon.CNDToDataObject(cnd), true);
        }

        /// <summary>
        /// Copies first and then deletes through the parent; on the root the copy still reaches the
        /// clipboard before DeleteNode throws.
        /// </summary>
        public void CutToClipboard() {
            CopyToClipboard();
            DeleteNode();
        }

        // Return true if pasting is a success
        public bool PasteFromClipboard(bool fAsChild) {
            return Paste(XmlUICommon.DataObjectToCND(Clipboard.GetDataObject()), fAsChild);
        }

        // Return true if pasting is a success
        internal bool Paste(ClipboardNodeData cnd, bool fAsChild) {
			if (!CanPaste(cnd, fAsChild)) {
				System.Windows.Forms.MessageBox.Show("Invalid Paste attempt");
				return false;
			}
			XmlDocumentFragment xPaste = XmlUICommon.CreateDocFragFromString(xSection.OwnerDocument, cnd.outerXml);
			if (xPaste == null) {
				System.Windows.Forms.MessageBox.Show("Clipboard data is not a valid");
				return false;
			}
			XmlElement xNode = (XmlElement) xPaste.FirstChild;

			XmlSectionTreeNode xParent = this;
			int intParentIndex = -1;

            // Check if the parent is supposed to be the parent node or 
            // the parent's parent, but ONLY if we dealing with an element
            // that can have siblings
            if (cnd.fSection && !fAsChild) {
                // When pasting a section as a sibling, the node goes under this node's parent,
                // right before this node, in the tree and in the XML alike.
                xParent = (XmlSectionTreeNode) Parent;
                // This node's own index is the insert position under the parent.
                intParentIndex = Index;
            }

            // When we paste from clipboard, we paste the whole XML subtree
            // In XmlConfigNode we can individually deal with nodes to move
            // so in this function, we iterate over the document's children
            XmlElement xSubTreeRootNode = null;
            XmlElement xParentAfter     = null;

            bool fReturn = false;
            
            try
            {
            
                // The loop ends only because MoveNode detaches each moved node from the fragment;
                // nothing else here removes children from xPaste.
                while (xPaste.ChildNodes.Count > 0) 
                {
                    xSubTreeRootNode = (XmlElement) xPaste.FirstChild;
                    if (intParentIndex != -1) {
                        // The reference element is reread each pass from the tree node now at
                        // intParentIndex. After the first AddChild, that is the node just pasted,
                        // since AddChild returns its index.
                        xParentAfter = ((XmlSectionTreeNode) xParent.Nodes[intParentIndex]).xSection;
                    }
                    XmlConfigNode.MoveNode(xParent.xSection, xParentAfter, xSubTreeRootNode);

                    // Keys get no tree node, so for key pastes intParentIndex stays -1 and no
                    // reference element is used.
                    if (cnd.fSection) {
                        // intParentIndex at this point refers to the sibling location (if !fAsChild), AddChild will take care of this
                        intParentIndex = xParent.AddChild(intParentIndex, xSubTreeRootNode);
                    }
                }
                
                // The pasted nodes are now in the view, so a full refresh applies the view's
                // simple-icon setting to them.
                xParent.UpdateColorAndFont(true);
                if (intParentIndex != -1) {
                    TreeView.SelectedNode = xParent.Nodes[intParentIndex];
                } else {
                    // Assigning null first makes the next assignment a real change of selection,
                    // even if this node was already selected.
                    TreeView.SelectedNode = null; // Clear the image
                    TreeView.SelectedNode = this;
                }
                fReturn = true;
            
            }
            catch (Exception)
            {
                // Whatever the exception is, paste wasn't complete
                MessageBox.Show("Invalid Clipboard data. Paste operation possibly incomplete");
            }
            
			return fReturn;
		}
	}
}
