/*
 * Holds a configuration tree as an XmlDocument and manages a reserved child of the root that
 * stores version, registry and application-run keys as ordinary key nodes. The constructor fills
 * the document from an XML, INI or REG file through XmlConfigImport, or builds a blank one, and
 * then requires the result to have a valid root. Every reserved key goes through GetReservedNode,
 * so keys can only be written after AddReservedNode has created that child, and reads return null
 * when either is missing. Simplify prunes the tree in place, Save writes it indented, and
 * ExecuteAssociatedApp passes a document name to an external client executable.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace XmlConfigurationDocument
{
	/// <summary>
	/// Wraps an XmlDocument whose root is "ConfigDoc" and whose "LANLETIXReserved" child holds the
	/// format version, registry flag and run-command keys.
	/// </summary>
	public class XmlConfigDoc
	{
        /// <summary>
        /// AddReservedNode writes this value as the version key whenever it creates a new reserved
        /// node.
        /// </summary>
        public const string EXMVERSION = "1.0.1";
        public const string EZCONFIG_CLIENT_FULLNAME_PPC = @"\honeywell\EZConfigPPC.exe";
        public const string EZCONFIG_CLIENT_FULLNAME_WCE = @"\honeywell\EZConfigWinCE.exe";
        /// <summary>
        /// ExecuteAssociatedApp launches this path, which holds the same value as the PPC constant.
        /// </summary>
        public const string EZCONFIG_CLIENT_FULLNAME = @"\honeywell\EZConfigPPC.exe";
		
		/// <summary>
		/// Every property and helper reads this document. CreateBlank and Clone replace it whole,
		/// and it is internal so other types in the assembly can reach it.
		/// </summary>
		internal XmlDocument doc;

		/// <summary>
		/// fBatch is passed only to the INI importer. Whichever branch runs must leave a
		/// DocumentElement that XmlConfigNode.IsRootNode accepts, or construction throws even
		/// though the import returned normally.
		/// </summary>
		public XmlConfigDoc(string filename, XmlConfigDocSourceTypes sourceType, bool fBatch)
		{
			switch (sourceType)
			{
				case XmlConfigDocSourceTypes.XMLFILE:
					XmlConfigImport.CreateFromXMLFile(this, filename);
					break;
				case XmlConfigDocSourceTypes.INIFILE:
					XmlConfigImport.CreateFromINIFile(this, filename, fBatch);
					break;
				case XmlConfigDocSourceTypes.NONE:
					// A blank document takes its root name from the file name, so "\Temp\site.xml"
					// gives a root named "site".
					CreateBlank(BuildRootNameFromFilename(filename), false);
					break;
				case XmlConfigDocSourceTypes.NONE_REGISTRY:
					CreateBlank(BuildRootNameFromFilename(filename), true);
					break;
				case XmlConfigDocSourceTypes.REGFILE:
					XmlConfigImport.CreateFromREGFile(this, filename);
					break;
				default:
					throw new SystemException("Invalid XmlConfigDocSourceTypes for XmlCOnfigDoc constructor");
			}

			if (!XmlConfigNode.IsRootNode(this.Root))
			{
				throw new Exception("Invalid/Unable to create XML Root node");
			}
		}

		public XmlConfigDoc Clone()
		{
			// The blank document exists only so the instance can pass the constructor's root
			// check. Its tree is then replaced by a deep copy of this one, so edits to the clone
			// do not reach the original.
			XmlConfigDoc doc = new XmlConfigDoc("Dummy", XmlConfigDocSourceTypes.NONE, false);
			doc.doc = (XmlDocument)this.doc.Clone();
			return doc;				 
		}

		public XmlDocument Doc
		{
			get
			{
				return this.doc;
			}
		}

		public XmlElement Root
		{
			get
			{
				return this.doc.DocumentElement;
			}
		}

		public bool IsRegistryDoc
		{
			get
			{
				// Only the exact value "1" counts. A missing reserved node or key reads as null
				// and gives false.
				return GetReservedKey(XmlConfigReservedStrings.REGISTRYKEY) == "1";
			}
		}

		public bool CanExecute
		{
			get
			{
				// True only when an application path is stored and is not empty, which
				// SetReservedAppRunKeys guarantees for every path it writes.
				string appName = GetReservedKey(XmlConfigReservedStrings.APPRUNKEY);
				return appName != null && appName != "";
			}
		}

		public string Version
		{
			// If version key isn't found it's assumed to be the 1.0 schema
			// When it is set, if it's 1.0 then it's set as "EditorVersion"
			// for backwards compatibility and removed if found as "EXMVersion'
			// otherwise it's set as "EXMVersion" and the "EditorVersion" key
			// is removed.

			get
			{
				// Only the newer key is read. A document set to "1.0.0" keeps that value under the
				// older key, so the null fallback below is what reports it back.
				string version = GetReservedKey(XmlConfigReservedStrings.VERSIONKEY);
				if (version == null)
					return "1.0.0";
				else
					return version;
			}

			set
			{
				// A document without a reserved node gets one first.
				AddReservedNode();
				// Order matters here. AddReservedNode may have just written EXMVERSION under the
				// newer key, and the removal below clears it again when "1.0.0" is requested.
				if (value == "1.0.0")
				{
					SetReservedKey(XmlConfigReservedStrings.EDITORVERSIONKEY, value);
					RemoveReservedKey(XmlConfigReservedStrings.VERSIONKEY);
				}
				else
				{
					SetReservedKey(XmlConfigReservedStrings.VERSIONKEY, value);
					RemoveReservedKey(XmlConfigReservedStrings.EDITORVERSIONKEY);
				}
			}
		}

		public static string BuildRootNameFromFilename(string filename)
		{
			string name = filename;

			// Strips the directory, up to the last '\' or '/', and then everything from the first
			// dot: "\Windows\scan.cfg.xml" gives "scan". A name with no dot or separator is
			// returned unchanged.
			int folderEnd = Math.Max(name.LastIndexOf('\\'), name.LastIndexOf('/'));
			if (folderEnd >= 0)
				name = name.Remove(0, folderEnd + 1);
			// A name that starts with a dot becomes empty, so ".cfg" gives "".
			if (name.IndexOf('.') >= 0)
				name = name.Substring(0, name.IndexOf('.'));

			return name;
		}

		internal void CreateBlank(string rootName, bool fRegFile)
		{
			// Any existing tree is dropped. The root must be appended before AddReservedNode runs,
			// because that method attaches the reserved child to DocumentElement.
			this.doc = new XmlDocument();

			// create the main configdoc element and its "name"
			System.Xml.XmlElement rootElement = doc.CreateElement(XmlConfigNodeTypes.ROOT);
			rootElement.SetAttribute(XmlConfigAttrib.NAME, rootName);
			doc.AppendChild(rootElement);

			// We'll always add the "EZConfigBC" section.
			XmlElement reservedSection = AddReservedNode();
			XmlConfigNode.AddChildSection(reservedSection, null, XmlConfigReservedStrings.EZCONFIGSECTION, "");

            if (fRegFile)
            {
                // Registry documents also get the hive sections and a default run command
                // "EZConfig" with no arguments and no wait. AppendRegistrySection can write its
                // key here because the reserved node already exists.
                AppendRegistrySection();
                SetReservedAppRunKeys(
                    "EZConfig",
                    "",
                    false);

            }

		}
        /// <summary>
        /// Walks the subtree recursively and changes it in place. Attributes outside the five kept
        /// names are deleted, and any section or key child that IsNodeEnabled rejects is removed
        /// together with its descendants before recursion reaches it.
        /// </summary>
        private void SimplifyNode(XmlNode xNode)
        {
            int i = 0;

            // Remove anything we don't like.  Currently, we only care
            // about child nodes and a couple of ever present attributes.
            // Remove all the rest.
            if (xNode.Attributes != null)
            {
                // The index advances only when nothing was removed, because RemoveAt shifts the
                // next attribute into slot i.
                while (i < xNode.Attributes.Count)
                {
                    if (
                        xNode.Attributes[i].Name != XmlConfigAttrib.NAME &&
                        xNode.Attributes[i].Name != XmlConfigAttrib.FLAGS &&
                        xNode.Attributes[i].Name != XmlConfigAttrib.TYPE &&
                        xNode.Attributes[i].Name != XmlConfigAttrib.ID &&
                        xNode.Attributes[i].Name != XmlConfigAttrib.GROUP
                        )
                        xNode.Attributes.RemoveAt(i);
                    else
                        i++;
                }
            }

            i = 0;
            while (i < xNode.ChildNodes.Count)
            {
                // If this is a section or key, we check to see 
                // if it's enabled.  If it is not, we remove the
                // entire sub tree.
                if (XmlConfigNode.IsSectionNode(xNode.ChildNodes[i]) ||
                    XmlConfigNode.IsKeyNode(xNode.ChildNodes[i]))
                {
                    if (!XmlConfigNode.IsNodeEnabled((XmlElement)xNode.ChildNodes[i]))
                    {
                        xNode.RemoveChild(xNode.ChildNodes[i]);
                        // This skips i++ so that the child which slid into slot i is examined too.
                        continue;
                    }
                }

                // Travel the OM tree.                
                SimplifyNode(xNode.ChildNodes[i]);
                i++;
            }
        }
		public void Simplify()
		{
			// The EZConfig section is removed afterwards whether or not pruning kept it.
			SimplifyNode(this.doc.DocumentElement);

            // Don't forget the EZConfig section
            RemoveReservedEZConfigSection();
		}


		public bool Save(string filename)
		{
            // An existing file is deleted before writing. If deletion throws, for example on a
            // read-only file, the user is told and nothing is written.
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch (Exception)
                {
                    MessageBox.Show(
                        "The file: " + filename + 
                        " can't be written. It may be read only",
                        "Saving error");
                    return false;
                }
            }

			bool fSuccess = false;
			XmlTextWriter w = null;

			try
			{
				// A null encoding lets XmlTextWriter use its UTF-8 default.
				w = new XmlTextWriter(filename, null);
				w.Formatting = Formatting.Indented;
				doc.Save(w);
				fSuccess = true;
			}
			catch (Exception e)
			{
				MessageBox.Show("Exception saving XML file:" + e.ToString(), "Saving Error");
			}
			finally
			{
				// The writer is closed on both paths, so the file handle is released even when the
				// save throws.
				if (w != null)
					w.Close();
			}
			// false means either the delete or the write failed. Both cases have already shown a
			// message box to the user.
			return fSuccess;
		}

		/// <summary>
		/// Returns the existing reserved child or creates one. Only a newly created child gets
		/// EXMVERSION, so an existing version key is left as it is.
		/// </summary>
		private XmlElement AddReservedNode()
		{
			XmlElement node = GetReservedNode();
            if (node == null)
            {
                node = doc.CreateElement(XmlConfigNodeTypes.RESERVED);
                // The element must be appended before SetReservedKey runs, because that method
                // looks it up through GetReservedNode and throws if it is absent.
                doc.DocumentElement.AppendChild(node);
                SetReservedKey(XmlConfigReservedStrings.VERSIONKEY, XmlConfigDoc.EXMVERSION);
            }
            return node;
		}

		private XmlElement GetReservedNode()
		{
			return (XmlElement)XmlConfigNode.FindNodeByTypeAndName(this.doc.DocumentElement, XmlConfigNodeTypes.RESERVED, null);
		}

		private void SetReservedKey(string subKey, string val)
		{
			XmlElement node = GetReservedNode();

			if (node == null)
				throw new Exception("Reserved Node doesn't exist");
			
			// Keys are upserted: a missing key is added, and an existing key has only its value
			// replaced.
			XmlElement keyNode = XmlConfigNode.FindKeyByName(node, subKey);
			if (keyNode == null)
			{
				keyNode = XmlConfigNode.AddNewKey(node, null, subKey, val, "");
			}
			else
			{
				XmlConfigNode.SetKeyValue(keyNode, val);
			}
		}
		/// <summary>
		/// Returns null, not an empty string, when either the reserved node or the key is missing.
		/// IsRegistryDoc, CanExecute, Version and the app-run getters rely on this.
		/// </summary>
		private string GetReservedKey(string subKey)
		{
			XmlElement keyNode = null;
			XmlElement reservedNode = GetReservedNode();

			if (reservedNode != null)
			{
				keyNode = XmlConfigNode.FindKeyByName(reservedNode, subKey);
				if (keyNode != null)
					return XmlConfigNode.GetKeyValue(keyNode);
			}
			return null;
		}

		/// <summary>
		/// Unlike GetReservedKey, this throws when the reserved node is absent. Removing a key that
		/// does not exist does nothing.
		/// </summary>
		private void RemoveReservedKey(string subKey)
		{
			XmlElement node = GetReservedNode();

			if (node == null)
				throw new Exception("Reserved Node doesn't exist");

			XmlElement keyNode = XmlConfigNode.FindKeyByName(node, subKey);
			if (keyNode != null)
				XmlConfigNode.RemoveNode(node, keyNode);
		}


        // The importer modules will call this AFTER they create
        // the ConfigDoc XML structure.  It will add us to this
        // structure.
        public XmlElement AppendRegistrySection()
        {
            // don't reappend
            if (GetReservedKey(XmlConfigReservedStrings.REGISTRYKEY) != null)
                return null;

            // This is a GLOBAL reserved key, and it indicates to the
            // EZConfig client that EVERYTHING BELOW is registry data
            this.SetReservedKey(XmlConfigReservedStrings.REGISTRYKEY, "1");
            // Only the presence of the registry key is tested above, so any stored value blocks a
            // second append. The root is flagged as the top registry entry, and each hive section
            // below is flagged as a key root.
            XmlConfigNode.SetNodeRegEntry(Root, XmlConfigNodeRegFlags.REGENTRYTOP);

            // Add sections for classes root, current user and local machine.
            XmlElement node = XmlConfigNode.AddChildSection(
                Root,
                null,
                XmlConfigRegStrings.HKCRSECTIONNAME,
                "Registry Key: HKCR");
            XmlConfigNode.SetNodeRegEntry(node, XmlConfigNodeRegFlags.REGENTRYHKEY);

            node = XmlConfigNode.AddChildSection(
                Root,
                null,
                XmlConfigRegStrings.HKCUSECTIONNAME,
                "Registry Key: HKCU");
            XmlConfigNode.SetNodeRegEntry(node, XmlConfigNodeRegFlags.REGENTRYHKEY);

            node = XmlConfigNode.AddChildSection(
                Root,
                null,
                XmlConfigRegStrings.HKLMSECTIONNAME,
                "Registry Key: HKLM");
            XmlConfigNode.SetNodeRegEntry(node, XmlConfigNodeRegFlags.REGENTRYHKEY);

            // Callers can tell a fresh append, which returns Root, from a repeated one, which
            // returns null.
            return Root;
        }
        public void SetReservedAppRunKeys(string appPath, string appArgs, bool fWait)
        {
            // Only an empty path is refused. Empty arguments or a false wait flag delete their
            // keys instead of storing empty values, and that is why the getters below map a
            // missing key to "" or false.
            if (appPath == "")
                throw new Exception("Associated application can't be empty");

            SetReservedKey(XmlConfigReservedStrings.APPRUNKEY, appPath);
            if (appArgs != "")
                SetReservedKey(XmlConfigReservedStrings.APPRUNARGSKEY, appArgs);
            else
                RemoveReservedKey(XmlConfigReservedStrings.APPRUNARGSKEY);

            if (fWait)
                SetReservedKey(XmlConfigReservedStrings.APPRUNWAITKEY, "1");
            else
                RemoveReservedKey(XmlConfigReservedStrings.APPRUNWAITKEY);
        }
        /// <summary>
        /// Changes only the arguments and leaves the stored path and wait flag as they are.
        /// </summary>
        public void SetReservedAppRunArgsKey(string appArgs)
        {
            if (appArgs != "")
                SetReservedKey(XmlConfigReservedStrings.APPRUNARGSKEY, appArgs);
            else
                RemoveReservedKey(XmlConfigReservedStrings.APPRUNARGSKEY);
        }
        public string GetReservedAppRun()
        {
            string r = GetReservedKey(XmlConfigReservedStrings.APPRUNKEY);
            return r != null ? r : "";
        }
        public string GetReservedAppRunArgs()
        {
            string r = GetReservedKey(XmlConfigReservedStrings.APPRUNARGSKEY);
            return r != null ? r : "";
        }
        public bool GetReservedAppRunWait()
        {
            string r = GetReservedKey(XmlConfigReservedStrings.APPRUNWAITKEY);
            return r == "1";
        }
        /// <summary>
        /// Each removal throws if the reserved node is missing, and keys that are already absent
        /// are skipped.
        /// </summary>
        public void RemoveReservedAppRunKeys()
        {
            RemoveReservedKey(XmlConfigReservedStrings.APPRUNKEY);
            RemoveReservedKey(XmlConfigReservedStrings.APPRUNARGSKEY);
            RemoveReservedKey(XmlConfigReservedStrings.APPRUNWAITKEY);
        }
        public uint ExecuteAssociatedApp(string docName)
        {
            // When the client file is missing, the user is warned and 0 is returned without
            // launching anything.
            if (!File.Exists(XmlConfigDoc.EZCONFIG_CLIENT_FULLNAME))
            {
                MessageBox.Show(
                    "The EZConfig Client was not found: " + XmlConfigDoc.EZCONFIG_CLIENT_FULLNAME,
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Stop,
                    MessageBoxDefaultButton.Button1);
                return 0;
            }

            // Double quotes are stripped so the name stays one quoted argument. For example,
            // my"doc.exm is passed as /exm "mydoc.exm", and null becomes an empty quoted argument.
            string safeDocName = docName == null ? "" : docName.Replace("\"", "");

            ProcessCF pr = new ProcessCF();
            pr.LaunchApp(
                XmlConfigDoc.EZCONFIG_CLIENT_FULLNAME, 
                "/exm \"" + safeDocName + "\"");
            // The exit code is read before the handles are released.
            uint r = pr.ExitCode();
            pr.ReleaseHandles();
            
            return r;
        }

        // The EZConfig main section is added/removed stealthily
        public XmlElement GetReservedEZConfigSection()
        {
            // Returns null when either the reserved node or its EZConfig section is missing, for
            // example after Simplify.
            XmlElement returnNode = null;
            XmlElement reservedNode = GetReservedNode();
            if (reservedNode != null)
                returnNode = XmlConfigNode.FindSectionByName(reservedNode, XmlConfigReservedStrings.EZCONFIGSECTION);
            return returnNode;
        }
        public void RemoveReservedEZConfigSection()
        {
            XmlElement node = GetReservedEZConfigSection();
            if (node != null)
                XmlConfigNode.RemoveNode(GetReservedNode(), node);
        }

        // EZConfig consolidated reserved section keys.
        public void SetReservedEZConfigSubKey(string subKey, string val)
        {
            // The section is recreated when needed, so this still works after
            // RemoveReservedEZConfigSection or Simplify as long as the reserved node exists. The
            // key is then upserted the same way as in SetReservedKey.
            XmlElement node = GetReservedEZConfigSection();

            if (node == null)
            {
                XmlElement reserved = GetReservedNode();
                if (reserved == null)
                    throw new Exception("Reserved Node doesn't exist; can't add EZConfig subkey");

                node = XmlConfigNode.AddChildSection(reserved, null, XmlConfigReservedStrings.EZCONFIGSECTION, "");
                if (node == null)
                    throw new Exception("Can't add EZConfig Section to XML file format");
            }

            XmlElement subKeyNode = XmlConfigNode.FindKeyByName(node, subKey);
            if (subKeyNode == null)
            {
                subKeyNode = XmlConfigNode.AddNewKey(node, null, subKey, val, "");
                if (subKeyNode == null)
                    throw new Exception("Can't add EZCOnfig Sub Section (" + subKey + ") to XML file format");
            }
            else
            {
                XmlConfigNode.SetKeyValue(subKeyNode, val);
            }
        }
        public bool GetReservedEZConfigSubKey(string subKey, out string val)
        {
            XmlElement keyNode = null;
            XmlElement node = GetReservedEZConfigSection();

            // val is always assigned: empty with false when the section or key is missing,
            // otherwise the stored value with true. A stored empty value can therefore only be
            // told apart by the return value.
            val = "";

            if (node != null)
            {
                keyNode = XmlConfigNode.FindKeyByName(node, subKey);
                if (keyNode != null)
                {
                    val = XmlConfigNode.GetKeyValue(keyNode);
                    return true;
                }
            }
            return false;
        }
	}
}
