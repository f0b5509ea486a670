using System.Xml;
using EZConfig_Editor;
using XmlConfigurationDocument;
using Xunit;

namespace EZConfigEditor.Tests
{
    public class ImportTests
    {
        [Fact]
        public void RegImportKeepsEachKeyNameAndJoinsContinuedLines()
        {
            string file = TestFiles.Write("import.reg",
                "REGEDIT4\n\n[HKEY_LOCAL_MACHINE\\Software\\Demo]\n" +
                "\"Name\"=\"a\"\n\"Count\"=dword:0000000a\n@=\"d\"\n\"Bin\"=hex:01,02,\\\n  03,04\n");
            XmlConfigDoc doc = new XmlConfigDoc(file, XmlConfigDocSourceTypes.REGFILE, false);

            XmlElement demo = (XmlElement)doc.Root.SelectSingleNode("Section[@name='HKEY_LOCAL_MACHINE']/Section[@name='Software']/Section[@name='Demo']");
            XmlNodeList keys = demo.SelectNodes("Key");
            Assert.Equal(new[] { "Name", "Count", "", "Bin" }, new[] { Name(keys[0]), Name(keys[1]), Name(keys[2]), Name(keys[3]) });
            Assert.Equal("0x0000000a", XmlConfigNode.GetKeyValue((XmlElement)keys[1]));
            Assert.Equal(XmlConfigRegValueTypes.REG_DWORD, XmlConfigNode.GetKeyRegType((XmlElement)keys[1]));
            Assert.Equal("01,02,03,04", XmlConfigNode.GetKeyValue((XmlElement)keys[3]));
            Assert.True(XmlConfigNode.IsNodeRegEntryUser(demo));
        }

        [Fact]
        public void ImportedFileOnThisHostIsNamedWithoutItsFolder()
        {
            string file = TestFiles.Write("scan.ini", "[Main]\nA=1\n");
            using (FrmMain form = TestFiles.Open())
            {
                Assert.True(form.uiCommon.LoadFile(file, UICommon.FileTypes.Auto, true));
                Assert.Equal("scan", form.xTree.Nodes[0].Text);
                Assert.True(form.uiCommon.fINI);
            }
            Assert.Equal("scan", XmlConfigDoc.BuildRootNameFromFilename(@"\Windows\scan.cfg.xml"));
        }

        [Fact]
        public void OlderDocumentIsUpgradedToTheCurrentVersion()
        {
            string file = TestFiles.Write("old.exm",
                "<?xml version=\"1.0\"?>\n<ConfigDoc name=\"old\"><LANLETIXReserved><Key name=\"EditorVersion\">1.0.0</Key></LANLETIXReserved>" +
                "<Section name=\"S\"/></ConfigDoc>\n");
            XmlConfigDoc doc = new XmlConfigDoc(file, XmlConfigDocSourceTypes.XMLFILE, false);
            Assert.Equal("1.0.0", doc.Version);
            using (FrmMain form = TestFiles.Open())
            {
                form.uiCommon.UpgradeXmlVersion(doc);
            }
            Assert.Equal(XmlConfigDoc.EXMVERSION, doc.Version);
            Assert.Null(doc.Root.SelectSingleNode("LANLETIXReserved/Key[@name='EditorVersion']"));
        }

        static string Name(XmlNode key)
        {
            return XmlConfigNode.GetNodeName((XmlElement)key);
        }
    }
}
