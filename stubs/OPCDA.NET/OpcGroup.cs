// Stand-in for the OPCDA.NET wrapper's group (the real one is not available here): items of the
// in-process server, synchronous reads, and data-change callbacks at the group's update rate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OPC;
using OPCDA;

namespace OPCDA.NET
{
    /// <summary>
    /// Reads, AddItems and the change scan all share one lock. The scan compares each active item's
    /// fresh reading with the copy last sent, a refresh sends every active item, and an inactive
    /// group never sends anything.
    /// </summary>
    public class OpcGroup
    {
        private readonly OpcServer server;
        private readonly Dictionary<int, OPCItemDef> items = new Dictionary<int, OPCItemDef>();   // by server handle (item index + 1)
        private readonly Dictionary<int, OPCItemState> lastSent = new Dictionary<int, OPCItemState>();
        private readonly object sync = new object();
        private readonly bool active;
        private readonly int updateRate;
        private Timer updateTimer;

        internal OpcGroup(OpcServer server, bool active, int updateRate)
        {
            this.server = server;
            this.active = active;
            this.updateRate = updateRate;
        }

        public event DataChangeEventHandler DataChanged;

        /// <summary>Adds the items; an unknown item id gets OPC_E_UNKNOWNITEMID and the call S_FALSE.</summary>
        public int AddItems(OPCItemDef[] itemDefs, out OPCItemResult[] results)
        {
            var hr = HRESULTS.S_OK;
            results = new OPCItemResult[itemDefs.Length];
            lock (sync)
                for (var i = 0; i < itemDefs.Length; i++)
                {
                    var handle = Simulation.IndexOf(itemDefs[i].ItemID) + 1;
                    results[i] = new OPCItemResult {HandleServer = handle, Error = handle > 0 ? HRESULTS.S_OK : HRESULTS.OPC_E_UNKNOWNITEMID};
                    if (handle > 0)
                        items[handle] = itemDefs[i];
                    else
                        hr = HRESULTS.S_FALSE;
                }
            return hr;
        }

        /// <summary>Starts the callbacks: every updateRate ms the items whose value or quality changed are sent.</summary>
        public void AdviseIOPCDataCallback()
        {
            var period = Math.Max(updateRate, 10);
            updateTimer = new Timer(state => SendChanges(false), null, period, period);
        }

        /// <summary>
        /// The source argument is ignored here, so a cache read and a device read both compute the
        /// current simulated value, unlike an OPC DA server, where a cache read returns the value
        /// the server last stored.
        /// </summary>
        public int Read(OPCDATASOURCE source, int[] serverHandles, out OPCItemState[] results)
        {
            lock (sync)
                results = serverHandles.Select(handle => ReadItem(handle) ?? new OPCItemState {HandleClient = -1, Error = HRESULTS.OPC_E_INVALIDHANDLE, Quality = (int) OPC_QUALITY_STATUS.BAD, TimeStampNet = DateTime.UtcNow}).ToArray();
            return results.Any(state => state.Error != HRESULTS.S_OK) ? HRESULTS.S_FALSE : HRESULTS.S_OK;
        }

        /// <summary>Sends all active items in one callback, as soon as possible on another thread.</summary>
        public int Refresh2(OPCDATASOURCE source, int transactionID, ref int cancelID)
        {
            cancelID = transactionID;
            ThreadPool.QueueUserWorkItem(state => SendChanges(true));
            return HRESULTS.S_OK;
        }

        public int Remove(bool force)
        {
            if (updateTimer != null)
                updateTimer.Dispose();
            updateTimer = null;
            server.Removed(this);
            return HRESULTS.S_OK;
        }

        private OPCItemState ReadItem(int handle)
        {
            OPCItemDef def;
            if (!items.TryGetValue(handle, out def))
                return null;
            var state = Simulation.Read(handle - 1, def.RequestedDataType);
            state.HandleClient = def.HandleClient;
            return state;
        }

        private void SendChanges(bool all)
        {
            OPCItemState[] changed;
            lock (sync)
            {
                if (!active)
                    return;
                var states = items.Where(pair => pair.Value.Active).Select(pair => new {Handle = pair.Key, State = ReadItem(pair.Key)}).ToList();
                changed = states.Where(s => all || !lastSent.ContainsKey(s.Handle) || !Equals(lastSent[s.Handle].DataValue, s.State.DataValue) || lastSent[s.Handle].Quality != s.State.Quality)
                    .Select(s => lastSent[s.Handle] = s.State).ToArray();
            }
            var handler = DataChanged;
            if (changed.Length > 0 && handler != null)
                handler(this, new DataChangeEventArgs {masterError = HRESULTS.S_OK, sts = changed});
        }
    }
}
