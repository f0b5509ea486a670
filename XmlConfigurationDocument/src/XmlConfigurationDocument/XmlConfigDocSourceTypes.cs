/*
 * Source kinds for XmlConfigDoc, numbered 0 to 4 in the order declared.
 */
#pragma warning disable 1591

namespace XmlConfigurationDocument
{
public enum XmlConfigDocSourceTypes
{
    XMLFILE,
    INIFILE,
    REGFILE,
    NONE,
    NONE_REGISTRY
}
}
