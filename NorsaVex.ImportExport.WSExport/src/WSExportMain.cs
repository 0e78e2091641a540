using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Channels.Tcp;
using System.Windows.Forms;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.IOCore;
using log4net;
using ClientAccessInterface;
using System.IO;
using System.Reflection;

namespace NorsaVex.ImportExport.WSExport
{
    /// <summary>
    /// Export plugin. Start hosts the export directory on an internal ASP server and exposes
    /// clientAccess over .NET remoting, and HandleScalar feeds clientAccess.
    /// </summary>
    public class WSExportMain : IImportExportPlugin, IExportService
    {
        private ImportExportDefinition config = null;
        private WSExportClient client;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string VirtualExportService = "/Compass-6000-Export";
        private const string NameOfWebServiceDir = "WebService";
        private InternalAspServer exportAsp;
        private string exportServicePort;
        #region ClientAccess

        ClientAccessImpl clientAccess;
        TcpChannel tcpAccessChannel = null;
        private int remoteObjectAccessPort;
        private string remoteObjectAccessUri;

        #endregion
        #region IImportExportPlugin Members
        public string PluginName
        {
            get
            {
                return typeof(WSExportMain).FullName;
            }
            
        }
        public void OnLoad()
        {
        }

        public void OnUnLoad()
        {
        }

        public string PluginType
        {
            get
            {
                return typeof(WSExportMain).FullName;
            }
        }

        public IPluginHost PluginHost
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        #endregion

        #region IExportService Members

        public ExportClient GetClentObject()
        {
            return new WSExportClient();
        }
        public ExportClient CreateNewInstance()
        {
            // Port 8082 is only the first port tried; InternalAspServer may bind up to 29 higher.
            WSExportClient export = new WSExportClient
            {
                Name = "WebserviceExport",
                RequiredExportType = typeof (WSExportMain),
                Port = 8082,
                DateFormat = "yyyy MM dd",
                TimeFormat = "HH:mm:ss"
            };

            return export;
        }

        public void Cleanup()
        {
        }

        public List<string> Validate(ExportClient ex)
        {
            List<string> result = new List<string>();
            // A null setup, or one of another type, yields this single error line instead of the
            // client's own checks.
            WSExportClient client = ex as WSExportClient;
            if (client != null) return client.Validate();
            result.Add("WSExportClient: Invalid or empty setup !");
            return result;
        }
        public bool Initialize(ImportExportDefinition ex)
        {
            config = ex;
            // client stays null when the exporter is another type, and Start reads client.Port.
            client = ex.Exporter as WSExportClient;
            return true;
        }
      
        #endregion

        

