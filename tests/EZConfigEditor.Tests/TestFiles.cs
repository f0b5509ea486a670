/*
 * These are shared helpers for writing test files and for driving FrmMain without a user. Write
 * puts every file into one temporary folder, and repeated names overwrite each other. The
 * attribute below turns off parallel test runs, so tests never share those files or forms at the
 * same moment. Open builds the form from command-line arguments, shows it and pumps messages so
 * its load handlers run before a test looks at it. Select, SelectKeys and the context-menu helpers
 * then change the selection and open menus through uiCommon.ContextMenu_Popup, each followed by
 * Application.DoEvents.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EZConfig_Editor;
using XmlConfigControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EZConfigEditor.Tests
{
    /// <summary>Files the tests write, and the editor's main window driven as a user would.</summary>
    static class TestFiles
    {
        /// <summary>
        /// Tests depend on the exact text of this sample: "&gt;1.0.1&lt;" and "\"Other\"" are
        /// replaced to make variants, and the root shows the name "sample".
        /// </summary>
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
            // The folder is created if it is absent. Writing a file of the same name replaces its
            // content, and the full path is returned.
            string dir = Path.Combine(Path.GetTempPath(), "ezconfig-tests");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        public static FrmMain Open(params string[] args)
        {
            // DoEvents after Show lets handlers queued by showing the form run before the caller
            // reads it.
            FrmMain form = new FrmMain(args);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static FrmMain OpenSample(params string[] more)
        {
            // Trace: OpenSample("/admin") gives {"/f", path of sample.exm, "/admin"}.
            string[] args = new string[more.Length + 2];
            args[0] = "/f";
            args[1] = Write("sample.exm", Exm);
            more.CopyTo(args, 2);
            return Open(args);
        }

        /// <summary>Selects the section at the given path of names below the root.</summary>
        public static XmlSectionTreeNode Select(FrmMain form, params string[] path)
        {
            // The walk starts at the root node, and each name is looked up among the current
            // node's children. A result that is not an XmlSectionTreeNode makes the cast throw.
            TreeNode node = form.xTree.Nodes[0];
            foreach (string name in path)
                node = form.xTree.FindNodeByName((XmlSectionTreeNode)node, name);
            // The events are pumped after setting the selection so that the key list is refilled
            // for the new section.
            form.xTree.SelectedNode = node;
            Application.DoEvents();
            return (XmlSectionTreeNode)node;
        }

        public static void Focus(Control control)
        {
            control.Focus();
            Application.DoEvents();
        }

        public static void SelectKeys(FrmMain form, params int[] indices)
        {
            // The list gets focus before the selection changes, and any index outside Items
            // throws.
            Focus(form.xList);
            form.xList.ClearSelected();
            foreach (int i in indices)
                form.xList.Items[i].Selected = true;
        }

        public static string[] KeyNames(FrmMain form)
        {
            string[] names = new string[form.xList.Items.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = form.xList.Items[i].Text;
            return names;
        }

        public static string[] ChildNames(TreeNode node)
        {
            string[] names = new string[node.Nodes.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = node.Nodes[i].Text;
            return names;
        }

        /// <summary>Pops up the control's context menu and clicks the item whose text starts so.</summary>
        public static void ClickContextItem(FrmMain form, Control control, string text)
        {
            // Any control other than the key list gets the tree's menu.
            ContextMenu menu = control == form.xList ? form.contextMenuxList : form.contextMenuxTree;
            // Popup is called directly so that the menu items match the current selection and
            // focus. The first item whose text starts with the given text is clicked.
            form.uiCommon.ContextMenu_Popup(menu, EventArgs.Empty, control);
            foreach (MenuItem item in menu.MenuItems)
            {
                if (item.Text.StartsWith(text))
                {
                    item.PerformClick();
                    Application.DoEvents();
                    return;
                }
            }
            throw new Exception("No context menu item " + text);
        }

        public static string[] ContextItems(FrmMain form, Control control)
        {
            ContextMenu menu = control == form.xList ? form.contextMenuxList : form.contextMenuxTree;
            form.uiCommon.ContextMenu_Popup(menu, EventArgs.Empty, control);
            string[] texts = new string[menu.MenuItems.Count];
            for (int i = 0; i < texts.Length; i++)
                texts[i] = menu.MenuItems[i].Text;
            return texts;
        }

        /// <summary>Reads a private field of a form or helper.</summary>
        public static object Field(object target, string name)
        {
            // Only non-public instance fields are searched. For an unknown name GetField returns
            // null, so calling GetValue throws NullReferenceException.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>Runs the action, closing each message box it shows; returns how many it showed.</summary>
        public static int ClosingMessageBoxes(Action action)
        {
            int shown = 0;
            // The timer ticks from the message loop, and the loop of an open modal box keeps it
            // ticking. Every 100 ms it closes each open form whose type is named MessageBoxForm
            // and counts it. The timer is disposed as soon as the action returns.
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                    {
                        shown++;
                        open.Close();
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        /// <summary>Raises a key press on the control, as typing it would.</summary>
        public static void Press(Control control, char key)
        {
            // OnKeyPress is protected, so it is called through reflection to raise the control's
            // KeyPress handlers without real keyboard input.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyPressEventArgs(key) });
            Application.DoEvents();
        }
    }
}
