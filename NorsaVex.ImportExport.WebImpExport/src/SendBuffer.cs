/*
 * Holds pending objects grouped by DateTime in a SortedList, so index 0 is always the earliest
 * time and each key maps to an ArrayList of the objects added for it. Every member locks on the
 * instance, so each single call is atomic. Index-based reads and RemoveAt are separate calls,
 * though, and the positions they use stay valid only while no other call adds or removes keys in
 * between.
 */
using System;
using System.Collections;

using log4net;

namespace NorsaVex.ImportExport.WebImpExport
{
    public class SendBuffer
    {
        /// <summary>
        /// Keys are DateTime and values are ArrayList; a key holds an empty list only after
        /// AddRange with an empty collection.
        /// </summary>
        private readonly SortedList bufferByTime;
        private static readonly ILog Log = LogManager.GetLogger(typeof(SendBuffer));
        
        public SendBuffer()
        {
            bufferByTime = new SortedList();
        }

        /// <summary>
        /// Creates the list for a new time on first use; adding the same object twice stores it
        /// twice.
        /// </summary>
        public void Add(DateTime timeStamp, object obj)
        {
            lock (this)
            {

                if (!bufferByTime.ContainsKey(timeStamp))
                    bufferByTime.Add(timeStamp, new ArrayList());

                ((ArrayList)bufferByTime[timeStamp]).Add(obj);

            }
        }

        /// <summary>
        /// Removes the first entry for which Equals matches obj, and drops the time key once its
        /// list is empty; an unknown time or object is ignored.
        /// </summary>
        public void Remove(DateTime timeStamp, object obj)
        {
            lock (this)
            {
                if (!bufferByTime.ContainsKey(timeStamp))
                    return;
                

                if (((ArrayList)bufferByTime[timeStamp]).Contains(obj))
                    ((ArrayList)bufferByTime[timeStamp]).Remove(obj);

                if (((ArrayList)bufferByTime[timeStamp]).Count == 0)
                    bufferByTime.Remove(timeStamp);
            }
        }

        /// <summary>
        /// Appends col's items in their order; an empty col still creates an empty list for that
        /// time.
        /// </summary>
        public void AddRange(DateTime timeStamp, ArrayList col)
        {
            lock (this)
            {
                if (!bufferByTime.ContainsKey(timeStamp))
                    bufferByTime.Add(timeStamp, new ArrayList());
                
                ((ArrayList)bufferByTime[timeStamp]).AddRange(col);
            }
        }

        /// <summary>
        /// Reads key and list under one lock, so both belong to the same entry; the returned list
        /// is the stored ArrayList itself, and an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException from SortedList.
        /// </summary>
        public DateTime GetKeyAndList(int index, out ArrayList list)
        {
            lock (this)
            {
                list = (ArrayList) bufferByTime.GetByIndex(index);
                return (DateTime)bufferByTime.GetKey(index);
            }
        }

        public DateTime GetKey(int index)
        {
            lock (this)
            {
                return (DateTime)bufferByTime.GetKey(index);
            }
        }

        public ArrayList GetByIndex(int index)
        {
            lock (this)
            {
                return (ArrayList)bufferByTime.GetByIndex(index);
            }
        }

        /// <summary>
        /// Removes the time and its whole list at once, whatever the list holds.
        /// </summary>
        public void RemoveAt(int index)
        {
            lock (this)
            {
                bufferByTime.RemoveAt(index);
            }
        }

        /// <summary>
        /// Counts distinct timestamps, not the objects stored under them.
        /// </summary>
        public int Count
        {
            get
            {
                lock (this)
                {
                    return bufferByTime.Count;
                }
            }
        }

        /// <summary>
        /// Drops every time key together with its list.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                bufferByTime.Clear();
            }
        }
    }
}
