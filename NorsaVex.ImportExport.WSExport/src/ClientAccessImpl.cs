using System;
using System.Collections.Generic;
using System.Linq;
using ClientAccessInterface;
using log4net;
using System.Reflection;

namespace NorsaVex.ImportExport.WSExport
{
    /// <summary>
    /// Implement the interface for clientaccess.
    /// When the compass system has received the newest value from the Compass DB; #HandleScalar
    /// the newest value is handed over to this class, which is merging (clone)
    ///  the Measurements values to an array for all meausrements target to an webservice-access client and
    /// is buffered for next data transefer.
    /// The ClientAccess Gui is requestin via a polling mechanism to get access the current data and compass status.
    /// </summary>

    public class ClientAccessImpl: ClientAccess
    {
        private WSExportMain main;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Object locker = new object();

        public ClientAccessImpl(WSExportMain parent)
        {
            main = parent;
            this.Connectionstate = ServerState.Stopped;
        }
        
        public override ItemValue[] GetData(string clientId, Options option)
        {
            this.LastRequest = DateTime.Now;
            // AllSinceLastRequest gives the buffered values, Snapshot the latest value per key,
            // and any other option the configuration; LastRequest is set in every case.
            return option.Since == SinceEnum.AllSinceLastRequest ? GetData(option) : option.Since == SinceEnum.Snapshot ? this.GetSnapshotData() : main.GetConfiguration();
        }

        private ItemValue[] tags;
        /// <summary>
        /// The cap applies only when a new value is merged into an existing key; the oldest values
        /// go first, e.g. 179 buffered plus 3 new gives 182, and the first 2 are removed.
        /// </summary>
        private const int MaxNumberOfTagData = 180;
        //The data transfer method call data in order.
        #region  BUFFERD TRANSFER/REQUEST METHODS ...
        public void Transfer(ItemValue value)
        {
            //Keep the latest value for snapshot usage...
            UpdateSnapshotBuffer((ItemValue)value.Clone());

            lock (locker)
            {
                // The dictionary is rebuilt from the buffer on each call, and buffered entries
                // with the same key are joined into one.
                Dictionary<string, ItemValue> dct = new Dictionary<string, ItemValue>();
                if (this.tags != null)
                {
                    foreach (ItemValue item in tags)
                    {
                        if (dct.ContainsKey(item.Key))
                        {
                            ItemValue currentValue = dct[item.Key];
                            List<TagValue> data = new List<TagValue>(currentValue.Data);
                            data.AddRange(item.Data);
                            currentValue.Data = data.ToArray();
                            dct[item.Key] = currentValue;
                        }
                        else
                            dct.Add(item.Key, item);
                    }
                }

                //Put the last one in the directory mirror with earlier data...
                if (dct.ContainsKey(value.Key))
                {
                    ItemValue currentValue = dct[value.Key];
                    List<TagValue> data = new List<TagValue>(currentValue.Data);
                    // New values are appended after the earlier ones, so each key's data stays
                    // oldest first.
                    data.AddRange(value.Data);
                    if (data.Count > MaxNumberOfTagData)
                    {
                        data.RemoveRange(0, data.Count - MaxNumberOfTagData);
                    }
                    currentValue.Data = data.ToArray();
                    dct[value.Key] = currentValue;
                }
                else
                    dct.Add(value.Key, value); // the initital value is empty if no-one else has written to the directory

                // The buffer is replaced with a new array whose order follows the dictionary.
                this.tags = new ItemValue[dct.Values.Count];
                dct.Values.CopyTo(tags,0);
                foreach (ItemValue val in this.tags)
                {
                    Log.Debug(String.Format("Tr-> {0} ", val.Key));
                    foreach (TagValue tagValue in val.Data)
                    {
                        Log.Debug(String.Format("Tr-> {0}   {1} ", tagValue.UtcTimeStamp.ToLongTimeString(), ((double)tagValue.Value).ToString("0.00")));
                    }
                }

            }
        }
       
