#pragma warning disable 0169

#pragma warning disable 1591

namespace XmlConfigControls
{
using System;
using System.Windows.Forms;

/// <summary>
/// Subitem events args.
/// </summary>
public class SubItemEventArgs : EventArgs
{
    
    /// <summary>Creates a new instance.</summary>
    public SubItemEventArgs(ListViewItem item, int subItem) 
    {
        // The two properties are read-only, so these values are fixed at construction.
        _subItemIndex = subItem;
        _item = item;
        
    }
    
    /// <summary>
    /// The -1 default never shows, because the only constructor always sets the field.
    /// </summary>
    private int _subItemIndex = -1;
    
    /// <summary>Gets the index of the subitem.</summary>
    public int SubItem
    {
        get
        {
            return _subItemIndex;
        }
    }
    
    private ListViewItem _item;
    
    /// <summary>Gets the listviewitem.</summary>
    public ListViewItem Item
    {
        get
        {
            return _item;
        }
    }
}

}
