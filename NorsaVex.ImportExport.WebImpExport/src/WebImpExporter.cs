/*
 * Scalar values and alarm states are queued into two timestamp-keyed send buffers by HandleScalar,
 * HandleAlarm and HandleObject. Two background tasks started by Start drain those buffers.
 * TransmitTask sends batches to the remote impServer, and KeepaliveTask pings the same server on a
 * timer. Every server reply or exception is mapped to a CommError and passed to a state machine,
 * whose chosen action decides what gets reported. Initialize must run before Start, because Start
 * reads the client settings it stores, and Stop cancels the token and waits for both tasks.
 * WebImpExportClient holds the settings and fills in backend info, the node tree and the service
 * URL whenever server and database are assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using System.Net;
using System.Xml;

using NorsaVex.ImportExport.WebImpExport.Webimp;

using log4net;

using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.CompassDb.Setup;

namespace NorsaVex.ImportExport.WebImpExport
{
    /// <summary>
    /// Both plugin and export service: callers hand it items, and it forwards them to the server
    /// from its own tasks.
    /// </summary>
    public class WebImpExporter : IImportExportPlugin, IExportService
    {
        #region Fields

        /// <summary>
        /// Same logger instance is handed to ErrorHandler, so reports and debug lines go to one
        /// log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebImpExporter));

        /// <summary>
        /// Start gives this handler the alarm send buffer before either task begins.
        /// </summary>
        internal ErrorHandler ErrorHandler = new ErrorHandler(Log);
        /// <summary>
        /// Format used for every timestamp sent to the server: date and time with three fractional
        /// second digits and no zone suffix, applied to UTC values.
        /// </summary>
        public static string CompassDateTimeFormat { get { return "yyyy-MM-ddTHH:mm:ss.fff"; } }

        /// <summary>
        /// Replaced on every Start, so a Stop followed by Start runs the tasks with an uncancelled
        /// token.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Slot 0 holds the transmit task and slot 1 the keepalive task; Stop waits only once slot
        /// 0 is set, which happens in Start.
        /// </summary>
        private readonly Task[] tasks = new Task[2];

        /// <summary>
        /// Zero until Start copies the client's seconds in; at zero, any time after the last
        /// success already counts as overdue.
        /// </summary>
        private TimeSpan dataBufferRetentionTime = TimeSpan.Zero;
        private TimeSpan alarmBufferRetentionTime = TimeSpan.Zero;
        /// <summary>
        /// Seconds between keepalive calls; the default of 1 is replaced by the client value in
        /// Start.
        /// </summary>
        private int keepAliveInterval = 1;
        /// <summary>
        /// These defaults seed new clients in CreateNewInstance and are then overwritten from the
        /// client in Start.
        /// </summary>
        private int maxSendSize = 1000;
        private int maxBufferTime = 3600;
        private int maxAlarmSendSize = 50;

        private CancellationToken token;
        private ImportExportDefinition config;
        private WebImpExportClient client = null;

        private impServer remoteHost = null;

        /// <summary>
        /// Set to now by Start, by an acknowledged send, and by a pass that finds the buffer empty;
        /// compared against the retention time to detect overrun.
        /// </summary>
        private DateTime lastsuccesfullTransmissionTime;
        private DateTime lastsuccesfullAlarmTime;

        /// <summary>
        /// Created in Start and null before it, which the Handle methods check so early items are
        /// dropped.
        /// </summary>
        private SendBuffer sendBufferScalars;
        private SendBuffer sendBufferAlarms;

        /// <summary>
        /// Set once when a buffer is overdue and cleared after the recovery warning, so the warning
        /// appears once per episode.
        /// </summary>
        private bool dataBufferOverrun = false;
        private bool alarmBufferOverrun = false;

        /// <summary>
        /// While true, new items of that kind are discarded; cleared only by a send pass that finds
        /// its buffer empty.
        /// </summary>
        private bool waitForBufferToEmpty = false;
        private bool waitForAlarmBufferToEmpty = false;

        /// <summary>
        /// Fed the outcome of every server call from both tasks through ManageServerCall.
        /// </summary>
        private readonly StateMachine stateMachine = new StateMachine();

        /// <summary>
        /// Maps a sensor alarm key to the last alarmsetenum queued for it, used to skip repeated
        /// clears.
        /// </summary>
        private Hashtable sentSensorAlarms = new Hashtable();

        #endregion

        #region Implement IOCore.IImportExportPlugin
        public string PluginName { get { return typeof(WebImpExporter).FullName; } }
        public void OnLoad() { }
        public void OnUnLoad() { }
        public string PluginType { get { return typeof(WebImpExporter).FullName; } }
        /// <summary>
        /// No host is kept: the getter returns null and the setter discards the value.
        /// </summary>
        public IPluginHost PluginHost { get { return null; } set { } }

        #endregion

        #region Implement IOCore.IExportPlugin

        /// <summary>
        /// Returns a client with only constructor defaults, unlike CreateNewInstance, which fills
        /// every setting.
        /// </summary>
        public ExportClient GetClentObject()
        {
            return new WebImpExportClient();
        }

        /// <summary>
        /// Seeds a client with the exporter defaults: both retention times 3600 s, keepalive 40 s,
        /// send sizes 1000 and 50. PlantAlarmNode is empty, so Validate reports it as missing until
        /// set.
        /// </summary>
        public ExportClient CreateNewInstance()
        {
            var webimpClient = new WebImpExportClient
                              {
                                  Name = "WebImpExportClient",
                                  RequiredExportType = typeof(WebImpExporter),
                                  AlarmBufferRetentionTime = maxBufferTime,
                                  CheckServerStatusInterval = 60,
                                  DataBufferRetentionTime = maxBufferTime,
                                  KeepAliveInterval = 40,
                                  MaxAlarmSendSize = maxAlarmSendSize,
                                  MaxSendSize = maxSendSize,
                                  PlantAlarmNode = "",
                                  PlantAlarmSetupNo = 0
                              };
            return webimpClient;
        }

        /// <summary>
        /// Clients of any other type pass with an empty error list.
        /// </summary>
        public List<string> Validate(ExportClient ex)
        {
            if (ex is WebImpExportClient)
            {
                return (ex as WebImpExportClient).Validate();
            }
            return new List<string>();
        }
        #endregion

        #region Implement IOCore.IExportService

        /// <summary>
        /// Only stores the definition; Start needs the exporter to be a WebImpExportClient, since
        /// client is read there without a null check.
        /// </summary>
        public bool Initialize(ImportExportDefinition ex)
        {
            config = ex;
            client = ex.Exporter as WebImpExportClient;

            return true;
        }
        public void Cleanup(){}

        /// <summary>
        /// Copies settings into fields, then creates the buffers before starting the tasks so both
        /// tasks see them; e.g. DataBufferRetentionTime 3600 becomes a one-hour TimeSpan.
        /// </summary>
        public void Start()
        {
            dataBufferRetentionTime = new TimeSpan(0, 0, 0, client.DataBufferRetentionTime, 0);
            alarmBufferRetentionTime = new TimeSpan(0, 0, 0, client.AlarmBufferRetentionTime, 0);
            lastsuccesfullTransmissionTime = DateTime.Now;
            lastsuccesfullAlarmTime = DateTime.Now;
            keepAliveInterval = client.KeepAliveInterval;
            maxSendSize = client.MaxSendSize;
            maxAlarmSendSize = client.MaxAlarmSendSize;

            // SOAP proxy pointed at the URL the client resolved from the backend.
            remoteHost = new impServer {Url = client.ServiceUrl};

            sendBufferScalars = new SendBuffer();
            sendBufferAlarms = new SendBuffer();

            ErrorHandler.SendBufferAlarms = sendBufferAlarms;

            // The token is captured in a field so both lambdas observe the same cancellation.
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
            tasks[0] = Task.Factory.StartNew(() => TransmitTask(token));
            tasks[1] = Task.Factory.StartNew(() => KeepaliveTask(token));
        }

        /// <summary>
        /// Tasks notice cancellation at the top of their loop, so Stop can wait up to one 100 ms
        /// sleep plus any server call in flight.
        /// </summary>
        public void Stop()
        {
            tokenSource.Cancel();
            if (tasks[0] != null) Task.WaitAll(tasks);
        }

        #endregion

        public override string ToString()
        {
            return "Compass Database";
        }

        #region CompassRemoteHandling

        /// <summary>
        /// Only the first entry's code picks the result; a null reply means nothing was sent and
        /// maps to NothingToSend. errorText carries the first entry's errstr, and any unlisted code
        /// falls to IllegalHeader.
        /// </summary>
        static private CommError GetReturnCodeFromErrors(errreturn[] errors, out string errorText)
        {
            errorText = "";

            if (errors == null)
            return CommError.NothingToSend;
            
            switch(errors[0].err)
            {
                case errenum.EALLOK:
                    return CommError.NoError;

                case errenum.EDBNOTALIVE:
                    errorText = errors[0].errstr + Environment.NewLine;
                    return CommError.CommunicationStopped;

                case errenum.ECANTOPENDB:
                case errenum.EIDILLEGALDB:
                    errorText = errors[0].errstr + Environment.NewLine;
                    return CommError.UnableToOpenDB;

                case errenum.EFUTURETSTAMP:
                    errorText = errors[0].errstr + Environment.NewLine;
                    return CommError.FutureTimestamp;

                case errenum.EKEYPROBLEM:
                    errorText = errors[0].errstr + Environment.NewLine;
                    // Appends the key of every entry, the first included: entries with keys A and
                    // B give the first errstr, then A and B, each on its own line.
                    foreach (var err in errors)
                    {
                        errorText += err.key + Environment.NewLine;
                    }
                    return CommError.RequstPartiallyOrNotAccepted;

                case errenum.ETOOMANYERRORS:
                default:
                errorText = errors[0].errstr;
                return CommError.IllegalHeader;
            }
        }

        /// <summary>
        /// Reads the state before and after Next so transitions are logged, then reports according
        /// to the returned action; other action values report nothing.
        /// </summary>
        private void ManageServerCall(CommError error, string errorText)
        {
            var oldstate = stateMachine.CurrentState.State;
            var action = stateMachine.Next(error);
            var newstate = stateMachine.CurrentState.State;

            if (oldstate != newstate)                       
                ErrorHandler.ReportInformation("Change state " + oldstate + " -> " + newstate);

            switch(action)
            {
                case ActionType.ReportError:
                    ErrorHandler.ReportError("CompassServer ErrorResponse " + errorText);
                    break;
                case ActionType.ReportWarning:
                    ErrorHandler.ReportWarning("CompassServer ErrorResponse " + errorText);
                    break;
                case ActionType.ReportInformation:
                    ErrorHandler.ReportInformation("CompassServer Normal Operation");
                    break;
                case ActionType.ReportInformationSendAlarm:
                    // Raises the communication-error alarm on the plant alarm node key, which is
                    // empty when no node matches PlantAlarmNode.
                    ErrorHandler.ReportInformation("There has been errors communicating with the Compass server",
                        null, eventNodeKey: GetAlarmNodeKey(client),
                        AlarmCode: alarmenum.AWICOMPASSCOMMUNICATIONERROR);
                    break;
            }
        }

        /// <summary>
        /// Shortcut for server replies: converts the errreturn array first, then applies the same
        /// handling.
        /// </summary>
        private void ManageServerCall(errreturn[] errors)
        {
            string errorText;
            CommError error = GetReturnCodeFromErrors(errors, out errorText);
            ManageServerCall(error, errorText);
        }
        #endregion

        #region Tasks
        /// <summary>
        /// lastKeepAliveTime starts at MinValue so the first poll sends at once; after that it
        /// polls every 100 ms and calls keepalive once the interval has passed, e.g. with 40 s the
        /// next call comes on the first poll after 40 s.
        /// </summary>
        public void KeepaliveTask(CancellationToken cancel)
        {
            DateTime lastKeepAliveTime = DateTime.MinValue;
            // Built once per task run; only the timestamp is refreshed for each call.
            id id = new id {requesterid = Dns.GetHostName(), database = client.Database};

            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    if (lastKeepAliveTime < DateTime.Now - new TimeSpan(0, 0, 0, keepAliveInterval, 0))
                    {
                        id.timestamp = XmlConvert.ToString(DateTime.UtcNow, CompassDateTimeFormat);
                        errreturn[] errors = remoteHost.keepalive(id);
                        ManageServerCall(errors);
                        // Updated only after a call returns, so a call that throws is retried on
                        // the next poll about 100 ms later.
                        lastKeepAliveTime = DateTime.Now;
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    // Exceptions enter the state machine as CommunicationException, with message
                    // and stack trace as the error text.
                    ManageServerCall(CommError.CommunicationException, e.Message + " -> " + e.StackTrace);
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Each pass sends one scalar batch, then one alarm batch, and gives each result to the
        /// state machine; a null result, such as an empty buffer, counts as NothingToSend. If the
        /// scalar step throws, alarms are skipped for that pass.
        /// </summary>
        public void TransmitTask(CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    ManageServerCall(HandleScalars());
                    ManageServerCall(HandleAlarms());
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    ManageServerCall(CommError.CommunicationException, e.Message + " -> " + e.StackTrace);
                }
                Thread.Sleep(100);
            }
        }

        #endregion

        #region Handle items

        /// <summary>
        /// Turns each item into a scalar with a UTC stamp and files it under the item's own
        /// timestamp; the whole batch is dropped while waitForBufferToEmpty is set or before Start.
        /// </summary>
        public void HandleScalar(ScalarDataItem[] item)
        {
            if (waitForBufferToEmpty) return;
            for (int i = 0; i < item.Length; i++)
            {
                if (sendBufferScalars != null)
                {
                    var sen = new scalar
                                  {
                                      key = item[i].ClientHandle,
                                      stamp = XmlConvert.ToString(item[i].Timestamp.ToUniversalTime(),CompassDateTimeFormat),
                                      val = item[i].Value
                                  };

                    sendBufferScalars.Add(item[i].Timestamp, sen);
                }
            }
        }

        /// <summary>
        /// Only key and stamp come from the item; every entry gets the same alarm code and a spike
        /// flag.
        /// </summary>
        public void HandleAlarm(AlarmStateItem[] item)
        {
            if (waitForAlarmBufferToEmpty) return;
            for (int i = 0; i < item.Length; i++)
            {
                if (sendBufferAlarms != null)
                {
                    var ala = new alarm
                                  {
                                      key = item[i].ClientHandle,
                                      stamp = XmlConvert.ToString(item[i].Timestamp.ToUniversalTime(), CompassDateTimeFormat),
                                      alcode = alarmenum.AWIAESERVERSHUTDOWN,
                                      flag = alarmsetenum.ALASPIKE
                                  };
                    sendBufferAlarms.Add(item[i].Timestamp, ala);
                }
            }
        }

        /// <summary>
        /// Dispatches on the runtime type name of Value, so a value whose type name matches none of
        /// the cases is ignored.
        /// </summary>
        public void HandleObject(DataObjectItem[] item)
        {
            foreach (var o in item)
            {
                switch (o.Value.GetType().Name)
                {
                    case "ScalarDataItem":
                        HandleScalar(new ScalarDataItem[] {(ScalarDataItem) o.Value});
                        break;
                    case "GenericAlarmItem":
                        // An alarm without a client handle is filed under the plant alarm node.
                        if (o.ClientHandle.Equals(string.Empty))
                        {
                            o.ClientHandle = GetAlarmNodeKey(client);
                        }
                        alarm ala;

                        if (sendBufferAlarms != null)
                        {
                            ala = new alarm
                                                     {
                                                         key = o.ClientHandle,
                                                         stamp = XmlConvert.ToString(o.Timestamp.ToUniversalTime(), CompassDateTimeFormat),
                                                         alcode = (alarmenum) ((GenericAlarmItem) o.Value).AlarmEnum,
                                                         flag = (alarmsetenum) ((GenericAlarmItem) o.Value).AlrmSetEnum,
                                                         message = "Empty"
                                                     };
                            sendBufferAlarms.Add(o.Timestamp, ala);
                        }
                        break;
                    case "OkValueItem":
                        // An OkValue becomes a sensor-failure alarm: Ok true clears it and Ok
                        // false sets it.
                        var okValue = (CompassBackend.OkValueItem) o.Value;
                        var nodekey = new NodeKey(o.ClientHandle);
                        if (sendBufferAlarms == null)
                        {
                            break;
                        }

                        alarm sensorAlarm = new alarm
                                     {
                                         key = String.Format("{0}/{1}/{2}", nodekey.Server, nodekey.Database, nodekey.NodeId),
                                         stamp = XmlConvert.ToString(o.Timestamp.ToUniversalTime(), CompassDateTimeFormat),
                                         alcode = alarmenum.AWIBADSENSORFAILURE,
                                         flag = (okValue.Ok)
                                                    ? alarmsetenum.ALACLEAR
                                                    : alarmsetenum.ALASET,
                                         message = "Empty"
                                     };


                        Log.DebugFormat("Handle alarm {0}: flag {1}", sensorAlarm.alcode, sensorAlarm.flag);
                        // A clear is queued only if the last flag queued for that key was not a
                        // clear; set, clear, clear queues the second clear not at all. A key never
                        // seen is queued.
                        if (sensorAlarm.flag.Equals(alarmsetenum.ALACLEAR))
                        {
                            if (IsAlarmCleared(sensorAlarm)) break;
                        }

                        sendBufferAlarms.Add(o.Timestamp, sensorAlarm);

                        // Removing first keeps Hashtable.Add from throwing on a key already
                        // present.
                        if (sentSensorAlarms.Contains(sensorAlarm.key))
                            sentSensorAlarms.Remove(sensorAlarm.key);
                        sentSensorAlarms.Add(sensorAlarm.key, sensorAlarm.flag);
                        Log.DebugFormat("Alarm {0}: flag {1} will be sent.", sensorAlarm.alcode, sensorAlarm.flag);

                        break;
                }
            }
        }

        /// <summary>
        /// True only when the key's last queued flag is a clear.
        /// </summary>
        private bool IsAlarmCleared(alarm alarm)
        {
            if (sentSensorAlarms.Contains(alarm.key))
            {
                if (((alarmsetenum)sentSensorAlarms[alarm.key]).Equals(alarmsetenum.ALACLEAR))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Takes whole timestamp groups from the front and stops once the total passes
        /// maxAlarmSendSize, so a batch can exceed it by up to one group: with limit 50 and groups
        /// of 30, the second group brings 60 and the loop stops. The copied groups are kept in
        /// removeBuffer and removed only after a successful reply.
        /// </summary>
        public errreturn[] HandleAlarms()
        {
            var alarms = new ArrayList();
            var removeBuffer = new SendBuffer();
            errreturn[] returncode = null;

            for (int i = 0; i < sendBufferAlarms.Count; i++)
            {
                // Checked per group: if nothing was acknowledged within the retention time, the
                // overrun flag is set and intake closes until the buffer drains.
                if (lastsuccesfullAlarmTime < DateTime.Now.Subtract(alarmBufferRetentionTime))
                {
                    if (!alarmBufferOverrun)
                    {
                        alarmBufferOverrun = true;
                        waitForAlarmBufferToEmpty = true;
                    }
                }

                // Copies under the buffer lock so the group read matches its key.
                lock (sendBufferAlarms)
                {
                    alarms.AddRange(sendBufferAlarms.GetByIndex(i));
                    removeBuffer.AddRange(sendBufferAlarms.GetKey(i), sendBufferAlarms.GetByIndex(i));
                }

                if (alarms.Count > maxAlarmSendSize)
                {
                    break;
                }
            }

            if (alarms.Count > 0)
            {
                id id = new id
                                 {
                                     requesterid = Dns.GetHostName(),
                                     database = client.Database,
                                     timestamp = XmlConvert.ToString(DateTime.UtcNow, CompassDateTimeFormat)
                                 };

                List<alarm> alarmsList = new List<alarm>();
                foreach(var item in alarms)
                    alarmsList.Add((alarm)item);

                alarm[] alarmArray = alarmsList.ToArray();
                if (remoteHost != null)
                {
                    returncode = remoteHost.alarmimport(id, alarmArray);
                    if (returncode != null)
                    {
                        string errorText;
                        CommError error = GetReturnCodeFromErrors(returncode, out errorText);

                        // Success is any code ordered at or above NoError in CommError; only the
                        // exact items sent are removed, so items added meanwhile stay queued.
                        if (error >= CommError.NoError)
                        {
                            lastsuccesfullAlarmTime = DateTime.Now;

                            // Handle sent items
                            for (int i = 0; i < removeBuffer.Count; i++)
                            {
                                for (var j = 0; j < removeBuffer.GetByIndex(i).Count; j++)
                                {
                                    sendBufferAlarms.Remove(removeBuffer.GetKey(i), removeBuffer.GetByIndex(i)[j]);
                                }
                            }

                            // The recovery warning is raised on the first successful send, even if
                            // alarms remain queued.
                            if (alarmBufferOverrun)
                            {
                                ErrorHandler.ReportWarning(
                                    "There has been a alarm buffer overrun. The connection to the Compass server is now re-established",
                                    eventNodeKey: GetAlarmNodeKey(client),
                                    AlarmCode: alarmenum.AWIALARMBUFFEROVERRUN);
                                alarmBufferOverrun = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // An empty buffer counts as success for retention timing and reopens intake.
                lastsuccesfullAlarmTime = DateTime.Now;
                waitForAlarmBufferToEmpty = false;
            }
            return (returncode);
        }



        /// <summary>
        /// Same batching as HandleAlarms, with maxSendSize and scalarimportLimitcheck; a group can
        /// push the batch past the limit.
        /// </summary>
        public errreturn[] HandleScalars()
        {
            var scalars = new ArrayList();
            var removeBuffer = new SendBuffer();
            errreturn[] returncode = null;

            for (var i = 0; i < sendBufferScalars.Count; i++)
            {
                if (lastsuccesfullTransmissionTime < DateTime.Now.Subtract(dataBufferRetentionTime))
                {
                    if (!dataBufferOverrun)
                    {
                        dataBufferOverrun = true;
                        waitForBufferToEmpty = true;
                    }
                }
                lock (sendBufferScalars)
                {
                    scalars.AddRange(sendBufferScalars.GetByIndex(i));
                    removeBuffer.AddRange(sendBufferScalars.GetKey(i), sendBufferScalars.GetByIndex(i));
                }
                if (scalars.Count > maxSendSize)
                {
                    break;
                }
            }
            if (scalars.Count > 0)
            {
                id id = new id
                                 {
                                     requesterid = Dns.GetHostName(),
                                     database = client.Database,
                                     timestamp = XmlConvert.ToString(DateTime.UtcNow, CompassDateTimeFormat)
                                 };

                List<scalar> scalarsList = new List<scalar>();
                foreach (var item in scalars)
                    scalarsList.Add((scalar)item);

                scalar[] scalarArray = scalarsList.ToArray();

                if (remoteHost != null)
                {
                    returncode = remoteHost.scalarimportLimitcheck(id, scalarArray);
                    if (returncode != null)
                    {                     
                        string errorText;                                             
                        CommError error = GetReturnCodeFromErrors(returncode, out errorText);

                        if (error >= CommError.NoError)
                        {
                            lastsuccesfullTransmissionTime = DateTime.Now;

                            // Handle sent items
                            for (var i = 0; i < removeBuffer.Count; i++)
                            {
                                for (var j = 0; j < removeBuffer.GetByIndex(i).Count; j++)
                                {
                                    sendBufferScalars.Remove(removeBuffer.GetKey(i), removeBuffer.GetByIndex(i)[j]);
                                }
                            }

                            // The data recovery warning waits until the buffer has fully drained.
                            if (dataBufferOverrun && sendBufferScalars.Count == 0)
                            {
                                ErrorHandler.ReportWarning(
                                    "There has been a data buffer overrun. The connection to the Compass server is now re-established",
                                    eventNodeKey: GetAlarmNodeKey(client),
                                    AlarmCode: alarmenum.AWIDATABUFFEROVERRUN);
                                dataBufferOverrun = false;
                            }
                        }
                        else if(error == CommError.FutureTimestamp)
                        {
                            // On a future-timestamp reply, only the group whose position in the
                            // batch equals the first entry's inx is removed; the rest stay queued
                            // for the next pass.
                            for (var i = 0; i < removeBuffer.Count; i++)
                            {
                                if (i == returncode[0].inx)
                                {
                                    for (var j = 0; j < removeBuffer.GetByIndex(i).Count; j++)
                                        sendBufferScalars.Remove(removeBuffer.GetKey(i), removeBuffer.GetByIndex(i)[j]);
                                }
                            }
                        }
                    }
                }
            }
            else waitForBufferToEmpty = false;

            return (returncode);
        }

        #endregion

        /// <summary>
        /// Reports the change against the plant alarm node as a server-unavailable alarm:
        /// Disconnected sets it, and any other state clears it.
        /// </summary>
        public void HandleConnectionState(string server, string alarmnode, ConnectionState state)
        {
                ErrorHandler.ReportInformation(string.Format("{0} Changed state: {1} ", server, state), null, GetAlarmNodeKey(client), alarmenum.AWIDASERVERUNAVAILABLE, (state == ConnectionState.Disconnected)?alarmsetenum.ALASET:alarmsetenum.ALACLEAR);
        }

        /// <summary>
        /// Returns the key of the first node whose name equals PlantAlarmNode, or empty when Nodes
        /// is null or nothing matches.
        /// </summary>
        private static string GetAlarmNodeKey(WebImpExportClient exp)
        {
            if(exp.Nodes != null)
            foreach (var node in exp.Nodes)
                if (node.nodeName == exp.PlantAlarmNode)
                    return node.nodeKey;

            return string.Empty;
        }

    }

    #region Client

    /// <summary>
    /// Serializable settings object the exporter reads in Initialize and Start; the Gui attributes
    /// mark how each member is shown for editing.
    /// </summary>
    [Serializable]
    public class WebImpExportClient : ExportClient, ICompassExportClient
    {
        static public readonly ILog Log = LogManager.GetLogger(typeof(WebImpExportClient));

        #region Fields

        private string server;
        private string serviceUrl;
        private string database;

        [GuiHiddenAttribute]
        public SetupInfo Info;
        [GuiHiddenAttribute] 
        public PlantTreeNode[] Nodes;

        #endregion

        #region Construction
        /// <summary>
        /// Name is taken from the exporter's type name; CreateNewInstance overrides it afterwards.
        /// </summary>
        public WebImpExportClient()
        {
            RequiredExportType = typeof(WebImpExporter);
            Name = RequiredExportType.Name;
            OldValueAcceptSize = 100;
        }
        #endregion

        #region Properties

        [GuiDisplayAttribute("CVM net name or IP address")]
        public string Server
        {
            get { return server; }
            set
            {
                var changed = (server != value);
                server = value;
                if (!string.IsNullOrEmpty(Database))
                {
                    if (changed)
                    {
                        // server already holds the new value here, so the cleanup is for the new
                        // server and current database.
                        CompassBackend.Instance.CleanUp(server, database);
                        Info = null;
                        Nodes = null;
                        serviceUrl = string.Empty;
                    }
                    if (Info == null) Info = CompassBackend.Instance.GetBackendInfo(Server, Database);
                    // In bypass mode it returns after loading Info, leaving Nodes and the URL as
                    // they were, which after a change means empty.
                    if (CompassBackend.Instance.BypassBackend) return;
                    // An empty node array is refetched as well as a null one.
                    if (Nodes == null || Nodes.Length < 1) Nodes = Info.GetTreeInfo(Database);
                    ServiceUrl = CompassBackend.Instance.WebImportUrl(server);
                } else
                {
                    if (CompassBackend.Instance.InitBackendVersion(server))
                    ServiceUrl = CompassBackend.Instance.WebImportUrl(server);
                }
            }
        }

        /// <summary>
        /// Read-only in the GUI; filled by the Server and Database setters from the backend.
        /// </summary>
        [GuiReadonlyAttribute]
        public string ServiceUrl
        {
            get { return serviceUrl; }
            set { serviceUrl = value; }
        }

        [GuiDisplayAttribute("Database name")]
        public string Database
        {
            get { return database; }
            // Mirrors the Server setter, but a database change does not clear serviceUrl before it
            // is fetched again.
            set
            {
                var changed = (database != value);
                database = value;
                if (!string.IsNullOrEmpty(Server))
                {
                    if (changed)
                    {
                        // database already holds the new value here, so the cleanup targets the
                        // current server and new database.
                        CompassBackend.Instance.CleanUp(server, database);
                        Info = null;
                        Nodes = null;
                    }
                    if (Info == null) Info = CompassBackend.Instance.GetBackendInfo(Server, Database);
                    if (CompassBackend.Instance.BypassBackend) return;
                    if (Nodes == null || Nodes.Length < 1) Nodes = Info.GetTreeInfo(Database);
                    ServiceUrl = CompassBackend.Instance.WebImportUrl(Server);
                }
            }
        }

        /// <summary>
        /// Seconds; Validate accepts 10 to 120.
        /// </summary>
        [GuiDisplayAttribute("Keep alive interval in sec.")]
        public int KeepAliveInterval { get; set; }

        [GuiHiddenAttribute]
        public int CheckServerStatusInterval { get; set; }

        /// <summary>
        /// Seconds Start turns into the data retention TimeSpan; the alarm counterpart below works
        /// the same way.
        /// </summary>
        [GuiDisplayAttribute("Data buffer size in sec.")]
        public int DataBufferRetentionTime { get; set; }

        [GuiHiddenAttribute]
        public int OldValueAcceptSize { get; set; }

        [GuiDisplayAttribute("Alarm buffer size in sec.")]
        public int AlarmBufferRetentionTime { get; set; }

        [GuiDisplayAttribute("Alarm node in db (alarm node name)")]
        public string PlantAlarmNode { get; set; }

        [GuiHiddenAttribute]
        public int PlantAlarmSetupNo { get; set; }

        /// <summary>
        /// Validate accepts 100 to 10000, and the alarm send size 5 to 500.
        /// </summary>
        [GuiDisplayAttribute("Max. number of data to send in one request")]
        public int MaxSendSize { get; set; }

        [GuiDisplayAttribute("Max. number of alarms to send in one request")]
        public int MaxAlarmSendSize { get; set; }
        #endregion   Properties

        #region Hidden ICompassExportClient

        // To not break existing files from prior code version
        [GuiHiddenAttribute]
        public string Host { get { return server; } set { Server = value; } }

        // To not break existing files from prior code version
        [GuiHiddenAttribute]
        public string Db { get { return database; } set{ Database = value; } }

        #endregion

        #region Validation

        /// <summary>
        /// Collects messages, with an empty list meaning valid; the alarm node lookup runs even
        /// when other fields are empty. An empty PlantAlarmNode gives only the missing message, and
        /// a name that does not resolve gives the invalid message.
        /// </summary>
        public List<string> Validate()
        {
            var errors = new List<string>();

            if (String.IsNullOrEmpty(Server)) errors.Add("   Server name is missing !");
            if (String.IsNullOrEmpty(ServiceUrl)) errors.Add("   Backend version not verified !");
            if (String.IsNullOrEmpty(Database)) errors.Add("   Database name is missing !");
            var alarmNodeKey = CompassBackend.Instance.GetAlarmNodeKey(Server, Database, PlantAlarmNode);
            if (!string.IsNullOrEmpty(PlantAlarmNode) && string.IsNullOrEmpty(alarmNodeKey)) errors.Add("AlarmNode is invalid, please check if spelling is Correct !");
            if (KeepAliveInterval > 120 || KeepAliveInterval < 10) errors.Add("   KeepAliveInterval: 10 - 120 sec.");
            if (string.IsNullOrEmpty(PlantAlarmNode)) errors.Add("   PlantAlarmNode is missing !");
            if (MaxSendSize < 100 || MaxSendSize > 10000) errors.Add("   MaxSendSize: 100 - 10000 ");
            if (MaxAlarmSendSize < 5 || MaxAlarmSendSize > 500) errors.Add("   MaxAlarmSendSize: 5 - 500 ");

            return errors;
        }
        #endregion


        #region Implement Object

        /// <summary>
        /// Equality means ReflectChanges finds no difference between the two objects; each reported
        /// difference is logged at debug level.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is WebImpExportClient)
            {
                var setup = obj as WebImpExportClient;
                var reflect = new ReflectChanges(this, setup);
                string[] changes;
                var hasChanged = reflect.HasChanged(out changes);
                if (changes != null)
                {
                    foreach (var s in changes)
                        Log.Debug(s);
                }

                return !hasChanged;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
    #endregion
}
