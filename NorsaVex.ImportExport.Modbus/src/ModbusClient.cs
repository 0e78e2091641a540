/*
 * Configures a Modbus import client: device address, slave id, alarm node, and the remote host and
 * database that supply tag setup data. Changing the host or database, or running the reload
 * command, makes UpdateTagSetup clear and rebuild the backend client, plant tree nodes and display
 * data held in CompassBackend. It then resolves each tag's setup from its node name and
 * identifier. Both constructors load converters for register data types from a module assembly,
 * and these are later picked by type name. Settings travel through custom serialization with fixed
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using log4net;
using NorsaVex.ImportExport.IOCore;
using System.Windows.Forms;
using NorsaVex.ImportExport.CompassDb;

namespace NorsaVex.ImportExport.Modbus
{
    [Serializable]
    public class ModbusClient : ImportClient, ICompassSetup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ModbusClient));

        // serialized properties 
        #region openSMPTProperties

        public string DeviceIp { get; set; }

        public int Port { get; set; }

        [GuiDisplay("Slave ID")]
        public byte SlaveId { get; set; }

        public string AlarmNode { get; set; }

        /// <summary>
        /// Setting a different value clears and rebuilds the backend data and all tag setups
        /// through UpdateTagSetup(true); setting the same value only refreshes tag setups.
        /// </summary>
        public string RemoteHostName
        {
            get { return CVM; }
            set
            {
                bool initMe = CVM != value;
                CVM = value;
                UpdateTagSetup(initMe);
            }
        } 

        /// <summary>
        /// Same pattern as RemoteHostName, backed by Database.
        /// </summary>
        public string RemoteDatabaseName
        {
            get { return Database; }
            set
            {
                bool initMe = Database != value;
                Database = value;
                UpdateTagSetup(initMe);
            }
        }

        public InputType Input { get; set; }

        public sealed override YesNoType IncludeTagsOnSheet { get; set; }

        [GuiHidden]
        public List<string> NodeFilter { get; set; }
        
        // key to NodeFilter, or empty if not valid
        [GuiHidden]
        public string FilterKey { get; set; }
               
        [GuiHidden]
        // cvm name
        public string CVM { get; private set; }
        
        [GuiHidden]
        // database name
        public string Database { get; private set; }

        #endregion openSMPTProperties

        #region NonSerialized


        [NonSerialized]
        [GuiHidden]
        public ModbusTreeNode FilterNode;

        /// <summary>
        /// Backend client for the host and database. It is not serialized, so it is null after
        /// loading until UpdateTagSetup creates it.
        /// </summary>
        [NonSerialized]
        [GuiHidden]
        public SetupInfo Info;

        /// <summary>
        /// Plant tree nodes read from the backend; GetKey searches them to turn a node name into a
        /// node key.
        /// </summary>
        [NonSerialized]
        [GuiHidden]
        public CompassDb.Setup.PlantTreeNode[] Nodes;

        /// <summary>
        /// Filled by LoadModbusDataConverter with one instance of each converter class found.
        /// </summary>
        private List<IModbusDataConverter> dataConverter;

        /// <summary>
        /// True when at least one tag has a setup assigned.
        /// </summary>
        [GuiHidden]
        public bool SetupDefined
        {
            get { return AllSetup.Length > 0; }
        }

        /// <summary>
        /// Returns a new empty list on every call.
        /// </summary>
        [GuiHidden]
        public List<string> ChannelNames
        {
            get { return new List<string>(); }
        }

        public DisplayValue[] AllSetup
        {
            // Every tag must be a ModbusMeasurementTag, or Cast throws InvalidCastException. A
            // client without tags has none.
            get { return (Tags ?? new MeasurementTag[0]).Cast<ModbusMeasurementTag>().Where(tag => tag.Setup != null).Select(tag => tag.Setup).ToArray(); }
        }

        #endregion NonSerialized
        
        /// <summary>
        /// Host and database are assigned to CVM and Database directly, not through the public
        /// properties, so no backend call happens while deserializing. The commands are not stored
        /// and are rebuilt, and the converter module is loaded again.
        /// </summary>
        protected ModbusClient(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeviceIp = info.GetString("DeviceIp");
            // Read back as a string and converted with Convert.ToByte; GetObjectData stores it as
            // a byte.
            SlaveId = Convert.ToByte(info.GetString("SlaveId"));                           
            Port = Convert.ToInt32(info.GetString("Port"));
            AlarmNode = info.GetString("AlarmNode");
            IncludeTagsOnSheet = (YesNoType)info.GetValue("IncludeTagsOnSheet", typeof(YesNoType));
            Input = (InputType)info.GetValue("Input", typeof(InputType));

            NodeFilter = (List<string>)info.GetValue("NodeFilter", typeof(List<string>));
            FilterKey = info.GetString("FilterKey");
            // These stored keys differ from the property names. They must match the keys written
            // in GetObjectData for saved settings to load.
            CVM = info.GetString("remoteHostName");
            Database = info.GetString("remoteDatabaseName");
            InitCommands();
            LoadModbusDataConverter();
        }

        public ModbusClient()
        {
            RequiredImportType = typeof(ModbusPlugin);
            NodeFilter = new List<string>();
            FilterKey = string.Empty;
            InitCommands();
            LoadModbusDataConverter();
        }

        /// <summary>
        /// Load the Modbus extension
        /// </summary>
        private void LoadModbusDataConverter()
        {
            // The module file must be in the application base directory; Assembly.LoadFrom throws
            // if it is missing, which fails construction.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string fileName = "ModbusImportModule.dll";
            string path = Path.Combine(baseDir, fileName);

            Assembly moduleAssembly = Assembly.LoadFrom(path);
            Type[] types = moduleAssembly.GetTypes(); //get all the types in the assembly

            dataConverter = new List<IModbusDataConverter>();

            foreach (Type type in types)
            {
                // The interface is matched by name, and each matching class is created through its
                // parameterless constructor.
                if (type.IsClass && type.GetInterface("IModbusDataConverter") != null)
                {
                    dataConverter.Add((IModbusDataConverter)Activator.CreateInstance(type));
                }
            }
        }

        /// <summary>
        /// Writes the same keys the deserializing constructor reads; commands, Info, Nodes,
        /// FilterNode and converters are not written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("DeviceIp", DeviceIp);
            info.AddValue("SlaveId", SlaveId);            
            info.AddValue("Port", Port);
            info.AddValue("AlarmNode", AlarmNode);
            info.AddValue("IncludeTagsOnSheet", IncludeTagsOnSheet);
            info.AddValue("Input", Input);

            info.AddValue("NodeFilter", NodeFilter);
            info.AddValue("FilterKey", FilterKey);            
            info.AddValue("remoteHostName", CVM);
            info.AddValue("remoteDatabaseName", Database);
        }


        #region ImportClient Members

        /// <summary>
        /// For ClientCommand properties, the stored command object (Test or ClearDb) is returned,
        /// so its callback and text come along. A null property falls back to the base identifier.
        /// </summary>
        public override Identifier CreateIdentifier(PropertyInfo propertyInfo)
        {
            switch (propertyInfo.PropertyType.Name)
            {
                case "ClientCommand":
                    ClientCommand command = (ClientCommand)propertyInfo.GetValue(this, null);
                    return command ?? base.CreateIdentifier(propertyInfo);
            }
            return base.CreateIdentifier(propertyInfo);
        }

        public override MeasurementTag GetMeasurementObject()
        {
            return new ModbusMeasurementTag();
        }

        /// <summary>
        /// Returns the existing tag when the index is inside Tags, otherwise a new empty tag: with
        /// three tags, index 2 returns the last one and index 3 a new one.
        /// </summary>
        public override MeasurementTag GetMeasurementObject(int index)
        {
            if (index >= 0 && Tags != null && Tags.Length > index)
                return Tags[index];
            return new ModbusMeasurementTag();
        }

        /// <summary>
        /// Host and database joined with a slash, for example host/db.
        /// </summary>
        [GuiHidden]
        public sealed override string InfoKey { get { return string.Format("{0}/{1}", RemoteHostName, RemoteDatabaseName); } }

        [GuiDisplay("Start Modbus Test Application")]
        public ClientCommand Test { get; set; }

        [GuiDisplay("Refresh database info")]
        public ClientCommand ClearDb { get; set; }

        /// <summary>
        /// Returns the first tag setup whose measurement key matches, or null if none does, also
        /// while Tags is null.
        /// </summary>
        public DisplayValue Setup(string nodeKey)
        {
            foreach (ModbusMeasurementTag tag in Tags ?? new MeasurementTag[0])
            {
                if (tag.Setup != null && tag.Setup.MeasurementKey == nodeKey)
                    return tag.Setup;
            }
            return null;
        } 

        /// <summary>
        /// Refreshes tag setups without clearing the backend. DoTags runs only if backend info,
        /// nodes and at least one setup exist; otherwise a warning is logged.
        /// </summary>
        public override void UpdateTags(MeasurementTag[] tags)
        {
            // get setup for all tags
            UpdateTagSetup(false);
            if (Info != null && Nodes != null && SetupDefined)
            {
                DoTags();
            }
            else Log.Warn("Failed to update tags on sheet " + Name + " missing info from database");
            Log.Debug("update tages");
        }

        /// <summary>
        /// Works like the tag loop in UpdateTagSetup, but resolves each key through Setup(nodeKey)
        /// against setups the tags already hold, instead of querying Info.
        /// </summary>
        internal void DoTags()
        {
            if (Tags != null)
            {
                foreach (ModbusMeasurementTag tag in Tags)
                {
                    // node name
                    string node = string.Empty;
                    if (tag.Input != null)
                        if (tag.Output.Identifiers[0] != null)
                            node = GetKey(tag.Output.Identifiers[0].IdValue);

                    // if the id found, update the channel tags nodekey and setup
                    if (node != string.Empty)
                    {
                        // The key is the node key, the GetPrimaryMsIndex result and the second
                        // output identifier joined by slashes, for example K/0/3.
                        DisplayValue value = Setup(node + "/" + CompassBackend.Instance.GetPrimaryMsIndex() + "/" + tag.Output.Identifiers[1].IdValue);
                        tag.Setup = value;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the two command objects behind Test and ClearDb, binding Runtest and ReloadDb as
        /// callbacks. Both constructors call it because commands are not serialized.
        /// </summary>
        private void InitCommands()
        {
            ClientCommand e = new ClientCommand();
            e.CallBack = Runtest;
            e.IdName = "Test";
            e.IdType = typeof(ClientCommand);
            e.IdQualifier = Qualifier.Command;
            e.Passthrough = true;
            e.ToolTip = "Run test program to verify your settings";
            e.CommandText = "start test";
            e.IdValue = "";
            Test = e;

            e = new ClientCommand();
            e.CallBack = ReloadDb;
            e.IdName = "ClearDb";
            e.IdType = typeof(ClientCommand);
            e.IdQualifier = Qualifier.Command;
            e.Passthrough = true;
            e.ToolTip = "Reload database information, if the database has been changed";
            e.CommandText = "Reload DB";
            e.IdValue = "";
            ClearDb = e;
        } 
        #endregion ImportClient Members

        #region Validate

        /// <summary>
        /// An empty list means no problem was found. Each check adds its own message rather than
        /// stopping at the first.
        /// </summary>
        public List<string> Validate()
        {
            List<string> validationErrors = new List<string>();

            if (string.IsNullOrEmpty(Name)) validationErrors.Add(string.Format("Modbus: Name is missing !"));
            if (string.IsNullOrEmpty(AlarmNode)) validationErrors.Add(string.Format("Modbus: AlarmNode is missing !"));
            if (string.IsNullOrEmpty(DeviceIp)) validationErrors.Add(string.Format("Modbus: Device name is missing ({0})!", Name));
            if (string.IsNullOrEmpty(RemoteHostName)) validationErrors.Add(String.Format("Modbus: RemoteHostName is missing !"));
            if (string.IsNullOrEmpty(RemoteDatabaseName)) validationErrors.Add(String.Format("Modbus: RemoteDatabaseName is missing !"));


            // The alarm node is looked up in the backend even when earlier fields are missing. It
            // is reported invalid only if a name is given and no key comes back.
            string alarmNodeKey = CompassBackend.Instance.GetAlarmNodeKey(RemoteHostName, RemoteDatabaseName, AlarmNode);
            if (!string.IsNullOrEmpty(AlarmNode) && string.IsNullOrEmpty(alarmNodeKey)) validationErrors.Add(String.Format("Modbus: AlarmNode is invalid, please check if spelling is Correct !"));
            
            List<string> registerNames = new List<string>();
            List<string> registerNr = new List<string>();

            // One-based position of the tag, used in its error heading.
            int counter = 1;
            if (Tags != null && Tags.Length > 0)
            {
                UpdateTagSetup(false);
                foreach (ModbusMeasurementTag tag in Tags)
                {
                    string regName = tag.GetRegName();
                    string regNr = tag.GetRegNo();

                    // Register names and numbers must each be unique across tags; a name seen
                    // three times adds two messages.
                    if (registerNames.Contains(regName))
                    {
                        validationErrors.Add(String.Format("Modbus register name {0} is not unique!", regName));
                    }
                    else
                        registerNames.Add(regName);

                    if (registerNr.Contains(regNr))
                    {
                        validationErrors.Add(String.Format("Modbus register number {0} is not unique!", regNr));
                    }
                    else
                        registerNr.Add(regNr);

                    // A failing tag adds a heading with its position, then the tag's own messages.
                    if (tag.Validate().Count > 0)
                    {
                        validationErrors.Add(String.Format("Modbus: Error(s) in Tag ({0}) line {1} !", Name, counter));
                        validationErrors.AddRange(tag.Validate());
                    }
                    counter++;
                }
            }
            return validationErrors;
        }
        #endregion Validate

        /// <summary>
        /// When both names are set and init is true, the backend cache for them is cleaned and
        /// Info, Nodes and tag setups are cleared; Info, Nodes and display data are then created
        /// when absent. With BypassBackend, the method returns before touching tags. Otherwise,
        /// each tag whose first output identifier names a known node gets its setup from Info.
        /// </summary>
        private void UpdateTagSetup(bool init)
        {
            // get setup for all tags
            if (!string.IsNullOrEmpty(RemoteDatabaseName) && !string.IsNullOrEmpty(RemoteHostName))
            {
                if (init)
                {
                    CompassBackend.Instance.CleanUp(RemoteHostName, RemoteDatabaseName);
                    Info = null;
                    Nodes = null;
                    if (Tags != null)
                    {
                        foreach (ModbusMeasurementTag tag in Tags)
                            tag.Setup = null;

                    }
                }
                if (Info == null)
                    Info = CompassBackend.Instance.CreateClient(this, RemoteHostName, RemoteDatabaseName);

                if (CompassBackend.Instance.BypassBackend) return;

                // Nodes and display data are fetched only when empty, so a call without init
                // reuses what an earlier call loaded.
                if (Nodes == null || Nodes.Length == 0) Nodes = Info.GetTreeInfo(RemoteDatabaseName);
                if (Info.DisplayValues == null || Info.DisplayValues.Length == 0) Info.InitDisplayData(Nodes);
            }
            // get setup for all tags
            if (Tags == null) return;
            foreach (ModbusMeasurementTag tag in Tags)
            {
                // node name
                string node = string.Empty;
                if (tag.Input != null)
                    if (tag.Output.Identifiers[0] != null)
                        node = GetKey(tag.Output.Identifiers[0].IdValue);


                // if the id found, update the channel tags nodekey and setup
                if (node != string.Empty)
                {
                    // Same key form as DoTags; a tag whose node name is not found in Nodes keeps
                    // its current setup.
                    DisplayValue value = Info.DisplayData(node + "/" + CompassBackend.Instance.GetPrimaryMsIndex() + "/" + tag.Output.Identifiers[1].IdValue);
                    tag.Setup = value;
                }
            }
        }

        /// <summary>
        /// Builds five holding-register float tags and stores them as the client's Tags, replacing
        /// any existing ones. The returned array is a separate array holding the same tag objects.
        /// </summary>
        public MeasurementTag[] GetDefaultPDCheckTags()
        {
            List<ModbusMeasurementTag> tags = new List<ModbusMeasurementTag>();
            // Addresses step by 2 because Bit32Float uses two registers. The tags get 1006, 1008,
            // 1010, 1012 and 1014 and are named Register 1 to Register 5.
            int addr = 1006;
            int key = 1;
            
            for (int i = 0; i < 5; i++)
            {
                ModbusMeasurementTag tag = new ModbusMeasurementTag();
                tag.Input.Identifiers[0].IdValue = string.Format("Register {0}", key);
                tag.Input.Identifiers[1].IdValue = addr.ToString();
                tag.Input.Identifiers[2].IdValue = ModbusCommand.ReadHoldingRegisters.ToString();
                tag.Input.Identifiers[3].IdValue = ModbusDataType.Bit32Float.ToString();

                tag.Output.Identifiers[1].IdName = "Node Name";
                tag.Output.Identifiers[0].IdValue = "Channel 1";
                tag.Output.Identifiers[1].IdValue = Convert.ToString(key);

                // node name
                string node = string.Empty;
                if (tag.Input != null)
                    if (tag.Output.Identifiers[0] != null)
                        node = GetKey(tag.Output.Identifiers[0].IdValue);


                // if the id found, update the channel tags nodekey and setup
                if (node != string.Empty)
                {
                    // Info must already exist when a node name resolves, because DisplayData is
                    // called on it directly.
                    DisplayValue value = Info.DisplayData(node + "/" + CompassBackend.Instance.GetPrimaryMsIndex() + "/" + tag.Output.Identifiers[1].IdValue);
                    tag.Setup = value;
                }

                tags.Add(tag);

                addr += 2;
                key++;
            }

            Tags = tags.ToArray();      // store tags too

            return tags.ToArray();
        }

        /// <summary>
        /// Linear search of Nodes by name. Returns the first match's key, or an empty string when
        /// Nodes is null or nothing matches, which callers treat as not found.
        /// </summary>
        private string GetKey(string nodename)
        {
            if (Nodes != null)
                foreach (CompassDb.Setup.PlantTreeNode node in Nodes) if (node.nodeName == nodename) return node.nodeKey;
            return string.Empty;
        }

        /// <summary>
        /// Starts the test application from the base directory if it is there, otherwise from a
        /// fixed subfolder of the parent directory. Process.Start throws if the file does not
        /// exist.
        /// </summary>
        private static Identifier Runtest(object value, ImportClient client, MeasurementTag tag, Identifier identifier, int hWnd)
        {
            Process myProcess = new Process();
            string testAppPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModbusTestApplication.exe");

            if (File.Exists(testAppPath))
                myProcess.StartInfo.FileName = testAppPath;
            else
            {
                string dirName = AppDomain.CurrentDomain.BaseDirectory;

                // The trailing separator is removed so GetDirectoryName returns the parent:
                // C:\App\bin\ becomes C:\App\bin, then C:\App.
                if (dirName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    dirName = dirName.Trim(Path.DirectorySeparatorChar);

                dirName = Path.GetDirectoryName(dirName);
                testAppPath = Path.Combine(dirName, "Compass 6000 Import Export Test Applications", "ModbusTestApplication.exe");
                myProcess.StartInfo.FileName = testAppPath;
            }
            
            myProcess.Start();
            return new Identifier();
        }

        /// <summary>
        /// Command callback that forces a full backend reload for the current host and database.
        /// </summary>
        private Identifier ReloadDb(object value, ImportClient client, MeasurementTag tag, Identifier identifier, int hWnd)
        {
            UpdateTagSetup(true);
            return new Identifier();
        }

        /// <summary>
        /// Matches converters by GetName, for example Bit32Float; returns null when no loaded
        /// converter has that name.
        /// </summary>
        public IModbusDataConverter GetMyConverter(string dataType)
        {
            return dataConverter.FirstOrDefault(converter => converter.GetName() == dataType);
        }
    }
}
