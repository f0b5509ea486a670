/*
 * Lock bits whose values match the LOCKED_ bits of XmlConfigNodeFlags.
 */
#pragma warning disable 1591


namespace XmlConfigurationDocument
{
    public enum XmlConfigNodeLockFlags
    {
        LOCKED_NAME = 16,
        LOCKED_KEYS = 64,
        LOCKED_SUBSECTIONS = 128
    }
}