        /// <summary>
        /// Serializes HandleScalar calls.
        /// </summary>
        private readonly Object locker = new object();
        public void Start()
        {
            // GetConfiguration and CreateItemValue call Machinestate.AsString, so it must exist
            // before data arrives.
            if (CompassBackend.Instance.Machinestate == null)
                CompassBackend.Instance.Machinestate = new MachineState();

            #region determine export path

            string exportDir = Appreader.GetApplicationValue("CompassExportService");
            if (String.IsNullOrEmpty(exportDir))
            {
                Log.Error("No 'CompassExportService' entry found in config file");
                exportDir = "CompassExportService";
            }
            // On a missing or unparsable value, remoteObjectAccessPort keeps its previous value,
            // which is 0 on the first Start.
            try
            {
                remoteObjectAccessPort = int.Parse(Appreader.GetApplicationValue("RemoteObjectAccessPort"));
            }
            catch (Exception)
            {
                Log.Error("Missing or illegal Remote Access Port in configurations file");
            }
            remoteObjectAccessUri = Appreader.GetApplicationValue("RemoteObjectAccessUri");
            if (String.IsNullOrEmpty(remoteObjectAccessUri))
                Log.Error("Missing or illegal RemoteObjectAccessUri in configurations file");

            var appDir = AppDomain.CurrentDomain.BaseDirectory;
            Log.Debug(String.Format("export dir: {0} ", appDir));
            
            if (String.IsNullOrEmpty(appDir))
            {
                Log.Error("Could not find application's home directory for web services!"); 
            }
            else
            {
                //Trim the dangling '\' or '/'
                if (appDir.EndsWith("" + Path.DirectorySeparatorChar)) appDir = appDir.TrimEnd(Path.DirectorySeparatorChar);
                Log.Debug(String.Format("exportPath dir: {0} ", Path.Combine(appDir, exportDir)));

                if (Directory.Exists(Path.Combine(appDir, exportDir)))
                    exportDir = Path.Combine(appDir, exportDir);
                else
                {
                    // The trailing separator was trimmed above because GetDirectoryName on a path
                    // ending in one only drops the separator, and these calls would then rise only
                    // two levels. C:\Proj\Plugin\bin\Debug becomes C:\Proj, giving
                    // C:\Proj\CompassExportService, whose existence is not checked here.
                    appDir = Path.GetDirectoryName(appDir);//Parent 
                    appDir = Path.GetDirectoryName(appDir);//Parent
                    appDir = Path.GetDirectoryName(appDir);//Parent
                    exportDir = Path.Combine(appDir, exportDir);
                }
            
                // The channel and clientAccess exist only when the application directory was
                // found; HandleScalar and HandleConnectionState use clientAccess.
                tcpAccessChannel = new TcpChannel(remoteObjectAccessPort);
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(tcpAccessChannel, false);

                clientAccess = new ClientAccessImpl(this);
                // Only null skips marshalling; an empty URI is still passed to Marshal.
                if (remoteObjectAccessUri != null) System.Runtime.Remoting.RemotingServices.Marshal(clientAccess, remoteObjectAccessUri);
            }

            #endregion

            // With no valid directory or no free port, Start returns an empty string. Only
            // exceptions other than SocketException reach the catch below.
            exportAsp = new InternalAspServer(exportDir, client.Port.ToString(), VirtualExportService);
            Log.Debug(String.Format("physical dir: {0} Port: {1} Virtual dir {2} ", exportDir, exportServicePort, VirtualExportService));
            try
            {
                exportServicePort = exportAsp.Start();
                Log.Debug("ServicePort for Internal Asp Server: " + exportServicePort);
            }
            catch
            {
                Log.Error("Failed to manage the Internal Asp Server");

            }

        }

        public void Stop()
        {
            if (tcpAccessChannel != null)
            {
                // Unregisters every channel registered in the AppDomain, not only
                // tcpAccessChannel.
                foreach (System.Runtime.Remoting.Channels.IChannel iChannel in System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels)
                    System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(iChannel);
                System.Runtime.Remoting.RemotingServices.Disconnect(clientAccess);
            }
            if (exportAsp != null)
                exportAsp.Stop();
        }

        /// <summary>
        /// Received scalar data from the compass system -> 
        /// hand it over to Webserivce load balance,
        /// that will merged it and serve it to the 
        /// webserivce interface by the user request.
        /// </summary>
        /// <param name="items"></param>
        public void HandleScalar(ScalarDataItem[] items)
        {
            // items must not be null; Length is read before the lock.
            Log.Debug(String.Format("Webservice exporter received {0} items", items.Length));
            System.Diagnostics.Debug.WriteLine("Handling .. " + items.Length + "from db: "+ (items.Length > 0? items[0].ClientHandle : ""));
            lock (locker)
            {
                if (items.Length <= 0) return;
                // Groups by ClientHandle and keeps arrival order within each group. Handles A, B,
                // A give A:[1st, 3rd] and B:[2nd], so there are two transfers.
                Dictionary<string, List<ScalarDataItem>> dct = new Dictionary<string, List<ScalarDataItem>>();
                foreach (var scalarDataItem in items)
                {
                    
                    // With IgnoreInvalid set, values equal to InvalidValue are dropped.
                    // Convert.ToSingle throws for a value it cannot convert.
                    if
                     (((WSExportClient)config.Exporter).IgnoreInvalid == YesNoType.Yes)
                    {
                        // Skip Invalid data values...
                        if (Convert.ToSingle(scalarDataItem.Value) == MeasurementValue.InvalidValue)
                            continue;

                    }
                    if (dct.ContainsKey(scalarDataItem.ClientHandle))
                        dct[scalarDataItem.ClientHandle].Add(scalarDataItem);
                    else
                        dct.Add(scalarDataItem.ClientHandle, new List<ScalarDataItem>() { scalarDataItem } );
                }
                System.Diagnostics.Debug.WriteLine("Transfering.. " + dct.Values.Count);
                // A list is created only together with its first item, so arr[0] here and items[0]
                // in CreateItemValue exist.
                foreach (var arr in dct.Values)
                {
                    #region Merge measurement values to a measurement ItemValue
                    var itemValue = CreateItemValue(arr);
                    Log.Debug(String.Format("Updatebuffer {0} {1}", arr[0].ClientHandle, itemValue.Key));
                    clientAccess.Transfer((ItemValue)itemValue.Clone());
                    #endregion
                }

            }
            Log.Debug("Leaving handlescalar");
        }

