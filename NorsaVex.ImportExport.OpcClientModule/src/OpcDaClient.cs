/*
 * Configures and runs an OPC DA import client: it holds the server PC, OPC server, alarm tag and a
 * remote host/database pair, and writes and reads these settings under fixed keys. Both
 * constructors end by rebuilding the two command buttons. UpdateTagSetup connects the client to
 * CompassBackend once host and database are both non-empty. It creates a SetupInfo, loads the
 * plant tree into Nodes, and gives each tag a DisplayValue chosen by node key, primary measurement
 * index and setup number. Changing the host or database, or running the reload command, first
 * drops the cached Info, Nodes and tag setups. OPCTreeNode wraps tags as tree nodes, and
 * OPCMeasurementTag keeps the OPC tag name in one input identifier and the node name and setup
 * number in two output identifiers.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.CompassDb;

namespace NorsaVex.ImportExport.OpcClientModule
{
    /// <summary>
    /// Serialization runs through GetObjectData and the protected constructor, which must use the
    /// same key names; a value written by one and not read by the other is lost on reload.
    /// </summary>
    [Serializable]
    public class OpcDaClient : ImportClient, ICompassSetup
    {
        /// <summary>
        /// Host and database are assigned to CVM and Database directly rather than through
        /// RemoteHostName and RemoteDatabaseName. This keeps the setters' UpdateTagSetup, and with
        /// it any backend call, from running while an object is being deserialized.
        /// </summary>
        protected OpcDaClient(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ServerPC = info.GetString("ServerPC");
            OPCServer = info.GetString("OPCServer");
            AlarmNode = info.GetString("AlarmNode");
            IncludeTagsOnSheet =
                (YesNoType) info.GetValue("IncludeTagsOnSheet", typeof (YesNoType));
            KeepAliveTag = info.GetString("KeepAliveTag");
            Input = (InputType) info.GetValue("Input", typeof (InputType));
            NodeFilter = (List<string>) info.GetValue("NodeFilter", typeof (List<string>));
            FilterKey = info.GetString("FilterKey");
            DeadBand = info.GetSingle("DeadBand");
            CVM = info.GetString("remoteHostName");
            Database = info.GetString("remoteDatabaseName");
            // GetValue throws when the key is absent, so data saved without LocalTimestamp falls
            // back to Yes, the same default the parameterless constructor uses.
            try
            {
                LocalTimestamp =
                    (YesNoType) info.GetValue("LocalTimestamp", typeof (YesNoType));
            }
            catch (Exception)
            {
                LocalTimestamp = YesNoType.Yes;
            }
            
            // Test32 and ClearDb are not written by GetObjectData, so they are rebuilt here; their
            // callbacks belong to this instance.
            InitCommands();
        }

        public OpcDaClient()
        {
            RequiredImportType = typeof (OpcdaPlugin);
            // An empty filter list and key mean a new client never exposes null for these two
            // settings.
            NodeFilter = new List<string>();
            FilterKey = string.Empty;
            LocalTimestamp = YesNoType.Yes;
            InitCommands();
        }

        /// <summary>
        /// CVM and Database are stored under the remoteHostName and remoteDatabaseName keys, which
        /// the protected constructor reads back into the same members.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ServerPC", ServerPC);
            info.AddValue("OPCServer", OPCServer);
            info.AddValue("AlarmNode", AlarmNode);
            info.AddValue("IncludeTagsOnSheet", IncludeTagsOnSheet);
            info.AddValue("LocalTimestamp", LocalTimestamp);
            info.AddValue("KeepAliveTag", KeepAliveTag);
            info.AddValue("Input", Input);
            info.AddValue("NodeFilter", NodeFilter);
            info.AddValue("FilterKey", FilterKey);
            info.AddValue("remoteHostName", CVM);
            info.AddValue("remoteDatabaseName", Database);
            info.AddValue("DeadBand", DeadBand);
        }

        /// <summary>
        /// The switch compares the type's simple name as a string. For a ClientCommand property,
        /// the live command object, with its callback, text and tooltip, is returned as the
        /// identifier. A null command, and every other property type, is handled by the base
        /// implementation.
        /// </summary>
        public override Identifier CreateIdentifier(PropertyInfo propertyInfo)
        {
            switch (propertyInfo.PropertyType.Name)
            {
                case "ClientCommand":
                    var clientCommand = propertyInfo.GetValue(this, null) as ClientCommand;
                    return clientCommand == null
                               ? base.CreateIdentifier(propertyInfo)
                               : clientCommand;
                default: return base.CreateIdentifier(propertyInfo);
            }
        }

        #region public parameters
        /// <summary>
        /// Name of the OPC DA Server PC
        /// </summary>
        public string ServerPC { get; set; }

        /// <summary>
        /// Name of the OPC DA Server
        /// </summary>
        public string OPCServer { get; set; }

        /// <summary>
        /// Name of OPC Tag containing the Alarm Status Text
        /// </summary>
        public string AlarmNode { get; set; }

        /// <summary>
        /// Name of OPC Tag used to keep in Alive
        /// </summary>
        [GuiDisplay("Keep alive tag")]
        public string KeepAliveTag { get; set; }

        /// <summary>
        /// Filter for imports
        /// </summary>
        public InputType Input { get; set; }
        
        /// <summary>
        /// List of OPC Tags to be read
        /// </summary>
        [GuiHidden]
        public List<string> NodeFilter { get; set; }

        /// <summary>
        /// Key for search in the Filter class
        /// </summary>
        [GuiHidden]
        public string FilterKey { get; set; }

        public sealed override YesNoType IncludeTagsOnSheet { get; set; }

        [GuiDisplay("Use Client Timestamping ")]
        public YesNoType LocalTimestamp { get; set; }

        [GuiDisplay("Group Deadband")]
        [GuiFormat("0.###")]
        public float DeadBand { get; set; }

        /// <summary>
        /// <remarks>
        /// When this interface is used with Compass (Tag or NodeInfo) this vsalue determinates
        /// Which CAS server are to be used with when these Compass object is sign on
        /// </remarks>
        /// </summary>
        
        public string RemoteHostName
        {
            get { return CVM; }
            set
            {
                // wasSet is true only when the value really changes. Assigning the same host again
                // still runs UpdateTagSetup, but without clearing the cached backend data.
                bool wasSet = CVM != value;
                CVM = value;
                UpdateTagSetup(wasSet);
            }
        }

        /// <summary>
        /// When this interface is used with Compass (Tag or NodeInfo) this vsalue determinates
        /// Which CAS database are to be used with when these Compass object is sign on
        /// </summary>
        public string RemoteDatabaseName
        {
            get { return Database; }
            set
            {
                // Same change test as the host: a new database name makes UpdateTagSetup clean up
                // and reload Info, Nodes and all tag setups.
                bool wasSet = Database != value;
                Database = value;
                UpdateTagSetup(wasSet);
            }
        }

        [GuiHidden]
        public sealed override string InfoKey
        {
            // Example: host "srv1" and database "db2" give "srv1/db2". With the database unset,
            // String.Format turns null into an empty string and the key becomes "srv1/".
            get { return string.Format("{0}/{1}", RemoteHostName, RemoteDatabaseName); }
        }

        [GuiDisplay("Start Test OPC Application")]
        public ClientCommand Test32 { get; set; }

        [GuiDisplay("Refresh database info")]
        public ClientCommand ClearDb { get; set; }

        /// <summary>
        /// Both commands are Passthrough, carry Qualifier.Command and an empty IdValue. CallBack is
        /// what runs when a command is triggered: Runtest32 for Test32 and ReloadDb for ClearDb.
        /// </summary>
        private void InitCommands()
        {
            Test32 = new ClientCommand();
            Test32.CallBack = Runtest32;
            Test32.IdName = "Test32";
            Test32.IdType = typeof (ClientCommand);
            Test32.IdQualifier = Qualifier.Command;
            Test32.Passthrough = true;
            Test32.ToolTip = "Run test program to verify your settings" + Environment.NewLine;
            Test32.CommandText = "start test";
            Test32.IdValue = "";

            ClearDb = new ClientCommand();
            ClearDb.CallBack = ReloadDb;
            ClearDb.IdName = "ClearDb";
            ClearDb.IdType = typeof (ClientCommand);
            ClearDb.IdQualifier = Qualifier.Command;
            ClearDb.Passthrough = true;
            ClearDb.ToolTip = "Reload database information, if the database has been changed";
            ClearDb.CommandText = "Reload DB";
            ClearDb.IdValue = "";
        }

        /// <summary>
        /// Calls UpdateTagSetup with init true, so the backend cache for this host/database is
        /// cleaned up, and Info, Nodes and every tag setup are dropped and loaded again. The empty
        /// Identifier returned carries no result.
        /// </summary>
        private Identifier ReloadDb(object value, ImportClient client, MeasurementTag tag, Identifier identifier, int hWnd)
        {
            UpdateTagSetup(true);
            return new Identifier();
        }

        /// <summary>
        /// Collects readable messages instead of throwing; an empty list means every check passed.
        /// </summary>
        public List<string> Validate()
        {
            var validLog = new List<string>();

            if (string.IsNullOrEmpty(Name))
                validLog.Add(string.Format("OPC: Name is missing !"));
            if (string.IsNullOrEmpty(AlarmNode))
                validLog.Add(string.Format("OPC: AlarmNode is missing !"));
            if (string.IsNullOrEmpty(OPCServer))
                validLog.Add(string.Format("OPC: OPCServer name is missing ({0})!", Name));
            if (string.IsNullOrEmpty(ServerPC))
                validLog.Add(string.Format("OPC: ServerPC name is missing ({0})!", Name));

            if (string.IsNullOrEmpty(RemoteHostName))
                validLog.Add(string.Format("OPC: RemoteHostName is missing !"));
            if (string.IsNullOrEmpty(RemoteDatabaseName))
                validLog.Add(string.Format("OPC: RemoteDatabaseName is missing !"));
            
            // The lookup runs even with empty fields. Its empty result only counts as an error
            // when AlarmNode was given, so a missing AlarmNode is reported once, above, and not a
            // second time here.
            var alarmNodeKey = CompassBackend.Instance.GetAlarmNodeKey(RemoteHostName, RemoteDatabaseName, AlarmNode);
            if (!string.IsNullOrEmpty(AlarmNode) && string.IsNullOrEmpty(alarmNodeKey))
                validLog.Add(string.Format("OPC: AlarmNode is invalid, please check if spelling is Correct !"));


            // Setups are first loaded without clearing caches, so each tag's Validate can use its
            // Setup.MeasurementKey. The counter i starts at 1 and follows the tag's position in
            // Tags.
            if (Tags != null && Tags.Length > 0)
            {
                UpdateTagSetup(false);
                var i = 1;
                // The foreach casts every element, so a MeasurementTag that is not an
                // OPCMeasurementTag throws InvalidCastException here.
                foreach (OPCMeasurementTag tag in Tags)
                {
                    if (tag.Validate().Count > 0)
                    {
                        validLog.Add(string.Format("OPC DA: Error(s) in Tag ({0}) line {1} !", Name, i));
                        validLog.AddRange(tag.Validate());
                    }
                    i++;
                }
            }

            return validLog;
        }

        private static Identifier Runtest(object value, ImportClient client, MeasurementTag tag, Identifier identifier, int hWnd)
        {
            var opc = new System.Diagnostics.Process();

            // search for the 64bit test utility
            string testApp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpcTestApplication.exe");

            if (File.Exists(testApp))
            {
                opc.StartInfo.FileName = testApp;
            }
            else // search in the test applications directory
            {
                // Get the full base directory plugin directory
                string sBaseDir = AppDomain.CurrentDomain.BaseDirectory;

                // if we have our trailing backslash then we need to trim it for the below 
                //   call to GetDirectoryName as it will remove a single backslash. (C:\Temp\)
                if (sBaseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    sBaseDir = sBaseDir.Trim(Path.DirectorySeparatorChar);

                // Trim off the last childs directory name.
                sBaseDir = Path.GetDirectoryName(sBaseDir);

                testApp = Path.Combine(sBaseDir, "Compass 6000 Import Export Test Applications", "OpcTestApplication.exe");

                opc.StartInfo.FileName = testApp;
            }
            Log.Warn(testApp);
            opc.Start();
            return new Identifier();
        }

        /// <summary>
        /// First looks for the x86 test program under the application base directory. If it is
        /// absent, the search moves to the parent of that directory and looks in the test
        /// applications folder's x86 subfolder. Example: a base of C:\App\Plugins\ is trimmed to
        /// C:\App\Plugins, GetDirectoryName gives C:\App, and the x86 program is looked for under
        /// C:\App. The chosen path is logged before the process starts.
        /// </summary>
        private static Identifier Runtest32(object value, ImportClient client, MeasurementTag tag, Identifier identifier, int hWnd)
        {
            var opc = new System.Diagnostics.Process();

            // search for the 32bit test utility
            string testApp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"x86", "OpcTestApplication.exe");

            if (File.Exists(testApp))
            {
                opc.StartInfo.FileName = testApp;
            }
            else // search in the test applications directory
            {
                // Get the full base directory plugin directory
                string sBaseDir = AppDomain.CurrentDomain.BaseDirectory;

                // if we have our trailing backslash then we need to trim it for the below 
                //   call to GetDirectoryName as it will remove a single backslash. (C:\Temp\)
                if (sBaseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    sBaseDir = sBaseDir.Trim(Path.DirectorySeparatorChar);

                // Trim off the last childs directory name.
                sBaseDir = Path.GetDirectoryName(sBaseDir);

                testApp = Path.Combine(sBaseDir, "Compass 6000 Import Export Test Applications", "x86", "OpcTestApplication.exe");

                opc.StartInfo.FileName = testApp;
            }
            Log.Warn(testApp);
            opc.Start();
            return new Identifier();
        }

        /// <summary>
        /// With a private setter, code outside the class must change the database through
        /// RemoteDatabaseName, which triggers the reload.
        /// </summary>
        [GuiHidden]
        public string Database { get; private set; }

        [GuiHidden]
        public string CVM { get; private set; }
        
        #endregion

        /// <summary>
        /// Does nothing until host and database are both non-empty. With init true it first
        /// discards all cached backend data. It then fills each missing piece in order, because
        /// GetTreeInfo needs Info and InitDisplayData needs Nodes. Pieces already loaded are kept,
        /// so repeated calls with init false only fill gaps.
        /// </summary>
        private void UpdateTagSetup(bool init)
        {
            if (!string.IsNullOrEmpty(RemoteDatabaseName) && !string.IsNullOrEmpty(RemoteHostName))
            {
                if (init)
                {
                    CompassBackend.Instance.CleanUp(RemoteHostName, RemoteDatabaseName);
                    Info = null;
                    Nodes = null;
                    if (Tags != null)
                        foreach (OPCMeasurementTag tag in Tags)
                            tag.Setup = null;
                }

                if (Info == null)
                    Info = CompassBackend.Instance.CreateClient(this, RemoteHostName, RemoteDatabaseName);

                // In bypass mode only Info is created; Nodes, the display data and the tag setups
                // are left as they are.
                if (CompassBackend.Instance.BypassBackend)
                    return;

                if (Nodes == null || Nodes.Length == 0)
                    Nodes = Info.GetTreeInfo(RemoteDatabaseName);

                if (Info.DisplayValues == null || Info.DisplayValues.Length == 0)
                    Info.InitDisplayData(Nodes);

                if (Tags != null)
                    foreach (OPCMeasurementTag tag in Tags)
                    {
                        // A tag receives a setup only when its output node name matches a node in
                        // Nodes; otherwise it keeps its current Setup. Example: node "Pump1" with
                        // key "K7", primary index "2" and setup number "3" asks Info for display
                        // data "K7/2/3".
                        var newKey = string.Empty;
                        if (tag.Input != null)
                            if (tag.Output.Identifiers[0] != null)
                                newKey = GetKey(tag.Output.Identifiers[0].IdValue);
                        if (newKey != string.Empty)
                        {
                            DisplayValue setup = Info.DisplayData(newKey + "/" + CompassBackend.Instance.GetPrimaryMsIndex() + "/" + tag.Output.Identifiers[1].IdValue);
                            tag.Setup = setup;
                        }
                    }
            }
        }

        private OPCMeasurementTag GetLocalTag(MeasurementTag tag)
        {
            if (Tags != null)
                foreach (MeasurementTag loc in Tags)
                    if (loc.Input.Equals(tag.Input))
                        return loc as OPCMeasurementTag;
            return null;
        }

        /// <summary>
        /// Linear search of the plant tree by exact, case-sensitive name, and the first match wins.
        /// An empty string, for no match or for Nodes not yet loaded, is what callers read as "no
        /// key".
        /// </summary>
        private string GetKey(string nodename)
        {
            if (Nodes != null)
                foreach (CompassDb.Setup.PlantTreeNode node in Nodes) 
                    if (node.nodeName == nodename)
                        return node.nodeKey;
            return string.Empty;
        }

        /// <summary>
        /// Loads any missing backend data without clearing it. Setups are reassigned only when Info
        /// and Nodes exist and at least one tag already holds a setup; otherwise only a warning is
        /// logged.
        /// </summary>
        public override void UpdateTags(MeasurementTag[] tags)
        {
            UpdateTagSetup(false);
            if (Info != null && Nodes != null && SetupDefined)
            {
                DoTags();
            }
            else
                Log.Warn("Failed to update tags on sheet " + Name + " missing info from database");
        }

        /// <summary>
        /// Unlike UpdateTagSetup, this does not fetch from Info. The key is looked up among the
        /// setups the tags already hold, through Setup(key), so a tag whose key no current setup
        /// carries is set to null.
        /// </summary>
        internal void DoTags()
        {
            if (Tags != null)
                foreach (OPCMeasurementTag tag in Tags)
                {
                    var newKey = string.Empty;
                    if (tag.Input != null)
                        if (tag.Output.Identifiers[0] != null)
                            newKey = GetKey(tag.Output.Identifiers[0].IdValue);
                    if (newKey != string.Empty)
                    {
                        DisplayValue setup = Setup(newKey + "/" + CompassBackend.Instance.GetPrimaryMsIndex() + "/" + tag.Output.Identifiers[1].IdValue);
                        tag.Setup = setup;
                    }
                }
        }


        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(OpcDaClient));

        #region InheritedAbsractImplementations

        /// <summary>
        /// Counts setups, not tags: true once any one tag holds a non-null Setup.
        /// </summary>
        [GuiHidden]
        public bool SetupDefined { get { return AllSetup.Length > 0; } }
        [GuiHidden]
        public List<string> ChannelNames
        {
            get
            {
                // Names of measurement-kind nodes in plant-tree order; the list is empty until
                // Nodes has been loaded.
                var nodes = new List<string>();

                if (Nodes != null)
                    foreach (CompassDb.Setup.PlantTreeNode node in Nodes)
                        if (node.kind == CompassDb.Setup.NodeType.Measurement)
                            nodes.Add(node.nodeName);

                return nodes;
            }
        }

        /// <summary>
        /// Returns the first tag setup with the given measurement key, or null, also while Tags is
        /// null.
        /// </summary>
        public DisplayValue Setup(string nodeKey)
        {
            foreach (OPCMeasurementTag tag in Tags ?? new MeasurementTag[0])
                if (tag.Setup != null && tag.Setup.MeasurementKey == nodeKey)
                    return tag.Setup;

            return null;
        }

        /// <summary>
        /// Collects the non-null setups of all tags, none while Tags is null; throws if Tags holds
        /// a non-OPC tag.
        /// </summary>
        public DisplayValue[] AllSetup { get { return (Tags ?? new MeasurementTag[0]).Cast<OPCMeasurementTag>().Where(tag => tag.Setup != null).Select(tag => tag.Setup).ToArray(); } }

        [NonSerialized, GuiHidden]
        public OPCTreeNode FilterNode;

        [GuiHidden]
        public Group OpcGroup;

        /// <summary>
        /// A new tag comes with the full input/output identifier layout already built.
        /// </summary>
        public override MeasurementTag GetMeasurementObject()
        {
            return new OPCMeasurementTag();
        }

        /// <summary>
        /// A negative index, an index past the end, or a null Tags gives a fresh empty tag instead
        /// of an exception. A valid index returns the stored instance itself.
        /// </summary>
        public override MeasurementTag GetMeasurementObject(int index)
        {
            if (index >= 0 && Tags != null)
                if (Tags.Length > index)
                    return Tags[index];
            return new OPCMeasurementTag();
        }

        #endregion InheritedAbsractImplementations

        #region OpcClientModulSpecific

        /// <summary>
        /// Info and Nodes are caches filled by UpdateTagSetup and are not written by GetObjectData,
        /// so after a reload they stay null until UpdateTagSetup runs again.
        /// </summary>
        [NonSerialized, GuiHidden]
        public SetupInfo Info;

        [NonSerialized, GuiHidden]
        public CompassDb.Setup.PlantTreeNode[] Nodes;

        #endregion
    }

    [Serializable]
    public class OPCTreeNode : ImportNode
    {
        private OPCMeasurementTag nodeTag;

        /// <summary>
        /// A node built from text alone has no tag, so IsMeasNode is false; NodeKey starts empty
        /// rather than null.
        /// </summary>
        public OPCTreeNode(string nodeText, ImportClient client)
            : base(nodeText, client)
        {
            NodeKey = string.Empty;
        }

        /// <summary>
        /// The tag is stored both in nodeTag, which IsMeasNode and MeasNode read, and in Tag.
        /// </summary>
        public OPCTreeNode(OPCMeasurementTag tag, ImportClient client) : base(tag.NodeName, client)
        {
            NodeKey = string.Empty;
            nodeTag = tag;
            Tag = tag;
        }

        /// <summary>
        /// Example: a FullPath of Plant\Area\Line\Pump gives Area\Line\Pump; with fewer than three
        /// parts the result is empty.
        /// </summary>
        public string MeasPath
        {
            get
            {
                string res = string.Empty;
                if (FullPath.Split('\\').Length >= 3)
                {
                    string[] items = FullPath.Split('\\');
                    res = string.Format("{0}\\{1}\\{2}", items[items.Length - 3], items[items.Length - 2],
                                        items[items.Length - 1]);
                }
                return res;
            }
        }

        public string NodeKey { get; set; }

        public string OPCIdKey { get; set; }

        public int Vector { get; set; }

        #region Overrides of ImportNode

        public override string FilterKey
        {
            get { return FullPath; }
        }

        /// <summary>
        /// Copies the whole subtree by cloning children recursively, but the tag itself is shared,
        /// not cloned. Vector is not copied and starts at 0 in the clone. Every child is cast to
        /// OPCTreeNode by the foreach.
        /// </summary>
        public override object Clone()
        {
            var r = new OPCTreeNode(Text, Client) {NodeKey = NodeKey, OPCIdKey = OPCIdKey, nodeTag = nodeTag, Tag = Tag};
            foreach (OPCTreeNode t in Nodes)
                {
                    var n = t.Clone() as OPCTreeNode;
                    if (n != null) r.Nodes.Add(n);
                }
            return r;
        }

        public override bool IsMeasNode
        {
            get { return nodeTag != null; }
        }

        public override MeasurementTag MeasNode
        {
            get { return nodeTag; }
        }
        #endregion
    }

    [Serializable]
    public class OPCMeasurementTag : MeasurementTag
    {
        public DisplayValue Setup { get; set; }

        /// <summary>
        /// Setup is read back with the tag, unlike the client's Info and Nodes caches.
        /// </summary>
        public OPCMeasurementTag(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Setup = (DisplayValue) info.GetValue("Setup", typeof (DisplayValue));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Setup", Setup);
        }

        #region Construction

        /// <summary>
        /// The rest of the code reads identifiers by position: input 0 holds the OPC tag name,
        /// output 0 the node name, and output 1 the setup number as text. Each identifier links
        /// back to this tag through its Tag field.
        /// </summary>
        public OPCMeasurementTag()
        {
            Input = new InputTag {Identifiers = new OPCIdentifier[1]};
            Input.Identifiers[0] = new OPCIdentifier(); // for attach dat to the tag
            Input.Identifiers[0].IdType = typeof (string);
            Input.Identifiers[0].IdName = "OPC-Tag";
            Input.Identifiers[0].IdQualifier = Qualifier.Normal;
            ((OPCIdentifier)Input.Identifiers[0]).Tag = this;

            Output = new OutputTag {Identifiers = new Identifier[2]};
            Output.Identifiers[0] = new OPCIdentifier();
            Output.Identifiers[1] = new OPCIdentifier();

            Output.Identifiers[0].IdType = typeof (string);
            Output.Identifiers[0].IdName = "NodeName";
            ((OPCIdentifier) Output.Identifiers[0]).Tag = this;


            Output.Identifiers[1].IdType = typeof (int);
            Output.Identifiers[1].IdName = "SetupNumber";

            ((OPCIdentifier) Output.Identifiers[1]).Tag = this;
        }

        /// <summary>
        /// Converts a base tag to an OPC tag
        /// </summary>
        /// <param name="basetag">The base tag</param>
        public OPCMeasurementTag(MeasurementTag basetag)
        {
            // Takes the base tag's Input and Output as they are, without rebuilding the identifier
            // layout; Setup stays null.
            Input = basetag.Input;
            Output = basetag.Output;
        }

        #endregion

        #region Overrides of MeasurementTag

        /// <summary>
        /// MemberwiseClone copies every field, then Input and Output are rebuilt with new
        /// identifiers that carry only the copied IdValue strings. Editing the clone's identifiers
        /// therefore leaves the original's untouched. The new identifiers' Tag links are null
        /// rather than pointing at the clone.
        /// </summary>
        public override object Clone()
        {
            var r = (OPCMeasurementTag) MemberwiseClone();
            r.Input = new InputTag { Identifiers = new OPCIdentifier[1] };
            r.Input.Identifiers[0] = new OPCIdentifier(); // for attach dat to the tag
            r.Input.Identifiers[0].IdType = typeof(string);
            r.Input.Identifiers[0].IdName = "OPC-Tag";
            r.Input.Identifiers[0].IdQualifier = Qualifier.Normal;
            r.Input.Identifiers[0].IdValue = Input.Identifiers[0].IdValue;
            ((OPCIdentifier)r.Input.Identifiers[0]).Tag = null;

            r.Output = new OutputTag { Identifiers = new Identifier[2] };
            r.Output.Identifiers[0] = new OPCIdentifier();
            r.Output.Identifiers[0].IdType = typeof(string);
            r.Output.Identifiers[0].IdName = "NodeName";
            r.Output.Identifiers[0].IdValue = Output.Identifiers[0].IdValue;
            ((OPCIdentifier)r.Output.Identifiers[0]).Tag = null;

            r.Output.Identifiers[1] = new OPCIdentifier();
            r.Output.Identifiers[1].IdType = typeof(int);
            r.Output.Identifiers[1].IdName = "SetupNumber";
            r.Output.Identifiers[1].IdValue = Output.Identifiers[1].IdValue;
            ((OPCIdentifier)r.Output.Identifiers[1]).Tag = null;

            r.Setup = null; // first time new setup has to be created
            return r;
        }

        public string GetOpcTagName()
        {
            return Input.Identifiers[0].IdValue;
        }

        public override string GetNodeName()
        {
            return NodeName;
        }

        public override bool IsProtected()
        {
            return false;
        }
        #endregion

        #region Properties

        public string NodeName { get { return Output.Identifiers[0].IdValue; } }
        /// <summary>
        /// Parses the setup-number text. Empty, null, non-numeric or too-large text is logged and
        /// yields 0, which Validate reports as an illegal setup number.
        /// </summary>
        public int SetupNo
        {
            get
            {
                int n = 0;
                try { n = int.Parse(Output.Identifiers[1].IdValue); }
                catch 
                { 
                    Log.Info("Setup number not recognized as int"); 
                }
                return n;
            }
        }

        #endregion
        #region Validation
        /// <summary>
        /// When Setup is null, the key is built from NodeName and SetupNo, e.g. "Pump1/3". NodeKey
        /// splits that key into Server, Database, NodeId and SetupNo, and each empty or negative
        /// part adds one message. An empty list means the tag passed.
        /// </summary>
        public List<string> Validate()
        {
            var result=new List<string>();
            


            if (string.IsNullOrEmpty(NodeName))
                result.Add(string.Format(" -- Tag: NodeName is missing!"));
            if(SetupNo==0)
                result.Add(string.Format(" -- Tag: Illegal Setup Number!"));

            var nodeKey = Setup != null ? Setup.MeasurementKey : NodeName + "/" + SetupNo;
            var measKey = new NodeKey(nodeKey);

            if(string.IsNullOrEmpty(measKey.Server))
                result.Add(string.Format(" -- Tag {0}: Illegal Server URL in ClientHandle!",GetOpcTagName()));
            if (string.IsNullOrEmpty(measKey.Database))
                result.Add(string.Format(" -- Tag {0}: Illegal Database in ClientHandle!", GetOpcTagName()));
            if (measKey.NodeId < 0)
                result.Add(string.Format(" -- Tag {0}: Illegal  NodeId/NodeName {1} used!", GetOpcTagName(), NodeName));
            if (measKey.SetupNo < 0)
                result.Add(string.Format(" -- Tag {0}: Illegal setup number used!", GetOpcTagName()));
            return result;
        }
        #endregion
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(OPCMeasurementTag));
     }
}
