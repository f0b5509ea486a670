#pragma warning disable 1591

using System.Windows.Forms;
using System.Drawing;

namespace XmlConfigControls
{
    /// <summary>
    /// Item for <see cref="ExtendedListView"/>.
    /// Support for item-subitem editing.
    /// </summary>
    public class ListViewItemEx: ListViewItem
    {
        public ListViewItemEx() : base () {}
        public ListViewItemEx(string text) : base (text) {}
        public ListViewItemEx(string[] items) : base (items) {}

        Color _foreColor;
        /// <summary>
        /// This new ForeColor hides the base member, so its value does not reach the drawn item.
        /// </summary>
        public Color ForeColor { get {return _foreColor;} set {_foreColor = value;} }
	    
        object _tag;
        /// <summary>
        /// This new Tag hides the base Tag, so code that sees a ListViewItem reads a different
        /// value.
        /// </summary>
        public object Tag { get {return _tag;} set {_tag = value;} }
    }
}
