/*
 * Verbatim strings holding three standard Windows registry root key names, which are public and
 * const.
 */
#pragma warning disable 1591


namespace XmlConfigurationDocument
{
	public struct XmlConfigRegStrings
	{
	    public const string HKCRSECTIONNAME	= @"HKEY_CLASSES_ROOT";
		public const string HKCUSECTIONNAME	= @"HKEY_CURRENT_USER";
		public const string HKLMSECTIONNAME	= @"HKEY_LOCAL_MACHINE";
	}
}
