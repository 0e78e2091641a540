// Stand-in for the Compass server's web import (impServer): stores the values and alarms that
// the WebImpExport plugin sends, answering each item from what the plant holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.WebImpExport;
using NorsaVex.ImportExport.WebImpExport.Webimp;

namespace NorsaVex.CompassServer
{
    /// <summary>
    /// impServer: keep-alives, scalar values and alarms. An answer holds one entry per rejected
    /// item, or a single E-ALL-OK entry when every item was taken.
    /// </summary>
    public class ImpService
    {
        readonly Plant plant;

        public ImpService(Plant plant)
        {
            this.plant = plant;
        }

        public errreturn[] keepalive(id id)
        {
            return Answer(id, new List<errreturn>());
        }

        /// <summary>
        /// A value of a known measurement is stored; an unknown key and a time stamp in the future
        /// are refused.
        /// </summary>
        public errreturn[] scalarimportLimitcheck(id id, scalar[] sa)
        {
            var errors = new List<errreturn>();
            for (int i = 0; id.database == plant.Database && i < sa.Length; i++)
            {
                DateTime stamp = Stamp(sa[i].stamp);
                if (plant.Find(sa[i].key) == null) errors.Add(Error(i, errenum.EKEYPROBLEM, "E-KEY-PROBLEM", sa[i].key));
                else if (stamp > DateTime.UtcNow) errors.Add(Error(i, errenum.EFUTURETSTAMP, "E-FUTURE-TSTAMP", sa[i].key));
                else plant.Store(Plant.Relative(sa[i].key), UnixTime.FromDateTime(stamp), (float)sa[i].val);
            }
            return Answer(id, errors);
        }

        /// <summary>
        /// Alarms are kept per node key; a key that names no node of the plant is refused.
        /// </summary>
        public errreturn[] alarmimport(id id, alarm[] aa)
        {
            var errors = new List<errreturn>();
            for (int i = 0; id.database == plant.Database && i < aa.Length; i++)
            {
                string key = aa[i].key ?? string.Empty;
                if (!plant.Tree(key.Split('/')[0]).Exists(node => node.nodeKey == key)) errors.Add(Error(i, errenum.EKEYPROBLEM, "E-KEY-PROBLEM", key));
                else plant.StoreAlarm(key, aa[i]);
            }
            return Answer(id, errors);
        }

        /// <summary>
        /// A request for another database than the plant's is refused as a whole, and none of its
        /// items is taken.
        /// </summary>
        errreturn[] Answer(id id, List<errreturn> errors)
        {
            if (id.database != plant.Database) return new[] { Error(0, errenum.EIDILLEGALDB, "E-ID-ILLEGAL-DB", id.database) };
            return errors.Count > 0 ? errors.ToArray() : new[] { Error(0, errenum.EALLOK, "E-ALL-OK", null) };
        }

        static errreturn Error(int index, errenum code, string text, string key)
        {
            return new errreturn { inx = index, err = code, errstr = text, key = key };
        }

        static DateTime Stamp(string stamp)
        {
            return DateTime.ParseExact(stamp, WebImpExporter.CompassDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }

    /// <summary>
    /// The alarms imported for each node key, in the order they came.
    /// </summary>
    public partial class Plant
    {
        readonly Dictionary<string, List<alarm>> alarms = new Dictionary<string, List<alarm>>();

        public void StoreAlarm(string key, alarm alarm)
        {
            lock (alarms)
            {
                if (!alarms.ContainsKey(key)) alarms[key] = new List<alarm>();
                alarms[key].Add(alarm);
            }
        }

        public List<alarm> Alarms(string key)
        {
            lock (alarms)
                return alarms.ContainsKey(key) ? new List<alarm>(alarms[key]) : new List<alarm>();
        }
    }
}
