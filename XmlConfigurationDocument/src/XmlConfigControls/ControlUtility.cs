/*
 * Shared support for the XML configuration controls: static tables of colors, a font and icon
 * indices, a process-local clipboard, and helpers for copying and pasting configuration XML. On
 * copy, a ClipboardNodeData captures the outer XML of a section node or of the selected key items,
 * CNDToDataObject wraps it in a hashtable-backed DataObject, and the static Clipboard holds that
 * object. On paste, DataObjectToCND reads the same entry back and CreateDocFragFromString parses
 * its XML into a fragment of the target document. Because these classes sit in this namespace, the
 * names DataObject and Clipboard resolve here to them rather than to the System.Windows.Forms
 * types.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using XmlConfigurationDocument;

namespace XmlConfigControls
{
    public class ControlColors
    {
        static public Color BKGND               = SystemColors.Window;
        static public Color TEXT                = Color.Blue;
        static public Color DISABLED            = SystemColors.GrayText;
        static public Color NOT_RENAMABLE       = Color.Black;
        static public Color READONLY            = Color.Red;
        static public Color REGENTRY            = Color.Black;
        static public Color REGENTRYUSER        = Color.Blue;
        static public Color DESC_BACKCOLOR      = SystemColors.Info;
        static public Color DESC_FORECOLOR      = SystemColors.InfoText;
    }

    public class ControlFonts
    {
        static public Font TEXT                 = new Font("Microsoft Sans Serif",
                                                              8.0f,
                                                              FontStyle.Regular);
    }

    public class ControlIcons
    {
        static public int ICON_ROOT             = 1;
        static public int ICON_FOLDER_CLOSED    = 13;
        static public int ICON_FOLDER_OPEN      = 37;
        static public int ICON_REGROOT          = 61;
        static public int ICON_LOCK_ALONE       = 67;

        /// <summary>
        /// The private color offsets step by four from 0 to 20, and the public offsets below alias
        /// them; for example, the disabled offset is the gray value 4.
        /// </summary>
        static private int ICON_YELLOW_OFFSET   = 0;
        static private int ICON_GRAY_OFFSET     = 4;
        static private int ICON_TEAL_OFFSET     = 8;
        static private int ICON_CYAN_OFFSET     = 12;
        static private int ICON_ORANGE_OFFSET   = 16;
        static private int ICON_GREEN_OFFSET    = 20;

        static public int ICON_DISABLED_OFFSET      = ICON_GRAY_OFFSET;
        static public int ICON_MERGE_REPLACE_OFFSET = ICON_YELLOW_OFFSET;
        static public int ICON_MERGE_INCLUSIVE_OFFSET = ICON_CYAN_OFFSET;
        static public int ICON_MERGE_EXCLUSIVE_OFFSET = ICON_ORANGE_OFFSET;
    }
    // This class is a bucket for data when nodes are copy or cut and pasted
    // These nodes may come from any (even one) config file.

    internal class ClipboardNodeData
    {
        public bool fSection;
        public string outerXml;

        public ClipboardNodeData()
        {
        }
        /// <summary>
        /// For a section, outerXml holds the whole section element. A null argument returns early,
        /// leaving fSection false and outerXml null.
        /// </summary>
        public ClipboardNodeData(XmlSectionTreeNode sectionNode)
        {
            if (null == sectionNode) return;
            fSection = true;
            outerXml = sectionNode.XSectionNode.OuterXml;
        }
        /// <summary>
        /// A null list view returns early, leaving outerXml null rather than empty.
        /// </summary>
        public ClipboardNodeData(XmlKeyListView keyListView)
        {
            if (null == keyListView) return;
            fSection = false;
            outerXml = "";
            ListViewItemEx lvi;
            // Elements are joined in SelectedIndices order with no wrapper element, so two
            // selected keys give "<a/><b/>". An empty selection leaves an empty string, and each
            // item's Tag must be an XmlElement or the cast throws.
            foreach (int index in keyListView.SelectedIndices)
            {
                lvi = (ListViewItemEx)keyListView.Items[index];
                outerXml += ((XmlElement)lvi.Tag).OuterXml;
            }
        }

    }

    // /////////////////////////////////////////////////////////////////////// //
    // Clipboard Stuff
    // /////////////////////////////////////////////////////////////////////// //

    public class DataObject : IDataObject
    {
        /// <summary>
        /// Keys are strings, and the Type-based overloads use Type.ToString(), the full type name,
        /// so a string is stored under "System.String".
        /// </summary>
        private System.Collections.Hashtable hTable;

        public DataObject()
        {
            // Constructor of DataObject
            hTable = new System.Collections.Hashtable();  
        }

        public DataObject(object data)
            : this()
        {
            // Constructor of DataObject 
            // data - Object that has to be stored in a the DataObject
            SetData(data);
        }

        public void SetData(object data)
        {
            // Sets the Data of the the Type Type(data)
            hTable.Add(data.GetType().ToString(), data);
        }
        public void SetData(string key, object data)
        {
            // Sets the Data under the given key
            hTable.Add(key, data);
        }


        public object GetData(string key)
        {
            // Gets the stored object for the given key
            try
            {
                // The Hashtable indexer returns null for a missing key; a null key throws, and the
                // catch turns that into null too.
                return hTable[key];
            }
            catch
            {
                return null;
            }
        }
        public object GetData(Type type)
        {
            return GetData(type.ToString());
        }

        public bool GetDataPresent(string key)
        {
            // Verifies if an object is stored under the given key
            return hTable.ContainsKey(key);
        }
        public bool GetDataPresent(Type type)
        {
            // Verifies if the object of Type dstype is present in DataObject
            // dstype - Type of Object which we are interested in
            return GetDataPresent(type.ToString());
        }

        public void Clear()
        {
            // Clears all the stored objects in this DataObject
            hTable.Clear();
        }
    }   //DataObject

    public class Clipboard
    {
        /// <summary>
        /// This is one slot shared by every caller in the process, null until the first
        /// SetDataObject. Nothing is written to the system clipboard.
        /// </summary>
        private static IDataObject data;

        public static void SetDataObject(IDataObject obj)
        {
            data = obj;
        }

        public static void SetDataObject(IDataObject obj, bool fPersist)
        {
            // fPersist has no effect; the object is stored exactly as in the one-argument
            // overload.
            SetDataObject(obj);
        }

        public static IDataObject GetDataObject()
        {
            return data;
        }
    }


    internal class XmlUICommon
    {
        /// <summary>
        /// Both cnd and cnd.outerXml must be non-null, because SetData calls GetType on them. The
        /// string entry sits under "System.String" beside the ClipboardNodeData entry.
        /// </summary>
        public static IDataObject CNDToDataObject(ClipboardNodeData cnd)
        {
            IDataObject d = new DataObject();
            d.SetData(cnd);
            // Allow outerXml to be pasted into an outside program
            d.SetData(cnd.outerXml);
            return d;
        }
        public static ClipboardNodeData DataObjectToCND(IDataObject data)
        {
            if (data == null)
                return null;

            ClipboardNodeData cnd = new ClipboardNodeData();
            // The temporary instance only supplies the lookup type, whose key is
            // "XmlConfigControls.ClipboardNodeData".
            if (!data.GetDataPresent(cnd.GetType()))
                return null;

            // If the stored object cannot be cast, the exception is swallowed, fRetrieved stays
            // false, and null is returned.
            bool fRetrieved = false;
            try
            {
                cnd = (ClipboardNodeData)data.GetData(cnd.GetType());
                fRetrieved = true;
            }
            catch (Exception) { }

            if (false == fRetrieved)
                return null;

            return cnd;
        }

        public static XmlDocumentFragment CreateDocFragFromString(XmlDocument xDoc, string outerXml)
        {
            bool fValidFragment = false;
            XmlDocumentFragment xdf = null;
            try
            {
                xdf = xDoc.CreateDocumentFragment();
                // Setting InnerXml parses the text in xDoc's context. Malformed XML throws here,
                // and the catch makes the method return null.
                xdf.InnerXml = outerXml;
                // Only the first child is validated, so later siblings pass unchecked. A first
                // child that is text or a comment fails this cast and also yields null.
                XmlElement e = (XmlElement)xdf.FirstChild;

                // Ensure the first conceived node is either a section, a key, 
                // or is the appropriate root.
                if (XmlConfigNode.IsSectionNode(e)
                 || XmlConfigNode.IsKeyNode(e)
                 || XmlConfigNode.IsReservedNode(e)
                 || XmlConfigNode.IsRootNode(e))
                {
                    fValidFragment = true;
                }
            }
            catch (Exception) { }

            if (fValidFragment == false)
                return null;
            // The fragment is owned by xDoc but not yet inserted; the caller must append it where
            // it belongs.
            return xdf;
        }

    }

    public class ListViewEx : ListView
    {

        public ListViewEx()
            : base()
        {
            View = View.Details;	// by default view column headers
        }

        /// <summary>
        /// The base StartEditing and EndEditing are empty, so calling them on a plain ListViewEx
        /// does nothing.
        /// </summary>
        public virtual void StartEditing(Control c, 
                                         ListViewItem Item, 
                                         int SubItem, 
                                         bool fEncrypted) {}

        public virtual void EndEditing(bool AcceptChanges) {}
    }
}   //namespace XmlConfigControls
