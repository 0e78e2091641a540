namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// Sends requests to the server and reports how well the connection is doing.
    /// </summary>
    public interface IRequestService
    {
        bool ServerConnectionOkCheck { get;}

        /// <summary>
        /// returns a number between -1 and 1 (Indicating random behaviour) that shows how many of the Request were NOK since the GUI started
        /// </summary>
        double ServerState { get; }

        event Request.DelegateForRequest ActiveRequestsEvent;

        /// <summary>
        /// The caller chooses per request whether it runs synchronously or in the background.
        /// </summary>
        void BeginRequest(Request request, bool isSynchronous);

        void ShowRequestView();
    }
}
