/*
 * Holds the connection and tag configuration of one import client and keeps it in step with a
 * remote Compass database. Custom serialization keeps the settings: GetObjectData writes named
 * keys, and the protected constructor reads them back with defaults for optional ones.
 * OnDeserialization then restores the condition parameters that all such clients share through
 * GlobalCondition. Changing RemoteHostName or RemoteDatabaseName, or running the reload command,
 * calls UpdateTagSetup, which loads the node tree and display data from CompassBackend. DoTags
 * then copies measurement keys, names and limits onto each PdauTag, and DoConditions builds each
 * tag's two condition identifiers. Validate prunes undefined tags and returns a list of problem
 * messages rather than throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.CompassDb.Setup;
using NorsaVex.ImportExport.CompassDb.Data;
using NorsaVex.ImportExport;
using WS = System.Windows.Forms;

namespace NorsaVex.ImporExport.Pdau
{
    /// <summary>
    /// Marked serializable and implementing IDeserializationCallback, so the runtime calls the
    /// protected constructor first and OnDeserialization after the whole object graph, including
    /// Tags, has been restored.
    /// </summary>
    [Serializable]
    public class PdauClient : ImportClient, ICompassSetup, IDeserializationCallback
    {
        [GuiHidden]
        public List<ConditionParameter> ClientConditions;
        /// <summary>
        /// Backing fields are serialized and restored directly, so loading a client sets the host
        /// and database without running the property setters or any database access.
        /// </summary>
        string remoteHostName;
        string remoteDatabaseName;

        /// <summary>
        /// NonSerialized, so this is null after deserialization until something assigns it again.
        /// </summary>
        [NonSerialized]
        [GuiHidden]
        public PdauTreeNode FilterNode;

        #region Serialization

        /// <summary>
        /// SerializationInfo.GetValue and GetString throw when a key is missing, so each try/catch
        /// here gives a default to a key that older streams may lack. Keys read outside a try block
        /// are required, and a missing one fails the whole deserialization.
        /// </summary>
        protected PdauClient(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                PType =
                    (PdauType)info.GetValue("PType", typeof(PdauType));
            }
            catch (Exception) { this.PType = PdauType.ObjectModel1; };

            // When any of the three descriptive strings is absent, the fallback builds them
            // instead: the setup name from PType, and the model id and modify date from the stored
            // object model.
            try
            {
                PDauMeasurementsetupName = info.GetString("PDauMeasurementsetupName");
                PDauModelId = info.GetString("PDauModelId");
                PDauDate = info.GetString("PDauDate");

            }
            catch (Exception)
            {
                this.PDauMeasurementsetupName =this.PType.ToString();
                LORVOTRO.XDAU.XMLSetup.DDAUSetup storedModel = (LORVOTRO.XDAU.XMLSetup.DDAUSetup)info.GetValue("ObjectModel", typeof(LORVOTRO.XDAU.XMLSetup.DDAUSetup));
                this.PDauModelId = storedModel.ObjectModelID.Value.ToString();
                this.PDauDate = storedModel.ModifyDate.Value.ToString();
            }

            // These keys have no fallback and must match the names written in GetObjectData
            // exactly.
            IP = info.GetString("IP");
            Port = info.GetInt32("Port");
            AlarmNode = info.GetString("AlarmNode");
            IncludeTagsOnSheet = (YesNoType)info.GetValue(
                "IncludeTagsOnSheet", typeof(YesNoType));
            ServiceName = info.GetString("ServiceName");
            Input = (InputType)info.GetValue("Input", typeof(InputType));
            NodeFilter = (List<string>)info.GetValue("NodeFilter", typeof(List<string>));
            AllMeas = info.GetBoolean("AllMeas");
            SingleMeas = info.GetInt32("SingleMeas");
            FilterKey = info.GetString("FilterKey");
            remoteHostName = info.GetString("remoteHostName");
            remoteDatabaseName = info.GetString("remoteDatabaseName");

            // Streams without this key default to Yes, the same value the parameterless
            // constructor sets.
            try
            {
                RetryRequest = (YesNoType)info.GetValue(
                    "RetryRequest", typeof(YesNoType));
            }
            catch (Exception) { this.RetryRequest = YesNoType.Yes; };

            // If the object model is absent, ObjectModel keeps its default of null.
            try
            {
                this.ObjectModel = (LORVOTRO.XDAU.XMLSetup.DDAUSetup)info.GetValue("ObjectModel", typeof(LORVOTRO.XDAU.XMLSetup.DDAUSetup));
            }
            catch (Exception) { }


            // Saved conditions go into the shared GlobalCondition store, keyed by this client. Any
            // failure is ignored, and OnDeserialization then rebuilds them from the tags because
            // the store has nothing for this client.
            try
            {
                List<ConditionParameter> savedConditions = (List<ConditionParameter>)info.GetValue("ClientConditions",
                    typeof(List<ConditionParameter>));

                GlobalCondition.Instance.Update(this, savedConditions);
            }
            catch { }


            // The command properties are not written by GetObjectData, so they are rebuilt here
            // with their callbacks bound to this instance.
            InitCommands();
        }
        #endregion
        /// <summary>
        /// Defaults for a newly created client: no node filter, all measurements, measurement 1, an
        /// empty filter key and retries enabled.
        /// </summary>
        public PdauClient()
        {
            RequiredImportType = typeof(PdauPlugin);

            NodeFilter = new List<string>();
            AllMeas = true;
            SingleMeas = 1;
            FilterKey = string.Empty;
            RetryRequest = YesNoType.Yes;
            InitCommands();
        }

        #region OnDeserialization
        /// <summary>
        /// Runs after the object graph is complete, so Tags can be read here. The condition list is
        /// rebuilt only when GlobalCondition has nothing for this client, for instance when the
        /// ClientConditions key was missing.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            //restore the conditions information after deserialization takes place, or find/create it
            //all the VDAU client share the same "Condition parameters"
            if (GlobalCondition.Instance.Get(this) == null)
            {
                // Distinct parameters are gathered across all tags. List.Contains uses the
                // parameters' Equals, so one parameter shared by several tags is added once.
                List<ConditionParameter> paramlist = new List<ConditionParameter>();

                if (this.Tags != null)
                {
                    foreach (PdauTag tag in this.Tags)
                    {
                        if (tag.Condition != null)
                            foreach (ConditionParameter cp in tag.Condition)
                            {
                                if (!paramlist.Contains(cp))
                                    paramlist.Add(cp);
                            }
                    }
                }

                if (paramlist.Count > 0)
                {
                    GlobalCondition.Instance.Update(this, paramlist);

                    // Names are read back from the store after Update, so the enum reflects what
                    // GlobalCondition holds, and each distinct name appears once.
                    List<string> names = new List<string>();
                    List<ConditionParameter> cList = GlobalCondition.Instance.Get(this);
                    foreach (ConditionParameter cp in cList)
                    {
                        if (!names.Contains(cp.Name))
                            names.Add(cp.Name);
                    }

                    //Discreate values defination via Runtime enumuration type. 
                    if (names.Count > 0)
                    {
                        // "-" is the no-condition entry, and it matches the default IdValue that
                        // DoConditions gives condition identifiers. It is counted in the suffix of
                        // the enum name.
                        names.Add("-");
                        // Spaces in the client name become underscores so the name is valid in a
                        // type name. For example, for "Line 2" with three condition names plus
                        // "-", the result is "NorsaVex.ImportExport.ConditionEnum_Line_2_4".
                        string mapName = Regex.Replace(Name , " ", "_");
                        RuntimeEnumBuilder.CreatenewEnum(names, "NorsaVex.ImportExport.ConditionEnum_" + mapName + "_" + names.Count);
                    }
                }
            }

            // Called whether or not conditions were rebuilt, so every tag has condition
            // identifiers after loading.
            DoConditions();
        }
        #endregion

        /// <summary>
        /// Writes the same key names the protected constructor reads. Renaming a key here without
        /// changing it there breaks loading, or sends it silently to a fallback.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("PType", this.PType);

            info.AddValue("PDauMeasurementsetupName", PDauMeasurementsetupName);
            info.AddValue("PDauModelId", PDauModelId);
            info.AddValue("PDauDate", PDauDate);

            info.AddValue("IP", this.IP);
            info.AddValue("Port", this.Port);
            info.AddValue("AlarmNode", this.AlarmNode);
            info.AddValue("IncludeTagsOnSheet",
               this.IncludeTagsOnSheet);
            info.AddValue("ServiceName", this.ServiceName);
            info.AddValue("Input", this.Input);
            info.AddValue("NodeFilter", NodeFilter);
            info.AddValue("AllMeas", this.AllMeas);
            info.AddValue("SingleMeas", this.SingleMeas);
            info.AddValue("FilterKey", FilterKey);
            info.AddValue("remoteHostName", this.remoteHostName);
            info.AddValue("remoteDatabaseName", this.remoteDatabaseName);
            info.AddValue("RetryRequest", this.RetryRequest);
            info.AddValue("ObjectModel", this.ObjectModel);

            // Written only when the store has conditions for this client. A missing key is
            // tolerated on load by the catch around it.
            if (GlobalCondition.Instance.Get(this) != null)
                info.AddValue("ClientConditions", GlobalCondition.Instance.Get(this));
        }

        /// <summary>
        /// For ClientCommand properties, the stored command instance is returned so its callback
        /// and text reach the GUI. When the property is null, or for any other type, the base
        /// identifier is created instead.
        /// </summary>
        public override Identifier CreateIdentifier(PropertyInfo propertyInfo)
        {
            switch (propertyInfo.PropertyType.Name)
            {
                case "ClientCommand":
                    ClientCommand command = (ClientCommand)propertyInfo.GetValue(this, null);
                    return command ?? base.CreateIdentifier(propertyInfo);
                default:
                    return base.CreateIdentifier(propertyInfo);
            }
        }

        #region Types , properties and fields
        /// <summary>
        /// Restored with ObjectModel1 as the fallback when the stream has no value.
        /// </summary>
        [GuiHidden]
        public PdauType PType
        { get; set; }

        /// <summary>
        /// These three are read-only in the GUI and are filled from serialized data or from the
        /// stored object model.
        /// </summary>
        [GuiReadonly]
        [GuiDisplay("Measurement Setup")]
        public string PDauMeasurementsetupName
        { get; set; }

        [GuiReadonly]
        [GuiDisplay("Model Id")]
        public string PDauModelId
        { get; set; }

        [GuiReadonly]
        [GuiDisplay("Modify Date")]
        public string PDauDate
        { get; set; }

        public string IP
        { get; set; }

        public int Port
        { get; set; }

        public string AlarmNode
        { get; set; }

        [GuiHidden]
        public string ServiceName
        { get; set; }

        public InputType Input
        { get; set; }

        [GuiDisplay("Retry data request")]
        public YesNoType RetryRequest
        { get; set; }

        [GuiHidden]
        public List<string> NodeFilter
        { get; set; }

        [GuiHidden]
        public bool AllMeas
        { get; set; }

        [GuiHidden]
        public int SingleMeas
        { get; set; }

        [GuiHidden]
        public string FilterKey
        { get; set; }

        public override sealed YesNoType IncludeTagsOnSheet
        { get; set; }

        /// <summary>
        /// Both command properties are assigned in InitCommands, which each constructor calls.
        /// </summary>
        [GuiDisplay("Start VDAU Test Application")]
        public ClientCommand TestVDAU
        { get; set; }

        [GuiDisplay("Refresh database info")]
        public ClientCommand ClearDb
        { get; set; }

        [GuiHidden]
        public LORVOTRO.XDAU.XMLSetup.DDAUSetup ObjectModel { get; set; }

        /// <summary>
        /// Every assignment calls UpdateTagSetup, including one with an unchanged value. A changed
        /// value passes true and clears the cached database data. For example, setting "srvA" when
        /// the host is already "srvA" gives no cleanup, but the database is still queried when both
        /// names are set.
        /// </summary>
        public string RemoteHostName
        {
            get { return remoteHostName; }
            set
            {
                bool changed = remoteHostName != value;
                remoteHostName = value;
                UpdateTagSetup(changed);
            }
        }

        public string RemoteDatabaseName
        {
            get { return remoteDatabaseName; }
            set
            {
                bool changed = remoteDatabaseName != value;
                remoteDatabaseName = value;
                UpdateTagSetup(changed);
            }
        }

        /// <summary>
        /// Combines host and database with a slash, for example "srvA" and "plantDb" give
        /// "srvA/plantDb". An unset part leaves that side empty.
        /// </summary>
        [GuiHidden]
        public override sealed string InfoKey
        {
            get { return string.Format("{0}/{1}", RemoteHostName,  RemoteDatabaseName); }
        }

        /// <summary>
        /// Info and Nodes are not serialized; they stay null after loading until UpdateTagSetup
        /// fills them.
        /// </summary>
        [NonSerialized]
        [GuiHidden]
        public SetupInfo Info;

        [NonSerialized]
        [GuiHidden]
        public PlantTreeNode[] Nodes;

        #endregion

        #region Commands and command handling

        /// <summary>
        /// Builds two read-only passthrough commands whose callbacks run on this instance. Both
        /// constructors call it, so the commands exist after creation and after loading.
        /// </summary>
        public void InitCommands()
        {
            ClientCommand testCmd = new ClientCommand();
            testCmd.CallBack = new Identifier.IdCallback(RuntestVDAU);
            testCmd.IdName = "TestVDAU";
            testCmd.IdType = typeof(ClientCommand);
            testCmd.IdQualifier = Qualifier.Readonly;
            testCmd.Passthrough = true;
            testCmd.ToolTip = "Run test program to verify your settings" + Environment.NewLine;

            testCmd.CommandText = "start test";
            testCmd.IdValue = "";
            TestVDAU = testCmd;

            ClientCommand clearCmd = new ClientCommand();
            clearCmd.CallBack = new Identifier.IdCallback(ReloadDb);
            clearCmd.IdName = "ClearDb";
            clearCmd.IdType = typeof(ClientCommand);
            clearCmd.IdQualifier = Qualifier.Readonly;
            clearCmd.Passthrough = true;
            clearCmd.ToolTip = "Reload database information, if the database has been changed";

            clearCmd.CommandText = "Reload DB";
            clearCmd.IdValue = "";
            ClearDb = clearCmd;
        }

        /// <summary>
        /// Calls UpdateTagSetup with true, so the backend cache is cleaned and Info, Nodes and
        /// every tag setup are reloaded. It returns an empty Identifier.
        /// </summary>
        private Identifier ReloadDb(object value, ImportClient client,
            MeasurementTag tag, Identifier identifier, int hWnd)
        {
            UpdateTagSetup(true);

            return new Identifier();
        }

        /// <summary>
        /// Looks for the test application in the application base directory first. Otherwise it
        /// takes the parent of that directory, for example "C:\App\Bin\" is trimmed to
        /// "C:\App\Bin", then its parent gives "C:\App\Compass 6000 Import Export Test
        /// Applications\VDAUTestApplication.exe". That second path is not checked before
        /// Process.Start, which throws if the file is absent.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        private static Identifier RuntestVDAU(object value, ImportClient client, MeasurementTag tag,
            Identifier identifier, int hWnd)
        {
            Process p = new Process();

            string binPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VDAUTestApplication.exe");

            if (File.Exists(binPath))
                p.StartInfo.FileName = binPath;
            else
            {
                string edgeDir = AppDomain.CurrentDomain.BaseDirectory;
                if (edgeDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    edgeDir = edgeDir.Trim(Path.DirectorySeparatorChar);
                edgeDir = Path.GetDirectoryName(edgeDir);

                binPath = Path.Combine(edgeDir, "Compass 6000 Import Export Test Applications","VDAUTestApplication.exe");
                p.StartInfo.FileName = binPath;
            }

            p.Start();
            return new Identifier();
        }

        #endregion
        #region Validation
        /// <summary>
        /// Returns messages rather than throwing, and an empty list means valid. It also changes
        /// state: undefined duplicate tags are removed from Tags and the tag setups are refreshed.
        /// </summary>
        public List<string> Validate()
        {
            List<string> problems = new List<string>();

            if (String.IsNullOrEmpty(Name))
                problems.Add(string.Format("VDAU: Name is missing !"));

            if (string.IsNullOrEmpty(AlarmNode))
                problems.Add(string.Format("VDAU: AlarmNode is missing !"));
            else
                if (Nodes != null && Nodes.Length > 0)
                    if (GetKey(AlarmNode) == string.Empty)
                        problems.Add(string.Format("VDAU: Illegal AlarmNode, not defined in db !"));

            if (string.IsNullOrEmpty(IP))
                problems.Add(string.Format("VDAU: IP address is missing ({0})!", Name));

            // The minimum update rate depends on this application value being exactly "TRUE": 1
            // second in that case, otherwise 10 seconds.
            if (Appreader.GetApplicationValue("VALRIZO") == "TRUE")
            {
                if (UpdateRate < 1)
                    problems.Add(string.Format("VDAU(VALRIZO-Version): UpdateRate must be min. 1 Sec. ({0})!", Name));
            }

            else
            {
                if (UpdateRate < 10)
                    problems.Add(string.Format("VDAU: UpdateRate must be min. 10 Sec. ({0})!", Name));
            }

            // Turning retries off requires an update rate of at least 600, so RetryRequest No with
            // an UpdateRate of 300 adds a problem.
            if (RetryRequest == YesNoType.No && UpdateRate < 600)
                problems.Add(string.Format("VDAU: Retry only accepted if Updaterate is higher than 10 min ({0})!", Name));

            if (String.IsNullOrEmpty(RemoteHostName))
                problems.Add(string.Format("VDAU: RemoteHostName is missing !"));

            if (String.IsNullOrEmpty(RemoteDatabaseName))
                problems.Add(string.Format("VDAU: RemoteDatabaseName is missing !"));

            if (Tags != null && Tags.Length > 0)
            {
                List<PdauTag> clean = new List<PdauTag>();
                foreach (PdauTag tag in Tags)
                {
                    // Example: if A (vector 5, undefined) comes before B (vector 5, with
                    // NodeName), B counts for A, so A is dropped and B kept. If C and D both have
                    // vector 7 and are undefined, C finds nothing counted and is kept, then D
                    // finds C in clean and is dropped.
                    if (String.IsNullOrEmpty(tag.NodeName) && tag.SetupNo == 0)
                    {
                        int notDef = 0;
                        foreach (PdauTag ptag in Tags)
                        {
                            if (ptag.PdauVector == tag.PdauVector && (clean.Contains(ptag) ||
                                !String.IsNullOrEmpty(ptag.NodeName) || ptag.SetupNo != 0))
                                notDef += 1;
                        }

                        // An undefined tag is dropped when another tag with its vector stays: a
                        // defined one, or an undefined one kept before it.
                        if (notDef > 0)
                        {
                            continue;
                        }

                        // An undefined tag that is kept has its setup cleared, so it reports no
                        // display data.
                        tag.Setup = null;
                    }
                    clean.Add(tag);
                }

                // Tags is replaced before UpdateTagSetup, so setups are looked up for the pruned
                // list only. Line numbers in the messages count from 1 in that new order.
                Tags = clean.ToArray();
                UpdateTagSetup(false);
                int counter = 1;
                foreach (PdauTag tag in Tags)
                {
                    if (tag.Validate().Count > 0)
                    {
                        problems.Add(String.Format("VDAU: Error(s) in Tag ({0}) line {1} !",
                            Name, counter));
                        problems.AddRange(tag.Validate());
                    }
                    counter++;
                }
            }

            return problems;
        }
        #endregion

        #region Get_Group_Info

        /// <summary>
        /// All DB access to retrieve more information about the server, 
        /// and the contents of the server. 
        /// </summary>
        /// <param name="init"></param>
        private void UpdateTagSetup(bool init)
        {
            // Does nothing unless both host and database names are set. Passing true clears the
            // backend cache for this host and database, together with Info, Nodes and every tag's
            // setup, so everything below is fetched fresh.
            if (!String.IsNullOrEmpty(RemoteDatabaseName) && !String.IsNullOrEmpty(RemoteHostName))
            {
                if (init)
                {
                    NorsaVex.ImportExport.CompassDb.CompassBackend.Instance.CleanUp(RemoteHostName, RemoteDatabaseName);
                    Info = null;
                    Nodes = null;
                    if (this.Tags != null)
                    {
                        foreach (PdauTag tag in this.Tags)
                            tag.Setup = null;
                    }
                }

                // Info is created only once and is reset only by an init call.
                if (Info == null)
                    Info = CompassBackend.Instance.CreateClient(this, RemoteHostName, RemoteDatabaseName);

                // With the backend bypassed, the client object is created but the database check,
                // node tree and tag update are skipped.
                if (CompassBackend.Instance.BypassBackend)
                    return;

                DatabaseIdentifier selected = null;
                // The name comparison is exact and case-sensitive. The loop does not stop, so if
                // several entries match, the last one is selected.
                List<DatabaseIdentifier> dbs = CompassBackend.Instance.GetDatabases(RemoteHostName);
                foreach (DatabaseIdentifier db in dbs)
                {
                    if (db.DBName == RemoteDatabaseName)
                        selected = db;
                }

                if (selected == null)
                {
                    // Shows a modal message box, leaving Nodes and the tags as they were.
                    WS.MessageBox.Show(string.Format(
                        "The database ({0}) does not exist (or is currently unavailable) on the server",
                        remoteDatabaseName));
                }
                else
                {
                    // The node tree and display data are loaded only when empty, so repeated calls
                    // without init reuse what is cached.
                    if (Nodes == null || Nodes.Length == 0)
                        Nodes = Info.GetTreeInfo(RemoteDatabaseName);

                    if (Info.DisplayValues == null || Info.DisplayValues.Length == 0)
                        Info.InitDisplayData(Nodes);

                    DoTags();
                }
            }
        }

        /// <summary>
        /// Linear search returning the key of the first node with that exact name. String.Empty
        /// means not found, also for an empty name or a missing tree, and callers test for it.
        /// </summary>
        private string GetKey(string nodename)
        {
            if (string.IsNullOrEmpty(nodename))
                return string.Empty;
            if (Nodes == null)
                return string.Empty;

            foreach (PlantTreeNode ptn in Nodes)
                if (ptn.nodeName == nodename)
                    return ptn.nodeKey;

            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Refreshes from the database first, which may already run DoTags when the database is
        /// found. DoTags runs again only when at least one tag has a setup, and DoConditions always
        /// runs.
        /// </summary>
        public override void UpdateTags(MeasurementTag[] tags)
        {
            UpdateTagSetup(false);
            if (Info != null && Nodes != null )
            {
                if (SetupDefined)
                {
                    DoTags();
                }
            }
            DoConditions();
        }

        /// <summary>
        /// The node key comes from the value of the first output identifier. Tags whose node is
        /// unknown are left unchanged.
        /// </summary>
        internal void DoTags()
        {
            if (Tags != null)
            {
                foreach (PdauTag tag in Tags)
                {
                    string nodeKey = string.Empty;
                    if (tag.Input != null)
                        if (tag.Output.Identifiers[0] != null)
                            nodeKey = GetKey(tag.Output.Identifiers[0].IdValue);
                    if (nodeKey != string.Empty)
                    {
                        // A vector above 1000 is treated as a sensor status entry with fixed unit
                        // and labels and no display lookup.
                        if (tag.PdauVector > 1000)
                        {
                            tag.NodeKey = GetKey(tag.NodeName);
                            tag.Unit = "-";
                            tag.PhysicalParameter = "Sensor Ok";
                            tag.Measurement = "-";
                        }
                        else
                        {
                            // The lookup key is node key, primary measurement index and second
                            // identifier value joined by slashes, for example "N12/3/Vel" for node
                            // "N12", index 3 and identifier "Vel".
                            DisplayValue display = Info.DisplayData(nodeKey + "/" +
                                                CompassBackend.Instance.GetPrimaryMsIndex()
                                                + "/" + tag.Output.Identifiers[1].IdValue);
                            ScalarLimits limits = Info.ScalarLimit(nodeKey + "/" +
                                CompassBackend.Instance.GetPrimaryMsIndex()
                                + "/" + tag.Output.Identifiers[1].IdValue);
                            tag.Setup = display;
                            // Without matching display data, the key falls back to a name lookup
                            // and the labels show "??".
                            tag.NodeKey = display != null ? display.MeasurementKey : GetKey(tag.NodeName);
                            tag.PhysicalParameter = display != null ? display.PhysicalParameter : "??";
                            tag.Measurement = display != null ? display.MeasurementName : "??";
                            tag.Limits = limits;

                            // Existing condition identifiers take this client's current enum type,
                            // which may have been created after they were.
                            if (tag.Condition1Command != null )
                                tag.Condition1Command.IdType = GlobalCondition.Instance.GetEnumType(this);
                            if (tag.Condition2Command != null)
                                tag.Condition2Command.IdType = GlobalCondition.Instance.GetEnumType(this);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Conditions needs to be created/maintained in this part, after wew load 
        /// from an archived data file.
        /// </summary>
        internal void DoConditions()
        {
            // Tags with at least one condition get both identifiers rebuilt with the previous
            // selection kept. Tags with no condition array, or without an identifier, get a new
            // one set to "-". A tag with an empty condition array that already has an identifier
            // keeps it. The type is the client's runtime enum, or the store's default type when
            // there is none.
            if (Tags != null)
            {
                foreach (PdauTag tag in Tags)
                {

                    //get the conditionparameters        
      
                    if (tag.Condition != null && tag.Condition.Length >0  )
                    {
                        tag.Condition1Command = new PdauIdentifier()
                        {
                            CallBack = tag.SetCondition1,
                            IdName = "Condition1Command",
                            IdType = GlobalCondition.Instance.GetEnumType(this) == null ? GlobalCondition.Instance.DefaultType : GlobalCondition.Instance.GetEnumType(this),
                            IdQualifier = Qualifier.Normal,
                            Passthrough = true,
                            IdValue = tag.Condition1Command.IdValue,
                            Tag = tag
                        };
                    }
                    else if ( tag.Condition == null  || tag.Condition1Command == null )
                        tag.Condition1Command = new PdauIdentifier()
                        {
                            CallBack = tag.SetCondition1,
                            IdName = "Condition1Command",
                            IdType = GlobalCondition.Instance.GetEnumType(this) == null ? GlobalCondition.Instance.DefaultType : GlobalCondition.Instance.GetEnumType(this),
                            IdQualifier = Qualifier.Normal,
                            Passthrough = true,
                            IdValue = "-",
                            Tag = tag
                        };


                    if (tag.Condition != null && tag.Condition.Length > 0)
                    {
                        tag.Condition2Command = new PdauIdentifier()
                        {
                            CallBack = tag.SetCondition2,
                            IdName = "Condition2Command",
                            IdType = GlobalCondition.Instance.GetEnumType(this) == null? GlobalCondition.Instance.DefaultType :GlobalCondition.Instance.GetEnumType(this),
                            IdQualifier = Qualifier.Normal,
                            Passthrough = true,
                            IdValue = tag.Condition2Command.IdValue,
                            Tag = tag
                        };
                    }
                    else if (tag.Condition == null || tag.Condition2Command == null)
                        tag.Condition2Command = new PdauIdentifier()
                        {
                            CallBack = tag.SetCondition2,
                            IdName = "Condition2Command",
                            IdType = GlobalCondition.Instance.GetEnumType(this) == null ? GlobalCondition.Instance.DefaultType : GlobalCondition.Instance.GetEnumType(this),
                            IdQualifier = Qualifier.Normal,
                            Passthrough = true,
                            IdValue = "-",
                            Tag = tag
                        };
                }
            }
        }

        #region ICompassSetup Members

        public override MeasurementTag GetMeasurementObject()
        {
            return new PdauTag();
        }

        /// <summary>
        /// An index inside Tags returns the existing tag. Any other index, including one equal to
        /// Tags.Length, returns a new tag that is not added to Tags.
        /// </summary>
        public override MeasurementTag GetMeasurementObject(int index)
        {
            if ((index >= 0) && (Tags != null) && (Tags.Length > index))
                return Tags[index];
            else
                return new PdauTag();
        }
        /// <summary>
        /// Database and CVM read the raw fields, so reading them never triggers database access.
        /// </summary>
        [GuiHidden]
        public string Database
        {
            get { return remoteDatabaseName; }
        }

        [GuiHidden]
        public string CVM
        {
            get { return remoteHostName; }
        }

        [GuiHidden]
        public bool SetupDefined
        {
            // Forces AllSetup to be evaluated; a client without tags has none.
            get { return (AllSetup.Length > 0); ; }
        }

        /// <summary>
        /// Only nodes of kind Channel are listed, in tree order. When Nodes is null, an empty list
        /// is returned.
        /// </summary>
        [GuiHidden]
        public List<string> ChannelNames
        {
            get
            {
                List<string> channels = new List<string>();
                if (Nodes != null)
                {
                    foreach (var node in Nodes)
                    {
                        if (node.kind == NodeType.Channel)
                            channels.Add(node.nodeName);
                    }
                }
                return channels;
            }
        }

        /// <summary>
        /// Returns the first tag setup whose measurement key matches, or null if there is none,
        /// also while Tags is null.
        /// </summary>
        public DisplayValue Setup(string nodeKey)
        {
            foreach (PdauTag tag in this.Tags ?? new MeasurementTag[0])
            {
                if (tag.Setup != null)
                    if (tag.Setup.MeasurementKey == nodeKey)
                        return tag.Setup;
            }

            return null;
        }

        /// <summary>
        /// Builds a new array on each read, holding the non-null setups in tag order.
        /// </summary>
        public DisplayValue[] AllSetup
        {
            get
            {

                return (from tag in (this.Tags ?? new MeasurementTag[0]).Cast<PdauTag>() where (tag.Setup != null) select tag.Setup).ToArray();
            }
        }

        #endregion
    }
}
