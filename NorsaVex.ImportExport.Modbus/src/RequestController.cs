/*
 * Hands out one shared Modbus request service and keeps its connection and request state.
 * RequestController is a per-AppDomain singleton whose GetServiceObject gives out the single
 * ModbusRequestService only after OnLoad has run. The service caches one connector per "ip:port"
 * key and reconnects it when it is found disconnected. It also counts requests: BeginRequest marks
 * a request active and subscribes to its state changes, and RequestStateChanged counts it as in
 * progress and then retires it when it finishes. A single lock on the connector dictionary guards
 * both the cache and the lazy creation of the background worker.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorsaVex.ImportExport.IOCore;
using log4net;

namespace NorsaVex.ImportExport.Modbus
{
    /// <summary>
    /// Shared by all Modbus handlers of the process: hands out the request service by its
    /// interface name once OnLoad has registered it.
    /// </summary>
    public sealed class RequestController
    {
        /// <summary>
        /// Created when the type is initialised; with the private constructor this is the only
        /// instance in the AppDomain.
        /// </summary>
        private static readonly RequestController instance = new RequestController();
        private readonly ModbusRequestService modbusRequestService = new ModbusRequestService();
        /// <summary>
        /// Volatile, so a thread calling GetServiceObject sees the flag that OnLoad set on another
        /// thread.
        /// </summary>
        private volatile bool loaded;

        private RequestController()
        {
        }

        public static RequestController Instance
        {
            get { return instance; }
        }

        public void OnLoad()
        {
            loaded = true;
        }

        /// <summary>
        /// Null for a name that was not registered.
        /// </summary>
        public object GetServiceObject(string name)
        {
            // The name must equal the interface's namespace-qualified FullName exactly (ordinal,
            // case-sensitive); before OnLoad even that name gives null.
            return loaded && name == typeof (IModbusRequestService).FullName ? modbusRequestService : null;
        }

        public int ActiveRequestCount
        {
            get { return modbusRequestService.ActiveRequestCount; }
        }

        public int InProgressRequestCount
        {
            get { return modbusRequestService.InProgressRequestCount; }
        }
    }

    /// <summary>
    /// Keeps one connector per device address and port, and runs requests at once or on the
    /// background worker.
    /// </summary>
    public class ModbusRequestService : IModbusRequestService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (ModbusRequestService));
        private readonly Dictionary<string, ModbusConnector> connectors = new Dictionary<string, ModbusConnector>();
        private readonly StatisticsComputer statistics = new StatisticsComputer();
        /// <summary>
        /// Stays null until the first asynchronous BeginRequest.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Active means begun and not yet Finished; in progress means reached InProgress and not
        /// yet Finished. Both change through Interlocked because state changes can come from worker
        /// threads.
        /// </summary>
        private int activeRequestCount;
        private int inProgressRequestCount;

        public int ActiveRequestCount
        {
            get { return activeRequestCount; }
        }

        public int InProgressRequestCount
        {
            get { return inProgressRequestCount; }
        }

        /// <summary>
        /// Connects the client's device if it is not connected; the connector tells whether that
        /// worked.
        /// </summary>
        public ModbusConnector GetModbusConnector(ModbusClient modbusClient)
        {
            lock (connectors)
            {
                ModbusConnector connector;
                var key = modbusClient.DeviceIp + ":" + modbusClient.Port;
                if (!connectors.TryGetValue(key, out connector))
                    connectors.Add(key, connector = new ModbusConnector(modbusClient.DeviceIp, modbusClient.Port));
                // Connect runs inside the lock, so lookups for other devices wait until it
                // returns.
                if (!connector.IsConnected)
                    connector.Connect();
                return connector;
            }
        }

        public void Disconnect(string deviceIp)
        {
            // Every port of that address is disconnected. The connectors stay cached and reconnect
            // on the next GetModbusConnector.
            lock (connectors)
                foreach (var connector in connectors.Values.Where(connector => connector.DeviceIp == deviceIp))
                    connector.Disconnect();
        }

        public bool ServerConnectionOkCheck
        {
            // True for any nonzero state, negative values included.
            get { return ServerState != 0; }
        }

        public double ServerState
        {
            get { return statistics.ServerState; }
        }

        public event Request.DelegateForRequest ActiveRequestsEvent;

        /// <summary>
        /// The background threads are started with the first asynchronous request.
        /// </summary>
        public void BeginRequest(Request request, bool isSynchronous)
        {
            // Monitoring and subscribing come before the request runs, so its InProgress and
            // Finished changes are counted in both modes.
            statistics.MonitorRequest(request);
            Interlocked.Increment(ref activeRequestCount);
            request.StateChangedEvent += RequestStateChanged;
            if (isSynchronous)
                request.DoRequestCalledFromController();
            else
            {
                // Reuses the connector lock so that two first asynchronous requests create only
                // one worker.
                lock (connectors)
                    if (backgroundWorker == null)
                        backgroundWorker = new BackgroundWorker(2);
                backgroundWorker.AddJob(request.DoRequestCalledFromController);
            }
        }

        public void ShowRequestView()
        {
            Log.Info(statistics.ToString());
        }

        private void RequestStateChanged(Request request)
        {
            if (request.State == Request.States.InProgress)
                Interlocked.Increment(ref inProgressRequestCount);
            else if (request.State == Request.States.Finished)
            {
                // Unsubscribing on Finished means later state changes of this request no longer
                // touch the counters.
                request.StateChangedEvent -= RequestStateChanged;
                Interlocked.Decrement(ref inProgressRequestCount);
                Interlocked.Decrement(ref activeRequestCount);
            }
            // Raised for every state change, after the counters have been updated.
            if (ActiveRequestsEvent != null)
                ActiveRequestsEvent(request);
        }
    }
}
