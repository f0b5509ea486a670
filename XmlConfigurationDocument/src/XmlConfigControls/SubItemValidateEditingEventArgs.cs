#pragma warning disable 0169

#pragma warning disable 1591

namespace XmlConfigControls
{
using System;
using System.Windows.Forms;

/// <summary>
/// Delegate for event handling.
/// </summary>
public class SubItemValidateEditingEventArgs : SubItemEventArgs
{
    
    /// <summary>Creates a new instance.</summary>
    public SubItemValidateEditingEventArgs(ListViewItem item, int subItem, string newVal, bool cancel) : base(item, subItem)
    {
        // Handlers may change NewVal and Cancel; the code that raised the event reads them back
        // after it returns.
        _text = newVal;
        _cancel = cancel;
        
    }
    
    private string _text = String.Empty;
    
    /// <summary>Gets the new subitem's text.</summary>
    public string NewVal
    {
        get
        {
            return _text;
        }
        set
        {
            _text = value;
        }
    }
    
    /// <summary>
    /// The true default is always replaced by the constructor argument.
    /// </summary>
    private bool _cancel = true;
    
    /// <summary>Gets or sets whether to cancel the editing.</summary>
    public bool Cancel
    {
        get
        {
            return _cancel;
        }
        set
        {
            _cancel = value;
        }
    }
}

}
