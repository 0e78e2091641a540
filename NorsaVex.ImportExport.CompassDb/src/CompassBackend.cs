/*
 * Keeps one shared cache of SetupInfo objects under "cvm/database" keys, builds them on demand
 * after probing the server's backend version, and answers node, display and limit lookups from
 * that cache. CompassDb is a serializable import client: its deserialization constructor puts its
 * stored SetupInfo back into the cache, and UpdateTags fills new tags through the backend's key
 * lookups. DbMeasurementTag holds three identifiers (node name, machine state, setup number), and
 * its Validate checks them against the key of its DisplayValue. DbIdentifier picks the
 * machine-state enum for the tag's server from the table that version probing fills, and NodeKey
 * splits those slash-separated keys into parts. The backend's info, ms, isWindowsCVM and
 * bypassBackend fields are shared by all calls, so a setup must be created before key lookups
 * return anything other than their fallbacks.
 */
using System;
using System.Text;
using System.Collections.Generic;


using System.Resources;
using System.Xml.Serialization;
using System.Windows.Forms;


using NorsaVex.Compass;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.CompassDb.Setup;
using NorsaVex.ImportExport.CompassDb.Data;

using log4net;


namespace NorsaVex.ImportExport.CompassDb
{
    #region BackendConnection
    /// <summary>
    /// Reached through Instance. The lookups below read from setupTable, and most of them also
    /// overwrite the shared info field.
    /// </summary>
    public sealed class CompassBackend
    {

        public class OkValueItem
        {
            public string ClientHandle;

            public DateTime TimeStamp;

            public bool Ok;
        }

        #region Singleton Constructor
        public CompassBackend() { }
        #endregion

        #region Member Fields
        /// <summary>
        /// Keys have the form "cvm/database", the same format CompassDb.InfoKey produces. Values
        /// come from the CreateClient overloads, GetBackendInfo, GetNewHierachi, or a deserialized
        /// client through CreateClientInfo.
        /// </summary>
        private readonly Dictionary<string, SetupInfo> setupTable = new Dictionary<string, SetupInfo>();
        /// <summary>
        /// Maps a cvm to the backend version that InitBackendVersion found. The URL builders use
        /// fallbackVersion for a cvm that is missing here.
        /// </summary>
        private readonly Dictionary<string, string> versionTable = new Dictionary<string, string>();
        /// <summary>
        /// Maps a cvm to an enum type built at runtime from that server's user-defined
        /// machine-state names. DbIdentifier.GetRuntimeEnum reads it by server name.
        /// </summary>
        public Dictionary<string, Type> MSEnumTable = new Dictionary<string, Type>();
        /// <summary>
        /// The setup most recently found or created. Nearly every lookup reassigns it, so its value
        /// depends on the last call made.
        /// </summary>
        private SetupInfo info;
        private MachineState ms;
        /// <summary>
        /// Rewritten by each InitBackendVersion call, even for a cvm already cached, so it reflects
        /// the cvm probed last. GetPrimaryMsIndex reads it.
        /// </summary>
        private bool isWindowsCVM;
        /// <summary>
        /// When true, setup creation skips the tree fetch and GetDatabases sends no request.
        /// CleanUp and ResetConnectionState clear it for every server at once.
        /// </summary>
        private bool bypassBackend = false;
        /// <summary>
        /// Read from application configuration once, when the field is initialized. It is used for
        /// any cvm that has no version in versionTable.
        /// </summary>
        private readonly string fallbackVersion = Appreader.GetApplicationValue("SupportedInterfaceVersion");
        #endregion

        #region Singleton Property

        static readonly CompassBackend localInstance = new CompassBackend();

        private static readonly ILog log = LogManager.GetLogger(typeof(CompassBackend));

        public static CompassBackend Instance
        {
            get
            {
                return localInstance;
            }
        }
        #endregion


