/*
 * Runs queued parameterless delegates on a fixed pool of threads. All queue access and signalling
 * use the monitor on the queue's SyncRoot. AddJob enqueues a job and pulses one waiting thread,
 * and each thread stays blocked in NextJob until a job arrives or the worker stops. A running-job
 * count lets WaitAndShutDown wait for the queue to drain and then for running jobs to end, pumping
 * Windows Forms messages meanwhile. It then sets the stop flag and wakes every thread.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using log4net;

namespace NorsaVex.ImportExport.Modbus
{
    public class BackgroundWorker
    {
        public delegate void StartMeUp();
        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(BackgroundWorker));
        
        /// <summary>
        /// Jobs taken from the queue but not yet finished; changed only through Interlocked.
        /// </summary>
        int noRunningJobs = 0;
        Queue jobQueue = new Queue();
        bool stopped = false;

        /// <summary>
        /// The threads are foreground threads, so they keep the process alive until WaitAndShutDown
        /// stops them. With maxThreads of zero or less, no thread starts and queued jobs are never
        /// taken.
        /// </summary>
        public BackgroundWorker(int maxThreads)
        {
            for (int i = 0; i < maxThreads; i++)
            {
                Thread t = new Thread(new ThreadStart(ThreadLoop));
                t.Name = "BackgroundWorker Thread " + i;
                t.Start();
            }
        }

        public void AddJob(StartMeUp job)
        {
            lock (jobQueue.SyncRoot)
            {
                jobQueue.Enqueue(job);
                Monitor.Pulse(jobQueue.SyncRoot);
                Log.Debug(string.Format("Background add job: Job count is {0}", jobQueue.Count));
            }
        }

        public void WaitAndShutDown()
        {
            // wait for available job to execute
            Queue q = Queue.Synchronized(jobQueue);
            while (q.Count > 0)
            {
                lock (jobQueue.SyncRoot)
                {
                    Monitor.Pulse(jobQueue.SyncRoot);
                }
                Application.DoEvents();
            }

            // wait for those already executing job to finish
            while (noRunningJobs > 0) Application.DoEvents();

            // tell threads to die
            stopped = true;
            lock (jobQueue.SyncRoot)
            {
                Monitor.PulseAll(jobQueue.SyncRoot);
            }
        }

        private void EmptyJob()
        {
        }

        private StartMeUp NextJob
        {
            get
            {
                StartMeUp job;
                lock (jobQueue.SyncRoot)
                {
                    while (jobQueue.Count == 0 && !stopped)
                    {
                        Monitor.Wait(jobQueue.SyncRoot);
                    }

                    if (stopped)
                        job = EmptyJob;
                    else
                        job = (StartMeUp)jobQueue.Dequeue();
                    // Counted while the queue is still locked, so a job that has left the queue is
                    // already running by the count that WaitAndShutDown waits on.
                    Interlocked.Increment(ref noRunningJobs);
                }
                return job;
            }
        }

        /// <summary>
        /// A throwing job is logged and the loop goes on, and the count is lowered for it as well.
        /// After a stop, NextJob hands back the no-op EmptyJob, so the increment and decrement stay
        /// paired before the loop exits.
        /// </summary>
        private void ThreadLoop()
        {
            while (!stopped)
            {
                StartMeUp job = NextJob;
                try
                {
                    job();
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Background job failed: {0}", ex.Message));
                }
                Interlocked.Decrement(ref noRunningJobs);
                Log.Debug(string.Format("Background start next job: Job count is {0}", jobQueue.Count));
            }
        }
    }
}
