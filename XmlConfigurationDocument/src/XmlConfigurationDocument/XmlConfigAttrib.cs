/*
 * Public string constants used as attribute names; because they are const, their values are
 * compiled into every caller.
 */
#pragma warning disable 1591


namespace XmlConfigurationDocument
{
	public struct XmlConfigAttrib
	{
		public const string NAME = "name";
		public const string DESC = "desc";
		public const string FLAGS = "flags";
		public const string MIN = "min";
		public const string MAX = "max";
		public const string TYPE = "type";
		public const string ID = "id";
		public const string GROUP = "gr";
		public const string LIST = "list";
	}
}
