/*
 * Runs a five-state table that turns each CommError outcome into an ActionType and a next
 * TransmitStatus. The constructor builds one Hashtable per state, keyed by CommError with
 * StateTableEntry values, stores them in a table keyed by TransmitStatus, and starts in OkState.
 * Each Next call looks up the input in the current state's entries and swaps CurrentState to a
 * StateTable wrapping the next state's entries. It then returns the action for the caller to carry
 * out. The two "already reported" states make a repeated error or warning yield DoNothing, so a
 * persisting fault is reported once until NoError brings the machine back to OkState.
 */
using System;
using System.Collections;



namespace NorsaVex.ImportExport.WebImpExport
{
    #region StateTableEntry class
    /// <summary>
    /// Represent one input/state/action - row in state transisions
    /// </summary>
    public class StateTableEntry
    {
        /// <summary>
        /// Next state when the input arg is found in state
        /// </summary>
        public TransmitStatus NextState { get; private set; }

        /// <summary>
        /// Action to do when the input arg is found in state
        /// </summary>
        public ActionType Action { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nextState">Next state</param>
        /// <param name="action">Action to perform</param>
        public StateTableEntry(TransmitStatus nextState, ActionType action)
        {
            NextState = nextState;
            Action = action;
        }
    }
    #endregion StateTableEntry class

    #region StateTable class
    /// <summary>
    /// Describes state and all allowed transisions
    /// </summary>
    public class StateTable
    {
        /// <summary>
        /// StateMachine never assigns this after construction; each transition builds a new
        /// StateTable instead.
        /// </summary>
        public TransmitStatus State { get; set; }

        /// <summary>
        /// Maps CommError to StateTableEntry; StateMachine passes in the same Hashtable instance it
        /// keeps in its table.
        /// </summary>
        public Hashtable StateEntries { get; private set; }

        public StateTable(TransmitStatus state, Hashtable entries)
        {
            State = state;
            StateEntries = entries;
        }
    }
    #endregion StateTable class

    #region StateMachine class

    /// <summary>
    /// Small FSM for transitions between states
    /// </summary>
    public class StateMachine
    {
        #region Private variables

        /// <summary>
        /// Scratch reference: it holds each state's Hashtable while the constructor fills it, and
        /// afterwards Next points it at the entries of the state just entered.
        /// </summary>
        private Hashtable entries;
        /// <summary>
        /// Maps each TransmitStatus to that state's CommError Hashtable; filled once in the
        /// constructor and only read afterwards.
        /// </summary>
        private readonly Hashtable table = new Hashtable();

        /// <summary>
        /// Public so callers can read CurrentState.State; Next reads its StateEntries for the
        /// lookup, so assigning it from outside changes which rows the next transition uses.
        /// </summary>
        public StateTable CurrentState;
        #endregion Private variables

        #region Constructor

