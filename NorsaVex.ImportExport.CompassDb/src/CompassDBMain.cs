/*
 * Polls Compass database servers for measurement values and feeds them to a host import framework,
 * and also lets users create, copy and filter importer clients. The host calls Initialize. When
 * startServer is set, each new client whose RequiredImportType is this class gets a DBServer,
 * whose data, alarm and connection events are relayed through this class's own events. The
 * design-time methods build CompassDb clients, keep their names unique through the shared names
 * list, and fill each client's Tags from a filter dialog over the database tree. ContextMenu
 * stores the clicked node in contextNode, which the menu click handlers read afterwards, so the
 * menu must be built before any of them runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using log4net;
using NorsaVex.ImportExport.CompassDb.Setup;

namespace NorsaVex.ImportExport.CompassDb
{
    /// <summary>
    /// Serves as both the plugin factory and the import service. Polling state lives in one
    /// DBServer per client; the tree, filter and CSV handling act on the CompassDb clients
    /// themselves.
    /// </summary>
    public class CompassDBMain : IOCore.IImportExportPlugin, IOCore.IImportService
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(CompassDBMain));

        /// <summary>
        /// Splits one semicolon-separated line into server, database, node name, machine state and
        /// setup number. For example "srv;db1;Node1;Run;12 x" gives Server "srv", Database "db1",
        /// NodeName "Node1", MachineState "Run" and SetupNumber 12.
        /// </summary>
        internal class CsvDecoder
        {
            private readonly string[] parts;
            public string Server = string.Empty;
            public string Database = string.Empty;
            public string NodeName = string.Empty;
            public string MachineState = string.Empty;
            public int SetupNumber = -1;

            public CsvDecoder(string csvLine)
            {
                // Fields are not trimmed. Parts after the fifth are ignored.
                parts = csvLine.Split(new[] {';'});
                if (Valid) Server = parts[0];
                if (Valid) Database = parts[1];
                if (Valid) NodeName = parts[2];
                if (Valid) MachineState = parts[3];
                // With fewer than five parts every field keeps its default, so SetupNumber stays
                // -1 only in that case.
                if (!Valid) return;
                // Only the first space-separated token of the fifth field is read as the setup
                // number.
                var setupparts = parts[4].Split(new[] {' '});
                if (setupparts.Length == 0) return;
                // int.TryParse sets SetupNumber to 0 when parsing fails. A fifth field of
                // "SetupNumber" or an empty one therefore gives 0, not -1.
                int.TryParse(setupparts[0], out SetupNumber);
            }

            /// <summary>
            /// A line counts as valid once it splits into at least five parts, whatever their
            /// content.
            /// </summary>
            public bool Valid
            {
                get { return parts.Length >= 5; }
            }
        }

        /// <summary>
        /// Maps each client started with startServer to its polling server. Entries are added in
        /// Initialize and removed in Cleanup.
        /// </summary>
        private readonly Dictionary<IOCore.ImportClient, DBServer> instances = new Dictionary<IOCore.ImportClient, DBServer>();

        /// <summary>
        /// Holds the client names in use. Initialize, CreateNewInstance and Copy add to it, Cleanup
        /// removes from it, and GetUniqueName reads it.
        /// </summary>
        private readonly List<string> names = new List<string>();

        /// <summary>
        /// Holds the node last passed to ContextMenu, which the Edit, New, Export and Import click
        /// handlers act on.
        /// </summary>
        private DBTreeNode contextNode;

        #region IImportService Members

        public event IOCore.AlarmStateHandler AlarmStateChangedCallback;

        public event IOCore.ConnectEventHandler ConnectionChanged;

        public event IOCore.DatoObjectHandler ObjectChangedCallback;

        public event IOCore.DataHandler DataChangedCallback;

        /// <summary>
        /// When startServer is false, every client must pass CheckConfig, and the first that fails
        /// makes the method return false; names added before that point stay registered. When
        /// startServer is true, the || skips CheckConfig entirely. A client whose name is already
        /// registered is skipped, so it gets no server. An empty list returns true.
        /// </summary>
        bool IOCore.IImportService.Initialize(IOCore.ImportExportDefinition io, bool startServer)
        {
            foreach (var imp in io.Importers)
            {
                if (startServer || CheckConfig(imp))
                {
                    if (!names.Contains(imp.Name))
                    {
                        names.Add(imp.Name);
                        // A server is built only when starting, and only for clients whose
                        // required type is this plugin.
                        if (imp.RequiredImportType == typeof (CompassDBMain) && startServer)
                        {
                            var newserver = new DBServer(this, imp as CompassDb);
                            instances.Add(imp, newserver);
                            newserver.ConnectionChanged += ServerConnectionChanged;
                            newserver.AlarmStateChangedCallBack += ServerAlarmStateChangedCallBack;
                            newserver.DataChangedCallBack += ServerDataChangedCallBack;
                        }
                    }
                }
                else return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the client implements ICompassSetup and the backend initialises
        /// for its CVM. Any other client fails.
        /// </summary>
        public bool CheckConfig(IOCore.ImportClient client)
        {
            var compassSetup = client as ICompassSetup;
            if (compassSetup != null)
            {
                return CompassBackend.Instance.InitBackendVersion(compassSetup.CVM);
            }
            return false;
        }

        /// <summary>
        /// These three handlers pass DBServer events on unchanged. When nobody subscribes, the
        /// event is dropped.
        /// </summary>
        private void ServerDataChangedCallBack(IOCore.ScalarDataItem[] data)
        {
            if (DataChangedCallback != null) DataChangedCallback(data);
        }

        private void ServerAlarmStateChangedCallBack(IOCore.AlarmStateItem[] data)
        {
            if (AlarmStateChangedCallback != null) AlarmStateChangedCallback(data);
        }

        private void ServerConnectionChanged(string server, string alarmnode, IOCore.ConnectionState state)
        {
            if (ConnectionChanged != null) ConnectionChanged(server, alarmnode, state);
        }

        /// <summary>
        /// Returns the name itself when it is free, otherwise the first free "_n" suffix from 1
        /// upward. With "Plant" and "Plant_1" taken, "Plant" becomes "Plant_2". It does not reserve
        /// the name; callers add it to names themselves.
        /// </summary>
        private string GetUniqueName(string name)
        {
            var cnt = 0;
            if (names.Contains(name))
            {
                cnt++;
                while (names.Contains(name + "_" + cnt)) cnt++;
            }
            return cnt > 0 ? name + "_" + cnt : name;
        }

        /// <summary>
        /// Stops the client's polling timer and marks it not running, then detaches its events. It
        /// then drops the client from instances and names, and for a CompassDb asks the backend to
        /// release its CVM and database. A client without a server still has its name removed and
        /// its backend entry cleaned.
        /// </summary>
        public void Cleanup(IOCore.ImportClient client)
        {
            DBServer server = null;
            if (instances.ContainsKey(client)) server = instances[client];

            if (server != null)
            {
                server.CleanUp();
                server.ResetConnection();
                server.ConnectionChanged -= ServerConnectionChanged;
                server.AlarmStateChangedCallBack -= ServerAlarmStateChangedCallBack;
                server.DataChangedCallBack -= ServerDataChangedCallBack;
            }
            if (instances.ContainsKey(client)) instances.Remove(client);
            names.Remove(client.Name);
            if (client is CompassDb) CompassBackend.Instance.CleanUp((client as CompassDb).CVM, (client as CompassDb).Database);
        }

        public IOCore.ImportNode OnClientRename(IOCore.ImportClient client, string newName)
        {
            return null;
        }

        public override string ToString()
        {
            return "Compass database module";
        }

        #endregion

        #region IImportExportPlugin Members

        public Type[] GetImplementationTypes()
        {
            return null;
        }

        /// <summary>
        /// Returns an empty CompassDb. Its name is not made unique or registered.
        /// </summary>
        public IOCore.ImportClient GetClentObject()
        {
            return new CompassDb();
        }

        /// <summary>
        /// Shows the dialog again and again until a client is built or the user cancels. A new
        /// form's DialogResult is None, so the loop runs at least once. When the backend cannot
        /// initialise or the database is missing, a message is shown and the dialog reopens.
        /// </summary>
        public IOCore.ImportClient CreateNewInstance()
        {
            CompassDb instance = null;
            var dialog = new CompassDialog();
            var created = false;
            while (!created && dialog.DialogResult != DialogResult.Cancel)
            {
                dialog.ShowDialog();

                if (dialog.DialogResult == DialogResult.OK)
                {
                    // The client is named after the database. The name is made unique here but
                    // reserved only on success, so a failed attempt does not use up a suffix.
                    instance = new CompassDb {Name = GetUniqueName(dialog.DatabaseName), CVM = dialog.CVMName, Database = dialog.DatabaseName};

                    DatabaseIdentifier dbase = null;
                    if (CompassBackend.Instance.InitBackendVersion(instance.CVM))
                    {
                        var lst = CompassBackend.Instance.GetDatabases(instance.CVM);
                        // If the server lists several databases with the same name, the last match
                        // wins.
                        foreach (var db in lst)
                            if (db.DBName == instance.Database)
                                dbase = db;
                        if (dbase == null)
                        {
                            MessageBox.Show(string.Format("The database ({0}) does not exist (or is currently unavailable) on the server", instance.Database));
                            instance = null;
                        }
                        else
                        {
                            // Defaults for a new client: UpdateRate 30 becomes a 30000 ms polling
                            // period in DBServer, and SoapRequest makes Poll read through
                            // DoHttpRequest.
                            instance.ClassicDb = dbase.DBType == DatabaseType.Classic;
                            instance.Service = CompassBackend.Instance.PlotUrl(instance.CVM);
                            instance.UpdateRate = 30;
                            instance.Input = InputType.SoapRequest;
                            instance.Output = OutputType.Dtf;
                            names.Add(instance.Name);
                            created = true;
                        }
                    }
                    else MessageBox.Show(string.Format("No connection to {0}", instance.CVM));
                }
            }
            dialog.Close();
            return created ? instance : null;
        }

        /// <summary>
        /// A dialog-free version of the method above that uses the given CVM and database. It
        /// returns null on failure. Only a missing database shows a message; when the backend fails
        /// to initialise, it returns null silently.
        /// </summary>
        public IOCore.ImportClient CreateNewInstance(string cvm, string database)
        {
            CompassDb instance = null;
            var created = false;

            instance = new CompassDb {Name = GetUniqueName(database), CVM = cvm, Database = database};

            DatabaseIdentifier dbase = null;
            if (CompassBackend.Instance.InitBackendVersion(instance.CVM))
            {
                var lst = CompassBackend.Instance.GetDatabases(instance.CVM);
                foreach (var db in lst)
                    if (db.DBName == instance.Database)
                        dbase = db;
                if (dbase == null)
                {
                    MessageBox.Show(string.Format("The database ({0}) does not exist (or is currently unavailable) on the server", instance.Database));
                    instance = null;
                }
                else
                {
                    instance.ClassicDb = dbase.DBType == DatabaseType.Classic;
                    instance.Service = CompassBackend.Instance.PlotUrl(instance.CVM);
                    instance.UpdateRate = 30;
                    instance.Input = InputType.SoapRequest;
                    instance.Output = OutputType.Dtf;
                    names.Add(instance.Name);
                    created = true;
                }
            }

            return created ? instance : null;
        }

        /// <summary>
        /// The client must be a CompassDb, since instanceOld is used without a null check. Only
        /// connection and polling settings are copied. Filters, FilterKey and Tags start empty on
        /// the copy, which gets a fresh unique name.
        /// </summary>
        public IOCore.ImportClient Copy(IOCore.ImportClient client)
        {
            var instanceOld = client as CompassDb;
            var instance = new CompassDb
            {
                Name = GetUniqueName(instanceOld.Name),
                CVM = instanceOld.CVM,
                Database = instanceOld.Database,
                ClassicDb = instanceOld.ClassicDb,
                Service = instanceOld.Service,
                UpdateRate = instanceOld.UpdateRate,
                Input = instanceOld.Input,
                Output = instanceOld.Output
            };
            names.Add(instance.Name);
            return instance;
        }

        public void CopyFilter(IOCore.ImportNode node)
        {
        }

        /// <summary>
        /// Info is set through CreateClient before the tree is built. ImportFilterClick later
        /// resolves node names through Info.Getkey, so a client never passed through here cannot
        /// import a CSV list. A client that is not a CompassDb throws ApplicationException.
        /// </summary>
        public IOCore.ImportNode GetClientHierachi(IOCore.ImportClient client)
        {
            var instance = client as CompassDb;
            if (instance != null)
            {
                instance.Info = CompassBackend.Instance.CreateClient(instance, instance.CVM, instance.Database);

                return CompassBackend.Instance.GetNewHierachi(instance, instance.CVM, instance.Database);
            }
            throw (new ApplicationException("GetClentHierachi parameter must be Compassdb client"));
        }


        /// <summary>
        /// Collects the tag on this node, if it passes the filter, and then every passing tag below
        /// it. A tag passes when all of these hold: its node key is in NodeFilter; its measurement
        /// enum is in MeasNameFilter; its machine state is in MachineStateFilter, or Primary is set
        /// and the state is Primary; it is adapted with Adapted set, or primary with Primary set;
        /// and AllMeas is set or its setup number equals SingleMeas.
        /// </summary>
        private static IOCore.MeasurementTag[] GetActualTags(CompassDb client, TreeNode node)
        {
            var result = new List<IOCore.MeasurementTag>();
            var mtag = node.Tag as DbMeasurementTag;
            if (node.Tag is DbMeasurementTag)
            {
                if (client.NodeFilter.Contains((node as DBTreeNode).NodeKey))
                    if (client.MeasNameFilter.Contains(mtag.Setup.MeasEnum))
                        if (client.MachineStateFilter.Contains(mtag.Setup.MachineStateIndex) || (client.Primary && mtag.Setup.MachineStateIndex == (int)IOCore.GenericMachineStateType.Primary))
                            if ((client.Adapted && mtag.Setup.IsAdapted) || (client.Primary && mtag.Setup.IsPrimary))
                                if (client.AllMeas)
                                    result.Add(mtag);
                                else if (client.SingleMeas == mtag.GetSetupNo())
                                    result.Add(mtag);
            }
            if (node.Nodes != null) result.AddRange(Getchecked(client, node.Nodes));
            return result.ToArray();
        }

        /// <summary>
        /// Applies the same test as GetActualTags to each node in the collection, depth first with
        /// a parent before its children, so the result follows tree order.
        /// </summary>
        private static List<IOCore.MeasurementTag> Getchecked(CompassDb client, TreeNodeCollection nodes)
        {
            var result = new List<IOCore.MeasurementTag>();

            foreach (TreeNode node in nodes)
            {
                if (node.Tag is DbMeasurementTag)
                {
                    var mtag = node.Tag as DbMeasurementTag;
                    if (client.NodeFilter.Contains((node as DBTreeNode).NodeKey))
                        if (client.MeasNameFilter.Contains(mtag.Setup.MeasEnum))
                            if (client.MachineStateFilter.Contains(mtag.Setup.MachineStateIndex) || (client.Primary && mtag.Setup.MachineStateIndex == (int)IOCore.GenericMachineStateType.Primary))
                                if ((client.Adapted && mtag.Setup.IsAdapted) || (client.Primary && mtag.Setup.IsPrimary))
                                    if (client.AllMeas)
                                        result.Add(mtag);
                                    else if (client.SingleMeas == mtag.GetSetupNo())
                                        result.Add(mtag);
                }
                if (node.Nodes != null)
                    result.AddRange(Getchecked(client, node.Nodes));
            }
            return result;
        }

        /// <summary>
        /// Joins the messages from every CompassDb's own Validate. Clients of other types add
        /// nothing.
        /// </summary>
        public List<string> Validate(List<IOCore.ImportClient> importers)
        {
            var result = new List<string>();
            foreach (var importer in importers)
            {
                if (importer is CompassDb) result.AddRange((importer as CompassDb).Validate());
            }
            return result;
        }

        /// <summary>
        /// Always stores the node in contextNode first, even when the result is empty, because the
        /// click handlers read that field.
        /// </summary>
        public List<MenuItem> ContextMenu(IOCore.ImportNode node)
        {
            contextNode = node as DBTreeNode;
            var result = new List<MenuItem>();
            if (contextNode == null) return result;
            var instance = node.Client as CompassDb;
            // An empty FilterKey means no filter has been saved yet, so there is nothing to edit.
            if (instance.FilterKey != string.Empty)
            {
                var itemedit = new MenuItem("Edit Filter", EditfilterClick);
                result.Add(itemedit);
            }

            // "Create new Filter" is hidden only when the saved filter was made on this very node.
            // With Name "Plant" and NodeKey "K", a FilterKey of "Plant/K" hides it here but not on
            // other nodes.
            if (instance.FilterKey != instance.Name + "/" + contextNode.NodeKey || instance.FilterKey == string.Empty)
            {
                var itemnew = new MenuItem("Create new Filter", NewfilterClick);
                result.Add(itemnew);
            }
            // Export and import are offered only on nodes whose parsed NodeId is 1.
            if (contextNode != null && new NodeKey(contextNode.NodeKey).NodeId == 1)
            {
                var itemExport = new MenuItem("Export Compass database list to .csv file", ExportFilterClick);
                result.Add(itemExport);

                var itemImport = new MenuItem("Import Compass database list from .csv file", ImportFilterClick);
                result.Add(itemImport);
            }
            return result;
        }

        /// <summary>
        /// Loads the client's saved filter into the dialog before it is shown. The node selection
        /// is applied to a clone, so the dialog never changes the live tree. A null filter list
        /// leaves the dialog's own default.
        /// </summary>
        public void PutFilterSettings(CompassDb instance, Filter filter, IOCore.ImportNode node)
        {
            var newnode = (node as TreeNode).Clone() as DBTreeNode;
            filter.SetNodeSelection(instance.NodeFilter, newnode);
            if (instance.MeasNameFilter != null) filter.MeasNames = instance.MeasNameFilter;
            if (instance.MachineStateFilter != null) filter.MachineStates = instance.MachineStateFilter;
            filter.PrimaryMeas = instance.Primary;
            filter.AdaptedMeas = instance.Adapted;
            filter.AllMeasurement = instance.AllMeas;
            filter.MeasurementIdSelection = instance.SingleMeas;
        }

        /// <summary>
        /// On OK, copies the dialog settings into the client and recomputes Tags from the node.
        /// Unlike Showfilter it does not set FilterKey. On cancel the client comes back unchanged,
        /// so the result is null only when the node's client is not a CompassDb.
        /// </summary>
        public IOCore.ImportClient GetFilterSettings(IOCore.ImportNode node)
        {
            var instance = node.Client as CompassDb;
            if (instance == null) return null;
            var filter = new Filter(CompassBackend.Instance.Machinestate, instance.ClassicDb);
            filter.ShowDialog();
            if (filter.DialogResult == DialogResult.OK)
            {
                instance.NodeFilter = filter.GetSelectedNodes();
                instance.MeasNameFilter = filter.MeasNames;
                instance.MachineStateFilter = filter.MachineStates;
                instance.Primary = filter.PrimaryMeas;
                instance.Adapted = filter.AdaptedMeas;
                instance.SingleMeas = filter.MeasurementIdSelection;
                instance.AllMeas = filter.AllMeasurement;
                filter.Close();
                instance.Tags = GetActualTags(instance, node as TreeNode);
            }
            return instance;
        }

        /// <summary>
        /// Shows the filter dialog. On OK it stores all settings and sets FilterKey to Name + "/" +
        /// NodeKey, which ContextMenu and EditfilterClick use to find the filter's node again. Tags
        /// are then rebuilt from the given node and its subtree.
        /// </summary>
        private static void Showfilter(CompassDb instance, Filter filter, TreeNode node)
        {
            filter.ShowDialog();
            if (filter.DialogResult == DialogResult.OK)
            {
                instance.NodeFilter = filter.GetSelectedNodes();
                instance.FilterKey = instance.Name + "/" + (node as DBTreeNode).NodeKey;
                instance.MeasNameFilter = filter.MeasNames;
                instance.MachineStateFilter = filter.MachineStates;
                instance.Primary = filter.PrimaryMeas;
                instance.Adapted = filter.AdaptedMeas;
                instance.SingleMeas = filter.MeasurementIdSelection;
                instance.AllMeas = filter.AllMeasurement;
                filter.Close();
                instance.Tags = GetActualTags(instance, node);
            }
        }

        /// <summary>
        /// Edits the filter on the node it was created for, found through the backend by InfoKey
        /// and FilterKey, and falls back to the clicked node when there is no saved filter. If the
        /// lookup returns null, nothing happens.
        /// </summary>
        private void EditfilterClick(object sender, EventArgs args)
        {
            if (contextNode != null)
            {
                var instance = contextNode.Client as CompassDb;
                if (instance != null)
                {
                    var node = instance.FilterKey != string.Empty ? CompassBackend.Instance.GetTreeNode(instance.InfoKey, instance.FilterKey) : contextNode;
                    if (node != null)
                    {
                        var filter = new Filter(CompassBackend.Instance.Machinestate, instance.ClassicDb);
                        var newnode = (node as TreeNode).Clone() as DBTreeNode;
                        PutFilterSettings(instance, filter, newnode);
                        // FilterKey and Tags are taken from the clone, which has the same NodeKey
                        // as the node it was copied from.
                        Showfilter(instance, filter, newnode);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from a fresh dialog with every node selected and primary, adapted and all
        /// measurements on, ignoring the saved settings. The clone only seeds the selection;
        /// Showfilter gets the live node, so FilterKey and Tags come from it.
        /// </summary>
        private void NewfilterClick(object sender, EventArgs args)
        {
            if (contextNode != null)
            {
                var instance = contextNode.Client as CompassDb;
                var node = contextNode;
                if (instance == null) return;
                var filter = new Filter(CompassBackend.Instance.Machinestate, instance.ClassicDb);
                var newnode = (node as TreeNode).Clone() as DBTreeNode;
                filter.SelectAll(newnode);
                filter.PrimaryMeas = true;
                filter.AdaptedMeas = true;
                filter.AllMeasurement = true;
                Showfilter(instance, filter, node);
            }
        }

        /// <summary>
        /// Writes the current Tags as CSV in the five-field layout CsvDecoder reads back, for
        /// example "cvm1;db1;Chan;2;12". Every tag must be a DbMeasurementTag. An empty Tags array
        /// writes only the header; null Tags shows a message instead.
        /// </summary>
        private void ExportFilterClick(object sender, EventArgs args)
        {
            if (contextNode != null)
            {
                var instance = contextNode.Client as CompassDb;
                if (instance == null) return;
                if (instance.Tags != null)
                {
                    var fdlg = new SaveFileDialog
                        {
                            Filter = "Compass Database .csv Export file (*.csv)|*.csv",
                            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            AddExtension = true,
                            RestoreDirectory = true
                        };
                    if (fdlg.ShowDialog() != DialogResult.OK) return;
                    var filehandler = new FileHandler();
                    var lines = new List<string>
                        {/* header */
                            string.Format("{0};{1};{2};{3};{4}", "ServerName", "DatabaseName", "NodeName", "MachineState", "SetupNumber")
                        };
                    foreach (var tag in instance.Tags)
                    {
                        lines.Add(String.Format("{0};{1};{2};{3};{4}",
                                              instance.CVM, instance.Database, (tag as DbMeasurementTag).GetChannelName(),
                                              /* 1 Machine state */  tag.Input.Identifiers[1].IdValue,
                                              /* 2 setup number */ tag.Input.Identifiers[2].IdValue
                                                    )
                                 );
                    }
                    filehandler.SaveCSVLines(fdlg.FileName, lines);
                }
                else
                {
                   MessageBox.Show("No Tags to export for the selected import client");
                }
            }
        }

        /// <summary>
        /// Reads a CSV tag list, groups the lines by server and database, and resolves the group
        /// matching this client's InfoKey into tree keys. It then opens the filter dialog with
        /// those keys preselected. Lines for any other server or database are ignored without
        /// notice.
        /// </summary>
        private void ImportFilterClick(object sender, EventArgs args)
        {
            var fdlg = new OpenFileDialog
            {
                Filter = "Compass Database .csv Import files (*.csv)|*.csv",
                Multiselect = false,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            if (fdlg.ShowDialog() != DialogResult.OK) return;
            var selectedFile = string.Empty;
            var csvLines = new List<string>();
            var errors = new List<CsvDecoder>();


            // Any failure to load the file is swallowed, which leaves csvLines empty. Nothing is
            // then imported, and no message is shown.
            try
            {
                selectedFile = fdlg.FileName;

                // open the selected file
                var filehandler = new FileHandler();
                csvLines = filehandler.LoadCSVLines(selectedFile);
            }
            catch (Exception)
            {
            }
            #region count all nodes

            /* loop through the opened .csv file, split the lines, and add a valid 
             * .csv entry to the CsvDecoder list
             */
            var valid = new List<CsvDecoder>();
            /* create a dictionary for server names, database, and combined serverdatabase names
             */
            var svr = new Dictionary<string, CsvDecoder>();
            var db = new Dictionary<string, CsvDecoder>();
            var servdatabase = new Dictionary<string, List<CsvDecoder>>();
            // The setup number is not required. The export header passes this check too and is
            // decoded with SetupNumber 0 from its "SetupNumber" text.
            foreach (var line in csvLines)
            {
                var d = new CsvDecoder(line);

                if (!d.Valid || string.IsNullOrEmpty(d.Server) || string.IsNullOrEmpty(d.Database) || string.IsNullOrEmpty(d.NodeName) || string.IsNullOrEmpty(d.MachineState)) continue;

                valid.Add(d);
                // svr and db keep the first line seen for each distinct server and each distinct
                // database. Only their names are used below.
                if (!string.IsNullOrEmpty(d.Server) && !svr.ContainsKey(d.Server)) svr.Add(d.Server, d);
                if (!string.IsNullOrEmpty(d.Database) && !db.ContainsKey(d.Database)) db.Add(d.Database, d);
            }


            // loop through all CompassDecoder
            foreach (var database in db.Values)
            {
                // Every distinct database is paired with every distinct server. Lines for A/db1
                // and B/db2 test the keys A/db1, B/db1, A/db2 and B/db2, and only pairs that have
                // lines are kept.
                var dbname = database.Database;
                foreach (var server in svr.Values)
                {
                    var list = new List<CsvDecoder>();
                    var serverkey = string.Format("{0}/{1}", server.Server, dbname);
                    foreach (var d in valid)
                    {
                        if (d.Server == server.Server && d.Database == dbname) list.Add(d);
                    }
                    if (list.Count > 0)
                    {
                        // A group made of one line with setup number 0 or -1 is dropped. The
                        // header line alone under "ServerName/DatabaseName" ends up here.
                        if (list.Count == 1 && (list[0].SetupNumber == 0 || list[0].SetupNumber == -1))
                        {
                            continue;
                        }
                        servdatabase.Add(serverkey, list);
                    }
                }
            }
            /*-----------------------------------------------------------------------------*/
            #endregion

            CompassDb instance = null;
            if (contextNode != null)
            {
                instance = contextNode.Client as CompassDb;
                if (instance == null) return;
            }

            foreach (var serverkey in servdatabase.Keys)
            {
                // Only the group whose key equals the client's InfoKey is used.
                if (serverkey == instance.InfoKey)
                {
                    var badTags = new List<CsvDecoder>();

                    var listCsvTags = servdatabase[serverkey];
                    var setupTags = new List<string>();
                    // Info comes from GetClientHierachi. When it is null, the group is skipped and
                    // no message appears.
                    var setupInfo = instance.Info;
                    if (setupInfo != null)
                    {
                        foreach (var csvTag in listCsvTags)
                        {
                            int ms = -1;
                            string result = setupInfo.Getkey(csvTag.NodeName);
                            // Getkey returns an empty string for a node name not found in the
                            // tree.
                            if (result == string.Empty)
                            {
                                // NodeName not found in tree (Bad .csv file input) add to error list.
                                badTags.Add(csvTag);
                            }
                            else
                            {
                                // The machine state text is parsed against the enum registered for
                                // its server, falling back to GenericMachineStateType when none is
                                // registered.
                                var enumtype = CompassBackend.Instance.MSEnumTable.ContainsKey(csvTag.Server) ? CompassBackend.Instance.MSEnumTable[csvTag.Server] : typeof(IOCore.GenericMachineStateType);

                                try
                                {
                                    // Enum.Parse throws for text it cannot map to the enum. That
                                    // line is listed as bad and left out of the selection.
                                    ms = Convert.ToInt32(Enum.Parse(enumtype, csvTag.MachineState));
                                }
                                catch
                                {
                                    /* it s the Bad 0 machine state cases */
                                    badTags.Add(csvTag);
                                    continue;
                                }
                                // Only keys with exactly three '/'-separated parts get the machine
                                // state and setup number added. For example "a/b/c" with state 2
                                // and setup 12 becomes "a/b/c/2/12". Other keys are used as Getkey
                                // returned them.
                                if (result.Split(new[] { '/' }).Length == 3)
                                {
                                    // channel setup option.
                                    result = result + "/" + ms;
                                    result = result + "/" + csvTag.SetupNumber;
                                }
                                setupTags.Add(result);
                            }
                        }
                        // One message box sums up the result, and each bad line goes to the log.
                        // Lines whose machine state text is "0" or "(na)" are logged as illegal
                        // machine states, all others as unknown tags.
                        if (badTags.Count > 0)
                        {
                            MessageBox.Show("Errors detected in imported list, Please refer to log-file for details");
                            Log.Warn(string.Format("Imported Csv-file: {0} contains unknown Tag(s)", selectedFile));
                            foreach (var badTag in badTags)
                            {
                                if (badTag.MachineState == "0" || badTag.MachineState == "(na)")
                                {
                                    Log.Warn(string.Format(" ---> Illegal MachineState Tag: Server:{0} Database:{1} NodeName: {2} MachineState:{3} SetupNo:{4}", badTag.Server, badTag.Database, badTag.NodeName, badTag.MachineState, badTag.SetupNumber));
                                    Log.Warn(" ---> Machine State Tags are invalid when importing from csv-file");
                                }
                                else Log.Warn(string.Format(" ---> Unknown Tag: Server:{0} Database:{1} NodeName: {2} MachineState:{3} SetupNo:{4}", badTag.Server, badTag.Database, badTag.NodeName, badTag.MachineState, badTag.SetupNumber));
                            }
                        }
                        else
                        {
                            MessageBox.Show("Filter list successfully imported");
                        }
                        // The dialog opens with the resolved keys selected and primary, adapted
                        // and all measurements on. On OK, Showfilter saves it with FilterKey taken
                        // from the cloned context node.
                        var filter = new Filter(CompassBackend.Instance.Machinestate, instance.ClassicDb);
                        var newnode = (contextNode as TreeNode).Clone() as DBTreeNode;
                        filter.AdaptedMeas = true;
                        filter.PrimaryMeas = true;
                        filter.AllMeasurement = true;
                        filter.SetNodeSelection(setupTags, newnode);
                        Showfilter(instance, filter, newnode);
                    }
                }
            }
        }

        #endregion

        #region IImportExportPlugin Members

        /// <summary>
        /// Start, Stop, OnLoad and OnUnLoad do nothing, and IsInitialised and IsRunning always
        /// return true. Polling is driven only by each DBServer's timer, from Initialize until
        /// Cleanup.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        public bool IsInitialised()
        {
            return true;
        }

        public bool IsRunning()
        {
            return true;
        }

        public string PluginName
        {
            get { return typeof (CompassDBMain).FullName; }
        }

        public void OnLoad()
        {
        }

        public void OnUnLoad()
        {
        }

        public string PluginType
        {
            get { return typeof (CompassDBMain).FullName; }
        }

        /// <summary>
        /// The getter always returns null, and any value set is discarded.
        /// </summary>
        public IOCore.IPluginHost PluginHost
        {
            get { return null; }
            set { }
        }

        #endregion

        /// <summary>
        /// Polls one client on a System.Threading.Timer. Poll picks the read method from the
        /// client's Input. The first successful read while not Running is an initial read and
        /// raises Connected, and a failure while Running raises GoingOnline. Values are passed on
        /// only when newer than the last value sent for the same handle.
        /// </summary>
        internal class DBServer
        {
            public static readonly ILog Log = LogManager.GetLogger(typeof(DBServer));

            private CompassDBMain parent;
            private readonly System.Threading.Timer pollTimer;
            private string serviceUrl;
            private readonly CompassDb dbInstance;
            /// <summary>
            /// Decides whether the next SOAP poll is an initial read. It is set after a successful
            /// poll and cleared at start, by ResetConnection and after a failure.
            /// </summary>
            public bool Running;

            public DBServer(CompassDBMain parent, CompassDb dBinstance)
            {
                dbInstance = dBinstance;
                this.parent = parent;
                serviceUrl = dBinstance.Service;
                reader = new DBreader(dbInstance);
                Running = false;
                // The timer starts last, once reader and Running are set. The first poll comes one
                // period after construction, once the host has wired the events. Poll returns early
                // only while Tags is null or empty. UpdateRate is in seconds, so the default of 30
                // gives a 30000 ms period.
                pollTimer = new System.Threading.Timer(Poll, null, dBinstance.UpdateRate * 1000, dBinstance.UpdateRate * 1000);
            }

            public event IOCore.ConnectEventHandler ConnectionChanged;
            public event IOCore.DataHandler DataChangedCallBack;

            private void InvokeAlarmStateChangedCallBack(IOCore.AlarmStateItem[] data)
            {
                if(AlarmStateChangedCallBack != null) AlarmStateChangedCallBack(data);
            }

            public event IOCore.AlarmStateHandler AlarmStateChangedCallBack;

            /// <summary>
            /// Keyed by ClientHandle, holds the last value passed on for each handle. HandleList
            /// compares new timestamps against it.
            /// </summary>
            private readonly Hashtable dataHistory = new Hashtable();
            /// <summary>
            /// Thread-pool timer callbacks can overlap, so both request methods run under this lock
            /// to keep the history and read results consistent.
            /// </summary>
            private readonly Object pollLock = new Object();
            /// <summary>
            /// Keeps the result of the last InitialRead between polls. It is reused to fill in when
            /// an event read returns fewer values than there are tags.
            /// </summary>
            private Dictionary<string, IOCore.ScalarDataItem> lastMeasuredValues = new Dictionary<string, IOCore.ScalarDataItem>();
            /// <summary>
            /// Keeps the result of the last ReadEvents, as lists of values keyed by string.
            /// </summary>
            private Dictionary<string, List<IOCore.ScalarDataItem>> lastMeasuredValueArray = new Dictionary<string, List<IOCore.ScalarDataItem>>();
            private readonly DBreader reader;  // Response Management

            /// <summary>
            /// Disposing the timer stops further polls from being scheduled.
            /// </summary>
            public void CleanUp()
            {
                if(pollTimer != null) pollTimer.Dispose();
            }

            /// <summary>
            /// Poll the changes in the database
            /// </summary>
            /// <remarks>
            /// This method start an http request for unprocessed events,
            /// and process them, if any. Any values with timestamp <= last timestamp
            /// already added to the result are discarded.
            /// </remarks>
            /// <param name="afterconnect">This parameter indicates that it is the first time poll after connect</param>
            private void DoHttpRequest(Boolean afterconnect)
            {
                lock (pollLock)
                {
                    if (reader == null) return;
                    var result = new List<IOCore.ScalarDataItem>();
                    try
                    {
                        // Cast throws if any tag is not a DbMeasurementTag. The catch below logs
                        // that like any other read failure and rethrows.
                        var tags = dbInstance.Tags.Cast<DbMeasurementTag>().ToList();
                        if (tags.Count == 0) Log.Warn("dbInstance.Tags not reconized as database tags");
                        if(afterconnect)
                        {
                            lastMeasuredValues = reader.InitialRead(tags.ToArray());
                        }
                        else
                            lastMeasuredValueArray = reader.ReadEvents(tags.ToArray());
                    }
                    catch (Exception e)
                    {
                        Log.Debug("Problems requesting data from Server -> " + e.Message);
                        // The exception is rethrown so Poll can see the failure and switch the
                        // connection state to GoingOnline.
                        throw;
                    }
                        /* data */
                        foreach (var list in lastMeasuredValueArray.Values)
                            result.AddRange(HandleList(list));

                        // When the new events cover fewer values than there are tags, the last
                        // initial values are offered too, and HandleList drops any not newer than
                        // what was already sent. On the first poll after a connect,
                        // lastMeasuredValueArray is still empty, so the result comes entirely from
                        // the initial read.
                        if (result.Count < dbInstance.Tags.Length)
                            result.AddRange(HandleList(new List<IOCore.ScalarDataItem>(lastMeasuredValues.Values)));

                    // Subscribers are called while pollLock is still held, and they get an array
                    // even when it is empty.
                    if (DataChangedCallBack != null) DataChangedCallBack(result.ToArray());
                }
            }

            /// <summary>
            /// Skips null items and any value whose timestamp is not later than the stored one for
            /// its handle. With 10:00 stored, a new 10:00 value is dropped, while 10:01 is passed
            /// on and becomes the stored value.
            /// </summary>
            private List<IOCore.ScalarDataItem> HandleList(IEnumerable<IOCore.ScalarDataItem> list)
            {
                var result = new List<IOCore.ScalarDataItem>();
                foreach (var newvalue in list)
                {
                    if (newvalue == null) continue;
                    {
                        var oldvalue = dataHistory[newvalue.ClientHandle] as IOCore.ScalarDataItem;
                        if (oldvalue != null)
                            if (oldvalue.Timestamp >= newvalue.Timestamp)
                                continue;
                    }
                    UpdateHistory(newvalue);
                    result.Add(newvalue);
                }
                return result;
            }

            /// <summary>
            /// update a value in the latest updates hashtable
            /// </summary>
            /// <param name="newvalue">the new value, with new timestamp</param>
            private void UpdateHistory(IOCore.ScalarDataItem newvalue)
            {
                if (dataHistory.Contains(newvalue.ClientHandle)) dataHistory[newvalue.ClientHandle] = newvalue;
                else dataHistory.Add(newvalue.ClientHandle, newvalue);
            }

            /// <summary>
            /// For each tag, sends a random value in [0, 1) stamped with the current time and keyed
            /// by its setup's MeasurementKey. It bypasses dataHistory, so every call sends all
            /// tags.
            /// </summary>
            private void DoRandomRequest()
            {
                lock (pollLock)
                {
                    var data = new ArrayList();
                    var rnd = new Random();
                    foreach (var tag in dbInstance.Tags)
                    {
                        var val = new IOCore.ScalarDataItem {ClientHandle = (tag as DbMeasurementTag).Setup.MeasurementKey, Timestamp = DateTime.Now, Value = rnd.NextDouble()};
                        data.Add(val);
                    }
                    if (data.Count > 0)
                        if (DataChangedCallBack != null) DataChangedCallBack((IOCore.ScalarDataItem[])data.ToArray(typeof(IOCore.ScalarDataItem)));
                }
            }

            /// <summary>
            /// Clearing Running makes the next poll do an initial read and raise Connected again.
            /// </summary>
            public void ResetConnection()
            {
                Running = false;
            }

            private void ServiceInstance_ConnectionChanged(Object sender)
            {
                Running = false;
                if (ConnectionChanged != null) ConnectionChanged(dbInstance.Name, string.Empty, IOCore.ConnectionState.GoingOnline);
            }

            /// <summary>
            /// Runs on each timer tick, and does nothing while the client has no tags. Every
            /// exception is swallowed. Connected is raised only on the change from not running to
            /// running, and GoingOnline only on the change back, so repeated failures raise it
            /// once.
            /// </summary>
            private void Poll(Object state)
            {
                try
                {
                    if (dbInstance.Tags == null || dbInstance.Tags.Length == 0) return;
                    switch (dbInstance.Input)
                    {
                        case InputType.RandomTest:
                            DoRandomRequest();
                            break;
                        case InputType.SoapRequest:
                            // !Running selects an initial read for the first poll and for the
                            // first poll after a failure or reset.
                            DoHttpRequest(!Running);
                            break;
                    }
                    if (!Running)
                    {
                        Running = true;
                        if (ConnectionChanged != null) ConnectionChanged(dbInstance.Name, string.Empty, IOCore.ConnectionState.Connected);
                    }
                }
                catch
                {
                    if (Running)
                    {
                        Running = false;
                        if (ConnectionChanged != null) ConnectionChanged(dbInstance.Name, string.Empty, IOCore.ConnectionState.GoingOnline);
                    }
                }
            }
        }
    }
}
