/*
 * A TreeView that shows one configuration document, with a single XmlSectionTreeNode at the top
 * built from the document's root. LoadXml, CreateNew, ImportINI and ImportREG each create an
 * XmlConfigDoc from their source, store it, then call LoadFromXcd to rebuild the nodes. The nodes
 * read fAdmin, ShowSimpleIcons and XCD from this view to decide clipboard rules, icons and
 * registry status.
 */
#pragma warning disable 1591

using System;
using System.Windows.Forms;

using System.Xml;

using XmlConfigurationDocument;

namespace XmlConfigControls
{
	/// <summary>
	/// Summary description for XmlSectionTreeView.
	/// </summary>

	public class XmlSectionTreeView : TreeView
	{
		public XmlSectionTreeView()
		{
		}
		void RaiseNodesChanged()
		{
			if (NodesChanged != null)
                NodesChanged(this, EventArgs.Empty);
		}

		public bool Loading {
            get { return fLoading; }
        }

        /// <summary>
        /// Requires xcd to be set. Building the root node builds the whole tree while Loading reads
        /// true and repainting is held off. The full colour refresh comes after Nodes.Add, so the
        /// nodes can see this view's settings. Expanding and selecting the root happen after
        /// Loading is reset.
        /// </summary>
        public void LoadFromXcd() {
            Cursor.Current = Cursors.WaitCursor;

            fLoading = true;

            BeginUpdate();
            Nodes.Clear();

            SelectedNode = null;

            XmlSectionTreeNode treeRoot = new XmlSectionTreeNode(xcd.Root);
            Nodes.Add(treeRoot);

            treeRoot.UpdateColorAndFont(true);

            EndUpdate();
    
            fLoading = false;
            Cursor.Current = Cursors.Default;

            ExpandAll();
            SelectedNode = Nodes[0];
        }

        public void LoadXml(string fileName) {
            XmlConfigDoc xmlDoc = new XmlConfigDoc(fileName, XmlConfigDocSourceTypes.XMLFILE, false);

            // A version of "1.0.0" or empty asks the user to upgrade, and cancelling throws. Any
            // other version except EXMVERSION throws. xcd is replaced only after these checks, so
            // a rejected file leaves the current document and tree in place.
            if (xmlDoc.Version == "1.0.0" || xmlDoc.Version == "") {
                if (DialogResult.OK != MessageBox.Show("This file was created with an older tool.  Do you want upgrade it to version 1.0.1?  If you proceed, you must ensure that the EZConfig Clients in your devices are upgraded as well, otherwise they won't understand the new format.", "File Version", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) {
                    throw new Exception("Old file version - User cancelled");
                }
            } else if (xmlDoc.Version != XmlConfigDoc.EXMVERSION) {
                throw new Exception("This file was created with a more recent version of this application. Please upgrade to the latest version.");
            }
            xcd = xmlDoc;

            LoadFromXcd();
        }

        public void CreateNew(string fileName, bool fRegFile) {
            xcd = new XmlConfigDoc(fileName, fRegFile ? XmlConfigDocSourceTypes.NONE_REGISTRY : XmlConfigDocSourceTypes.NONE, false);
            LoadFromXcd();
        }

        public void ImportINI(string fileName, string rootName, bool fBatch) {
            // The root is renamed before loading, so the tree shows rootName from the start.
            XmlConfigDoc iniDoc = new XmlConfigDoc(fileName, XmlConfigDocSourceTypes.INIFILE, fBatch);
            XmlConfigNode.SetNodeName(iniDoc.Root, rootName);
            xcd = iniDoc;

            LoadFromXcd();
        }

        public void ImportREG(string fileName, string rootName) {
            XmlConfigDoc regDoc = new XmlConfigDoc(fileName, XmlConfigDocSourceTypes.REGFILE, false);
            XmlConfigNode.SetNodeName(regDoc.Root, rootName);
            xcd = regDoc;

            LoadFromXcd();
        }

        /// <summary>
        /// Afterwards XCD is null, so nodes that remain referenced report IsRegistryDocument false.
        /// </summary>
        public void Close() {
            xcd = null;
            Nodes.Clear();
        }

        public event EventHandler NodesChanged;

        // Internal Stuff
		bool expandOnDoubleClick;

        XmlConfigDoc xcd;

	    bool fLoading;
	    /// <summary>
	    /// Read by the nodes to let cut and paste bypass lock checks; it never bypasses the
	    /// disabled checks.
	    /// </summary>
	    public bool fAdmin;
	    public bool DragDropAlreadyProcessed;

        public XmlConfigDoc XCD { get {return xcd;} }
 		public XmlElement xSelectedSectionNode { get {return (SelectedNode == null) ? null : ((XmlSectionTreeNode)SelectedNode).XSectionNode;} }
	    public bool ExpandOnDoubleClick {
	    		get {return expandOnDoubleClick;}
	    		set {expandOnDoubleClick = value;}
	    }

        /// <summary>
        /// On by default. The setter redraws only from Nodes[0], the single root that LoadFromXcd
        /// adds.
        /// </summary>
        bool fShowSimpleIcons = true;
        public bool ShowSimpleIcons { 
                get {return fShowSimpleIcons;}
                set {
                        fShowSimpleIcons = value;
                        if (Nodes.Count > 0)
                        {
                                ((XmlSectionTreeNode)Nodes[0]).UpdateColorAndFont(true);
                        }

                }
        }

        MouseEventArgs lastMouseEvent = null;
        protected override void OnMouseDown(MouseEventArgs e) {
            lastMouseEvent = e;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// A key press clears the stored mouse event, so later code cannot use a stale click
        /// position.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            lastMouseEvent = null;
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Searches only the direct children of xmlRefNode, in tree order, and returns the first
        /// exact, case-sensitive Text match, or null if none matches.
        /// </summary>
        public XmlSectionTreeNode FindNodeByName(XmlSectionTreeNode xmlRefNode, string name) {
            XmlSectionTreeNode node;
            for (node = (XmlSectionTreeNode) xmlRefNode.FirstNode; node != null; node = (XmlSectionTreeNode) node.NextNode) {
                if (node.Text == name) {
                    return node;
                }
            }
            return null;
        }
    }
}
