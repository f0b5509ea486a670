/*
 * A dialog for editing one XML configuration node: its name and description, and for keys also its
 * value and registry type. The constructor reads the node, picks a mode (section, key or registry
 * key) and chooses how the value is edited: a free text box, a list combo, or a numeric range
 * control. Layout moves and clearing of encrypted values wait for the first show or focus and run
 * only once. Closing with Return or the window runs Save, which can cancel the close. Escape or
 * Cancel sets fCanceled and closes without validating. Save leaves its results in the public text
 * boxes and fields.
 */
using System;
using System.Windows.Forms;
using XmlConfigControls;
using Microsoft.WindowsCE.Forms;
using System.Xml;
using LANLETIX.Network;

namespace EZConfig_Editor
{
    public class FrmEdit : Form
    {
        public Label lblName;
        public Label lblValue;
        public Label lblValueType;
        private Button btnCancel;
        /// <summary>
        /// Set by the Cancel button or Escape; when true, closing skips Save.
        /// </summary>
        public bool fCanceled;
        public TextBox txtDesc;
        public TextBox txtValue;
        public ComboBox cbValueType;
        public TextBox txtName;
        public ComboBox cbValue;
        private NumericUpDown udValue;
        public Label lblDesc;
        private XmlElement xNode;
        private HotKeys hotKeys;
        /// <summary>
        /// For encrypted nodes the stored value is never displayed, and an empty result asks for
        /// confirmation.
        /// </summary>
        private bool fEncrypted;
        private DlgMode mode;

        private long minVal;
        private long maxVal;
        private bool fMin;
        /// <summary>
        /// Set for any non-empty min or max string, even if that string fails to parse.
        /// </summary>
        private bool fMax;
        /// <summary>
        /// Guards the one-time setup in FrmEdit_GotFocus, which is wired to both Shown and
        /// GotFocus.
        /// </summary>
        private bool fOnce;
        /// <summary>
        /// Set only after the user changes an encrypted node's range control, so the untouched "0"
        /// placeholder is never saved as a value.
        /// </summary>
        private bool fRangeEdited;

        private MainMenu mainMenu1;

        public FrmEdit(XmlElement xNode, bool fAdmin)
        {
            InitializeComponent();

            hotKeys = new HotKeys();
            // Return and Escape stay registered until the dialog actually closes.
            hotKeys.HotKeyPressed += new HotKeys.HotKeyPressedHandler(hotKeys_HotKeyPressed);
            hotKeys.Register(Keys.Return);
            hotKeys.Register(Keys.Escape);

            cbValue.Visible = false;
            udValue.Visible = false;

            // The full int range is the starting point so any stored value fits until SetMin or
            // SetMax narrows it.
            udValue.Minimum = int.MinValue;
            udValue.Maximum = int.MaxValue;

            this.xNode = xNode;

            txtName.Text = XmlConfigurationDocument.XmlConfigNode.GetNodeName(xNode);
            txtDesc.Text = XmlConfigurationDocument.XmlConfigNode.GetNodeDescription(xNode);

            // A non-admin cannot change the name or description of a node that is not renamable.
            if (!fAdmin && !XmlConfigurationDocument.XmlConfigNode.IsNodeRenamable(xNode))
            {
                txtName.ReadOnly = true;
                txtDesc.ReadOnly = true;
            }

            if (XmlConfigurationDocument.XmlConfigNode.IsSectionNode(xNode) || XmlConfigurationDocument.XmlConfigNode.IsRootNode(xNode))
            {
                mode = DlgMode.Section;
                Text = "Edit Section";
                txtValue.Visible = false;
                lblValue.Visible = false;
                // With the designer positions (txtValue at 91, txtDesc at 159), h is 68, so the
                // description moves up to 91 and grows from 72 to 140.
                int h = txtDesc.Top - txtValue.Top;
                txtDesc.Height += h;
                txtDesc.Top = txtValue.Top;
            }
            else
            {
                // The value must be set first, because SetMin, SetMax and SetValuesList copy
                // txtValue.Text into the control they show. The list is applied last, so a node
                // with both a range and a list gets the list, since SetValuesList hides the range
                // control.
                txtValue.Text = XmlConfigurationDocument.XmlConfigNode.GetKeyValue(xNode);
                SetMin(XmlConfigurationDocument.XmlConfigNode.GetNodeMin(xNode));
                SetMax(XmlConfigurationDocument.XmlConfigNode.GetNodeMax(xNode));
                fEncrypted = XmlConfigurationDocument.XmlConfigNode.IsNodeEncrypted(xNode);
                SetValuesList(XmlConfigurationDocument.XmlConfigNode.GetNodeList(xNode));

                if (!fAdmin && !XmlConfigurationDocument.XmlConfigNode.IsNodeRenamable(xNode))
                {
                    // Only the text box becomes read-only here; the list and range controls are
                    // not locked.
                    cbValueType.Enabled = false;
                    if (XmlConfigurationDocument.XmlConfigNode.IsNodeReadOnly(xNode))
                    {
                        txtValue.ReadOnly = true;
                    }
                }

                if (XmlConfigurationDocument.XmlConfigNode.IsNodeRegEntry(xNode))
                {
                    mode = DlgMode.RegKey;
                    Text = "Edit Registry Key";
                    cbValueType.Items.Clear();
                    cbValueType.DropDownStyle = ComboBoxStyle.DropDownList;
                    cbValueType.Items.Add(XmlConfigurationDocument.XmlConfigRegValueTypes.REG_BINARY);
                    cbValueType.Items.Add(XmlConfigurationDocument.XmlConfigRegValueTypes.REG_SZ);
                    cbValueType.Items.Add(XmlConfigurationDocument.XmlConfigRegValueTypes.REG_DWORD);
                    // Index 0 is selected as a default before the stored type is selected.
                    cbValueType.SelectedIndex = 0;
                    cbValueType.SelectedItem = XmlConfigurationDocument.XmlConfigNode.GetKeyRegType(xNode);
                }
                else
                {
                    mode = DlgMode.Key;
                    Text = "Edit Key";
                }
            }

        }

