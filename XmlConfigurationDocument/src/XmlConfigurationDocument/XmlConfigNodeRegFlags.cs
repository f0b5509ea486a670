/*
 * Registry kinds whose values match the REGENTRY bits of XmlConfigNodeFlags.
 */
#pragma warning disable 1591


namespace XmlConfigurationDocument
{
	public enum XmlConfigNodeRegFlags
	{
		NONE = 0x00000000,
		REGENTRYTOP = 0x00000002,
		REGENTRYHKEY = 0x00000004,
		REGENTRYUSER = 0x00000006,
	}
}
