#pragma warning disable 1591

using System.Windows.Forms;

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
    }
}
