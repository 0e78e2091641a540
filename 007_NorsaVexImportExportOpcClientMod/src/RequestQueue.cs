using System.Collections;

using System.Threading;

namespace NorsaVex.ImportExport.OpcClientModule
{
    /// <summary>
    /// Wraps a non-generic Queue with a Mutex so Add and Remove from different threads do not
    /// interleave.
    /// </summary>
    public class RequestQueue
    {
        private readonly Queue reqQueue;

        private readonly Mutex mtx;

        public RequestQueue()
        {
            reqQueue = new Queue();
            mtx = new Mutex();
        }

        public int Count()
        {
            return reqQueue.Count;
        }

        public void Add(Command req)
        {
            mtx.WaitOne();
            reqQueue.Enqueue(req);
            mtx.ReleaseMutex();
        }

        public OpcRequest Remove()
        {
            mtx.WaitOne();
            // Items are stored as Command but read back as OpcRequest, so the cast only succeeds
            // when the queued object is an OpcRequest.
            var opcReq = (OpcRequest)reqQueue.Dequeue();
            mtx.ReleaseMutex();

            return opcReq;
        }
    }
}
