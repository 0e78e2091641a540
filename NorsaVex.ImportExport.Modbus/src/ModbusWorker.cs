/*
 * Polls a Modbus device tag by tag, converts and optionally scales each register block, and passes
 * on only values that moved past each tag's deadband. Init stores the client and calls Start,
 * which obtains the request service from RequestController and a connector for the client. Read
 * then calls ReadRegisters under the state lock and filters the results through ThroughDeadband,
 * which records the last passed value per key. A failed register read clears the connector's
 * IsConnected flag, so later Read calls on that connector return empty lists. Stop disconnects by
 * device IP and resets the shared group counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.CompassDb;
using System.Diagnostics;
using log4net;

namespace NorsaVex.ImportExport.Modbus
{
    public class ModbusWorker
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(ModbusWorker));
        /// <summary>
        /// Static, so it is shared by every worker. Each ReadRegisters call increments it, it
        /// appears only in debug logs, and any worker's Stop zeroes it for all of them.
        /// </summary>
        private static int groupCount;
        private RequestController requestController = null;
        private IModbusRequestService modbusRequestService = null;

        private readonly ImportExportDefinition io;
        private ModbusClient client;
        public ModbusConnector ModbusConnector;
        private readonly PluginHandler pluginhandler = new PluginHandler();
        /// <summary>
        /// Maps a tag key to the last value, boxed as a double, that passed the deadband. Values
        /// that were filtered out are never stored.
        /// </summary>
        private readonly Hashtable dataHistory = new Hashtable();

        /// <summary>
        /// Guards workerState, the connector check in IsConnected, and the register read in Read.
        /// </summary>
        private readonly object workerStateObj = new object();
        private ModbusWorkerState workerState = ModbusWorkerState.Unknown;

        public ModbusWorker()
        {
        }

        public ModbusWorkerState WorkerState
        {
            get { lock (workerStateObj) { return workerState; } }
            set { lock (workerStateObj) { workerState = value; } }
        }

        public bool IsConnected
        {
            // Reports false before Start has assigned a connector.
            get { lock (workerStateObj) { return ModbusConnector != null && ModbusConnector.IsConnected; } }
        }

        public IModbusRequestService ModbusRequestService
        {
            get { return modbusRequestService; }
        }

        /// <summary>
        /// Init must run before Start, Read or Stop, because all three dereference client.
        /// </summary>
        public void Init(ModbusClient modbusClient)
        {
            client = modbusClient;
            Start();
        }

        /// <summary>
        /// The controller and service are fetched once and then reused, but the connector is
        /// fetched again on every call. The worker state is set to Working or Failed from the
        /// connector's flag.
        /// </summary>
        public void Start()
        {
            if (requestController == null) requestController = RequestController.Instance;
            if (modbusRequestService == null) modbusRequestService = (IModbusRequestService)requestController.GetServiceObject("NorsaVex.ImportExport.Modbus.IModbusRequestService");
            ModbusConnector = modbusRequestService.GetModbusConnector(client);

            WorkerState = ModbusConnector.IsConnected ? ModbusWorkerState.Working : ModbusWorkerState.Failed;
            if (ModbusConnector.IsConnected)
                Log.Debug(string.Format("{0}/{1} is started: {2} ", client.Name, this, WorkerState));
            else
                Log.Error(string.Format("{0} can not be started! Connect to {1} failed.", client.Name, client.DeviceIp));
        }

        /// <summary>
        /// Requires Start to have run first, since it uses modbusRequestService.
        /// </summary>
        public void Stop()
        {
            WorkerState = ModbusWorkerState.Stopped;
            modbusRequestService.Disconnect(client.DeviceIp);
            Log.Debug(string.Format("{0} is stopped: {1} ", this, WorkerState));
            groupCount = 0;
        }

        /// <summary>
        /// Returns an empty list without touching the device while the connector is disconnected.
        /// Exceptions are logged, set the state to Failed, and are rethrown to the caller.
        /// </summary>
        public List<ScalarDataItem> Read()
        {
            var result = new List<ScalarDataItem>();
            if (!ModbusConnector.IsConnected) return result;
            try
            {
                var slvId = client.SlaveId;
                ValueResult[] res;
                lock (workerStateObj)
                {
                    ReadRegisters(slvId, client.Tags, out res);
                    Log.Debug(string.Format("ReadRegistery: {0} {1}", client.Name, client.Tags.Count()));
                }
                // The deadband check also updates the history, so each result is evaluated exactly
                // once. Timestamps are taken in UTC at filtering time, not at read time.
                result.AddRange(
                    res.Where(t => ThroughDeadband(t))
                        .Select(
                            t =>
                                new ScalarDataItem()
                                {
                                    Value = t.Value,
                                    Timestamp = DateTime.Now.ToUniversalTime(),
                                    ClientHandle = t.Key,
                                })
                        );
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Group Read problem in {0}: {1})", client.Name, ex.Message));
                WorkerState = ModbusWorkerState.Failed;
                throw;
            }
            return result;
        }

        /// <summary>
        /// Every tag is cast to ModbusMeasurementTag. Input identifier 1 gives the start register,
        /// identifier 2 the frame type, and identifier 3 the key passed to GetMyConverter. A failed
        /// read does not end the loop, so the remaining tags are still attempted.
        /// </summary>
        private void ReadRegisters(byte slaveId, MeasurementTag[] tags, out ValueResult[] result)
        {
            Log.Debug(string.Format("Reading registers in client {0}", client.Name));
            var readLength = (ushort) tags.Length;
            var res = new ValueResult[readLength];
            groupCount++;
            var idx = 0;
            foreach (ModbusMeasurementTag tag in tags)
            {
                res[idx] = new ValueResult() {Key = tag.CompassKey, Tag = tag};
                var startReadIdx = Convert.ToUInt16(tag.Input.Identifiers[1].IdValue);
                var frameType = tag.Input.Identifiers[2].IdValue;
                var converter = client.GetMyConverter(tag.Input.Identifiers[3].IdValue);
                if (converter == null)
                {
                    Log.Error(string.Format("Converter for {0} can not be found.",
                        tag.Input.Identifiers[3].IdValue));
                    // Skips without advancing idx, so the next tag overwrites this slot. For
                    // example, with 3 tags where the second has no converter, slots 0 and 1 are
                    // filled, idx ends at 2, and only 2 results are returned.
                    continue;
                }
                var numRegs = converter.RegisterCount;
                var regData = new short[numRegs];
                // Any frame type other than the exact ReadHoldingRegisters name reads input
                // registers.
                var read = frameType == ModbusCommand.ReadHoldingRegisters.ToString()
                    ? ModbusConnector.WSMBTControl.ReadHoldingRegisters(slaveId, startReadIdx,
                        numRegs, regData)
                    : ModbusConnector.WSMBTControl.ReadInputRegisters(slaveId, startReadIdx, numRegs,
                        regData);
                if (read == WSMBT.Result.OK)
                {
                    try
                    {
                        res[idx].Value = converter.ConvertData(regData,ModbusConnector.WSMBTControl );
                        // Scaling uses the tag's RangeHigh and RangeLow. A null scaled result
                        // keeps the unscaled value.
                        if (converter is IScaling)
                        {
                            var scaledVal = ((IScaling)converter).ScalingData(res[idx].Value, res[idx].Tag.RangeHigh, res[idx].Tag.RangeLow);
                            if (scaledVal != null) res[idx].Value = Convert.ToDouble(scaledVal);
                        }
                        Log.Debug(string.Format("Reading {0} successful: {1}; Compass Key {2}; Group {3} ",
                            startReadIdx, res[idx].Value, res[idx].Key, groupCount));
                    }
                    catch (Exception ex)
                    {
                        // A conversion failure marks only this tag invalid, and the loop
                        // continues.
                        res[idx].Value = MeasurementValue.InvalidValue;
                        Log.Error(string.Format("Converting modbus data {0} failed: {1}!", converter.GetName(),
                            ex.Message));
                    }
                    
                }
                else
                {
                    // A socket disconnect and any other failure both mark the value invalid, so
                    // no 0 goes into the deadband history, and both clear IsConnected, so the next
                    // Read returns an empty list.
                    if(read==WSMBT.Result.WSMBT2_SOCK_DISCONNECTED)
                    {
                        // Communication is terminated by device
                        res[idx].Value = MeasurementValue.InvalidValue;
                        ModbusConnector.IsConnected = false;
                        Log.Error(string.Format("Reading {0} failed! Connection to {1} is closed.", startReadIdx, client.DeviceIp));
                    }
                    else
                    {
                        res[idx].Value = MeasurementValue.InvalidValue;
                        ModbusConnector.IsConnected = false;
                        Log.Error(string.Format("Reading {0}/{1} failed! Result {2}.",client.DeviceIp, startReadIdx, read));
                    }
                }
                idx++;
            }
            // Trims the trailing slots left unused by skipped tags.
            result = res.Take(idx).ToArray();
        }

        /// <summary>
        /// The first value for a key always passes. After that, a value passes when it is at least
        /// DeadBand away from the last passed value. For example, with a previous value of 10 and a
        /// deadband of 0.5, 10.5 passes and 10.3 does not. A deadband of 0 lets every value
        /// through, including an unchanged one.
        /// </summary>
        private bool ThroughDeadband(ValueResult newValue)
        {
            var pass = true;
            if (dataHistory.Contains(newValue.Key))
            {
                var prevVal = (double) dataHistory[newValue.Key];
                pass = newValue.Value >= prevVal + newValue.Tag.DeadBand || newValue.Value <= prevVal - newValue.Tag.DeadBand;
            }
            if (pass) UpdateHistory(newValue);
            return pass;
        }

        /// <summary>
        /// Dropping the key makes the next value for that tag pass unconditionally.
        /// </summary>
        private void RemoveFromHistory(ValueResult discardvalue)
        {
            if (dataHistory.Contains(discardvalue.Key))
                dataHistory.Remove(discardvalue.Key);
        }

        /// <summary>
        /// Inserts or overwrites the entry, so a key never appears twice.
        /// </summary>
        private void UpdateHistory(ValueResult newValue)
        {
            if (dataHistory.Contains(newValue.Key))
                dataHistory[newValue.Key] = newValue.Value;
            else
                dataHistory.Add(newValue.Key, newValue.Value);
        }
    }

    /// <summary>
    /// Pairs an integer server handle with a Compass key.
    /// </summary>
    public class HandlePair
    {
        public int ServerHandle;
        public string CompassKey;
        public HandlePair() { }
    }

    /// <summary>
    /// One entry per read tag. Key comes from the tag's CompassKey and becomes the item's
    /// ClientHandle in Read.
    /// </summary>
    public class ValueResult
    {
        public double Value { get; set; }
        public string Key { get; set; }
        public ModbusMeasurementTag Tag { get; set; }
    }

    /// <summary>
    /// Wraps a value with an Editable flag. Implicit conversions in both directions let it stand in
    /// for T.
    /// </summary>
    public class RegisterObject<T>
    {
        public RegisterObject()
            : this(default(T))
        {
        }

        public RegisterObject(T val) : this(val, false)
        {
        }

        public RegisterObject(T val, bool editable)
        {
            RegType = val;
            Editable = editable;
        }

        /// <summary>
        /// Converting a null RegisterObject throws NullReferenceException, because RegType is read
        /// from null.
        /// </summary>
        public static implicit operator T(RegisterObject<T> val)
        {
            return val.RegType;
        }

        /// <summary>
        /// Values converted this way are always non-editable, through the single-argument
        /// constructor.
        /// </summary>
        public static implicit operator RegisterObject<T>(T val)
        {
            return new RegisterObject<T>(val);
        }

        public bool Editable { get; set; }
        public T RegType { get; set; }
        public override string ToString()
        {
            // Prints "NULL" only for a null reference. For a value type, T's own text is always
            // returned.
            return RegType != null ? RegType.ToString() : "NULL";
        }
    }
}
