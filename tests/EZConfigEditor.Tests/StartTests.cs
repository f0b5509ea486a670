using System.Xml;
using EZConfig_Editor;
using XmlConfigControls;
using XmlConfigurationDocument;
using Xunit;

namespace EZConfigEditor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithFileShowsItsSectionsAndRootKeys()
        {
            string file = TestFiles.Write("started.exm", TestFiles.Exm);
            using (FrmMain form = TestFiles.Open("/f", file))
            {
                Assert.Equal("sample", form.xTree.Nodes[0].Text);
                Assert.Equal(new[] { "Network", "Other" }, new[] { form.xTree.Nodes[0].Nodes[0].Text, form.xTree.Nodes[0].Nodes[1].Text });
                Assert.Single(form.xList.Items);
                Assert.Equal("RootKey", form.xList.Items[0].Text);
                Assert.False(form.uiCommon.fINI);
            }
        }

        [Fact]
        public void NewDocumentsHaveARootAndRegistryOnesTheHives()
        {
            using (FrmMain form = TestFiles.Open())
            {
                form.uiCommon.newConfigDocMenuItem_Click(null, null);
                Assert.Single(form.xTree.Nodes);
                Assert.Empty(form.xTree.Nodes[0].Nodes);
                Assert.False(form.xTree.XCD.IsRegistryDoc);

                form.uiCommon.newRegDocMenuItem_Click(null, null);
                TreeNodeTexts(form, "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE");
                Assert.True(form.xTree.XCD.IsRegistryDoc);
                Assert.Equal(UICommon.NEWDOC_NAME, form.uiCommon.ConfigFileName);
            }
        }

        static void TreeNodeTexts(FrmMain form, params string[] names)
        {
            Assert.Equal(names.Length, form.xTree.Nodes[0].Nodes.Count);
            for (int i = 0; i < names.Length; i++)
                Assert.Equal(names[i], form.xTree.Nodes[0].Nodes[i].Text);
        }
    }
}
