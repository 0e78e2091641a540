/*
 * Builds the first sheet's controls and wires them to the shared MainGuiHandler instance. The two
 * drop-downs are filled from MainGuiHandler's plugin lists only when CreateControls runs, so
 * plugins added later do not appear. User actions on the buttons and the exporter list call into
 * MainGuiHandler. ShowConfigFileName, InitafterConfigLoad and the selected-client event feed state
 * back into the labels and the exporter choice.
 */
using System;
using System.Windows.Forms;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport
{
    /// <summary>
    /// The first sheet: the tree of import clients, the choice of import plugin for a new client,
    /// the choice of exporter, the configuration's name and the plugins of the selected client.
    /// </summary>
    public partial class Overview
    {
        private readonly ThreeStateTreeView tree = new ThreeStateTreeView();
        private readonly ComboBox importChoice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox exportChoice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Keeps the "undefined" text until ShowConfigFileName replaces it.
        /// </summary>
        private readonly Label configName = new Label { Text = "Configuration: undefined" };
        private readonly Label selectedClient = new Label();

        /// <summary>
        /// Called once the plugins are loaded: places the controls and hands the tree to
        /// ImportTreeHandler.
        /// </summary>
        public void CreateControls()
        {
            tree.CheckBoxes = true;
            tree.Nodes.Add("Import Clients");
            // The handler receives this same tree instance after its root node has been added, so
            // it works on the displayed tree.
            MainGuiHandler.Instance.ImportTree = new ImportTreeHandler(tree);
            MainGuiHandler.Instance.OnSelectedClientChanged += ShowSelectedClient;

            foreach (IImportService importer in MainGuiHandler.Instance.ImportPlugins) importChoice.Items.Add(importer);
            foreach (IExportService exporter in MainGuiHandler.Instance.ExportPlugins) exportChoice.Items.Add(exporter);
            // SelectionChangeCommitted fires only when the user picks an item, not when
            // SelectedIndex is set in code. A user choice of the second exporter calls
            // CreateNewExportClient(1).
            exportChoice.SelectionChangeCommitted += (sender, e) => MainGuiHandler.Instance.CreateNewExportClient(exportChoice.SelectedIndex);

            var newClient = new Button { Text = "New Import Client" };
            newClient.Click += (sender, e) =>
            {
                // DropDownList style allows only listed plugins or no selection, so a click with
                // nothing chosen creates nothing.
                if (importChoice.SelectedItem != null) MainGuiHandler.Instance.CreateNewClient((IImportService)importChoice.SelectedItem);
            };
            var print = new Button { Text = "Print Client Sheets" };
            print.Click += (sender, e) => MainGuiHandler.Instance.PrintAllSheets();

            Controls.AddControl(configName, 10, 10, 300, 20, "configName");
            Controls.AddControl(new Label { Text = "Import plugin" }, 10, 40, 300, 20, "importLabel");
            Controls.AddControl(importChoice, 10, 60, 300, 24, "importChoice");
            Controls.AddControl(newClient, 10, 90, 145, 26, "newClient");
            Controls.AddControl(print, 165, 90, 145, 26, "print");
            Controls.AddControl(new Label { Text = "Exporter" }, 10, 125, 300, 20, "exportLabel");
            Controls.AddControl(exportChoice, 10, 145, 300, 24, "exportChoice");
            Controls.AddControl(selectedClient, 10, 180, 300, 40, "selectedClient");
            Controls.AddControl(tree, 10, 225, 300, 400, "importTree");
        }

        public void ShowConfigFileName(string name)
        {
            configName.Text = "Configuration: " + name;
        }

        /// <summary>
        /// Shows the loaded configuration's exporter without creating a new one.
        /// </summary>
        public void InitafterConfigLoad(int exporterIndex)
        {
            // Because this is a programmatic change, the committed-selection handler does not fire
            // and no export client is created. An index of -1 clears the choice; an index past the
            // list throws.
            exportChoice.SelectedIndex = exporterIndex;
        }

        private void ShowSelectedClient(string importPlugin, string exportPlugin)
        {
            selectedClient.Text = "Import: " + importPlugin + Environment.NewLine + "Export: " + exportPlugin;
        }
    }
}
