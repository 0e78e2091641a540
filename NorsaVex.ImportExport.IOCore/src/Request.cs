/*
 * Base for requests executed through an IRequestService. A caller sets RequestService, and
 * BeginSync or BeginAsync marks the request Queued and hands it to the service.
 * DoRequestCalledFromController then runs the subclass's DoRequest and drives the remaining
 * states. State moves Initialized, Queued, InProgress, Finished; each step stamps its time and
 * raises StateChangedEvent, and FinishedEvent follows the last step. For async requests the
 * InProgress and Finished steps are marshalled onto the thread behind Global.threadsyn, waiting up
 * to five minutes each. Exceptions from DoRequest become TimeOut or Error results and do not
 * propagate.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading;

using log4net;

namespace NorsaVex.ImportExport.IOCore
{
    public abstract class Request
    {
        #region Static Fields

        private static readonly ILog log =
            LogManager.GetLogger(typeof(Request));

        #endregion

        #region Constructors and Destructors

        protected Request()
        {
            // Initialized is set directly here and never through StateChanged, so no event fires
            // and no timestamp beyond timeInitialized is stamped.
            state = States.Initialized;
            finishedResult = FinishedResults.NotFinished;
        }

        #endregion

        #region Enums

        public enum FinishedResults
        {
            NotFinished, 

            Ok, 

            TimeOut, 

            Error
        }

        public enum States
        {
            Initialized, 

            Queued, 

            InProgress, 

            Finished
        }

        #endregion

        #region Delegates

        public delegate void DelegateForRequest(Request request);

        private delegate void BeginOfRequestHandler(DateTime timestamp);

        private delegate void EndOfRequestHandler(FinishedResults result, DateTime timestamp);

        #endregion

        #region Fields

        private bool asyncRequest;

        private FinishedResults finishedResult;

        public DateTime timeFinished;

        /// <summary>
        /// Set by the field initializer when the object is created. The other three timestamps hold
        /// DateTime.MinValue until their state is reached, and ToString prints them that way.
        /// </summary>
        public DateTime timeInitialized = DateTime.Now;

        public DateTime timeInProgress;

        public DateTime timeQueued;

        private States state;

        #endregion

        #region Properties

        public States State
        {
            get
            {
                return state;
            }
        } 
        public FinishedResults FinishedResult
        {
            get
            {
                return finishedResult;
            }
        }

        public DateTime TimeInitialized
        {
            get
            {
                return timeInitialized;
            }
        } 

        public DateTime TimeQueued
        {
            get
            {
                return timeQueued;
            }
        } 

        public DateTime TimeInProgress
        {
            get
            {
                return timeInProgress;
            }
        } 

        public DateTime TimeFinished
        {
            get
            {
                return timeFinished;
            }
        } 

        public IRequestService RequestService
        {
            get
            {
                return requestService;
            }
            set
            {
                requestService = value;
            }
        }

        #endregion

        #region Public Methods

        public void BeginAsync()
        {
            // Debug.Assert is compiled out of release builds. There, a null RequestService fails
            // at the BeginRequest call below instead.
            Debug.Assert(
                RequestService != null, 
                "You must initialise the actual implementation of the Request Class before using the Request Plugin");

            // Queued is recorded and its events fire before the service sees the request, so
            // handlers observe Queued even if the service finishes the request inside
            // BeginRequest.
            StateChanged(States.Queued, DateTime.Now);

            // Must be set before BeginRequest, because beginOfRequest and endOfRequest read it to
            // decide whether to marshal.
            asyncRequest = true;
            RequestService.BeginRequest(this, false);
        }

        public void BeginSync()
        {
            Debug.Assert(
                RequestService != null, 
                "You must initialise the actual implementation of the Request Class before using the Request Plugin");

            StateChanged(States.Queued, DateTime.Now);

            asyncRequest = false;
            // asyncRequest false keeps both later state changes on whichever thread runs the
            // request.
            RequestService.BeginRequest(this, true);
        }

        public void DoRequestCalledFromController()
        {
            // NotFinished doubles as "no exception seen": any value still NotFinished after the
            // try becomes Ok.
            FinishedResults reqFinishedResult = FinishedResults.NotFinished;

            log.Info("Executing: " + ToString());

            // Logged first, so the log line shows the state before InProgress, for example
            // "GetData: QUEUED Timestamps: ...".
            beginOfRequest(DateTime.Now);

            try
            {
                DoRequest();
            }
            catch (WebException wex)
            {
                log.Error("Exception during server-request: " + wex.ToString());

                // Only a WebException with status Timeout maps to TimeOut; other web failures,
                // such as ConnectFailure, map to Error.
                if (wex.Status == WebExceptionStatus.Timeout) reqFinishedResult = FinishedResults.TimeOut;
                else reqFinishedResult = FinishedResults.Error;
            }
            catch (Exception ex)
            {
                log.Error("Exception during server-request: " + ex.ToString());

                reqFinishedResult = FinishedResults.Error;
            }

            if (reqFinishedResult == FinishedResults.NotFinished) reqFinishedResult = FinishedResults.Ok;

            // Runs whether DoRequest returned or threw, so a failed request still reaches Finished
            // with its result.
            endOfRequest(reqFinishedResult, DateTime.Now);
        }

        public string GetShortType()
        {
            // Only this namespace prefix is removed; types elsewhere keep their full name. For
            // example, "NorsaVex.Compass.ServerCommunication.Requests.GetData" becomes "GetData".
            return GetType().ToString().Replace("NorsaVex.Compass.ServerCommunication.Requests.", string.Empty);
        }

        public override string ToString()
        {
            // Timestamps appear in state order, initialized to finished, with unreached ones
            // printed as DateTime.MinValue.
            return GetShortType() + ": " + state.ToString().ToUpper() + " " + "Timestamps: " + timeInitialized.ToString()
                         + " -> " + timeQueued.ToString() + " -> " + timeInProgress.ToString() + " -> "
                         + timeFinished.ToString();
        }

        public event DelegateForRequest FinishedEvent;

        public event DelegateForRequest StateChangedEvent;


        #endregion

        #region Methods

        private void endOfRequest(FinishedResults result, DateTime timestamp)
        {
            ISynchronizeInvoke sync = Global.threadsyn;
            // Marshals only for async requests and only when called off the sync object's thread.
            // The re-invoked call then finds InvokeRequired false and takes the else branch. For
            // async requests Global.threadsyn must be set, since it is dereferenced here.
            if (asyncRequest && sync.InvokeRequired)
            {
                IAsyncResult ar = sync.BeginInvoke(new EndOfRequestHandler(endOfRequest), new object[] { result, timestamp });
                Thread.Sleep(0);
                // Blocks the worker for up to five minutes. On timeout the message is printed and
                // EndInvoke is skipped, so the state change may still run later on the target
                // thread.
                ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(5), false);
                if (!ar.IsCompleted) Console.WriteLine("Request is not completed");
                else sync.EndInvoke(ar);
                ar.AsyncWaitHandle.Close();
            }
            else
            {
                try
                {
                    // finishedResult is set before StateChanged, so FinishedEvent handlers read
                    // the final result.
                    finishedResult = result;
                    StateChanged(States.Finished, timestamp);
                }
                catch (Exception ex)
                {
                    // A handler exception is logged and swallowed; state is already Finished
                    // because StateChanged assigns it before raising events.
                    string msg = "Unhandled exception while starting request: " + ex.ToString();
                    Debug.Assert(false, msg);
                    log.Error(msg);
                }
            }
        }

        /// <summary>
        /// Subclasses do their work here. Returning normally gives Ok; a WebException with Timeout
        /// status gives TimeOut; any other exception gives Error.
        /// </summary>
        protected abstract void DoRequest();

        private void beginOfRequest(DateTime timestamp)
        {
            ISynchronizeInvoke sync = Global.threadsyn;
            // Same marshalling rule as endOfRequest, applied to the InProgress transition.
            if (asyncRequest && sync.InvokeRequired)
            {
                IAsyncResult ar = sync.BeginInvoke(new BeginOfRequestHandler(beginOfRequest), new object[] { timestamp });
                Thread.Sleep(0);
                ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(5), false);
                if (!ar.IsCompleted) Console.WriteLine("Somethng happens");
                else sync.EndInvoke(ar);
                ar.AsyncWaitHandle.Close();
            }
            else
            {
                try
                {
                    StateChanged(States.InProgress, timestamp);
                }
                catch (Exception ex)
                {
                    string msg = "Unhandled exception while starting request: " + ex.ToString();
                    Debug.Assert(false, msg);
                    log.Error(msg);
                }
            }
        }

        private void StateChanged(States newState, DateTime timestamp)
        {
            // State is assigned before the timestamp and the events, so handlers see the new state
            // together with its time.
            state = newState;
            switch (newState)
            {
                case States.Queued:
                    timeQueued = timestamp;
                    break;
                case States.InProgress:
                    timeInProgress = timestamp;
                    break;
                case States.Finished:
                    timeFinished = timestamp;
                    break;
                // Only Queued, InProgress and Finished are passed in by this class.
                default:
                    Debug.Assert(false, "Request.StateChanged: Unknown state");
                    break;
            }

            onStateChanged();

            // FinishedEvent fires after StateChangedEvent and only on the Finished transition.
            if (newState == States.Finished && FinishedEvent != null) 
                FinishedEvent(this);

        }

        /// <summary>
        /// Backing field for RequestService; protected, so subclasses can assign it directly.
        /// </summary>
        protected IRequestService requestService = null;

        private void onStateChanged()
        {
            if (StateChangedEvent != null) StateChangedEvent(this);
        }

        #endregion
    }
}
