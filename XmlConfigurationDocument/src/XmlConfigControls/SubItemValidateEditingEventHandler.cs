#pragma warning disable 0169

#pragma warning disable 1591

namespace XmlConfigControls
{

/// <summary>
/// Delegate for event handling.
/// </summary>
public delegate void SubItemValidateEditingEventHandler(object sender, SubItemValidateEditingEventArgs e);

}
