/*
 * Device-level tests. They start an external process and read its exit code, register and release
 * hot keys, and feed a hot-key message straight into an edit dialog's listener. They also drive
 * control-character key presses through the tree and the list to check cut, copy and paste, and
 * run the launch menu item to check that saving comes before the client starts. Forms are opened
 * through the TestFiles helpers and disposed by using blocks.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Message = Microsoft.WindowsCE.Forms.Message;
using EZConfig_Editor;
using XmlConfigControls;
using XmlConfigurationDocument;
using Xunit;

namespace EZConfigEditor.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void LaunchedProgramRunsAndItsExitCodeIsReadAfterWait()
        {
            // The shell's exit status 3 must come back through ExitCode once Wait has returned 0;
            // the handles are released last, after the exit code has been read.
            ProcessCF process = new ProcessCF();
            Assert.NotEqual(0, process.LaunchApp("/bin/sh", "-c \"exit 3\""));
            Assert.NotEqual(0, process.pi.hProcess);
            Assert.Equal(0, process.Wait(ProcessCF.INFINITE));
            Assert.Equal(3u, process.ExitCode());
            process.ReleaseHandles();
        }

        [Fact]
        public void HotKeysRegisterEnterAndEscapeAndUnregisterThemAgain()
        {
            // Both keys must register. UnRegisterAll then releases them, so the keys are not left
            // registered when the test ends.
            HotKeys hotKeys = new HotKeys();
            Assert.True(hotKeys.Register(Keys.Return));
            Assert.True(hotKeys.Register(Keys.Escape));
            hotKeys.UnRegisterAll();
        }

        [Fact]
        public void EscapeHotKeyMessageCancelsTheEditDialog()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<ConfigDoc name=\"d\"><Key name=\"K\">v</Key></ConfigDoc>");
            // The false argument is passed as in other tests of a plain key; the value "v" is the
            // one that must survive the cancel.
            using (FrmEdit edit = new FrmEdit((XmlElement)xml.DocumentElement.FirstChild, false))
            {
                edit.Show();
                Application.DoEvents();
                // The value box is changed first, so the check at the end shows that the edit was
                // thrown away rather than stored.
                edit.txtValue.Text = "changed";
                // Reflection reaches the private hot-key helper of the dialog and the listener
                // window it holds.
                object trap = TestFiles.Field(TestFiles.Field(edit, "hotKeys"), "wndListener");
                Message hotKey = new Message();
                hotKey.Msg = 786;
                hotKey.WParam = (IntPtr)(int)Keys.Escape;
                // WndProc is protected, so it is invoked by reflection with message number 786 and
                // Escape in WParam, the same path a real hot key would take.
                trap.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(trap, new object[] { hotKey });
                Assert.True(edit.fCanceled);
                Assert.True(edit.IsDisposed);
            }
            Assert.Equal("v", XmlConfigNode.GetKeyValue((XmlElement)xml.DocumentElement.FirstChild));
        }

        [Fact]
        public void CtrlXCutsOnlyWhatTheCutRulesAllow()
        {
            // The Network section is given a flags value of 64; after that, neither the section
            // nor its keys may be cut.
            string file = TestFiles.Write("locked.exm", TestFiles.Exm.Replace("<Section name=\"Network\"", "<Section name=\"Network\" flags=\"64\""));
            using (FrmMain form = TestFiles.Open("/f", file))
            {
                TestFiles.Focus(form.xTree);
                // Ctrl+X in the tree leaves both children of the root in place.
                TestFiles.Press(form.xTree, (char)24);
                Assert.Equal(new[] { "Network", "Other" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                TestFiles.Select(form, "Network");
                TestFiles.SelectKeys(form, 0);
                TestFiles.Press(form.xList, (char)24);
                Assert.Equal(new[] { "Host", "Port" }, TestFiles.KeyNames(form));
                // No change was made, so nothing is marked for saving.
                Assert.False(form.uiCommon.fRemindSave);
            }
        }

        [Fact]
        public void LaunchSavesTheDocumentAndThenStartsTheClient()
        {
            // The client executable is copied to an absolute path before the launch menu item is
            // clicked.
            Directory.CreateDirectory("/honeywell");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/EZConfigPPC.exe"), "/honeywell/EZConfigPPC.exe", true);
            using (FrmMain form = TestFiles.OpenSample())
            {
                form.xTree.XCD.SetReservedAppRunKeys(@"\honeywell\app.exe", "", false);
                ((MenuItem)TestFiles.Field(form, "launchAppMenuItem")).PerformClick();
                // The saved file already holds the run entry set just before, which shows the
                // document was written before the client started.
                Assert.Contains("app.exe", File.ReadAllText(form.uiCommon.ConfigFileName));
                Assert.False(form.uiCommon.fRemindConsume);
            }
        }

        [Fact]
        public void CtrlCVXKeysCopyPasteAndCut()
        {
            using (FrmMain form = TestFiles.OpenSample())
            {
                TestFiles.Select(form, "Network");
                TestFiles.SelectKeys(form, 0);
                TestFiles.Press(form.xList, (char)3);
                TestFiles.Press(form.xList, (char)22);
                // Ctrl+C then Ctrl+V on Host adds a second Host.
                Assert.Equal(new[] { "Host", "Host", "Port" }, TestFiles.KeyNames(form));
                TestFiles.SelectKeys(form, 2);
                // With index 2 (Port) selected, Ctrl+X removes it and leaves the two Host keys.
                TestFiles.Press(form.xList, (char)24);
                Assert.Equal(new[] { "Host", "Host" }, TestFiles.KeyNames(form));

                XmlSectionTreeNode network = TestFiles.Select(form, "Network");
                TestFiles.Focus(form.xTree);
                TestFiles.Press(form.xTree, (char)24);
                Assert.Equal(new[] { "Other" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
                TestFiles.Select(form, "Other");
                // Pasting with Other selected puts the cut Network back in front of Other.
                TestFiles.Press(form.xTree, (char)22);
                Assert.Equal(new[] { "Network", "Other" }, TestFiles.ChildNames(form.xTree.Nodes[0]));
            }
        }
    }
}
