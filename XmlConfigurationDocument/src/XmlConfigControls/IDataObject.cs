#pragma warning disable 0169

#pragma warning disable 1591

namespace XmlConfigControls
{
using System;
using System.Windows.Forms;

/// <summary>
/// Interface for clipboard data.
/// </summary>
public interface IDataObject
{
    /// <summary>Set the DataObject's data.</summary>
    void SetData(object data);
    
    /// <summary>Gets the DataObject's data.</summary>
    object GetData(string key);
    
    /// <summary>Gets the DataObject's data.</summary>
    object GetData(Type type);
    
    /// <summary>Whether the DataObject is of the specified format.</summary>
    bool GetDataPresent(string key);
    
    /// <summary>Whether the DataObject is of the specified format.</summary>
    bool GetDataPresent(Type type);
}

}