        public bool ClientExist(string infokey)
        {
            return setupTable.ContainsKey(infokey);
        }
        /// <summary>
        /// Ignores a null setup and keeps the first entry for a key. The CompassDb deserialization
        /// constructor calls it so a restored client's setup is reused instead of being fetched
        /// again.
        /// </summary>
        public void CreateClientInfo(string infokey, SetupInfo thisInfo)
        {
            if (thisInfo != null && !setupTable.ContainsKey(infokey)) setupTable.Add(infokey, thisInfo);
        }
        /// <summary>
        /// Builds the key from the cvm and database arguments. If the client already carries an
        /// Info, that Info is registered first (when the key is free), so the lookup below finds it
        /// and no server query happens.
        /// </summary>
        public SetupInfo CreateClient(CompassDb client, string cvm, string database)
        {
            string key = string.Format("{0}/{1}", cvm, database);
            if (client.Info != null)
            {
                if (!setupTable.ContainsKey(key)) setupTable.Add(key, client.Info);
            }
            if (setupTable.ContainsKey(key))
            {
                info = setupTable[key];
            }
            else
            {
                // Runs before the setup is built so the bypass flag tested below reflects this
                // cvm. Its return value is not checked, so a failed probe still caches a setup.
                InitBackendVersion(cvm);
                info = new SetupInfo(client, cvm, database);
                setupTable.Add(key, info);
                if (!BypassBackend)
                {
                    // When the server returns no tree, the setup stays cached with no display
                    // data.
                    PlantTreeNode[] Ptree = info.GetTreeInfo(database);
                    if (Ptree != null)
                    {
                        info.InitDisplayData(Ptree);
                    }
                }
            }
            return info;

        }
        /// <summary>
        /// Works like the CompassDb overload, except that no setup is taken from the client, so an
        /// uncached key always probes the server and builds a new setup.
        /// </summary>
        public SetupInfo CreateClient(ImportClient client, string cvm, string database)
        {
            string key = string.Format("{0}/{1}", cvm, database);
            if (setupTable.ContainsKey(key))
            {
                info = setupTable[key];
            }
            else
            {
                InitBackendVersion(cvm);
                info = new SetupInfo(client, cvm, database);
                setupTable.Add(key, info);
                if (!BypassBackend)
                {
                    PlantTreeNode[] Ptree = info.GetTreeInfo(database);
                    if (Ptree != null)
                    {
                        info.InitDisplayData(Ptree);
                    }
                }
            }
            return info;

        }
        /// <summary>
        /// Returns null when either part is empty. Otherwise it caches a client-less setup, filled
        /// from the server tree like CreateClient's, since they share the "cvm/database" entry.
        /// </summary>
        public SetupInfo GetBackendInfo(string cvm, string database)
        {
            if (string.IsNullOrEmpty(cvm) || string.IsNullOrEmpty(database)) return null;
            string key = string.Format("{0}/{1}", cvm, database);
            if (setupTable.ContainsKey(key))
            {
                info = setupTable[key];
            }
            else
            {
                InitBackendVersion(cvm);
                info = new SetupInfo(null, cvm, database);
                setupTable.Add(key, info);
                if (!BypassBackend) info.InitDisplayData(info.GetTreeInfo(database));
            }
            return info;

        }
        /// <summary>
        /// Removing the entry makes the next CreateClient for this key build and fetch again. The
        /// versionTable and MSEnumTable entries remain, so a later InitBackendVersion for the same
        /// cvm returns at once without testing bypass again.
        /// </summary>
        public void CleanUp(string cvm, string database)
        {
            string key = string.Format("{0}/{1}", cvm, database);
            if (setupTable.ContainsKey(key)) setupTable.Remove(key);
            bypassBackend = false;
        }

