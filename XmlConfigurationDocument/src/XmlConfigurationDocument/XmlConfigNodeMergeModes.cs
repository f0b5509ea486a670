/*
 * Merge modes whose values match the MERGE_ values of XmlConfigNodeFlags.
 */
#pragma warning disable 1591


namespace XmlConfigurationDocument
{
    public enum XmlConfigNodeMergeModes
	{
		REPLACE = 0x00000000,
		INCLUSIVE = 0x00000100,
		EXCLUSIVE = 0x00000200,
	}
}
