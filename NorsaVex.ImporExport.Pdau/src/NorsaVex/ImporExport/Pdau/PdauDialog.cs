/*
 * Fills a drop-down with the given setup objects, each shown by its ToString text, and preselects
 * the first one. Text boxes ask for the name (prefilled with "VDAU"), the server and the database.
 * With an empty setup list OK stays disabled, so the dialog can only be cancelled or closed, and
 * PdauType then returns null. After the dialog closes, PdauType turns the selected setup into a
 * PdauMeasurementSetup that holds only strings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LORVOTRO.XDAU.XMLSetup;

namespace NorsaVex.ImporExport.Pdau
{
    /// <summary>
    /// Asks for a new VDAU client: the object model from the setup files found, the client name
    /// and the Compass server (CVM) and database.
    /// </summary>
    public class PdauDialog : Form
    {
        private readonly ComboBox model = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox name = new TextBox { Text = "VDAU" };
        private readonly TextBox cvm = new TextBox();
        private readonly TextBox database = new TextBox();

        public PdauDialog(List<DDAUSetup> setups)
        {
            Text = "New VDAU client";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(330, 190);
            foreach (var setup in setups) model.Items.Add(setup);
            if (model.Items.Count > 0) model.SelectedIndex = 0;
            var row = 0;
            foreach (var field in new Control[] { model, name, cvm, database })
            {
                // Row r puts its field at y = 10 + 30r, so the last row (Database) lands at y =
                // 100, above the buttons at 150.
                Controls.Add(new Label { Text = new[] { "Object model", "Name", "CVM", "Database" }[row], Location = new Point(10, 13 + row * 30), AutoSize = true });
                field.SetBounds(110, 10 + row * 30, 210, 21);
                Controls.Add(field);
                row++;
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(160, 150) };
            // The button is disabled when there is nothing to choose, so an OK result always comes
            // with a selected model.
            ok.Enabled = model.Items.Count > 0;
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(245, 150) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string PdauName
        {
            get { return name.Text; }
        }

        public string Cvm
        {
            get { return cvm.Text; }
        }

        public string Database
        {
            get { return database.Text; }
        }

        /// <summary>
        /// The chosen model with its id and date in the text form the unit's status page gives.
        /// </summary>
        public PdauMeasurementSetup PdauType
        {
            get
            {
                // The as-cast yields null when nothing is selected, and the getter returns null in
                // that case rather than throwing.
                var setup = model.SelectedItem as DDAUSetup;
                if (setup == null) return null;
                // The id and date are turned into text with ToString, so a caller comparing them
                // against text from the unit depends on that format.
                return new PdauMeasurementSetup
                {
                    ObjectName = setup.ObjectModelName.Value,
                    ObjectId = setup.ObjectModelID.Value.ToString(),
                    ObjectDate = setup.ModifyDate.Value.ToString()
                };
            }
        }
    }
}
