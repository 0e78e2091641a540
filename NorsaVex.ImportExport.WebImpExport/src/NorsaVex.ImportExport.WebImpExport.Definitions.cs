using log4net;


namespace NorsaVex.ImportExport.WebImpExport
{
    public enum ActionType
    {
        ReportError,

        ReportWarning,

        ReportInformation,

        ReportInformationSendAlarm,

        DoNothing
    }



    /// <summary>
    /// Values run from fatal (0) up to OK (4), and each failure level has an "already reported"
    /// follow-up state, so keep this numbering and order when adding members.
    /// </summary>
    public enum TransmitStatus
    {
        FatalErrorState = 0,
        FatalErrorAllreadyReported = 1,
        WarningState = 2,
        WarningAllreadyReported = 3,
        OkState = 4
    }

    public enum CommError
    {
        // ========= communication errors ===============================
	    CommunicationException  = (-10000),
	    CommunicationStopped    = (-666),
    	FutureTimestamp         = (-777),
	    UnableToOpenDB          = (-888),
    	IllegalHeader           = (-999),
	    NothingToSend			= (-2),
	    NoError					= 0,    /* no error at all */
	    RequstPartiallyOrNotAccepted = 1    /* requst partially accepted or not accepted at all: see details in array 'earr' */
    }
}
