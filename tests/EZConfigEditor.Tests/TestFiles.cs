using System.IO;
using System.Windows.Forms;
using EZConfig_Editor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EZConfigEditor.Tests
{
    /// <summary>Files the tests write, and the editor's main window opened on them.</summary>
    static class TestFiles
    {
        public const string Exm =
            "<?xml version=\"1.0\"?>\n" +
            "<ConfigDoc name=\"sample\">\n" +
            "  <LANLETIXReserved><Key name=\"EXMVersion\">1.0.1</Key></LANLETIXReserved>\n" +
            "  <Section name=\"Network\" desc=\"Net settings\">\n" +
            "    <Key name=\"Host\">device1</Key>\n" +
            "    <Key name=\"Port\" min=\"1\" max=\"65535\">8080</Key>\n" +
            "    <Section name=\"Sub\"><Key name=\"A\">1</Key></Section>\n" +
            "  </Section>\n" +
            "  <Section name=\"Other\"/>\n" +
            "  <Key name=\"RootKey\">rk</Key>\n" +
            "</ConfigDoc>\n";

        public static string Write(string name, string content)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ezconfig-tests");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        public static FrmMain Open(params string[] args)
        {
            FrmMain form = new FrmMain(args);
            form.Show();
            Application.DoEvents();
            return form;
        }
    }
}
