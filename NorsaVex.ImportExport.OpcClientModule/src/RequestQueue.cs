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

        public void Add(OpcRequest req)
        {
            mtx.WaitOne();
            reqQueue.Enqueue(req);
            mtx.ReleaseMutex();
        }

        public OpcRequest Remove()
        {
            mtx.WaitOne();
            // Released also when Dequeue throws on an empty queue, so Add and Remove on other
            // threads do not wait for ever.
            try
            {
                return (OpcRequest)reqQueue.Dequeue();
            }
            finally
            {
                mtx.ReleaseMutex();
            }
        }
    }
}
