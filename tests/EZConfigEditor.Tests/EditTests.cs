using System.Windows.Forms;
using System.Xml;
using EZConfig_Editor;
using XmlConfigurationDocument;
using Xunit;

namespace EZConfigEditor.Tests
{
    public class EditTests
    {
        [Fact]
        public void ModifyDialogBlanksAnEncryptedValueAndHidesTheTypeRowOfAPlainKey()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<ConfigDoc name=\"d\"><Section name=\"S\"><Key name=\"Pin\" flags=\"32\">c2VjcmV0</Key></Section></ConfigDoc>");
            XmlElement key = (XmlElement)xml.SelectSingleNode("//Key");
            using (FrmEdit edit = new FrmEdit(key, true))
            {
                edit.Show();
                Application.DoEvents();
                Assert.Equal("", edit.txtValue.Text);
                Assert.Contains("[Encrypted]", edit.lblValue.Text);
                Assert.False(edit.cbValueType.Visible);
                edit.fCanceled = true;
                edit.Close();
            }
        }

        [Fact]
        public void TickingAKeyCheckBoxAsksToSave()
        {
            string file = TestFiles.Write("check.exm", TestFiles.Exm);
            using (FrmMain form = TestFiles.Open("/f", file))
            {
                Assert.False(form.uiCommon.fRemindSave);
                form.xList.Items[0].Checked = false;
                Application.DoEvents();
                Assert.False(XmlConfigNode.IsNodeEnabled(form.xList.xSelectedKeyNode));
                Assert.True(form.uiCommon.fRemindSave);
            }
        }
    }
}