        /// <summary>
        /// Initializes the state machine
        /// </summary>
        public StateMachine()
        {
            #region Ok State entries

            // In OkState, success or nothing to send stays quiet. A rejected request moves to
            // WarningState with ReportWarning, and the five hard failures move to FatalErrorState
            // with ReportError.
            entries = new Hashtable();
            
            
            
            entries.Add(CommError.NoError, new StateTableEntry(TransmitStatus.OkState,
                                                               ActionType.DoNothing));

            entries.Add(CommError.NothingToSend, new StateTableEntry(TransmitStatus.OkState,
                                                                   ActionType.DoNothing));
        
            entries.Add(CommError.RequstPartiallyOrNotAccepted, new StateTableEntry(TransmitStatus.WarningState,
                                                                         ActionType.ReportWarning));

            entries.Add(CommError.CommunicationException, new StateTableEntry(TransmitStatus.FatalErrorState, ActionType.ReportError));
                                                                              
            entries.Add(CommError.UnableToOpenDB, new StateTableEntry(TransmitStatus.FatalErrorState, ActionType.ReportError));
                                                                              
            entries.Add(CommError.CommunicationStopped, new StateTableEntry(TransmitStatus.FatalErrorState, ActionType.ReportError));
                                                                              
            entries.Add(CommError.FutureTimestamp, new StateTableEntry(TransmitStatus.FatalErrorState, ActionType.ReportError));
                                                                              
            entries.Add(CommError.IllegalHeader, new StateTableEntry(TransmitStatus.FatalErrorState, ActionType.ReportError));
                                                                              
            // Each state gets a new Hashtable because table stores the reference; refilling one
            // instance would leave every state sharing the rows written last.
            table.Add(TransmitStatus.OkState, entries);

            #endregion Ok State entries

            #region FatalErrorAllreadyReported State entries

            // Entered after a fatal error has been reported. Repeated hard failures or
            // NothingToSend stay here doing nothing. NoError returns to OkState with
            // ReportInformation, and a rejected request moves to WarningState with ReportWarning.
            entries = new Hashtable();
            entries.Add(CommError.NoError, new StateTableEntry(TransmitStatus.OkState,
                                                               ActionType.ReportInformation));

            entries.Add(CommError.NothingToSend, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported,
                                                                     ActionType.DoNothing));
            
            entries.Add(CommError.RequstPartiallyOrNotAccepted, new StateTableEntry(TransmitStatus.WarningState,
                                                                                    ActionType.ReportWarning));

            entries.Add(CommError.CommunicationException, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported, 
                                                                              ActionType.DoNothing));
                                                                              
            entries.Add(CommError.UnableToOpenDB, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported, 
                                                                              ActionType.DoNothing));
                                                                              