        public void HandleAlarm(AlarmStateItem[] item)
        {
        }

        public void HandleObject(DataObjectItem[] item)
        {
        }
        /// <summary>
        /// Change the webservice export -> Connectionstate changed
        /// </summary>
        /// <param name="server"></param>
        /// <param name="alarmnode"></param>
        /// <param name="state"></param>
        public void HandleConnectionState(string server, string alarmnode, ConnectionState state)
        {
            // Any state other than Connected reports Stopped.
            clientAccess.Connectionstate = (state == ConnectionState.Connected)?(ServerState.Running):(ServerState.Stopped);
        }

        /// <summary>
        /// Measurement setups over the machine state ...
        /// </summary>
        /// <returns>List of measurement areas</returns>
        public ItemValue[] GetConfiguration()
        {
            // Gives one ItemValue per non-null setup entry of each importer implementing
            // ICompassSetup; Data is not filled here.
            List<ItemValue> list = new List<ItemValue>();
            foreach (var iClient in config.Importers)
                if (iClient is ICompassSetup)
                {
                    DisplayValue[] setup = (iClient as ICompassSetup).AllSetup;
                    foreach (DisplayValue val in setup)
                    {
                        if (val != null)
                        {
                            var nk = new NodeKey(val.MeasurementKey);
                            ItemValue itemValue = new ItemValue()
                            {
                                ServerName = nk.Server,
                                Database = nk.Database,
                                TagName = val.NodeName,
                                MachineState = CompassBackend.Instance.Machinestate.AsString(nk.MachineState),
                                MeasName = val.MeasurementName,
                                SetupNumber = nk.SetupNo,
                                Unit = val.Unit
                            };
                            list.Add(itemValue);
                        }
                    }
                }
            return list.ToArray();
        }

        /// <summary>
        /// The first importer whose Setup(key) is not null wins. The result is null when Importers
        /// is null or no importer knows the key.
        /// </summary>
        private DisplayValue GetSetupValue(String key)
        {
            if (config.Importers != null)
                foreach (var iClient in config.Importers)
                    if (iClient is ICompassSetup && (iClient as ICompassSetup).Setup(key) != null)
                        return (iClient as ICompassSetup).Setup(key);
            return null;
        }


        /// <summary>
        /// Merge measuerement values to one itempackage ...
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private ItemValue CreateItemValue(IList<ScalarDataItem> items)
        {
            // Header fields come from the first item; the caller passes items sharing one
            // ClientHandle.
            NodeKey handle = new NodeKey(items[0].ClientHandle);
            DisplayValue val = GetSetupValue(items[0].ClientHandle);

            // '??' marks a handle no importer has a setup for; server, database, setup number and
            // machine state still come from the handle.
            ItemValue itemValue = new ItemValue()
            {
                ServerName = handle.Server,
                Database = handle.Database,
                TagName = val != null ? val.NodeName : "??",
                MachineState = CompassBackend.Instance.Machinestate.AsString(handle.MachineState),
                MeasName = val != null ? val.MeasurementName : "??",
                SetupNumber = handle.SetupNo,
              Unit = val != null? val.Unit : "??"
            };
            List<TagValue> tagValues = new List<TagValue>();
            foreach (var scalarDataItem in items)
            {
                // Error is always 0, and values keep the input order.
                TagValue tagValue = new TagValue()
                {
                    UtcTimeStamp = scalarDataItem.Timestamp,
                    Value = scalarDataItem.Value,
                    Error = 0
                };
                tagValues.Add(tagValue);
            }
            itemValue.Data = tagValues.ToArray();
            return itemValue;
        }
        public override string ToString()
        {
            return "Compass webservice export module";
        }
    }
}
