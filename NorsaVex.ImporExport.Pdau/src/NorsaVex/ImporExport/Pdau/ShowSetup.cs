/*
 * Builds a small tool window with a header label and five caption/value label pairs. The caller
 * sets all the text through string properties, and nothing is edited by the user. values[0] to
 * values[4] run from top to bottom as danger high, alert high, reference, alert low and danger
 * low, matching the names array, and each property is tied to one of those indexes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorsaVex.ImporExport.Pdau
{
    /// <summary>
    /// Shows the limits of one tag's measurement: danger and alert high, reference, alert and
    /// danger low.
    /// </summary>
    public class ShowSetup : Form
    {
        private readonly Label measHeader = new Label { Location = new Point(10, 10), AutoSize = true };
        private readonly Label[] values = new Label[5];

        public ShowSetup()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(300, 200);
            Controls.Add(measHeader);
            var names = new[] { "Danger high", "Alert high", "Reference", "Alert low", "Danger low" };
            // Row i sits at y = 40 + 30i, so the fifth row (Danger low) is at y = 160, inside the
            // 200-pixel-high client area.
            for (var i = 0; i < values.Length; i++)
            {
                Controls.Add(new Label { Text = names[i], Location = new Point(10, 40 + i * 30), AutoSize = true });
                values[i] = new Label { Location = new Point(120, 40 + i * 30), AutoSize = true };
                Controls.Add(values[i]);
            }
        }

        /// <summary>
        /// FormHeader is the window title, through the form's Text property.
        /// </summary>
        public string FormHeader
        {
            get { return Text; }
            set { Text = value; }
        }

        public string MeasHeader
        {
            get { return measHeader.Text; }
            set { measHeader.Text = value; }
        }

        public string DangerH
        {
            get { return values[0].Text; }
            set { values[0].Text = value; }
        }

        public string AlertH
        {
            get { return values[1].Text; }
            set { values[1].Text = value; }
        }

        public string Reference
        {
            get { return values[2].Text; }
            set { values[2].Text = value; }
        }

        public string AlertL
        {
            get { return values[3].Text; }
            set { values[3].Text = value; }
        }

        public string DangerL
        {
            get { return values[4].Text; }
            set { values[4].Text = value; }
        }
    }
}
