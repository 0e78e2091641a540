/*
 * Drives a periodic read of one device and publishes the results as data-object events. A
 * thread-pool timer calls Poll, which either makes random test data or runs DoHttpRequest.
 * DoHttpRequest checks the device's object model with CheckStatus, reads all vectors through
 * PDauScalarReader and maps them onto the configured tags. Measured values pass through a dead
 * band kept in dataHistory and through per-tag range conditions whose failures are remembered in
 * dataGate. Both are keyed by ClientHandle, and the values are sent as one batch, followed by the
 * flag vectors as OK items. Poll raises ConnectionChanged only when the outcome switches between
 * success and exception.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using LORVOTRO.XDAU.XMLSetup;
using NorsaVex.ImportExport.CompassDb;
using static NorsaVex.ImportExport.CompassDb.CompassBackend;
using NorsaVex.ImportExport.CompassDb.Wimp;
using NorsaVex.ImportExport.IOCore;
using log4net;

#endregion

namespace NorsaVex.ImporExport.Pdau
{
    public class PdauServer
    {
        public delegate void ConnectEventHandler(string server, string alarmnode, ConnectionState state);

        public delegate void PDauDataHandler(ScalarDataItem[] data);

        private static readonly ILog log = LogManager.GetLogger(typeof (PdauServer));
        private readonly string alarmNode;

        /// <summary>
        /// Maps ClientHandle to a bool that is true after a cycle in which the tag failed its
        /// conditions and false once it passes again. A handle not yet present counts as open.
        /// </summary>
        private readonly Hashtable dataGate = new Hashtable();
        /// <summary>
        /// Maps ClientHandle to the last accepted PdauVectorValue. It is the base for the dead band
        /// and the value published while changes stay inside it.
        /// </summary>
        private readonly Hashtable dataHistory = new Hashtable();
        private readonly string db;
        private readonly string host;
        private readonly InputType input;
        private readonly Dictionary<string, PdauVectorValue> lastMeasuredValues = new Dictionary<string, PdauVectorValue>();
        private readonly string name;
        private readonly int pollInterval;
        private readonly Timer pollTimer;
        private readonly PDauScalarReader reader;
        private readonly bool retry;
        private readonly string info;
        private readonly MeasurementTag[] tags;
        /// <summary>
        /// Holds the values of the current cycle and is replaced on every read; the condition
        /// lookups read from it.
        /// </summary>
        private Dictionary<int, PdauVectorValue> allPDauValues;
        private PdauClient pdauClient;
        private const int Port = 8080;
        private Dictionary<int, bool> OkValues = new Dictionary<int, bool>();
        private const string Service = "vic";

        private string request;
        private StatusReader statusChecker;
        /// <summary>
        /// True after a poll that ended without an exception; Poll compares against it so
        /// connection events are raised only on changes.
        /// </summary>
        public bool Running;

        public PdauServer(PdauClient pdauinstance)
        {
            reader = new PDauScalarReader(pdauinstance);
            statusChecker = new StatusReader(pdauinstance);
            pdauClient = pdauinstance;
            input = pdauinstance.Input;
            retry = pdauinstance.RetryRequest == YesNoType.Yes;
            tags = pdauinstance.Tags;
            name = pdauinstance.Name;
            alarmNode = pdauinstance.AlarmNode;
            info = pdauinstance.InfoKey;
            host = pdauinstance.RemoteHostName;
            db = pdauinstance.RemoteDatabaseName;
            // UpdateRate is in seconds, so 60 gives a 60000 ms period.
            pollInterval = pdauinstance.UpdateRate*1000;
            // The first callback is due 5 s after construction and then once per period; Poll runs
            // on a thread-pool thread.
            pollTimer = new Timer(Poll, null, 5000, pollInterval);
            request = "http://" + pdauinstance.IP + ":" + Port + "/" + Service;
            PreCheckTagsForInvalidKeys();
        }

        /// <summary>
        ///     Pre-Check the Taglist and remove entries with wrong param to stop errors from occuring later
        /// </summary>
        private void PreCheckTagsForInvalidKeys()
        {
            // Only marks tags as invalid through ValidTagKey and never removes them, so later
            // loops must skip tags whose ValidTagKey is false. A client without tags, which Poll
            // skips, has none to mark.
            if (tags == null) return;
            foreach (PdauTag tag in tags)
            {
                // The key checked is the one DoHttpRequest later uses as ClientHandle: the Setup's
                // MeasurementKey when present, else NodeKey.
                var nodekey = new NodeKey(tag.Setup != null ? tag.Setup.MeasurementKey : tag.NodeKey);
                if(String.IsNullOrEmpty(nodekey.Database))
                {
                    Logger.Log.Warn(String.Format("Pdau Client {0} ch: {1} meas: {2} node: {3} found illegal server entry in ClientHandle", name,
                        tag.PDauChannel, tag.PDauMeasurement, tag.NodeName));
                    tag.ValidTagKey = false;
                    continue;
                }
                if (String.IsNullOrEmpty(nodekey.Server))
                {
                    Logger.Log.Warn(String.Format("Pdau Client {0} ch: {1} meas: {2} node: {3} found illegal database entry in ClientHandle", name,
                        tag.PDauChannel, tag.PDauMeasurement, tag.NodeName));
                    tag.ValidTagKey = false;
                    continue;
                }
                if (nodekey.NodeId < 0)
                {
                    Logger.Log.Warn(String.Format("Pdau Client {0} ch: {1} meas: {2} node: {3} found illegal nodeid entry in ClientHandle", name,
                        tag.PDauChannel, tag.PDauMeasurement, tag.NodeName));
                    tag.ValidTagKey = false;
                    continue;
                }
                // Machine state and setup number are checked only for measured vectors below 1000;
                // flag vectors skip both checks.
                if (tag.PdauVector < 1000)
                {
                    // Allowed machine states run from 0 up to MachineStates.Unknown, both ends
                    // included.
                    if ((nodekey.MachineState < 0) || (nodekey.MachineState > (int)MachineStates.Unknown))
                    {
                        Logger.Log.Warn(String.Format("Pdau Client {0} ch: {1} meas: {2} node: {3} found illegal machinestate entry in ClientHandle", name,
                         tag.PDauChannel, tag.PDauMeasurement, tag.NodeName));
                        tag.ValidTagKey = false;
                        continue;
                    }
                    if (nodekey.SetupNo < 0)
                    {
                        Logger.Log.Warn(String.Format("Pdau Client {0} ch: {1} meas: {2} node: {3} found illegal setup number entry in ClientHandle", name,
                         tag.PDauChannel, tag.PDauMeasurement, tag.NodeName));
                        tag.ValidTagKey = false;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Raised only from Poll, with Connected or Disconnected, and from
        /// ServiceInstance_ConnectionChanged.
        /// </summary>
        public event ConnectEventHandler ConnectionChanged;
        /// <summary>
        /// Raised only by the random test input.
        /// </summary>
        public event PDauDataHandler DataChangedCallBack;
        /// <summary>
        /// Receives the checksum alarm from CheckStatus, then the measured-value batch, then the
        /// flag batch, each as its own array.
        /// </summary>
        public event DatoObjectHandler DataObjectChangedCallBack;

        /// <summary>
        /// Disposing the timer stops further polls, but a callback already running still finishes.
        /// </summary>
        public void CleanUp()
        {
            if (pollTimer != null)
                pollTimer.Dispose();
        }

        /// <summary>
        /// Steps run in a fixed order: the dead-band history is updated for all tags before any
        /// value is published, so the publishing loop sees this cycle's history.
        /// </summary>
        private void DoHttpRequest()
        {
            // A failed status check skips the whole read, so no values are published for this
            // cycle; a unit that does not answer throws, as the read below does.
            if (!CheckStatus()) return;

            var scalars = new List<DataObjectItem>();
            lastMeasuredValues.Clear();
            // Throws WebException when the unit does not answer; Poll catches it.
            allPDauValues = reader.ReadAll();
            HandleDeadBandValues();

            foreach (PdauTag tag in tags)
            {
                if (!tag.ValidTagKey) continue;
                PdauVectorValue pdauVectorValue = null;
                if (allPDauValues.ContainsKey(tag.PdauVector))
                {
                    pdauVectorValue = allPDauValues[tag.PdauVector];
                    // Attaching the tag and its ClientHandle also names the flag vectors above
                    // 1000, which the flag loop below needs in order to publish them.
                    pdauVectorValue.Tag = tag;
                    pdauVectorValue.Data.ClientHandle = tag.Setup != null ? tag.Setup.MeasurementKey : tag.NodeKey;

                    var nodekey = new NodeKey(pdauVectorValue.Data.ClientHandle);

                    // Only measured vectors below 1000 become scalars; flag vectors are handled
                    // after this loop.
                    if (pdauVectorValue.Vector < 1000)
                    {
                        var newitem = new DataObjectItem();
                        var valueitem = new ScalarDataItem();
                        valueitem.ClientHandle = pdauVectorValue.Data.ClientHandle;
                        valueitem.Timestamp = pdauVectorValue.Data.Timestamp;
                        // Take DeadBand 0.5 and a history value of 10.0 with a new reading of
                        // 10.3. After a failed cycle, 10.3 is published and becomes the history.
                        // Otherwise the history value 10.0 is published until a reading moves 0.5
                        // or more. When the conditions fail, InvalidValue is published and the
                        // gate closes.
                        if (PassedRestrictions(pdauVectorValue))
                        {
                            if (GateClosed(pdauVectorValue))
                            {
                                valueitem.Value = pdauVectorValue.Data.Value;
                                UpdateHistory(pdauVectorValue);
                                OpenGate(pdauVectorValue);
                            }
                            else
                                valueitem.Value = dataHistory.Contains(pdauVectorValue.Data.ClientHandle) ? GetHistoryValue(pdauVectorValue).Data.Value : pdauVectorValue.Data.Value;
                            if(pdauVectorValue.Tag.Condition != null && pdauVectorValue.Tag.Condition.Length>0)
                                Logger.Log.Debug(string.Format("{0}: passed val:({1})", pdauVectorValue.Data.ClientHandle, valueitem.Value));

                        }
                        else
                        {
                            CloseGate(pdauVectorValue);
                            valueitem.Value = MeasurementValue.InvalidValue;
                        }
                        newitem.Value = valueitem;
                        newitem.ClientHandle = pdauVectorValue.Data.ClientHandle;
                        newitem.Timestamp = pdauVectorValue.Data.Timestamp;
                        scalars.Add(newitem);
                    }
                }
            }

            // All measured values go out as one array, and nothing is sent when no tag matched.
            if (scalars.Count > 0)
                if (DataObjectChangedCallBack != null)  
                    DataObjectChangedCallBack(scalars.ToArray());

            var flagItems = new List<DataObjectItem>();

            foreach (var pdauVectorValue in allPDauValues.Values)
            {
                // Only flags that a tag named in the first loop are sent, and those still
                // "NotUsed" are skipped. Vector 1000 falls in neither loop.
                if (pdauVectorValue.Vector > 1000 && pdauVectorValue.Data.ClientHandle != "NotUsed")
                {
                    var newitem = new DataObjectItem();
                    var valueitem = new OkValueItem();
                    valueitem.TimeStamp = pdauVectorValue.Data.Timestamp;
                    valueitem.ClientHandle = pdauVectorValue.Data.ClientHandle;
                    // Ok is true only for a value of exactly 2, so InvalidValue or any other
                    // SensorOk result gives false.
                    valueitem.Ok = pdauVectorValue.Data.Value.CompareTo(2d) == 0;
                    newitem.Timestamp = pdauVectorValue.Data.Timestamp;
                    newitem.ClientHandle = pdauVectorValue.Data.ClientHandle;
                    newitem.Value = valueitem;
                    flagItems.Add(newitem);
                }
            }
            if(flagItems.Count > 0)
                if (DataObjectChangedCallBack != null) 
                    DataObjectChangedCallBack(flagItems.ToArray());
        }

        /// <summary>
        ///     Überprüfen des Pdau Object Models gegen die vorhandene geladene Konfiguration
        /// </summary>
        private bool CheckStatus()
        {
            var result = true;
            // The default alarm when model and date both match is a clear. Either mismatch changes
            // it to a set.
            var alarmItem = new GenericAlarmItem
            {
                AlarmEnum = alarmenum.AWIPDAUCHECKSUMERROR,
                AlrmSetEnum = AlarmSetEnum.ALACLEAR
            };
            // A unit that does not answer throws on to Poll, which reports it disconnected.
            DeviceObject statusResponse = statusChecker.DoStatusRequest();
            try
            {
                if (statusResponse.ModelId != pdauClient.PDauModelId)
                {
                    log.Error("Data from VDAU " + pdauClient.Name + " will be ignored !");
                    log.Error("Configuration objectmodel does't match the actual device model ");
                    var msgstr = string.Format("Connected Device contains Object-Model: {0} (Save Date: {1})",
                            statusResponse.ModelId, statusResponse.Date);
                    log.Error(msgstr);
                    msgstr = string.Format("The configuration expects Object-Model: {0} (Save Date: {1})",
                            pdauClient.PDauModelId, pdauClient.PDauDate);
                    log.Error(msgstr);
                    msgstr = "Please use the VDAU TOOL to update the device";
                    log.Error(msgstr);
                    result = false;

                    alarmItem = new GenericAlarmItem
                    {
                        AlarmEnum = alarmenum.AWIPDAUCHECKSUMERROR,
                        AlrmSetEnum = AlarmSetEnum.ALASET
                    };
                }

                // A date mismatch sets the alarm but leaves result true, so data is still read.
                if (statusResponse.Date != pdauClient.PDauDate)
                {
                    log.Warn("Configuration objectmodel might not match the actual device model ");
                    var msgstr = string.Format("Connected Device contains Object-Model: {0} (Save Date: {1})",
                        statusResponse.ModelId, statusResponse.Date);
                    log.Warn(msgstr);
                    msgstr = string.Format("The configuration expects Object-Model: {0} (Save Date: {1})",
                        pdauClient.PDauModelId, pdauClient.PDauDate);
                    log.Warn(msgstr);
                    msgstr = "Please check and use the VDAU TOOL to update the device if needed";
                    log.Warn(msgstr);

                    alarmItem = new GenericAlarmItem
                    {
                        AlarmEnum = alarmenum.AWIPDAUCHECKSUMERROR,
                        AlrmSetEnum = AlarmSetEnum.ALASET
                    };
                }

                // Erzeugung der AlrmMessages
                var item = new DataObjectItem
                {
                    ClientHandle = string.Empty,
                    Timestamp = DateTime.Now.ToUniversalTime(),
                    Value = alarmItem
                };

                // The alarm item has an empty ClientHandle and is published on every check that
                // reaches this point. It is a clear when model and date both match, otherwise a
                // set.
                if (DataObjectChangedCallBack != null)
                    DataObjectChangedCallBack(new[] { item });
                // Checked on every poll, so the warning repeats each cycle.
                if (pdauClient.UpdateRate < 10)
                    log.Warn("Test version Only: Update rate is faster than 10 sec.");
                return result;
            }
            catch (Exception ex)
            {
                // An exception here, including one thrown by a subscriber, skips the cycle without
                // a disconnect, because Poll sees a normal return.
                log.ErrorFormat("Failed to check VDAU status {0} ", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Moves a tag's history only when Validate accepts the new value, that is, when it leaves
        /// the dead band.
        /// </summary>
        private void HandleDeadBandValues()
        {
            foreach (PdauTag tag in tags)
            {
                if (!tag.ValidTagKey) continue;
                PdauVectorValue pdauVectorValue = null;
                if (allPDauValues.ContainsKey(tag.PdauVector))
                {
                    pdauVectorValue = allPDauValues[tag.PdauVector];
                    pdauVectorValue.Tag = tag;
                    pdauVectorValue.Data.ClientHandle = tag.Setup != null ? tag.Setup.MeasurementKey : tag.NodeKey;
                    if (pdauVectorValue.Vector < 1000)
                        if (Validate(pdauVectorValue))
                            UpdateHistory(pdauVectorValue);
                }
            }
        }

        private void RemoveFromHistory(PdauVectorValue discardvalue)
        {
            if (dataHistory.Contains(discardvalue.Data.ClientHandle))
                dataHistory.Remove(discardvalue);
        }

        /// <summary>
        /// Keyed by ClientHandle, so tags that share a handle share one history entry.
        /// </summary>
        private void UpdateHistory(PdauVectorValue newvalue)
        {
            if (dataHistory.Contains(newvalue.Data.ClientHandle))
                dataHistory[newvalue.Data.ClientHandle] = newvalue;
            else
                dataHistory.Add(newvalue.Data.ClientHandle, newvalue);
        }

        private void CloseGate(PdauVectorValue val)
        {
            if (dataGate.ContainsKey(val.Data.ClientHandle))
                dataGate[val.Data.ClientHandle] = true;
            else dataGate.Add(val.Data.ClientHandle, true);
        }

        private void OpenGate(PdauVectorValue val)
        {
            if (dataGate.ContainsKey(val.Data.ClientHandle))
                dataGate[val.Data.ClientHandle] = false;
            else dataGate.Add(val.Data.ClientHandle, false);
        }

        /// <summary>
        /// An unknown handle counts as open, so a tag's first passing cycle publishes its history
        /// value.
        /// </summary>
        private bool GateClosed(PdauVectorValue val)
        {
            return dataGate.ContainsKey(val.Data.ClientHandle) ? (bool) dataGate[val.Data.ClientHandle] : false;
        }

        private PdauVectorValue GetHistoryValue(PdauVectorValue value)
        {
            return dataHistory.Contains(value.Data.ClientHandle)
                ? (PdauVectorValue) (dataHistory[value.Data.ClientHandle])
                : value;
        }


        /// <summary>
        /// Every condition must hold. A value is rejected when it is InvalidValue or outside
        /// RangeLow to RangeHigh, both ends allowed; e.g. a range of 100 to 3000 with a condition
        /// value of 50 fails. A null or empty condition list passes.
        /// </summary>
        private bool PassedRestrictions(PdauVectorValue val)
        {
            var passed = true;

            if (val.Tag.Condition != null)
            {
                foreach (ConditionParameter param in val.Tag.Condition)
                {
                    double testval = GetConditionValue(param);
                    if ((testval == MeasurementValue.InvalidValue) || (testval < param.RangeLow) ||
                        (testval > param.RangeHigh))
                        passed = false;
                }
            }
            return passed;
        }

        /// <summary>
        /// Finds the condition's vector among this cycle's values only if some tag is configured
        /// with that vector. Otherwise, or when the read lacks the vector, it returns InvalidValue
        /// and the condition fails.
        /// </summary>
        private double GetConditionValue(ConditionParameter cond)
        {
            PdauVectorValue val = null;
            foreach (PdauTag tag in tags)
                if (tag.PdauVector == cond.Vector)
                    if (allPDauValues.ContainsKey(cond.Vector))
                        val = allPDauValues[cond.Vector];
            return val != null ? val.Data.Value : MeasurementValue.InvalidValue;
        }

        /// <summary>
        /// For test input, tags with SetupNo 0 get a random OK flag and every other tag a random
        /// value in [0, 1).
        /// </summary>
        private void DoRandomRequest()
        {
            var scalars = new ArrayList();
            var vectors = new List<DataObjectItem>();
            var rnd = new Random();
            foreach (PdauTag tag in tags)
            {
                if (tag.SetupNo == 0)
                {
                    var newvector = new DataObjectItem();
                    var randomstate = new OkValueItem
                                          {
                                              TimeStamp = DateTime.UtcNow,
                                              ClientHandle = tag.NodeKey,
                                              Ok = rnd.Next(0, 2) == 0
                                          };
                    newvector.Timestamp = randomstate.TimeStamp;
                    newvector.ClientHandle = randomstate.ClientHandle;
                    newvector.Value = randomstate;

                    vectors.Add(newvector);
                }
                else
                {
                    var item = new ScalarDataItem
                                   {
                                       ClientHandle =
                                           tag.Setup != null
                                               ? tag.Setup.MeasurementKey
                                               : tag.NodeName + "/" + tag.SetupNo,
                                       Timestamp = DateTime.Now.ToUniversalTime(),
                                       Value = rnd.NextDouble()
                                   };
                    scalars.Add(item);
                }
            }

            if (scalars.Count > 0)
                if (DataChangedCallBack != null)
                    DataChangedCallBack((ScalarDataItem[])scalars.ToArray(typeof(ScalarDataItem)));
            if (vectors.Count > 0)
                if (DataObjectChangedCallBack != null)
                    DataObjectChangedCallBack(vectors.ToArray());
        }

        /// <summary>
        /// The next successful poll then raises Connected again.
        /// </summary>
        public void ResetConnection()
        {
            Running = false;
        }


        /// <summary>
        /// Decides whether a value may replace the history entry. DeadBand 0 or no history passes,
        /// old and new both invalid fails, and a new invalid value after a valid one passes.
        /// Otherwise the value must be at least DeadBand away: with history 10.0 and DeadBand 0.5,
        /// 10.5 and 9.5 pass but 10.4 fails. A history entry of another type fails.
        /// </summary>
        private bool Validate(PdauVectorValue item)
        {
            var passed = true;

            if (item.Tag.DeadBand == 0)
                return passed;

            if (dataHistory.Contains(item.Data.ClientHandle))
            {
                var history = dataHistory[item.Data.ClientHandle] as PdauVectorValue;
                if (history == null) return false;
                if (history.Data.Value == MeasurementValue.InvalidValue)
                {
                    if (item.Data.Value == MeasurementValue.InvalidValue) passed = false;
                }
                else
                {
                    if (item.Data.Value == MeasurementValue.InvalidValue) return true;
                    if ((item.Data.Value >= (history.Data.Value + item.Tag.DeadBand)) ||
                        (item.Data.Value <= (history.Data.Value - item.Tag.DeadBand))
                        )
                        passed = true;
                    else
                        passed = false;
                }
            }
            return passed;
        }

        /// <summary>
        /// Unlike Poll, raises Disconnected whether or not Running was set.
        /// </summary>
        private void ServiceInstance_ConnectionChanged(object sender)
        {
            Running = false;
            if (ConnectionChanged != null)
                ConnectionChanged(name, alarmNode, ConnectionState.Disconnected);
        }

        /// <summary>
        /// The first successful poll raises Connected, and an exception after a success raises
        /// Disconnected. A failure before any success raises nothing. Input types other than
        /// RandomTest and HttpRequest do nothing but still count as success.
        /// </summary>
        private void Poll(object state)
        {
            try
            {
                // A client without tags never changes Running, so no connection event is raised
                // for it.
                if ((tags == null) || (tags.Length == 0)) return;

                switch (input)
                {
                    case InputType.RandomTest:
                        DoRandomRequest();
                        break;
                    case InputType.HttpRequest:
                        DoHttpRequest();
                        break;
                }

                // A cycle skipped by a failed status check returns normally and also counts as
                // connected.
                if (!Running)
                {
                    Running = true;
                    if (ConnectionChanged != null)
                        ConnectionChanged(name, alarmNode, ConnectionState.Connected);
                }
            }
            catch
            {
                if (Running)
                {
                    Running = false;
                    if (ConnectionChanged != null)
                        ConnectionChanged(name, alarmNode, ConnectionState.Disconnected);
                }
            }
        }
    }
}
