#pragma warning disable 0169

#pragma warning disable 1591

namespace XmlConfigControls
{

using System;
using System.Windows.Forms;

/// <summary>
/// Delegate for event handling.
/// </summary>
public delegate void SubItemEventHandler(object sender, SubItemEventArgs e);

}
