/*
 * Shows two text boxes and OK/Cancel in a fixed dialog. After it closes, the caller reads CVMName
 * and DatabaseName, which are trimmed: spaces around the input are dropped, and input made only of
 * blanks gives an empty string. The host text is not checked against any format here.
 */
using System;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.CompassDb
{
    /// <summary>
    /// Asks for the CVM (host or host:port) and the database of a new Compass database client.
    /// </summary>
    public class CompassDialog : Form
    {
        private readonly TextBox cvm = new TextBox { Name = "cvm", Left = 100, Top = 12, Width = 180 };
        private readonly TextBox database = new TextBox { Name = "database", Left = 100, Top = 40, Width = 180 };

        public CompassDialog()
        {
            Text = "Compass database";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(300, 110);
            // Enter and Escape work through AcceptButton and CancelButton, and each button closes
            // the modal dialog with its own result.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 124, Top = 74 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 205, Top = 74 };
            Controls.AddRange(new Control[] { new Label { Text = "CVM", Left = 12, Top = 15 }, cvm,
                new Label { Text = "Database", Left = 12, Top = 43 }, database, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string CVMName { get { return cvm.Text.Trim(); } }

        public string DatabaseName { get { return database.Text.Trim(); } }
    }
}
