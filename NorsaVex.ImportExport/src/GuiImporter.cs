/*
 * Keeps one ImportSheetHandler per ImportClient for a single import service and drives those
 * sheets from the GUI. UpdateConfiguration, PutConfiguration and Filter share one routine: look up
 * or create the client's sheet, creating tags only the first time, then open it, detach the change
 * handler, write values and tags, close it and reattach the handler. Because the handler is
 * detached during these writes, only later user edits reach HandlerValueChanged, which rebuilds
 * the sheet through UpdateConfiguration. Validation, dirty tracking and removal all work over the
 * keys and values of the same table.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport
{
    public class GuiImporter
    {
        /// <summary>
        /// Import service this instance serves; every sheet created here receives this same
        /// service, and validation is delegated to it.
        /// </summary>
        private readonly IImportService importer;
        /// <summary>
        /// Maps each client to its sheet using the client's Equals and GetHashCode, so a client
        /// equal to an existing key reuses that key's sheet.
        /// </summary>
        private readonly Dictionary<ImportClient, ImportSheetHandler> importTable = new Dictionary<ImportClient, ImportSheetHandler>();
        /// <summary>
        /// Holds the client most recently returned by CreateNewImportGui; each call overwrites it.
        /// </summary>
        private ImportClient clientObject;

        public GuiImporter(IImportService importerinstance)
        {
            importer = importerinstance;
        }

        public List<String> GetErrorList()
        {
            // Only clients that currently have a sheet are passed for validation; a client that
            // was never shown on a sheet is not checked here.
            return importer.Validate(new List<ImportClient>(importTable.Keys));
        }

        public bool Validate()
        {
            // True only when the service reports no errors for the clients in the table; with an
            // empty table, the result depends on what the service returns for an empty list.
            if (importer.Validate(new List<ImportClient>(importTable.Keys)).Count == 0)
                return true;
            else
                return false;
        }

        public void ClearDirty()
        {
            foreach (ImportSheetHandler handler in importTable.Values)
            {
                handler.ClearDirty();
            }
        }
        public bool Rename(ImportClient client, string newName)
        {
            // Only a client that already has a sheet is forwarded to that sheet's Rename.
            if (importTable.ContainsKey(client))
            {
                ImportSheetHandler handler = importTable[client];
                if (handler != null)
                    if (handler.Rename(newName))
                        return true;
            }
            return true;
        }

        public void Print(ImportClient client)
        {
            if (importTable.ContainsKey(client))
            {
                ImportSheetHandler handler = importTable[client];
                if (handler != null)
                {
                    // The sheet is given the client's tag count; a client with null Tags is not
                    // printed.
                    if (client.Tags != null)
                        handler.PrintSheet(client.Tags.Length);
                }
            }
        }

        public void UpdateConfiguration(ImportClient client)
        {
            ImportSheetHandler sheet;
            // The first call for a client builds its sheet and tags; later calls reuse the sheet
            // and call DisableChange on it before it is rewritten.
            if (!importTable.ContainsKey(client))
            {
                sheet = new ImportSheetHandler(importer, client);
                importTable.Add(client, sheet);
                sheet.CreateTags();
            }
            else
            {
                sheet = importTable[client];
                sheet.DisableChange();
            }

            int tagIndex = 0;

            sheet.OpenSheet();
            // Detaching before the writes keeps them from raising ValueChanged and re-entering
            // this method through HandlerValueChanged; removing a handler that is not attached
            // does nothing, so this also works on the first call.
            sheet.ValueChanged -= HandlerValueChanged;
            sheet.SetObjectValues();
            if (client.Tags != null)
            {
                // The client's tags are passed back through UpdateTags before the tag area is
                // cleared and rewritten.
                client.UpdateTags(client.Tags);

                sheet.ClearTagArea();
                // Tag rows are written only when IncludeTagsOnSheet is No; tagIndex numbers them
                // from 0 in array order, so three tags land at indexes 0, 1 and 2.
                if (client.IncludeTagsOnSheet == YesNoType.No)
                {
                    foreach (MeasurementTag tag in client.Tags)
                        sheet.SetTagValue(tag, tagIndex++);
                }
            }
            sheet.CloseSheet();

            // Because of the earlier -=, repeated calls never attach the handler twice.
            sheet.ValueChanged += HandlerValueChanged;

            sheet.SelctSheet();
        }

        private void HandlerValueChanged(IIoClient client)
        {
            // The client is cast with as, so a sender that is not an ImportClient arrives as null.
            UpdateConfiguration(client as ImportClient);
        }

        public void CreateNode(ImportClient client)
        {
            TreeNode node = importer.GetClientHierachi(client);
            if (node != null)
            {
                MainGuiHandler.Instance.ImportTree.AddInTree(node);
            }
        }

        public void PutConfiguration(ImportClient client)
        {
            // Follows the same sheet routine as UpdateConfiguration, but first selects the
            // overview and adds the client's node to the tree. It does nothing when the service
            // returns no node, does not clear the tag area and does not select the sheet at the
            // end.
            Globals.Overview.Select(true);
            TreeNode node = importer.GetClientHierachi(client);
            if (node != null)
            {
                MainGuiHandler.Instance.ImportTree.AddInTree(node);

                //create the new excel sheet and the required objects for this client and import-plugin
                ImportSheetHandler sheet;
                if (!importTable.ContainsKey(client))
                {
                    sheet = new ImportSheetHandler(importer, client);
                    importTable.Add(client, sheet);
                    sheet.CreateTags();
                }
                else
                {
                    sheet = importTable[client];
                    sheet.DisableChange();
                }

                int tagIndex = 0;

                sheet.OpenSheet();
                sheet.ValueChanged -= HandlerValueChanged;
                sheet.SetObjectValues();
                if (client.Tags != null)
                    if (client.IncludeTagsOnSheet == YesNoType.No)
                    {
                        foreach (MeasurementTag tag in client.Tags)
                            sheet.SetTagValue(tag, tagIndex++);
                    }
                sheet.CloseSheet();

                sheet.ValueChanged += HandlerValueChanged;
            }
        }

        public bool ConfigurationChanged()
        {
            // Returns true as soon as one sheet reports edited object values; an empty table gives
            // false.
            foreach (ImportClient client in importTable.Keys)
                if (importTable[client].ObjectValuesChanged())
                    return true;
            return false;
        }

        public void Filter(ImportNode client)
        {
            // The service maps the node to the client whose filter settings are shown; a null
            // result leaves every sheet untouched.
            ImportClient importClient = importer.GetFilterSettings(client);

            if (importClient != null)
            {
                ImportSheetHandler sheet;
                if (!importTable.ContainsKey(importClient))
                {
                    sheet = new ImportSheetHandler(importer, importClient);
                    importTable.Add(importClient, sheet);
                    sheet.CreateTags();
                }
                else
                {
                    sheet = importTable[importClient];
                    sheet.DisableChange();
                }

                int tagIndex = 0;

                // Unlike UpdateConfiguration, SetObjectValues is not called here, so only the tag
                // rows are written.
                sheet.OpenSheet();
                sheet.ValueChanged -= HandlerValueChanged;
                if (importClient.Tags != null)
                    if (importClient.IncludeTagsOnSheet == YesNoType.No)
                    {
                        foreach (MeasurementTag tag in importClient.Tags)
                            sheet.SetTagValue(tag, tagIndex++);
                    }
                sheet.CloseSheet();
                sheet.ValueChanged += HandlerValueChanged;

            }
        }

        public ImportClient CreateNewImportGui(IImportService parent)
        {
            // The new client is stored in clientObject and returned whether or not it has a name.
            clientObject = parent.CreateNewInstance();
            if (clientObject != null)
            {
                if (string.IsNullOrEmpty(clientObject.Name))
                {
                    // no need to create a hierachi 
                    return clientObject;
                }
                else
                {
                    // The wait cursor covers the hierarchy lookup and the insertion into the tree.
                    Cursor.Current = Cursors.WaitCursor;

                    ImportNode node = importer.GetClientHierachi(clientObject);
                    MainGuiHandler.Instance.ImportTree.AddInTree(node);

                    // we don't create a new sheet by default anymore -> user has to select the "create" sheet button

                    Cursor.Current = Cursors.Default;
                }
            }
            return clientObject;
        }

        public void RemoveImportClient(ImportClient toremove)
        {
            // The sheet is deleted and the entry dropped, so a later UpdateConfiguration for the
            // same client builds a new sheet and recreates its tags.
            if (importTable.ContainsKey(toremove))
            {
                ImportSheetHandler sheet = importTable[toremove];
                if (sheet != null)
                    sheet.DeleteSheet();
                importTable.Remove(toremove);
            }
        }
    }
}
