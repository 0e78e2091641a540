/*
 * Connects to one OPC DA server through the OPCDA.NET library and registers one group with an item
 * per configured tag. It collects their values into a measurement list and an alarm list, both
 * keyed by measurement key. Init runs Stop, Start and CreateGroup in that order and sets
 * WorkerState, which the handler reads to choose between reinitialising and calling Keepalive.
 * Values arrive either from DataChanged callbacks or from Read on the group cache. Both paths go
 * through OperateItemStatearray, which keeps only the newest entry per key under syncObject.
 * GetCallbackList and GetAlarmList hand those entries out and clear them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NorsaVex.ImportExport.IOCore;
using log4net;
using OPC;
using OPCDA;
using OPCDA.NET;
using alarmenum = NorsaVex.ImportExport.CompassDb.Wimp.alarmenum;

namespace NorsaVex.ImportExport.OpcClientModule
{
    public class OPCWorker
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(OPCWorker));
        /// <summary>
        /// Accessed only through WorkerState under workerStateObj, since both the timer thread and
        /// the server's shutdown callback change it.
        /// </summary>
        private OPCWorkerState workerState = OPCWorkerState.Unknown;
        private readonly object workerStateObj = new object();
        /// <summary>
        /// True only between a successful Start and the next Stop, Init or shutdown request. While
        /// it is false, Read returns at once and Keepalive skips the server status check.
        /// </summary>
        private bool connected;

        // Synchronizing object guarding the callback and alarm lists
        private readonly object syncObject = new object();

        /// <summary>
        /// Newest measurement per measurement key since the last GetCallbackList; a key appears at
        /// most once.
        /// </summary>
        private readonly Dictionary<String, ScalarDataItem> callBackList = new Dictionary<String, ScalarDataItem>();

        /// <summary>
        /// Newest alarm per key since the last GetAlarmList; only uncertain, bad or
        /// communication-failure items add one.
        /// </summary>
        private readonly Dictionary<String, DataObjectItem> alarmList = new Dictionary<String, DataObjectItem>();
        /// <summary>
        /// Set by Init. Start, CreateGroup and the callbacks read its name and settings, so Init
        /// must run before any of them.
        /// </summary>
        private OpcDaClient client;
        private readonly string host;
        /// <summary>
        /// Maps each item's client handle, which is the tag's index in client.Tags, to its server
        /// handle and measurement key. Filled by CreateGroup and cleared by Stop.
        /// </summary>
        private readonly Dictionary<int, HandlePair> itemdictionary = new Dictionary<int, HandlePair>();
        private readonly string opc;
        /// <summary>
        /// Kept across Init calls unless Stop finds a group to remove; in that case it is
        /// disconnected and set to null.
        /// </summary>
        private OpcServer server;
        private OpcGroup activeGroup;

        /// <summary>
        /// Create OPC server instance
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="server"></param>
        public OPCWorker(string hostName, string server)
        {
            host = hostName;
            opc = server;
        }

        /// <summary>
        /// Returns true on failure and false on success, as CreateGroup and Stop do. It reuses an
        /// existing OpcServer object and creates and subscribes a new one only after Stop has
        /// cleared it, so the shutdown handler is attached once per instance.
        /// </summary>
        private bool Start()
        {
            // check for hard reset, if server is not null the disconnect event is triggered and unit is unuseable
            if (server == null)
            {
                server = new OpcServer();
                server.ShutdownRequested += ServerShutdownRequested;
                server.ErrorsAsExecptions = true;
            }
            int hr;
            try
            {

                Log.Info(string.Format("Try to connect OPC server {0}: {1})", host, opc));
                hr = server.Connect(host, opc);
            }
            catch (Exception ex)
            {
                // Turns an HRESULT found in the exception text into a readable description, or an
                // empty string if none is found.
                string errorCodeMsg = GetErrorDescription(ex.Message);
                Log.Error(string.Format("Unable to connect to OPC server {0} (ClientName {1}) )", errorCodeMsg, client.Name));
                WorkerState = OPCWorkerState.Failed;
                return true;
            }
            // A failure code returned without an exception is treated the same way as a thrown
            // exception.
            if (HRESULTS.Failed(hr))
            {
                WorkerState = OPCWorkerState.Failed;
                return true;
            }
            connected = true;
            return false;
        }

        /// <summary>
        /// Raised by the server when it shuts down. Marking the worker Failed makes the handler's
        /// next tick call Init, which reconnects.
        /// </summary>
        private void ServerShutdownRequested(object sender, ShutdownRequestEventArgs e)
        {
            connected = false;
            Log.Warn(string.Format("Server shutdown request in {0} )", client.Name));
            WorkerState = OPCWorkerState.Failed;
        }

        /// <summary>
        /// Returns true on failure. With no tags (or when not connected) it returns false without
        /// creating a group, so Init reports Working while activeGroup stays null; Read and
        /// Keepalive then skip all group calls.
        /// </summary>
        private bool CreateGroup(OPCMeasurementTag[] tags)
        {
            if ((!connected) || tags == null || tags.Length == 0)
            {
                return false;
            }
            var deadBand = client.DeadBand;

            // add a group 
            try
            {
                // Creates an active group named after the client, with UpdateRate converted from
                // seconds to milliseconds; deadBand is passed by ref, so the library can change
                // it.
                activeGroup = server.AddGroup(client.Name, true, client.UpdateRate*1000, ref deadBand, 0, 0);
                if (activeGroup == null)
                {
                    // activeGroup is null here, so the next Stop has no group to remove and keeps
                    // the server.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("Create Group failed in {0} -- {1})", client.Name, ex.Message));
                return true;
            }

            // create an array of itemdefs to pass to additems
            var itemDefs = new OPCItemDef[tags.Length];
            for (int i = 0; i < tags.Length; i++)
            {
                // The client handle is the tag index i and values are requested as double.
                // OperateItemStatearray and Read rely on this index to find the HandlePair.
                itemDefs[i] = new OPCItemDef(tags[i].GetOpcTagName(), true, i, typeof (double));
                Log.Debug(string.Format("accesspath {0} clienthandle {1})", itemDefs[i].AccessPath, i));
            }
            // create the actual items and save their server handles and client handles in HandlePair
            OPCItemResult[] results;
            // On this and the later failures, the group stays in activeGroup, so the next Init's
            // Stop removes it and disconnects the server.
            int hr = activeGroup.AddItems(itemDefs, out results);
            if (HRESULTS.Failed(hr))
            {
                return true;
            }

            // create item value array for server refresh  (return status and value of items read, only if the request is refresh)
            var items = new OPCItemState[results.Length];
            for (int i = 0; i < results.Length; i++)
            {
                // Same key rule as the handler's random mode: MeasurementKey when Setup is set,
                // otherwise NodeName/SetupNo.
                string compassKey = tags[i].Setup != null
                    ? tags[i].Setup.MeasurementKey
                    : tags[i].NodeName + "/" + tags[i].SetupNo;
                var hp = new HandlePair {ServerHandle = results[i].HandleServer, CompassKey = compassKey};
                Log.Debug(string.Format("i {0} Serverhandle {1} CompassKey {2})", i, itemDefs[i].AccessPath,compassKey));
                // Add throws on a duplicate index, so itemdictionary must be empty here; Stop
                // clears it before every Start.
                itemdictionary.Add(i, hp);

                items[i] = new OPCItemState();
            }
            // Stop removes this handler before it removes the group.
            activeGroup.DataChanged += DataChangedHandler;

            // make an advise callback to ask for return data for subscribed items (used in Subscribe group mode)
            try
            {
                // Registers for server data callbacks; on failure this returns true and leaves the
                // group for Stop to remove.
                activeGroup.AdviseIOPCDataCallback();
            }
            catch (OPCException ex)
            {
                string errorMsg = "Error 0x" + ex.Result.ToString("X") + ":  " + ex.Message;
                Log.Warn(string.Format("AdviseIOPCDataCallback failed in {0}: {1})", client.Name, errorMsg));
                return true;
            }
            catch (Exception ex1)
            {
                string errorMsg = ex1.Message;
                Log.Warn(string.Format("AdviseIOPCDataCallback failed in {0}: {1})", client.Name, errorMsg));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies for all modes and reads data from server
        /// </summary>
        /// <returns></returns>
        public List<ScalarDataItem> Read()
        {
            // Reads every tag's value from the server's cache, not the device, and stores the
            // results through OperateItemStatearray; callers pick them up with GetCallbackList.
            var retList = new List<ScalarDataItem>();
            if (!connected)
            {
                return retList;
            }
            // Handle order follows client.Tags; an index missing from itemdictionary throws
            // KeyNotFoundException before the read.
            var handles = new int[client.Tags.Length];
            for (int i = 0; i < client.Tags.Length; i++)
            {
                HandlePair hp = itemdictionary[i];
                handles[i] = hp.ServerHandle;
            }
            if (activeGroup != null)
            {
                try
                {
                    OPCItemState[] results;
                    activeGroup.Read(OPCDATASOURCE.OPC_DS_CACHE, handles, out results);
                    
                    if (results!=null && results.Length!=0) 
                        OperateItemStatearray(results);
                }
                catch (Exception ex)
                {
                    string errorMsg = ex.Message;
                    Log.Warn(string.Format("Group Read problem in {0}: {1})", client.Name, errorMsg));
                    // Marks the worker Failed so the handler reinitialises on its next tick, then
                    // rethrows a new Exception that carries only the message.
                    WorkerState = OPCWorkerState.Failed;
                    throw new Exception(errorMsg);
                }
            }

            return retList;
        }

        /// <summary>
        /// Keepalive method that checks the server accessebility by reading the serverstatus, for simulation servers the running state is handcrafted
        /// </summary>
        public void Keepalive()
        {
            // Fails, by marking the worker Failed and throwing, when the server reports
            // OPC_STATUS_FAILED, when the one-item read of the first tag returns null, or when
            // that item's quality is communication failure. A BAD or UNCERTAIN quality, or any
            // other server state, does not fail it.
            if (activeGroup != null)
            {
                try
                {
                    OPCItemState[] results;
                    HandlePair hp = itemdictionary[0];
                    // can be used for test purpuses
                    if (connected)
                    {
                        OpcServerState state = GetStatus();
                        if (state.Equals(OpcServerState.OPC_STATUS_FAILED))
                            throw new OPCException(HRESULTS.E_FAIL);
                    }
                    activeGroup.Read(OPCDATASOURCE.OPC_DS_CACHE, new[] { hp.ServerHandle }, out results);
                    Log.DebugFormat("Keepalive Read {0})", client.Name);
                    if (results == null)
                        throw new OPCException(HRESULTS.E_FAIL);
                    if (results.Any())
                    {
                        var quality = LookupQuality(results[0].Quality);
                        if (quality.Equals(OPC_QUALITY_STATUS.COMM_FAILURE))
                        {
                            throw new OPCException(HRESULTS.E_FAIL);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Keepalive failed in {0}: {1})", client.Name, ex.Message);
                    WorkerState = OPCWorkerState.Failed;
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns OPC_STATUS_FAILED when there is no server or the status call throws. Any other
        /// state that is not running is logged as an error but still returned as that state,
        /// because ostate is assigned before the check.
        /// </summary>
        public OpcServerState GetStatus()
        {
            OpcServerState ostate = OpcServerState.OPC_STATUS_FAILED;
            if (server != null)
            {
                try
                {
                    SrvStatus status;
                    server.GetStatus(out status);
                    ostate = status.ServerState;
                    if (!ostate.Equals(OpcServerState.OPC_STATUS_RUNNING))
                        throw new Exception(ostate.ToString());
                    Log.InfoFormat("GetStatus: {0}", ostate);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("GetStatus failed:" + ex.Message);
                }
            }
            return ostate;
        }

        /// <summary>
        /// Copies and clears under syncObject, so an item stored by a concurrent callback lands
        /// either in this batch or the next, never between copy and Clear. The order of the
        /// returned items follows the dictionary and is not defined.
        /// </summary>
        public List<ScalarDataItem> GetCallbackList()
        {
            lock (syncObject)
            {
                var retValue = new List<ScalarDataItem>(callBackList.Values);
                callBackList.Clear();
                return retValue;
            }
        }

        /// <summary>
        /// Same copy-and-clear as GetCallbackList, for alarm items.
        /// </summary>
        public List<DataObjectItem> GetAlarmList()
        {
            lock (syncObject)
            {
                var retValue = new List<DataObjectItem>(alarmList.Values);
                alarmList.Clear();
                return retValue;
            }
        }

        /// <summary>
        /// Tears down and rebuilds the connection: Stop, then Start, then CreateGroup, then a cache
        /// refresh. Every failure throws OPCException. Stop and Start failures leave Failed, which
        /// the handler retries; a CreateGroup failure leaves ConfigurationError, which the handler
        /// does not retry.
        /// </summary>
        public void Init(OpcDaClient opcclient)
        {
            // reset handling variables
            connected = false;
            // Stored before Start, whose error logging, like CreateGroup, uses the client's name
            // and settings.
            client = opcclient;

            // hard disconnect                
            int cancelId = 0;
            if (!Stop())
            {
                Log.Debug("Stop succeeded");
                if (!Start())
                {
                    Log.Debug("Start succeeded");
                    // CreateGroup returns true on failure, hence the mapping to
                    // ConfigurationError.
                    WorkerState = CreateGroup((OPCMeasurementTag[])client.Tags) ? OPCWorkerState.ConfigurationError : OPCWorkerState.Working;
                    if (WorkerState == OPCWorkerState.Working)
                    {
                        // Forces the server to push current values once, so the callback lists
                        // fill without waiting for a change. An empty tag list has no group.
                        if (activeGroup != null)
                            activeGroup.Refresh2(OPCDATASOURCE.OPC_DS_CACHE, 10, ref cancelId);
                    }
                    else
                    {
                        throw new OPCException(HRESULTS.E_FAIL);
                    }
                }
                else
                {
                    Log.Debug("Start failed");
                    WorkerState = OPCWorkerState.Failed;
                    throw new OPCException(HRESULTS.E_FAIL);
                }
            }
            else
            {
                Log.Debug("Stop failed");
                WorkerState = OPCWorkerState.Failed;
                throw new OPCException(HRESULTS.E_FAIL);
            }
        }

        public OPCWorkerState WorkerState
        {
            get
            {
                lock (workerStateObj)
                {
                    return workerState;
                }
            }
            set
            {
                lock (workerStateObj)
                {
                    Log.Debug("WorkerState set to: " + value);
                    workerState = value;
                }
            }
        }

        /// <summary>
        /// Returns true only when removing the group fails; the worker is then Failed and the
        /// group, server and item map are left in place. The server is disconnected and released
        /// only when a group existed.
        /// </summary>
        public bool Stop()
        {
            connected = false;
            if (activeGroup != null)
            {
                // Unhooked first, so later DataChanged events from this group no longer reach
                // OperateItemStatearray.
                activeGroup.DataChanged -= DataChangedHandler;
                // remove the group
                if (HRESULTS.Failed(activeGroup.Remove(true)))
                {
                    WorkerState = OPCWorkerState.Failed;
                    return true;
                }
                activeGroup = null;
                if (server != null)
                {
                    server.ShutdownRequested -= ServerShutdownRequested;
                    server.Disconnect();
                }
                server = null;
            }
            // Cleared on every successful path, as CreateGroup's Add calls require.
            itemdictionary.Clear();
            return false;
        }

        /// <summary>
        /// Callback method to handle returnvalues of subscribed tags
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataChangedHandler(object sender, DataChangeEventArgs e)
        {
            // Runs when the subscribed group pushes changes, possibly while the timer thread is
            // draining the lists. A batch is stored only when its master error code succeeds;
            // other batches are logged with the server's error text.
            if (e.sts != null && e.sts.Length!=0)
            {
                Log.Debug(string.Format("Receiving {0} Data from group {1})", e.sts.Length, client.Name));
                if (HRESULTS.Succeeded(e.masterError))
                {
                    OperateItemStatearray(e.sts);
                }
                else if (HRESULTS.Failed(e.masterError))
                {
                    string errorMsg = server.GetErrorString(e.masterError, 0);
                    Log.Warn(string.Format("Datacallback problem in {0}: {1})", client.Name, errorMsg));
                }
            }
        }

        private void OperateItemStatearray(OPCItemState[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                lock (syncObject)
                {
                    Log.Debug(string.Format("sts-value {0} clienthandle {1})", items[i].DataValue,
                        items[i].HandleClient));
                    try
                    {
                        HandlePair hp = itemdictionary[items[i].HandleClient];

                        string compassKey = hp.CompassKey;
                        Log.Debug(string.Format("value {0} clienthandle {1} compasskey {2} quality {3})",
                            items[i].DataValue, items[i].HandleClient, compassKey, items[i].Quality));
                        // Removing first lets the newest item replace any earlier one, keeping
                        // each key at most once in each list.
                        if (callBackList.ContainsKey(compassKey))
                            callBackList.Remove(compassKey);
                        if (alarmList.ContainsKey(compassKey))
                            alarmList.Remove(compassKey);

                        var measurementItem = new ScalarDataItem();

                        // Alarm handling

                        var opcQuality = LookupQuality(items[i].Quality);
                        switch (opcQuality)
                        {
                            // The value is kept as a double; NaN is stored as
                            // MeasurementValue.InvalidValue.
                            case OPC_QUALITY_STATUS.GOOD:
                                // dataitem:
                                measurementItem.Value = Convert.ToDouble(items[i].DataValue);
                                if (double.IsNaN(measurementItem.Value))
                                {
                                    // add early warning message
                                    Log.Warn(string.Format("Unexpected NaN from OPC server even if Quality is Good: itemhandle ({0})", compassKey));
                                    measurementItem.Value = MeasurementValue.InvalidValue;
                                }
                                // LocalTimestamp Yes uses the server's item timestamp, otherwise
                                // the current UTC time; the handler's offset check later filters
                                // by this value.
                                measurementItem.Timestamp = client.LocalTimestamp == YesNoType.Yes
                                    ? items[i].TimeStampNet
                                    : DateTime.Now.ToUniversalTime();
                                measurementItem.ClientHandle = compassKey;
                                break;
                            // Same measurement as GOOD, plus an AWIUNCERTAIN alarm with the same
                            // key and timestamp rule.
                            case OPC_QUALITY_STATUS.UNCERTAIN:
                                // dataitem:
                                measurementItem.Value = Convert.ToDouble(items[i].DataValue);
                                if (double.IsNaN(measurementItem.Value))
                                {
                                    Log.Warn(string.Format("Unexpected NaN from OPC (Quality is Uncertain): itemhandle ({0})", compassKey));
                                    measurementItem.Value = MeasurementValue.InvalidValue;
                                }
                                measurementItem.Timestamp = client.LocalTimestamp == YesNoType.Yes
                                    ? items[i].TimeStampNet
                                    : DateTime.Now.ToUniversalTime();
                                measurementItem.ClientHandle = compassKey;
                                // alarmitem
                                var alarmItem = new GenericAlarmItem
                                {
                                    AlarmEnum = alarmenum.AWIUNCERTAIN,
                                    AlrmSetEnum = AlarmSetEnum.ALASPIKE
                                };
                                var thisalarmDataObject = new DataObjectItem
                                {
                                    ClientHandle = compassKey,
                                    Timestamp = client.LocalTimestamp == YesNoType.Yes
                                        ? items[i].TimeStampNet
                                        : DateTime.Now.ToUniversalTime(),
                                    Value = alarmItem
                                };
                                alarmList.Add(compassKey, thisalarmDataObject);
                                Log.Warn(string.Format("Quality is UNCERTAIN: itemhandle ({0})",
                                    measurementItem.ClientHandle));
                                break;
                            // The server value is discarded in favour of InvalidValue, and an
                            // AWIBAD alarm is added.
                            case OPC_QUALITY_STATUS.BAD:
                            case OPC_QUALITY_STATUS.COMM_FAILURE:
                                // dataitem
                                measurementItem.Value = MeasurementValue.InvalidValue;
                                measurementItem.Timestamp = client.LocalTimestamp == YesNoType.Yes
                                    ? items[i].TimeStampNet
                                    : DateTime.Now.ToUniversalTime();
                                measurementItem.ClientHandle = compassKey;
                                // alarmitem
                                var alarmItem1 = new GenericAlarmItem
                                {
                                    AlarmEnum = alarmenum.AWIBAD,
                                    AlrmSetEnum = AlarmSetEnum.ALASPIKE
                                };
                                var thisalarmDataObject1 = new DataObjectItem
                                {
                                    ClientHandle = compassKey,
                                    Timestamp = client.LocalTimestamp == YesNoType.Yes
                                        ? items[i].TimeStampNet
                                        : DateTime.Now.ToUniversalTime(),
                                    Value = alarmItem1
                                };
                                alarmList.Add(compassKey, thisalarmDataObject1);
                                Log.Warn(string.Format("Quality is BAD: itemhandle ({0})",
                                    measurementItem.ClientHandle));
                                break;
                        }
                        // LookupQuality returns only the four cases handled above, so every
                        // measurement reaching this line has its value, timestamp and key set.
                        callBackList.Add(compassKey, measurementItem);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(string.Format("DataHandling problem in {0}: {1})", client.Name, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first "0x8" in the text and parses the eight characters after "0x" as hex.
        /// Eight hex digits starting with 8 set the sign bit, giving a negative int, as failure
        /// HRESULTs are. Returns an empty string when there is no "0x8" or the digits do not parse.
        /// </summary>
        private string GetErrorDescription(string message)
        {
            if (message.Contains("0x8")) // HRESULTS Error message
            {
                int hr;
                if (
                    int.TryParse(message.Substring(message.IndexOf("0x8") + 2, 8), NumberStyles.HexNumber, null, out hr))
                    return "0x" + hr.ToString("X") + ": " + ErrorDescriptions.GetErrorDescription(hr);
            }
            return string.Empty;
        }

        /// <summary>
        /// Tests bit masks in the order GOOD, UNCERTAIN, COMM_FAILURE and falls back to BAD. With
        /// the standard OPC DA codes (good 0xC0, uncertain 0x40, communication failure 0x18): 0xC0
        /// gives GOOD, 0x58 gives UNCERTAIN since 0x58 &amp; 0xC0 is 0x40, 0x18 gives COMM_FAILURE,
        /// and 0x04 gives BAD. BAD must be the fallback because its code is zero, so a mask test
        /// against it would match everything.
        /// </summary>
        private OPC_QUALITY_STATUS LookupQuality(int quality)
        {
            return (quality & (int) OPC_QUALITY_STATUS.GOOD) == (int) OPC_QUALITY_STATUS.GOOD ? OPC_QUALITY_STATUS.GOOD :
                (quality & (int) OPC_QUALITY_STATUS.UNCERTAIN) == (int) OPC_QUALITY_STATUS.UNCERTAIN ? OPC_QUALITY_STATUS.UNCERTAIN 
                : (quality & (int) OPC_QUALITY_STATUS.COMM_FAILURE) == (int) OPC_QUALITY_STATUS.COMM_FAILURE ? OPC_QUALITY_STATUS.COMM_FAILURE
                : OPC_QUALITY_STATUS.BAD;
        }
    }
}
