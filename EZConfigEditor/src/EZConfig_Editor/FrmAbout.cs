/*
 * Builds the About window: three labels show the title from FrmMain, the assembly version, and the
 * format version of the given document, or the format this editor writes when no document is open.
 */
using System.Windows.Forms;

using XmlConfigurationDocument;

namespace EZConfig_Editor
{
	/// <summary>
	/// Shows the program's title and version, and the format version of the open document.
	/// </summary>
	public class FrmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblDocVersion;

		public FrmAbout(XmlConfigDoc xcd)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.lblTitle.Text = FrmMain.APP_TITLE;
			this.lblVersion.Text = "Version " + typeof(FrmAbout).Assembly.GetName().Version.ToString();
			// With no document open, the format this editor writes is shown.
			this.lblDocVersion.Text = "Document format " + (xcd != null ? xcd.Version : XmlConfigDoc.EXMVERSION);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblDocVersion = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(10, 20);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(220, 20);
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(10, 50);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(220, 20);
			// 
			// lblDocVersion
			// 
			this.lblDocVersion.Location = new System.Drawing.Point(10, 75);
			this.lblDocVersion.Name = "lblDocVersion";
			this.lblDocVersion.Size = new System.Drawing.Size(220, 20);
			// 
			// FrmAbout
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblDocVersion);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FrmAbout";
			this.Text = "About";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