        /// <summary>
        /// The cache is keyed by client.InfoKey here, not by cvm and database. The method returns
        /// null only when it has just created the setup, the backend is not bypassed and the tree
        /// fetch gave null; that setup stays cached anyway.
        /// </summary>
        public ImportNode GetNewHierachi(ImportClient client, string cvm, string database)
        {
            if (setupTable.ContainsKey(client.InfoKey))
            {
                info = setupTable[client.InfoKey];
            }
            else
            {
                InitBackendVersion(cvm);
                info = new SetupInfo(client, cvm, database);
                setupTable.Add(client.InfoKey, info);
                if (!BypassBackend)
                {
                    PlantTreeNode[] Ptree = info.GetTreeInfo(database);
                    if (Ptree != null)
                    {
                        info.InitDisplayData(Ptree);
                    }
                    else return null;
                }
            }
            // The hierarchy path uses the client's name, not the database: cvm "srv" with client
            // name "Pump" gives "srv/Pump".
            return info.GetHierachi(client, string.Format("{0}/{1}", cvm, client.Name));
        }
        /// <summary>
        /// Resolves the channel key from the tag's node name in the cached setup. An unknown client
        /// key returns "1".
        /// </summary>
        public string GetNodeId(string clientInfokey, MeasurementTag tag)
        {
            if (setupTable.ContainsKey(clientInfokey))
            {
                info = setupTable[clientInfokey];
                return info.GetChannelKey(tag.GetNodeName());
            }
            else return "1";
        }
        /// <summary>
        /// Returns an empty string when the client key is not cached. UpdateTags drops any new tag
        /// that gets an empty key.
        /// </summary>
        public string GetNodeKey(string clientInfokey, MeasurementTag tag)
        {
            if (setupTable.ContainsKey(clientInfokey))
            {
                info = setupTable[clientInfokey];
                return info.GetNodeKey(tag);
            }
            else return string.Empty;
        }
        public string GetAlarmNodeKey(string cvm, string database, string alarmNode)
        {
            string key = string.Format("{0}/{1}", cvm, database);
            string kstart = string.Empty;
            if (setupTable.ContainsKey(key))
            {
                info = setupTable[key];
                return info.GetAlarmNodeKey(alarmNode);
            }
            else return kstart != string.Empty ? string.Format("{0}/3/0", kstart) : string.Empty;
        }
        /// <summary>
        /// Does not call InitBackendVersion, so the request uses the cached version for this cvm or
        /// the fallback. When the backend is bypassed, an empty list comes back without any
        /// request.
        /// </summary>
        public List<DatabaseIdentifier> GetDatabases(string cvm)
        {
            List<DatabaseIdentifier> found = new List<DatabaseIdentifier>();

            logview logView = new logview();
            logView.Url = SetupUrl(cvm);

            if (!BypassBackend)
            {
                try
                {
                    // Each node returned becomes one database entry. If a call fails part way, the
                    // entries already added are kept, and the failure is logged as a warning
                    // instead of being thrown.
                    PlantTreeNode[] dbInfo = logView.GetTree(new string[] { cvm }, 1, 0.0);
                    foreach (PlantTreeNode node in dbInfo)
                    {
                        DatabaseIdentifier ident;
                        // The database name is the second part of the node key: "srv/plantA/7"
                        // gives "plantA". Nodes on the XPCMM line are marked Vc6000, and all
                        // others Classic.
                        if (node.nodeLine == NodeLine.XPCMM) ident = new DatabaseIdentifier { DBName = new NodeKey(node.nodeKey).Database, DBType = DatabaseType.Vc6000 };
                        else ident = new DatabaseIdentifier { DBName = new NodeKey(node.nodeKey).Database, DBType = DatabaseType.Classic };
                        found.Add(ident);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("An attemp to find database list failed CVM " + cvm + ":" + ex.Message);
                }
            }
            return found;
        }

        public ImportNode GetTreeNode(string infoKey, string filterKey)
        {
            if (setupTable.ContainsKey(infoKey)) info = setupTable[infoKey];
            return info != null ? info.NodeData(filterKey) : null;
        }


        /// <summary>
        /// The first two slash-separated parts of the measurement key select the setup:
        /// "srv/db/12/3/0" selects "srv/db". A key with fewer than two parts throws
        /// IndexOutOfRangeException.
        /// </summary>
        public DisplayValue[] AllDisplayValues(string key)
        {
            string[] pars = key.Split('/');
            string infokey = string.Format("{0}/{1}", pars[0], pars[1]);
            if (setupTable.ContainsKey(infokey)) info = setupTable[infokey];
            return info != null ? info.DisplayValues : null;
        }

        /// <summary>
        /// Uses the same two-part key selection as AllDisplayValues, then passes the full key to
        /// the setup's DisplayData.
        /// </summary>
        public DisplayValue GetDisplayValue(string key)
        {
            string[] pars = key.Split('/');
            string infokey = string.Format("{0}/{1}", pars[0], pars[1]);
            if (setupTable.ContainsKey(infokey)) info = setupTable[infokey];
            return info != null ? info.DisplayData(key) : null;
        }
        /// <summary>
        /// Uses the same two-part key selection, then returns the limits that the setup holds for
        /// the full key.
        /// </summary>
        public ScalarLimits GetLimitValue(string key)
        {
            string[] pars = key.Split('/');
            string infokey = string.Format("{0}/{1}", pars[0], pars[1]);
            if (setupTable.ContainsKey(infokey)) info = setupTable[infokey];
            return info != null ? info.ScalarLimit(key) : null;
        }

        public MachineState Machinestate
        {
            get { return ms; }
            set { ms = value; }
        }
        public void ResetConnectionState()
        {
            bypassBackend = false;
        }
        public bool BypassBackend
        {
            get
            {
                return bypassBackend;
            }
        }


#region Version control and URL handling
        /// <summary>
        /// Each of the four URL builders joins the cvm host and the version (cached, or fallback)
        /// into the same path, and only the final service name differs.
        /// </summary>
        public string SetupUrl(string cvm)
        {
            string version = versionTable.ContainsKey(cvm) ? versionTable[cvm] : fallbackVersion;
            return string.Format("http://{0}/cgi-bin/compass_ie/{1}/LogViewServer", cvm, version);
        }
        public string PlotUrl(string cvm)
        {
            string version = versionTable.ContainsKey(cvm) ? versionTable[cvm] : fallbackVersion;
            return string.Format("http://{0}/cgi-bin/compass_ie/{1}/plotServer", cvm, version);
        }
        public string PreferenceUrl(string cvm)
        {
            string version = versionTable.ContainsKey(cvm) ? versionTable[cvm] : fallbackVersion;
            return string.Format("http://{0}/cgi-bin/compass_ie/{1}/userServer", cvm, version);
        }
        public string WebImportUrl(string cvm)
        {
            string version = versionTable.ContainsKey(cvm) ? versionTable[cvm] : fallbackVersion;
            return string.Format("http://{0}/cgi-bin/compass_ie/{1}/impServer", cvm, version);
        }

        /// <summary>
        /// The order matters. The Windows check runs on every call, a cached version returns true
        /// before bypass is tested, and a bypass returns false with no message. Otherwise it tries
        /// the version the server reports, then "3.4", then "3.2". On success it caches
        /// check.Version, replaces ms with a new MachineState and builds the per-cvm enum once.
        /// </summary>
        public bool InitBackendVersion(string cvm)
        {
            CVMCheck check = new CVMCheck(cvm);
            isWindowsCVM = check.CheckCvm(cvm);
            if (versionTable.ContainsKey(cvm)) return true;
            // The assignment sets the shared bypass flag on every probe that reaches this line,
            // including to false.
            if ((bypassBackend = check.ShouldBypass(cvm))) return false;
            bool ok = check.BackendVersionFound(cvm);
            if (!ok) ok = check.VerifyConnection("3.4");
            if (!ok) ok = check.VerifyConnection("3.2");
            if (ok)
            {
                if (!versionTable.ContainsKey(cvm)) versionTable.Add(cvm, check.Version);
                ms = new MachineState();
                List<string> machinestates = ms.GetUserDefinedNames(cvm);
                // The enum is built only the first time a cvm succeeds. Later name changes on the
                // server are not picked up while the entry exists.
                if (!MSEnumTable.ContainsKey(cvm)) MSEnumTable.Add(cvm, RuntimeEnumBuilder.CreatenewEnum(machinestates, "NorsaVex.ImportExport.UserMachineStates"));
                return true;
            }
            else
            {
                // A failed probe caches nothing, so the next call for this cvm probes the server
                // again and can show the dialog again.
                MessageBox.Show(string.Format("Unable to detect backend version on {0}. Must be version 3.2, 3.4 or 3.6 for compatibility !", cvm));
                return false;
            }
        }
        /// <summary>
        /// The choice follows isWindowsCVM, which belongs to the most recently probed cvm, not to
        /// any particular client.
        /// </summary>
        public int GetPrimaryMsIndex()
        {
            return isWindowsCVM ? 8 : 3;
        }
#endregion
    }
    #endregion

