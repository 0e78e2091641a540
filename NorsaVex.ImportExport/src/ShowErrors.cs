/*
 * A resizable window listing validation messages, one per row.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorsaVex.ImportExport
{
    /// <summary>
    /// Lists the problems that a validation found.
    /// </summary>
    public class ShowErrors : Form
    {
        /// <summary>
        /// The horizontal scrollbar lets long messages be read in full.
        /// </summary>
        private readonly ListBox errors = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };

        public ShowErrors()
        {
            Text = "Validation Errors";
            Width = 600;
            Height = 300;
            Controls.Add(errors);
        }

        public void ShowList(List<string> list)
        {
            // Clearing first means a reused window shows only the latest list.
            errors.Items.Clear();
            foreach (string line in list) errors.Items.Add(line);
        }

    }
}
