/*
 * String constants for the four node kinds; internal, so they are visible only inside this
 * assembly.
 */
#pragma warning disable 1591


namespace XmlConfigurationDocument
{
	internal struct XmlConfigNodeTypes
	{
		public const string ROOT = "ConfigDoc";
		public const string RESERVED = "LANLETIXReserved";
		public const string SECTION = "Section";
		public const string KEY = "Key";
	}
}