        /// <summary>
        /// Called once from the first-show handler, after the constructor and encrypted handling
        /// have settled which value control is visible.
        /// </summary>
        private void AdjustControls()
        {
            if (mode != DlgMode.RegKey)
            {
                lblValueType.Visible = false;
                cbValueType.Visible = false;
                // With the designer positions this is 72 - 43 = 29. Every control below the type
                // row except Cancel moves up by 29, and the description grows by 29.
                int h = lblValue.Top - lblValueType.Top;
                foreach (Control c in Controls)
                {
                    if (c.Top > lblValueType.Top && c != btnCancel)
                    {
                        c.Top -= h;
                    }
                }
                txtDesc.Height += h;
            }

            // When the list or range control replaces the text box, the description is pulled up
            // to 5 pixels under that control and grows by the same amount. A section shows
            // neither, so only its description label moves up, to the hidden value label's place.
            if (mode == DlgMode.Section)
            {
                lblDesc.Top = lblValue.Top;
            }
            else if (!txtValue.Visible)
            {
                int h;
                if (udValue.Visible)
                {
                    // Key with a range control, after the shift above: lblDesc.Top is 111 and
                    // udValue.Bottom is 40 + 22 = 62, so h = 111 - 62 - 5 = 44.
                    h = lblDesc.Top - udValue.Bottom - 5;
                }
                else
                {
                    h = lblDesc.Top - cbValue.Bottom - 5;
                }
                lblDesc.Top -= h;
                txtDesc.Top -= h;
                txtDesc.Height += h;
            }

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The positions here are the base that the constructor and AdjustControls shift using
        /// differences between controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.lblValue = new System.Windows.Forms.Label();
            this.lblValueType = new System.Windows.Forms.Label();
            this.lblDesc = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtDesc = new System.Windows.Forms.TextBox();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.cbValueType = new System.Windows.Forms.ComboBox();
            this.txtName = new System.Windows.Forms.TextBox();
            this.cbValue = new System.Windows.Forms.ComboBox();
            this.udValue = new System.Windows.Forms.NumericUpDown();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(14, 11);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(48, 20);
            this.lblName.Text = "Name:";
            // 
            // lblValue
            // 
            this.lblValue.Location = new System.Drawing.Point(14, 72);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(187, 20);
            this.lblValue.Text = "Value:";
            // 
            // lblValueType
            // 
            this.lblValueType.Location = new System.Drawing.Point(14, 43);
            this.lblValueType.Name = "lblValueType";
            this.lblValueType.Size = new System.Drawing.Size(48, 20);
            this.lblValueType.Text = "Type:";
            // 
            // lblDesc
            // 
            this.lblDesc.Location = new System.Drawing.Point(14, 140);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(91, 20);
            this.lblDesc.Text = "Description:";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(161, 237);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(70, 21);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // txtDesc
            // 
            this.txtDesc.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.txtDesc.ForeColor = System.Drawing.SystemColors.InfoText;
            this.txtDesc.Location = new System.Drawing.Point(14, 159);
            this.txtDesc.Multiline = true;
            this.txtDesc.Name = "txtDesc";
            this.txtDesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDesc.Size = new System.Drawing.Size(217, 72);
            this.txtDesc.TabIndex = 5;
            // 
            // txtValue
            // 
            this.txtValue.Location = new System.Drawing.Point(14, 91);
            this.txtValue.Multiline = true;
            this.txtValue.Name = "txtValue";
            this.txtValue.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtValue.Size = new System.Drawing.Size(217, 42);
            this.txtValue.TabIndex = 4;
            // 
            // cbValueType
            // 
            this.cbValueType.Location = new System.Drawing.Point(63, 41);
            this.cbValueType.Name = "cbValueType";
            this.cbValueType.Size = new System.Drawing.Size(168, 22);
            this.cbValueType.TabIndex = 3;
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(63, 8);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(168, 21);
            this.txtName.TabIndex = 2;
            // 
            // cbValue
            // 
            this.cbValue.Location = new System.Drawing.Point(14, 91);
            this.cbValue.Name = "cbValue";
            this.cbValue.Size = new System.Drawing.Size(217, 22);
            this.cbValue.TabIndex = 1;
            // 
            // udValue
            // 
            this.udValue.Location = new System.Drawing.Point(63, 69);
            this.udValue.Name = "udValue";
            this.udValue.Size = new System.Drawing.Size(168, 22);
            this.udValue.TabIndex = 0;
            // 
            // FrmEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.udValue);
            this.Controls.Add(this.cbValue);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.cbValueType);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.txtDesc);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.lblValueType);
            this.Controls.Add(this.lblDesc);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "FrmEdit";
            this.Text = "Title - See code";
            this.GotFocus += new System.EventHandler(this.FrmEdit_GotFocus);
            this.Shown += new System.EventHandler(this.FrmEdit_GotFocus);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmEdit_Closing);
            this.ResumeLayout(false);

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Set before Close so FrmEdit_Closing skips validation.
            fCanceled = true;
            Close();
        }

        /// <summary>
        /// Returns false to keep the dialog open, after showing the error and focusing the field at
        /// fault.
        /// </summary>
        private bool Save()
        {

            if (!XmlConfigurationDocument.XmlConfigNode.IsNodeRegEntry(xNode))
            {
                // Registry entry names are kept exactly as typed, including surrounding spaces.
                txtName.Text = txtName.Text.Trim();
            }

            string res;

            bool f;
            if (mode == DlgMode.Section)
            {
                f = XmlConfigurationDocument.XmlConfigNode.ValidateSectionName(xNode, txtName.Text, out res);
            }
            else
            {
                f = XmlConfigurationDocument.XmlConfigNode.ValidateKeyName(xNode, txtName.Text, out res);
            }

            if (!f)
            {
                MessageBox.Show(res, "Name error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                txtName.Focus();
                return false;
            }

            // The list or range value is copied into txtValue, so a single validation path covers
            // all three value controls.
            if (cbValue.Visible)
            {
                txtValue.Text = (string)cbValue.SelectedValue;
            }

            // An encrypted node whose range control was left untouched keeps txtValue empty, which
            // then triggers the clear prompt below.
            if (udValue.Visible && (!fEncrypted || fRangeEdited))
            {
                txtValue.Text = udValue.Text;
            }

            if (mode != DlgMode.Section)
            {
                if (!XmlConfigurationDocument.XmlConfigNode.ValidateKeyValue(xNode, txtValue.Text, out res))
                {
                    MessageBox.Show(res, "Value error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    txtValue.Focus();
                    return false;
                }
                if (fEncrypted && txtValue.Text == "")
                {
                    // The default button is No, so a careless confirm does not wipe the encrypted
                    // value.
                    if (MessageBox.Show("Do you want to clear the encrypted key value?",
                                        "Value Edition",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        txtValue.Focus();
                        return false;
                    }
                }
            }


            // Reverses the "\r\n" conversion made for display on first show.
            txtDesc.Text = txtDesc.Text.Replace("\r\n", "\n");

            return true;
        }

        /// <summary>
        /// An empty string means no lower bound. Any other string switches to the range control
        /// even if it fails to parse, leaving Minimum at int.MinValue.
        /// </summary>
        private void SetMin(string min)
        {
            fMin = false;
            if (min != "")
            {
                fMin = true;
                try
                {
                    udValue.Visible = true;
                    minVal = XmlConfigurationDocument.XmlConfigNode.StringToLong(min);
                    udValue.Minimum = Convert.ToDecimal(minVal);
                }
                catch (Exception)
                {
                }
                txtValue.Visible = false;
                cbValue.Visible = false;
                // Depends on txtValue.Text already holding the node's value.
                udValue.Text = txtValue.Text;
            }
        }

        /// <summary>
        /// Same rules as SetMin, applied to the upper bound.
        /// </summary>
        private void SetMax(string max)
        {
            fMax = false;
            if (max != "")
            {
                fMax = true;
                try
                {
                    udValue.Visible = true;
                    maxVal = XmlConfigurationDocument.XmlConfigNode.StringToLong(max);
                    udValue.Maximum = Convert.ToDecimal(maxVal);
                }
                catch (Exception)
                {
                }
                txtValue.Visible = false;
                cbValue.Visible = false;
                udValue.Text = txtValue.Text;
            }
        }

        private void SetValuesList(string[] list)
        {
            // An empty list leaves whichever value control was chosen before unchanged.
            if (list.GetLength(0) == 0)
            {
                return;
            }
            cbValue.Visible = true;
            txtValue.Visible = false;
            udValue.Visible = false;

            cbValue.Items.Clear();
            foreach (string l in list)
            {
                cbValue.Items.Add(l);
            }

            ComboItem.FormatCombo(cbValue, txtValue.Text);

        }

        private void FrmEdit_GotFocus(object sender, EventArgs e)
        {
            // Runs when the dialog is first shown, and again on GotFocus whenever it is
            // reactivated; the flag keeps the one-time setup from clearing values or shifting
            // controls twice.
            if (!fOnce)
            {
                fOnce = true;
                // Focus goes to the name for sections and unnamed nodes, otherwise to whichever
                // value control is visible.
                if (mode == DlgMode.Section)
                {
                    txtName.Focus();
                }
                else if (txtName.Text == "")
                {
                    txtName.Focus();
                }
                else if (txtValue.Visible)
                {
                    txtValue.Focus();
                }
                else if (cbValue.Visible)
                {
                    cbValue.Focus();
                }
                else
                {
                    udValue.Focus();
                }

                // The stored encrypted value is never shown; the fields start empty and the range
                // control at 0, which is taken as a value only once the user changes it.
                if (fEncrypted)
                {
                    lblValue.Text += " [Encrypted]";
                    txtValue.Text = "";
                    cbValue.Text = "";
                    udValue.Text = "0";
                    // Subscribed after the "0" is set, so the programmatic reset does not count as
                    // an edit.
                    udValue.TextChanged += new EventHandler(udValue_TextChanged);
                }

                txtDesc.Text = txtDesc.Text.Replace("\n", "\r\n");

                // Runs last so it sees the final visibility of the value controls.
                AdjustControls();
            }
        }

        /// <summary>
        /// Attached only for encrypted nodes.
        /// </summary>
        private void udValue_TextChanged(object sender, EventArgs e)
        {
            fRangeEdited = true;
        }

        private void FrmEdit_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!fCanceled)
            {
                if (!Save())
                {
                    // A failed save keeps the dialog open and the hot keys registered.
                    e.Cancel = true;
                    return;
                }
            }
            hotKeys.UnRegisterAll();
        }

        private void hotKeys_HotKeyPressed(int id)
        {
            if (id == (int)Keys.Return)
            {
                // Goes through Closing, so Save validates before the dialog closes.
                Close();
            }
            if (id == (int)Keys.Escape)
            {
                btnCancel_Click(null, null);
            }
        }

        /// <summary>
        /// Section also covers the root node; RegKey adds the registry type selector.
        /// </summary>
        private enum DlgMode
        {
            Section,
            Key,
            RegKey
        }
    }
}
