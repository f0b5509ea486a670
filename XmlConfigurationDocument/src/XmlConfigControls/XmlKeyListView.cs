/*
 * Lists the key child elements of one section or root XmlElement as rows, each row's Tag holding
 * its key element. LoadKeys records the parent section and whether it is a registry entry,
 * rebuilds the optional columns, and adds one row per key through AddItem. The SetItem,
 * Enable/Disable, Encrypt/Decrypt and Lock methods first change the element through the
 * XmlConfigNode helpers, then update the matching cell, but only when that column exists (index >=
 * 0). StartEditing picks one of four shared editor controls for the clicked column and hands it to
 * the base list view. The clipboard methods copy keys out and paste XML fragments in before a
 * reference row, and the mouse overrides stop a double-click from toggling a check box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using XmlConfigurationDocument;
using static XmlConfigurationDocument.XmlConfigNode;

namespace XmlConfigControls
{
	/// <summary>
	/// Summary description for KeyListView.
	/// </summary>
	public class XmlKeyListView : ListViewEx
	{
        // Default column widths
        private const Int32 DEF_WIDTH_NAME = 35;
        private const Int32 DEF_WIDTH_TYPE = 100;
        private const Int32 DEF_WIDTH_DISABLED = 35;
        private const Int32 DEF_WIDTH_VALUE = 100;
        private const Int32 DEF_WIDTH_DESC = 120;
        private const Int32 DEF_WIDTH_ID = 35;
        private const Int32 DEF_WIDTH_GROUP = 35;
        private const Int32 DEF_WIDTH_MIN = 45;
        private const Int32 DEF_WIDTH_MAX = 45;

        // Text to show a key is disabled
        private const string SUBITEM_ENABLED_TEXT = " ";
        /// <summary>
        /// The Dis column shows a blank for enabled keys and this marker for disabled ones;
        /// EnableItem and DisableItem rewrite the cell with the same two strings.
        /// </summary>
        private const string SUBITEM_DISABLED_TEXT = "Χ";

        // Text for Default Registry entry names
        public const string DEFAULT_REG_VALUE_NAME = "(Default)";

        /// <summary>
        /// Section or root element whose key children are listed. Only LoadKeys sets it and it is
        /// null before then, so creating keys, DeleteItem and the clipboard methods need LoadKeys
        /// to have run.
        /// </summary>
        private XmlElement xParentSection = null;
        /// <summary>
        /// True when the parent section is a registry entry; CreateColumns reads it to decide
        /// whether a Type column exists.
        /// </summary>
        private bool fRegEntryMode;

        // Column indexes
        private int COL_NAME = 0;
        /// <summary>
        /// Column positions, or -1 when the column is hidden. CreateColumns assigns them in the
        /// fixed order Key, Type, Dis, Value, Description, Min, Max, ID, Group, so the numbers
        /// depend on which columns are on. Example: not in registry mode, with only Value and
        /// Description shown, Key=0, Value=1, Description=2 and every other index is -1.
        /// </summary>
        private int COL_TYPE;
        private int COL_VALUE;
        private int COL_DESC;
        private int COL_DISABLED;
        private int COL_ID;
        private int COL_GROUP;
        private int COL_MIN;
        private int COL_MAX;

        /// <summary>
        /// All optional columns start hidden; the constructor turns on Value and Description.
        /// Changing a flag alters nothing until CreateColumns runs again, which only happens in the
        /// constructor and in LoadKeys.
        /// </summary>
        private bool showDisabled = false;
        private bool showValue = false;
        private bool showDescription = false;
        private bool showID = false;
        private bool showGroup = false;
        private bool showMin = false;
        private bool showMax = false;
		
        // Editor index constants
        private const int COMBO = 0;
        /// <summary>
        /// Indexes into Editors. Each control is created once per list and reused for every edit,
        /// so StartEditing reconfigures the combo and numeric editors each time it uses them.
        /// </summary>
        private const int TEXTBOX = 1;
        private const int UPDOWN = 2;
        private const int CHECKBOX = 3;
        private Control[] Editors = new Control[]{new ComboBox(), new TextBox(),
                                                  new NumericUpDown(), new CheckBox()};

		// Allow Value, Name and type editing for Administrator
        public bool fAdmin = false;

        /// <summary>
        /// When true, a double-click on a row leaves its check box state unchanged (see OnMouseDown
        /// and OnItemCheck).
        /// </summary>
        public bool PreventClickOnCheckBox = true;
        // A double-click while PreventClickOnCheckBox is on leaves the check box as it was. Where
        // the list flips it anyway, the item is set back before it is activated, or on mouse up.
        private bool fDoubleClicked = false;
        /// <summary>
        /// Row whose check change was cancelled during a double-click, with its state before the
        /// click; null when nothing is waiting to be restored.
        /// </summary>
        private ListViewItem flippedItem = null;
        private bool fFlippedItemChecked;

		// Used when dropping - so we know if we have been handled
		public bool DragDropAlreadyProcessed = false;

        #region events


        // Event raising when Items change
        public event EventHandler ItemsChanged;

        /// <summary>
        /// In this class, only EnableItem and DisableItem raise the event. Without subscribers it
        /// does nothing.
        /// </summary>
        private void RaiseItemsChanged()
        {
            if (ItemsChanged != null)
            {
                ItemsChanged(this, System.EventArgs.Empty);
            }
        }

    
        #endregion
        /// <summary>
        /// The Type column is not created here, because fRegEntryMode is still false; it can only
        /// appear after LoadKeys. Picking an entry in the shared combo commits the edit at once.
        /// </summary>
        public XmlKeyListView()
		{
            showValue = true;
            showDescription = true;
            CreateColumns();

            // Attach combo box events
            (Editors[COMBO] as ComboBox).SelectedIndexChanged += new EventHandler(Editor_SelectedValueChanged);
		}
        /// <summary>
        /// Clears all headers, resets every index to -1, and then adds each enabled column, using
        /// the pre-incremented counter so that each index equals the column's position. Rows are
        /// not rebuilt here, so LoadKeys clears Items before calling it.
        /// </summary>
        private void CreateColumns()
        {
            int c = -1;
            Columns.Clear();
            COL_NAME = 0;
            // The reset matters: a column hidden since the last call would otherwise keep a stale
            // index, and AddItem and the SetItem methods would write to that SubItems slot.
            COL_VALUE = COL_TYPE = COL_DESC = COL_DISABLED = COL_ID = COL_GROUP = COL_MIN = COL_MAX = -1;

            ColumnHeader nameHeader = new ColumnHeader();
            nameHeader.Width = DEF_WIDTH_NAME;
            nameHeader.Text = "Key";
            Columns.Add(nameHeader);
            COL_NAME = ++c;

            // If we are editing a Registry entry
            if (fRegEntryMode)
            {
                ColumnHeader typeHeader = new ColumnHeader();
                typeHeader.Width = DEF_WIDTH_TYPE;
                typeHeader.Text = "Type";
                Columns.Add(typeHeader);
                COL_TYPE = ++c;
            }

            if (showDisabled)
            {
                ColumnHeader disabledHeader = new ColumnHeader();
                disabledHeader.Width = DEF_WIDTH_DISABLED;
                disabledHeader.Text = "Dis";
                disabledHeader.TextAlign = HorizontalAlignment.Center;
                Columns.Add(disabledHeader);
                COL_DISABLED = ++c;
            }

            if (showValue)
            {
                ColumnHeader valueHeader = new ColumnHeader();
                valueHeader.Width = DEF_WIDTH_VALUE;
                valueHeader.Text = "Value";
                Columns.Add(valueHeader);
                COL_VALUE = ++c;
            }

            if (showDescription)
            {
                ColumnHeader descHeader = new ColumnHeader();
                descHeader.Width = DEF_WIDTH_DESC;
                descHeader.Text = "Description";
                Columns.Add(descHeader);
                COL_DESC = ++c;
            }


            if (showMin)
            {
                ColumnHeader minHeader = new ColumnHeader();
                minHeader.Width = DEF_WIDTH_MIN;
                minHeader.Text = " Min ";
                Columns.Add(minHeader);
                COL_MIN = ++c;
            }

            if (showMax)
            {
                ColumnHeader maxHeader = new ColumnHeader();
                maxHeader.Width = DEF_WIDTH_MAX;
                maxHeader.Text = " Max ";
                Columns.Add(maxHeader);
                COL_MAX = ++c;
            }

            if (showID)
            {
                ColumnHeader idHeader = new ColumnHeader();
                idHeader.Width = DEF_WIDTH_ID;
                idHeader.Text = "ID";
                Columns.Add(idHeader);
                COL_ID = ++c;
            }

            if (showGroup)
            {
                ColumnHeader groupHeader = new ColumnHeader();
                groupHeader.Width = DEF_WIDTH_GROUP;
                groupHeader.Text = "Group";
                Columns.Add(groupHeader);
                COL_GROUP = ++c;
            }
        }

        #region Public properties
        public XmlElement XParentSection
        {
            get
            {
                return xParentSection;
            }
        }

        /// <summary>
        /// Element of the first selected row, or null when no row is selected; with several rows
        /// selected, the others are ignored.
        /// </summary>
        public XmlElement xSelectedKeyNode
        {
            get
            {
                if (SelectedIndices.Count == 0)
                {
                    return null;
                }
                return (XmlElement)Items[SelectedIndices[0]].Tag;
            }
        }

        /// <summary>
        /// Only stores the flag; the Dis column appears or disappears at the next LoadKeys.
        /// </summary>
        public bool ShowDisabled
        {
            get
            {
                return showDisabled;
            }
            set
            {
                showDisabled = value;
            }
        }

        public bool ShowValue
        {
            get
            {
                return showValue;
            }
            set
            {
                showValue = value;
            }
        }

        public bool ShowDescription
        {
            get
            {
                return showDescription;
            }
            set
            {
                showDescription = value;
            }
        }

        public bool ShowMin
        {
            get
            {
                return showMin;
            }
            set
            {
                showMin = value;
            }
        }

        public bool ShowMax
        {
            get
            {
                return showMax;
            }
            set
            {
                showMax = value;
            }
        }

        public bool ShowID
        {
            get
            {
                return showID;
            }
            set
            {
                showID = value;
            }
        }

        public bool ShowGroup
        {
            get
            {
                return showGroup;
            }
            set
            {
                showGroup = value;
            }
        }


        /// <summary>
        /// These column index getters return -1 when the column is not shown, so callers must check
        /// before indexing SubItems.
        /// </summary>
        public int ColIndexDisabled
        {
            get
            {
                return COL_DISABLED;
            }
        }

        public int ColIndexValue
        {
            get
            {
                return COL_VALUE;
            }
        }

        public int ColIndexDescription
        {
            get
            {
                return COL_DESC;
            }
        }
	
        public int ColIndexID
        {
            get
            {
                return COL_ID;
            }
        }

        public int ColIndexGroup
        {
            get
            {
                return COL_GROUP;
            }
        }

        #endregion
        #region Public methods
        /// <summary>
        /// Throws for anything other than a section or root node. With fPreservePos, the first
        /// selected position is kept and clamped to the last row: if row 5 was selected and the
        /// section now holds 3 keys, row 2 is selected. Returns false, with nothing selected, when
        /// the section has no keys.
        /// </summary>
        public bool LoadKeys(XmlElement xSectionNode, bool fPreservePos)
        {
            if (!(IsSectionNode(xSectionNode) || IsRootNode(xSectionNode)))
            {
                throw new Exception("Attemp to load XmlKeyListView from a non-Section/Root node: " + GetNodeName(xSectionNode));
            }
            int index = 0;

            if (fPreservePos && SelectedIndices.Count > 0)
            {
                index = SelectedIndices[0];
            }

            BeginUpdate();
			Items.Clear();
			ClearSelected();

            xParentSection = xSectionNode;
            // This must come before CreateColumns, because it decides whether the Type column is
            // created.
            fRegEntryMode = IsNodeRegEntry(xParentSection);

            CreateColumns();

            // Only direct children that pass IsKeyNode become rows, and they are appended in
            // document order; other children are skipped.
            for (XmlNode child = xParentSection.FirstChild; child != null; child = child.NextSibling)
            {
                if (IsKeyNode(child))
                {
                        AddItem(-1, (XmlElement)child);
                }
            }
			EndUpdate();
            // Runs after EndUpdate so the autosized widths account for the rows just added.
            AdjustHeaders();

            // No key selected - may be empty section
            if (Items.Count == 0)
            {
                return false;
            }

            if (index >= Items.Count)
            {
                index = Items.Count -1;
            }

			Items[index].Selected = true;
            return true;
		}

        /// <summary>
        /// Builds a row for an existing key element without changing the document. Throws for an
        /// element with no parent or for a non-key node. A negative refIndex appends the row;
        /// otherwise it is inserted at refIndex and the rows from there on shift down. Returns the
        /// row's index.
        /// </summary>
        public int AddItem(int refIndex, XmlElement xKeyNode)
        {
            if (xKeyNode.ParentNode == null)
            {
                throw new Exception("Attempt to add an orphan XmlKeyNode to XmlKeyListView: " + GetNodeName(xKeyNode));
            }

            if (!XmlConfigurationDocument.XmlConfigNode.IsKeyNode(xKeyNode))
            {
                throw new Exception("Attempt to add an non-Key node to the XmlKeyListView: " + GetNodeName(xKeyNode));
            }

            string nodeName = GetNodeName(xKeyNode);
            // An unnamed registry value is shown as "(Default)"; the element itself keeps its
            // empty name.
            if (nodeName == "" && IsNodeRegEntry(xKeyNode))
            {
                nodeName = DEFAULT_REG_VALUE_NAME;
            }

            ListViewItemEx lvi = new ListViewItemEx(nodeName);
			lvi.Tag = xKeyNode;

            // Subitems are added in column order from 1, so SubItems[i] belongs to column i. This
            // relies on the COL_ indexes matching the current Columns.
            for (int i = 1; i < Columns.Count; i++)
            {
                if (i == COL_TYPE)
                {
                    lvi.SubItems.Add(GetKeyRegType(xKeyNode).ToString());
                }
                else if(i == COL_DISABLED)
                {
                    lvi.SubItems.Add(IsNodeEnabled(xKeyNode) ? SUBITEM_ENABLED_TEXT : SUBITEM_DISABLED_TEXT);
                }
                else if(i == COL_VALUE)
                {
                    lvi.SubItems.Add(GetKeyValue(xKeyNode));
                }
                else if(i == COL_DESC)
                {
                    // Line breaks become spaces so a multi-line description fits on one row; the
                    // element keeps the original text.
                    lvi.SubItems.Add(GetNodeDescription(xKeyNode).Replace('\n',' ').Replace('\r', ' '));
                }
                else if(i == COL_MIN)
                {
                    lvi.SubItems.Add(GetNodeMin(xKeyNode));
                }
                else if(i == COL_MAX)
                {
                    lvi.SubItems.Add(GetNodeMax(xKeyNode));
                }
                else if(i == COL_ID)
                {
                    lvi.SubItems.Add(GetNodeID(xKeyNode));
                }
                else if(i == COL_GROUP)
                {
                    lvi.SubItems.Add(GetNodeGroup(xKeyNode));
                }
            }
		
            // The row's check box mirrors whether the key is enabled.
            SetChecked(lvi, IsNodeEnabled(xKeyNode));

            int index;
            if (refIndex < 0)
            {
                index = Items.Add(lvi).Index;
            }
            else
            {
                index = Items.Insert(refIndex, lvi).Index;
            }
            return index;
            
        }

        /// <summary>
        /// Creates a new key in the parent section through AddNewKey, passing the element of row
        /// refIndex as reference (or null for -1), then shows it at the same refIndex. This
        /// requires LoadKeys to have set xParentSection.
        /// </summary>
        public int AddItem(int refIndex, string newName, string newValue, string desc)
        {
            XmlElement xRefNode = null;
            if (refIndex != -1)
            {
                xRefNode = (XmlElement)Items[refIndex].Tag;
            }
            XmlElement xNewKey = AddNewKey(xParentSection, xRefNode, newName, newValue, desc);
            return AddItem(refIndex, xNewKey);
        }

		/// <summary>
		/// Each pass reads SelectedIndices[0] again, because deselecting a row removes it from the
		/// collection; the loop ends when nothing is selected.
		/// </summary>
		public void ClearSelected()
		{
			while(SelectedIndices.Count > 0)
			{
				Items[SelectedIndices[0]].Selected = false;
			}
		}


        /********************
         * 
         * Editing Support
         * 
         ********************/


        public void StartEditing(ListViewItemEx item, int subItem)
        {
            // Editor chosen for the edited column
            Control editor = null;

            XmlElement xNodeToEdit = (XmlElement)item.Tag;

            // Non-administrators cannot edit a key that is not renamable: a read-only key gets a
            // message and no editor, and any other key is edited in the Value column whatever
            // column was clicked.
            if (!IsNodeRenamable(xNodeToEdit) && !fAdmin)
            {
                if (IsNodeReadOnly(xNodeToEdit))
                {
                    MessageBox.Show("Key is read only", "Key Edition",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                subItem = COL_VALUE;
            }

            if (subItem == COL_NAME)
            {
                // Clears the "(Default)" placeholder so the editor for an unnamed registry value
                // starts empty.
                if (IsNodeRegEntry(xNodeToEdit) && GetNodeName(xNodeToEdit) == "")
                {
                    item.SubItems[subItem].Text ="";
                }
            }
            else if (subItem == COL_TYPE)
            {
                // The Type column edits through a fixed list of three registry types; DropDownList
                // prevents free text. DataSource is cleared before Items, because a data-bound
                // combo's Items cannot be changed.
                ComboBox combo = Editors[COMBO] as ComboBox;
                combo.DropDownStyle = ComboBoxStyle.DropDownList;

                combo.DataSource = null;
                combo.Items.Clear();
                combo.Items.Add(XmlConfigurationDocument.XmlConfigRegValueTypes.REG_SZ);
                combo.Items.Add(XmlConfigurationDocument.XmlConfigRegValueTypes.REG_DWORD);
                combo.Items.Add(XmlConfigurationDocument.XmlConfigRegValueTypes.REG_BINARY);
                editor = combo;
            }
            else if (subItem == COL_DISABLED)
            {
                editor = Editors[CHECKBOX];
            }
            else if (subItem == COL_VALUE)
            {
                // If the key has a list of allowed values, those strings fill the combo.
                // Otherwise, a Min or Max limit selects the numeric editor, with any missing bound
                // falling back to the Int32 limit: Min "0" and no Max give a range from 0 to
                // 2147483647. With neither, the text box is used.
                string[] enumList = GetNodeList(xNodeToEdit);
                if (enumList.GetLength(0) > 0)
                {
                    ComboBox combo = Editors[COMBO] as ComboBox;
                    combo.DropDownStyle = ComboBoxStyle.DropDownList;

                    combo.DataSource = null;
                    combo.Items.Clear();
                    foreach(string enumItem in enumList)
                    {
                        combo.Items.Add(enumItem);
                    }
                    editor = combo;
                }
                else
                {
                    string MinStr = GetNodeMin(xNodeToEdit); 
                    string MaxStr = GetNodeMax(xNodeToEdit); 
                    if (MinStr != "" || MaxStr != "")
                    {
                        editor = Editors[UPDOWN];
                        (editor as NumericUpDown).Minimum = MinStr != "" ? StringToLong(MinStr) : Int32.MinValue;
                        (editor as NumericUpDown).Maximum = MaxStr != "" ? StringToLong(MaxStr) : Int32.MaxValue;
                    }
                }
            }
            else if (subItem == COL_MIN || subItem == COL_MAX)
            {
                // The Min and Max columns themselves accept any Int32 value.
                editor = Editors[UPDOWN];
                (editor as NumericUpDown).Minimum = Int32.MinValue;
                (editor as NumericUpDown).Maximum = Int32.MaxValue;
            }

            // Every other case falls back to the text box: Name, Description, ID, Group, and Value
            // with no list or limits.
            if (editor == null)
            {
                editor = Editors[TEXTBOX];
            }

            // The base editing call also receives whether the key is encrypted.
            base.StartEditing(editor, item, subItem, IsNodeEncrypted(xNodeToEdit));
        }
        #region Private editor value changed events handlers

        /// <summary>
        /// Attached only to the combo editor, so selecting an entry finishes the edit with
        /// EndEditing(true).
        /// </summary>
        private void Editor_SelectedValueChanged(object sender, EventArgs e)
        {
            EndEditing(true);
        }


        #endregion

        private void UpdateColorAndFont(ListViewItemEx lvi)
        {
        }
        /***************
         * 
         * 
         * Primitives
         * 
         * 
        /***************/

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Marks a double-click (Clicks > 1) only while PreventClickOnCheckBox is set. It is
            // set before calling base so that any ItemCheck raised by this press sees the flag.
            fDoubleClicked = PreventClickOnCheckBox && e.Clicks > 1;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Both item activation and mouse-up restore a cancelled check; whichever comes first after
        /// a double-click does the work, and the second finds nothing left to do.
        /// </summary>
        protected override void OnItemActivate(EventArgs e)
        {
            RestoreFlippedItem();
            base.OnItemActivate(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            RestoreFlippedItem();
            base.OnMouseUp(e);
        }

        /// <summary>
        /// The flag is cleared before Checked is written back. Writing Checked raises ItemCheck
        /// again, and with the flag clear, that check passes through to base instead of being
        /// cancelled.
        /// </summary>
        private void RestoreFlippedItem()
        {
            fDoubleClicked = false;
            if (flippedItem != null)
            {
                flippedItem.Checked = fFlippedItemChecked;
                flippedItem = null;
            }
        }

        /// <summary>
        /// During a double-click the change is cancelled by setting NewValue to CurrentValue. The
        /// original state is stored once for RestoreFlippedItem, and base is skipped so ItemCheck
        /// subscribers never see the change.
        /// </summary>
        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            if (fDoubleClicked)
            {
                ice.NewValue = ice.CurrentValue;
                // This host flips a box that is double-clicked twice: the first state is kept.
                if (flippedItem == null)
                {
                    flippedItem = Items[ice.Index];
                    fFlippedItemChecked = ice.CurrentValue == CheckState.Checked;
                }
                return;
            }
            base.OnItemCheck(ice);
        }

		private void SetChecked(ListViewItemEx lvi, bool state)
		{
			lvi.Checked = state;
			UpdateColorAndFont(lvi);
		}

        /// <summary>
        /// Setting a width of -2 autosizes the column, and the arithmetic below relies on reading
        /// back the resulting pixel width. With no rows, the last column is stretched to fill the
        /// control: control width 400 with autosized widths 60, 80 and 90 gives a last column of
        /// 400-(230-90)-0-2 = 258. With rows, every column gets 20 px of padding for Value, Type,
        /// Min and Max and 10 px for the rest.
        /// </summary>
        public void AdjustHeaders()
        {
            if (Items.Count == 0)
            {
                int footer = 0;
                int border = 2;

                foreach (ColumnHeader header in Columns)
                {
                    header.Width = -2;
                }

                int usedWidth = 0;

                foreach (ColumnHeader header in Columns)
                {
                    usedWidth += header.Width;
                }

                int lastIndex = Columns.Count - 1;
				// CreateColumns always adds the Key column, so lastIndex is at least 0 here.
				Columns[lastIndex].Width = this.Width-(usedWidth-Columns[lastIndex].Width)-footer - border;

            }
            else
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    Columns[i].Width = -2;
                    // Hidden columns have index -1, which never equals a real column index, so
                    // they cannot match this test.
                    if (i == COL_VALUE || i == COL_TYPE || i == COL_MIN || i == COL_MAX)
                    {
                        Columns[i].Width += 20;
                    }
                    else
                    {
                        Columns[i].Width += 10;
                    }
                }
            }

        }

        
        
        /// <summary>
        /// The row's text changes before the element is renamed; if SetNodeName fails, false is
        /// returned and the row already shows the new name. An empty name on a registry value is
        /// displayed as "(Default)".
        /// </summary>
        public bool SetItemName(int index, string newName)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];

            if (newName == "" && IsNodeRegEntry((XmlElement)lvi.Tag))
            {
                lvi.Text = DEFAULT_REG_VALUE_NAME;
            }
            else
            {
                lvi.Text = newName;
            }
            if (!SetNodeName((XmlElement)lvi.Tag, newName)) return false;
            return true;
        }

        /// <summary>
        /// Whether the key is encrypted is read before writing, and for an encrypted key the result
        /// is always true. The cell is then refilled from GetKeyValue rather than from newValue, so
        /// it shows what the element now returns.
        /// </summary>
        public bool SetItemValue(int index, string newValue)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            // Check before anyway. We restore the value change if failing
            bool fEncrypted = IsNodeEncrypted((XmlElement)lvi.Tag);
            bool fRes = SetKeyValue((XmlElement)lvi.Tag, newValue);
            if (fEncrypted)
            {
                fRes = true;
            }

            if (COL_VALUE >= 0)
            {
                newValue = GetKeyValue((XmlElement)lvi.Tag);
                ListViewItem.ListViewSubItem val = lvi.SubItems[COL_VALUE];
                val.Text = newValue;
            }
            return fRes;
        }

        /// <summary>
        /// Rereads the key's value into its cell; does nothing when the Value column is hidden.
        /// </summary>
        public void RefreshItemValue(int index)
        {
            if (COL_VALUE < 0)
            {
                return;
            }
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            string value = GetKeyValue((XmlElement) lvi.Tag);
            ListViewItem.ListViewSubItem val = lvi.SubItems[COL_VALUE];
            val.Text = value;
        }

        /// <summary>
        /// The element is written first, and the cell changes only if that succeeds; line breaks
        /// are flattened as in AddItem.
        /// </summary>
        public bool SetItemDescription(int index, string newDesc)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            if (!SetNodeDescription((XmlElement)lvi.Tag, newDesc)) return false;
            if (COL_DESC >= 0)
            {
                ListViewItem.ListViewSubItem desc = lvi.SubItems[COL_DESC];
                desc.Text = newDesc.Replace('\n', ' ').Replace('\r', ' ');
            }
            return true;
        }

        /// <summary>
        /// On success the Type cell shows the enum name; this applies only in registry mode, where
        /// the column exists.
        /// </summary>
        public bool SetItemRegType(int index, XmlConfigurationDocument.XmlConfigRegValueTypes newType)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            if (!SetKeyRegType((XmlElement)lvi.Tag, newType)) return false;
            if (COL_TYPE >= 0)
            {
                ListViewItem.ListViewSubItem val = lvi.SubItems[COL_TYPE];
                val.Text = newType.ToString();
            }
            return true;
        }

        /// <summary>
        /// Sets the key's registry flag to REGENTRYUSER or NONE. Columns and fRegEntryMode stay as
        /// they are until the next LoadKeys.
        /// </summary>
        public bool SetItemRegEntryState(int index, bool fValue)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            bool fRes = SetNodeRegEntry((XmlElement)lvi.Tag, (fValue ? XmlConfigNodeRegFlags.REGENTRYUSER : XmlConfigNodeRegFlags.NONE));

            UpdateColorAndFont(lvi);
            return fRes;
        }


        /// <summary>
        /// Min, Max, ID and Group follow the same pattern: element first, then the cell, which gets
        /// the string exactly as passed rather than a reread value.
        /// </summary>
        public bool SetItemMin(int index, string newMin)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            if (!SetNodeMin((XmlElement)lvi.Tag, newMin)) return false;
            if (COL_MIN >= 0)
            {
                ListViewItem.ListViewSubItem val = lvi.SubItems[COL_MIN];
                val.Text = newMin;
            }
            return true;
        }

        public bool SetItemMax(int index, string newMax)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            if (!SetNodeMax((XmlElement)lvi.Tag, newMax)) return false;
            if (COL_MAX >= 0)
            {
                ListViewItem.ListViewSubItem val = lvi.SubItems[COL_MAX];
                val.Text = newMax;
            }
            return true;
        }

        public bool SetItemID(int index, string newID)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            if (!SetNodeID((XmlElement)lvi.Tag, newID)) return false;
            if (COL_ID >= 0)
            {
                ListViewItem.ListViewSubItem val = lvi.SubItems[COL_ID];
                val.Text = newID;
            }
            return true;
        }
        
        public bool SetItemGroup(int index, string newGroup)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            if (!SetNodeGroup((XmlElement)lvi.Tag, newGroup)) return false;
            if (COL_GROUP >= 0)
            {
                ListViewItem.ListViewSubItem val = lvi.SubItems[COL_GROUP];
                val.Text = newGroup;
            }
            return true;
        }
        
		
		/// <summary>
		/// On success, ItemsChanged is raised before the check box and Dis cell are updated, so
		/// handlers still see the row's old display state.
		/// </summary>
		public bool EnableItem(int index)
		{
			ListViewItemEx lvi = (ListViewItemEx) Items[index];
			if (!EnableNode((XmlElement)lvi.Tag)) return false;
			RaiseItemsChanged();
			SetChecked(lvi, true);

            if (COL_DISABLED >= 0)
            {
                // Update subitem
                ListViewItem.ListViewSubItem disabled = lvi.SubItems[COL_DISABLED];
                disabled.Text = SUBITEM_ENABLED_TEXT;
            }
            return true;
		}

		/// <summary>
		/// Mirror of EnableItem: unchecks the row and writes the disabled marker, after raising
		/// ItemsChanged.
		/// </summary>
		public bool DisableItem(int index)
		{
			ListViewItemEx lvi = (ListViewItemEx) Items[index];
			if (!DisableNode((XmlElement)lvi.Tag)) return false;
			RaiseItemsChanged();
            SetChecked(lvi, false);
            
            if (COL_DISABLED >= 0)
            {
                // Update subitem
                ListViewItem.ListViewSubItem disabled = lvi.SubItems[COL_DISABLED];
                disabled.Text = SUBITEM_DISABLED_TEXT;
            }
            return true;
		}

        /// <summary>
        /// The value cell is reread after encryption so it shows whatever GetKeyValue now returns
        /// for the key; DecryptItem does the same.
        /// </summary>
        public bool EncryptItem(int index)
		{
			ListViewItemEx lvi = (ListViewItemEx) Items[index];
			if (!EncryptNode((XmlElement)lvi.Tag)) return false;
			if (COL_VALUE >= 0)
			{
				ListViewItem.ListViewSubItem val = lvi.SubItems[COL_VALUE];
                val.Text = GetKeyValue((XmlElement)lvi.Tag);
			}
			UpdateColorAndFont(lvi);
            return true;
		}

		public bool DecryptItem(int index)
		{
			ListViewItemEx lvi = (ListViewItemEx) Items[index];
			if (!DecryptNode((XmlElement)lvi.Tag)) return false;

			if (COL_VALUE >= 0)
			{
				ListViewItem.ListViewSubItem val = lvi.SubItems[COL_VALUE];
                val.Text = GetKeyValue((XmlElement)lvi.Tag);
			}
			UpdateColorAndFont(lvi);
            return true;
		}

		/// <summary>
		/// Locks only the name (LOCKED_NAME) and returns the helper's result; no cell changes.
		/// </summary>
		public bool LockItem(int index)
		{
			ListViewItemEx lvi = (ListViewItemEx) Items[index];
			bool fRes = LockNode((XmlElement)lvi.Tag, XmlConfigNodeLockFlags.LOCKED_NAME);
			UpdateColorAndFont(lvi);
            return fRes;
		}

		public bool UnlockItem(int index)
		{
			ListViewItemEx lvi = (ListViewItemEx) Items[index];
            bool fRes = UnlockNode((XmlElement)lvi.Tag, XmlConfigNodeLockFlags.LOCKED_NAME);
			UpdateColorAndFont(lvi);
            return fRes;
		}

        /// <summary>
        /// Removes the element from the parent section and then the row; the index must point at an
        /// existing row.
        /// </summary>
        public void DeleteItem(int index)
        {
            // Get the Key Node from the ListViewItemEx
            XmlElement xKeyNode = (XmlElement)Items[index].Tag;
            
            // Remove the key from the document
            RemoveNode(xParentSection, xKeyNode);

            // Remove the key from the list control
            Items.RemoveAt(index);

        }

        /// <summary>
        /// The read-only state is what StartEditing checks to refuse edits for non-administrators.
        /// </summary>
        public bool SetReadOnly(int index)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            bool fRes = SetNodeReadOnly((XmlElement)lvi.Tag);
            UpdateColorAndFont(lvi);
            return fRes;
        }

        public bool SetReadWrite(int index)
        {
            ListViewItemEx lvi = (ListViewItemEx)Items[index];
            bool fRes = SetNodeReadWrite((XmlElement)lvi.Tag);
            UpdateColorAndFont(lvi);
            return fRes;
        }

        #endregion
        #region Clipboard Support

        public bool CanCopyToClipboard()
        {
            return true;
        }

        /// <summary>
        /// Checks only the parent section: its keys must be unlocked (or the user an
        /// administrator), and it must be enabled. The selected rows are not checked.
        /// </summary>
        public bool CanCutToClipboard()
        {
            return (!XmlConfigNode.IsNodeLocked_Keys(xParentSection) || fAdmin) && IsNodeEnabled(xParentSection);
        }

        public bool CanPasteFromClipboard()
        {
            return CanPaste(XmlUICommon.DataObjectToCND(Clipboard.GetDataObject()));
        }

        /// <summary>
        /// Rejects, in order: no data, section data, a locked or disabled parent (locks are ignored
        /// for administrators), a top-level registry entry section, and text that does not parse
        /// into a fragment. It also rejects a key whose registry-entry status differs from the
        /// parent's. Only the fragment's first child is tested, and Paste parses the text again.
        /// </summary>
        internal bool CanPaste(ClipboardNodeData cnd)
        {
            if (cnd == null)
            {
                return false;
            }

            // Can't paste from selection
            if (cnd.fSection)
            {
                return false;
            }

            if ((XmlConfigNode.IsNodeLocked_Keys(xParentSection) && !fAdmin )
                 || !IsNodeEnabled(xParentSection))
            {
                return false;
            }

            if(IsNodeRegEntryTop(xParentSection))
            {
                return false;
            }

            XmlDocumentFragment xFrag = XmlUICommon.CreateDocFragFromString(xParentSection.OwnerDocument, cnd.outerXml);
            if (xFrag == null)
            {
                return false;
            }
            XmlElement xKey = (XmlElement) xFrag.FirstChild;

            // We can only paste regular keys in regular Sections and 
            // Registry entries in Registry Sections
            if (IsNodeRegEntry(xKey) != IsNodeRegEntry(xParentSection))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passing true to SetDataObject keeps the data on the clipboard after the application
        /// exits.
        /// </summary>
        public void CopyToClipboard()
        {
            ClipboardNodeData cnd = new ClipboardNodeData(this);
            Clipboard.SetDataObject(XmlUICommon.CNDToDataObject(cnd), true);
        }

        /// <summary>
        /// Copies first, then deletes every selected row; each pass takes SelectedIndices[0] again
        /// because deleting shifts the rest.
        /// </summary>
        public void CutToClipboard()
        {
            CopyToClipboard();
            while (SelectedIndices.Count > 0)
            {
                DeleteItem(SelectedIndices[0]);
            }
        }

        /// <summary>
        /// The focused row becomes the reference only when some row is selected; otherwise refIndex
        /// stays -1 and pasted keys are appended.
        /// </summary>
        public bool PasteFromClipboard()
        {
            int refIndex = -1;
            if (FocusedItem != null && SelectedIndices.Count > 0)
            {
                refIndex = FocusedItem.Index;
            }
            return Paste(XmlUICommon.DataObjectToCND(Clipboard.GetDataObject()), refIndex);
        }

        /// <summary>
        /// A refIndex past the end is treated as -1 (append). Keys are taken from the fragment's
        /// last child backwards. Each one is moved into the section and its row is inserted at
        /// refIndex, then it becomes the reference for the next key, so rows end up in fragment
        /// order. For example, A, B, C pasted at row 2 fill rows 2 to 4.
        /// </summary>
        internal bool Paste(ClipboardNodeData cnd, int refIndex)
        {
            if (!CanPaste(cnd))
            {
                MessageBox.Show("Invalid Paste attempt");
                return false;
            }
            if (refIndex >= Items.Count)
            {
                refIndex = -1;
            }

            XmlDocumentFragment xFrag = XmlUICommon.CreateDocFragFromString(xParentSection.OwnerDocument, cnd.outerXml);
            if (xFrag == null)
            {
                MessageBox.Show("Clipboard data is not a valid");
                return false;
            }

            // Store whether the paste succeeded
            bool fRes = false;

            // Clears the old selection so that only the pasted rows end up selected.
            ClearSelected();

            XmlElement xRefChild;
            if (refIndex == -1)
            {
                xRefChild = null;
            }
            else
            {
                xRefChild = (XmlElement)Items[refIndex].Tag;
            }
            // The loop ends only if each MoveNode takes the node out of the fragment. If an
            // exception occurs, keys already moved stay in the document and the list, and false is
            // returned.
            try
            {
                int index = 0;
                // insert the keys
                while (xFrag.ChildNodes.Count > 0)
                {
                    XmlElement xKeyNode = (XmlElement) xFrag.LastChild;

                    MoveNode(xParentSection, xRefChild, xKeyNode);

                    index = AddItem(refIndex, xKeyNode);
                    Items[index].Selected = true;
                    xRefChild = xKeyNode;
                    refIndex = index;
                }
                // Focus goes to the last row inserted, which holds the fragment's first key.
                Items[index].Focused = true;
                AdjustHeaders();
                fRes = true;
            }
            catch(Exception)
            {
                MessageBox.Show("Clipboard data is not a valid XML Element: ");
            }
            return fRes;
        }
        
        #endregion
    }
}
