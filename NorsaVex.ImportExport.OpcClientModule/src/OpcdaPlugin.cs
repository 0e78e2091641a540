/*
 * Implements an OPC DA import plugin: it creates and copies OpcDaClient settings through dialogs,
 * builds and caches tree nodes for each client and its tags, and offers context-menu actions to
 * browse a server, edit node filters and move tags to and from .csv files. Tree nodes live in one
 * dictionary keyed by OPCIdKey, where a client's root uses the client name and a tag node uses
 * "client/tag". A list of reserved names keeps client names and tag keys unique, and renaming,
 * copying and cleanup update both structures together. ContextMenu must run before its menu
 * handlers, because it stores the clicked node they act on. Initialize with startServer set
 * creates an OPCHandler per matching client and forwards its events through this plugin's events,
 * and Stop and Cleanup unhook and clean those handlers up.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using log4net;

using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.CompassDb.Setup;
using NorsaVex.ImportExport.IOCore;
using OPCDA.NET;

namespace NorsaVex.ImportExport.OpcClientModule
{
    /// <summary>
    /// All IImport Plugins consists of IImportPlugin and the IImportService. These interfaces handles all communication
    /// to and from the import plugins
    /// </summary>
    public class OpcdaPlugin : IImportExportPlugin, IImportService
    {
        #region Construction

        public OpcdaPlugin()
        {
        }


        /// <summary>
        /// Event handler for changed data items
        /// </summary>
        public event DataHandler DataChangedCallback;

        /// <summary>
        /// Event handler for changed alarm states
        /// </summary>
        public event AlarmStateHandler AlarmStateChangedCallback;

        /// <summary>
        /// Event handler for connection state
        /// </summary>
        public event ConnectEventHandler ConnectionChanged;

        /// <summary>
        /// Raised by ServerObjectChangedCallBack when a running OPCHandler reports changed data
        /// objects.
        /// </summary>
        public event DatoObjectHandler ObjectChangedCallback;


        #endregion

        #region private Variables

        /// <summary>
        /// Running handlers per client; filled only by Initialize with startServer set, and emptied
        /// by Stop.
        /// </summary>
        private readonly Dictionary<ImportClient, OPCHandler> instances = new Dictionary<ImportClient, OPCHandler>();

        /// <summary>
        /// Every tree node built so far, keyed by OPCIdKey: the client name for a root node and
        /// "client/tag" or "client/itemId" for tag and browsed nodes. GetClientHierachi returns the
        /// cached root from here, so a root is built once per client name.
        /// </summary>
        private readonly Dictionary<string, OPCTreeNode> nodevalues = new Dictionary<string, OPCTreeNode>();
        /// <summary>
        /// Names already taken by clients and by tag keys; GetUniqueName and GetUniqueOpcName add
        /// "_n" suffixes against it, and Cleanup and OnClientRename remove entries from it.
        /// </summary>
        private readonly List<string> names = new List<string>();
        private readonly List<string> treenodeNames = new List<string>();
        /// <summary>
        /// The node the last context menu was built for; every menu click handler reads it, so it
        /// is only meaningful after ContextMenu has run.
        /// </summary>
        private OPCTreeNode contextNode;
        /// <summary>
        /// Set by Initialize to the definition it was given.
        /// </summary>
        private ImportExportDefinition config;

        /// <summary>
        /// Has the same signature as InsertNodeInfilter, which EditfilterClick hands to NodeFilter
        /// to add typed tags to the tree.
        /// </summary>
        public delegate OPCTreeNode AddNodeDelegate(string newTag);

        #endregion


        /// <summary>
        /// Used by ImportCsvClick to log tags whose node names the backend does not know.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(OpcdaPlugin));


        #region IImportPlugin members

        /// <summary>
        /// Called when the plugin is loaded
        /// </summary>
        public void OnLoad()
        {
        }

        /// <summary>
        /// Called when the plugin is unloaded
        /// </summary>
        public void OnUnLoad()
        {
        }

        /// <summary>
        /// Property is shown in treeview and log
        /// </summary>
        public string PluginName
        {
            // PluginName and PluginType both return the full class name, so the two values are
            // equal.
            get { return typeof(OpcdaPlugin).FullName; }
        }

        /// <summary>
        /// Plugin type name
        /// </summary>
        public string PluginType
        {
            get { return typeof(OpcdaPlugin).FullName; }
        }




        /// <summary>
        /// Should return null for importer plugins
        /// </summary>
        public IPluginHost PluginHost
        {
            get { return null; } //Not used
            set { }
        }

        #endregion

        #region IImportService

        /// <summary>
        /// Retruns the client object from a instantiated plugin
        /// </summary>
        /// <returns></returns>
        public ImportClient GetClentObject()
        {
            // Returns a client with its default settings and no dialog; unlike CreateNewInstance,
            // its name is not reserved in names.
            return new OpcDaClient();
        }


        /// <summary>
        /// Creates a new import client of this import client type, in addition to instansiation this method will allow
        /// you to do prompting of settings according to the importclient, such as Server address, timouts and so on..
        /// </summary>
        /// <returns></returns>
        public ImportClient CreateNewInstance()
        {
            // Stays null unless the user confirms the dialog, so Cancel makes the method return
            // null.
            OpcDaClient newClient = null;
            var dialogue = new OPCDialog();
            var discardDialog = false;
            var supportedInterfaceVersion = ConfigurationManager.AppSettings["SupportedInterfaceVersion"];
            // Only OK and Cancel end the loop; any other dialog result shows the dialog again.
            while (!discardDialog)
            {
                dialogue.ShowDialog();
                switch (dialogue.DialogResult)
                {
                    case DialogResult.OK:
                        // The server name becomes the client name, suffixed if taken: a second
                        // client for server "S" becomes "S_1". UpdateRate starts at 1 and the
                        // client receives data by OPC callback.
                        newClient =
                            new OpcDaClient
                                {
                                    Name = GetUniqueName(dialogue.OpcServer),
                                    KeepAliveTag = string.Empty,
                                    UpdateRate = 1,
                                    OPCServer = dialogue.OpcServer,
                                    ServerPC = dialogue.OpcHost,
                                    Input = InputType.OPCCallbackRequest,
                                    RemoteHostName = dialogue.CVM,
                                    RemoteDatabaseName = dialogue.Database
                                };

                        // GetUniqueName does not record its result, so the name is reserved here
                        // to keep the next new client from getting it too.
                        names.Add(newClient.Name);

                        discardDialog = true;

                        break;

                    case DialogResult.Cancel:
                        discardDialog = true;

                        break;
                }
            }

            dialogue.Close();

            // discardDialog is true once the loop exits, so this returns newClient, which is null
            // after Cancel.
            return discardDialog ? newClient : null;
        }

        /// <summary>
        /// Same as GetUniqueName, but it also records the result in names. Example: with "T" and
        /// "T_1" taken, it returns "T_2" and adds "T_2". Tag nodes pass their key "client/tag", so
        /// only a repeat within the same client gets a suffix.
        /// </summary>
        private string GetUniqueOpcName(string name)
        {
            // c counts the suffix; it stays 0 when the plain name is free.
            int c = 0;
            if (this.names.Contains(name))
            {
                c++;
                while (this.names.Contains(name + "_" + c))
                    c++;
            }

            if (c == 0)
            {
                names.Add(name);
                return name;
            }

            names.Add(name + "_" + c);
            return name + "_" + c;
        }

        /// <summary>
        /// Finds the first free name without reserving it: with "T" and "T_1" in names it returns
        /// "T_2", and with "T" free it returns "T". Callers that want the name kept must add it to
        /// names.
        /// </summary>
        private string GetUniqueName(string name)
        {
            int c = 0;
            if (names.Contains(name))
            {
                c++;
                while (names.Contains(name + "_" + c))
                    c++;
            }

            return c > 0 ? name + "_" + c : name;
        }

        /// <summary>
        /// Builds a new client with the source's settings under a unique name, reserves that name,
        /// and moves the filter keys from the source's name to the copy's name.
        /// </summary>
        public ImportClient Copy(ImportClient client)
        {
            var instance = client as OpcDaClient;
            var copy = new OpcDaClient
            {
                KeepAliveTag = string.Empty,
                OPCServer = instance.OPCServer,
                ServerPC = instance.ServerPC,
                DeadBand = instance.DeadBand,
                Name = GetUniqueName(instance.Name),
                AlarmNode = instance.AlarmNode,
                UpdateRate = instance.UpdateRate,
                Input = instance.Input,
                NodeFilter = instance.NodeFilter,
                FilterKey = instance.FilterKey,
                IncludeTagsOnSheet = instance.IncludeTagsOnSheet,
                RemoteHostName = instance.RemoteHostName,
                RemoteDatabaseName = instance.RemoteDatabaseName
            };
            // Tags are cloned so that edits to the copy's tags do not reach the source client's
            // tags; a client without tags gives a copy without tags.
            if (instance.Tags != null)
                copy.Tags = instance.Tags.Select(tag => tag.Clone() as OPCMeasurementTag).ToArray();
            // Reserved at once so that a second copy of the same source gets the next suffix.
            this.names.Add(copy.Name);

            // FilterKey and each NodeFilter key begin with the owning client's name, so they are
            // passed through ImportClient.Rekey with the source and copy names, the same way
            // OnClientRename moves a client's keys.
            copy.FilterKey = ImportClient.Rekey(copy.FilterKey, instance.Name, copy.Name);


            copy.NodeFilter = copy.NodeFilter.Select(key => ImportClient.Rekey(key, instance.Name, copy.Name)).ToList();

            return copy;
        }

        /// <summary>
        /// Reopens the filter dialog for the node's client, pre-selected with the client's current
        /// NodeFilter, and on OK stores the new selection and tags through Showfilter.
        /// </summary>
        public void CopyFilter(ImportNode node)  // copy from filter in the treenodes ...
        {
            if (node != null)
            {
                var instance = node.Client as OpcDaClient;
                // The filter is reopened from the node stored under the client's FilterKey. If no
                // node is stored under that key, nothing is shown.
                node = nodevalues.ContainsKey(instance.FilterKey) ? nodevalues[instance.FilterKey] : null;
                if (node == null)
                    return;
                var nodeFilter = new NodeFilter(node.FilterKey);
                PutFilterSettings(instance, nodeFilter, node);
                Showfilter(instance, nodeFilter, node);
            }
        }
        /// <summary>
        /// Shows the node filter for the client of the given node
        /// Returns an importclient with the selected nodes and tags
        /// </summary>
        /// <param name="node">Node holding the importclient with current settings</param>
        /// <returns>client with new settings</returns>
        public ImportClient GetFilterSettings(ImportNode node)
        {
            // The dialog opens without any selection; on Cancel the client is returned unchanged.
            // Unlike Showfilter, FilterKey is left as it was.
            var instance = node.Client as OpcDaClient;
            var nodeFilter = new NodeFilter(node.FilterKey);
            nodeFilter.ShowDialog();
            if (nodeFilter.DialogResult == DialogResult.OK)
            {
                // The dialog owns the selection until it is closed, so it is read out before
                // Close.
                instance.NodeFilter = nodeFilter.GetSelectedNodes();
                nodeFilter.Close();
                instance.Tags = GetActualTags(instance, node);
            }

            return instance;
        }

        /// <summary>
        /// Get the List of selected tags to the nodeFilter
        /// </summary>
        /// <param name="client"></param>
        /// <param name="node">tree-node where the action originated</param>
        /// <returns></returns>
        private static OPCMeasurementTag[] GetActualTags(OpcDaClient client, ImportNode node)
        {
            // Collects the tags under node whose OPCIdKey is in the client's NodeFilter, then puts
            // tag objects the client already holds first and new ones after them.
            var stagedImportTags = new List<OPCMeasurementTag>();
            var newList = new List<OPCMeasurementTag>();
            var reSort = new List<OPCMeasurementTag>();
            var rootTag = node.Tag as OPCMeasurementTag;
            if (node.Tag is OPCMeasurementTag)
            {
                // The node itself counts as a tag when it carries one and its key is selected, so
                // a filter opened on a single tag node still yields that tag.
                if (client.NodeFilter.Contains((node as OPCTreeNode).OPCIdKey))
                    stagedImportTags.Add(rootTag);
            }
            if (node.Nodes != null)
                stagedImportTags.AddRange(Getchecked(client, node.Nodes));

            // Example: staged tags A and B, where A's Input matches an existing client tag A': the
            // result is [A', B]. Existing objects are kept so their output settings survive, and a
            // staged tag that matches several client tags adds each of them.
            foreach (var tag in stagedImportTags)
            {
                var alreadyKnown = false;
                if (client.Tags != null)
                    foreach (var t in client.Tags)
                    {
                        if (t.Input.Equals(tag.Input))
                        {
                            reSort.Add((OPCMeasurementTag)t);
                            alreadyKnown = true;
                        }
                    }
                if (!alreadyKnown)
                    newList.Add(tag);
            }
            reSort.AddRange(newList);
            return reSort.ToArray();
        }

        /// <summary>
        /// Walks the tree depth first, parent before children, and returns every tag whose node key
        /// is selected in NodeFilter; nodes without a tag are passed over but their children are
        /// still visited.
        /// </summary>
        private static List<OPCMeasurementTag> Getchecked(OpcDaClient client, TreeNodeCollection nodes)
        {
            var list = new List<OPCMeasurementTag>();
            foreach (OPCTreeNode nod in nodes)
            {
                if (nod.Tag is OPCMeasurementTag)
                {
                    OPCMeasurementTag tag = (OPCMeasurementTag)nod.Tag;
                    if (client.NodeFilter.Contains(nod.OPCIdKey))
                        list.Add(tag);
                }
                if (nod.Nodes != null)
                    list.AddRange(Getchecked(client, nod.Nodes));
            }
            return list;
        }

        /// <summary>
        /// Retrieves the new clienttree from a updated client.
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public ImportNode GetClientHierachi(ImportClient client)
        {
            // Any other client type falls through to the exception at the end.
            var instance = client as OpcDaClient;
            if (instance != null)
            {
                // A backend client is created only when both remote host and database are set and
                // the backend has no client for InfoKey yet.
                if (!string.IsNullOrEmpty(instance.RemoteHostName) && !string.IsNullOrEmpty(instance.RemoteDatabaseName))
                    if (!CompassBackend.Instance.ClientExist(instance.InfoKey))
                        CompassBackend.Instance.CreateClient(instance, instance.RemoteHostName,
                                                             instance.RemoteDatabaseName);

                OPCTreeNode root;
                // The first call for a name builds the root from client.Tags; later calls return
                // the cached root, so tags added to the client afterwards are not reflected here.
                if (!nodevalues.ContainsKey(client.Name))
                {
                    root = new OPCTreeNode(client.Name, client) { OPCIdKey = client.Name };
                    nodevalues.Add(root.OPCIdKey, root);
                    if (client.Tags != null)
                    {
                        foreach (OPCMeasurementTag tag in client.Tags)
                        {
                            // The node text is the plain OPC tag name, while the key is unique and
                            // reserved: a second "Tank.Level" in client "P1" gets key
                            // "P1/Tank.Level_1".
                            var node = new OPCTreeNode(tag.GetOpcTagName(), client)
                            {
                                OPCIdKey = GetUniqueOpcName(String.Format("{0}/{1}", client.Name, tag.GetOpcTagName())),
                                Tag = tag
                            };
                            nodevalues.Add(node.OPCIdKey, node);
                            root.Nodes.Insert(root.Nodes.Count, node);
                        }
                    }
                }
                else
                    root = nodevalues[client.Name];
                return root;
            }
            // Reached only when the client is not an OpcDaClient.
            throw new ApplicationException("GetClentHierachi parameter must be OpcDa client");
        }

        /// <summary>
        /// Used to report any errors to the import export handler, any importers that report errors will not forward
        /// to the target database
        /// </summary>
        /// <param name="importers"></param>
        /// <returns></returns>
        public List<string> Validate(List<ImportClient> importers)
        {
            // Returns each client's own errors plus an error for every OPC DA client whose remote
            // host or database differs from the first non-empty value seen.
            var errors = new List<string>();

            var remotename = string.Empty;
            var databasename = string.Empty;

            foreach (ImportClient client in importers)
            {
                if (client is OpcDaClient)
                {
                    errors.AddRange((client as OpcDaClient).Validate());

                    // The first non-empty host name becomes the reference. With hosts "", "A", "B"
                    // the empty one sets nothing, "A" becomes the reference, and only the third
                    // client is reported.
                    if (remotename == string.Empty)
                        remotename = (client as OpcDaClient).RemoteHostName;

                    if (remotename != string.Empty && (client as OpcDaClient).RemoteHostName != remotename)
                        errors.Add(String.Format("RemoteHostName must be the same for all OPCDA import clients: {0} is different.", client.Name));

                    if (databasename == string.Empty)
                        databasename = (client as OpcDaClient).RemoteDatabaseName;

                    if (databasename != string.Empty && (client as OpcDaClient).RemoteDatabaseName != databasename)
                        errors.Add(String.Format("RemoteDatabaseName must be the same for all OPCDA import clients: {0} is different.", client.Name));
                }
            }

            return errors;
        }

        /// <summary>
        /// Initializes the import service
        /// </summary>
        /// <returns>false is initialize failed</returns>
        bool IImportService.Initialize(ImportExportDefinition io, bool startServer = false)
        {
            // Keeps the definition for the plugin's lifetime; the handlers below are started from
            // its importers.
            config = io;
            // Every loaded client's name is reserved, whatever its backend check says.
            foreach (var client in io.Importers)
                if (!names.Contains(client.Name))
                    names.Add(client.Name);

            foreach (var client in io.Importers)
            {
                // With startServer false, the first client whose backend check fails stops
                // initialization and returns false.
                if (startServer || CheckConfig(client))
                {
                    if (client.RequiredImportType == GetType() && startServer)
                    {
                        // A handler is built only while starting the server, and only for clients
                        // that require this plugin type; with startServer false the loop just
                        // checks each client.
                        var instance = new OPCHandler(this, client as OpcDaClient);

                        // Dictionary.Add throws if the same client is already present, so
                        // Initialize with startServer set expects Stop to have cleared instances
                        // first.
                        instances.Add(client, instance);

                        //Event handlers for pluginservice
                        instance.ConnectionChanged += ServerConnectionChanged;
                        instance.DataChangedCallBack += ServerDataChangedCallBack;
                        instance.DataObjectChangedCallBack += ServerObjectChangedCallBack;
                    }
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only clients that implement ICompassSetup are checked, by preparing the backend for
        /// their CVM; any other client fails the check.
        /// </summary>
        public bool CheckConfig(ImportClient client)
        {
            var asplantClient = client as ICompassSetup;
            if (asplantClient != null)
            {
                return CompassBackend.Instance.InitBackendVersion(asplantClient.CVM);
            }
            return false;
        }



        /// <summary>
        /// A list of implementors of IExportService that are used in the plugin
        /// </summary>
        /// <returns></returns>
        public Type[] GetImplementationTypes()
        {
            // This plugin names no extra implementation types.
            return null;
        }

        /// <summary>
        /// Returns a contextmenu with all the known commands applicable to the node clicked
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public List<MenuItem> ContextMenu(ImportNode node)
        {
            // Stored for the click handlers below, which read it instead of getting the node
            // passed in.
            contextNode = node as OPCTreeNode;
            var menuItems = new List<MenuItem>();
            if (contextNode == null)
            {
                return menuItems;
            }

            var client = node.Client as OpcDaClient;
            if (client != null)
            {
                // The root node's key equals the client name, so this picks out the client node
                // from tag nodes.
                if (contextNode.OPCIdKey == client.Name)
                {
                    // An empty root offers Browse to fill it from the server; a filled root offers
                    // .csv export instead, since Browse would add every item again.
                    if (contextNode.Nodes.Count == 0)
                    {
                        var browse = new MenuItem("Browse...", BrowseClick);
                        menuItems.Add(browse);
                    }
                    else
                    {
                        var exportcsv = new MenuItem("Export tags to .csv file...", ExportCsvClick);
                        menuItems.Add(exportcsv);
                    }
                    var importcsv = new MenuItem("Import tags from .csv file...", ImportCsvClick);
                    menuItems.Add(importcsv);
                    var copy = new MenuItem("Copy channel names to clipboard", ChannelnamesClick);
                    menuItems.Add(copy);
                }

                // Editing is offered whenever a filter exists, on any node of the client.
                if (client.FilterKey != string.Empty)
                {
                    var edit = new MenuItem("Edit NodeFilter", EditfilterClick);
                    menuItems.Add(edit);
                }

                // Creating is offered unless the clicked node is already the filter node, or when
                // no filter exists yet.
                if (client.FilterKey != contextNode.OPCIdKey || client.FilterKey == string.Empty)
                {
                    var create = new MenuItem("Create new NodeFilter", NewfilterClick);
                    menuItems.Add(create);
                }
            }

            return menuItems;
        }

        /// <summary>
        /// Called when the ImportClient is no longer to be used, probably due a to a
        /// operation where one removes a client
        /// </summary>
        /// <param name="client"></param>
        public void Cleanup(ImportClient client)
        {
            // cleans up the tagnodes....
            var removeOpcTagnodes = new List<string>();
            // Keys are gathered first and removed in a second loop, since a Dictionary cannot be
            // changed while its keys are being enumerated.
            foreach (var opcNodekey in nodevalues.Keys)
            {
                if (ImportClient.IsKeyOf(opcNodekey, client.Name))
                {
                    removeOpcTagnodes.Add(opcNodekey);
                }
            }
            foreach (var opcNodekey in removeOpcTagnodes)
            {
                nodevalues.Remove(opcNodekey);
            }


            // A client that was never started has no handler; CleanupHandler accepts null and does
            // nothing.
            OPCHandler instance = null;
            if (instances.ContainsKey(client))
                instance = instances[client];
            CleanupHandler(instance);

            // Frees the client name and every tag key that ImportClient.IsKeyOf ties to this
            // client, so they can be reused.
            names.RemoveAll(name => ImportClient.IsKeyOf(name, client.Name));
        }

        /// <summary>
        /// Cleans up and resets the handler, then unhooks the plugin's forwarders so later events
        /// from it no longer reach the plugin's subscribers.
        /// </summary>
        public void CleanupHandler(OPCHandler handler)
        {
            if (handler != null)
            {
                handler.CleanUp();
                handler.ResetConnection();
                //Event handlers for pluginservice
                handler.ConnectionChanged -= ServerConnectionChanged;
                handler.DataChangedCallBack -= ServerDataChangedCallBack;
                handler.DataObjectChangedCallBack -= ServerObjectChangedCallBack;
            }
        }

        public ImportNode OnClientRename(ImportClient client, string newName)
        {
            // The steps run in order: filter keys and nodevalues are rekeyed while Name is still
            // the old name, then the name is swapped in names, and only then is the root looked up
            // under the new name.
            var tmpClient = client as OpcDaClient;
            if (tmpClient != null)
            {
                tmpClient.FilterKey = ImportClient.Rekey(tmpClient.FilterKey, tmpClient.Name, newName);
                var newkeys = new List<string>();
                foreach (string key in tmpClient.NodeFilter)
                {
                    var newkey = ImportClient.Rekey(key, tmpClient.Name, newName);
                    newkeys.Add(newkey);
                }
                tmpClient.NodeFilter = newkeys;

                // Must run before Name changes, because it finds the nodes to move by the old
                // client name.
                CleanUpNodevalues(tmpClient, newName);

                names.Remove(tmpClient.Name);
                tmpClient.Name = newName;
                names.Add(newName);

                // nodevalues already holds the root under the new name, so this returns the
                // existing root instead of building a new one.
                var root = GetClientHierachi(tmpClient);
                // The cached root still shows the old text, so it is updated here.
                root.Text = tmpClient.Name;

                return root;
            }
            return null;
        }

        /// <summary>
        /// Moves every node keyed to the client's old name to its rekeyed key, and updates the
        /// node's own OPCIdKey to match so lookups by key and by node agree.
        /// </summary>
        private void CleanUpNodevalues(OpcDaClient client, string newName)
        {
            // Keys are collected first, since the loop below removes and adds dictionary entries.
            var keysToRekey = new List<string>();
            foreach (var key in nodevalues.Keys)
            {
                if (ImportClient.IsKeyOf(key, client.Name))
                    keysToRekey.Add(key);
            }
            foreach (var oldKeyTag in keysToRekey)
            {
                var oldTreenode = nodevalues[oldKeyTag];
                var newTag = ImportClient.Rekey(oldTreenode.OPCIdKey, client.Name, newName);
                oldTreenode.OPCIdKey = newTag;
                nodevalues.Remove(oldKeyTag);
                var newKeyTag = ImportClient.Rekey(oldKeyTag, client.Name, newName);
                nodevalues.Add(newKeyTag, oldTreenode);
            }

        }
        #endregion

        #region IImportService Members

        public void Start()
        {
        }

        public void Stop()
        {
            // Each running handler is cleaned up and unhooked before the map is cleared, so none
            // keeps raising events into this plugin.
            foreach (var handler in instances.Values)
            {
                CleanupHandler(handler);
            }
            instances.Clear();
        }

        public bool IsInitialised()
        {
            return true;
        }

        public bool IsRunning()
        {
            return true;
        }

        /// <summary>
        /// Event callback for data change, some clients call this when they have new data to send
        /// </summary>
        /// <param name="data"></param>
        private void ServerDataChangedCallBack(ScalarDataItem[] data)
        {
            // The event is null when nothing subscribes; the data is then dropped.
            if (DataChangedCallback != null)
                DataChangedCallback(data);
        }

        private void ServerObjectChangedCallBack(DataObjectItem[] data)
        {
            if (ObjectChangedCallback != null)
                ObjectChangedCallback(data);
        }

        /// <summary>
        /// Event callback for alarm change, some clients call this when they have new alarms to send
        /// </summary>
        /// <param name="data"></param>
        private void ServerAlarmStateChangedCallBack(AlarmStateItem[] data)
        {
            if (AlarmStateChangedCallback != null)
                AlarmStateChangedCallback(data);
        }

        /// <summary>
        /// Event callback for connection, some clients call this when they have been connected or are (re)connecting
        /// </summary>
        /// <param name="server"></param>
        /// <param name="alarmnode"></param>
        /// <param name="state"></param>
        private void ServerConnectionChanged(string server, string alarmnode, ConnectionState state)
        {
            if (ConnectionChanged != null)
                ConnectionChanged(server, alarmnode, state);
        }

        #endregion

        #region Private methods

        public override string ToString()
        {
            return "OPC-DA Client module";
        }

        /// <summary>
        /// The dialog gets a clone of the node, so changes in the dialog do not touch the real
        /// tree; nodes whose OPCIdKey is in the client's NodeFilter are shown selected.
        /// </summary>
        public void PutFilterSettings(OpcDaClient instance, NodeFilter nodeFilter, ImportNode node)
        {
            var selectedNode = node.Clone() as OPCTreeNode;

            nodeFilter.SetNodeSelection(instance.NodeFilter, selectedNode, n => ((OPCTreeNode) n).OPCIdKey);
        }

        /// <summary>
        /// On OK the selection becomes the client's NodeFilter, the node's key becomes FilterKey,
        /// and the tags are recomputed from the real node, not the clone shown in the dialog.
        /// </summary>
        private static ImportClient Showfilter(OpcDaClient instance, NodeFilter nodeFilter, ImportNode node)
        {
            nodeFilter.ShowDialog();

            if (nodeFilter.DialogResult == DialogResult.OK)
            {
                instance.NodeFilter = nodeFilter.GetSelectedNodes();
                // OPC tree nodes are identified by OPCIdKey; other nodes fall back to their
                // FilterKey.
                instance.FilterKey = (node is OPCTreeNode) ? (node as OPCTreeNode).OPCIdKey : node.FilterKey;
                nodeFilter.Close();
                instance.Tags = GetActualTags(instance, node);
                instance.FilterNode = node as OPCTreeNode;
            }

            return instance;
        }

        /// <summary>
        /// Opens the existing filter on the node stored under FilterKey when it can be found,
        /// otherwise on the clicked node.
        /// </summary>
        private void EditfilterClick(object sender, EventArgs args)
        {
            if (contextNode != null)
            {
                OPCTreeNode node = contextNode;
                var client = contextNode.Client as OpcDaClient;
                if (client != null && client.FilterKey != string.Empty)
                {
                    if (nodevalues.ContainsKey(client.FilterKey))
                        node = nodevalues[client.FilterKey];
                }

                // InsertNodeInfilter is passed in so tags entered in the dialog are added to the
                // tree as they are created.
                var nodeFilter = new NodeFilter(node.FilterKey, InsertNodeInfilter);

                PutFilterSettings(client, nodeFilter, node);

                Showfilter(client, nodeFilter, node);
            }
        }

        /// <summary>
        /// Adds a typed tag as a new child of the clicked node, only when the client already has a
        /// filter, and returns the clicked node so the dialog can refresh it.
        /// </summary>
        private OPCTreeNode InsertNodeInfilter(string newTag)
        {
            OPCTreeNode newNode = null;
            if (contextNode != null)
            {
                var client = contextNode.Client as OpcDaClient;
                if (client != null && client.FilterKey != string.Empty)
                {
                    newNode = new OPCTreeNode(newTag, client)
                    {
                        OPCIdKey = string.Format("{0}/{1}", client.Name, GetUniqueName(newTag)),
                    };
                    // A tag the tree already holds, typed or browsed, is not added a second time.
                    if (nodevalues.ContainsKey(newNode.OPCIdKey))
                        return contextNode;
                    nodevalues.Add(newNode.OPCIdKey, newNode);
                    var newOpcTag = new OPCMeasurementTag();
                    // The tag's input identifier holds the OPC item name; both output identifiers
                    // start empty until the user maps them.
                    newOpcTag.Input.Identifiers[0].IdValue = newTag;
                    newOpcTag.Output.Identifiers[0].IdValue = String.Empty;
                    newOpcTag.Output.Identifiers[1].IdValue =
                                       String.Empty;
                    newNode.Tag = newOpcTag;
                    contextNode.Nodes.Insert(contextNode.Nodes.Count, newNode);
                }
            }
            return contextNode;
        }
        /// <summary>
        /// Should return a new Filter with all the nodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void NewfilterClick(object sender, EventArgs args)
        {
            // Opens a new filter on the clicked node with every node under it selected; on OK that
            // node becomes the filter node.
            if (contextNode != null)
            {
                var node = contextNode as OPCTreeNode;
                var client = node.Client as OpcDaClient;
                var nodeFilter = new NodeFilter(contextNode.FilterKey);
                var selectedNode = contextNode.Clone() as OPCTreeNode;
                nodeFilter.SelectAll(selectedNode, n => ((OPCTreeNode) n).OPCIdKey);
                Showfilter(client, nodeFilter, node);
            }
        }

        /// <summary>
        /// Browse the opc server and populate tagnodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void BrowseClick(object sender, EventArgs args)
        {
            if (contextNode != null)
            {
                var client = contextNode.Client as OpcDaClient;
                if (client != null)
                {
                    try
                    {
                        // Each browse opens its own connection and disconnects at the end; if any
                        // step throws, the exception is caught and ignored, and nodes added before
                        // the failure stay in the tree.
                        var opcServer = new OpcServer();
                        opcServer.Connect(client.ServerPC, client.OPCServer);
                        opcServer.DeclareV2 = true;
                        AddSonNodes(null, opcServer, contextNode, client);

                        opcServer.Disconnect();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Browses one level of the server address space, null meaning the root, and recurses into
        /// every element with children, so the whole space below itemId is loaded into the tree.
        /// </summary>
        private void AddSonNodes(string itemId, OpcServer opcServer, OPCTreeNode opcNode, OpcDaClient client)
        {
            string continuationPoint = null;
            bool moreElements;
            var elements = opcServer.Browse(itemId, ref continuationPoint, 100000, browseFilter.all, null, null, false, false, null, out moreElements);
            foreach (var element in elements)
            {
                // Browsed keys use the OPC item ID, not a suffixed name, and are added to
                // nodevalues without being reserved in names.
                var treeNode = new OPCTreeNode(element.Name, client) {OPCIdKey = String.Format("{0}/{1}", client.Name, element.ItemID)};
                nodevalues.Add(treeNode.OPCIdKey, treeNode);
                // Only leaf items get a measurement tag; branch elements stay as plain grouping
                // nodes.
                if (element.IsItem)
                {
                    OPCMeasurementTag tag = new OPCMeasurementTag();
                    tag.Input.Identifiers[0].IdValue = element.ItemID;
                    treeNode.Tag = tag;
                }

                opcNode.Nodes.Insert(opcNode.Nodes.Count, treeNode);
                if (element.HasChildren)
                {
                    AddSonNodes(element.ItemID, opcServer, treeNode, client);
                }
            }
        }
        /// <summary>
        /// Export tag settings to .csv file
        /// Will export opctag,nodename and setupnumber
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ExportCsvClick(object sender, EventArgs args)
        {
            if (contextNode != null)
            {
                var instance = contextNode.Client as OpcDaClient;
                var node = contextNode as OPCTreeNode;
                if (instance == null) return;

                if (instance.Tags != null)
                {
                    var saveDialog = new SaveFileDialog
                    {
                        Filter = @"Opc Client .csv Export file (*.csv)|*.csv",
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        AddExtension = true,
                        RestoreDirectory = true
                    };
                    if (saveDialog.ShowDialog() != DialogResult.OK)
                        return;
                    // The culture's list separator is used, so the file matches what a spreadsheet
                    // in the same locale expects; with ";" the header reads
                    // "OpcTag;NodeName;SetupNumber".
                    string separator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;

                    var fileHandler = new FileHandler();
                    var csvLines = new List<string>();
                    csvLines.Add(String.Format("{0}{1}{2}{3}{4}", "OpcTag", separator, "NodeName", separator, "SetupNumber"));
                    // One line per client tag, in client tag order: OPC name, node name and setup
                    // number.
                    csvLines.AddRange(instance.Tags.Select(tag => String.Format("{0}{1}{2}{3}{4}", (tag as OPCMeasurementTag).GetOpcTagName(), separator, tag.GetNodeName(), separator, (tag as OPCMeasurementTag).SetupNo)));
                    fileHandler.SaveCSVLines(saveDialog.FileName, csvLines);

                }
                else
                {
                    MessageBox.Show("No Tags to export for the selected import client");
                }
            }
        }

        /// <summary>
        /// Import opctag, nodename and setupnumber from a .csv file into the selected client
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ImportCsvClick(object sender, EventArgs args)
        {
            // The file dialog opens first, so the file is chosen before it is known whether a node
            // was clicked.
            var openDialog = new OpenFileDialog
                                 {
                                     Filter = @"OPC .csv Import files (*.csv)|*.csv",
                                     Multiselect = false,
                                     InitialDirectory =
                                         Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                 };
            if (openDialog.ShowDialog() != DialogResult.OK)
                return;
            var filename = string.Empty;
            var result = new List<string>();
            // A file that cannot be read leaves result empty, so the import continues with no
            // lines.
            try
            {
                filename = openDialog.FileName;
                var fileHandler = new FileHandler();
                result = fileHandler.LoadCSVLines(filename);
            }
            catch (Exception)
            {
            }

            var csvImports = new List<CsvDecoder>();
            // A line is kept only when it splits into at least three fields, both names are
            // non-empty and the setup number is not -1.
            foreach (string csvLine in result)
            {
                var newCsv = new CsvDecoder(csvLine);
                if (newCsv.Valid)
                {
                    if (!string.IsNullOrEmpty(newCsv.Opc) && !string.IsNullOrEmpty(newCsv.NodeName) &&
                        newCsv.SetupNumber != -1)
                        if (newCsv.Opc != "OPCTag" && newCsv.NodeName != "NodeName") //ignore first line
                            csvImports.Add(newCsv);
                }
            }
            if (contextNode != null)
            {
                var client = contextNode.Client as OpcDaClient;
                if (client == null) return;
                var unknownAsplantNamesList = new List<CsvDecoder>();
                var newList = new List<string>();
                // Channel lookups use the client's cached Info when present, otherwise backend
                // info fetched for its host and database; with neither, the import stops with a
                // message.
                var setupInfo = client.Info ?? CompassBackend.Instance.GetBackendInfo(client.RemoteHostName, client.RemoteDatabaseName);
                if (setupInfo != null)
                {
                    foreach (var newTag in csvImports)
                    {
                        // An empty key means the backend has no channel with that node name; such
                        // tags are only logged, and are still added to the tree below.
                        var foundMatch = setupInfo.GetChannelKey(newTag.NodeName);

                        if (foundMatch == string.Empty)
                        {
                            unknownAsplantNamesList.Add(newTag);
                        }
                        else
                            newList.Add(string.Format("{0}/{1}", client.Name, newTag.Opc)); //For Filternode 
                    }
                    
                    if (unknownAsplantNamesList.Count > 0)
                    {
                        MessageBox.Show("Errors detected in imported list, Please refer to log-file for details");
                        Log.Warn(string.Format("Imported Csv-file: {0} contains unknown Tag(s)", filename));
                        foreach (var tag in unknownAsplantNamesList)
                        {
                            Log.Warn(
                                string.Format(" ---> Unknown Tag: OPCTag:{0} NodeName: {1} SetupNo:{2}", tag.Opc, tag.NodeName, tag.SetupNumber));
                        }
                    }

                    var nodeFilter = new NodeFilter(contextNode.FilterKey);
                    var added = 0;
                    foreach (var tag in csvImports)
                    {

                        // A line whose OPC name, node name and setup number all equal an existing
                        // client tag is skipped.
                        var exist = TagExist(client, tag);
                        if (!exist)
                        {
                            var newNode = new OPCTreeNode(tag.Opc, client)
                            {
                                OPCIdKey = GetUniqueOpcName(string.Format("{0}/{1}", client.Name, tag.Opc))
                            };
                            var newOpcTag = new OPCMeasurementTag();
                            newOpcTag.Input.Identifiers[0].IdValue = tag.Opc;
                            newOpcTag.Output.Identifiers[0].IdValue = tag.NodeName;
                            newOpcTag.Output.Identifiers[1].IdValue = tag.SetupNumber.ToString();
                            if (!nodevalues.ContainsKey(newNode.OPCIdKey))
                            {
                                nodevalues.Add(newNode.OPCIdKey, newNode);
                                newNode.Tag = newOpcTag;
                                contextNode.Nodes.Insert(contextNode.Nodes.Count, newNode);
                            }
                            else
                            {
                                newNode = nodevalues[newNode.OPCIdKey];
                                newNode.Tag = newOpcTag; //Update old tag
                            }
                            // Counts both new nodes and nodes whose tag was replaced.
                            added++;
                        }
                    }

                    MessageBox.Show(added + @" Tags added (Tags already defined was discarded)");

                    // The filter dialog works on a clone of the clicked node, pre-selected with
                    // the known-channel keys, and on OK Showfilter stores the new filter on the
                    // client.
                    var selectedNode = contextNode.Clone() as OPCTreeNode;
                    nodeFilter.SetNodeSelection(newList, selectedNode, n => ((OPCTreeNode) n).OPCIdKey);
                    Showfilter(client, nodeFilter, selectedNode);
                }
                else
                {
                    MessageBox.Show("Please specify a CVM and a Database before importing the csv-file");
                }
            }
        }

        /// <summary>
        /// Matches on all three fields; a client without tags never matches.
        /// </summary>
        private static bool TagExist(ImportClient instance, CsvDecoder newTag)
        {
            if (instance.Tags != null && instance.Tags.Length != 0)
            {
                return
                    Enumerable.Cast<OPCMeasurementTag>(instance.Tags).Any(
                        opcTag =>
                        opcTag.GetOpcTagName() == newTag.Opc && opcTag.NodeName == newTag.NodeName &&
                        opcTag.SetupNo == newTag.SetupNumber);
            }
            return false;
        }

        private void ChannelnamesClick(object sender, EventArgs args)
        {
            if (contextNode != null)
            {
                var instance = contextNode.Client as OpcDaClient;

                List<string> channelNames = new List<string>();

                if (instance != null && instance.Nodes != null)
                {
                    // Only channel nodes are copied; other node kinds in the client's node list
                    // are passed over.
                    foreach (PlantTreeNode node in instance.Nodes)
                    {
                        if (node.kind == NodeType.Channel)
                            channelNames.Add(node.nodeName);
                    }
                    StringBuilder sb = new StringBuilder();
                    foreach (string name in channelNames)
                    {
                        // Each name ends with the list separator and a line break, so "A" and "B"
                        // become "A;" and "B;" on separate lines where the separator is ";".
                        sb.Append(name + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator + Environment.NewLine);
                    }
                    // The text is placed as UTF-8 bytes under the comma-separated-value format,
                    // and the true argument keeps it on the clipboard after the application exits.
                    byte[] byteArray = Encoding.UTF8.GetBytes(sb.ToString());
                    var stream = new MemoryStream(byteArray);

                    DataObject o = new DataObject();
                    o.SetData(DataFormats.CommaSeparatedValue, stream);
                    Clipboard.SetDataObject(o, true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Splits a csv line into opctag, nodename and setupnumber
        /// </summary>
        internal class CsvDecoder
        {
            /// <summary>
            /// The result of the last split tried; Valid reads it.
            /// </summary>
            private readonly string[] parts;
            public string Opc = string.Empty;
            public string NodeName = string.Empty;
            /// <summary>
            /// Stays -1 when no separator gives three fields; a third field that is not a number
            /// becomes 0, since int.TryParse sets its out value to 0 on failure.
            /// </summary>
            public int SetupNumber = -1;

            public CsvDecoder(string csvLine)
            {
                // Separators are tried in this order and the first that yields three or more
                // fields wins: "a;b;7" gives one field on ',' and three on ';', so Opc is "a",
                // NodeName "b" and SetupNumber 7.
                var separators = new[] { ',', ';', '\t' };
                foreach (var separator in separators)
                {
                    parts = csvLine.Split(new[] { separator });
                    // A split with too few fields moves on to the next separator; if none works,
                    // parts holds the tab split and the fields keep their defaults.
                    if (!Valid)
                        continue;

                    Opc = parts[0];
                    NodeName = parts[1];
                    int.TryParse(parts[2], out SetupNumber);
                    break;
                }
            }

            public bool Valid
            {
                // Fields after the third are ignored, so extra columns do not make a line invalid.
                get { return parts.Length >= 3; }
            }
        }
    }
}
