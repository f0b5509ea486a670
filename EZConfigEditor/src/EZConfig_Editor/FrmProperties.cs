/*
 * Lets the user edit a config document's associated application: its path, its arguments and a
 * wait flag, kept as reserved keys on an XmlConfigDoc. The constructor loads the stored values,
 * registers Enter and Escape as hot keys and calls UpdateUI, which derives which controls are
 * enabled and may fill default arguments. Closing the form saves through Save unless fCanceled was
 * set by Cancel or Escape, and then releases the hot keys. For registry documents the path box is
 * read-only, and the Execute box switches the path between a fixed value and empty.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using XmlConfigControls;
using XmlConfigurationDocument;

namespace EZConfig_Editor
{
	public class FrmProperties : System.Windows.Forms.Form
	{
		private XmlConfigurationDocument.XmlConfigDoc xcd;
		private HotKeys hotKeys;
		private string configFileName;
		private bool fRemote;
		/// <summary>
		/// Public so the caller can read it after the form closes, to tell a cancel from a save.
		/// </summary>
		public bool fCanceled = false;
		public System.Windows.Forms.Label lblArgs;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.CheckBox chkWait;
		private System.Windows.Forms.CheckBox chkExecute;
		public System.Windows.Forms.TextBox txtArgs;
		public System.Windows.Forms.TextBox txtPath;
		public System.Windows.Forms.Label lblPath;

		public FrmProperties(XmlConfigurationDocument.XmlConfigDoc xcd, string configFileName, bool fRemote)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.xcd = xcd;
			this.configFileName = configFileName;
			this.fRemote = fRemote;

			// The single-argument Register uses the key code as the hot key id, which is what
			// hotKeys_HotKeyPressed compares against.
			hotKeys = new HotKeys();
			hotKeys.HotKeyPressed += new HotKeys.HotKeyPressedHandler(hotKeys_HotKeyPressed);
			hotKeys.Register(System.Windows.Forms.Keys.Enter);
			hotKeys.Register(System.Windows.Forms.Keys.Escape);

			this.txtPath.Text = xcd.GetReservedAppRun();
			this.txtArgs.Text = xcd.GetReservedAppRunArgs();
			this.chkWait.Checked = xcd.GetReservedAppRunWait();

			// Registry documents get their path only through the Execute box. For other documents
			// Execute stays disabled, and UpdateUI keeps its check in step with the path.
			if (xcd.IsRegistryDoc)
			{
				this.txtPath.Enabled = false;
                this.chkExecute.Checked = txtPath.Text != "";
			}
			else
			{
				chkExecute.Enabled = false;
			}

			UpdateUI();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lblPath = new System.Windows.Forms.Label();
            this.lblArgs = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.txtArgs = new System.Windows.Forms.TextBox();
            this.chkExecute = new System.Windows.Forms.CheckBox();
            this.chkWait = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPath
            // 
            this.lblPath.Location = new System.Drawing.Point(7, 29);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(45, 20);
            this.lblPath.Text = "Path:";
            // 
            // lblArgs
            // 
            this.lblArgs.Location = new System.Drawing.Point(7, 82);
            this.lblArgs.Name = "lblArgs";
            this.lblArgs.Size = new System.Drawing.Size(46, 20);
            this.lblArgs.Text = "Args:";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.txtPath);
            this.panel1.Controls.Add(this.txtArgs);
            this.panel1.Controls.Add(this.chkExecute);
            this.panel1.Controls.Add(this.chkWait);
            this.panel1.Controls.Add(this.lblArgs);
            this.panel1.Controls.Add(this.lblPath);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Location = new System.Drawing.Point(3, 9);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(230, 171);
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(12, 49);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(207, 21);
            this.txtPath.TabIndex = 0;
            this.txtPath.TextChanged += new System.EventHandler(this.txtPath_TextChanged);
            // 
            // txtArgs
            // 
            this.txtArgs.Location = new System.Drawing.Point(11, 103);
            this.txtArgs.Name = "txtArgs";
            this.txtArgs.Size = new System.Drawing.Size(210, 21);
            this.txtArgs.TabIndex = 1;
            // 
            // chkExecute
            // 
            this.chkExecute.Location = new System.Drawing.Point(8, 145);
            this.chkExecute.Name = "chkExecute";
            this.chkExecute.Size = new System.Drawing.Size(74, 20);
            this.chkExecute.TabIndex = 2;
            this.chkExecute.Text = "Execute";
            this.chkExecute.Click += new System.EventHandler(this.chkExecute_CheckedChanged);
            // 
            // chkWait
            // 
            this.chkWait.Location = new System.Drawing.Point(98, 145);
            this.chkWait.Name = "chkWait";
            this.chkWait.Size = new System.Drawing.Size(127, 20);
            this.chkWait.TabIndex = 3;
            this.chkWait.Text = "Wait Until Finished";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 10.01739F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(7, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(198, 20);
            this.label3.Text = "Associated Application:";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(163, 217);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(70, 21);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FrmProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "FrmProperties";
            this.Text = "Doc Properties";
            this.GotFocus += new System.EventHandler(this.FrmProperties_GotFocus);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmProperties_Closing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion

		private void FrmProperties_GotFocus(object sender, System.EventArgs e)
		{
			if (txtPath.Enabled)
				txtPath.Focus();
			else
				chkExecute.Focus();
		}

		private void UpdateUI()
		{
			// Default arguments are written only while the Args box is disabled. This happens when
			// the path goes from empty to non-empty, so arguments that were loaded or typed
			// earlier are not overwritten. A registry document's path box is disabled, so Args and
			// Wait stay disabled there.
			if (this.txtPath.Enabled && this.txtPath.Text.Trim() != "" && !this.txtArgs.Enabled)
			{
				this.txtArgs.Text = "/exm \"" + UICommon.CreateDefaultRemotePath(xcd, configFileName, fRemote) + "\"";
			}
			this.txtArgs.Enabled = this.txtPath.Enabled && this.txtPath.Text.Trim() != "";
			this.chkWait.Enabled = this.txtArgs.Enabled;
    		if (!this.chkExecute.Enabled)
    			this.chkExecute.Checked = this.txtPath.Text.Trim() != "";
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			fCanceled = true;
			Close();
		}

		private bool Save()
		{
			// The trimmed text is written back to the boxes, so a path of only spaces counts as
			// empty and removes the keys. A disabled Wait box is saved as false.
			txtPath.Text = txtPath.Text.Trim();
			txtArgs.Text = txtArgs.Text.Trim();
            if (txtPath.Text == "")
                xcd.RemoveReservedAppRunKeys();
            else
                xcd.SetReservedAppRunKeys(txtPath.Text, txtArgs.Text, this.chkWait.Checked && this.chkWait.Enabled);
            return true;
		}

        private void txtPath_TextChanged(object sender, System.EventArgs e)
        {
            UpdateUI();
		}

		/// <summary>
		/// Wired to Click rather than CheckedChanged. Checking the box sets the path to "EZConfig",
		/// and unchecking it clears the path.
		/// </summary>
		private void chkExecute_CheckedChanged(object sender, System.EventArgs e)
		{
            if (xcd.IsRegistryDoc)
            {
                if (this.chkExecute.Checked)
                    this.txtPath.Text = "EZConfig";
                else
                    this.txtPath.Text = "";
            }

			UpdateUI();
		}

		/// <summary>
		/// Enter calls Close without setting fCanceled, so it saves. Escape and Cancel set the flag
		/// first, so nothing is saved.
		/// </summary>
		private void FrmProperties_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!this.fCanceled && !Save())
			{
				e.Cancel = true;
			}
			else
			{
				hotKeys.UnRegisterAll();
			}
		}

		private void hotKeys_HotKeyPressed(int id)
		{
			if (id == (int)Keys.Enter)
				Close();
			if (id == (int)Keys.Escape)
				btnCancel_Click(null, null);
		}
	}
}
