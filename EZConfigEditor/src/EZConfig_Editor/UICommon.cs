/*
 * Holds the editor's document state and menu logic, and links the main form with its section tree
 * (xTree) and key list (xList). Opening goes through LoadFile, which detects or checks the format
 * and then loads or imports it. Saving goes through SaveFile or SaveFileAs. The flags fRemindSave,
 * fRemindConsume, fINI and fRemote are shared by every handler and decide whether closing, opening
 * or starting a new document first prompts to save, which save path runs, and whether file I/O
 * uses the temp file instead of the real path. Edit commands pick their target by checking whether
 * xTree or xList has focus, so the focused control must be set before a handler runs.
 */
#define PPC2003

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices; // to use UI 
using XmlConfigurationDocument;
using XmlConfigControls;


namespace EZConfig_Editor
{
	/// <summary>
	/// One instance is built per main form with its tree and list. All document flags live here, so
	/// every form handler must route through this single object.
	/// </summary>
	public class UICommon
	{
		/// <summary>
		/// Command-line switch string exposed for callers; it is not read inside this class.
		/// </summary>
		public const string EASYXML_CMDLINEARG = "/exm";
		public const string EASYXML_EXT = "exm";
		public const string REG_EXT = "reg";
		/// <summary>
		/// Auto (value 3) makes LoadFile sniff the file contents; the other three force a format
		/// and LoadFile then checks that the content matches.
		/// </summary>
		internal enum FileTypes
		{
			EXM=0,
			INI,
			REG,
			Auto
		}

		/// <summary>
		/// Placeholder name for unsaved new documents; save paths compare against it to force Save
		/// As.
		/// </summary>
		internal const string NEWDOC_NAME = "NewDocument.exm";

		/// <summary>
		/// Set after a save or a tree change and cleared once VerifyConsume has asked; while true,
		/// VerifyConsume may offer to run the document's associated app.
		/// </summary>
		public bool fRemindConsume = false;
		/// <summary>
		/// Unsaved-changes flag. VerifyFileSaved prompts only when it is true; successful loads,
		/// new documents and saves reset it.
		/// </summary>
		public bool fRemindSave = false;
		/// <summary>
		/// True when the current document came from an INI or REG import, so it has no EXM file yet
		/// and a plain Save is turned into Save As.
		/// </summary>
		public bool fINI = false;
		/// <summary>
		/// Admin mode enables the lock, encrypt and read-only commands and lets locked or disabled
		/// keys be edited.
		/// </summary>
		public bool fAdmin = false;
		/// <summary>
		/// When true, LoadFile reads TEMPFILE and SaveFile writes TEMPFILE, while ConfigFileName
		/// keeps the remote path for the title and later saves.
		/// </summary>
		internal bool fRemote = false;
		/// <summary>
		/// Format version used by SaveFile; only the value "1.0.0" changes its behaviour.
		/// SaveFileAs resets it to the current version.
		/// </summary>
		public string saveVersion = XmlConfigDoc.EXMVERSION;

		private FrmMain form;
		private XmlSectionTreeView xTree;
        private XmlKeyListView xList;

		internal string ConfigFileName="";
		/// <summary>
		/// Fixed name in the user temp folder; LoadFile deletes it after every remote load, whether
		/// the load worked or failed.
		/// </summary>
		internal string TEMPFILE = Path.GetTempPath() + "$EasyCfgRemoteTmp$.exm";
		
        public UICommon(FrmMain frmOwner, XmlSectionTreeView xTree, XmlKeyListView xList)
		{
			this.form = frmOwner;
			this.xTree = xTree;
			this.xList = xList;
		}

		/// <summary>
		/// Form-closing handler. Close is vetoed whenever VerifyFileSaved returns false, which
		/// happens when the user picks Cancel or the requested save does not complete.
		/// </summary>
		internal void Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(!VerifyFileSaved())
			{
				e.Cancel = true;
				return;
			}
			// Runs only while changes are still flagged and the open file is the fixed
			// device-config path; VerifyConsume then decides from fRemindConsume whether to offer
			// launching the app.
			if(fRemindSave && ConfigFileName == "\\honeywell\\DeviceConfig.exm")
				VerifyConsume();
		}

