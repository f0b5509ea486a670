/*
 * Main window of a Windows Forms editor that shows a document's sections in a tree (xTree) above a
 * list of keys (xList). The constructor builds the controls, then creates one UICommon with the
 * form, tree and list, and almost every menu, popup and control event is passed straight to it.
 * The form itself handles the command-line switches, the keyboard shortcuts, enabling or disabling
 * keys through check boxes, save-then-launch, and device resets through kernel I/O control calls.
 * UICommon must exist before any forwarded event fires, which is why the constructor creates it
 * before reading arguments or wiring key handlers.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using XmlConfigControls;

#endregion

namespace EZConfig_Editor
{
    public class FrmMain : System.Windows.Forms.Form
    {
        public const string APP_TITLE = "EZConfig Editor";

        /// <summary>
        /// Shared handler that holds the editing state; it is created in the constructor and is
        /// only valid after InitializeComponent has built the tree and list it is given.
        /// </summary>
        public UICommon uiCommon;
        internal MenuItem menuItem19;
        internal MenuItem menuItem20;
        internal MenuItem fileMenu;
        internal MenuItem openMenuItem;
        internal MenuItem saveMenuItem;
        internal MenuItem saveAsMenuItem;
        internal MenuItem propertiesMenuItem;
        internal MenuItem editMenu;
        internal MenuItem toolsMenu;
        internal MenuItem simplifyMenuItem;
        internal MenuItem exitMenuItem;
        internal MenuItem newMenuItem;
        internal MenuItem newConfigDocMenuItem;
        internal MenuItem newRegistryDocMenuItem;
        internal ContextMenu contextMenuxTree;
        internal ContextMenu contextMenuxList;
        internal MainMenu mainMenu;
        public XmlKeyListView xList;
        private ImageList imageList;
        public MenuItem copyMenuItem;
        public MenuItem pasteMenuItem;
        public MenuItem deleteMenuItem;
        public MenuItem enableMenuItem;
        public MenuItem disableMenuItem;
        public MenuItem addNewMenuItem;
        public MenuItem addNewChildMenuItem;
        public MenuItem cutMenuItem;
        public MenuItem modifyMenuItem;
        public MenuItem pasteAsChildMenuItem;
        public MenuItem sep1MenuItem;
        public MenuItem sep2MenuItem;
        private MenuItem aboutMenuItem;
        private MenuItem helpMenuItem;
        private MenuItem launchAppMenuItem;
        private MenuItem menuItem1;
        private MenuItem wBootMenuItem;
        internal MenuItem viewMenu;
        internal MenuItem showLocksMenuItem;
        public XmlSectionTreeView xTree;

        /// <summary>
        /// Native reboot helper, called only by ColdReset when its kernel call fails.
        /// </summary>
        [DllImport("coredll")]
        extern static void SetCleanRebootFlag();

        static void Main(string[] args)
        {
            FrmMain form = new FrmMain(args);
            Application.Run(form);
        }
        public FrmMain(string[] args)
        {
            //
            // Required for Windows Form Designer support
            //

            InitializeComponent();
            // Large icons (32x32) are chosen only when the primary screen is at least 640 high and
            // 480 wide; any smaller screen keeps the image size InitializeComponent set.
            Rectangle r = Screen.PrimaryScreen.Bounds;
            if (r.Height >= 640)
            { 
                if(Screen.PrimaryScreen.Bounds.Width >= 480)
                {
                    this.imageList.ImageSize = new Size(32, 32);
                }
            }
            this.Text = FrmMain.APP_TITLE;

            // Must come after InitializeComponent, since it takes the tree and list, and before
            // argument parsing, which calls into it.
            uiCommon = new UICommon(this, this.xTree, this.xList);

            //Resize columns
            foreach (ColumnHeader ch in xList.Columns)
            { ch.Width = -2; }

            //Process commandline params
            for (int i = 0; i < args.Length; i++)
            {
                // A file switch consumes the next argument as the path and skips past it, so
                // {"-f","a.xml","/admin"} loads a.xml and then still applies /admin; a file switch
                // given as the last argument loads nothing.
                if (args[i].ToLower() == "/f"
                    || args[i].ToLower() == "/exm"
                    || args[i].ToLower() == "-f"
                    || args[i].ToLower() == "-exm")
                {
                    if ((i + 1) < args.Length)
                    {
                        uiCommon.LoadFile(args[i + 1], UICommon.FileTypes.Auto, false);
                        i = i + 1;
                        continue;
                    }
                }
                if (args[i].ToLower() == "/admin" || args[i].ToLower() == "-admin")
                {
                    // Admin mode sets the flag on UICommon and both controls and shows the Min,
                    // Max, ID and Group columns that the designer hides.
                    uiCommon.fAdmin = true;
                    xList.fAdmin = true;
                    xTree.fAdmin = true;
                    xList.ShowMin = true;
                    xList.ShowMax = true;
                    xList.ShowID = true;
                    xList.ShowGroup = true;
                }
            }
            // Key handlers are attached only here, after uiCommon exists, because both call into
            // it.
            xList.KeyPress += new KeyPressEventHandler(this.xList_KeyPress);
            xTree.KeyPress += new KeyPressEventHandler(this.xTree_KeyPress);
            // Builds the Edit menu once at startup with no sender, before any selection exists.
            uiCommon.BuildEditMenu(null, null);
        }

        #region Disposing
        /*		Disposing         */
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }
        #endregion/*Disposing                            */

        private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        { uiCommon.Closing(sender, e); }

        #region Windows PPC Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            mainMenu = new System.Windows.Forms.MainMenu();
            fileMenu = new System.Windows.Forms.MenuItem();
            newMenuItem = new System.Windows.Forms.MenuItem();
            newConfigDocMenuItem = new System.Windows.Forms.MenuItem();
            newRegistryDocMenuItem = new System.Windows.Forms.MenuItem();
            menuItem19 = new System.Windows.Forms.MenuItem();
            openMenuItem = new System.Windows.Forms.MenuItem();
            saveMenuItem = new System.Windows.Forms.MenuItem();
            saveAsMenuItem = new System.Windows.Forms.MenuItem();
            menuItem20 = new System.Windows.Forms.MenuItem();
            propertiesMenuItem = new System.Windows.Forms.MenuItem();
            exitMenuItem = new System.Windows.Forms.MenuItem();
            editMenu = new System.Windows.Forms.MenuItem();
            modifyMenuItem = new System.Windows.Forms.MenuItem();
            cutMenuItem = new System.Windows.Forms.MenuItem();
            copyMenuItem = new System.Windows.Forms.MenuItem();
            pasteMenuItem = new System.Windows.Forms.MenuItem();
            pasteAsChildMenuItem = new System.Windows.Forms.MenuItem();
            deleteMenuItem = new System.Windows.Forms.MenuItem();
            sep1MenuItem = new System.Windows.Forms.MenuItem();
            enableMenuItem = new System.Windows.Forms.MenuItem();
            disableMenuItem = new System.Windows.Forms.MenuItem();
            sep2MenuItem = new System.Windows.Forms.MenuItem();
            addNewMenuItem = new System.Windows.Forms.MenuItem();
            addNewChildMenuItem = new System.Windows.Forms.MenuItem();
            viewMenu = new System.Windows.Forms.MenuItem();
            showLocksMenuItem = new System.Windows.Forms.MenuItem();
            toolsMenu = new System.Windows.Forms.MenuItem();
            launchAppMenuItem = new System.Windows.Forms.MenuItem();
            simplifyMenuItem = new System.Windows.Forms.MenuItem();
            menuItem1 = new System.Windows.Forms.MenuItem();
            wBootMenuItem = new System.Windows.Forms.MenuItem();
            helpMenuItem = new System.Windows.Forms.MenuItem();
            aboutMenuItem = new System.Windows.Forms.MenuItem();
            contextMenuxList = new System.Windows.Forms.ContextMenu();
            contextMenuxTree = new System.Windows.Forms.ContextMenu();
            imageList = new System.Windows.Forms.ImageList();
            xTree = new XmlConfigControls.XmlSectionTreeView();
            xList = new XmlConfigControls.XmlKeyListView();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.fileMenu);
            this.mainMenu.MenuItems.Add(this.editMenu);
            this.mainMenu.MenuItems.Add(this.viewMenu);
            this.mainMenu.MenuItems.Add(this.toolsMenu);
            this.mainMenu.MenuItems.Add(this.helpMenuItem);
            // 
            // fileMenu
            // 
            this.fileMenu.MenuItems.Add(this.newMenuItem);
            this.fileMenu.MenuItems.Add(this.menuItem19);
            this.fileMenu.MenuItems.Add(this.openMenuItem);
            this.fileMenu.MenuItems.Add(this.saveMenuItem);
            this.fileMenu.MenuItems.Add(this.saveAsMenuItem);
            this.fileMenu.MenuItems.Add(this.menuItem20);
            this.fileMenu.MenuItems.Add(this.propertiesMenuItem);
            this.fileMenu.MenuItems.Add(this.exitMenuItem);
            this.fileMenu.Text = "File";
            this.fileMenu.Popup += new System.EventHandler(this.fileMenu_Popup);
            // 
            // newMenuItem
            // 
            this.newMenuItem.MenuItems.Add(this.newConfigDocMenuItem);
            this.newMenuItem.MenuItems.Add(this.newRegistryDocMenuItem);
            this.newMenuItem.Text = "New";
            // 
            // newConfigDocMenuItem
            // 
            this.newConfigDocMenuItem.Text = "Config Doc";
            this.newConfigDocMenuItem.Click += new System.EventHandler(this.newConfigDocMenuItem_Click);
            // 
            // newRegistryDocMenuItem
            // 
            this.newRegistryDocMenuItem.Text = "Registry Doc";
            this.newRegistryDocMenuItem.Click += new System.EventHandler(this.newRegDocMenuItem_Click);
            // 
            // menuItem19
            // 
            this.menuItem19.Text = "-";
            // 
            // openMenuItem
            // 
            this.openMenuItem.Text = "Open...";
            this.openMenuItem.Click += new System.EventHandler(this.openMenuItem_Click);
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Text = "Save";
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            // 
            // saveAsMenuItem
            // 
            this.saveAsMenuItem.Text = "Save As...";
            this.saveAsMenuItem.Click += new System.EventHandler(this.saveAsMenuItem_Click);
            // 
            // menuItem20
            // 
            this.menuItem20.Text = "-";
            // 
            // propertiesMenuItem
            // 
            this.propertiesMenuItem.Text = "Properties";
            this.propertiesMenuItem.Click += new System.EventHandler(this.propertiesMenuItem_Click);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Text = "Exit";
            this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
            // 
            // editMenu
            // 
            this.editMenu.MenuItems.Add(this.modifyMenuItem);
            this.editMenu.MenuItems.Add(this.cutMenuItem);
            this.editMenu.MenuItems.Add(this.copyMenuItem);
            this.editMenu.MenuItems.Add(this.pasteMenuItem);
            this.editMenu.MenuItems.Add(this.pasteAsChildMenuItem);
            this.editMenu.MenuItems.Add(this.deleteMenuItem);
            this.editMenu.MenuItems.Add(this.sep1MenuItem);
            this.editMenu.MenuItems.Add(this.enableMenuItem);
            this.editMenu.MenuItems.Add(this.disableMenuItem);
            this.editMenu.MenuItems.Add(this.sep2MenuItem);
            this.editMenu.MenuItems.Add(this.addNewMenuItem);
            this.editMenu.MenuItems.Add(this.addNewChildMenuItem);
            this.editMenu.Text = "Edit";
            this.editMenu.Popup += new System.EventHandler(this.editMenu_Popup);
            // 
            // modifyMenuItem
            // 
            this.modifyMenuItem.Text = "_Modify";
            // 
            // cutMenuItem
            // 
            this.cutMenuItem.Text = "_Cut";
            // 
            // copyMenuItem
            // 
            this.copyMenuItem.Text = "_Copy";
            // 
            // pasteMenuItem
            // 
            this.pasteMenuItem.Text = "_Paste";
            // 
            // pasteAsChildMenuItem
            // 
            this.pasteAsChildMenuItem.Text = "_Paste as Child";
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Text = "_Delete";
            // 
            // sep1MenuItem
            // 
            this.sep1MenuItem.Text = "-";
            // 
            // enableMenuItem
            // 
            this.enableMenuItem.Text = "_Enable";
            // 
            // disableMenuItem
            // 
            this.disableMenuItem.Text = "_Disable";
            // 
            // sep2MenuItem
            // 
            this.sep2MenuItem.Text = "-";
            // 
            // addNewMenuItem
            // 
            this.addNewMenuItem.Text = "_Add New";
            // 
            // addNewChildMenuItem
            // 
            this.addNewChildMenuItem.Text = "_Add New Child";
            // 
            // viewMenu
            // 
            this.viewMenu.MenuItems.Add(this.showLocksMenuItem);
            this.viewMenu.Text = "View";
            this.viewMenu.Popup += new System.EventHandler(this.viewMenu_Popup);
            // 
            // showLocksMenuItem
            // 
            this.showLocksMenuItem.Text = "Show locks";
            this.showLocksMenuItem.Click += new System.EventHandler(this.showLocksMenuItem_Click);
            // 
            // toolsMenu
            // 
            this.toolsMenu.MenuItems.Add(this.launchAppMenuItem);
            this.toolsMenu.MenuItems.Add(this.simplifyMenuItem);
            this.toolsMenu.MenuItems.Add(this.menuItem1);
            this.toolsMenu.MenuItems.Add(this.wBootMenuItem);
            this.toolsMenu.Text = "Tools";
            this.toolsMenu.Popup += new System.EventHandler(this.toolsMenu_Popup);
            // 
            // launchAppMenuItem
            // 
            this.launchAppMenuItem.Text = "Launch Associated App";
            this.launchAppMenuItem.Click += new System.EventHandler(this.launchAppMenuItem_Click);
            // 
            // simplifyMenuItem
            // 
            this.simplifyMenuItem.Text = "Simplify Document";
            this.simplifyMenuItem.Click += new System.EventHandler(this.simplifyMenuItem_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "-";
            // 
            // wBootMenuItem
            // 
            this.wBootMenuItem.Text = "Warm Boot";
            this.wBootMenuItem.Click += new System.EventHandler(this.wBootMenuItem_Click);
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.MenuItems.Add(this.aboutMenuItem);
            this.helpMenuItem.Text = "Help";
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Text = "About...";
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            // 
            // contextMenuxList
            // 
            this.contextMenuxList.Popup += new System.EventHandler(this.contextMenuxList_Popup);
            // 
            // contextMenuxTree
            // 
            this.contextMenuxTree.Popup += new System.EventHandler(this.contextMenuxTree_Popup);
            // 
            // imageList
            // 
            this.imageList.Images.Clear();
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource8"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource9"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource10"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource11"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource12"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource13"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource14"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource15"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource16"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource17"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource18"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource19"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource20"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource21"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource22"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource23"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource24"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource25"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource26"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource27"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource28"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource29"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource30"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource31"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource32"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource33"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource34"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource35"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource36"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource37"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource38"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource39"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource40"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource41"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource42"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource43"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource44"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource45"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource46"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource47"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource48"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource49"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource50"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource51"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource52"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource53"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource54"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource55"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource56"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource57"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource58"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource59"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource60"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource61"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource62"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource63"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource64"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource65"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource66"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource67"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource68"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource69"))));
            // 
            // xTree
            // 
            this.xTree.ContextMenu = this.contextMenuxTree;
            this.xTree.ExpandOnDoubleClick = false;
            this.xTree.ImageIndex = 0;
            this.xTree.ImageList = this.imageList;
            this.xTree.Location = new System.Drawing.Point(0, 0);
            this.xTree.Name = "xTree";
            this.xTree.SelectedImageIndex = 0;
            this.xTree.ShowSimpleIcons = true;
            this.xTree.Size = new System.Drawing.Size(240, 150);
            this.xTree.TabIndex = 0;
            this.xTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.xTree_AfterSelect);
            // 
            // xList
            // 
            this.xList.CheckBoxes = true;
            this.xList.ContextMenu = this.contextMenuxList;
            this.xList.FullRowSelect = true;
            this.xList.Location = new System.Drawing.Point(0, 149);
            this.xList.Name = "xList";
            this.xList.ShowDescription = true;
            this.xList.ShowDisabled = false;
            this.xList.ShowGroup = false;
            this.xList.ShowID = false;
            this.xList.ShowMax = false;
            this.xList.ShowMin = false;
            this.xList.ShowValue = true;
            this.xList.Size = new System.Drawing.Size(240, 120);
            this.xList.TabIndex = 1;
            this.xList.View = System.Windows.Forms.View.Details;
            this.xList.ItemActivate += new System.EventHandler(this.xList_ItemActivate);
            this.xList.SelectedIndexChanged += new System.EventHandler(this.xList_SelectedIndexChanged);
            this.xList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.xList_ItemCheck);
            this.xList.ItemsChanged += new System.EventHandler(this.xList_ItemsChanged);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.xTree);
            this.Controls.Add(this.xList);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.Text = "Title - See code";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        internal void xTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            uiCommon.xTree_AfterSelect(sender, e);
        }
        internal void xList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            uiCommon.xList_SelectedIndexChanged(sender, e);
        }

        private void xList_ItemsChanged(object sender, System.EventArgs e)
        { uiCommon.xList_ItemsChanged(sender, e); }

        private void xList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // The check box is how a key is switched on or off: checking enables the item at that
            // index and unchecking disables it.
            if (e.NewValue == CheckState.Checked)
            { xList.EnableItem(e.Index); }
            else
            { xList.DisableItem(e.Index); }
        }

        public static string GetMyInitialDir(string extension)
        {
            // The extension is ignored; every caller gets the same fixed folder.
            return @"\honeywell";   
        }

        private void xList_ItemActivate(object sender, System.EventArgs e)
        { uiCommon.modifyMenuItem_Click(sender, e); }

        private bool Process_Shortcuts(char keyChar)
        {
           // Codes 3, 22, 24, 4 and 5 are the ASCII control characters typed as Ctrl+C, Ctrl+V,
           // Ctrl+X, Ctrl+D and Ctrl+E; any other key returns false so the caller leaves the event
           // unhandled.
           int key = keyChar;
            switch (key)
            {
                case 3:
                    uiCommon.copyMenuItem_Click(editMenu, null);
                    break;
                case 22:
                    uiCommon.pasteMenuItem_Click(editMenu, null);
                    break;
                case 24:
                    uiCommon.cutMenuItem_Click(editMenu, null);
                    break;
                case 4:
                    uiCommon.disableMenuItem_Click(editMenu, null);
                    break;
                case 5:
                    uiCommon.enableMenuItem_Click(editMenu, null);
                    break;
                default:
                    return false;
            }
            return true;
        }

        private void xList_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (Process_Shortcuts(e.KeyChar))
            { e.Handled = true; }
        }
        private void xTree_KeyPress(object sender, KeyPressEventArgs e)
        {
            // UICommon sees the key first, then the shared shortcuts run, so a shortcut key
            // reaches both.
            uiCommon.xTree_KeyPress(sender, e);
            if (Process_Shortcuts(e.KeyChar))
            { e.Handled = true; }
        }

        private void fileMenu_Popup(object sender, EventArgs e)
        { uiCommon.fileMenu_Popup(sender, e); }

        private void newConfigDocMenuItem_Click(object sender, System.EventArgs e)
        { uiCommon.newConfigDocMenuItem_Click(sender, e); }

        private void newRegDocMenuItem_Click(object sender, System.EventArgs e)
        { uiCommon.newRegDocMenuItem_Click(sender, e); }

        private void openMenuItem_Click(object sender, System.EventArgs e)
        { uiCommon.openMenuItem_Click(sender, e); }

        private void saveMenuItem_Click(object sender, System.EventArgs e)
        { uiCommon.saveMenuItem_Click(sender, e); }

        private void saveAsMenuItem_Click(object sender, System.EventArgs e)
        { uiCommon.saveAsMenuItem_Click(sender, e); }

        private void propertiesMenuItem_Click(object sender, System.EventArgs e)
        { uiCommon.propertiesMenuItem_Click(sender, e); }

        private void exitMenuItem_Click(object sender, System.EventArgs e)
        { uiCommon.exitMenuItem_Click(sender, e); }

        private void contextMenuxList_Popup(object sender, System.EventArgs e)
        {
            // Focus moves to the list before the shared popup runs so the menu is built for the
            // list, which a right-click may not have focused; the tree popup does not do this.
            if (!xList.Focused)
            { xList.Focus(); }
            uiCommon.ContextMenu_Popup(sender, e, xList);
        }

        private void contextMenuxTree_Popup(object sender, System.EventArgs e)
        { uiCommon.ContextMenu_Popup(sender, e, xTree); }

        private void editMenu_Popup(object sender, EventArgs e)
        { uiCommon.editMenu_Popup(sender, e); }

        private void toolsMenu_Popup(object sender, EventArgs e)
        { 
            // Launch is offered only when the tree holds a document and that document reports it
            // can run its associated program.
            if (xTree.XCD != null)
            { this.launchAppMenuItem.Enabled = xTree.XCD.CanExecute; }
            else
            { this.launchAppMenuItem.Enabled = false; }
            uiCommon.toolsMenu_Popup(sender, e); }

        private void simplifyMenuItem_Click(object sender, EventArgs e)
        { uiCommon.simplifyMenuItem_Click(sender, e); }
        private void launchAppMenuItem_Click(object sender, EventArgs e)
        {
            //Save file
            uiCommon.fileMenu_Popup(sender, e);
            bool fSaved;
            // When Save is unavailable Save As is used instead; either returns whether the file
            // was written, and a cancelled Save As stops the launch.
            if (this.saveMenuItem.Enabled)
            { fSaved = uiCommon.saveMenuItem_Click(sender, e); }
            else
            { fSaved = uiCommon.saveAsMenuItem_Click(sender, e); }

            //Then execute EXE, only when the file was written
            if (fSaved)
            { 
                xTree.XCD.ExecuteAssociatedApp(uiCommon.ConfigFileName);
                // Cleared once the program has been started on the saved file.
                uiCommon.fRemindConsume = false;
            }

        }

        private void wBootMenuItem_Click(object sender, EventArgs e)
        {
            // A reboot is offered only once the file is saved; if VerifyFileSaved returns false
            // the method stops without asking.
            if(uiCommon.VerifyFileSaved())
            { uiCommon.VerifyConsume(); }
            else
            { return; } //Bail! Bail! Bail!
            // Cancel is the default button, so pressing Enter does not reboot.
            DialogResult dr = 
                MessageBox.Show("Are you sure you want to do a WARM boot?", 
                                                      APP_TITLE, 
                                                      MessageBoxButtons.OKCancel, 
                                                      MessageBoxIcon.Question, 
                                                      MessageBoxDefaultButton.Button2);
            if (dr == DialogResult.Cancel)
            { return; }

            WarmReset();
        }

        private static void WarmReset()
        {
            // Receives the byte count from the call and is never read; no input or output buffers
            // are passed.
            int junk = 0;
            LANLETIX.PDTDevice.IOCTLDefs.KernelIoControl(0x0101003Cu, null, 0, null, 0, ref junk);
        }
        public static void ColdReset()
        {
            int junk = 0;
            // Tries one control code first; only if that call returns false does it set the
            // clean-reboot flag and fall back to WarmReset.
            if (LANLETIX.PDTDevice.IOCTLDefs.KernelIoControl(0x010125CCu, null, 0, null, 0, ref junk) == false)
            { SetCleanRebootFlag(); WarmReset(); }
        }

        private void viewMenu_Popup(object sender, EventArgs e)
        { uiCommon.viewMenu_Popup(sender, e); }

        private void showLocksMenuItem_Click(object sender, EventArgs e)
        { uiCommon.showLocksMenuItem_Click(sender, e); }

        private void aboutMenuItem_Click(object sender, System.EventArgs e)
        {
            // The About dialog gets the tree's current document, is shown modally and disposed,
            // then focus returns to the tree.
            FrmAbout frmAbout = new FrmAbout(this.xTree.XCD);
            frmAbout.ShowDialog();
            frmAbout.Dispose();
            this.xTree.Focus();
        }


    }
}
