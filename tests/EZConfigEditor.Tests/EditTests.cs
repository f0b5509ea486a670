/*
 * Editing tests for the main window, the edit dialog and the validation rules in XmlConfigNode.
 * Each test opens a form through TestFiles, or builds a small XmlDocument by hand, and drives it
 * through menu handlers, simulated key presses, context-menu items or reflection into protected
 * handlers. It then checks that three views stay in step: the XML elements, the tree's section
 * nodes, and the list's key items, whose Tag holds the key element. Many tests also check
 * fRemindSave, which is turned on by a real change and left off by a refused or neutral action.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EZConfig_Editor;
using XmlConfigControls;
using XmlConfigurationDocument;
using Xunit;

namespace EZConfigEditor.Tests
{
    public class EditTests
    {
        [Fact]
        public void SelectingASectionFillsTheListWithItsKeys()
        {
            // The value of Host is wrapped in CDATA, so the list must show its text without the
            // wrapper.
            using (FrmMain form = TestFiles.Open("/f", TestFiles.Write("cdata.exm", TestFiles.Exm.Replace(">device1<", "><![CDATA[device1]]><"))))
            {
                XmlSectionTreeNode network = TestFiles.Select(form, "Network");
                Assert.Equal(new[] { "Host", "Port" }, TestFiles.KeyNames(form));
                Assert.Equal("device1", form.xList.Items[0].SubItems[form.xList.ColIndexValue].Text);
                Assert.Equal("8080", form.xList.Items[1].SubItems[form.xList.ColIndexValue].Text);
                // Each list item carries the key's own XmlElement in Tag, not a copy.
                Assert.Same(XmlConfigNode.FindKeyByName(network.XSectionNode, "Port"), form.xList.Items[1].Tag);
                TestFiles.Select(form, "Other");
                // Other has no keys, so choosing it empties the list.
                Assert.Empty(form.xList.Items);

                // The arrow keys move through the tree.
                TestFiles.Select(form, "Network");
                // OnKeyDown is protected, so a Down key is sent through reflection; it moves from
                // Network to its first child Sub. DoEvents then lets the queued handlers run
                // before the tree and list are checked.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.xTree, new object[] { new KeyEventArgs(Keys.Down) });
                Application.DoEvents();
                Assert.Equal("Sub", form.xTree.SelectedNode.Text);
                Assert.Equal(new[] { "A" }, TestFiles.KeyNames(form));
            }
        }

        [Fact]
        public void ModifyDialogBlanksAnEncryptedValueAndHidesTheTypeRowOfAPlainKey()
        {
            XmlDocument xml = new XmlDocument();
            // Both keys carry flags="32"; Port also has min and max, which gives it a range
            // control in the dialog.
            xml.LoadXml("<ConfigDoc name=\"d\"><Section name=\"S\"><Key name=\"Pin\" flags=\"32\">c2VjcmV0</Key>" +
                        "<Key name=\"Port\" flags=\"32\" min=\"1\" max=\"9\">c2VjcmV0</Key></Section></ConfigDoc>");
            XmlElement key = (XmlElement)xml.SelectSingleNode("//Key");
            using (FrmEdit edit = new FrmEdit(key, true))
            {
                edit.Show();
                Application.DoEvents();
                // The stored text is never shown: the value box starts empty and the label is
                // marked [Encrypted].
                Assert.Equal("", edit.txtValue.Text);
                Assert.Contains("[Encrypted]", edit.lblValue.Text);
                // This key is not a registry entry, so the dialog hides the value type row.
                Assert.False(edit.cbValueType.Visible);
                // Marking the dialog canceled first makes Close leave the key untouched without
                // running the OK checks.
                edit.fCanceled = true;
                edit.Close();
            }
            // OK on an untouched encrypted range does not take the range control's placeholder as
            // the new value: it is refused and the dialog stays open.
            using (FrmEdit edit = new FrmEdit((XmlElement)key.NextSibling, true))
            {
                edit.Show();
                Application.DoEvents();
                // ClosingMessageBoxes counts the message boxes raised while Close runs; exactly
                // one, the refusal, is expected.
                Assert.Equal(1, TestFiles.ClosingMessageBoxes(edit.Close));
                Assert.Equal("", edit.txtValue.Text);
                Assert.True(edit.Visible);
                edit.fCanceled = true;
                edit.Close();
            }
            // A section shows its description label above the description box.
            using (FrmEdit edit = new FrmEdit((XmlElement)key.ParentNode, true))
            {
                edit.Show();
                Application.DoEvents();
                // For a section, the description label moves up to where the value label sits.
                Assert.Equal(edit.lblValue.Top, edit.lblDesc.Top);
                Assert.True(edit.lblDesc.Top < edit.txtDesc.Top);
                edit.fCanceled = true;
                edit.Close();
            }
        }

        [Fact]
        public void ModifyStoresTheTypeChosenForARegistryKeyOnceTheDialogIsClosed()
        {
            string reg = TestFiles.Write("modify.reg", "REGEDIT4\n\n[HKEY_LOCAL_MACHINE\\Software\\Demo]\n\"Mode\"=\"fast\"\n");
            using (FrmMain form = TestFiles.Open("/f", reg))
            {
                // A .reg import becomes a tree built from the hive and each part of the key path,
                // so three names reach Demo.
                TestFiles.Select(form, "HKEY_LOCAL_MACHINE", "Software", "Demo");
                TestFiles.SelectKeys(form, 0);
                ListViewItemEx item = (ListViewItemEx)form.xList.Items[0];
                XmlElement key = (XmlElement)item.Tag;
                using (FrmEdit edit = new FrmEdit(key, false))
                {
                    edit.Show();
                    Application.DoEvents();
                    edit.cbValueType.SelectedItem = XmlConfigRegValueTypes.REG_DWORD;
                    edit.txtValue.Text = "5";
                    // The dialog is hidden rather than closed; StoreKeyEdits then copies the
                    // chosen type and value into the key and into the list item.
                    edit.Hide();
                    form.uiCommon.StoreKeyEdits(edit, key, item, 0);
                }
                Assert.Equal(XmlConfigRegValueTypes.REG_DWORD, XmlConfigNode.GetKeyRegType(key));
                // Column 1 of a registry list shows the type name.
                Assert.Equal("REG_DWORD", item.SubItems[1].Text);
            }
        }

        [Fact]
        public void DoubleClickOnAKeyLeavesItsCheckBoxAsItWas()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                TestFiles.Select(form, "Network");
                ListViewItemEx host = (ListViewItemEx)form.xList.Items[0];
                XmlElement key = (XmlElement)host.Tag;
                // The rows of the list are drawn by an inner control kept in a private field, so
                // mouse events must be sent to that control.
                Control rows = (Control)typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.xList);
                // The label bounds are given in list coordinates. Taking away the row control's
                // offset and adding (2, 2) gives a point just inside the label in the row
                // control's own coordinates.
                Point on = host.GetBounds(ItemBoundsPortion.Label).Location - (Size)rows.Location + new Size(2, 2);
                MouseEventArgs second = new MouseEventArgs(MouseButtons.Left, 2, on.X, on.Y, 0);
                // A mouse down with a click count of 2 is a double click; the key must stay
                // enabled.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rows, new object[] { second });
                Assert.True(XmlConfigNode.IsNodeEnabled(key));
                // The button is released lower in the row control; after that the check box must
                // still be ticked and nothing marked for saving.
                MouseEventArgs release = new MouseEventArgs(MouseButtons.Left, 1, on.X, rows.Height - 1, 0);
                typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rows, new object[] { release });
                Assert.True(host.Checked);
                Assert.False(form.uiCommon.fRemindSave);
            }
        }

        [Fact]
        public void ValidationRejectsBadNamesAndValuesWithTheirMessages()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<ConfigDoc name=\"d\"><Section name=\"S\"><Key name=\"P\" min=\"1\" max=\"10\">5</Key><Key name=\"Lo\" min=\"0x10\">20</Key>" +
                        "<Key name=\"D\" flags=\"6\" type=\"4\">1</Key><Key name=\"E\" flags=\"6\" type=\"1\"></Key></Section></ConfigDoc>");
            XmlElement p = (XmlElement)xml.SelectSingleNode("//Key[@name='P']");
            XmlElement lo = (XmlElement)xml.SelectSingleNode("//Key[@name='Lo']");
            XmlElement dword = (XmlElement)xml.SelectSingleNode("//Key[@name='D']");
            string msg;

            // The range 1..10 is inclusive: 10 passes, 11 fails with the range message, and
            // non-numeric text fails.
            Assert.True(XmlConfigNode.ValidateKeyValue(p, "10", out msg));
            Assert.False(XmlConfigNode.ValidateKeyValue(p, "11", out msg));
            Assert.Equal("Value must be no less than 1 and no more than 10", msg);
            Assert.False(XmlConfigNode.ValidateKeyValue(p, "abc", out msg));
            // min="0x10" is read as hex, which is 16, so 15 fails and the message gives the bound
            // in decimal.
            Assert.False(XmlConfigNode.ValidateKeyValue(lo, "15", out msg));
            Assert.Equal("Value must be no less than 16", msg);
            // 0xFFFFFFFF, which is 4294967295, is the largest value accepted; 4294967296 is one
            // more and fails.
            Assert.True(XmlConfigNode.ValidateKeyValue(dword, "0xFFFFFFFF", out msg));
            Assert.False(XmlConfigNode.ValidateKeyValue(dword, "4294967296", out msg));
            Assert.StartsWith("Value is not a valid DWORD", msg);

            Assert.False(XmlConfigNode.ValidateKeyName(p, "  ", out msg));
            Assert.Equal("A key name can't be blank", msg);
            // E already exists in the same section, so renaming D to E is refused as a duplicate.
            Assert.False(XmlConfigNode.ValidateKeyName(dword, "E", out msg));
            Assert.Equal("The key name already exists", msg);
            // An empty name passes for D.
            Assert.True(XmlConfigNode.ValidateKeyName(dword, "", out msg));
            Assert.False(XmlConfigNode.ValidateSectionName((XmlElement)p.ParentNode, " ", out msg));
            Assert.Equal("A section name can't be blank", msg);
        }

        [Fact]
        public void NewKeysAndSectionsLandInPlaceAndRegistryOnesAreNumbered()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                XmlSectionTreeNode network = TestFiles.Select(form, "Network");
                TestFiles.SelectKeys(form, 1);
                // With Port selected, the new key is put before it, both in the list and as the
                // second Key element in the XML.
                form.uiCommon.addNewMenuItem_Click(null, null);
                Assert.Equal(new[] { "Host", "New Key", "Port" }, TestFiles.KeyNames(form));
                Assert.Equal("New Key", XmlConfigNode.GetNodeName((XmlElement)network.XSectionNode.SelectNodes("Key")[1]));
                Assert.True(form.uiCommon.fRemindSave);

                TestFiles.Focus(form.xTree);
                // With the tree focused, the same command adds a section instead; it goes in front
                // of the selected Network and becomes the selected node.
                form.uiCommon.addNewMenuItem_Click(null, null);
                Assert.Equal(new[] { "New Section", "Network", "Other" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                Assert.Equal("New Section", form.xTree.SelectedNode.Text);
                Assert.Equal("New Section", XmlConfigNode.GetNodeName((XmlElement)form.xTree.XCD.Root.SelectSingleNode("Section")));
            }
            using (FrmMain form = TestFiles.Open())
            {
                form.uiCommon.newRegDocMenuItem_Click(null, null);
                XmlSectionTreeNode hklm = TestFiles.Select(form, "HKEY_LOCAL_MACHINE");
                form.uiCommon.addNewChildMenuItem_Click(null, null);
                // Adding a child selects the new section, so HKEY_LOCAL_MACHINE is selected again
                // before the second child is added. The second name gets the number 2 because "New
                // Section" is already taken.
                form.xTree.SelectedNode = hklm;
                form.uiCommon.addNewChildMenuItem_Click(null, null);
                Assert.Equal(new[] { "New Section", "New Section 2" }, TestFiles.ChildNames(hklm));
                // Sections added by the user in a registry document are marked as user entries.
                Assert.True(XmlConfigNode.IsNodeRegEntryUser(((XmlSectionTreeNode)hklm.Nodes[1]).XSectionNode));

                TestFiles.Focus(form.xList);
                form.uiCommon.addNewMenuItem_Click(null, null);
                TestFiles.SelectKeys(form);
                form.uiCommon.addNewMenuItem_Click(null, null);
                // Keys follow the same numbering: "New Key", then "New Key 2", also marked as user
                // entries.
                Assert.Equal(new[] { "New Key", "New Key 2" }, TestFiles.KeyNames(form));
                Assert.True(XmlConfigNode.IsNodeRegEntryUser(form.xList.xSelectedKeyNode));
            }
        }

        [Fact]
        public void DeleteRemovesKeysAndSectionsFromListTreeAndXml()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                XmlSectionTreeNode network = TestFiles.Select(form, "Network");
                // DeleteItem removes the list row and the key element, so Host can no longer be
                // found in the XML.
                form.xList.DeleteItem(0);
                Assert.Equal(new[] { "Port" }, TestFiles.KeyNames(form));
                Assert.Null(XmlConfigNode.FindKeyByName(network.XSectionNode, "Host"));

                // DeleteNode on Sub removes the tree node and the section element.
                TestFiles.Select(form, "Network", "Sub").DeleteNode();
                Assert.Empty(network.Nodes);
                Assert.Null(XmlConfigNode.FindSectionByName(network.XSectionNode, "Sub"));
            }
        }

        [Fact]
        public void CutCopyAndPasteKeepXmlTreeAndListInStep()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                TestFiles.Select(form, "Network");
                TestFiles.SelectKeys(form, 0, 1);
                // Cutting both keys empties Network's list; pasting into Other with the list
                // focused moves both keys there, in the same order.
                form.uiCommon.cutMenuItem_Click(null, null);
                Assert.Empty(form.xList.Items);
                XmlSectionTreeNode other = TestFiles.Select(form, "Other");
                TestFiles.Focus(form.xList);
                form.uiCommon.pasteMenuItem_Click(null, null);
                Assert.Equal(new[] { "Host", "Port" }, TestFiles.KeyNames(form));
                Assert.Equal(2, other.XSectionNode.SelectNodes("Key").Count);

                TestFiles.Select(form, "Network", "Sub");
                TestFiles.Focus(form.xTree);
                form.uiCommon.copyMenuItem_Click(null, null);
                form.xTree.SelectedNode = other;
                // Paste-as-child puts the copied Sub under Other. Copying leaves the original Sub
                // under Network.
                form.uiCommon.pasteAsChildMenuItem_Click(null, null);
                Assert.Equal(new[] { "Sub" }, TestFiles.ChildNames(other));
                Assert.NotNull(XmlConfigNode.FindSectionByName(other.XSectionNode, "Sub"));

                form.xTree.SelectedNode = other;
                // A plain paste with Other selected puts the copy in front of Other, as a sibling;
                // in the XML it becomes the second Section of the root.
                form.uiCommon.pasteMenuItem_Click(null, null);
                Assert.Equal(new[] { "Network", "Sub", "Other" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                XmlNodeList sections = form.xTree.XCD.Root.SelectNodes("Section");
                Assert.Equal("Sub", XmlConfigNode.GetNodeName((XmlElement)sections[1]));
            }
        }

        [Fact]
        public void PasteIsRefusedWhereTheRulesForbidIt()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                XmlSectionTreeNode root = (XmlSectionTreeNode)form.xTree.Nodes[0];
                XmlSectionTreeNode network = TestFiles.Select(form, "Network");
                XmlSectionTreeNode other = TestFiles.Select(form, "Other");
                root.CopyToClipboard();
                // The root on the clipboard can't be pasted under Other.
                Assert.False(other.CanPasteFromClipboard(true));

                network.CopyToClipboard();
                // A copied section is refused at the root when false is passed, and accepted under
                // Other when true is passed. It is refused again once Other locks its subsections
                // or the root is disabled.
                Assert.False(root.CanPasteFromClipboard(false));
                Assert.True(other.CanPasteFromClipboard(true));
                XmlConfigNode.LockNode(other.XSectionNode, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS);
                Assert.False(other.CanPasteFromClipboard(true));
                XmlConfigNode.DisableNode(root.XSectionNode);
                Assert.False(other.CanPasteFromClipboard(false));

                TestFiles.Select(form, "Network");
                TestFiles.SelectKeys(form, 0);
                form.xList.CopyToClipboard();
                // A key on the clipboard can't be pasted as a section, and the list refuses it
                // once Network locks its keys.
                Assert.False(network.CanPasteFromClipboard(false));
                XmlConfigNode.LockNode(network.XSectionNode, XmlConfigNodeLockFlags.LOCKED_KEYS);
                Assert.False(form.xList.CanPasteFromClipboard());

                form.uiCommon.newRegDocMenuItem_Click(null, null);
                XmlSectionTreeNode regRoot = (XmlSectionTreeNode)form.xTree.Nodes[0];
                XmlSectionTreeNode hkcu = TestFiles.Select(form, "HKEY_CURRENT_USER");
                // In the new registry document the clipboard still holds the key from the earlier
                // document, and HKEY_CURRENT_USER refuses it.
                Assert.False(hkcu.CanPasteFromClipboard(true));
                hkcu.CopyToClipboard();
                // A copied top-level registry section can't be pasted under the registry root.
                Assert.False(regRoot.CanPasteFromClipboard(true));
                form.uiCommon.addNewChildMenuItem_Click(null, null);
                form.xTree.SelectedNode = hkcu;
                ((XmlSectionTreeNode)hkcu.Nodes[0]).CopyToClipboard();
                // A section copied from under HKEY_CURRENT_USER can't go under the registry root,
                // but can go back under HKEY_CURRENT_USER.
                Assert.False(regRoot.CanPasteFromClipboard(true));
                Assert.True(hkcu.CanPasteFromClipboard(true));
            }
        }

        [Fact]
        public void TickingAKeyCheckBoxAsksToSave()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                Assert.False(form.uiCommon.fRemindSave);
                // Unticking the first key's check box disables that key and turns the save
                // reminder on.
                form.xList.Items[0].Checked = false;
                Application.DoEvents();
                Assert.False(XmlConfigNode.IsNodeEnabled(form.xList.xSelectedKeyNode));
                Assert.True(form.uiCommon.fRemindSave);
            }
        }

        [Fact]
        public void DisablingASectionDisablesItsSubtreeAndCtrlKeysReachTheHandlers()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                XmlSectionTreeNode network = TestFiles.Select(form, "Network");
                TestFiles.Focus(form.xTree);
                // Control character 4 in the tree disables Network and everything below it: Sub,
                // its key A, and the tick of Network's first key in the list. The node is also
                // drawn in the disabled color.
                TestFiles.Press(form.xTree, (char)4);
                XmlElement sub = ((XmlSectionTreeNode)network.Nodes[0]).XSectionNode;
                Assert.False(XmlConfigNode.IsNodeEnabled(network.XSectionNode));
                Assert.False(XmlConfigNode.IsNodeEnabled(sub));
                Assert.False(XmlConfigNode.IsNodeEnabled(XmlConfigNode.FindKeyByName(sub, "A")));
                Assert.False(form.xList.Items[0].Checked);
                Assert.Equal(ControlColors.DISABLED, ((TreeNode)network).ForeColor);

                // The handler receives a MenuItem titled "Enable All"; this enables the whole
                // subtree again, down to key A.
                form.uiCommon.enableMenuItem_Click(new MenuItem("Enable All"), null);
                Assert.True(XmlConfigNode.IsNodeEnabled(XmlConfigNode.FindKeyByName(sub, "A")));

                TestFiles.SelectKeys(form, 1);
                // In the list, control character 4 disables the selected Port and 5 enables it
                // again, ticking its check box once more.
                TestFiles.Press(form.xList, (char)4);
                Assert.False(XmlConfigNode.IsNodeEnabled(form.xList.xSelectedKeyNode));
                TestFiles.Press(form.xList, (char)5);
                Assert.True(XmlConfigNode.IsNodeEnabled(form.xList.xSelectedKeyNode));
                Assert.True(form.xList.Items[1].Checked);
            }
        }

        [Fact]
        public void AdminFlagActionsFromTheContextMenusSetTheFlags()
        {
            // Passing /admin gives the context menus their flag actions.
            using (FrmMain form = TestFiles.OpenSample("/admin"))
            {
                XmlSectionTreeNode network = TestFiles.Select(form, "Network");
                TestFiles.SelectKeys(form, 0);
                XmlElement host = form.xList.xSelectedKeyNode;
                // Each pair of menu items sets a flag and then clears it, so each step starts from
                // a known state.
                TestFiles.ClickContextItem(form, form.xList, "Set Read Only");
                Assert.True(XmlConfigNode.IsNodeReadOnly(host));
                TestFiles.ClickContextItem(form, form.xList, "Remove Read Only");
                TestFiles.ClickContextItem(form, form.xList, "Lock Name");
                Assert.True(XmlConfigNode.IsNodeLocked_Name(host));
                TestFiles.ClickContextItem(form, form.xList, "UnLock Name");
                Assert.False(XmlConfigNode.IsNodeLocked_Name(host));

                TestFiles.ClickContextItem(form, form.xList, "Encrypt");
                Assert.True(XmlConfigNode.IsNodeEncrypted(host));
                // After encrypting, the stored text is no longer the plain value and the list
                // masks it with ten asterisks. After Decrypt the test expects the value to read as
                // empty.
                Assert.NotEqual("device1", XmlConfigNode.GetKeyValueRaw(host));
                Assert.Equal("**********", form.xList.Items[0].SubItems[form.xList.ColIndexValue].Text);
                TestFiles.ClickContextItem(form, form.xList, "Decrypt");
                Assert.False(XmlConfigNode.IsNodeEncrypted(host));
                Assert.Equal("", XmlConfigNode.GetKeyValue(host));

                TestFiles.Focus(form.xTree);
                // Keys and subsections are locked separately; unlocking keys leaves only the key
                // lock cleared.
                TestFiles.ClickContextItem(form, form.xTree, "Lock Keys");
                TestFiles.ClickContextItem(form, form.xTree, "Lock SubSections");
                Assert.True(XmlConfigNode.IsNodeLocked_Keys(network.XSectionNode));
                Assert.True(XmlConfigNode.IsNodeLocked_SubSections(network.XSectionNode));
                TestFiles.ClickContextItem(form, form.xTree, "UnLock Keys");
                Assert.False(XmlConfigNode.IsNodeLocked_Keys(network.XSectionNode));

                // Each merge mode item switches the section to that single mode.
                TestFiles.ClickContextItem(form, form.xTree, "Set to Add only");
                Assert.True(XmlConfigNode.IsNodeMergeInclusive(network.XSectionNode));
                TestFiles.ClickContextItem(form, form.xTree, "Set to Disable + Add");
                Assert.True(XmlConfigNode.IsNodeMergeExclusive(network.XSectionNode));
                TestFiles.ClickContextItem(form, form.xTree, "Set to Delete + Add");
                Assert.True(XmlConfigNode.IsNodeMergeReplace(network.XSectionNode));
                // Choosing the mode the section already has keeps the earlier changes to save.
                TestFiles.ClickContextItem(form, form.xTree, "Set to Delete + Add");
                Assert.True(form.uiCommon.fRemindSave);
            }
        }

        [Fact]
        public void ShowLocksSwitchesTheTreeToTheDetailedIcons()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                XmlSectionTreeNode network = TestFiles.Select(form, "Network");
                // Keys are locked through XmlConfigNode and subsections through the tree node, so
                // both lock paths are used. While locks are hidden, the icon stays the plain
                // closed folder.
                XmlConfigNode.LockNode(network.XSectionNode, XmlConfigNodeLockFlags.LOCKED_KEYS);
                network.LockNode(false, XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS);
                Assert.Equal(ControlIcons.ICON_FOLDER_CLOSED, network.ImageIndex);
                form.uiCommon.showLocksMenuItem_Click(form.showLocksMenuItem, null);
                Assert.True(form.showLocksMenuItem.Checked);
                // Turning on Show Locks moves both icons 3 steps along the image list for this
                // lock combination, closed for the normal icon and open for the selected one.
                Assert.Equal(ControlIcons.ICON_FOLDER_CLOSED + 3, network.ImageIndex);
                Assert.Equal(ControlIcons.ICON_FOLDER_OPEN + 3, network.SelectedImageIndex);
            }
        }
    }
}
