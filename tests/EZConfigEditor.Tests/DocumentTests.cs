/*
 * Document-level tests: importing an INI file and saving it as an .exm document, the closing
 * prompt, the Properties dialog that stores or clears the application run entry and its arguments,
 * and Simplify. Each test opens a FrmMain through TestFiles and works on the document it holds
 * (xTree.XCD), or on a new document made from the menu handlers. The checks read flags and file
 * names from uiCommon and values from the XmlConfigDoc, so they cover both what the window shows
 * and what is kept in the XML.
 */
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EZConfig_Editor;
using XmlConfigControls;
using XmlConfigurationDocument;
using Xunit;

namespace EZConfigEditor.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void SavedImportLoadsBackToTheSameTree()
        {
            string ini = TestFiles.Write("saved.ini", "[Main]\nA=1\n[Second]\nB=2\n");
            string exm = Path.ChangeExtension(ini, ".exm");
            // A leftover .exm from an earlier run is deleted, so the file read back below is the
            // one this test saves.
            File.Delete(exm);
            using (FrmMain form = TestFiles.Open())
            {
                // The INI's [Main] and [Second] groups become sections of the tree, and fINI marks
                // the document as an import.
                form.uiCommon.LoadFile(ini, UICommon.FileTypes.INI, true);
                Assert.True(form.uiCommon.fINI);
                TestFiles.Select(form, "Main");
                // AddNewKey(-1) appends the key, which is why "New Key" follows "A" in the
                // reloaded list.
                form.uiCommon.AddNewKey(-1);
                Assert.True(form.uiCommon.SaveFile(exm));
                // Saving as .exm ends import mode, clears the save reminder, and makes the .exm
                // the current file.
                Assert.False(form.uiCommon.fINI);
                Assert.False(form.uiCommon.fRemindSave);
                Assert.Equal(exm, form.uiCommon.ConfigFileName);
            }
            using (FrmMain form = TestFiles.Open("/exm", exm))
            {
                // The root takes its name from the file, so "saved.exm" gives a root shown as
                // "saved".
                Assert.Equal("saved", form.xTree.Nodes[0].Text);
                Assert.Equal(new[] { "Main", "Second" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                TestFiles.Select(form, "Main");
                Assert.Equal(new[] { "A", "New Key" }, TestFiles.KeyNames(form));
            }
        }

        [Fact]
        public void ClosingAsksToSaveOnlyAfterAChange()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                CancelEventArgs closing = new CancelEventArgs();
                // An untouched document closes with Cancel still false.
                form.uiCommon.Closing(form, closing);
                Assert.False(closing.Cancel);
                TestFiles.Select(form, "Network");
                TestFiles.SelectKeys(form, 0);
                // Cutting a key is a change, so fRemindSave turns on.
                TestFiles.Press(form.xList, (char)24);
                Assert.True(form.uiCommon.fRemindSave);
            }
        }

        [Fact]
        public void PropertiesStoreOrRemoveTheAssociatedApplication()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                XmlConfigDoc xcd = form.xTree.XCD;
                using (FrmProperties props = new FrmProperties(xcd, @"\honeywell\sample.exm", false))
                {
                    props.Show();
                    props.txtPath.Text = @"\honeywell\app.exe";
                    // Entering a program path fills the arguments with /exm followed by the
                    // document path in quotes.
                    Assert.Equal("/exm \"\\honeywell\\sample.exm\"", props.txtArgs.Text);
                    ((CheckBox)TestFiles.Field(props, "chkWait")).Checked = true;
                    // The values are only checked after Close, so it is closing the dialog that
                    // writes them into the document.
                    props.Close();
                }
                Assert.Equal(@"\honeywell\app.exe", xcd.GetReservedAppRun());
                Assert.Equal("/exm \"\\honeywell\\sample.exm\"", xcd.GetReservedAppRunArgs());
                Assert.True(xcd.GetReservedAppRunWait());
                Assert.True(xcd.CanExecute);

                using (FrmProperties props = new FrmProperties(xcd, @"\honeywell\sample.exm", false))
                {
                    props.Show();
                    // A path made only of a blank clears the stored program and also resets the
                    // wait flag.
                    props.txtPath.Text = " ";
                    props.Close();
                }
                Assert.Equal("", xcd.GetReservedAppRun());
                Assert.False(xcd.GetReservedAppRunWait());

                form.uiCommon.newRegDocMenuItem_Click(null, null);
                xcd = form.xTree.XCD;
                using (FrmProperties props = new FrmProperties(xcd, UICommon.NEWDOC_NAME, false))
                {
                    props.Show();
                    CheckBox execute = (CheckBox)TestFiles.Field(props, "chkExecute");
                    Assert.True(execute.Checked);
                    // OnClick is protected and is invoked by reflection. Unticking Execute empties
                    // the path, and after closing the document can no longer execute.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(execute, new object[] { System.EventArgs.Empty });
                    Assert.Equal("", props.txtPath.Text);
                    props.Close();
                }
                Assert.False(xcd.CanExecute);
            }
        }

        [Fact]
        public void SimplifyDropsDisabledEntriesDescriptionsAndTheReservedSection()
        {
            using (FrmMain form = TestFiles.Open())
            {
                form.uiCommon.newConfigDocMenuItem_Click(null, null);
                XmlConfigDoc xcd = form.xTree.XCD;
                // Keep is given a section description, a key with a min value and a description,
                // and a disabled key; Gone is a disabled section.
                XmlElement keep = XmlConfigNode.AddChildSection(xcd.Root, null, "Keep", "a description");
                XmlConfigNode.SetNodeMin(XmlConfigNode.AddNewKey(keep, null, "K", "1", "key description"), "0");
                XmlConfigNode.DisableNode(XmlConfigNode.AddNewKey(keep, null, "Off", "0", ""));
                XmlConfigNode.DisableNode(XmlConfigNode.AddChildSection(xcd.Root, null, "Gone", ""));
                // A new configuration document already holds the reserved section, so Simplify has
                // something to remove.
                Assert.NotNull(xcd.GetReservedEZConfigSection());

                xcd.Simplify();
                // The expected XML shows what Simplify keeps of Keep: only the enabled key K with
                // its value, with the section description and the key's min and description
                // dropped, and the disabled Off removed.
                Assert.Equal("<Section name=\"Keep\"><Key name=\"K\">1</Key></Section>", xcd.Root.SelectSingleNode("Section").OuterXml);
                // Only Keep is left of the Section elements, so the disabled Gone has been
                // removed.
                Assert.Single(xcd.Root.SelectNodes("Section"));
                Assert.Null(xcd.GetReservedEZConfigSection());
                // Simplify also sets the document's version to the format this editor writes.
                Assert.Equal(XmlConfigDoc.EXMVERSION, xcd.Version);
            }
        }
    }
}
