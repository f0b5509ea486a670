/*
 * Bit flags for a node. REGENTRYUSER equals REGENTRYMASK (TOP and HKEY together), so registry
 * kinds must be compared after masking, not tested bit by bit.
 */
#pragma warning disable 1591

using System;

namespace XmlConfigurationDocument
{
	[Flags]
	public enum XmlConfigNodeFlags
	{
		NONE = 0x00000000,
		DISABLED = 0x00000001,
		REGENTRYMASK = 0x00000006,
		REGENTRYTOP = 0x00000002,
		REGENTRYHKEY = 0x00000004,
		REGENTRYUSER = 0x00000006,
		READONLY = 0x00000008,
		ENCRYPTED = 0x00000020,
		LOCKED_NAME = 0x00000010,
		LOCKED_KEYS = 0x00000040,
		LOCKED_SUBSECTIONS = 0x00000080,
		MERGEMASK = 0x00000300,
		MERGE_REPLACE = 0x00000000,
		MERGE_INCLUSIVE = 0x00000100,
		MERGE_EXCLUSIVE = 0x00000200,
	}
}
