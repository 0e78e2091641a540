/*
 * Drives one OPC client connection from a thread-pool timer. Each tick of Poll either produces
 * random test values, or keeps an OPCWorker connected and forwards the measurement and alarm items
 * it has collected to subscribers. DoKeepAlive moves the worker through its states by calling Init
 * or Keepalive. Worker failures surface as exceptions, which Poll catches and turns into
 * ConnectionChanged events. HandleCallBackData drains the worker's lists, drops items whose
 * timestamps are too far from the current UTC time, and raises the data events. Ticks overlap when
 * one runs longer than the period, so invokeCount lets only one tick work at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NorsaVex.ImportExport.IOCore;
using log4net;

namespace NorsaVex.ImportExport.OpcClientModule
{
    public class OPCHandler
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(OPCWorker));
        private readonly TimerCallback timerDelegate;
        private readonly OpcDaClient client;
        private readonly OPCWorker worker;
        private readonly Timer pollTimer;
        private readonly int pollInterval;
        private readonly String name;
        private readonly MeasurementTag[] tags;
        private readonly InputType input;
        private readonly string alarmNode;
        /// <summary>
        /// Holds the connection state last reported through ConnectionChanged, so Connected and
        /// Disconnected are raised only when it changes.
        /// </summary>
        private bool running;

        private readonly AutoResetEvent autoEvent = new AutoResetEvent(false);

        /// <summary>
        /// Counts ticks since the last working tick finished; Poll uses it to detect overlapping
        /// and stuck ticks.
        /// </summary>
        private int invokeCount = 0;

        public delegate void ConnectEventHandler(string server, string alarmnode, ConnectionState state);

        public delegate void PDauDataHandler(ScalarDataItem[] data);

        public OPCHandler(OpcdaPlugin plugin, OpcDaClient client)
        {   
            this.client = client;
            // Only host and server name are passed here; the rest of the client's settings reach
            // the worker when DoKeepAlive calls Init.
            worker = new OPCWorker(client.ServerPC, client.OPCServer);
            // Read once: replacing Input, Tags, Name or AlarmNode on the client later does not
            // change what Poll uses.
            input = client.Input;
            tags = client.Tags;
            name = client.Name;
            alarmNode = client.AlarmNode;

            timerDelegate = Poll;
            // UpdateRate is taken as seconds, so 2 gives a 2000 ms period. The first tick comes
            // after 5000 ms, and with a period of 0 the timer fires only once.
            pollInterval = client.UpdateRate*1000;
            pollTimer = new Timer(timerDelegate, autoEvent, 5000, pollInterval);
        }

        /// <summary>
        /// Raised from Poll on a thread-pool thread, as are both data events below, so subscribers
        /// must not assume the creating thread.
        /// </summary>
        public event ConnectEventHandler ConnectionChanged;

        public event PDauDataHandler DataChangedCallBack;
        public event DatoObjectHandler DataObjectChangedCallBack;

        /// <summary>
        /// Disposing the timer stops further ticks but does not wait for a tick already running,
        /// which may still be using the worker when Stop is called.
        /// </summary>
        public void CleanUp()
        {
            if (pollTimer != null)
                pollTimer.Dispose();
            worker.Stop();
        }

        public void ResetConnection()
        {
            // Makes the next tick that completes without an exception raise ConnectionChanged with
            // Connected, even if no disconnect was reported.
            running = false;
        }

        /// <summary>
        /// Test mode that produces one item per tag with a uniform value in [0, 1) and the current
        /// UTC time. Items are keyed like the worker's: the tag's MeasurementKey when Setup is set,
        /// otherwise NodeName/SetupNo, so node A with setup 3 gives A/3.
        /// </summary>
        private void DoRandomRequest()
        {
            var dataItems = new System.Collections.ArrayList();
            var rnd = new Random();
            // The foreach casts each tag to OPCMeasurementTag, so any other MeasurementTag type
            // throws InvalidCastException, which Poll's general catch logs.
            foreach (OPCMeasurementTag t in tags)
            {
                var item = new ScalarDataItem
                           {
                               ClientHandle =
                                   (t.Setup != null) ? t.Setup.MeasurementKey : t.NodeName + "/" + t.SetupNo,
                               Timestamp = DateTime.Now.ToUniversalTime(),
                               Value = rnd.NextDouble()
                           };

                dataItems.Add(item);
            }
            if (dataItems.Count > 0)
                if (DataChangedCallBack != null)
                    DataChangedCallBack((ScalarDataItem[]) dataItems.ToArray(typeof (ScalarDataItem)));
        }

        /// <summary>
        /// Read stores the cache values in the worker's lists, so its return value is not needed;
        /// HandleCallBackData then drains and forwards them. When the group read fails, Read throws
        /// and nothing is forwarded this tick.
        /// </summary>
        private void DoReadRequest()
        {
            worker.Read();
            HandleCallBackData();
        }

        /// <summary>
        /// Drains both worker lists (each call empties them) and forwards only items stamped within
        /// the accepted offset of the current UTC time. Returns the unfiltered measurement count,
        /// which the callers here ignore.
        /// </summary>
        private int HandleCallBackData()
        {
            DateTime t = DateTime.UtcNow;
            List<ScalarDataItem> measurementList = worker.GetCallbackList();
            List<DataObjectItem> alarmList = worker.GetAlarmList();
            var filteredMeasurementList = new List<ScalarDataItem>();
            var filteredAlarmList = new List<DataObjectItem>();
            // Offset in hours, read on every call. Blank or unparsable text (parsed with the
            // current culture) falls back to 3.
            string offsetSetting = Appreader.GetApplicationValue("OPCOffsetTimeAcceptLevel");
            double offsettime = 3;
            if (!string.IsNullOrWhiteSpace(offsetSetting))
                if (!double.TryParse(offsetSetting, out offsettime))
                    offsettime = 3;
            if (measurementList.Count > 0)
            {
                foreach (ScalarDataItem item in measurementList)
                {
                    // With an offset of 3 and a current time of 12:00 UTC, 08:30 is discarded
                    // (11:30 < 12:00), 14:00 is kept, and 15:30 is discarded (12:00 < 12:30). A
                    // negative offset makes one of the two tests true for every timestamp, so
                    // every item is discarded.
                    if (t < item.Timestamp - TimeSpan.FromHours(offsettime) ||
                        item.Timestamp + TimeSpan.FromHours(offsettime) < t)
                        Log.Warn(
                            string.Format(@"Discarding OPC Item {0} timestamp: {1}-{2} utctime is: {3}-{4}",
                                          item.ClientHandle,
                                          item.Timestamp.ToLongDateString(), item.Timestamp.ToLongTimeString(),
                                          t.ToLongDateString(), t.ToLongTimeString()));
                    else
                        filteredMeasurementList.Add(item);
                }
                // Raised with an empty array when every item was filtered out; skipped only when
                // the worker had no items at all.
                if (DataChangedCallBack != null)
                    DataChangedCallBack(filteredMeasurementList.ToArray());
            }
            if (alarmList.Count > 0)
            {
                foreach (DataObjectItem item in alarmList)
                {
                    if (t < item.Timestamp - TimeSpan.FromHours(offsettime) ||
                        item.Timestamp + TimeSpan.FromHours(offsettime) < t)
                        Log.Warn(
                            string.Format(@"Discarding OPC Item {0} timestamp: {1}-{2} utctime is: {3}-{4}",
                                          item.ClientHandle,
                                          item.Timestamp.ToLongDateString(), item.Timestamp.ToLongTimeString(),
                                          t.ToLongDateString(), t.ToLongTimeString()));
                    else
                        filteredAlarmList.Add(item);
                }
                // Same rule as for measurements: raised with an empty array when all alarms were
                // discarded.
                if (DataObjectChangedCallBack != null)
                    DataObjectChangedCallBack(filteredAlarmList.ToArray());
            }
            return measurementList.Count;
        }

        /// <summary>
        /// Unknown and Failed trigger a full Init, which throws OPCException on failure. Working
        /// runs Keepalive, which marks the worker Failed and throws on failure, so the next tick
        /// reinitialises. Initialising and ConfigurationError are left alone, so a configuration
        /// error is not retried here.
        /// </summary>
        private void DoKeepAlive()
        {
            switch (worker.WorkerState)
            {
                case OPCWorkerState.Unknown:
                    worker.Init(client);
                    break;
                case OPCWorkerState.Initialising:
                    break;
                case OPCWorkerState.Failed:
                    worker.Init(client);
                    break;
                case OPCWorkerState.ConfigurationError:
                    break;
                case OPCWorkerState.Working:
                    worker.Keepalive();
                    break;
            }
        }

        /// <summary>
        /// The Poll method is polling the OPC server for values in corrresponding modes (directions) and defined sampling time,
        /// additional methods are connection status update and check for running state
        /// </summary>
        /// <param name="state"></param>
        private void Poll(Object state)
        {                                         
            Log.Debug(string.Format("Checking status {0}.", ++invokeCount));
            // Set only after the dead lock check passes; while it is false, the finally block
            // resets invokeCount.
            var overlapping = false;

            // Handle dead lock situation
            try
            {
                // invokeCount is reset to 0 in finally by the tick that ran, so it goes above 1
                // only while a tick is still running; overlapping ticks return early and leave it.
                if (invokeCount > 1000)
                {
                    Log.Error("Poll detected dead lock");
                    // Caught by the general catch below, which reports Disconnected. Because
                    // overlapping is still false, the finally resets invokeCount, so the next tick
                    // runs even if the stuck tick has not returned. With a 2000 ms period this
                    // takes about 2000 seconds of one tick not finishing.
                    throw new ApplicationException("Poll: try to emergency repair dead lock situation");
                }
                overlapping = invokeCount > 1;
                if (overlapping)
                    return;
                // No tags means nothing to poll, and ConnectionChanged is not raised.
                if ((tags == null) || (tags.Length == 0))
                    return;
                switch (input)
                {
                    case InputType.Disabled:
                        return;
                    case InputType.OPCReadRequest:
                        // check running state and do keepalive
                        DoKeepAlive();
                        // Only a worker in Working reads; if Init has just succeeded inside
                        // DoKeepAlive, the read happens in the same tick.
                        if (worker.WorkerState.Equals(OPCWorkerState.Working))
                        {
                            DoReadRequest();
                        }
                        break;
                    case InputType.RandomTest:
                        DoRandomRequest();
                        break;
                    case InputType.OPCCallbackRequest:
                        // check running state and do keepalive
                        DoKeepAlive();
                        // In callback mode, values arrive through the worker's DataChanged handler
                        // between ticks; this only forwards what has accumulated.
                        if (worker.WorkerState.Equals(OPCWorkerState.Working))
                        {
                            HandleCallBackData();
                        }
                        break;
                }
                // Reached when any mode except Disabled finishes without throwing, including
                // RandomTest and worker states where nothing was read. Connected therefore means
                // no exception occurred, not that a read succeeded.
                if (!running)
                {
                    running = true;
                    if (ConnectionChanged != null)
                        ConnectionChanged(name, alarmNode, ConnectionState.Connected);
                    Log.ErrorFormat("Poll: ConnectionStateChange {0} ", ConnectionState.Connected);
                }
            }
            catch (OPC.OPCException ex)
            {
                // OPCException comes from Init failing inside DoKeepAlive.
                Log.WarnFormat("OPC exception: {0}", "HRESULTS.E_FAIL" + ex.Message);
                if (running)
                {
                    running = false;
                    if (ConnectionChanged != null)
                        ConnectionChanged(name, alarmNode, ConnectionState.Disconnected);
                    Log.ErrorFormat("Poll: ConnectionStateChange {0} ", ConnectionState.Disconnected);
                }
            }
            catch (Exception ex)
            {
                // Keepalive and Read rethrow their failures as plain Exception, so failures of a
                // Working worker end up here, as does the dead lock exception.
                Log.WarnFormat("Poller: exception {0}{1}", ex.GetType(), ex.Message);
                if (running)
                {
                    running = false;
                    if (ConnectionChanged != null)
                        ConnectionChanged(name, alarmNode, ConnectionState.Disconnected);
                    Log.ErrorFormat("Poll: ConnectionStateChange {0} ", ConnectionState.Disconnected);
                }
            }
            finally
            {
                if (!overlapping)
                    invokeCount = 0;
            }
        }
    }
}
