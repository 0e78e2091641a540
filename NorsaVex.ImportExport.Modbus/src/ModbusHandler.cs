/*
 * A threading timer calls Poll, which holds pollLock while it either makes random test values or
 * asks the worker for a Modbus read. Non-empty batches go to DataChangedCallBack, and the
 * connection state seen on each tick goes to SetConnection. SetConnection compares it with
 * isConnected and raises ConnectionChanged only on a change. CleanUp disposes the timer and then
 * takes the same lock, so it stops the worker only after any running poll has finished.
 */
using System;
using System.Linq;
using System.Threading;
using NorsaVex.ImportExport.IOCore;
using log4net;

namespace NorsaVex.ImportExport.Modbus
{
    /// <summary>
    /// Drives one ModbusWorker from a timer and forwards its values and connection changes to
    /// subscribers.
    /// </summary>
    public class ModbusHandler
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(ModbusHandler));
        private readonly ModbusClient client;
        /// <summary>
        /// Created once and kept for the handler's whole life; its WorkerState carries over between
        /// ticks.
        /// </summary>
        private readonly ModbusWorker worker = new ModbusWorker();
        private readonly Timer pollTimer;
        private readonly object pollLock = new object();
        /// <summary>
        /// Starts false, so the first successful poll raises Connected.
        /// </summary>
        private bool isConnected;

        public ModbusHandler(ModbusPlugin plugin, ModbusClient client)
        {
            this.client = client;
            // First tick after 5 seconds, then every UpdateRate seconds.
            pollTimer = new Timer(Poll, null, 5000, client.UpdateRate*1000);
        }

        public event ConnectEventHandler ConnectionChanged;

        public event DataHandler DataChangedCallBack;

        public void CleanUp()
        {
            // Disposing the timer stops new ticks but does not wait for a running one; the lock
            // below does that wait.
            pollTimer.Dispose();
            lock (pollLock)
                if (worker.ModbusRequestService != null)
                    worker.Stop();
        }

        public void ResetConnection()
        {
            isConnected = false;
        }

        private void DoRandomRequest()
        {
            // One Random per tick; each tag gets a value in [0, 1), keyed by its CompassKey and
            // stamped with the current UTC time.
            var rnd = new Random();
            SendData(client.Tags.Cast<ModbusMeasurementTag>().Select(tag => new ScalarDataItem
                {
                    ClientHandle = tag.CompassKey,
                    Timestamp = DateTime.Now.ToUniversalTime(),
                    Value = rnd.NextDouble()
                }).ToArray());
        }

        /// <summary>
        /// A worker that is new or failed is (re)started first. Values read while the link broke
        /// are dropped, and the worker is marked failed so the next tick reconnects.
        /// </summary>
        private void DoReadRequest()
        {
            // Init runs only for a fresh worker and Start only after a failure; a Working worker
            // is reused as it is.
            if (worker.WorkerState == ModbusWorkerState.Unknown)
                worker.Init(client);
            else if (worker.WorkerState == ModbusWorkerState.Failed)
                worker.Start();
            if (worker.WorkerState != ModbusWorkerState.Working)
                return;

            var request = new GetModbusDataRequest {Worker = worker, RequestService = worker.ModbusRequestService};
            request.BeginSync();
            // A read can finish Ok while the connector saw the link drop; both checks must pass
            // before values are sent.
            if (request.FinishedResult == Request.FinishedResults.Ok && worker.IsConnected)
                SendData(request.GetResults().ToArray());
            else
                worker.WorkerState = ModbusWorkerState.Failed;
        }

        private void SendData(ScalarDataItem[] data)
        {
            // Empty batches are not passed on, and with no subscriber the values are dropped.
            if (data.Length > 0 && DataChangedCallBack != null)
                DataChangedCallBack(data);
        }

        /// <summary>
        /// Raised only when the state flips, and Connected again after ResetConnection.
        /// </summary>
        private void SetConnection(bool connected)
        {
            if (connected == isConnected)
                return;
            isConnected = connected;
            var state = connected ? ConnectionState.Connected : ConnectionState.Disconnected;
            Log.InfoFormat("{0}: ConnectionStateChange {1}", client.Name, state);
            if (ConnectionChanged != null)
                ConnectionChanged(client.Name, client.AlarmNode, state);
        }

        /// <summary>
        /// A tick that comes while the last one still runs is skipped.
        /// </summary>
        private void Poll(object state)
        {
            if (!Monitor.TryEnter(pollLock))
                return;
            try
            {
                // With no tags the tick does nothing, and the reported connection state stays as
                // it was.
                if (client.Tags == null || client.Tags.Length == 0)
                    return;
                switch (client.Input)
                {
                    case InputType.Disabled:
                        return;
                    case InputType.RandomTest:
                        DoRandomRequest();
                        SetConnection(true);
                        break;
                    case InputType.Modbus:
                        DoReadRequest();
                        // Example: a read fails, the worker goes to Failed, and Disconnected is
                        // raised once. On the next tick Start succeeds, the worker is Working
                        // again, and Connected is raised.
                        SetConnection(worker.WorkerState == ModbusWorkerState.Working);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any error in the tick counts as a lost connection; the finally block still
                // releases the lock.
                Log.WarnFormat("Poller: exception {0}{1}", ex.GetType(), ex.Message);
                SetConnection(false);
            }
            finally
            {
                // Reached only after TryEnter succeeded, because the early return comes before the
                // try.
                Monitor.Exit(pollLock);
            }
        }
    }
}
