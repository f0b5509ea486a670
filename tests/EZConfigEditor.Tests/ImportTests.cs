/*
 * These tests check how documents are imported. Some build an XmlConfigDoc directly from a file.
 * Others load through the main window's LoadFile and then inspect the tree, the key list and the
 * reserved settings. Registry files become nested Section elements, INI files go through converter
 * detection, older XML documents are raised to the current version, and newer or non-XML ones are
 * refused. Each test writes its input with TestFiles.Write and uses a fresh FrmMain that is
 * disposed when the using block ends.
 */
using System;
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
            // The input covers four cases: a default value written as @, a dword, and a hex value
            // split over two lines by a trailing backslash with an indented continuation.
            string file = TestFiles.Write("import.reg",
                "REGEDIT4\n\n[HKEY_LOCAL_MACHINE\\Software\\Demo]\n" +
                "\"Name\"=\"a\"\n\"Count\"=dword:0000000a\n@=\"d\"\n\"Bin\"=hex:01,02,\\\n  03,04\n");
            XmlConfigDoc doc = new XmlConfigDoc(file, XmlConfigDocSourceTypes.REGFILE, false);

            // Each backslash-separated part of the bracketed registry path is expected as its own
            // nested Section, matched by its name attribute.
            XmlElement demo = (XmlElement)doc.Root.SelectSingleNode("Section[@name='HKEY_LOCAL_MACHINE']/Section[@name='Software']/Section[@name='Demo']");
            XmlNodeList keys = demo.SelectNodes("Key");
            // Keys keep the file's order. The @ default value is expected as a key with an empty
            // name.
            Assert.Equal(new[] { "Name", "Count", "", "Bin" }, new[] { Name(keys[0]), Name(keys[1]), Name(keys[2]), Name(keys[3]) });
            // All eight hex digits of the dword are kept and prefixed with 0x, so dword:0000000a
            // reads as 0x0000000a.
            Assert.Equal("0x0000000a", XmlConfigNode.GetKeyValue((XmlElement)keys[1]));
            Assert.Equal(XmlConfigRegValueTypes.REG_DWORD, XmlConfigNode.GetKeyRegType((XmlElement)keys[1]));
            // Trace of the join: "01,02," followed by the continuation "  03,04" gives
            // "01,02,03,04". The trailing backslash, the line break and the indent are all
            // dropped.
            Assert.Equal("01,02,03,04", XmlConfigNode.GetKeyValue((XmlElement)keys[3]));
            Assert.True(XmlConfigNode.IsNodeRegEntryUser(demo));
        }

        [Fact]
        public void ImportedFileOnThisHostIsNamedWithoutItsFolder()
        {
            // With FileTypes.Auto the type is chosen from the content, so this INI text sets fINI.
            string file = TestFiles.Write("scan.ini", "[Main]\nA=1\n");
            using (FrmMain form = TestFiles.Open())
            {
                Assert.True(form.uiCommon.LoadFile(file, UICommon.FileTypes.Auto, true));
                Assert.Equal("scan", form.xTree.Nodes[0].Text);
                Assert.True(form.uiCommon.fINI);
            }
            // Both the folder and the two-part extension are stripped, so "\Windows\scan.cfg.xml"
            // gives "scan".
            Assert.Equal("scan", XmlConfigDoc.BuildRootNameFromFilename(@"\Windows\scan.cfg.xml"));
        }

        [Fact]
        public void OlderDocumentIsUpgradedToTheCurrentVersion()
        {
            // The old layout keeps its version in an EditorVersion key inside the reserved
            // element, and the document reports 1.0.0 from it.
            string file = TestFiles.Write("old.exm",
                "<?xml version=\"1.0\"?>\n<ConfigDoc name=\"old\"><LANLETIXReserved><Key name=\"EditorVersion\">1.0.0</Key></LANLETIXReserved>" +
                "<Section name=\"S\"/></ConfigDoc>\n");
            XmlConfigDoc doc = new XmlConfigDoc(file, XmlConfigDocSourceTypes.XMLFILE, false);
            Assert.Equal("1.0.0", doc.Version);
            // A document with no reserved element at all is also expected to report 1.0.0.
            XmlConfigDoc bare = new XmlConfigDoc(TestFiles.Write("bare.exm", "<ConfigDoc name=\"bare\"><Section name=\"S\"/></ConfigDoc>\n"), XmlConfigDocSourceTypes.XMLFILE, false);
            Assert.Equal("1.0.0", bare.Version);
            // UpgradeXmlVersion is reached through a form's uiCommon. The upgraded state stays in
            // the documents after the form is disposed.
            using (FrmMain form = TestFiles.Open())
            {
                form.uiCommon.UpgradeXmlVersion(doc);
                form.uiCommon.UpgradeXmlVersion(bare);
            }
            Assert.Equal(XmlConfigDoc.EXMVERSION, doc.Version);
            // Upgrading removes the old EditorVersion key as well as raising Version.
            Assert.Null(doc.Root.SelectSingleNode("LANLETIXReserved/Key[@name='EditorVersion']"));
            Assert.Equal(XmlConfigDoc.EXMVERSION, bare.Version);
        }

        [Fact]
        public void FileTypeIsFoundByContent()
        {
            using (FrmMain form = TestFiles.Open())
            {
                // The .txt extension gives no hint, so detection rests on the REGEDIT4 content. A
                // registry document also sets fINI.
                Assert.True(form.uiCommon.LoadFile(TestFiles.Write("regdata.txt", "REGEDIT4\n\n[HKEY_CURRENT_USER\\A]\n\"k\"=\"v\"\n"), UICommon.FileTypes.Auto, true));
                Assert.True(form.xTree.XCD.IsRegistryDoc);
                Assert.True(form.uiCommon.fINI);
                // For XML content the root is named from the ConfigDoc name attribute ("sample"),
                // not from the file name, and fINI is cleared again.
                Assert.True(form.uiCommon.LoadFile(TestFiles.Write("exmdata.txt", TestFiles.Exm), UICommon.FileTypes.Auto, true));
                Assert.Equal("sample", form.xTree.Nodes[0].Text);
                Assert.False(form.uiCommon.fINI);
                Assert.True(form.uiCommon.LoadFile(TestFiles.Write("inidata.txt", "[Main]\nA=1\n"), UICommon.FileTypes.Auto, true));
                Assert.False(form.xTree.XCD.IsRegistryDoc);
                Assert.Equal(new[] { "Main" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
            }
        }

        [Fact]
        public void NewerAndNonXmlDocumentsAreRefused()
        {
            // The sample's version 1.0.1 is raised to 1.0.2, which the editor is expected to
            // reject as newer.
            string newer = TestFiles.Write("newer.exm", TestFiles.Exm.Replace(">1.0.1<", ">1.0.2<"));
            using (FrmMain form = TestFiles.OpenSample())
            {
                Assert.False(form.uiCommon.IsXMLFile(TestFiles.Write("text.exm", "just text\n")));
                Exception e = Assert.Throws<Exception>(() => form.xTree.LoadXml(newer));
                Assert.Contains("more recent version", e.Message);
                Assert.Equal("sample", form.xTree.Nodes[0].Text);
            }
        }

        [Fact]
        public void IniConvertersAreRecognisedBySignatureInTheCodesOrder()
        {
            // Each row holds the INI text, the converter name expected at the end of the root
            // description, and the path expected from GetReservedAppRun. The RasMan row also
            // contains PortDecode, so its Connectoid check must be tried before the RFSettings
            // check for the row to pass.
            string[,] cases =
            {
                { "[Program0]\nProgram=\\Program Files\\Hhpstart.exe\n", "AutoRun INI", "" },
                { "[MenuEntries]\n0=Item\n[Item]\nName=x\n", "Menu", @"\Program Files\Power Tools\EZMenu.exe" },
                { "[VKMapping]\nA=1\n", "Scanwedge INI", @"\program files\power tools\scanwedge.exe" },
                { "[Settings]\nConnectoid=Work\nPortDecode=1\n", "RasMan INI", @"\program files\power tools\rasman.exe" },
                { "[Settings]\nPortDecode=1\n", "RFSettings INI", @"\program files\power tools\rfsettings.exe" },
                { "[Settings]\nCurrentProfile=1\n", "ImageDemo INI", @"\Program Files\Demos\ImageDemo.exe" },
                { "[Decode]\n[Symbologies]\n[Centering]\n", "ScanDemo INI", @"\Program Files\Demos\ScanDemo.exe" },
            };
            using (FrmMain form = TestFiles.Open())
            {
                for (int i = 0; i < cases.GetLength(0); i++)
                {
                    // FileTypes.INI forces INI import, so the converter is chosen only by the
                    // sections and keys in the text.
                    Assert.True(form.uiCommon.LoadFile(TestFiles.Write("conv" + i + ".ini", cases[i, 0]), UICommon.FileTypes.INI, true));
                    XmlConfigDoc xcd = form.xTree.XCD;
                    Assert.EndsWith("[Automatically converted from " + cases[i, 1] + " file]", XmlConfigNode.GetNodeDescription(xcd.Root));
                    Assert.Equal(cases[i, 2], xcd.GetReservedAppRun());
                }
            }
            using (FrmMain form = TestFiles.Open())
            {
                string autorun = TestFiles.Write("autorun.ini", "[Program0]\nProgram=\\Program Files\\Hhpstart.exe\n[Program1]\nProgram=\\Windows\\startup\n");
                // Each ProgramN section is expected to become a child of one Programs section,
                // named after its program's file name. Loading it must show no message box.
                Assert.Equal(0, TestFiles.ClosingMessageBoxes(() => form.uiCommon.LoadFile(autorun, UICommon.FileTypes.INI, true)));
                Assert.Equal(new[] { "Programs" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                Assert.Equal(new[] { "Hhpstart", "Startup" }, TestFiles.ChildNames(form.xTree.Nodes[0].Nodes[0]));
                // The RasMan converter adds keys that are not in the file, such as
                // AutoConnectOnDock. An unknown key such as Retry is kept once, with its value.
                form.uiCommon.LoadFile(TestFiles.Write("rasman.ini", "[Settings]\nConnectoid=Work\nRetry=3\n"), UICommon.FileTypes.INI, true);
                XmlElement settings = TestFiles.Select(form, "Settings").XSectionNode;
                Assert.Contains("AutoConnectOnDock", TestFiles.KeyNames(form));
                Assert.Single(TestFiles.KeyNames(form), "Retry");
                Assert.Equal("3", XmlConfigNode.GetKeyValue(XmlConfigNode.FindKeyByName(settings, "Retry")));
                Assert.Equal("/restart /exm %filename", form.xTree.XCD.GetReservedAppRunArgs());
            }
        }

        [Fact]
        public void UnknownIniImportsSectionsAndKeysWithCommentedLinesDisabled()
        {
            // Comment lines are handled in three ways: a comment before a section becomes its
            // description, a commented key becomes a disabled key, and a commented section header
            // starts a disabled section that takes the keys after it.
            string file = TestFiles.Write("plain.ini", "; about main\n[Main]\nA=1\n;B=2\n;[Gone]\nC=3\n");
            using (FrmMain form = TestFiles.Open())
            {
                form.uiCommon.LoadFile(file, UICommon.FileTypes.INI, false);
                Assert.Equal(new[] { "Main", "Gone" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                XmlElement main = TestFiles.Select(form, "Main").XSectionNode;
                // The description keeps the text after the semicolon exactly, including its
                // leading space and the line break.
                Assert.Equal(" about main\n", XmlConfigNode.GetNodeDescription(main));
                Assert.Equal(new[] { "A", "B" }, TestFiles.KeyNames(form));
                // Each list item's check box shows whether its key is enabled.
                Assert.Equal(new[] { true, false }, new[] { form.xList.Items[0].Checked, form.xList.Items[1].Checked });
                XmlElement gone = TestFiles.Select(form, "Gone").XSectionNode;
                Assert.False(XmlConfigNode.IsNodeEnabled(gone));
                Assert.False(XmlConfigNode.IsNodeEnabled(XmlConfigNode.FindKeyByName(gone, "C")));
            }
        }

        /// <summary>
        /// Reads a Key element's name. Keys[2] gives an empty string for the default value.
        /// </summary>
        static string Name(XmlNode key)
        {
            return XmlConfigNode.GetNodeName((XmlElement)key);
        }
    }
}