        public ServerState Connectionstate {get;set;}

        private ItemValue[] GetData(Options options)
        {
            lock (locker)
            {
                if (this.tags != null)
                {
                    ItemValue[] itemValues = (ItemValue[])this.tags.Clone();
                    // Clearing the buffer hands each value out only once. The clone is shallow, so
                    // trimming val.Data below changes the items that are returned.
                    this.tags = null;
                    // Values past MaxValues stay buffered for the next request.
                    List<ItemValue> rest = new List<ItemValue>();
                    foreach (ItemValue val in itemValues)
                    {
                        Log.Debug(String.Format("Req-> {0} ", val.Key));
                        // E.g. with MaxValues 100 and 250 buffered, the oldest 100 are returned
                        // and 150 are buffered again.
                        if (val.Data.Length  > options.MaxValues)
                        {
                            List<TagValue> tvs = new List<TagValue>(val.Data);
                            ItemValue later = (ItemValue)val.Clone();
                            later.Data = tvs.GetRange(options.MaxValues, val.Data.Length - options.MaxValues).ToArray();
                            rest.Add(later);
                            tvs.RemoveRange(options.MaxValues , val.Data.Length - options.MaxValues);
                            val.Data = tvs.ToArray();
                        }
                        foreach (TagValue tagValue in val.Data)
                        {
                            Log.Debug(String.Format("Req-> {0}   {1} ", tagValue.UtcTimeStamp.ToLongTimeString(), ((double)tagValue.Value).ToString("0.00")));
                        }

                    }
                    // Only the overflow is buffered again; a request with nothing buffered gets
                    // null, not an empty array.
                    if (rest.Count > 0)
                        this.tags = rest.ToArray();
                    return itemValues;
                }
                else return null;
            }
        }

        #endregion

        //SNAPSHOT METHODS ...
        #region SNAPSHOT METHODS...
        private ItemValue[] GetSnapshotData()
        {
            lock (locker)
            {
                List<ItemValue> list = new List<ItemValue>();
                foreach (ItemValue vals in this.snapBuffer.Values)
                    list.Add(vals);
                ItemValue[] temp = new ItemValue[list.Count];
                list.CopyTo(temp,0);
                // This is a shallow copy: the items are the same objects as those held in
                // snapBuffer.
                return (ItemValue[])temp.Clone();
            }
        }

        readonly Dictionary<string, ItemValue> snapBuffer = new Dictionary<string, ItemValue>();
        
        private void UpdateSnapshotBuffer(ItemValue itemValue)
        {
            lock (locker)
            {
                // Only a clone of the last TagValue is kept, so the snapshot holds one value per
                // key and a later value replaces an earlier one.
                itemValue.Data = new[] { (TagValue)itemValue.Data[itemValue.Data.Length - 1].Clone() };
                if (this.snapBuffer.ContainsKey(itemValue.Key))
                    this.snapBuffer[itemValue.Key] = itemValue;
                else
                    this.snapBuffer.Add(itemValue.Key, itemValue); 
            }
        }
        #endregion

        public override Response GetStatus(string clientId)
        {
            Response resp;
            lock (locker)
            {
                string version = String.Format("Version: {0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Version.Major, Assembly.GetExecutingAssembly().GetName().Version.Minor, Assembly.GetExecutingAssembly().GetName().Version.Build);
                // ServerError is 1 for every state except Running. RequestTime is
                // DateTime.MinValue until the first GetData call.
                resp = new Response() { ClientId = clientId, ExportServerVersion = version, RequestTime = this.LastRequest, ResponseTime = DateTime.Now, State = this.Connectionstate, ServerError = (this.Connectionstate == ServerState.Running) ? 0 : 1 };
            }
            return resp;
        }

        private DateTime LastRequest
        {
            get;
            set;
        }

    }
}
