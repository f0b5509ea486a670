#pragma warning disable 1591


namespace XmlConfigurationDocument
{
	/// <summary>
	/// Summary description for XmlConfigRegValueTypes.
	/// </summary>
	public enum XmlConfigRegValueTypes
	{
		/// <summary>
		/// These values follow the Windows registry value types.
		/// </summary>
		REG_NONE                       = 0,   // no value
		REG_SZ                         = 1,   // string
		REG_EXPAND_SZ                  = 2,   // expand string
		REG_BINARY                     = 3,   // binary
		REG_DWORD                      = 4,   // dword
		/// <summary>
		/// Same value as REG_DWORD, so the two cannot be told apart at runtime.
		/// </summary>
		REG_DWORD_LITTLE_ENDIAN        = 4,   //   "
		REG_DWORD_BIG_ENDIAN           = 5,   //   "
		REG_LINK                       = 6,   // symbolic link
		REG_MULTI_SZ                   = 7,   // multistring
	}
}
