/*
 * Central GUI controller, reached through the static Instance, that loads the import and export
 * plugins and coordinates the current configuration with the import tree and the sheets. Startup
 * copies plugin DLLs into the application base directory and then loads plugins from there; each
 * import service gets its own GuiImporter in setuphandler, and an empty configuration is created.
 * Clients are matched to a plugin when RequiredImportType or RequiredExportType equals the
 * plugin's exact runtime type. SetConfiguration replaces the loaded definition and rebuilds the
 * tree and the exporter, and SaveConfiguration validates the definition and writes it. The
 * confighaschanged flag and each sheet's dirty state together feed ConfigChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Microsoft.Office.Tools.Excel;
using NorsaVex.ImportExport.IOCore;
using System.Configuration;

namespace NorsaVex.ImportExport
{
    public sealed class MainGuiHandler
    {
        /// <summary>
        /// Single shared instance returned by Instance; its plugin lists stay empty until Startup
        /// or LoadPlugins runs.
        /// </summary>
        private static readonly MainGuiHandler localInstance = new MainGuiHandler();
        /// <summary>
        /// One GuiImporter per loaded import service, keyed by the service instance; only
        /// LoadPlugins adds entries.
        /// </summary>
        private readonly Dictionary<IImportService, GuiImporter> setuphandler = new Dictionary<IImportService, GuiImporter>();
        private readonly List<IImportService> importplugins = new List<IImportService>();
        private readonly List<IExportService> exportplugins = new List<IExportService>();
        private readonly EventLogHandler logHandler = new EventLogHandler("ImportExportConfiguration");
        private readonly PluginHandler pluginhandler = new PluginHandler();
        /// <summary>
        /// Assigned from outside through ImportTree; SetConfiguration and GetImportNode use it
        /// without a null check.
        /// </summary>
        private ImportTreeHandler importTree;
        /// <summary>
        /// The active exporter and its GUI handler are set together and cleared together by
        /// DeleteExportClient.
        /// </summary>
        private IExportService exportinstance;
        private GuiExporter exportsetuphandler;
        private ImportExportDefinition config;
        /// <summary>
        /// Client whose sheet is currently shown; ShowClient returns early when this same client is
        /// selected again.
        /// </summary>
        private ImportClient activeClient;
        private List<IImportExportPlugin> plugins;
        /// <summary>
        /// Change flag that structural edits set: creating, copying, deleting or renaming clients
        /// and changing the exporter. SetConfiguration and a completed save clear it.
        /// </summary>
        private bool confighaschanged;
        /// <summary>
        /// fullfilename, directory and configname are set together by ConfigFile; SaveConfiguration
        /// uses directory and configname to prefill its dialog.
        /// </summary>
        private string fullfilename;
        private string directory;
        private string configname;
        /// <summary>
        /// Exporter name found by the last SetConfiguration; it is sent with every
        /// OnSelectedClientChanged.
        /// </summary>
        private string expName = string.Empty;

        /// <summary>
        /// Receives the display names of the selected import and export plugins; either name may be
        /// empty.
        /// </summary>
        public delegate void SelectedClientHandler(string importPlugin, string exportPlugin);

        public event SelectedClientHandler OnSelectedClientChanged;

        public static MainGuiHandler Instance
        {
            get
            {
                return localInstance;
            }
        }

        public EventLogHandler Logger
        {
            get
            {
                return logHandler;
            }
        }

        public void Startup()
        {
            // The order matters: OrganizePlugins must copy the DLLs into the base directory before
            // LoadPlugins scans that directory.
            LogInitializer.Init();

            OrganizePlugins();

            LoadPlugins();
        }

        public string ConfigFile
        {
            set
            {
                // The path is split into folder and bare name, so cfg\plant.cxport gives cfg and
                // plant, and that name is shown in the overview.
                fullfilename = value;
                directory = Path.GetDirectoryName(fullfilename);
                configname = Path.GetFileNameWithoutExtension(fullfilename);
                Globals.Overview.ShowConfigFileName(configname);
            }
        }

        public void OrganizePlugins()
        {
            // An unset or empty PluginDirectory setting skips copying entirely; a relative value
            // is resolved against the application base directory.
            string pluginDirectory = System.Configuration.ConfigurationManager.AppSettings["PluginDirectory"];

            // check if we have a plugin directory we want to use here
            if (!String.IsNullOrEmpty(pluginDirectory))
            {
                string directory = (!Path.IsPathRooted(pluginDirectory)) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pluginDirectory) : pluginDirectory;

                // files stays null when the directory does not exist, which skips the copy loop.
                string[] files = null;
                if (directory != string.Empty && Directory.Exists(directory))
                    files = Directory.GetFiles(directory);

                if (files != null && files.Length != 0)
                {
                    logHandler.ReportDebug(string.Format("Found {0} plugin(s) in {1}", files.Length, pluginDirectory), null);

                    // walk all files and copy them into the default appdomain directory
                    foreach (string file in files)
                    {

                        string fname = Path.GetFileName(file);
                        if (fname != null)
                        {
                            fname = fname.ToLower();
                            logHandler.ReportDebug(string.Format("file is {0} ", fname), null);
                            // A failed copy is logged as a warning and the loop goes on with the
                            // next file.
                            try
                            {
                                // Only names ending in dll are copied; the target uses the
                                // lower-cased name, and an existing file is overwritten.
                                if (fname.EndsWith("dll"))
                                    File.Copy(file, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fname.ToLower()), true);
                            }
                            catch (UnauthorizedAccessException unex)
                            {
                                logHandler.ReportWarning(string.Format("Copy plugin problems: {0}", unex), unex);
                            }
                            catch (Exception ex)
                            {
                                logHandler.ReportWarning(string.Format("Copy plugin problems: {0}", ex), ex);
                            }
                        }
                    }
                }
            }
        }

        public void LoadPlugins()
        {
            // now load the plugins and add them to the treeview
            plugins = pluginhandler.LoadPlugins(AppDomain.CurrentDomain.BaseDirectory);

            // Each plugin is sorted by interface: one implementing both interfaces is registered
            // only as an import service, and one implementing neither is ignored. A failure for
            // one plugin is logged and loading continues with the rest.
            foreach (IImportExportPlugin plugin in plugins)
            {
                logHandler.ReportDebug(string.Format("Checking {0}", plugin.PluginName), null);
                try
                {
                    if (plugin is IImportService)
                    {
                        logHandler.ReportDebug(string.Format("Loading import Client {0} ", plugin.PluginName), null);
                        importplugins.Add(plugin as IImportService);
                        setuphandler.Add(plugin as IImportService, new GuiImporter(plugin as IImportService));
                    }
                    else if (plugin is IExportService)
                    {
                        logHandler.ReportDebug(string.Format("Loading export Client {0} ", plugin.PluginName), null);
                        exportplugins.Add(plugin as IExportService);
                    }
                }
                catch (Exception ex)
                {
                    logHandler.ReportError(string.Format("Failed to initiate ImportExportPlugin {0} ", plugin.PluginName), ex);
                }
            }

            // Starts with an empty definition so clients can be added before any file is loaded;
            // missing plugins are logged but do not stop loading.
            config = new ImportExportDefinition() { Importers = new List<ImportClient>() };
            
            if (ImportPlugins.Count == 0)
                logHandler.ReportError("No Import modules found, Please install at least one Import Module !", null);

            if (ExportPlugins.Count == 0)
                logHandler.ReportError("No Export modules found, Please install an Export Module !", null);
        }

        public void CreateNewClient(IImportService importer)
        {
            // The current client's sheet is removed before the new client is created, and the new
            // client becomes the active one. The flag is set even when the service returns no
            // client.
            GuiImporter setup = setuphandler[importer];
            if (setup != null)
            {
                if (activeClient != null)
                    ClearImportClient(activeClient);

                ImportClient newimport = setup.CreateNewImportGui(importer);
                if (newimport != null)
                {
                    config.Importers.Add(newimport);
                    activeClient = newimport;
                }
                confighaschanged = true;
            }
            else
            {
                logHandler.ReportError(string.Format("Failed to find needed GuiImporter {0} ", importer.GetType()), null);
            }
        }

        public ImportNode CopyClient(ImportNode node)
        {
            if (node != null && node.Client != null)
            {
                ImportClient client = node.Client;

                // The copy is written to a sheet through UpdateConfiguration, appended to the
                // definition and returned as a new tree node. The result is null when the node has
                // no client or the service returns no copy.
                IImportService importer = GetImportService(client);
                GuiImporter setup = setuphandler[importer];

                if (importer != null)
                {
                    ImportClient newclient = importer.Copy(client);
                    if (newclient != null && setup != null)
                    {
                        setup.UpdateConfiguration(newclient);
                        config.Importers.Add(newclient);
                        confighaschanged = true;
                        return importer.GetClientHierachi(newclient);
                    }
                }
            }
            return null;
        }

        public void ShowClient(ImportNode node)
        {
            if (node != null && node.Client != null)
            {
                // if we have selected the same there is no update needed
                if (activeClient == node.Client) return;

                // The sheet of the client shown before is removed before the selected client's
                // sheet is built.
                if (activeClient != null) ClearImportClient(activeClient);

                ImportClient client = node.Client;

                activeClient = client;

                IImportService importer = GetImportService(client);

                GuiImporter setup = setuphandler[importer];

                if (importer != null)
                {
                    setup.UpdateConfiguration(client);
                }

                string importName = string.Empty;
                // Looks up the display name of the plugin whose exact type the client requires; it
                // stays empty when no plugin matches.
                foreach (IImportService icheck in ImportPlugins)
                {
                    if (client.RequiredImportType == icheck.GetType())
                    {
                        importName = icheck.ToString();
                        break;
                    }
                }

                // set plugin information
                if (OnSelectedClientChanged != null)
                {
                    // Listeners get this import name together with the exporter name remembered
                    // from the last SetConfiguration.
                    OnSelectedClientChanged(importName, expName);
                }
            }
        }

        public void CopyFilter(ImportNode node)
        {
            if (node != null && node.Client != null)
            {
                ImportClient client = node.Client;

                IImportService importer = GetImportService(client);
                if (importer != null)
                {
                    importer.CopyFilter(node);
                }
            }
        }

        public void CreateNewExportClient(int index)
        {
            // Any previous exporter is cleaned up first; then the plugin at the zero-based index
            // gets a new GuiExporter.
            DeleteExportClient();
            if (ExportPlugins.Count > index)
            {
                exportinstance = ExportPlugins[index];
                exportsetuphandler = new GuiExporter(exportinstance);
            }
            // When index is past the last exporter, DeleteExportClient has cleared the handler,
            // so no exporter is created.
            if (ExportSetupHandler != null)
            {
                ExportClient newexport = ExportSetupHandler.CreateNewExportGui(ExportPlugins[index]);
                if (newexport != null)
                    config.Exporter = newexport;
                // The flag is set even when the GUI returns no client, and in that case the
                // existing config.Exporter is kept.
                confighaschanged = true;
            }
        }

        public void DeleteClient(ImportNode client)
        {
            if (client != null && client.Client != null)
            {
                DeleteImportClient(client.Client);
                confighaschanged = true;
            }
        }

        /// <summary>
        /// Always marks the configuration changed, even when there was nothing to delete.
        /// SetConfiguration resets the flag afterwards. No exporter is active afterwards.
        /// </summary>
        public void DeleteExportClient()
        {
            if (exportinstance != null)
                exportinstance.Cleanup();

            if (exportsetuphandler != null)
                exportsetuphandler.RemoveExportClient();
            exportinstance = null;
            exportsetuphandler = null;
            confighaschanged = true;
        }

        public void DeleteImportClient(ImportClient client)
        {
            // Asks the plugin to clean up the client, deletes the client's sheet, removes the
            // client from the definition and clears activeClient if it was the active one. The
            // removal from the definition also happens when no plugin matches, which is then
            // logged as an error.
            IImportService importer = GetImportService(client);
            GuiImporter setup = null;
            if (importer != null)
            {
                importer.Cleanup(client);
                setup = setuphandler[importer];
                if (setup != null)
                    setup.RemoveImportClient(client);
            }

            // remove the client object
            if (config != null)
                config.Importers.Remove(client);
            if (activeClient == client)
                activeClient = null;

            if (importer == null || setup == null)
            {
                logHandler.ReportError(string.Format("Failed to find needed plugin for {0} ", client.Name), new Exception());
            }
        }

        public void ClearImportClient(ImportClient client)
        {
            // Unlike DeleteImportClient, only the sheet is removed here: the client stays in the
            // definition and the plugin is not asked to clean up.
            if (client != null)
            {
                IImportService importer = GetImportService(client);
                GuiImporter setup = null;
                if (importer != null)
                {
                    // we don't remove any settings anymore
                    setup = setuphandler[importer];
                    if (setup != null) setup.RemoveImportClient(client);
                }

                if (importer == null || setup == null)
                {
                    logHandler.ReportError(string.Format("Failed to find needed plugin for {0} ", client.Name), new Exception());
                }
            }
        }

        public void ClearExportClient(ExportClient client)
        {
            if (client != null)
            {
                // The removed sheet does not depend on the client: it is always the one behind the
                // current export handler. The client only has to match a loaded exporter.
                IExportService exporter = GetExportService(client);
                GuiExporter setup = null;
                if (exporter != null)
                {
                    setup = ExportSetupHandler;
                    if (setup != null)
                        setup.RemoveExportClient();
                }

                if (exporter == null || setup == null)
                {
                    logHandler.ReportError(string.Format("Failed to find needed plugin for {0} ", client.Name), new Exception());
                }
            }
        }

        public List<MenuItem> TopNodeMenuItems(TreeNode topnode)
        {
            List<MenuItem> menues = new List<MenuItem>();
            // Collects the menu entries that each import plugin offers for the top node, passing
            // null for the client. plugins must already be set by LoadPlugins.
            foreach (IImportExportPlugin plugin in plugins)
                if (plugin is IImportService)
                    menues.AddRange((plugin as IImportService).ContextMenu(null));
            return menues;
        }

        public List<MenuItem> ContextMenuItems(ImportNode clientnode)
        {
            List<MenuItem> menues = new List<MenuItem>();
            ImportClient client = clientnode.Client;
            if (client != null)
            {
                IImportService importer = GetImportService(client);
                if (importer != null)
                    menues.AddRange(importer.ContextMenu(clientnode));
            }
            return menues;
        }

        public ImportNode RenameClient(ImportNode node, string newName)
        {
            // check if there is a name so that form won't be empty
            if (string.IsNullOrEmpty(newName))
                return null; // Original Name Path is required

            if (node.Text.Contains("/"))
                return null; // don't change the path again

            ImportClient client = node.Client;
            if (client != null)
            {
                IImportService importer = GetImportService(client);
                // The GuiImporter's Rename decides whether the name change goes through; only then
                // is the flag set and the plugin asked for the renamed node.
                GuiImporter setup = SetupHandler[importer];

                if (setup.Rename(client, newName))
                {
                    confighaschanged = true;
                    return importer.OnClientRename(client, newName);
                }
            }
            return null;
        }

        public bool CanEdit(ImportNode node)
        {
            // Only direct children of the tree's first root node can be edited; root nodes and
            // deeper nodes cannot.
            if (node.Parent == node.TreeView.Nodes[0])
                return true;
            else
                return false;
        }

        public void UpdateSheets()
        {
            // Rewrites the active client's sheet and the exporter's sheet from the current
            // objects; PreValidate calls this after a validation that finds no problems.
            if (activeClient != null)
            {
                IImportService importer = GetImportService(activeClient);

                if (importer != null)
                {
                    GuiImporter setup = setuphandler[importer];
                    if (setup != null)
                    {
                        setup.UpdateConfiguration(activeClient);
                    }
                }
            }
            
            if (config != null)
            {
                if (config.Exporter != null)
                    if (ExportSetupHandler != null)
                       ExportSetupHandler.UpdateConfiguration(config.Exporter);
            }

        }

        public void UpdateSingleSheet(ImportNode node)
        {
            if (node != null && node.Client != null)
            {
                ImportClient client = node.Client;

                IImportService importer = GetImportService(client);
                
                if (importer != null)
                {
                    //deletes all tags from sheet not from client, prob. very expensive
                    ClearImportClient(client);
                    
                    //printout tags again
                    GuiImporter setup = setuphandler[importer];
                    if (setup != null)
                    {
                        setup.UpdateConfiguration(client);
                    }
                }
            }
        }

        private IImportService GetImportService(ImportClient client)
        {
            IImportService importer = null;
            // Scans every import plugin and keeps the last one whose exact runtime type equals the
            // required type; a subclass of that type does not match, and null means no plugin was
            // found.
            foreach (IImportService import in ImportPlugins)
            {
                Type type = import.GetType();
                if (client.RequiredImportType == type)
                    importer = import;
            }
            return importer;
        }

        private IExportService GetExportService(ExportClient client)
        {
            IExportService exporter = null;
            // Uses the same exact-type match as GetImportService, applied to the exporters.
            foreach (IExportService export in ExportPlugins)
            {
                Type type = export.GetType();
                if (client.RequiredExportType == type)
                    exporter = export;
            }
            return exporter;
        }

        public void PreValidate()
        {
            List<string> list;
            // Import errors are reported first; export errors are checked only when all imports
            // pass, and their list starts with the exporter's name. A clean result shows a message
            // and refreshes the sheets.
            if (!Validate(out list, config.Importers))
            {
                ShowErrors error = new ShowErrors();
                error.ShowList(list);
                error.Show();
                config.Validated = false;

            }
            else if (ExportSetupHandler != null && !ExportSetupHandler.Validate())
            {
                ShowErrors error = new ShowErrors();
                list.Add(config.Exporter.Name + ": ");
                list.AddRange(ExportSetupHandler.GetErrorList());
                error.ShowList(list);
                error.Show();
                config.Validated = false;
            }
            else
                config.Validated = true;

            if (config.Validated)
            {
                MessageBox.Show("The Validation did not detect any problems");
                UpdateSheets();
            }
        }

        //Intitiates validation process
        public bool Validate(out List<string> list, List<ImportClient> clients)
        {
            list = new List<string>();
            // Every loaded import service validates the whole client list, not only its own
            // clients, and all messages are combined; the result is true when none are reported.
            foreach (IImportService import in setuphandler.Keys)
                list.AddRange(import.Validate(clients));
            return list.Count == 0;
        }

        /// <summary>
        /// Returns true when the explicit flag is set or any import or export sheet reports edited
        /// values. With either plugin list empty, sheet edits are not checked; with no exporter
        /// handler, only the import sheets are.
        /// </summary>
        public bool ConfigChanged()
        {
            if (confighaschanged)
                return true;
            else if (ImportPlugins.Count == 0 || ExportPlugins.Count == 0)
                return false;
            else if (ImportPlugins.Select(importer => SetupHandler[importer]).Any(setup => setup.ConfigurationChanged()))
            {
                return true;
            }
            else if (ExportSetupHandler != null && ExportSetupHandler.ConfigurationChanged())
                return true;

            else
                return false;
        }

        public void PrintAllSheets()
        {
            // Prints only the active client's sheet, passing the client's tag count through
            // GuiImporter.Print.
            if (activeClient != null)
            {
                IImportService importer = GetImportService(activeClient);
                if (importer != null)
                {
                    GuiImporter setup = setuphandler[importer];
                    if (setup != null)
                        setup.Print(activeClient);
                }
            }
        }

        public void SetConfiguration(ImportExportDefinition clientsetup)
        {
            // When a definition is already loaded, the tree is emptied and the clients are deleted
            // one at a time. Index 0 is used because each DeleteImportClient removes that client
            // from config.Importers, so the list shrinks until the loop ends.
            if (config != null)
            {
                // first delete all nodes in the tree
                importTree.ClearNodes();

                // delete all sheets and clear the plugin list
                while (config.Importers.Count > 0)
                    DeleteImportClient(config.Importers[0]);
            }

            // From here on, config and clientsetup refer to the same object.
            config = clientsetup;

            // delete the old export client
            DeleteExportClient();


            string importName = string.Empty;
            expName = string.Empty;

            // read export client and set it up in the Gui Application
            foreach (IExportService exporter in ExportPlugins)
                if (clientsetup.Exporter != null && clientsetup.Exporter.RequiredExportType == exporter.GetType())
                {
                    expName = exporter.ToString();
                    exportinstance = exporter;
                    exportsetuphandler = new GuiExporter(exportinstance);
                    if (ExportSetupHandler != null)
                    {
                        ExportSetupHandler.CreateNewExportGui(exporter);
                        if (config.Exporter != null)
                            ExportSetupHandler.PutConfiguration(config.Exporter);
                    }
                }

            // read the excel settings and the import plugins to create the needed excel sheet for the plugin and the excel settings
            foreach (ImportClient client in clientsetup.Importers)
            {
                // The first import plugin of the required type is initialized with the whole
                // definition once per matching client, so a plugin with three clients is
                // initialized three times. CreateNode only adds the tree node and builds no sheet.
                foreach (IImportService import in ImportPlugins)
                {
                    Type type = import.GetType();
                    if (client.RequiredImportType == type)
                    {
                        import.Initialize(clientsetup, false);
                        GuiImporter setup = SetupHandler[import];
                        setup.CreateNode(client);
                        // importName keeps the plugin name of the last client that matched, and
                        // that name is what listeners receive.
                        importName = import.ToString();
                        break;
                    }
                }
            }

            // Tells the overview which exporter index is active so its selection matches the
            // loaded file; it shows none when the file has no exporter.
            Globals.Overview.InitafterConfigLoad(-1);
            for (int k = 0; k < ExportPlugins.Count; k++)
            {
                if (exportinstance == ExportPlugins[k])
                    Globals.Overview.InitafterConfigLoad(k);
            }
            // The loaded definition counts as unchanged, even though the deletions and exporter
            // setup above set the flag.
            confighaschanged = false;

            // set plugin information
            if (OnSelectedClientChanged != null)
            {
                OnSelectedClientChanged(importName, expName);
            }

        }

        public void SaveConfiguration()
        {
            if (config != null)
            {
                // Adds up the tag counts of all clients, treating null Tags as zero, so clients
                // with 3, null and 2 tags give 5. A total of zero stops the save before
                // validation.
                int tags = config.Importers.Sum(importer => importer.Tags != null ? importer.Tags.Length : 0);
                if (tags == 0)
                {
                    MessageBox.Show("No Tags to export");
                    return;
                }

                // The definition is assumed valid until a check below fails; a failure only asks
                // whether to save anyway.
                config.Validated = true;

                List<string> list;
                if (!Validate(out list, config.Importers))
                {
                    ShowErrors error = new ShowErrors();
                    error.ShowList(list);
                    error.Show();
                    config.Validated = false;
                }
                else if (ExportSetupHandler != null && !ExportSetupHandler.Validate())
                {
                    ShowErrors error = new ShowErrors();
                    list.Add(config.Exporter.Name + ": ");
                    list.AddRange(ExportSetupHandler.GetErrorList());
                    error.ShowList(list);
                    error.Show();
                    config.Validated = false;
                }

                if (!config.Validated)
                {
                    if (MessageBox.Show("Validation failed - save anyhow ?", "", MessageBoxButtons.OKCancel) != DialogResult.OK)
                        return;
                }

                // The dialog starts in the user's documents folder with a placeholder name; once a
                // file has been loaded or saved, its folder and name replace both.
                var d = new SaveFileDialog
                    {
                        Filter = "Compass Export Setup files (*.cxport)|*.cxport",
                        AddExtension = true,
                        FileName = "undefined.cxport",
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        OverwritePrompt = true
                    };

                if (!string.IsNullOrEmpty(directory))
                    d.InitialDirectory = directory;

                if (!string.IsNullOrEmpty(directory))
                    d.FileName = configname + ".cxport";

                if (d.ShowDialog() != DialogResult.OK)
                    return;

                // A non-empty ConfigVersion setting is stamped on the definition; otherwise the
                // existing VersionId is kept.
                var configVersion = Appreader.GetApplicationValue("ConfigVersion");
                if (!string.IsNullOrEmpty(configVersion))
                    config.VersionId = configVersion;

                var wholefilename = d.FileName;
                // The chosen path is recorded through ConfigFile before the write, which also
                // updates the name shown in the overview.
                ConfigFile = wholefilename;

                try
                {
                    ClientSetup.SaveBinaryDocument(config, wholefilename);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("The configuration could not be saved: " + ex.Message);
                    return;
                }

                // Dirty markers are reset only after the file is written, so a failed write returns
                // before the state is cleared.
                if (ExportSetupHandler != null)
                {
                    ExportSetupHandler.ClearDirty();
                    if (config.Exporter != null)
                        ExportSetupHandler.PutConfiguration(config.Exporter);
                }

                foreach (GuiImporter setup in SetupHandler.Values)
                {
                    setup.ClearDirty();
                }

                confighaschanged = false;
            }
        }

        public TreeNode GetImportNode(string fullstring)
        {
            // Looks the node up by its full string through the tree handler, so ImportTree must be
            // set.
            return ImportTree.GetImportNode(fullstring);
        }

        public GuiExporter ExportSetupHandler
        {
            get
            {
                return exportsetuphandler;
            }
        }

        public Dictionary<IImportService, GuiImporter> SetupHandler
        {
            get
            {
                // Returns the live dictionary, not a copy, so callers see and share the same
                // entries.
                return setuphandler;
            }
        }

        public ImportTreeHandler ImportTree
        {
            get
            {
                return importTree;
            }
            set
            {
                importTree = value;
            }
        }

        public List<IImportService> ImportPlugins
        {
            get
            {
                return importplugins;
            }
        }

        public List<IExportService> ExportPlugins
        {
            get
            {
                return exportplugins;
            }
        }
    }
}