            entries.Add(CommError.CommunicationStopped, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported, 
                                                                              ActionType.DoNothing));
                                                                              
            entries.Add(CommError.FutureTimestamp, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported, 
                                                                              ActionType.DoNothing));
                                                                              
            entries.Add(CommError.IllegalHeader, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported, 
                                                                              ActionType.DoNothing));

            table.Add(TransmitStatus.FatalErrorAllreadyReported, entries);

            #endregion FatalErrorAllreadyReported State entries

            #region FatalError State entries

         


            // FatalErrorState lasts for one input only, since each of the eight inputs leads out
            // of it. NoError goes to OkState and a rejection to WarningState, both with
            // ReportInformationSendAlarm; anything else goes to FatalErrorAllreadyReported with
            // DoNothing. Trace: OkState plus CommunicationException gives ReportError and
            // FatalErrorState; a second CommunicationException gives DoNothing and
            // FatalErrorAllreadyReported; a later NoError gives ReportInformation and OkState.
            entries = new Hashtable();
            entries.Add(CommError.NoError, new StateTableEntry(TransmitStatus.OkState,
                                                               ActionType.ReportInformationSendAlarm));

            entries.Add(CommError.NothingToSend, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported,
                                                               ActionType.DoNothing));
            
            entries.Add(CommError.RequstPartiallyOrNotAccepted, new StateTableEntry(TransmitStatus.WarningState,
                                                                                    ActionType.ReportInformationSendAlarm));

            entries.Add(CommError.CommunicationException, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported,
                                                                              ActionType.DoNothing));
            
            entries.Add(CommError.UnableToOpenDB, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported,
                                                                              ActionType.DoNothing));
            
            entries.Add(CommError.CommunicationStopped, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported, 
                                                                              ActionType.DoNothing));
            
            entries.Add(CommError.FutureTimestamp, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported, 
                                                                              ActionType.DoNothing));
            
            entries.Add(CommError.IllegalHeader, new StateTableEntry(TransmitStatus.FatalErrorAllreadyReported, 
                                                                              ActionType.DoNothing));
                                                                              
            table.Add(TransmitStatus.FatalErrorState, entries);
            #endregion FatalError State entries

            #region WarningAllreadyReported State entries

            // Repeated rejections and NothingToSend stay here silently. Hard failures escalate to
            // FatalErrorState with ReportError, and NoError returns to OkState with
            // ReportInformation.
            entries = new Hashtable();
            entries.Add(CommError.NoError, new StateTableEntry(TransmitStatus.OkState,
                                                               ActionType.ReportInformation));

            entries.Add(CommError.NothingToSend, new StateTableEntry(TransmitStatus.WarningAllreadyReported,
                                                                     ActionType.DoNothing));
            
            entries.Add(CommError.RequstPartiallyOrNotAccepted, new StateTableEntry(TransmitStatus.WarningAllreadyReported,
                                                                                    ActionType.DoNothing));
            
            entries.Add(CommError.CommunicationException, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
            
            entries.Add(CommError.UnableToOpenDB, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
            
            entries.Add(CommError.CommunicationStopped, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
            
            entries.Add(CommError.FutureTimestamp, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
            
            entries.Add(CommError.IllegalHeader, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
                                                                              
            table.Add(TransmitStatus.WarningAllreadyReported, entries);

            #endregion WarningAllreadyReported State entries

            #region Warning State entries

            // Same as WarningAllreadyReported, except that a rejection or NothingToSend moves on
            // into WarningAllreadyReported. The warning is therefore issued once: OkState plus
            // RequstPartiallyOrNotAccepted gives ReportWarning and WarningState, and the same
            // input again gives DoNothing and WarningAllreadyReported.
            entries = new Hashtable();
            entries.Add(CommError.NoError, new StateTableEntry(TransmitStatus.OkState,
                                                               ActionType.ReportInformation));

            entries.Add(CommError.NothingToSend, new StateTableEntry(TransmitStatus.WarningAllreadyReported,
                                                                     ActionType.DoNothing));
           
            entries.Add(CommError.RequstPartiallyOrNotAccepted, new StateTableEntry(TransmitStatus.WarningAllreadyReported,
                                                                                    ActionType.DoNothing));
            entries.Add(CommError.CommunicationException, new StateTableEntry(TransmitStatus.FatalErrorState,
                                                                              ActionType.ReportError));
           
            entries.Add(CommError.UnableToOpenDB, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
           
            entries.Add(CommError.CommunicationStopped, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
           
            entries.Add(CommError.FutureTimestamp, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
           
            entries.Add(CommError.IllegalHeader, new StateTableEntry(TransmitStatus.FatalErrorState, 
                                                                              ActionType.ReportError));
                                                                              
            // All five states now have rows for the same eight CommError values, so any of those
            // eight is a valid input in any state.
            table.Add(TransmitStatus.WarningState, entries);

            #endregion Warning State entries

            //set current state to Ok state
            CurrentState = new StateTable(TransmitStatus.OkState, table[TransmitStatus.OkState] as Hashtable);

        }

        #endregion Constructor

        #region Public methods
        
        /// <summary>
        /// Transisition on state and given input
        /// </summary>
        /// <param name="inputArg">Used to find out the next state</param>
        /// <returns>Action to perform when the transition has been made</returns>
        public ActionType Next(CommError inputArg)
        {
            // The input must be one of those eight values; any other key makes the Hashtable
            // indexer return null, reading Action then throws NullReferenceException, and
            // CurrentState stays unchanged.
            ActionType nextAction =((StateTableEntry) CurrentState.StateEntries[inputArg]).Action;
            TransmitStatus nextState = ((StateTableEntry) CurrentState.StateEntries[inputArg]).NextState;


          
            // Every next state named in the rows is a key of table, so this lookup finds the rows
            // that the following call will use.
            entries = (Hashtable)table[nextState];
            CurrentState = new StateTable(nextState, entries);
            
            // The action belongs to the transition just made, so when the caller performs it,
            // CurrentState already shows the new state.
            return nextAction;
        }
        

        #endregion Public methods
    }
    #endregion StateMachine
}
