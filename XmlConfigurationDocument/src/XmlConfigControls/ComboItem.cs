using System;
using System.Collections;
using System.Windows.Forms;

namespace XmlConfigControls
{
    /// <summary>
    /// Item shown in combo box editors. Used internally by XmlKeyListView
    /// </summary>
    public class ComboItem
    {
        // Text shown in the combo
        string displayText;
        // Value behind the shown text
        string value;

        public ComboItem(string displayText, string value)
        {
            this.displayText = displayText;
            this.value = value;
        }

        public string DisplayText
        {
            get
            {
                return displayText;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
        }

        public override string ToString()
        {
            return displayText;
        }

        /// <summary>
        /// Turns plain "text=value" strings into ComboItem entries bound through DataSource.
        /// "Low=1" shows Low and carries the value 1, and "Low" alone uses Low for both. Only the
        /// first two '=' parts are used. Nothing happens for an empty combo or one whose items are
        /// already not strings.
        /// </summary>
        public static void FormatCombo(ComboBox combo,  string defValue)
        {
            if (combo.Items.Count == 0)
            {
                return;
            }
                        
            // Do nothing if don't have strings or ComboItem already inside
            if (combo.Items[0].GetType().Name != "String" )
            {
                return;
            }

            ArrayList valueList = new ArrayList();
            // First create list and change items
            foreach(string item in combo.Items)
            {
                string[] split = item.Split(new Char[] {'='});
                valueList.Add(new ComboItem(split[0], 
                    (split.GetLength(0) == 1 ? split[0] : split[1])));
            }
            combo.Items.Clear();
            combo.DataSource = valueList;
            combo.DisplayMember = "DisplayText";
            combo.ValueMember = "Value";

            // Text is set after binding, so the entry whose display text matches defValue
            // becomes selected.
            combo.Text = defValue;
        }


    }




}
