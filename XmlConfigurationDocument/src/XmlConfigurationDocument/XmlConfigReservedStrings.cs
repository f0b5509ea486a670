/*
 * Public const strings for reserved names: the version key, the registry data name, three APPRUN
 * names, a section name and an editor version key.
 */
#pragma warning disable 1591


namespace XmlConfigurationDocument
{
	public struct XmlConfigReservedStrings
	{
		public const string VERSIONKEY = "EXMVersion";
		public const string REGISTRYKEY = "RegistryData";
		
		public const string APPRUNKEY = "RunAppName";
		public const string APPRUNARGSKEY = "RunAppArgs";
		public const string APPRUNWAITKEY = "RunAppWait";

		public const string EZCONFIGSECTION = "EZConfigBC";
		public const string EDITORVERSIONKEY = "EditorVersion";
	}
}