    [Serializable]
    public class MeasurementValue
    {
        public static Single InvalidValue
        {
            get { return -1.0e37F; }
        }
    }

    /// <summary>
    /// Parts by position: 0 is the server, 1 the database, 2 the node id, 3 the machine state and 4
    /// the setup number. For example, "srv/db/12/3/0" gives Server "srv", Database "db", NodeId 12,
    /// MachineState 3 and SetupNo 0. A missing part gives "???" or -1.
    /// </summary>
    public class NodeKey
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NodeKey));

        readonly string key;
        readonly string[] parts;

        /// <summary>
        /// A null key leaves parts null, so the getters answer with their fallbacks.
        /// </summary>
        public NodeKey(string key)
        {
            this.key = key;
            parts = key != null ? key.Split('/') : null;
        }

        /// <summary>
        /// Splitting a non-null string always yields at least one element, so parts[0] exists; an
        /// empty key gives Server "".
        /// </summary>
        public string Server { get { return parts != null ? parts[0] : "???"; } }
        public string Database { get { return parts != null && parts.Length > 1 ? parts[1] : "???"; } }
        public int NodeId
        {
            get
            {
                int id = -1;
                if (parts != null && parts.Length > 2)
                {
                    try
                    {
                        // A part that is not numeric makes int.Parse throw. The exception is
                        // caught and logged at info level, and -1 is returned; "srv/db/x" gives
                        // NodeId -1.
                        id = int.Parse(parts[2]);
                    }
                    catch { Log.Info("NodeId not recognized as int"); }
                }
                return id;
            }
        }
        public int MachineState
        {
            get
            {
                int id = -1;
                if (parts != null && parts.Length > 3)
                {
                    try
                    {
                        id = int.Parse(parts[3]);
                    }
                    catch { Log.Info("Machinestate not recognized as int"); }
                }
                return id;
            }
        }
        public int SetupNo
        {
            get
            {
                int id = -1;
                if (parts != null && parts.Length > 4)
                {
                    try
                    {
                        id = int.Parse(parts[4]);
                    }
                    catch { Log.Info("Setup number not recognized as int"); }
                }
                return id;
            }
        }

        public override string ToString()
        {
            return key;
        }
    }

    [Serializable]
    public class DatabaseIdentifier
    {
        public DatabaseType DBType;
        public string DBName;
    }

    /// <summary>
    /// The import client for one cvm/database pair. Its InfoKey has the same "cvm/database" format
    /// as the backend's keys, so it can look up the shared setup.
    /// </summary>
    [Serializable]
    public class CompassDb : ImportClient, ICompassSetup
    {
        /// <summary>
        /// GetObjectData does not write this field, so it is not restored after deserialization.
        /// </summary>
        [NonSerialized]
        [GuiHidden]
        public DBTreeNode FilterNode;
        [GuiReadonly]
        public string CVM { get; set; } 
        [GuiReadonly]
        public string Database { get; set; }
        [GuiReadonly]
        public string Service { get; set; }
        [GuiHidden]
        public InputType Input { get; set; } //Mechanical or electrical measurements
        [GuiHidden]
        public OutputType Output { get; set; } //Continious or manual output
        [GuiHidden]
        public List<string> NodeFilter { get; set; }
        [GuiHidden]
        public List<MeasName> MeasNameFilter { get; set; }
        [GuiHidden]
        public List<int> MachineStateFilter { get; set; }
        [GuiHidden]
        public bool Primary { get; set; }
        [GuiHidden]
        public bool Adapted { get; set; }
        [GuiHidden]
        public bool AllMeas { get; set; }
        [GuiHidden]
        public int SingleMeas { get; set; }
        [GuiHidden]
        public string FilterKey { get; set; }
        [GuiHidden]
        public bool ClassicDb { get; set; }
        [GuiHidden]
        public SetupInfo Info;
        [GuiHidden]
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CompassDb));
        [GuiHidden]
        public sealed override string InfoKey { get { return string.Format("{0}/{1}", CVM, Database); } }
        [GuiDisplay ("Include Tags on sheet")]
        public sealed override YesNoType IncludeTagsOnSheet  {get;set;}
        
        [GuiHidden]
        public PlantTreeNode[] Nodes;

        /// <summary>
        /// MeasNameFilter and MachineStateFilter are left null here, and Tags is left to the base
        /// class.
        /// </summary>
        public CompassDb()
        {
            RequiredImportType = typeof(CompassDBMain);
            NodeFilter = new List<string>();
            Primary = true;
            Adapted = true;
            AllMeas = true;
            SingleMeas = 1;
            IncludeTagsOnSheet = YesNoType.Yes;
            FilterKey = string.Empty;
        }

        /// <summary>
        /// Info is registered with the backend only after CVM and Database have been read, because
        /// InfoKey is built from them. If the backend already holds a setup for that key, the
        /// backend keeps its own entry.
        /// </summary>
        public CompassDb(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            CVM = info.GetString("CVM");
            Database = info.GetString("Database");
            Service = info.GetString("Service");
            Input = (InputType)info.GetValue("Input", typeof(InputType));
            Output = (OutputType)info.GetValue("Output", typeof(OutputType));
            IncludeTagsOnSheet = (YesNoType)info.GetValue("IncludeTagsOnSheet", typeof(YesNoType));
            NodeFilter = (List<string>)info.GetValue("NodeFilter", typeof(List<string>));
            MeasNameFilter = (List<MeasName>)info.GetValue("MeasNameFilter", typeof(List<MeasName>));
            MachineStateFilter = (List<int>)info.GetValue("MachineStateFilter", typeof(List<int>));
            Primary = info.GetBoolean("Primary");
            Adapted = info.GetBoolean("Adapted");
            AllMeas = info.GetBoolean("AllMeas");
            SingleMeas = info.GetInt32("SingleMeas"); 
            FilterKey = info.GetString("FilterKey");
            ClassicDb = info.GetBoolean("ClassicDb");
            Info = (SetupInfo)info.GetValue("Info", typeof(SetupInfo));
            CompassBackend.Instance.CreateClientInfo(this.InfoKey, Info);
            Nodes = (PlantTreeNode[])info.GetValue("Nodes", typeof(PlantTreeNode[]));
        }

        /// <summary>
        /// Every name written here must match a name read in the deserialization constructor. A
        /// missing name makes deserialization throw.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("CVM", CVM);
            info.AddValue("Database", Database);
            info.AddValue("Service", Service);
            info.AddValue("Input", Input);
            info.AddValue("Output", Output);
            info.AddValue("IncludeTagsOnSheet", IncludeTagsOnSheet);
            info.AddValue("NodeFilter", NodeFilter);
            info.AddValue("MeasNameFilter", MeasNameFilter);
            info.AddValue("MachineStateFilter", MachineStateFilter);
            info.AddValue("Primary", Primary);
            info.AddValue("Adapted", Adapted);
            info.AddValue("AllMeas", AllMeas);
            info.AddValue("SingleMeas", SingleMeas);
            info.AddValue("FilterKey", FilterKey);
            info.AddValue("ClassicDb", ClassicDb);
            info.AddValue("Info", Info);
            info.AddValue("Nodes", Nodes);
        }

        /// <summary>
        /// Incoming tags that match a current tag by Input keep that tag object and its Setup, and
        /// take the new Input and Output. Tags that do not match get their DisplayValue from the
        /// backend. Current tags that are not among the incoming ones are removed.
        /// </summary>
        public override void UpdateTags(MeasurementTag[] measTags)
        {
            if (Tags != null)
            {
                List<DbMeasurementTag> updatedtags = new List<DbMeasurementTag>();
                List<MeasurementTag> newtags = new List<MeasurementTag>();
                foreach (MeasurementTag tag in measTags)
                {
                    DbMeasurementTag localtag = GetLocalTag(tag);
                    if (localtag != null)
                    {
                        localtag.Input = tag.Input;
                        localtag.Output = tag.Output;
                        updatedtags.Add(localtag);
                    }
                    else newtags.Add(tag);
                }
                foreach (MeasurementTag tag in newtags)
                {
                    string key = CompassBackend.Instance.GetNodeKey(this.InfoKey, tag);
                    // An empty key means the client's setup is not cached or the tag has no node
                    // there, so the tag is dropped silently.
                    if (key != string.Empty)
                    {
                        DisplayValue display = CompassBackend.Instance.GetDisplayValue(key);
                        DbMeasurementTag newtag = new DbMeasurementTag(tag) { Setup = display };
                        updatedtags.Add(newtag);
                    }
                }
                Tags = updatedtags.ToArray();
            }
            else base.UpdateTags(measTags);
        }

        /// <summary>
        /// Collects messages instead of throwing. An update rate above 600 seconds fails. Each
        /// faulty tag adds a header line with its 1-based position, followed by the tag's own
        /// messages.
        /// </summary>
        public List<string> Validate()
        {
            List<string> invalids = new List<string>();
            if (string.IsNullOrEmpty(CVM)) invalids.Add(string.Format("Compass DB: CVM Name is missing !"));
            if (UpdateRate > 600) invalids.Add(string.Format("Compass DB: Udate rate must be lower than 10 minutes (600 sec.) !"));
            if (Tags != null && Tags.Length > 0)
            {
                int nr = 1;
                // The loop variable's type casts every tag to DbMeasurementTag, so a tag of any
                // other type throws InvalidCastException.
                foreach (DbMeasurementTag tag in Tags)
                {
                    if (tag.Validate().Count > 0)
                    {
                        invalids.Add(string.Format("Compass DB: Error(s) in Tag ({0}) line {1} !", Name, nr));
                        invalids.AddRange(tag.Validate());
                    }
                    nr++;
                }
            }
            return invalids;
        }

        /// <summary>
        /// Expects Tags to be non-null. It returns the first tag whose Input equals the given one,
        /// or null when the match is not a DbMeasurementTag.
        /// </summary>
        private DbMeasurementTag GetLocalTag(MeasurementTag tag)
        {
            foreach (MeasurementTag local in Tags)
                if (local.Input.Equals(tag.Input))
                    return local as DbMeasurementTag;
            return null;
        }

        #region ImportClient implementation
        public override MeasurementTag GetMeasurementObject()
        {
            return new DbMeasurementTag();
        }

        /// <summary>
        /// An index that is negative or out of range gets a fresh empty tag instead of an
        /// exception.
        /// </summary>
        public override MeasurementTag GetMeasurementObject(int index)
        {
            if (index >= 0 && Tags != null && Tags.Length > index) return Tags[index];
            else return new DbMeasurementTag();
        }

        /// <summary>
        /// Compares fields by reflection, then tag sets. The same array is equal at once; separate
        /// arrays are equal when they have the same count and each tag has a match by Input.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CompassDb)
            {
                CompassDb comp = obj as CompassDb;
                ReflectChanges changes = new ReflectChanges(this, comp);
                string[] alterations;
                bool changed = changes.HasChanged(out alterations);
                // The field differences that reflection finds are logged at debug level before the
                // result is decided.
                if (alterations != null) foreach (string mess in alterations) Log.Debug(mess);
                if (changed) return false;
                if ((Tags != null && comp.Tags == null) || (Tags == null && comp.Tags != null)) return false;
                if (Tags != null && comp.Tags != null)
                    if (Tags.Equals(comp.Tags))
                        return true;
                if (Tags == null && comp.Tags == null) return true;
                if (Tags != null && comp.Tags != null)
                {
                    // Matching only runs from comp's tags into this object's tags. This [A, B]
                    // against comp [A, A] compares equal, while this [A, A] against comp [A, B]
                    // does not.
                    if (!(Tags.Length == comp.Tags.Length)) return false;
                    foreach (DbMeasurementTag otherTag in comp.Tags)
                        if (GetLocalTag(otherTag) == null)
                            return false;
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Returns the base hash, so it does not depend on the fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #region ICompassSetup 


        /// <summary>
        /// Builds the whole AllSetup array on each read just to test whether any tag has a Setup.
        /// </summary>
        [GuiHidden]
        public bool SetupDefined { get { return AllSetup.Length > 0; } }
        [GuiHidden]
        public List<string> ChannelNames { get { return new List<string>(); } }

        #endregion

        /// <summary>
        /// Null Tags is treated as empty. It returns the first tag's Setup whose MeasurementKey
        /// equals nodeKey, or null when none does.
        /// </summary>
        public DisplayValue Setup(string nodeKey)
        {
            foreach (DbMeasurementTag tag in Tags ?? new MeasurementTag[0])
            {
                if (tag.Setup != null && tag.Setup.MeasurementKey == nodeKey) return tag.Setup;
            }
            return null;
        }

        public DisplayValue[] AllSetup
        {
            get
            {
                List<DisplayValue> setups = new List<DisplayValue>();
                foreach (DbMeasurementTag tag in Tags ?? new MeasurementTag[0])
                {
                    if (tag.Setup != null) setups.Add(tag.Setup);
                }
                return setups.ToArray();
            }
        }
    }

    /// <summary>
    /// A node either stands for a database or folder (no tag) or wraps one measurement tag,
    /// depending on the constructor used.
    /// </summary>
    [Serializable]
    public class DBTreeNode : ImportNode
    {
        readonly DbMeasurementTag nodeTag;
        public DBTreeNode(string database, ImportClient client)
            : base(database, client)
        {
            NodeKey = string.Empty;
        }
        public DBTreeNode(DbMeasurementTag tag, ImportClient client)
            : base(tag.GetNodeName(), client)
        {
            NodeKey = string.Empty;
            nodeTag = tag;
            Tag = tag;
        }
        /// <summary>
        /// Takes the last three segments of FullPath: "A\B\C\D" gives "B\C\D". A path with fewer
        /// than three segments gives an empty string.
        /// </summary>
        public string MeasPath
        {
            get
            {
                string path = string.Empty;
                if (FullPath.Split('\\').Length >=3)
                {
                    string[] parts = FullPath.Split('\\');
                    path = string.Format("{0}\\{1}\\{2}", parts[parts.Length - 3], parts[parts.Length - 2], parts[parts.Length - 1]);
                }
                return path;
            }
        }
        public string NodeKey { get; set; }
        public override string FilterKey
        {
            get
            {
                return FullPath;
            }
        }
        /// <summary>
        /// Copies through the name constructor, so the clone has no nodeTag. On the clone,
        /// IsMeasNode is false and MeasNode is null, although Tag is copied. Children are cloned
        /// recursively, and each must be a DBTreeNode or the cast throws.
        /// </summary>
        public override object Clone()
        {
            DBTreeNode newnode = new DBTreeNode(base.Text, Client) { NodeKey = this.NodeKey, Tag = base.Tag };
            foreach (DBTreeNode node in Nodes)
            {
                DBTreeNode child = node.Clone() as DBTreeNode ?? new DBTreeNode("unknown", Client);
                if (child != null) newnode.Nodes.Add(child);
            }
            return newnode;
        }
        public override bool IsMeasNode
        {
            get
            {
                return nodeTag == null ? false : true;
            }
        }
        public override MeasurementTag MeasNode
        {
            get
            {
                return nodeTag;
            }
        }
    }
    [Serializable]
    public class DbIdentifier : Identifier
    {
        public DbIdentifier()
            : base()
        {
        }
        /// <summary>
        /// For serialization
        /// </summary>
        public DbIdentifier(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Restores the link back to the owning tag, which GetRuntimeEnum needs to find the
            // tag's server.
            Tag = info.GetValue("Tag", typeof(DbMeasurementTag)) as DbMeasurementTag;
        }
        [ReflectIgnore]
        public DbMeasurementTag Tag { get; set; }
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Tag", Tag);
        }
        /// <summary>
        /// Prefers the enum built for this tag's server. If that server's version was never
        /// initialized, it falls back to the base enum.
        /// </summary>
        public override Type GetRuntimeEnum(string typeName)
        {
            Type runtime = null;
            DbMeasurementTag measTag = Tag;
            if (measTag != null && measTag.Setup != null)
            {
                // The server is the first part of the setup's KeyIdentifier. TryGetValue leaves
                // runtime null when that cvm has no enum.
                string cvm = new NodeKey(measTag.Setup.KeyIdentifier).Server;
                CompassBackend.Instance.MSEnumTable.TryGetValue(cvm, out runtime);
            }
            if (runtime != null) return runtime;
            return base.GetRuntimeEnum(typeName);
        }
    }

    [Serializable]
    public class DbMeasurementTag : MeasurementTag
    {
        /// <summary>
        /// Special constructor for serializing
        /// This constructor is necessary because this class is serializable.
        /// </summary>
        protected DbMeasurementTag(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            Setup = (DisplayValue)info.GetValue("Setup", typeof(DisplayValue));
        }
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Setup", Setup);
        }

        /// <summary>
        /// The identifiers sit in fixed slots: 0 is the node name, 1 the machine state (a runtime
        /// enum) and 2 the setup number. GetNodeName, GetMachineState and GetSetupNo read these
        /// slots by index. Each identifier points back to this tag so it can reach Setup.
        /// </summary>
        public DbMeasurementTag() 
        {
            Input = new InputTag();
            Input.Identifiers = new DbIdentifier[3];
            Input.Identifiers[0] = new DbIdentifier();
            Input.Identifiers[1] = new DbIdentifier();
            Input.Identifiers[2] = new DbIdentifier();
            Input.Identifiers[0].IdType = typeof(string);
            Input.Identifiers[0].IdName = "NodeName";
            ((DbIdentifier)Input.Identifiers[0]).Tag = this;
            Input.Identifiers[1].IdType = typeof(GenericMachineStateType);
            Input.Identifiers[1].IdQualifier = Qualifier.RuntimeEnum;
            Input.Identifiers[1].IdName = "MachineState";
            ((DbIdentifier)Input.Identifiers[1]).Tag = this;
            Input.Identifiers[2].IdType = typeof(int);
            Input.Identifiers[2].IdName = "SetupNumber";
            ((DbIdentifier)Input.Identifiers[2]).Tag = this;
        }
        /// <summary>
        /// Takes Input and Output from the given tag without building the three identifier slots,
        /// so the identifiers are whatever that tag already had.
        /// </summary>
        public DbMeasurementTag(MeasurementTag basetag)
        {
            Input = basetag.Input; Output = basetag.Output;
        }
        /// <summary>
        /// Prefers the node name from the server setup, and falls back to the identifier's value
        /// while no Setup is attached.
        /// </summary>
        public string GetChannelName()
        {
            if (Setup != null)
                return Setup.NodeName;
            else return GetNodeName();
        }
        public override string GetNodeName()
        {
            return Input.Identifiers[0].IdValue;
        }

        public override bool IsProtected()
        {
            return true;
        }
        /// <summary>
        /// Parses the value in slot 1 against the enum for this tag's server, or the base enum. A
        /// null enum or an unknown name gives -1. Enum.Parse also accepts numeric strings.
        /// </summary>
        public int GetMachineState()
        {
            int machinestate = -1;
            try
            {
                Type runtimeEnum = Input.Identifiers[1].GetRuntimeEnum("NorsaVex.ImportExport.UserMachineStates");
                machinestate = (int)Enum.Parse(runtimeEnum, Input.Identifiers[1].IdValue);
            }
            catch { Log.Info("Machinestate enum not recognized"); }
            return machinestate;
        }
        /// <summary>
        /// A value that cannot be parsed gives 0, not NodeKey's -1. So "x" matches a key whose
        /// setup part is 0 in Validate.
        /// </summary>
        public int GetSetupNo()
        {
            int setupNo = 0;
            try
            {
                setupNo = int.Parse(Input.Identifiers[2].IdValue);
            }
            catch { Log.Info("Setup number not recognized as int"); }
            return setupNo;
        }
        public DisplayValue Setup { get; set; }
        /// <summary>
        /// The tag passes when its node name equals Setup.NodeNameExtended and its machine state
        /// and setup number equal the parts of Setup.MeasurementKey. For example, key
        /// "srv/db/12/3/0" needs machine state 3 and setup 0.
        /// </summary>
        public List<string> Validate()
        {
            List<string> invalids = new List<string>();
            if (Setup == null) invalids.Add(string.Format("Measurement Tag: Unknown tag({0}) !", Input.Identifiers[0].IdValue));
            else
            {
                NodeKey testkey = new NodeKey(Setup.MeasurementKey);
                if (GetNodeName() != Setup.NodeNameExtended || testkey.MachineState != GetMachineState() || testkey.SetupNo != GetSetupNo())
                    invalids.Add(string.Format("Measurement Tag: Invalid or Unknown tag({0}) !", Input.Identifiers[0].IdValue));
            }
            return invalids;
        }
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DbMeasurementTag));
    }
}
