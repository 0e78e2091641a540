/*
 * Reads measurement values from a CompassDb plot server for a set of tags and returns them keyed
 * by each tag's measurement key. InitialRead fetches the last value per key. ReadEvents fetches
 * every value in a time window that starts at the newest timestamp seen so far, so repeated
 * ReadEvents calls move forward in time. Both methods share the Newest timestamp: each received
 * value can only raise it, and an empty reply resets it to now. Each method clears, refills and
 * returns the same instance dictionary, so a caller's earlier result changes on the next call of
 * that method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport.CompassDb
{
    /// <summary>
    /// information about how measurements are coded in the CompassDb
    /// </summary>
    public struct DigitalStates
    {
        public string Passive;
        public string Delayed;
        public string Active;

        public DigitalStates(string passive, string delayed, string active)
        {
            Passive = passive;
            Delayed = delayed;
            Active = active;
        }
    }

    /// <summary>
    /// wrapper around the CompassDB server
    /// </summary>
    public class DBreader
    {
        /// <summary>
        /// last measured value from the measurement
        /// </summary>
        private readonly Dictionary<String, ScalarDataItem> lastMeasuredValues = new Dictionary<String, ScalarDataItem>();

        /// <summary>
        /// measured values from the measurement
        /// </summary>
        private readonly Dictionary<String, List<ScalarDataItem>> lastMeasuredValueArray = new Dictionary<String, List<ScalarDataItem>>();

        /// <summary>
        /// timestamp of the newest value received so far
        /// </summary>
        private DateTime newest = DateTime.Now.ToUniversalTime() - TimeSpan.FromHours(1);

        private readonly String serviceUrl;
        /// <summary>
        /// These hold the last replies from GetLastMeasurementSet and GetEventsOnlySet; they
        /// persist between calls but are only read inside the method that set them.
        /// </summary>
        private Data.Point[] points;
        private Data.PlotAllUnion[] plotdata;
        private readonly CompassDb client;

        private readonly EventLogHandler logHandler = new EventLogHandler("DBreader");

        public CompassDb Client
        {
            get { return client; }
        }

        /// <summary>
        /// Newest starts one hour before construction, so a first ReadEvents call made without
        /// InitialRead asks for roughly the last hour.
        /// </summary>
        private DateTime Newest
        {
            get { return newest; }
            set { newest = value; }
        }

        /// <summary>
        /// LogInitializer.Init runs before any logging happens. The service URL is copied once, so
        /// later changes to the instance's Service are not picked up here.
        /// </summary>
        public DBreader(CompassDb dBinstance)
        {
            LogInitializer.Init();
            client = dBinstance;
            serviceUrl = dBinstance.Service;
        }

        /// <summary>
        /// Requests one last value per tag and pairs each returned point with the key at the same
        /// index, so the reply is taken to follow request order. A failing request is logged as a
        /// warning and rethrown. Duplicate measurement keys make Dictionary.Add throw.
        /// </summary>
        public Dictionary<String, ScalarDataItem> InitialRead(DbMeasurementTag[] tags)
        {
            lastMeasuredValues.Clear();
            var plot = new Data.plotServer { Url = serviceUrl };

            var names = new List<String>();
            foreach (DbMeasurementTag tag in tags)
                names.Add(tag.Setup.MeasurementKey);

            try
            {
                points = plot.GetLastMeasurementSet(names.ToArray());
            }
            catch (Exception exc)
            {
                logHandler.ReportWarning("Exception from GetEventsSet: " + exc.Message, exc);
                throw;
            }

            // With no data, Newest becomes now, so the next ReadEvents window starts from this
            // moment rather than from an older value.
            if (points == null || points.Length == 0)
                Newest = DateTime.Now.ToUniversalTime();
            else
            {
                for (int i = 0; i < points.Length; i++)
                {
                    var item = new ScalarDataItem();
                    item.ClientHandle = names[i];
                    
                    item.Timestamp = UnixTime.ToDateTime(points[i].pTime);
                    // Newest only ever moves forward here.
                    if (item.Timestamp > Newest) Newest = item.Timestamp;

                    item.Value = points[i].pVal;
                    lastMeasuredValues.Add(item.ClientHandle, item);
                }
            }
             return lastMeasuredValues; 
            
        }

        /// <summary>
        /// Builds one EventsOnly request per tag, all sharing the same start and end, and returns,
        /// per key, the list of values received.
        /// </summary>
        public Dictionary<String, List<ScalarDataItem>> ReadEvents(DbMeasurementTag[] tags)
        {
            var eventList = new List<Data.EventsOnly>();
            var names = new List<String>();
            lastMeasuredValueArray.Clear();
            var plot = new Data.plotServer { Url = serviceUrl };
            double endTicks = UnixTime.FromDateTime(DateTime.Now.ToUniversalTime());
            double startTicks;
            // The window runs from Newest to now but is never shorter than 10 UnixTime units. If
            // Newest is 3 units ago, start = end - 10; if it is 60 units ago, start = end - 60,
            // which is at Newest.
            if (UnixTime.FromDateTime(DateTime.Now.ToUniversalTime()) - UnixTime.FromDateTime(Newest) < 10)
                startTicks = endTicks - 10;
            else
                startTicks = endTicks - (UnixTime.FromDateTime(DateTime.Now.ToUniversalTime()) - UnixTime.FromDateTime(Newest));

            foreach (DbMeasurementTag tag in tags)
            {
                var temp = new Data.EventsOnly
                {
                    endTicks = endTicks,
                    startTicks = startTicks,
                    key = tag.Setup.MeasurementKey
                };
                eventList.Add(temp);
                names.Add(tag.Setup.MeasurementKey);
            }

            try
            {
                String myMsg = String.Format("reqestingdata for {0} key(s) - start: {1} end: {2} ",
                                              tags.Length,
                                              UnixTime.ToDateTime(startTicks).ToLongTimeString(),
                                              UnixTime.ToDateTime(endTicks).ToLongTimeString());
                logHandler.ReportInformation(myMsg, null);
                plotdata = plot.GetEventsOnlySet(eventList.ToArray());
                // An empty reply resets Newest to now, so an idle source does not keep widening
                // the next window.
                if (plotdata == null || plotdata.Length == 0) Newest = DateTime.Now.ToUniversalTime();
            }
            catch (Exception exc)
            {
                logHandler.ReportWarning("Exception from GetEventsOnlySet: " + exc.Message, exc);
                throw;
            }

            if (plotdata != null)
            {
                for (int i = 0; i < plotdata.Length; i++)
                {
                    var myItemList = new List<ScalarDataItem>();
                    // Analog values arrive in points; Mpoints is read only when points is null.
                    if (plotdata[i].points != null)
                    {
                        for (int k = 0; k < plotdata[i].points.Length; k++)
                        {
                            var item = new ScalarDataItem();
                            item.ClientHandle = names[i];
                            
                            item.Timestamp =  UnixTime.ToDateTime(plotdata[i].points[k].pTime);
                            if (item.Timestamp > Newest) Newest = item.Timestamp; 

                            item.Value = plotdata[i].points[k].pVal;
                            myItemList.Add(item);
                        }
                    }
                    else if (plotdata[i].Mpoints != null) // digitalpoint block
                    {
                        // In a digital block, each entry's Time gives the timestamp and its Last
                        // value is converted to double.
                        for (int k = 0; k < plotdata[i].Mpoints.Length; k++)
                        {
                            var item = new ScalarDataItem();
                            item.ClientHandle = names[i];

                            item.Timestamp = UnixTime.ToDateTime(plotdata[i].Mpoints[k].Time);
                            if (item.Timestamp > Newest) Newest = item.Timestamp;

                            item.Value = Convert.ToDouble(plotdata[i].Mpoints[k].Last);
                            myItemList.Add(item);
                        }
                    }
                    // Keys with no values are left out of the result. Reply index i is matched to
                    // names[i], so the reply must follow request order.
                    if (myItemList.Count > 0)
                        lastMeasuredValueArray.Add(names[i], myItemList);
                }
            }
            return lastMeasuredValueArray;
        }
    }
}
