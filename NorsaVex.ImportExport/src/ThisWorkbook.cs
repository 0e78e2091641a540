/*
 * Startup brings up the main GUI handler before the Overview sheet builds its controls.
 */
using System;
using System.Windows.Forms;

namespace NorsaVex.ImportExport
{
    public partial class ThisWorkbook
    {
        private void ThisWorkbook_Startup(object sender, System.EventArgs e)
        {
            MainGuiHandler.Instance.Startup();
            Globals.Overview.CreateControls();
        }

        private void ThisWorkbook_Shutdown(object sender, System.EventArgs e)
        {
            // The prompt appears only when the configuration changed; answering No closes without
            // saving.
            if (MainGuiHandler.Instance.ConfigChanged()
                && MessageBox.Show("The configuration has unsaved changes - save it ?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                MainGuiHandler.Instance.SaveConfiguration();
        }
    }
}
