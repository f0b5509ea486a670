/*
 * These tests start FrmMain the way the command line does, with /f and a file or with /admin. They
 * check the first view, the extra columns and menu items of admin mode, how a remote document is
 * read from uiCommon.TEMPFILE, and the two new-document commands. The forms come from
 * TestFiles.Open and OpenSample and are disposed at the end of each block.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EZConfig_Editor;
using Xunit;

namespace EZConfigEditor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithFileShowsItsSectionsAndRootKeys()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                Assert.Equal("sample", form.xTree.Nodes[0].Text);
                Assert.Equal(new[] { "Network", "Other" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                Assert.Equal(new[] { "RootKey" }, TestFiles.KeyNames(form));
                Assert.False(form.uiCommon.fINI);

                // A remote document is read from the temporary copy of its content.
                form.uiCommon.fRemote = true;
                // With fRemote set, LoadFile is expected to read TEMPFILE and not the path it is
                // given, so only the content written here decides the tree.
                File.WriteAllText(form.uiCommon.TEMPFILE, TestFiles.Exm.Replace("\"Other\"", "\"Remote\""));
                Assert.Equal(0, TestFiles.ClosingMessageBoxes(() => form.uiCommon.LoadFile(@"\remote\doc.exm", UICommon.FileTypes.Auto, false)));
                Assert.Equal(new[] { "Network", "Remote" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                // The temporary copy is deleted once it has been loaded.
                Assert.False(File.Exists(form.uiCommon.TEMPFILE));
            }
        }

        [Fact]
        public void AdminModeShowsTheAdminColumnsAndFlagActions()
        {
            string[] adminItems = { "Encrypt", "Set Read Only", "Lock Name" };
            // The /admin argument adds the Min, Max, ID and Group columns to the three shown
            // otherwise.
            using (FrmMain form = TestFiles.OpenSample("/admin"))
            {
                TestFiles.Select(form, "Network");
                string[] headers = form.xList.Columns.Cast<ColumnHeader>().Select(c => c.Text.Trim()).ToArray();
                Assert.Equal(new[] { "Key", "Value", "Description", "Min", "Max", "ID", "Group" }, headers);
                TestFiles.SelectKeys(form, 0);
                // Every flag action must appear among the context menu items when a key is
                // selected.
                Assert.Subset(TestFiles.ContextItems(form, form.xList).ToHashSet(), adminItems.ToHashSet());
            }
            using (FrmMain form = TestFiles.OpenSample())
            {
                TestFiles.Select(form, "Network");
                Assert.Equal(3, form.xList.Columns.Count);
                TestFiles.SelectKeys(form, 0);
                Assert.Empty(TestFiles.ContextItems(form, form.xList).Intersect(adminItems));
            }
        }

        [Fact]
        public void NewDocumentsHaveARootAndRegistryOnesTheHives()
        {
            using (FrmMain form = TestFiles.Open())
            {
                // The menu handlers are called directly, with null sender and arguments.
                form.uiCommon.newConfigDocMenuItem_Click(null, null);
                Assert.Single(form.xTree.Nodes);
                Assert.Empty(form.xTree.Nodes[0].Nodes);
                Assert.False(form.xTree.XCD.IsRegistryDoc);

                form.uiCommon.newRegDocMenuItem_Click(null, null);
                // A new registry document starts with these three hive sections in this order. A
                // plain new document has only its root.
                Assert.Equal(new[] { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                Assert.True(form.xTree.XCD.IsRegistryDoc);
                Assert.Equal(UICommon.NEWDOC_NAME, form.uiCommon.ConfigFileName);
            }
        }
    }
}
