/*
 * Builds the XML tree held by an XmlConfigDoc from one of three kinds of source file: an XML file
 * loaded as is, a text file of [section] headers and name=value lines, or a registry export. The
 * two text readers work line by line. Headers become sections and value lines become keys, while
 * lines starting with ';' become either description text or disabled nodes. After a text-file
 * parse, a fixed chain of Convert methods looks for signature sections or keys; the first one that
 * claims the file reshapes it (renaming, moving and locking nodes, rewriting old paths and adding
 * default keys) and ends the chain. Every loader sets xDoc.doc to null and rethrows when reading
 * fails, and the registry reader uses GetNextString to split quoted names and values.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace XmlConfigurationDocument
{
	/// <summary>
	/// XmlConfigImport
	/// Static class to provide import mechanism from any external documents to any 
	/// XmlConfigurationDocument type.
	/// </summary>
	internal class XmlConfigImport
	{
		/// <summary>
		/// Every member is static and works only on the XmlConfigDoc passed to it; the constructor
		/// holds no state.
		/// </summary>
		public XmlConfigImport()
		{
		}

		/// <summary>
		/// On success xDoc.doc holds the parsed tree. On any load failure doc is left null and the
		/// exception is passed back to the caller.
		/// </summary>
		static internal void CreateFromXMLFile(XmlConfigDoc xDoc, string filename)
		{
			XmlTextReader xmlTextReader = null;
			try
			{
				// A fresh XmlDocument is assigned before loading, so any earlier tree is dropped
				// even if the load then fails.
				xDoc.doc = new XmlDocument();
				xmlTextReader = new XmlTextReader(filename);
				// With no resolver, references to external resources such as a DTD are not fetched
				// while reading.
				xmlTextReader.XmlResolver = null;
				// Whitespace-only text between elements is skipped, so the ChildNodes lists later
				// walked by the helpers are not padded with whitespace nodes.
				xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
				xDoc.doc.Load(xmlTextReader);
			}
			catch (Exception handle)
			{
				// Leaves no half-loaded document behind before the error goes up.
				xDoc.doc = null;
				throw handle;
			}
			finally
			{
				// Runs whether loading succeeded or threw, so the file handle is released in both
				// cases.
				if (xmlTextReader != null)
					xmlTextReader.Close();
			}
		}

        /// <summary>
        /// Walks a section tree depth first and passes the value and description of each key
        /// through UpdateString, writing each non-empty one back even when nothing changed.
        /// Subsections are handled by recursion. Child nodes that are neither keys nor sections are
        /// ignored, and the descriptions of the sections themselves are not rewritten.
        /// </summary>
        static private void UpdateKeyStrings(XmlElement xSection)
        {
            string text;
            string desc;

            foreach (XmlNode node in xSection.ChildNodes)
            {
                if (XmlConfigNode.IsKeyNode(node))
                {
                    text = XmlConfigNode.GetKeyValueRaw(node as XmlElement);
                    // Empty values are skipped, so no key gets a value written back that it did
                    // not already have.
                    if (text != "")
                    {
                        UpdateString(ref text);
                        XmlConfigNode.SetKeyValue(node as XmlElement, text);
                    }
                    desc = XmlConfigNode.GetNodeDescription(node as XmlElement);
                    if (desc != "")
                    {
                        UpdateString(ref desc);
                        XmlConfigNode.SetNodeDescription(node as XmlElement, desc);
                    }
                }
                else if (XmlConfigNode.IsSectionNode(node))
                {
                    UpdateKeyStrings(node as XmlElement);
                }
            }
        }

        /// <summary>
        /// Pairs of old text and its replacement, applied in row order by UpdateString. The first
        /// column must be lower case because it is matched against a lower-cased copy of the text;
        /// the second column is inserted exactly as written. Because the path rows come first, a
        /// path is renamed before the file-name rows are checked.
        /// </summary>
        static readonly string[,] StringsToUpdate = 
	    {
            {"\\program files\\utils", "\\program files\\power tools"},
            {"/program files/utils", "/program files/power tools"},
		    { "autorun.ini", "Autorun.exm" }, 
            { "rasman.ini", "Rasman.exm" }, 
            { "scanwedge.ini", "Scanwedge.exm" }, 
            { "rfsettings.ini", "Rfsettings.exm" }, 
            { "scandemo.ini", "ScanDemo.exm" }, 
            { "imagedemo.ini", "ImageDemo.exm" }, 
            { "utilsmenu.ini", "PowerToolsMenu.exm" },
            { ".mnu", ".exm" }
	    };

        static private void UpdateString(ref string text)
        {
            for (int x = 0; x < StringsToUpdate.GetLength(0); x++)
            {
                // The index is found in a lower-cased copy but is used to cut the original string,
                // so the characters outside the match keep their case.
                int result = text.ToLower().IndexOf(StringsToUpdate[x, 0]);

                if (result != -1)
                {
                    
                    text = text.Substring(0, result) + StringsToUpdate[x, 1] + text.Substring(result + StringsToUpdate[x, 0].Length);
                }
            }
        }

		/// <summary>
		/// Recognises a file whose root holds sections named Program0 to Program98 and turns them
		/// into named entries under a new Programs section. Returns false only when no such section
		/// exists, so the next converter can try. Returns true both after converting and when the
		/// user declines, and either way CreateFromINIFile stops its chain. With fBatch set no
		/// question is asked and conversion always goes ahead.
		/// </summary>
		static private bool ConvertAutoRun(XmlConfigDoc xDoc, bool fBatch)
		{
			bool fIsAutorun = false;

			// Autorun files look something like this:
			//
			//		[Program0]
			//			Program=\Program Files\Ignoremenu.exe
			//		[Program1]
			//			Program=\Program Files\Caliserv.exe
			//		[Program2]
			//			Program=\Program Files\Hhpstart.exe
			//		[Program3]
			//			Program=\Program Files\Hhpstartup.exe
			//		[Program4]
			//			Program=\Program Files\Hhpstartz.exe
			//		[Program5]
			//			Program=\Honeywell\Util.exe
			//			Args=/hide
			//		[Program6]
			//			Program=\windows\Setdeviceinfo.exe
			//		[Program7]
			//			Program=\Program Files\Autorun.exe
			//			Args=/restart "storage card"

			XmlElement xProgSection;
			// Created on the first Program section found, so a file without any gets no Programs
			// section.
			XmlElement xProgramNodesSection = null;

			// we see if by any chance the root has Program<x> embedded sections
			int i;
			// Each number is probed in turn and a gap does not end the scan, so Program0 and
			// Program5 are both found even when Program1 to Program4 are missing.
			for (i = 0; i < 99; i++)
			{
				xProgSection = XmlConfigNode.FindSectionByName(xDoc.Root, "Program" + i.ToString());
				if (xProgSection != null)
				{
					// The question is asked once, on the first match and before anything has
					// changed, so answering No leaves the document exactly as parsed.
					if (!fIsAutorun)
					{
						if (!fBatch)
						{
							DialogResult result = MessageBox.Show("The selected file can be imported as an Autorun configuration file. Select 'Yes' to convert, 'No' to open with no conversion", "EZConfig File Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

							if (result == DialogResult.No)
								return true; // no conversion will be done, the target file is correctly opened now
						}

						fIsAutorun = true;
					}

					if (xProgramNodesSection == null)
					{
						// The container is created once and set to exclusive merge mode; each
						// converted program section is moved into it below.
						xProgramNodesSection = XmlConfigNode.AddChildSection(xDoc.Root, null, "Programs", "Contains the applications to execute during the boot phase. Applications are executed sequencially, in the order they are listed.");
						XmlConfigNode.SetNodeMergeMode(xProgramNodesSection, XmlConfigNodeMergeModes.EXCLUSIVE);
					}

					// first thing to do is convert content of section name from numbers to words
					string strName = XmlConfigNode.GetNodeName(xProgSection);
					XmlElement xKey;

					if (strName != null)
					{
						// The new name comes from the Program key's path, not the section name.
						// Example: "\Program Files\Hhpstart.exe" gives "Hhpstart".
						strName = XmlConfigNode.GetKeyValueRaw(XmlConfigNode.FindKeyByName(xProgSection, "Program"));

						// truncate at last .exe extension
						int start, len;

						// With no backslash start is -1 and the name begins at the first
						// character, so "Setdeviceinfo.exe" gives "Setdeviceinfo".
						start = strName.LastIndexOf('\\');
						// A file name with no '.' of its own is kept whole.
						len = strName.LastIndexOf('.');
						// Example: "\dir.v2\tool" has its last '.' at 4 and its last backslash at
						// 7, so len becomes 12 and the name is "tool".
						if (len <= start)
							len = strName.Length;
						strName = strName.Substring(start + 1, len - start - 1);

						// capitalize first letter
						strName = (strName.ToUpper())[0] + strName.Substring(1);

						// special cases
						if (strName.ToLower() == "autorun")
						{
							// Several entries would otherwise all be named "Autorun", and the Args
							// key tells them apart. "/reset" must match the whole value (ignoring
							// case), while "storage card" may appear anywhere, as in /restart
							// "storage card". An entry with other args or no Args key keeps the
							// name "Autorun".
							xKey = XmlConfigNode.FindKeyByName(xProgSection, "Args");
							if (xKey != null)
							{
								string strKeyValue = XmlConfigNode.GetKeyValueRaw(xKey);

								if (strKeyValue.ToLower() == "/reset")
									strName = "Reset";
                                else if (strKeyValue.ToLower().IndexOf("storage card") != -1)
									strName = "Autorun SC";
							}
						}


						// The comparison ignores case because the first letter was just
						// upper-cased.
						if (strName.ToLower() == "cestartup")
							strName = "TwinClient";


						// Makes the name unique among the sections already inside Programs: a
						// second "Hhpstart" becomes "Hhpstart 2" and a third "Hhpstart 3".
						// Numbering starts at 2 because the first copy keeps the plain name.
						int index = 1;
						string strTemp = strName;
						while (XmlConfigNode.FindSectionByName(xProgramNodesSection, strTemp) != null)
						{
							index++;
							strTemp = strName + ' ' + index.ToString();
						}

						strName = strTemp;
					}

                    // The section keeps its keys, takes the derived name, has its name and keys
                    // locked, and is then moved under Programs.
                    XmlConfigNode.SetNodeName(xProgSection, strName);
                    XmlConfigNode.LockNode(xProgSection, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);
                    XmlConfigNode.MoveNode(xProgramNodesSection, null, xProgSection);
					// Compares the final name, so an entry renamed "Setdeviceinfo 2" by the
					// uniqueness step gets no DeviceConfig companion.
					if (strName.ToLower() == "setdeviceinfo")
					{
						//[setdeviceinfo]
						//	sdi_program=\program files\power tools\deviceconfig.exe
						//	sdi_args=/q /boot
						//	sdi_wait=1
						//	sdi_startoption=COLDBOOT, WARMBOOT
						XmlElement xSDI = XmlConfigNode.AddChildSection(xProgramNodesSection, xProgSection, "DeviceConfig", "Sets up system configuration");
						// All four keys are fixed values and are not taken from the imported
						// section.
						XmlConfigNode.AddNewKey(xSDI, null, "Program", @"\program files\power tools\deviceconfig.exe", "");
						XmlConfigNode.AddNewKey(xSDI, null, "Args", "/q /boot", "");
						XmlConfigNode.AddNewKey(xSDI, null, "Wait", "1", "");
						XmlConfigNode.AddNewKey(xSDI, null, "StartOption", "COLDBOOT, WARMBOOT", "");
                        XmlConfigNode.LockNode(xSDI, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);
					}
				}
			}

			// root has no "Program<x>" sections embedded, it is not an Autorun ini
			// So it can be anything else, or nothing at all, unknown INI that is
			if (fIsAutorun == false)
				return false;

            // right here we have something that will boot we can convert INI to EXM
            // and proceed to opening it in this EZConfig instance

            UpdateKeyStrings(xDoc.Root);

            // remove sections that are not carried over
			XmlElement xSYSTEM = XmlConfigNode.FindSectionByName(xDoc.Root, "Sychip Pegasus");
			// Each of these two sections is removed only when present; a missing one is not an
			// error.
			if (xSYSTEM != null)
				XmlConfigNode.RemoveNode(xDoc.Root, xSYSTEM);

			xSYSTEM = XmlConfigNode.FindSectionByName(xDoc.Root, "LANLETIXStartup");
			if (xSYSTEM != null)
				XmlConfigNode.RemoveNode(xDoc.Root, xSYSTEM);

			// bug 89 - exm format has root read-only now
			XmlConfigNode.LockNode(xDoc.Root, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS | XmlConfigNodeLockFlags.LOCKED_KEYS);
			// The suffix is appended to the root's existing description, so the document records
			// which format it was converted from.
			XmlConfigNode.SetNodeDescription(xDoc.Root, XmlConfigNode.GetNodeDescription(xDoc.Root) + " [Automatically converted from AutoRun INI file]");

			// bug 106 - interrant bug
            XmlElement xSettings = XmlConfigNode.FindSectionByName(xDoc.Root, "Settings");
			// Settings is optional. When present, its name and keys are locked and its Version
			// key, if any, is made read-only.
			if (xSettings != null)
			{
                XmlConfigNode.LockNode(xSettings, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);

				XmlElement xKey = XmlConfigNode.FindKeyByName(xSettings, "Version");
				if (xKey != null)
                    XmlConfigNode.SetNodeReadOnly(xKey);
			}

			return true;
		}

		/// <summary>
		/// Recognises a menu file by a MenuEntries section in the root. Keys named "0" to "98" in
		/// that section each give the name of a root section holding one menu item. Each item found
		/// is locked, moved into MenuEntries and has its index key removed, so the index keys are
		/// replaced by the item sections themselves. The method then adds a hidden disabled item,
		/// rewrites old paths, locks the structure, fills in Settings and registers the reserved
		/// run keys. As with the other converters, false means the file is not this format, and
		/// true ends the chain even when the user declines.
		/// </summary>
		static private bool ConvertEZMenu(XmlConfigDoc xDoc, bool fBatch)
		{
            // bug 126 - change in ezmenu file format (new file : names are now file names, old file name is the name from the ini
            // and we need to rename the section with the name that is in the old menu style

			XmlElement xMenu = XmlConfigNode.FindSectionByName(xDoc.Root, "MenuEntries");

			// Without MenuEntries the next converter in the chain gets its turn.
			if (xMenu == null)
				return false;

			if (!fBatch)
			{
				DialogResult result = MessageBox.Show("The selected file can be imported as an EZMenu file. Select 'Yes' to convert, 'No' to open with no conversion", "EZConfig File Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				if (result == DialogResult.No)
					return true; // no conversion will be done, the target file is correctly opened now
			}

			// iterate over values and rename sections that does match as they are originally
			for (int i = 0; i < 99; i++)
			{
				// Index keys are looked up by number, so gaps are skipped and items are moved in
				// ascending index order. An index whose named section is not found keeps its key
				// in MenuEntries.
				XmlElement key = XmlConfigNode.FindKeyByName(xMenu, i.ToString());
				if (key != null)
				{
					string refSection = XmlConfigNode.GetKeyValueRaw(key);

					XmlElement s = XmlConfigNode.FindSectionByName(xDoc.Root, refSection);
					if (s != null)
					{
                        // The item section gets the subsection lock and each of its direct keys
                        // gets the name lock before the section is moved.
                        XmlConfigNode.LockNode(s, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS);
						foreach (XmlNode node in s.ChildNodes)
						{
							if (XmlConfigNode.IsKeyNode(node))
                                XmlConfigNode.LockNode(node as XmlElement, XmlConfigNodeLockFlags.LOCKED_NAME);
						}

						XmlConfigNode.MoveNode(xMenu, null, s);
                        XmlConfigNode.RemoveNode(xMenu, key);
					}
				}
			}

            XmlElement xSection;

            // The hidden item is built after the indexed items have been moved in. It gets the
            // same locks they got and is disabled.
            xSection = XmlConfigNode.AddChildSection(xMenu, null, "EZConfig_Hidden", "");
            XmlConfigNode.AddNewKey(xSection, null, "Name", "", "");
            XmlConfigNode.AddNewKey(xSection, null, "Description", "Launches EZConfig in silent mode", "");
            XmlConfigNode.AddNewKey(xSection, null, "CommandLine", @"\honeywell\ezconfigppc.exe", "");
            XmlConfigNode.AddNewKey(xSection, null, "CommandArgs", "/q /e /u", "");
            XmlConfigNode.AddNewKey(xSection, null, "Password", "", "");
            XmlConfigNode.AddNewKey(xSection, null, "HotKey", "42", "");
            XmlConfigNode.AddNewKey(xSection, null, "StartOption", "Imager", "");
            XmlConfigNode.DisableNode(xSection);
            XmlConfigNode.LockNode(xSection, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS);
            foreach (XmlNode node in xSection.ChildNodes)
                XmlConfigNode.LockNode(node as XmlElement, XmlConfigNodeLockFlags.LOCKED_NAME);

            // walk through stuff and update stuff
            UpdateKeyStrings(xDoc.Root);

            // force root to match EZMenu defaults
            XmlConfigNode.LockNode(xMenu, XmlConfigNodeLockFlags.LOCKED_KEYS);
            // Keys in MenuEntries are locked and exclusive mode is set only after every move and
            // addition into it has been made.
            XmlConfigNode.SetNodeMergeMode(xMenu, XmlConfigNodeMergeModes.EXCLUSIVE);

            // bug 89 - exm format has root read-only now (converting from INI now)
            XmlConfigNode.LockNode(xDoc.Root, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS | XmlConfigNodeLockFlags.LOCKED_KEYS);
            XmlConfigNode.SetNodeDescription(xDoc.Root, XmlConfigNode.GetNodeDescription(xDoc.Root) + " [Automatically converted from Menu file]");

			// bug 104 - Add new entries to Settings section 
			XmlElement xSettings = XmlConfigNode.FindSectionByName(xDoc.Root, "Settings");
			
			// Settings is optional. When present, Version and Sig become read-only and Sig is
			// overwritten with a fixed value whatever it held. The two newer keys are added with
			// their defaults only when missing.
			if (xSettings != null)
			{
                XmlConfigNode.LockNode(xSettings, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);

				XmlElement xVersion = XmlConfigNode.FindKeyByName(xSettings, "Version");
				if (xVersion != null)
					XmlConfigNode.SetNodeReadOnly(xVersion);

				XmlElement xSig = XmlConfigNode.FindKeyByName(xSettings, "Sig");
				if (xSig != null)
				{
					XmlConfigNode.SetKeyValue(xSig, "EZMenu");
					XmlConfigNode.SetNodeReadOnly(xSig);
				}

				XmlElement xCaption = XmlConfigNode.FindKeyByName(xSettings, "Caption");
				if (xCaption != null)
				{
					string caption = XmlConfigNode.GetKeyValueRaw(xCaption);
					// Only the exact, case-sensitive caption "Utils" is renamed; any other caption
					// is kept.
					if (caption == "Utils")
					{
						XmlConfigNode.SetKeyValue(xCaption, "Power Tools");
					}
				}

				if (XmlConfigNode.FindKeyByName(xSettings, "MaskPassword") == null)
					XmlConfigNode.AddNewKey(xSettings, null, "MaskPassword", "1", "Defines if characters input into password dialogs should be masked (Default=1):\r\n0=Disable\r\n1=Enable");

				if (XmlConfigNode.FindKeyByName(xSettings, "TodayScreenSessionTimeout") == null)
                    XmlConfigNode.AddNewKey(xSettings, null, "TodayScreenSessionTimeout", "0", "Sets the Today Screen session timeout.  The value specifies the number of hours before the device will return to the today screen when the device if left suspend mode (Default=0).  Set to 0 to disable.");
			}

			// transpose exit description from exit to hmenu to match new behaviour
			XmlElement xSectExit = XmlConfigNode.FindSectionByName(xMenu, "Exit");
			// The Exit item's description moves up to MenuEntries, and the Exit item is left with
			// an empty one.
			if (xSectExit != null)
			{
				XmlConfigNode.SetNodeDescription(xMenu, XmlConfigNode.GetNodeDescription(xSectExit));
				XmlConfigNode.SetNodeDescription(xSectExit, "");
			}

            // reapply reserved keys after modifications
            xDoc.SetReservedAppRunKeys(@"\Program Files\Power Tools\EZMenu.exe", "/exm %filename", false);

			return true;
		}


		/// <summary>
		/// Recognises a file by a VKMapping section in the root. Symbologies and VKMapping get the
		/// subsection lock and exclusive merge mode. Every other root section has its name and keys
		/// locked, Settings also has its Version made read-only, and Decode gets a
		/// DefaultEnabledSymbologies key. The method then adds a Formatting section holding a
		/// disabled MyFormat sample and registers the reserved run keys.
		/// </summary>
		static private bool ConvertScanwedge(XmlConfigDoc xDoc, bool fBatch)
		{
			XmlElement xSection = XmlConfigNode.FindSectionByName(xDoc.Root, "VKMapping");
			if (xSection == null)
				return false;

			if (!fBatch)
			{
				DialogResult result = MessageBox.Show("The selected file can be imported as an Scanwedge configuration file. Select 'Yes' to convert, 'No' to open with no conversion", "EZConfig File Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				if (result == DialogResult.No)
					return true; // no conversion will be done, the target file is correctly opened now
			}

            // right here we have something that will boot we can convert INI to EXM
            // and proceed to opening it in this EZConfig instance

			// bug 89 - exm format has root read-only now
			XmlConfigNode.LockNode(xDoc.Root, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS | XmlConfigNodeLockFlags.LOCKED_KEYS);
			XmlConfigNode.SetNodeDescription(xDoc.Root, XmlConfigNode.GetNodeDescription(xDoc.Root) + " [Automatically converted from Scanwedge INI file]");

			// lock root common sections
			foreach (XmlNode xNode in xDoc.Root.ChildNodes)
			{
				if (XmlConfigNode.IsSectionNode(xNode))
				{
					string strName = XmlConfigNode.GetNodeName(xNode as XmlElement);

					// The name is lower-cased for the switch, so section names match in any case.
					switch (strName.ToLower())
					{
						case "symbologies":
							XmlConfigNode.LockNode(xNode as XmlElement, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS);
							XmlConfigNode.SetNodeMergeMode(xNode as XmlElement, XmlConfigNodeMergeModes.EXCLUSIVE);

							// symbologies and subsections of root for EXM file are now locked, even names of sections
							foreach (XmlNode xKey in xNode.ChildNodes)
							{
								// Only key children of Symbologies get the name lock; subsections
								// inside it are left as they are.
								if (XmlConfigNode.IsKeyNode(xKey))
                                    XmlConfigNode.LockNode(xKey as XmlElement, XmlConfigNodeLockFlags.LOCKED_NAME);
							}

							break;

						case "vkmapping":
							XmlConfigNode.LockNode(xNode as XmlElement, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS);
                            XmlConfigNode.SetNodeMergeMode(xNode as XmlElement, XmlConfigNodeMergeModes.EXCLUSIVE);
							break;

						default:
							// bug 89 - exm format has root read-only now
                            XmlConfigNode.LockNode(xNode as XmlElement, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);

							// bug 173 - interrant bug
							if (strName.ToLower() == "settings")
							{
                                XmlElement xVersion = XmlConfigNode.FindKeyByName(xNode as XmlElement, "Version");
								if (xVersion != null)
									XmlConfigNode.SetNodeReadOnly(xVersion);
							}

							// bug 174 - EnabledSymbologies not supported on CE
							if (strName.ToLower() == "decode")
							{
								// The key is added to a section named decode with "0" as its
								// value; its description lists the three accepted values.
								XmlConfigNode.AddNewKey(xNode as XmlElement, null, "DefaultEnabledSymbologies", "0", "Specifies which symbologies should be enabled initially, before processing the 'Symbologies' section. \r\n0 = Use internal list (Default)\r\n1 = All symbologies are disabled initially. Use the 'Symbologies' section to list the specific symbologies you want to enable.\r\n2 = All symbologies are enabled initially. Use the 'Symbologies' section to list the specific symbologies you want to disable.");
							}
							break;
					}
				}
			}

			// bug 108 - symbologies for legacy INI did not contains all symbologies
            XmlElement xSymbologies = XmlConfigNode.FindSectionByName(xDoc.Root, "Symbologies");
            {
                // xSymbologies is null when the file has no Symbologies section and is passed to
                // AddChildSection as its second argument in either case. The extra braces only
                // scope this block, and the method always returns true from inside it.
                XmlElement xFormatting = XmlConfigNode.AddChildSection(xDoc.Root, xSymbologies, "Formatting", "Describes the data formatting operations that will be applied to the barcode data.\r\n" +
                                                    "The following commands apply to the 'Format' key in each data format section:\r\n" +
                                                    "Note: xx and ss stand for hex values of a character (00-FF), nn for a numeric count (00-99).\r\n" +
                                                    "Send Commands\r\n" +
                                                    "F1xx : Send all characters followed by 'xx' key or function code, starting from current cursor position. \r\n" +
                                                    "F2nnxx : Send 'nn' characters followed by 'xx' key or function code, starting from current cursor position.\r\n" +
                                                    "F3ssxx : Send up to but not including ‘ss?character (Search and Send) starting from current cursor position, leaving cursor pointing to ‘ss?character followed by 'xx' key or function code.\r\n" +
                                                    "F4xxnn : Send 'xx' character 'nn' times (Insert) leaving cursor in current cursor position.\r\n" +
                                                    "E9nn : Send all but the last 'nn' characters, starting from the current cursor position. \r\n" +
                                                    "\r\nMove Commands\r\n" +
                                                    "F5nn : Move the cursor ahead 'nn' characters from current cursor position.\r\n" +
                                                    "F6nn : Move the cursor back 'nn' characters from current cursor position.\r\n" +
                                                    "F7 : Move the cursor to the beginning of the data string.\r\n" + 
                                                    "EA : Move the cursor to the end of the data string.\r\n" +
                                                    "\r\nSearch Commands\r\n" +
                                                    "F8xx : Search ahead for 'xx' character from current cursor position, leaving cursor pointing to 'xx' character. \r\n" +
                                                    "F9xx : Search back for 'xx' character from current cursor position, leaving cursor pointing to 'xx' character.\r\n" +
                                                    "E6xx : Search ahead for the first non 'xx' character from the current cursor position, leaving cursor pointing to non 'xx' character.\r\n" +
                                                    "E7xx : Search back for the first non 'xx' character from the current cursor position, leaving cursor pointing to non 'xx' character. \r\n" +
                                                    "\r\nMiscellaneous Commands\r\n" +
                                                    "FExx : Compare character in current cursor position to the character 'xx'. If characters are equal, increment cursor. If characters are not equal, no format nmatch.\r\n" +
                                                    "EC : Check to make sure there is an ASCII number at the current cursor position.If character is not numeric, format is aborted.\r\n" +
                                                    "ED : Check to make sure there is a non-numeric ASCII character at the current cursor position. If character is numeric, format is aborted.\r\n" +
                                                    "FBnnxxyy . .zz : Suppress all occurrences of up to 15 different characters, starting at the current cursor position, as the cursor is advanced by other commands. When the FC command is encountered, the suppress function is terminated. The cursor is not moved by the FB command. nn is a count of the number of suppressed characters in the list and xxyy .. zz is the list of characters to be suppressed. \r\n" +
                                                    "FC : Disables suppress filter and clear all suppressed characters. \r\n" +
                                                    "E4nnxx1xx2yy1yy2...zz1zz2 : Replaces up to 15 characters in the data string with user specified characters. Replacement continues until the E5 command is encountered. nn is the total count of both characters to be replaced plus replacement characters; xx1 defines characters to be replaced and xx2 defines replacement characters, continuing through zz1 and zz2.\r\n" +
                                                    "E5 : Terminates character replacement.");

                // Formatting gets its keys locked and exclusive merge mode; MyFormat below gets
                // replace mode instead.
                XmlConfigNode.LockNode(xFormatting, XmlConfigNodeLockFlags.LOCKED_KEYS);
                XmlConfigNode.SetNodeMergeMode(xFormatting, XmlConfigNodeMergeModes.EXCLUSIVE);

                // MyFormat is a sample entry: the section and all three of its keys are disabled.
                // Format starts as "F100", and CodeID and Length start empty.
                XmlElement xFormat = XmlConfigNode.AddChildSection(xFormatting, null, "MyFormat", "");

                XmlConfigNode.LockNode(xFormat, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);
                XmlConfigNode.SetNodeMergeMode(xFormat, XmlConfigNodeMergeModes.REPLACE);

                XmlConfigNode.DisableNode(xFormat);
                XmlConfigNode.DisableNode(XmlConfigNode.AddNewKey(xFormat, null, "Format", "F100", "Format string to apply to barcode data.\r\nSpaces can be used between commands, but not within command's arguments."));
                XmlConfigNode.DisableNode(XmlConfigNode.AddNewKey(xFormat, null, "CodeID", "", "Example Devices' Code ID that the barcode's symbology must have for the format to be applied. The Code ID is a single character, case-senstivie: Example: set CodeID=j to apply the format to Code 128 only.\r\nLeave empty or disabled to apply to all symbologies."));
                XmlConfigNode.DisableNode(XmlConfigNode.AddNewKey(xFormat, null, "Length", "", "Length that the barcode data must have for the format to be applied.\r\nLeave empty or disabled to apply to any length"));

                // The reserved run keys are set last, after all structural changes to the
                // document.
                xDoc.SetReservedAppRunKeys(@"\program files\power tools\scanwedge.exe", "/restart /exm %filename", false);

                return true;
            }
		}

		/// <summary>
		/// Recognises a file by a Settings section that holds a Connectoid key. Requiring both
		/// means that a Settings section alone is left for the later Settings-based converters.
		/// Besides locking the root and Settings, it only adds default keys that are missing and
		/// sets the reserved run keys, so existing keys and values are not changed.
		/// </summary>
		static private bool ConvertRasMan(XmlConfigDoc xDoc, bool fBatch)
		{
			XmlElement xSection = XmlConfigNode.FindSectionByName(xDoc.Root, "Settings");
			if (xSection == null)
				return false;

			// check for signature
			if (XmlConfigNode.FindKeyByName(xSection, "Connectoid") == null)
				return false;

			if (!fBatch)
			{
				DialogResult result = MessageBox.Show("The selected file can be imported as a RasMan configuration file. Select 'Yes' to convert, 'No' to open with no conversion", "EZConfig File Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				if (result == DialogResult.No)
					return true; // no conversion will be done, the target file is correctly opened now
			}

            // right here we have something that will boot we can convert INI to EXM
            // and proceed to opening it in this EZConfig instance

			// bug 89 - exm format has root read-only now
			XmlConfigNode.LockNode(xDoc.Root, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS | XmlConfigNodeLockFlags.LOCKED_KEYS);
			XmlConfigNode.SetNodeDescription(xDoc.Root, XmlConfigNode.GetNodeDescription(xDoc.Root) + " [Automatically converted from RasMan INI file]");

			// Each default below is added only when a key of that name is absent, so a partial
			// file is brought up to the full key set.
			XmlConfigNode.LockNode(xSection, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);
			// Keys are added only when missing, so values already in the file are never
			// overwritten or repeated.
			if (XmlConfigNode.FindKeyByName(xSection, "AudioNotification") == null)
				XmlConfigNode.AddNewKey(xSection, null, "AudioNotification", "1", "Enable and disable audio notifications:\r\n0=Disable\r\n1=Enable.");
			if (XmlConfigNode.FindKeyByName(xSection, "AutoConnectOnDock") == null)
				XmlConfigNode.AddNewKey(xSection, null, "AutoConnectOnDock", "1", "Enable and disable automatic connection when the device is docked:\r\n0=Disable\r\n1=On AC Power Event\r\n2=On  RS232/USB Connect Event");
			if (XmlConfigNode.FindKeyByName(xSection, "AutoConnectOnStartUp") == null)
				XmlConfigNode.AddNewKey(xSection, null, "AutoConnectOnStartUp", "1", "Enable and disable automatic connection when RASMan is started:\r\n0=Disable\r\n1=Enable\r\n\r\nNote: RASMan will only initiate a connection if the device is docked and AC power is detected.");
			if (XmlConfigNode.FindKeyByName(xSection, "ConnectDelay") == null)
				XmlConfigNode.AddNewKey(xSection, null, "ConnectDelay", "1000", "Specify connect delay in ms (i.e 1000 is 1 second");
			if (XmlConfigNode.FindKeyByName(xSection, "Debug") == null)
				XmlConfigNode.AddNewKey(xSection, null, "Debug", "0", "Enable and disable logging of debug information to /honeywell/rasman.log:\r\n0=Disable\r\n1=Enable");
			if (XmlConfigNode.FindKeyByName(xSection, "DisableActiveSync") == null)
				XmlConfigNode.AddNewKey(xSection, null, "DisableActiveSync", "1", "Enable and disable automatic connection to ActiveSync when RASman is running:\r\n0=Disable\r\n1=Enable");
			if (XmlConfigNode.FindKeyByName(xSection, "Retry") == null)
				XmlConfigNode.AddNewKey(xSection, null, "Retry", "10", "Specify retry count.");
			if (XmlConfigNode.FindKeyByName(xSection, "RetryDelay") == null)
				XmlConfigNode.AddNewKey(xSection, null, "RetryDelay", "500", "Specify retry delay in ms (i.e 1000 is 1 second)");
			if (XmlConfigNode.FindKeyByName(xSection, "ShowError") == null)
				XmlConfigNode.AddNewKey(xSection, null, "ShowError", "1", "Enables or disables error messages:\r\n0=Disable\r\n1=Enable");
			if (XmlConfigNode.FindKeyByName(xSection, "ShowStatus") == null)
				XmlConfigNode.AddNewKey(xSection, null, "ShowStatus", "1", "Enables or disables status dialogs:\r\n0=Disable\r\n1=Enable");
			if (XmlConfigNode.FindKeyByName(xSection, "StatusMessageDelay") == null)
				XmlConfigNode.AddNewKey(xSection, null, "StatusMessageDelay", "25", "Specify a delay in ms (i.e 1000 is 1 second) to apply after status and error messages are displayed");
			if (XmlConfigNode.FindKeyByName(xSection, "StopOnCriticalError") == null)
				XmlConfigNode.AddNewKey(xSection, null, "StopOnCriticalError", "1", "Forces RASMan to stop on errors:\r\n0=Disable\r\n1=Enable");
			if (XmlConfigNode.FindKeyByName(xSection, "TrayIcon") == null)
				XmlConfigNode.AddNewKey(xSection, null, "TrayIcon", "1", "Enables or disables the RASMan tray icon:\r\n0=Disable\r\n1=Enable");

            xDoc.SetReservedAppRunKeys(@"\program files\power tools\rasman.exe", "/restart /exm %filename", false);

			return true;
		}

        /// <summary>
        /// Recognised by a Settings section that holds a PortDecode key. Conversion only locks the
        /// root and Settings and sets the reserved run keys; no keys are added and no values
        /// change.
        /// </summary>
        static private bool ConvertRFSettings(XmlConfigDoc xDoc, bool fBatch)
		{
			XmlElement xSection = XmlConfigNode.FindSectionByName(xDoc.Root, "Settings");
			if (xSection == null)
				return false;

			// check for signature
			if (XmlConfigNode.FindKeyByName(xSection, "PortDecode") == null)
				return false;

			if (!fBatch)
			{
				DialogResult result = MessageBox.Show("The selected file can be imported as an RFSettings configuration file. Select 'Yes' to convert, 'No' to open with no conversion", "EZConfig File Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				if (result == DialogResult.No)
					return true; // no conversion will be done, the target file is correctly opened now
			}

			// right here we have something that will boot we can convert INI to EXM
            // and proceed to opening it in this EZConfig instance

			// bug 89 - exm format has root read-only now
			XmlConfigNode.LockNode(xDoc.Root, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS | XmlConfigNodeLockFlags.LOCKED_KEYS);
			XmlConfigNode.SetNodeDescription(xDoc.Root, XmlConfigNode.GetNodeDescription(xDoc.Root) + " [Automatically converted from RFSettings INI file]");

			// bug 89 - exm format is much more strict on keys and sections flags
			XmlConfigNode.LockNode(xSection, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);

            xDoc.SetReservedAppRunKeys(@"\program files\power tools\rfsettings.exe", "/restart /exm %filename", false);

			return true;
		}

		/// <summary>
		/// Recognised by a Settings section that holds a CurrentProfile key. It takes the same
		/// steps as ConvertRFSettings, and additionally makes Version read-only.
		/// </summary>
		static private bool ConvertImageDemo(XmlConfigDoc xDoc, bool fBatch)
		{
			XmlElement xSettings = XmlConfigNode.FindSectionByName(xDoc.Root, "Settings");
			if (xSettings == null)
				return false;

			// check for signature
			if (XmlConfigNode.FindKeyByName(xSettings, "CurrentProfile") == null)
				return false;

			if (!fBatch)
			{
				DialogResult result = MessageBox.Show("The selected file can be imported as an ImageDemo configuration file. Select 'Yes' to convert, 'No' to open with no conversion", "EZConfig File Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				if (result == DialogResult.No)
					return true; // no conversion will be done, the target file is correctly opened now
			}

			// right here we have something that will boot we can convert INI to EXM
            // and proceed to opening it in this EZConfig instance

			// bug 89 - exm format has root read-only now
			XmlConfigNode.LockNode(xDoc.Root, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS | XmlConfigNodeLockFlags.LOCKED_KEYS);
			XmlConfigNode.SetNodeDescription(xDoc.Root, XmlConfigNode.GetNodeDescription(xDoc.Root) + " [Automatically converted from ImageDemo INI file]");

			// bug 89 - exm format is much more strict on keys and sections flags
			XmlConfigNode.LockNode(xSettings, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);

			XmlElement xKey = XmlConfigNode.FindKeyByName(xSettings, "Version");
			if (xKey != null)
                XmlConfigNode.SetNodeReadOnly(xKey);

            xDoc.SetReservedAppRunKeys(@"\Program Files\Demos\ImageDemo.exe", "/exm %filename", false);

			return true;
		}

		/// <summary>
		/// All three of Decode, Symbologies and Centering are required, and any one missing returns
		/// false. Because ConvertScanwedge runs earlier in the chain, a file that also has
		/// VKMapping is taken by that converter instead.
		/// </summary>
		static private bool ConvertScanDemo(XmlConfigDoc xDoc, bool fBatch)
		{
			XmlElement xDecode = XmlConfigNode.FindSectionByName(xDoc.Root, "Decode");
			if (xDecode == null)
				return false;

			XmlElement xSymbologies = XmlConfigNode.FindSectionByName(xDoc.Root, "Symbologies");
			if (xSymbologies == null)
				return false;

			XmlElement xCentering = XmlConfigNode.FindSectionByName(xDoc.Root, "Centering");
			if (xCentering == null)
				return false;


			if (!fBatch)
			{
				DialogResult result = MessageBox.Show("The selected file can be imported as an ScanDemo configuration file. Select 'Yes' to convert, 'No' to open with no conversion", "EZConfig File Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				if (result == DialogResult.No)
					return true; // no conversion will be done, the target file is correctly opened now
			}

			// right here we have something that will boot we can convert INI to EXM
            // and proceed to opening it in this EZConfig instance

			// bug 89 - exm format has root read-only now
			XmlConfigNode.LockNode(xDoc.Root, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS | XmlConfigNodeLockFlags.LOCKED_KEYS);
			XmlConfigNode.SetNodeDescription(xDoc.Root, XmlConfigNode.GetNodeDescription(xDoc.Root) + " [Automatically converted from ScanDemo INI file]");

			// bug 89 - exm format is much more strict on keys and sections flags
			XmlConfigNode.LockNode(xDecode, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);

			XmlElement xKey = XmlConfigNode.FindKeyByName(xDecode, "Version");
			if (xKey != null)
				XmlConfigNode.SetNodeReadOnly(xKey);


			// bug 89 - exm format is much more strict on keys and sections flags
			XmlConfigNode.LockNode(xSymbologies, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS);
			// Symbologies gets the same handling as in ConvertScanwedge: exclusive merge mode, and
			// the name lock on each of its direct keys.
			XmlConfigNode.SetNodeMergeMode(xSymbologies, XmlConfigNodeMergeModes.EXCLUSIVE);
			foreach (XmlNode node in xSymbologies.ChildNodes)
			{
				if (XmlConfigNode.IsKeyNode(node))
					XmlConfigNode.LockNode(node as XmlElement, XmlConfigNodeLockFlags.LOCKED_NAME);
			}

			// bug 106 - interrant bug
			XmlConfigNode.LockNode(xCentering, XmlConfigNodeLockFlags.LOCKED_NAME | XmlConfigNodeLockFlags.LOCKED_KEYS);

            xDoc.SetReservedAppRunKeys(@"\Program Files\Demos\ScanDemo.exe", "/exm %filename", false);

			return true;
		}

		/// <summary>
		/// Keys go under the most recent section, or under the root before any header. A ';' line
		/// that cannot form a header or key is collected as description text for the next node
		/// created. Commented headers and commented key lines become disabled nodes. Parse errors
		/// set xDoc.doc to null and rethrow, so conversion runs only after a complete parse.
		/// </summary>
		static internal void CreateFromINIFile(XmlConfigDoc xDoc, string filename, bool fBatch)
		{
			// open data file
			try
			{
				// The using block disposes the reader before conversion starts, and also on error.
				using (StreamReader sr = new StreamReader(filename))
				{
					// create doc
					xDoc.CreateBlank(XmlConfigDoc.BuildRootNameFromFilename(filename), false);

					string txtLine;
					string txtLineOrig;
					string desc = "";
					XmlElement xSection = xDoc.Root;

					bool de;
					bool inDE = false;
					// Each line is first checked for the character codes 0 to 6. One hit throws,
					// and the catch below then discards the whole document.
					while ((txtLineOrig = sr.ReadLine()) != null)
					{
						// check for binary data
						if (txtLineOrig.IndexOfAny(new char[] { '\0',  (char)0x01, (char)0x02, (char)0x03, (char)0x04, (char)0x05, (char)0x06 }) != -1)
							throw new Exception("The file contains binary data.");

						txtLine = txtLineOrig;

						txtLine = txtLine.Trim();

						// Blank lines are ignored and do not break a run of description lines.
						if (txtLine == "")
							continue;

						de = false;

						// Only a ';' in the first non-blank position marks a comment. A ';' later
						// in the line stays in the name or value, so "Path=a;b" gives the value
						// "a;b".
						if (txtLine[0] == ';')
						{
							de = true;
							txtLine = txtLine.Remove(0, 1);
							txtLine = txtLine.Trim();

							if (txtLine == "")
								continue;
						}

						if (txtLine.StartsWith("["))
						{
							txtLine = txtLine.Remove(0, 1);

							// Splitting on ']' gives two or more parts only when the header is
							// closed. For an uncommented header, text after ']' is ignored, so
							// "[Main] x" creates the section "Main".
							string[] args = txtLine.Split(']');

							if (args.Length < 2)
							{
								// An unclosed header such as "[Main" is dropped. When it is
								// commented, the untrimmed original line minus its first character
								// is kept as description text, followed by "\n".
								if (de)
									desc += txtLineOrig.Substring(1) + "\n";
								continue;
							}

							// A commented header followed by more text is treated as prose, so ";
							// [Note] see below" becomes description text rather than a disabled
							// Note section.
							if (de == true && args[1] != "")
							{
								desc += txtLineOrig.Substring(1) + "\n";
								continue;
							}

							// Sections are always added directly under the root. The pending
							// description becomes the section's description and is then cleared.
							xSection = XmlConfigNode.AddChildSection(xDoc.Root, null, args[0], desc);
							// inDE stays set until the next header, so keys inside a commented-out
							// section are disabled even when their own lines are not commented.
							inDE = de;
							if (inDE)
								XmlConfigNode.DisableNode(xSection);

							desc = "";

						}
						else
						{
							// The line is split on every '=' and only the first two parts are
							// used, so "a=b=c" gives key "a" with value "b". An uncommented line
							// with no '=' is dropped and leaves the pending description untouched.
							string[] args = txtLine.Split('=');
							for (int i = 0; i < args.Length; i++)
								args[i] = args[i].Trim();

							if (de)
							{
								// A commented line becomes a disabled key only if it has exactly
								// one '=' and a section is open. For example, "; Timeout=5" under
								// [Settings] gives a disabled Timeout key, while the same line
								// before any header is kept as description.
								if (args.Length != 2 || xSection == xDoc.Root)
								{
									desc += txtLineOrig.Substring(1) + "\n";
									continue;
								}
							}

							if (args.Length >= 2)
							{
								// The pending description goes to this key and is cleared, so each
								// comment block describes only the next node.
								XmlElement xKey = XmlConfigNode.AddNewKey(xSection, null, args[0], args[1], desc);
								desc = "";

								if (de || inDE)
									XmlConfigNode.DisableNode(xKey);
							}
						}
					}
				}

			}
			catch (Exception handle)
			{
				xDoc.doc = null;
				throw handle;
			}

			// The converters are tried in a fixed order, and the first that returns true ends the
			// chain. The order matters where signatures overlap: Program sections beat
			// MenuEntries, VKMapping beats the Decode/Symbologies/Centering set, and the three
			// Settings-based formats are checked for Connectoid, PortDecode and CurrentProfile in
			// that order. If none matches, the document stays as parsed.
			bool fConverted = ConvertAutoRun(xDoc, fBatch);

			if (!fConverted)
				fConverted = ConvertEZMenu(xDoc, fBatch);

			if (!fConverted)
				fConverted = ConvertScanwedge(xDoc, fBatch);

			if (!fConverted)
				fConverted = ConvertRasMan(xDoc, fBatch);

			if (!fConverted)
				fConverted = ConvertRFSettings(xDoc, fBatch);

			if (!fConverted)
				fConverted = ConvertImageDemo(xDoc, fBatch);

			if (!fConverted)
				fConverted = ConvertScanDemo(xDoc, fBatch);

		}

		/// <summary>
		/// Parses a registry export into a document created by CreateBlank with its second argument
		/// true. The code below expects that root to hold a section for each supported hive
		/// constant and throws otherwise. Each header path becomes a chain of nested sections under
		/// its hive, reusing sections that already exist. Each value line becomes a key tagged with
		/// its registry type. Comment handling follows CreateFromINIFile, with backslash line
		/// continuation added. Failures set xDoc.doc to null and rethrow.
		/// </summary>
		static internal void CreateFromREGFile(XmlConfigDoc xDoc, string filename)
		{
			// open data file

			try
			{
				using (StreamReader sr = new StreamReader(filename))
				{
					// create doc
					xDoc.CreateBlank(XmlConfigDoc.BuildRootNameFromFilename(filename), true);

					string txtLine;
					string txtLineOrig;
					string txtKeyName = "";
					string txtContinued = "";
					string desc = "";
					// Starts null, so value lines before the first accepted header are ignored.
					XmlElement xSection = null;
					XmlElement xChildSection;

					bool de;
					bool inDE = false;
					while ((txtLineOrig = sr.ReadLine()) != null)
					{
						// check for binary data
						if (txtLineOrig.IndexOfAny(new char[] { '\0',  (char)0x01, (char)0x02, (char)0x03, (char)0x04, (char)0x05, (char)0x06 }) != -1)
							throw new Exception("The file contains binary data.");

						txtLine = txtLineOrig;

						txtLine = txtLine.Trim();

						if (txtLine == "")
							continue;

						de = false;

						if (txtLine[0] == ';')
						{
							de = true;
							txtLine = txtLine.Remove(0, 1);
							txtLine = txtLine.Trim();

							if (txtLine == "")
								continue;
						}

						if (txtLine.StartsWith("["))
						{
							txtLine = txtLine.Remove(0, 1);

							string[] args = txtLine.Split(']');

							// Unlike the text reader, this requires exactly one ']': "[A]]" and
							// "[A" are both rejected.
							if (args.Length != 2)
							{
								if (de)
									desc += txtLineOrig.Substring(1) + "\n";
								continue;
							}

							if (de == true && args[1] != "")
							{
								desc += txtLineOrig.Substring(1) + "\n";
								continue;
							}

							// Reset before the path is checked, so after a rejected header every
							// value line is ignored until the next accepted one.
							xSection = null;
							// Example: "HKEY_LOCAL_MACHINE\Software\App" splits into three chunks.
							// The first must equal one of the three hive constants, and the rest
							// become nested sections beneath it.
							string[] chunks = args[0].Split('\\');

							// the supported root paths are HKEY_CLASSES_ROOT,
							// HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE.
							// the line should start with one of them, so we skip
							// that first one
							if (chunks.Length < 2)
							{
								if (de)
									desc += txtLineOrig.Substring(1) + "\n";
								continue;
							}
							else
							{
								string root = "";
								// The first chunk is compared exactly and case-sensitively;
								// anything other than the three constants leaves root empty and
								// the header is rejected.
								switch (chunks[0])
								{
									case XmlConfigRegStrings.HKCRSECTIONNAME:
										root = XmlConfigRegStrings.HKCRSECTIONNAME;
										break;
									case XmlConfigRegStrings.HKCUSECTIONNAME:
										root = XmlConfigRegStrings.HKCUSECTIONNAME;
										break;
									case XmlConfigRegStrings.HKLMSECTIONNAME:
										root = XmlConfigRegStrings.HKLMSECTIONNAME;
										break;
									default:
										root = "";
										break;
								}

								if (root == "")
								{
									if (de)
										desc += txtLineOrig.Substring(1) + "\n";
									continue;
								}

								int i;
								// The hive section must already exist in the blank document; if it
								// is missing, the exception aborts the import.
								xChildSection = XmlConfigNode.FindSectionByName(xDoc.Root, root);
								if (xChildSection == null)
									throw new Exception("Can't find " + root + " in EXM Registry document - Internal Error");

								// Empty chunks from doubled or trailing backslashes are skipped.
								// Each remaining chunk is looked up under the previous level and
								// created when missing, tagged as a user registry entry. Headers
								// that share a prefix therefore share the same parent sections.
								for (i = 1; i < chunks.Length; i++)
								{
									if (chunks[i].Trim() == "")
										continue;
									xSection = XmlConfigNode.FindSectionByName(xChildSection, chunks[i]);
									if (xSection == null)
									{
										xSection = XmlConfigNode.AddChildSection(xChildSection, null, chunks[i], "");
										XmlConfigNode.SetNodeRegEntry(xSection, XmlConfigNodeRegFlags.REGENTRYUSER);
									}

									xChildSection = xSection;
								}
							}

							// A commented header disables the deepest section, including one
							// reused from an earlier header. A description is set only when one
							// was collected, so reopening a section without comments keeps its
							// existing description.
							inDE = de;
							if (inDE)
								XmlConfigNode.DisableNode(xSection);

							if (desc != "")
							{
								XmlConfigNode.SetNodeDescription(xSection, desc);
								desc = "";
							}

						}
						else if (xSection != null)
						{
							// A trailing backslash continues the line. The pieces build up in
							// txtContinued until a line without one arrives, then they are joined in
							// front of that line.
							if (txtLine.EndsWith("\\"))
							{
								// Example: the lines "Data"=hex:01,02,\ and 03 join into
								// "Data"=hex:01,02,03. Because each line is trimmed first,
								// indentation on the continued lines is dropped.
								txtContinued += txtLine.Remove(txtLine.Length - 1, 1);
								continue;
							}
							else
							{
								if (txtContinued != "")
								{
									txtLine = txtContinued + txtLine;
									txtContinued = "";
								}
							}


							// we use a step by step parser to get key names and values
							string txtKeyValue;

							// GetNextString leaves txtLine as the part after '='.
							txtKeyName = GetNextString(ref txtLine, "=");

							// A commented value line that parses as a key becomes a disabled entry.
							// It is only kept as text when no key name could be read.
							if (txtKeyName == null)
							{
								if (de)
									desc += txtLineOrig.Substring(1) + "\n";
								continue;
							}

							// "@" names the default value of the registry key and is stored as an
							// empty key name.
							if (txtKeyName == "@")
								txtKeyName = "";

							txtKeyValue = "";

							XmlConfigRegValueTypes type;
							int skip;
							// Type prefixes are matched without regard to case, and skip is the
							// number of prefix characters to drop: 6 for "dword:", 4 for "hex:"
							// and 7 for "hex(N):". A dword keeps its hex digits behind "0x", so
							// dword:0000000a becomes "0x0000000a".
							if (txtLine.ToUpper().StartsWith("DWORD:"))
							{
								skip = 6;
								txtKeyValue = "0x";
								type = XmlConfigRegValueTypes.REG_DWORD;
							}
							else if (txtLine.ToUpper().StartsWith("HEX:"))
							{
								skip = 4;
								type = XmlConfigRegValueTypes.REG_BINARY;
							}
							else if (txtLine.ToUpper().StartsWith("HEX("))
							{
								// Seven characters assumes a single-digit N in "hex(N):". The
								// comma-separated bytes after it are kept as the raw value text.
								skip = 7;
								if (txtLine.ToUpper().StartsWith("HEX(3):"))
								{
									type = XmlConfigRegValueTypes.REG_BINARY;
								}
								else
								{
									// We can't support REG_EXPAND_SZ in CE,
									// so any other typed value defaults to string.
									type = XmlConfigRegValueTypes.REG_SZ;
								}
							}
							else
							{
								type = XmlConfigRegValueTypes.REG_SZ;
								// Only untyped values go through GetNextString, which removes the
								// quotes and resolves escapes; typed values are copied raw.
								txtKeyValue = GetNextString(ref txtLine, null);
								skip = -1;
							}

							if (skip >= 0)
							{
								try
								{
									// Substring throws when the rest is shorter than the prefix,
									// as in a bare "hex(7". The value then becomes empty instead
									// of aborting the import.
									txtKeyValue += txtLine.Substring(skip);
								}
								catch (Exception)
								{
									txtKeyValue = "";
								}
							}

							// Only the string path can yield null, when the quoted value is
							// malformed. The line is then dropped, or kept as description text
							// when commented.
							if (txtKeyValue == null)
							{
								if (de)
									desc += txtLineOrig.Substring(1) + "\n";
								continue;
							}

							// The key takes the pending description and is tagged as a user
							// registry entry with the detected type.
							XmlElement xEntry = XmlConfigNode.AddNewKey(xSection, null, txtKeyName, txtKeyValue, desc);
							XmlConfigNode.SetNodeRegEntry(xEntry, XmlConfigNodeRegFlags.REGENTRYUSER);
							XmlConfigNode.SetKeyRegType(xEntry, type);
							desc = "";

							if (de || inDE)
								XmlConfigNode.DisableNode(xEntry);

						}

					}
				}
			}
			catch (Exception handle)
			{
				xDoc.doc = null;
				throw handle;
			}

		}

		/// <summary>
		/// Reads one token from the start of text and stops at the first terminator character found
		/// outside quotes; with a null terminator it reads to the end. Quote marks are removed.
		/// Inside quotes a backslash makes the next character literal, and \xHH gives the character
		/// with that hex code. Returns null when a quote stays open, an escape is cut off, the hex
		/// is invalid, or a required terminator never appears. On success text is replaced by the
		/// trimmed remainder after the stop position.
		/// </summary>
		static private string GetNextString(ref string text, string terminator)
		{
			int i;
			char c = '\0';
			char term;
			bool instring = false;
			bool hasTerminator = (terminator != null);
			string result = "";

			text = text.Trim();

			// Only the first character of terminator is used; a null terminator becomes '\0',
			// which a trimmed line is not expected to contain.
			if (hasTerminator)
				term = terminator[0];
			else
				term = '\0';

			for (i = 0; i < text.Length; i++)
			{
				c = text[i];

				if (!instring)
				{
					// Outside quotes, every character other than the terminator is copied as it
					// is, so an unquoted name such as @ comes back as "@".
					if (c == '"')
					{
						instring = true;
						continue;
					}
					else if (c == term)
						break;
				}
				else
				{
					if (c == '\\')
					{
						// A backslash as the very last character makes the token invalid.
						if (i + 1 == text.Length)
							return null;

						i++;
						c = text[i];

						// "\x41" yields 'A', and because the byte is decoded as ASCII, values
						// above 7F become '?'. Any other escaped character is copied literally:
						// "\\" gives one backslash and "\"" gives a quote.
						if (c == 'x')
						{
							// Requires two more characters after the 'x'; fewer makes the token
							// invalid.
							if (i + 2 >= text.Length)
								return null;

							string hex = text.Substring(i + 1, 2);
							i += 2;
							byte[] arr = new byte[1];
							try
							{
								arr[0] = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
							}
							catch (Exception)
							{
								return null;
							}

							c = System.Text.Encoding.ASCII.GetChars(arr)[0];
						}
					}
					else if (c == '"')
					{
						// check for remaining "
						bool ismulti = true;
						// A quote inside a string closes it only when it is the last character or
						// is followed at once by the terminator. Otherwise it is copied as a
						// literal quote and the string continues. With "=", the text "a"b"=x reads
						// as a"b and leaves x. With a null terminator, the closing quote must be
						// the last character.
						if (i + 1 < text.Length)
						{
							if (text[i + 1] != term)
								ismulti = false;
						}

						if (ismulti)
						{
							instring = false;
							continue;
						}
					}
				}

				result += c;
			}

			// c holds the last character examined, which is the terminator only after a break. So
			// "Name" with terminator "=" ends on its closing quote and returns null.
			if ((instring || (c != term && hasTerminator)))
				return null;

			// i is either the position of the terminator or end of line
			// check for end of line
			if (i + 1 < text.Length)
				text = text.Substring(i + 1).Trim();

			// When the stop position is the last character or the end of the text, text keeps the
			// trimmed input instead of being emptied; for example, "x"= leaves text unchanged.
			return result;
		}

	}
}