		/// <summary>
		/// Local files show only the part after the last backslash, e.g. "\dir\a.exm" gives "a.exm
		/// - " plus the app title. Remote files show the full path followed by "  [Remote]".
		/// </summary>
		internal void UpdateTitle()
		{
            if (!fRemote)
                form.Text = ConfigFileName.Substring(ConfigFileName.LastIndexOf(@"\") + 1);
            else
                form.Text = ConfigFileName + "  [Remote]";
			form.Text += " - " + FrmMain.APP_TITLE;
		}

		/// <summary>
		/// Cuts at the last dot: "a.b.exm" gives "a.b", "cfg" has no dot and is returned unchanged,
		/// and ".exm" (dot at index 0) gives "".
		/// </summary>
		internal static string RemoveExtension(string filename)
		{
			int index = filename.LastIndexOf('.');
			if (index == 0) return "";
			else if (index < 0) return filename;
			else return filename.Substring(0, index);
		}
        /// <summary>
        /// Picks a remote path in priority order: a RemotePath value stored in the document's
        /// reserved subkeys, then the current name when the file is already remote, else the fixed
        /// device folder plus the root node's name plus ".exm".
        /// </summary>
        internal static string CreateDefaultRemotePath(XmlConfigurationDocument.XmlConfigDoc xcd, string configFileName, bool fRemote)
        {
            string sTmp;
            if (xcd.GetReservedEZConfigSubKey(ReservedEZCStrings.REMOTEPATH, out sTmp))
                return sTmp;
            else if (fRemote)
                return configFileName;
            else
                return @"\honeywell\" + XmlConfigNode.GetNodeName(xcd.Root) + ".exm";
        }
		/// <summary>
		/// Directory part before the last backslash: "\dir\f.exm" gives "\dir". A backslash at
		/// index 0 or no backslash at all gives "".
		/// </summary>
		public static String GetPath(String fullpath)
		{ 
			int index = fullpath.LastIndexOf('\\');
			if (index <= 0) 
				return "";
			else 
				return fullpath.Substring(0, index);
		}

		/// <summary>
		/// Name after the last backslash: "\dir\f.exm" gives "f.exm", a path ending in a backslash
		/// gives "", and a path with no backslash is returned whole.
		/// </summary>
		public static String GetFilename(String fullpath)
		{ 
			int index = fullpath.LastIndexOf('\\');
			if (index < 0) 
				return fullpath;
			else if (index == fullpath.Length - 1)
				return "";
			else
				return fullpath.Substring(index + 1);
		}

		/// <summary>
		/// Skips leading empty lines and checks, ignoring case, whether the first non-empty line
		/// starts with an XML declaration. A missing file, or reaching end of file (ReadLine
		/// returns null), ends in the catch and yields false.
		/// </summary>
		internal bool IsXMLFile(string filename)
		{
			string lineXML;
			bool rc = false;
			try 
			{
				using (StreamReader xmlSR = new StreamReader(filename))
				{
					do 
					{
						lineXML = xmlSR.ReadLine();
					} while (lineXML=="");
					if (lineXML.ToLower().StartsWith("<?xml version="))
						rc = true;
				}
			}
			catch(Exception) 
			{}
			return rc;
		}
		/// <summary>
		/// Skips every line until one starts with "[" and reports true only if that line starts
		/// with "[HKEY_", compared in upper case. A file with no such line runs into a null line,
		/// throws, and falls to the catch, so the result is false.
		/// </summary>
		internal bool IsREGFile(string filename)
		{
			string lineReg;
			bool rc = false;
			try
			{
				using (StreamReader regSR = new StreamReader(filename))
				{
                    do
                    {
                        lineReg = regSR.ReadLine();
                    } while (!lineReg.ToUpper().StartsWith("["));
                    if (lineReg.ToUpper().StartsWith("[HKEY_"))
                        rc = true;
				}
			}
			catch(Exception) 
			{}
			return rc;
		}

		/// <summary>
		/// Loads a file into xTree and returns true on success. On success it adopts filename as
		/// ConfigFileName, clears the unsaved flag and retitles the form. fBatch is passed only to
		/// the INI import.
		/// </summary>
		internal bool LoadFile(string filename, FileTypes fileType, bool fBatch)
		{
			bool rc = false;
			// Remote loads read the local copy in TEMPFILE, while filename is still used for
			// messages, the root name and the title.
			string filenameNoTemp = fRemote ? TEMPFILE : filename;
			// Detection order matters: XML is tested first, then REG, and anything else is treated
			// as INI or MNU text.
			if (fileType == FileTypes.Auto)
			{
				if (IsXMLFile(filenameNoTemp))
					fileType = FileTypes.EXM;
				else if (IsREGFile(filenameNoTemp))
					fileType = FileTypes.REG;
				else // INI or MNU files
					fileType = FileTypes.INI;
			}

			switch (fileType)
			{
				case FileTypes.EXM:
					// A forced type is checked again, so choosing the wrong filter in the open
					// dialog shows a message instead of a parse error.
					if (!IsXMLFile(filenameNoTemp))
					{
						MessageBox.Show("The file " + filename + 
							" doesn't have a valid XML format. Select the proper format in the Open Dialog", 
							FrmMain.APP_TITLE, 
							MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
						break;
					}
					try
					{
						xTree.LoadXml(filenameNoTemp);
						fINI = false;
						rc = true;
						// Loaded documents are stamped with the current EXM version at once, so a
						// later save writes the current format unless saveVersion asks for
						// "1.0.0".
						UpgradeXmlVersion(xTree.XCD);
					}
					catch (Exception e)
					{
						MessageBox.Show("Error loading EXM file: " + filename + ": " + e.Message, 
							FrmMain.APP_TITLE, 
							MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
					break;
				case FileTypes.REG:
					if (!IsREGFile(filenameNoTemp))
					{
						MessageBox.Show("The file " + filename + 
							" doesn't have a valid REG format. Select the proper format in the Open Dialog", 
							FrmMain.APP_TITLE, 
							MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
						break;
					}
					try
					{
						// The root section name comes from the real filename, not from the temp
						// copy.
						xTree.ImportREG(filenameNoTemp, 
                            XmlConfigDoc.BuildRootNameFromFilename(filename));
						// Marked as imported so the next Save goes through Save As and writes an
						// EXM file instead of overwriting the REG source.
						fINI = true;
						rc = true;
					}
					catch (Exception e)
					{
						MessageBox.Show("Error importing REG file: " + filename + ": " + e.Message, 
							FrmMain.APP_TITLE, 
							MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
					break;
				case FileTypes.INI: // includes MENU files
					// INI is the fallback format, so it is refused only when the file positively
					// looks like XML or REG.
					if (IsXMLFile(filenameNoTemp) || IsREGFile(filenameNoTemp))
					{
						MessageBox.Show("The file " + filename + 
							" doesn't have a valid INI format. Select the proper format in the Open Dialog", 
							FrmMain.APP_TITLE, 
							MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
						break;
					}
					try
					{
						xTree.ImportINI(filenameNoTemp, 
                            XmlConfigDoc.BuildRootNameFromFilename(filename),
                            fBatch);
						fINI = true;
						rc = true;
					}
					catch (Exception e)
					{
						MessageBox.Show("Error importing INI file: " + filename + ": " + e.Message, 
							FrmMain.APP_TITLE, 
							MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
					break;
			}
			// The temp copy is removed on every remote load, including failed ones.
			if (fRemote)
				File.Delete(TEMPFILE);
			if (rc)
			{
				ConfigFileName = filename;
				fRemindSave = false;
				UpdateTitle();
			}
			// Focus goes back to the tree even after a failure, so focus-routed menu commands keep
			// a target.
			xTree.Focus();
            return rc;
		}

		/// <summary>
		/// Creates an empty document named NEWDOC_NAME, as a registry document when fRegFile is
		/// true. On failure ConfigFileName is already set to the placeholder but the flags stay
		/// unchanged.
		/// </summary>
		internal bool CreateNewFile(bool fRegFile)
		{
			ConfigFileName = NEWDOC_NAME;
			try 
			{ 
				xTree.CreateNew(ConfigFileName, fRegFile); 
			}
			catch (Exception e) 
			{ 
				MessageBox.Show("Failed creating new document: " + e.Message, 
					FrmMain.APP_TITLE, 
					MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return false;
			}
			fRemindSave = false;
			fRemote = false;
			fINI = false;
			UpdateTitle();
			return true;
		}

		/// <summary>
		/// Returns false only when the user cancels or the chosen save fails; callers use false to
		/// abort what they were about to do.
		/// </summary>
		internal bool VerifyFileSaved()
		{
			if (fRemindSave)
			{
				DialogResult result =
					MessageBox.Show("Save changes to " + 
                    ConfigFileName.Substring(ConfigFileName.LastIndexOf(@"\")+1) + "?", 
						FrmMain.APP_TITLE, 
						MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.Cancel)
					return false;
				if (result == DialogResult.No)
					fRemindConsume = false;
				if (result == DialogResult.Yes)
				{
					// An existing EXM file is saved in place; imports (fINI) and new documents
					// need a file name first, so they go through Save As.
					if (!fINI && ConfigFileName != NEWDOC_NAME)
						return SaveFile(ConfigFileName);
					else
						return SaveFileAs();
				}
			}
			return true;
		}

		/// <summary>
		/// Asks only when changes were saved (fRemindConsume) and the document names an associated
		/// app. Either answer clears fRemindConsume so the question is not repeated; the return
		/// value is false only when the user declines.
		/// </summary>
		internal bool VerifyConsume()
		{
			if (fRemindConsume && xTree.XCD.GetReservedAppRun() != "")
			{
				DialogResult result =
					MessageBox.Show("Changes have been made to " + 
                    ConfigFileName.Substring(ConfigFileName.LastIndexOf(@"\")+1) + 
					". Would you like to launch the associated application?", 
						FrmMain.APP_TITLE, 
						MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.Yes)
				{
					xTree.XCD.ExecuteAssociatedApp(ConfigFileName);
					fRemindConsume = false;
				}
				else
				{
					fRemindConsume = false;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the document to filename, or to TEMPFILE when remote, and then adopts filename as
		/// the current file. It returns false if the user refuses the 1.0.0 warning or Save reports
		/// failure, and the flags are then left untouched.
		/// </summary>
		internal bool SaveFile(string filename)
		{
			// Restore the previous focus
			if (!xTree.Focused && !xList.Focused) xTree.Focus();

			// The version-1.0.0 path saves the result of Clone, with the downgrade applied to that
			// result, rather than xTree.XCD itself.
			XmlConfigDoc xcdOther = xTree.XCD;
			if (saveVersion == ("1.0.0"))
			{
				if (DialogResult.OK != MessageBox.Show("Saving as version 1.0.0 may cause some features to be removed. Are you sure?", 
					FrmMain.APP_TITLE, 
					MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
						return false;

				xcdOther = xTree.XCD.Clone();
				DowngradeXmlVersionV100(xcdOther);
			}
			if (!xcdOther.Save(fRemote ? TEMPFILE : filename))
				return false;
			// Set before the VerifyConsume call below so that a save of the device-config file can
			// offer to launch its app.
			fRemindConsume = true;
			ConfigFileName = filename;
			fINI = false;
			UpdateTitle();
			// This check reads fRemindSave, so it must come before the flag is cleared on the next
			// line.
			if (fRemindSave && ConfigFileName == "\\honeywell\\DeviceConfig.exm")
				VerifyConsume();
			fRemindSave = false;
			return true;
		}

		/// <summary>
		/// Asks for a local target file and saves there in the current version. Cancelling the
		/// dialog returns false with no state changed.
		/// </summary>
		internal bool SaveFileAs()
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "EasyXml file (*.exm)|*.exm|All files (*.*)|*.*"; 
			// The suggested name keeps the current name and swaps its extension, e.g.
			// "\dir\cfg.ini" becomes "\dir\cfg.exm"; a remote path is cut to its file name.
			saveFileDialog.FileName = RemoveExtension(ConfigFileName) + ".exm";
            if (fRemote)
                saveFileDialog.FileName = GetFilename(saveFileDialog.FileName);
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
				return false;
			saveVersion = XmlConfigDoc.EXMVERSION;
			// Save As always writes a local file, so the remote mode ends here even if the save
			// later fails.
			fRemote = false;
			// A new document's root still carries the placeholder name, so it is renamed after the
			// chosen file before saving.
			if (ConfigFileName == NEWDOC_NAME)
			{
				XmlSectionTreeNode rootNode = (XmlSectionTreeNode)xTree.Nodes[0];
				rootNode.SetNodeName(XmlConfigDoc.BuildRootNameFromFilename(saveFileDialog.FileName));
			}
			return SaveFile(saveFileDialog.FileName);
		}

		internal void UpgradeXmlVersion(XmlConfigDoc xcd)
		{
			if (xcd.Version != XmlConfigDoc.EXMVERSION)
				xcd.Version = XmlConfigDoc.EXMVERSION;
		}
		/// <summary>
		/// Returns true only when the document already has version "1.0.0" and leaves the document
		/// as it is.
		/// </summary>
		internal bool DowngradeXmlVersionV100(XmlConfigDoc xcd)
		{
			if (xcd.Version == "1.0.0") return true; // downgrade does not apply

			return false; // no downgrade supported yet
		}

		/// <summary>
		/// Refreshes the key list for the selected section. The form also calls it with null
		/// arguments after changing a section's state, so the null case falls back to the tree's
		/// current selection.
		/// </summary>
		internal void xTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// During file loading, we have a callback here 
			// in the AfterSelect function. 
			// We don't want to handle this AfterSelect event, 
			// but wait until the file is loaded, and finally handle
			// when the nodetree view is reconstructed and we have an 
			// explicit key  selection by code (OpenFile function).
			// This is the most efficient way of having 
			// this loading done with no delay
			if (xTree.Loading)
				return;

			XmlElement node;
			if (e != null)
				node = ((XmlSectionTreeNode)e.Node).XSectionNode;
			else
				node = xTree.xSelectedSectionNode;

			xList.LoadKeys(node, false);
			// Lets the form refresh its menus for the new key list.
			form.xList_SelectedIndexChanged(null, null);
		}

		internal void xList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// We don't modify anything here, just used to update the menus
		}

		/// <summary>
		/// Opens the edit dialog for a key and then stores the result. A null tag or negative
		/// column does nothing, and non-admins cannot edit disabled keys.
		/// </summary>
		internal void ModifyKey(ListViewItemEx item, int column)
		{
			XmlElement node = (XmlElement)item.Tag;
			if (node == null || column < 0)
				return;
			if (!fAdmin && !XmlConfigNode.IsNodeEnabled(node))
			{
				MessageBox.Show("Key is disabled. Please enable first", "Key Edition", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return;
			}
			FrmEdit frmedit = new FrmEdit(node, fAdmin);
			frmedit.ShowDialog();
			StoreKeyEdits(frmedit, node, item, column);
		}

		/// <summary>
		/// Stores into the list what the closed Modify dialog holds, unless it was cancelled.
		/// </summary>
		internal void StoreKeyEdits(FrmEdit frmedit, XmlElement node, ListViewItemEx item, int column)
		{
			bool fDirty = false;
			if (!frmedit.fCanceled)
			{
				// Update XML doc
				int index = xList.SelectedIndices[0];
				if (!frmedit.txtName.ReadOnly)
					fDirty |= xList.SetItemName(index, frmedit.txtName.Text);
				if (!frmedit.txtValue.ReadOnly)
					fDirty |= xList.SetItemValue(index, frmedit.txtValue.Text);
				if (!frmedit.txtDesc.ReadOnly)
					fDirty |= xList.SetItemDescription(index, frmedit.txtDesc.Text);
				// The value-type box applies only to registry entries and its selected item is
				// cast to the registry value type.
				if (frmedit.cbValueType.Enabled && XmlConfigNode.IsNodeRegEntry(node))
					fDirty |= xList.SetItemRegType(index, (XmlConfigRegValueTypes)frmedit.cbValueType.SelectedItem);
			}
			// Force item edition validation
			xList_SubItemEndEditing(null, new SubItemValidateEditingEventArgs(item, column, frmedit.txtValue.Text, !fDirty));
		}

		internal void xList_SubItemClicked(object sender, XmlConfigControls.SubItemEventArgs e)
		{
			ModifyKey((ListViewItemEx)e.Item, e.SubItem);
		}

		/// <summary>
		/// Shared end-of-edit step for in-place edits and for the edit dialog: accepted edits mark
		/// the document dirty, resize the columns and refresh the menus, and the list always gets
		/// focus back.
		/// </summary>
		internal void xList_SubItemEndEditing(object sender, XmlConfigControls.SubItemValidateEditingEventArgs e)
		{
			if (!e.Cancel)
			{
				fRemindSave = true;
				xList.AdjustHeaders();
				form.xList_SelectedIndexChanged(null, null);
			}
			xList.Focus();
		}
		internal void xList_ItemsChanged(object sender, System.EventArgs e)
		{
			fRemindSave = true;
		}

		/// <summary>
		/// Edits the selected section's name and description. HKEY top nodes are skipped silently,
		/// and disabled sections are refused even in admin mode, unlike keys.
		/// </summary>
		internal void ModifySection()
		{
			if (xTree.SelectedNode == null) return;
			XmlElement node = xTree.xSelectedSectionNode;
			if (XmlConfigNode.IsNodeRegEntryHKey(node))
				return;
			if (!XmlConfigNode.IsNodeEnabled(node))
			{
				MessageBox.Show("Section is disabled. Please enable first", 
					FrmMain.APP_TITLE, 
					MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return;
			}
			FrmEdit frmedit = new FrmEdit(node, fAdmin);
			frmedit.ShowDialog();
			bool fDirty = false;
			if (!frmedit.fCanceled)
			{
				XmlSectionTreeNode nodeTree = (XmlSectionTreeNode)xTree.SelectedNode;
				if (!frmedit.txtName.ReadOnly)
					fDirty |= nodeTree.SetNodeName(frmedit.txtName.Text);
				if (!frmedit.txtDesc.ReadOnly)
					fDirty |= XmlConfigNode.SetNodeDescription(node, frmedit.txtDesc.Text);
			}
			if (fDirty)
				fRemindSave = true;
			xTree.Focus();
		}

		/// <summary>
		/// Structural tree changes mark the document both unsaved and due for the launch prompt.
		/// </summary>
		internal void xTree_NodesChanged(object sender, System.EventArgs e)
		{
			fRemindSave = true;
			fRemindConsume = true;
		}

		/// <summary>
		/// Inserts a key at refIndex (-1 when nothing is selected) and selects only it. Under
		/// registry sections the name is numbered: with "New Key" present, Substring(7) is "", the
		/// conversion throws, iTmp becomes 1 and the name is "New Key 2"; with "New Key 3" present
		/// it becomes "New Key 4".
		/// </summary>
		internal void AddNewKey(int refIndex)
		{
			bool fHKey = XmlConfigNode.IsNodeRegEntry(xList.XParentSection);
			XmlConfigRegValueTypes regType = XmlConfigRegValueTypes.REG_SZ;
			string sName = "New Key";

			if (fHKey)
			{
				// Calculate a default available name
				int iTmp, iOffset=1;
				foreach (ListViewItem item in xList.Items) 
				{
					if (item.Text.ToLower().StartsWith("new key")) 
					{
						try  
						{
							iTmp = Convert.ToInt32(item.Text.Substring(7)); 
						} 
						catch(Exception) 
						{
							iTmp = 1; 
						}
						if (iTmp >= iOffset)
							iOffset = iTmp + 1;
					}
				}
				if (iOffset > 1)
					sName += " " + iOffset.ToString();
			}
			// Registry keys start as REG_SZ entries; other keys are added without a type.
			int iNewIndex = xList.AddItem(refIndex, sName, "", "");
			if (fHKey)
			{
				xList.SetItemRegType(iNewIndex, regType);
				xList.SetItemRegEntryState(iNewIndex, true);
			}
			xList.ClearSelected();
			xList.Items[iNewIndex].Selected = true;
			xList.AdjustHeaders();
			fRemindSave = true;
		}

		/// <summary>
		/// Adds a section under xParentNode at refIndex, using the same numbering rule as AddNewKey
		/// with the 11-character "New Section" prefix. The child is disabled when its parent is
		/// disabled, and selecting it fires the tree's AfterSelect.
		/// </summary>
		internal void AddNewSection(int refIndex, XmlSectionTreeNode xParentNode)
		{
			bool fRegEntry = XmlConfigNode.IsNodeRegEntry(xParentNode.XSectionNode);
			string sName = "New Section";

			if (fRegEntry)
			{
				// Calculate a default available name
				int iTmp, iOffset = 1;
				foreach (XmlSectionTreeNode node in xParentNode.Nodes) 
				{
					if (node.Text.ToLower().StartsWith("new section")) 
					{
						try  
						{
							iTmp = Convert.ToInt32(node.Text.Substring(11)); 
						} 
						catch(Exception)
						{
							iTmp = 1; 
						}
						if (iTmp >= iOffset)
							iOffset = iTmp + 1;
					}
				}
				if (iOffset > 1)
					sName += " " + iOffset.ToString();
			}
			int iNewIndex = xParentNode.AddChild(refIndex, sName, "");
			XmlSectionTreeNode treeNode = (XmlSectionTreeNode)xParentNode.Nodes[iNewIndex];
			if (fRegEntry)
				treeNode.SetNodeRegEntryState(true);
			if (!XmlConfigNode.IsNodeEnabled(xParentNode.XSectionNode))
				treeNode.DisableNode(true);
			xTree.SelectedNode = treeNode;
			fRemindSave = true;
		}

		/// <summary>
		/// Enter on a selected key opens the edit dialog on the value column.
		/// </summary>
		internal void xList_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				if (xList.xSelectedKeyNode != null) 
				{
					ModifyKey((ListViewItemEx)xList.Items
						[xList.SelectedIndices[0]], 
						xList.ColIndexValue);
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Enter on the tree edits the selected section; the key is marked handled even when
		/// ModifySection returns early.
		/// </summary>
		internal void xTree_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				ModifySection();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Changes only the items directly inside m, not nested submenus.
		/// </summary>
		internal void SetAllMenuItemsEnable(Menu m, bool enabled)
		{
			foreach (MenuItem mi in m.MenuItems) 
			{
				mi.Enabled = enabled;
			}
		}
		/// <summary>
		/// Rebuilds the context menu through BuildEditMenu and then trims it. The control gets
		/// focus first because the click handlers and BuildEditMenu pick their target from focus.
		/// </summary>
		internal void ContextMenu_Popup(object sender, System.EventArgs e, Control control)
		{
			if (control == null || xTree.XCD == null) return;

			control.Focus();
			Menu menu = (ContextMenu)sender;
			BuildEditMenu(menu, control);
			// Disabled items, separators included, are removed from last to first so the indices
			// still to be visited stay valid.
			for (int index = menu.MenuItems.Count - 1; index >= 0 ; index--)
			{
				if (!menu.MenuItems[index].Enabled)
					menu.MenuItems.RemoveAt(index);
			}
			// Collapses separator runs from the end. For "Cut","-","-","Enable","-" the pair at
			// indices 1 and 2 collapses to one, and the trims below then drop the trailing "-",
			// leaving "Cut","-","Enable".
			if (menu.MenuItems.Count >= 2)
				for (int index = menu.MenuItems.Count - 2; index >= 1 ; index--)
				{
					if (menu.MenuItems[index].Text == "-" && menu.MenuItems[index + 1].Text == "-")
						menu.MenuItems.RemoveAt(index);
				}
			if (menu.MenuItems.Count >= 1)
				if (menu.MenuItems[menu.MenuItems.Count - 1].Text == "-")
					menu.MenuItems.RemoveAt(menu.MenuItems.Count - 1);
			if (menu.MenuItems.Count >= 1)
				if (menu.MenuItems[0].Text == "-")
					menu.MenuItems.RemoveAt(0);
		}

		/// <summary>
		/// Save, Save As and Properties need a loaded document, so they are enabled only when
		/// xTree.XCD exists.
		/// </summary>
		internal void fileMenu_Popup(object sender, System.EventArgs e)
		{
            bool fEnabled = xTree.XCD != null;
			form.saveMenuItem.Enabled = fEnabled;
			form.saveAsMenuItem.Enabled = fEnabled;
			form.propertiesMenuItem.Enabled = fEnabled;
		}

		/// <summary>
		/// Same guard sequence as opening a file: confirm or save pending changes first and stop if
		/// the user cancels.
		/// </summary>
		internal void newConfigDocMenuItem_Click(object sender, System.EventArgs e)
		{
			// Verify the XML file is sane
			if (!VerifyFileSaved())
				return;
			if (fRemindSave && ConfigFileName == "\\honeywell\\DeviceConfig.exm")
				VerifyConsume();
			fRemote = false;
			CreateNewFile(false);
		}

		internal void newRegDocMenuItem_Click(object sender, System.EventArgs e)
		{
			// Verify the XML file is sane
			if (!VerifyFileSaved())
				return;
			if (fRemindSave && ConfigFileName == "\\honeywell\\DeviceConfig.exm")
				VerifyConsume();
			fRemote = false;
			CreateNewFile(true);
		}

		/// <summary>
		/// Confirms pending changes, then picks the forced type from the chosen filter. FilterIndex
		/// is 1-based: 2 (INI) and 3 (MNU) both mean INI, 4 means REG, and "All files" means detect
		/// from content.
		/// </summary>
		internal void openMenuItem_Click(object sender, System.EventArgs e)
		{
			// Verify the XML file is sane
			if (!VerifyFileSaved())
				return;
			if (fRemindSave && ConfigFileName == "\\honeywell\\DeviceConfig.exm")
				VerifyConsume();
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = FrmMain.GetMyInitialDir(EASYXML_EXT);
			openFileDialog.Filter = "EasyXml files (*.exm)|*.exm|" +
				"INI files (*.ini)|*.ini|" +
				"MENU files (*.mnu)|*.mnu|" +
				"Registry files (*.reg)|*.reg|" +
				"All files (*.*)|*.*";
			if (openFileDialog.ShowDialog() != DialogResult.OK)
				return;
			FileTypes fileType = FileTypes.Auto;
			switch (openFileDialog.FilterIndex)
			{
				case 1:
					fileType = FileTypes.EXM; break;
				case 2:
				case 3: 
					fileType = FileTypes.INI; break;
				case 4:
					fileType = FileTypes.REG; break;				
				default:
					fileType = FileTypes.Auto; break;
			}
			// The open dialog only gives local paths, so the remote mode is switched off before
			// loading.
			fRemote = false;
			LoadFile(openFileDialog.FileName, fileType, false);
		}

		/// <summary>
		/// Uses the same choice as VerifyFileSaved: imports and new documents need Save As,
		/// anything else is saved in place.
		/// </summary>
		internal bool saveMenuItem_Click(object sender, System.EventArgs e)
		{
			if (fINI || ConfigFileName == NEWDOC_NAME)
			{
				return SaveFileAs();
			}
            return SaveFile(ConfigFileName);
		}

		internal bool saveAsMenuItem_Click(object sender, System.EventArgs e)
		{
            return SaveFileAs();
		}

		/// <summary>
		/// Any confirmed closing of the properties dialog marks the document unsaved, whether or
		/// not something changed.
		/// </summary>
		internal void propertiesMenuItem_Click(object sender, System.EventArgs e)
		{
			FrmProperties frmprops = new FrmProperties(xTree.XCD, ConfigFileName, fRemote);
			frmprops.ShowDialog();
			form.xTree.Focus();
			if (frmprops.fCanceled)
				return;
			fRemindSave = true;
		}

		internal void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			form.Close();
		}

		/// <summary>
		/// Sets captions and enabled states of the edit commands for source, which may be xTree,
		/// xList or null. A null editMenu means the form's own menu with handlers attached
		/// (first-time wiring). The form's menu passed directly reuses its items without attaching
		/// handlers again. Any other menu (a context menu) is cleared and refilled with new items
		/// that get their own handlers.
		/// </summary>
		internal void BuildEditMenu(Menu editMenu, Control source)
		{
			// Modify controls as per the menu items belong to the form in the PPC form, 
			// whereas they must belong to a dynamic object in DeskTop .net forms

			MenuItem modifyMenuItemA = null;
			MenuItem cutMenuItemA = null;
			MenuItem copyMenuItemA = null;
			MenuItem pasteMenuItemA = null;
			MenuItem pasteAsChildMenuItemA = null;
			MenuItem deleteMenuItemA = null;
			MenuItem sep1MenuItemA = null;
			MenuItem enableMenuItemA = null;
			MenuItem disableMenuItemA = null;
			MenuItem sep2MenuItemA = null;
			MenuItem addNewMenuItemA = null; // "Append &Key..." / "Append &Section..."
			MenuItem addNewChildMenuItemA = null;
			MenuItem encryptMenuItemA = null;
			MenuItem readOnlyMenuItemA = null;
			MenuItem lockNameMenuItemA = null;
			MenuItem lockKeysMenuItemA = null;
			MenuItem lockSubSectionsMenuItemA = null;
			MenuItem sep3MenuItemA = null;
			MenuItem mergeReplaceMenuItemA = null;
			MenuItem mergeInclusiveMenuItemA = null;
			MenuItem mergeExclusiveMenuItemA = null;
			MenuItem sep4MenuItemA = null;
			MenuItem editValuesListMenuItemA = null;

			// The form's menu already has its items and handlers, so only other menus are rebuilt,
			// and the null case wires handlers onto the form's items.
			bool fDoingDynLoad = editMenu != form.editMenu && editMenu != null;
			bool fAttachHandlers = fDoingDynLoad | editMenu == null;
			bool fRecursiveTexts = false;
			if (editMenu == null)
				editMenu = form.editMenu;
			if (fDoingDynLoad)
			{
				modifyMenuItemA = new MenuItem();
				cutMenuItemA = new MenuItem();
				copyMenuItemA = new MenuItem();
				pasteMenuItemA = new MenuItem();
				pasteAsChildMenuItemA = new MenuItem();
				deleteMenuItemA = new MenuItem();
				sep1MenuItemA = new MenuItem();
				enableMenuItemA = new MenuItem();
				disableMenuItemA = new MenuItem();
				sep2MenuItemA = new MenuItem();
				addNewMenuItemA = new MenuItem();
				addNewChildMenuItemA = new MenuItem();
				encryptMenuItemA = new MenuItem();
				readOnlyMenuItemA = new MenuItem();
				lockNameMenuItemA = new MenuItem();
				lockKeysMenuItemA = new MenuItem();
				lockSubSectionsMenuItemA = new MenuItem();
				sep3MenuItemA = new MenuItem();
				mergeReplaceMenuItemA = new MenuItem();
				mergeInclusiveMenuItemA = new MenuItem();
				mergeExclusiveMenuItemA = new MenuItem();
				sep4MenuItemA = new MenuItem();
				editValuesListMenuItemA = new MenuItem();

				sep1MenuItemA.Text = "-";
				sep2MenuItemA.Text = "-";
				sep3MenuItemA.Text = "-";
				sep4MenuItemA.Text = "-";
				editMenu.MenuItems.Clear();
				editMenu.MenuItems.Add(modifyMenuItemA);
				editMenu.MenuItems.Add(cutMenuItemA);
				editMenu.MenuItems.Add(copyMenuItemA);
				editMenu.MenuItems.Add(pasteMenuItemA);
				editMenu.MenuItems.Add(pasteAsChildMenuItemA);
				editMenu.MenuItems.Add(deleteMenuItemA);
				editMenu.MenuItems.Add(sep1MenuItemA);
				editMenu.MenuItems.Add(enableMenuItemA);
				editMenu.MenuItems.Add(disableMenuItemA);
				editMenu.MenuItems.Add(sep2MenuItemA);
				editMenu.MenuItems.Add(encryptMenuItemA);
				editMenu.MenuItems.Add(readOnlyMenuItemA);
				editMenu.MenuItems.Add(lockNameMenuItemA);
				editMenu.MenuItems.Add(lockKeysMenuItemA);
				editMenu.MenuItems.Add(lockSubSectionsMenuItemA);
				editMenu.MenuItems.Add(sep3MenuItemA);
				editMenu.MenuItems.Add(mergeReplaceMenuItemA);
				editMenu.MenuItems.Add(mergeInclusiveMenuItemA);
				editMenu.MenuItems.Add(mergeExclusiveMenuItemA);
				editMenu.MenuItems.Add(sep4MenuItemA);

				editMenu.MenuItems.Add(addNewMenuItemA);
				editMenu.MenuItems.Add(addNewChildMenuItemA);
			}
			else
			{
				modifyMenuItemA = form.modifyMenuItem;
				cutMenuItemA = form.cutMenuItem;
				copyMenuItemA = form.copyMenuItem;
				pasteMenuItemA = form.pasteMenuItem;
				pasteAsChildMenuItemA = form.pasteAsChildMenuItem;
				deleteMenuItemA = form.deleteMenuItem;
				sep1MenuItemA = form.sep1MenuItem;
				enableMenuItemA = form.enableMenuItem;
				disableMenuItemA = form.disableMenuItem;
				sep2MenuItemA = form.sep2MenuItem;
				addNewMenuItemA = form.addNewMenuItem;
				addNewChildMenuItemA = form.addNewChildMenuItem;
				// The form's menu has no items for these commands, so fresh objects are made here;
				// they are not added to editMenu in this branch.
				encryptMenuItemA = new MenuItem();
				readOnlyMenuItemA = new MenuItem();
				lockNameMenuItemA = new MenuItem();
				lockKeysMenuItemA = new MenuItem();
				lockSubSectionsMenuItemA = new MenuItem();
				sep3MenuItemA = new MenuItem();
				mergeReplaceMenuItemA = new MenuItem();
				mergeInclusiveMenuItemA = new MenuItem();
				mergeExclusiveMenuItemA = new MenuItem();
				sep4MenuItemA = new MenuItem();
				editValuesListMenuItemA = new MenuItem();
			}
			if (fAttachHandlers)
			{
				// Attach event handlers for the menu items
				modifyMenuItemA.Click += new System.EventHandler(this.modifyMenuItem_Click);
				cutMenuItemA.Click += new System.EventHandler(this.cutMenuItem_Click);
				copyMenuItemA.Click += new System.EventHandler(this.copyMenuItem_Click);
				pasteMenuItemA.Click += new System.EventHandler(this.pasteMenuItem_Click);
				pasteAsChildMenuItemA.Click += new System.EventHandler(this.pasteAsChildMenuItem_Click);
				deleteMenuItemA.Click += new System.EventHandler(this.deleteMenuItem_Click);
				enableMenuItemA.Click += new System.EventHandler(this.enableMenuItem_Click);
				disableMenuItemA.Click += new System.EventHandler(this.disableMenuItem_Click);
				addNewMenuItemA.Click += new System.EventHandler(this.addNewMenuItem_Click);
				addNewChildMenuItemA.Click += new System.EventHandler(this.addNewChildMenuItem_Click);
				encryptMenuItemA.Click += new System.EventHandler(this.encryptMenuItem_Click);
				readOnlyMenuItemA.Click += new System.EventHandler(this.readOnlyMenuItem_Click);
				lockNameMenuItemA.Click += new System.EventHandler(this.lockNameMenuItem_Click);
				lockKeysMenuItemA.Click += new System.EventHandler(this.lockKeysMenuItem_Click);
				lockSubSectionsMenuItemA.Click += new System.EventHandler(this.lockSubSectionsMenuItem_Click);
				mergeReplaceMenuItemA.Click += new System.EventHandler(this.mergeReplaceMenuItem_Click);
				mergeInclusiveMenuItemA.Click += new System.EventHandler(this.mergeInclusiveMenuItem_Click);
				mergeExclusiveMenuItemA.Click += new System.EventHandler(this.mergeExclusiveMenuItem_Click);
				editValuesListMenuItemA.Click += new System.EventHandler(this.editValuesListMenuItem_Click);
			}

			modifyMenuItemA.Text = "Modify";
			cutMenuItemA.Text = "Cut";
			copyMenuItemA.Text = "Copy";
			pasteMenuItemA.Text = "Paste"; 
			pasteAsChildMenuItemA.Text = "Paste as Child"; 
			deleteMenuItemA.Text = "Delete"; 
			enableMenuItemA.Text = "Enable"; 
			disableMenuItemA.Text = "Disable"; 
			addNewMenuItemA.Text = "Insert New...";  
			addNewChildMenuItemA.Text = "Append New Child...";  
			encryptMenuItemA.Text = "Encrypt";
			readOnlyMenuItemA.Text = "Set Read Only";
			lockNameMenuItemA.Text = "Lock Name";
			lockKeysMenuItemA.Text = "Lock Keys";
			lockSubSectionsMenuItemA.Text = "Lock SubSections";
			mergeReplaceMenuItemA.Text = "Set to Delete + Add";
			mergeInclusiveMenuItemA.Text = "Set to Add only";
			mergeExclusiveMenuItemA.Text = "Set to Disable + Add";
			editValuesListMenuItemA.Text = "Edit Valid Values...";

			// Spaces pad each caption so the shortcut hints line up in the menu.
			cutMenuItemA.Text += "          (Ctrl+X)";
			copyMenuItemA.Text += "       (Ctrl+C)";
			pasteMenuItemA.Text += "      (Ctrl+V)";
			enableMenuItemA.Text += "    (Ctrl+E)";
			disableMenuItemA.Text += "   (Ctrl+D)";

			// Everything starts disabled, so with no document or no focused source the menu stays
			// fully disabled.
			SetAllMenuItemsEnable(editMenu, false);
			if (xTree.XCD == null)
				return;
			if (source == xList)
			{
				// Customize the menus on the XML config lists
				addNewMenuItemA.Text = "Insert &Key...";  
				bool fHasSelectedItems = xList.SelectedIndices.Count != 0;
				if (fHasSelectedItems)
				{
					XmlElement keyNode = (XmlElement)xList.Items[xList.SelectedIndices[0]].Tag;
					// With a key selected everything is switched on first and then narrowed;
					// exactly one of Enable and Disable stays on, depending on the key's current
					// state.
					SetAllMenuItemsEnable(editMenu, true);
					copyMenuItemA.Enabled = xList.CanCopyToClipboard();
					cutMenuItemA.Enabled = xList.CanCutToClipboard();
					pasteMenuItemA.Enabled = xList.CanPasteFromClipboard();
					if (!XmlConfigNode.IsNodeEnabled(keyNode))
					{
						disableMenuItemA.Enabled = false;
					}
					enableMenuItemA.Enabled = !disableMenuItemA.Enabled;
					if (XmlConfigNode.IsNodeEncrypted(keyNode))
						encryptMenuItemA.Text = "Decrypt";
					if (XmlConfigNode.IsNodeReadOnly(keyNode))
					{
						readOnlyMenuItemA.Text = "Remove Read Only";
						// A read-only key cannot have its encryption toggled.
						encryptMenuItemA.Enabled = false;
					}
					// The "Un" prefix makes the caption "UnLock Name", which _lockMenuItem looks
					// for to choose unlocking.
					if (XmlConfigNode.IsNodeLocked_Name(keyNode))
						lockNameMenuItemA.Text = "Un" + lockNameMenuItemA.Text;
				}
				else
				{
					addNewMenuItemA.Text = "Append &Key...";  
					// With no key selected the command appends, except under a top registry node.
					addNewMenuItemA.Enabled = !XmlConfigNode.IsNodeRegEntryTop(xList.XParentSection);
					pasteMenuItemA.Enabled = xList.CanPasteFromClipboard();
				}


				// section locked and auth equals user
				if (XmlConfigNode.IsNodeLocked_Keys(xList.XParentSection) && !fAdmin)
				{
					deleteMenuItemA.Enabled=false;
					addNewMenuItemA.Enabled=false;
					lockNameMenuItemA.Enabled=false;
				}
				// if menu section (key list parent) is disabled, then disable...
				// parent section diabled
				if (!XmlConfigNode.IsNodeEnabled(xList.XParentSection))
				{
					deleteMenuItemA.Enabled = false;
					addNewMenuItemA.Enabled = false;
					enableMenuItemA.Enabled = false;
				}

				lockKeysMenuItemA.Enabled = false;
				lockSubSectionsMenuItemA.Enabled = false;
				sep3MenuItemA.Enabled = false;
				mergeReplaceMenuItemA.Enabled = false;
				mergeInclusiveMenuItemA.Enabled = false;
				mergeExclusiveMenuItemA.Enabled = false;
			}
			addNewChildMenuItemA.Enabled = false;
			pasteAsChildMenuItemA.Enabled = false;
			if (source == xTree)
			{
				// Customize the menus on the XML config tree
				addNewMenuItemA.Text = "Insert &Section..."; 
				addNewChildMenuItemA.Text = "Append &Child Section...";
				// fRecursiveTexts is set to false above, so these suffixes are not added; Disable
				// always gets " All".
				if (fRecursiveTexts)
				{
					lockNameMenuItemA.Text += " Recursive";
					lockKeysMenuItemA.Text += " Recursive";
					lockSubSectionsMenuItemA.Text += " Recursive";

					enableMenuItemA.Text += " All";
					mergeReplaceMenuItemA.Text += " Recursive";
					mergeInclusiveMenuItemA.Text += " Recursive";
					mergeExclusiveMenuItemA.Text += " Recursive";
				}
				disableMenuItemA.Text += " All";
				bool fHasSelectedNode = xTree.SelectedNode != null;
				if (fHasSelectedNode)
				{
					XmlSectionTreeNode node = (XmlSectionTreeNode)xTree.SelectedNode;
					SetAllMenuItemsEnable(editMenu, true);
					addNewChildMenuItemA.Enabled = true;
					pasteAsChildMenuItemA.Enabled = true;
					copyMenuItemA.Enabled = node.CanCopyToClipboard();
					cutMenuItemA.Enabled = node.CanCutToClipboard();
					pasteMenuItemA.Enabled = node.CanPasteFromClipboard(false);
					// Stays false when no node is selected because of the reset above, and
					// otherwise also needs the node to accept a child paste.
					pasteAsChildMenuItemA.Enabled &= node.CanPasteFromClipboard(true);
					
					if (!XmlConfigNode.IsNodeEnabled(node.XSectionNode))
					{
						disableMenuItemA.Enabled = false;
						addNewChildMenuItemA.Enabled = false;
					}
					enableMenuItemA.Enabled = !disableMenuItemA.Enabled;
					if (XmlConfigNode.IsNodeReadOnly(node.XSectionNode))
					{
						readOnlyMenuItemA.Text = "Remove Read Only";
					}
					if (XmlConfigNode.IsNodeLocked_Name(node.XSectionNode))
						lockNameMenuItemA.Text = "Un" + lockNameMenuItemA.Text;
					if (XmlConfigNode.IsNodeLocked_Keys(node.XSectionNode))
						lockKeysMenuItemA.Text = "Un" + lockKeysMenuItemA.Text;
					if (XmlConfigNode.IsNodeLocked_SubSections(node.XSectionNode))
						lockSubSectionsMenuItemA.Text = "Un" + lockSubSectionsMenuItemA.Text;
					if (XmlConfigNode.IsNodeMergeReplace(node.XSectionNode))
						mergeReplaceMenuItemA.Checked = true;
					if (XmlConfigNode.IsNodeMergeInclusive(node.XSectionNode))
						mergeInclusiveMenuItemA.Checked = true;
					if (XmlConfigNode.IsNodeMergeExclusive(node.XSectionNode))
						mergeExclusiveMenuItemA.Checked = true;

					// Registry nodes: only user-level entries can be inserted next to or deleted,
					// top nodes take no child sections, and HKEY nodes cannot be renamed.
					if (XmlConfigNode.IsNodeRegEntry(node.XSectionNode))
					{
						addNewMenuItemA.Enabled = XmlConfigNode.IsNodeRegEntryUser(node.XSectionNode);
						deleteMenuItemA.Enabled = addNewMenuItemA.Enabled;
						if (XmlConfigNode.IsNodeRegEntryTop(node.XSectionNode))
							addNewChildMenuItemA.Enabled = false;
						modifyMenuItemA.Enabled = !XmlConfigNode.IsNodeRegEntryHKey(node.XSectionNode);
					}

					if (XmlConfigNode.IsNodeLocked_SubSections(node.XSectionNode) && !fAdmin)
					{
						// section locked and auth equals user
						addNewChildMenuItemA.Enabled = false;
					}
					// check the parent node disable/lock_section
					if (XmlConfigNode.IsRootNode(node.XSectionNode)) // root can not be deleted
					{
						deleteMenuItemA.Enabled=false;
						addNewMenuItemA.Enabled=false;
					}
					else
					{
						// section locked and auth equals user
						if (XmlConfigNode.IsNodeLocked_SubSections(
							(XmlElement)node.XSectionNode.ParentNode) && !fAdmin)
						{
							deleteMenuItemA.Enabled=false;
							addNewMenuItemA.Enabled=false;
							lockNameMenuItemA.Enabled=false;
						}
						// if parent node is disabled, then disable...
						if (!XmlConfigNode.IsNodeEnabled(
							(XmlElement)node.XSectionNode.ParentNode))
						{
							deleteMenuItemA.Enabled = false;
							addNewMenuItemA.Enabled = false;
							enableMenuItemA.Enabled = false;
						}
					}
				}
				else
				{
					// With nothing selected the command appends under the root, which a non-admin
					// may do only when the root's subsections are not locked.
					addNewMenuItemA.Text = "Append &Section...";
					addNewMenuItemA.Enabled = !XmlConfigNode.IsNodeLocked_SubSections(xTree.XCD.Root) || fAdmin;
				}

				encryptMenuItemA.Enabled = false;
			}

			// Runs for every source, so non-admins never get the protection commands.
			if (!fAdmin)
			{
				encryptMenuItemA.Enabled = false;
				readOnlyMenuItemA.Enabled = false;
				lockNameMenuItemA.Enabled = false;
				lockKeysMenuItemA.Enabled = false;
				lockSubSectionsMenuItemA.Enabled = false;
			}
		}

		/// <summary>
		/// The list wins when both controls report focus; with neither focused src stays null and
		/// BuildEditMenu leaves everything disabled.
		/// </summary>
		internal void editMenu_Popup(object sender, System.EventArgs e)
		{
			Control src = null;
			if (xTree.Focused)
				src = xTree;
			if (xList.Focused) 
				src = xList;
			BuildEditMenu((Menu)sender, src);
		}

		/// <summary>
		/// Column 0 is passed when editing starts from the menu; Enter in the list uses the value
		/// column instead.
		/// </summary>
		internal void modifyMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xList.Focused && xList.SelectedIndices.Count > 0)
				ModifyKey(((ListViewItemEx)xList.Items[xList.SelectedIndices[0]]), 0);
			else if (xTree.Focused) 
				ModifySection();
		}

		/// <summary>
		/// Deletes the selected keys or the selected section after a confirmation whose default
		/// button is Cancel. The root section is never deleted.
		/// </summary>
		internal void deleteMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xList.Focused)
			{
				string prompt = "";
				if (1 == xList.SelectedIndices.Count) 
				{
					XmlElement node = xList.xSelectedKeyNode;
					prompt = "Are you sure you want to delete the " + 
						XmlConfigNode.GetNodeName(node) + " Key?";
				}
				else
				{
					prompt = "Are you sure you want to delete these " +
						xList.SelectedIndices.Count + " items?";
				}

				if (DialogResult.Cancel ==
						MessageBox.Show(prompt, 
							FrmMain.APP_TITLE, MessageBoxButtons.
							OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2))
					return;

				// Deletes the first selected index again and again until none remain, instead of
				// looping over a collection that the deletion changes.
				while (xList.SelectedIndices.Count > 0)
				{
					xList.DeleteItem(xList.SelectedIndices[0]);
				}
				fRemindSave = true;
			}
			else if (xTree.Focused)
			{
				XmlElement node = xTree.xSelectedSectionNode;
				if (XmlConfigNode.IsRootNode(node))
					return;
				if (DialogResult.Cancel ==
						MessageBox.Show("Are you sure you want to delete the " + 
							XmlConfigNode.GetNodeName(node) + " section and all its contents?", 
							FrmMain.APP_TITLE, MessageBoxButtons.
							OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2))
					return;
				XmlSectionTreeNode nodeTree = (XmlSectionTreeNode)xTree.SelectedNode;
				nodeTree.DeleteNode();
				fRemindSave = true;
			}
		}



		/// <summary>
		/// fAll is read from the clicked item's caption, so it depends on the captions
		/// BuildEditMenu sets.
		/// </summary>
		internal void enableMenuItem_Click(object sender, System.EventArgs e)
		{
			bool fAll = false;
			if (sender != null)
				fAll = ((MenuItem)sender).Text.IndexOf("All") >= 0;

			if (xList.Focused) 
			{
				// Enable the key/s
				foreach (int index in xList.SelectedIndices) 
				{
					// Uses OR so that an enable which changes nothing cannot clear an already
					// pending unsaved flag.
					fRemindSave |= xList.EnableItem(index);
				}
				form.xList_SelectedIndexChanged(null, null);
			}
			else if (xTree.Focused) 
			{
				// Enable the selected section
				XmlSectionTreeNode item = (XmlSectionTreeNode)xTree.SelectedNode;
				fRemindSave |= item.EnableNode(fAll);
				// Calls the form's AfterSelect with nulls so the key list reloads for the current
				// section.
				form.xTree_AfterSelect(null, null);
			}
		}

		internal void disableMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xList.Focused) 
			{
				// Disable the key/s
				foreach (int index in xList.SelectedIndices) 
				{
					fRemindSave |= xList.DisableItem(index);
				}
				form.xList_SelectedIndexChanged(null, null);
			}
			else if (xTree.Focused) 
			{
				// Disable the selected section
				XmlSectionTreeNode item = (XmlSectionTreeNode)xTree.SelectedNode;
				fRemindSave |= item.DisableNode(true);
				form.xTree_AfterSelect(null, null);
			}
		}

		/// <summary>
		/// The first selected key decides the direction: if it is plain, all selected keys are
		/// encrypted, otherwise all are decrypted.
		/// </summary>
		internal void encryptMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xList.Focused) 
			{
				ListViewItemEx item = (ListViewItemEx)xList.Items
					[xList.SelectedIndices[0]];
				if (!XmlConfigNode.IsNodeEncrypted((XmlElement)item.Tag))
				{
					// Encrypt the key/s
					foreach (int index in xList.SelectedIndices) 
					{
						fRemindSave |= xList.EncryptItem(index);
					}
				}
				else
				{
					// Decrypt the key/s
					foreach (int index in xList.SelectedIndices) 
					{
						fRemindSave |= xList.DecryptItem(index);
					}
				}
				form.xList_SelectedIndexChanged(null, null);
			}
		}

		/// <summary>
		/// As with encryption, the first selected key decides whether all selected keys become
		/// read-only or read-write.
		/// </summary>
		internal void readOnlyMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xList.Focused) 
			{
				ListViewItemEx item = (ListViewItemEx)xList.Items
					[xList.SelectedIndices[0]];
				if (!XmlConfigNode.IsNodeReadOnly((XmlElement)item.Tag))
				{
					// Set read/only on the key/s
					foreach (int index in xList.SelectedIndices) 
					{
						fRemindSave |= xList.SetReadOnly(index);
					}
				}
				else
				{
					// Set read/write on the key/s
					foreach (int index in xList.SelectedIndices) 
					{
						fRemindSave |= xList.SetReadWrite(index);
					}
				}
				form.xList_SelectedIndexChanged(null, null);
			}
			else if (xTree.Focused) 
			{
				XmlSectionTreeNode item = (XmlSectionTreeNode)xTree.SelectedNode;
				if (!XmlConfigNode.IsNodeReadOnly(item.XSectionNode))
				{
					// Set read/only on the key/s
					fRemindSave |= item.SetReadOnly();
				}
				else
				{
					// Set read/write on the key/s
					fRemindSave |= item.SetReadWrite();
				}
				form.xTree_AfterSelect(null, null);
			}
		}
		
		internal void lockNameMenuItem_Click(object sender, System.EventArgs e)
		{
			_lockMenuItem(sender, e, XmlConfigNodeLockFlags.LOCKED_NAME);
		}

		internal void lockKeysMenuItem_Click(object sender, System.EventArgs e)
		{
			_lockMenuItem(sender, e, XmlConfigNodeLockFlags.LOCKED_KEYS);
		}

		internal void lockSubSectionsMenuItem_Click(object sender, System.EventArgs e)
		{
			_lockMenuItem(sender, e, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS);
		}

		/// <summary>
		/// Unlock and recursive are read from the caption ("UnLock", "Recursive"). On the list,
		/// LockItem and UnlockItem take only the index, so lockType is used on the tree path only.
		/// </summary>
		internal void _lockMenuItem(object sender, System.EventArgs e, XmlConfigNodeLockFlags lockType)
		{
			bool fUnlock = ((MenuItem)sender).Text.IndexOf("UnLock") >= 0;
			bool fRecursive = ((MenuItem)sender).Text.IndexOf("Recursive") >= 0;
			if (xList.Focused) 
			{
				ListViewItemEx item = (ListViewItemEx)xList.Items
					[xList.SelectedIndices[0]];
				if (fUnlock)
				{
					// UnLock Name on the key/s
					foreach (int index in xList.SelectedIndices) 
					{
						fRemindSave |= xList.UnlockItem(index);
					}
				}
				else
				{
					// Lock the Name on the key/s
					foreach (int index in xList.SelectedIndices) 
					{
						fRemindSave |= xList.LockItem(index);
					}
				}
				form.xList_SelectedIndexChanged(null, null);
			}
			else if (xTree.Focused) 
			{
				XmlSectionTreeNode item = (XmlSectionTreeNode)xTree.SelectedNode;
				if (fUnlock)
					fRemindSave |= item.UnlockNode(fRecursive, lockType);
				else
					fRemindSave |= item.LockNode(fRecursive, lockType);
				form.xTree_AfterSelect(null, null);
			}
		}

		internal void mergeReplaceMenuItem_Click(object sender, System.EventArgs e)
		{
			_mergeMenuItem_Click(sender, e, XmlConfigNodeMergeModes.REPLACE);
		}

		internal void mergeInclusiveMenuItem_Click(object sender, System.EventArgs e)
		{
			_mergeMenuItem_Click(sender, e, XmlConfigNodeMergeModes.INCLUSIVE);
		}

		internal void mergeExclusiveMenuItem_Click(object sender, System.EventArgs e)
		{
			_mergeMenuItem_Click(sender, e, XmlConfigNodeMergeModes.EXCLUSIVE);
		}

		/// <summary>
		/// Merge modes apply to tree sections only; nothing happens when the list has focus.
		/// </summary>
		internal void _mergeMenuItem_Click(object sender, System.EventArgs e, XmlConfigNodeMergeModes mergeMode)
		{
			bool fRecursive = false;
			if (sender != null)
				fRecursive = ((MenuItem)sender).Text.IndexOf("Recursive") >= 0;
			if (xTree.Focused) 
			{
				XmlSectionTreeNode item = (XmlSectionTreeNode)xTree.SelectedNode;
				fRemindSave |= item.SetMergeMode(mergeMode, fRecursive);
				form.xTree_AfterSelect(null, null);
			}
		}

		internal void editValuesListMenuItem_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The list inserts at the first selected index, or appends with -1. In the tree, with no
		/// selection a section is appended under the root, the root itself gets no sibling, and
		/// otherwise the new section goes at the selected node's index under its parent.
		/// </summary>
		internal void addNewMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xList.Focused) 
			{
				AddNewKey(xList.SelectedIndices.Count == 0 ? 
					-1 : xList.SelectedIndices[0]);
			}
			else if (xTree.Focused) 
			{
				if (xTree.SelectedNode == null)
				{
					AddNewSection(-1, (XmlSectionTreeNode)xTree.Nodes[0]);
				}
				else if (xTree.SelectedNode == xTree.Nodes[0])
					return; // Can't add root sibling
				else
				{
					AddNewSection(xTree.SelectedNode.Index, 
						(XmlSectionTreeNode)xTree.SelectedNode.Parent);
				}
			}
		}

		internal void addNewChildMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xTree.SelectedNode == null) return;
			AddNewSection(-1, (XmlSectionTreeNode)xTree.SelectedNode);
		}


		/// <summary>
		/// The document is marked dirty only when something was actually cut; the early returns
		/// skip that.
		/// </summary>
		internal void cutMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xList.Focused) 
			{
				if (xList.SelectedIndices.Count == 0 || !xList.CanCutToClipboard()) return;
				xList.CutToClipboard();
			}
			else if (xTree.Focused)
			{
				XmlSectionTreeNode node = (XmlSectionTreeNode)xTree.SelectedNode;
				if (!node.CanCutToClipboard()) return;
				node.CutToClipboard();
			}
			else return;
			fRemindSave = true;
		}
		/// <summary>
		/// Copying leaves the document unchanged, so no flag is set.
		/// </summary>
		internal void copyMenuItem_Click(object sender, System.EventArgs e)
		{
            if (xList.Focused)
            {
                xList.CopyToClipboard();
            }
            else if (xTree.Focused)
            {
                XmlSectionTreeNode node = (XmlSectionTreeNode)xTree.SelectedNode;
                node.CopyToClipboard();
            }
        }

		/// <summary>
		/// The unsaved flag is set even when neither control had focus and nothing was pasted.
		/// </summary>
		internal void pasteMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xList.Focused) 
			{
				xList.PasteFromClipboard();
			}
			else if (xTree.Focused)
			{
				XmlSectionTreeNode node = (XmlSectionTreeNode)xTree.SelectedNode;
				node.PasteFromClipboard(false);
			}
			fRemindSave = true;
		}

		internal void pasteAsChildMenuItem_Click(object sender, System.EventArgs e)
		{
			if (xTree.SelectedNode == null) return;
			((XmlSectionTreeNode)xTree.SelectedNode).PasteFromClipboard(true);
			fRemindSave = true;
		}

		internal void toolsMenu_Popup(object sender, System.EventArgs e)
		{
			bool fEnabled = xTree.XCD != null;
			form.simplifyMenuItem.Enabled = fEnabled;
		}

		/// <summary>
		/// Toggles the checkmark; a checked item turns off the simple icons so lock states are
		/// shown.
		/// </summary>
		internal void showLocksMenuItem_Click(object sender, System.EventArgs e)
		{
			bool fChecked = !((MenuItem)sender).Checked;
			((MenuItem)sender).Checked = fChecked;
			xTree.ShowSimpleIcons = !fChecked;
		}

		/// <summary>
		/// After confirmation it strips the document, rebuilds the tree from it and expands every
		/// node. Selection is cleared before the root is reselected so AfterSelect fires and the
		/// key list reloads even if the root was already selected.
		/// </summary>
		internal void simplifyMenuItem_Click(object sender, System.EventArgs e)
		{
			if (System.Windows.Forms.MessageBox.Show("Simplified EXM files only contain the data without any description or validation information.  Disabled sections and keys, and bar code settings will be removed as well.  Do you want to continue? ", 
				"Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				return;
			xTree.XCD.Simplify();
			xTree.LoadFromXcd();
			xTree.ExpandAll();
			xTree.SelectedNode = null;
			xTree.SelectedNode = xTree.Nodes[0];
			fRemindSave = true;
		}

		internal void upgradeRemoteINIs(object sender, EventArgs e)
		{
		}

		internal void viewMenu_Popup(object sender, System.EventArgs e)
		{
			bool fEnabled = xTree.XCD != null;
			form.showLocksMenuItem.Enabled = fEnabled;
		}

        /// <summary>
        /// Names of reserved configuration subkeys stored inside a document;
        /// CreateDefaultRemotePath reads REMOTEPATH through GetReservedEZConfigSubKey.
        /// </summary>
        public struct ReservedEZCStrings
        {
            public const string EZCVERSION  =  "EZCVersion";
            public const string REMOTEPATH  =  "RemotePath";
            public const string FLAGS       =  "Flags";
            public const string DATAFLAGS   =  "DataFlags";
            public const string FLG_SIMPLIFY    =  "Simplify";
            public const string MAXBCSIZE   =  "MaxBarcodeSize";
            public const string FORCEDNUMBC =  "ForcedNumBC";
            public const string WEBHEADER   =  "WebHeader";
            public const string WEBFOOTER   =  "WebFooter";
            public const string SCALINGFACTOR = "Scaling";
        }
	}
}
