/*
 * Gathers request timing and outcome statistics by subscribing to each monitored request's state
 * changes. MonitorRequest hooks the handler. On each transition the handler records the peak
 * active and in-progress counts reported by the RequestController singleton, adds up queue wait
 * and server time in milliseconds, and tallies outcomes. A request detaches itself when it reaches
 * Finished. The averages and ServerState return -1 until there is data, and ToString lists every
 * figure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.ImportExport.IOCore;
using log4net;
using System.Collections;

namespace NorsaVex.ImportExport.Modbus
{
    public class StatisticsComputer
    {
        private int maxActiveRequests = 0;
        private int maxInProgressRequests = 0;

        private long noQueued = 0;
        private long sumTimeQueue = 0;
        private long noOk = 0;
        private long noFailed = 0;
        private long sumTimeServer = 0;
        /// <summary>
        /// Holds the outcomes of at most the five most recent finished requests, and is locked on
        /// its SyncRoot while being filled or counted.
        /// </summary>
        private Queue finishedResultQueue = new Queue();

        internal StatisticsComputer()
        {
        }

        /// <summary>
        /// Transitions that occur before this subscription are not seen, so the request should be
        /// registered while still new.
        /// </summary>
        internal void MonitorRequest(Request request)
        {
            request.StateChangedEvent += new Request.DelegateForRequest(requestChanged);
        }

        /// <summary>
        /// Both operands are long, so the average is truncated before widening to double: for
        /// example, 7 ms over 2 requests gives 3.
        /// </summary>
        public double AvgQueue { get { if (noQueued == 0) return -1; else return sumTimeQueue / noQueued; } }
        /// <summary>
        /// Divides the total server time by all finished requests, whether Ok or failed, with the
        /// same whole-number truncation.
        /// </summary>
        public double AvgServer { get { if ((noOk + noFailed) == 0) return -1; else return sumTimeServer / (noOk + noFailed); } }
        public double ServerState
        {
            get
            {
                if (finishedResultQueue.Count == 0)
                    return -1;
                else
                {
                    int sum = 0;
                    lock (finishedResultQueue.SyncRoot)
                    {
                        foreach (Request.FinishedResults r in finishedResultQueue)
                            if (r == Request.FinishedResults.Ok)
                                sum++;
                    }
                    // For example, 4 Ok results among the last 5 give 0.8, which ToString shows as
                    // 80 %.
                    return (double)sum / finishedResultQueue.Count;
                }
            }
        }

        public override string ToString()
        {
            string ret = "StatisticsComputer contents:\n";
            ret += "maxActiveRequests: " + maxActiveRequests + "\n";
            ret += "maxInProgressRequests: " + maxInProgressRequests + "\n";
            ret += "noQueued: " + noQueued + "\n";
            ret += "noOk: " + noOk + "\n";
            ret += "noFailed: " + noFailed + "\n";
            ret += "sumTimeQueue: " + sumTimeQueue + " ms\n";
            ret += "sumTimeServer: " + sumTimeServer + " ms\n";
            ret += "AvgQueue: " + AvgQueue + " ms\n";
            ret += "AvgServer: " + AvgServer + " ms\n";
            ret += "ServerState: " + ServerState * 100 + " %\n";
            return ret;
        }

        #region Private functions

        private void requestChanged(Request request)
        {
            switch (request.State)
            {
                case Request.States.Queued:
                    updMaxRequests(); break;
                case Request.States.InProgress:
                    updMaxRequests();
                    // Queue wait is the time from entering Queued to entering InProgress.
                    TimeSpan ts = request.timeInProgress - request.timeQueued;
                    noQueued++;
                    sumTimeQueue += (long)ts.TotalMilliseconds;
                    break;
                case Request.States.Finished:
                    // Removes the handler, so no later change of this request is counted.
                    request.StateChangedEvent -= new Request.DelegateForRequest(requestChanged);
                    updMaxRequests();
                    TimeSpan te = request.timeFinished - request.timeInProgress;
                    sumTimeServer += (long)te.TotalMilliseconds;
                    if (request.FinishedResult == Request.FinishedResults.Ok) noOk++; else noFailed++;
                    lock (finishedResultQueue.SyncRoot)
                    {
                        finishedResultQueue.Enqueue(request.FinishedResult);
                        // Drops the oldest outcome, so only the five most recent count toward
                        // ServerState.
                        if (finishedResultQueue.Count > 5) finishedResultQueue.Dequeue();
                    }
                    break;
            }
        }

        /// <summary>
        /// Peaks are sampled only when a monitored request changes state.
        /// </summary>
        private void updMaxRequests()
        {
            maxActiveRequests = Math.Max(maxActiveRequests, RequestController.Instance.ActiveRequestCount);
            maxInProgressRequests = Math.Max(maxInProgressRequests, RequestController.Instance.InProgressRequestCount);
        }

        #endregion
    }
}
