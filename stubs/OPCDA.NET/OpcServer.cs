// Stand-in for the OPCDA.NET wrapper and an OPC DA server (neither is available here): a plain
// in-process server with one ProgID and a small item tree whose values change over time. Connect,
// browse, groups, reads and data-change callbacks at the group's update rate work on it; an unknown
// ProgID is refused with E_FAIL.
using System;
using System.Collections.Generic;
using System.Linq;
using OPC;
using OPC.Data;
using OPCDA;

namespace OPCDA.NET
{
    /// <summary>The simulated server's address space: item ids separated by '.', with value and quality.</summary>
    internal static class Simulation
    {
        public const string ProgId = "OpcStandIn.Simulation.1";
        public static readonly DateTime StartTime = DateTime.UtcNow;

        // item id, mean value, swing, period in seconds, quality
        private static readonly Item[] Items =
        {
            new Item("Plant.Line1.Speed", 1500, 50, 60, (int) OPC_QUALITY_STATUS.GOOD),
            new Item("Plant.Line1.Temperature", 60, 5, 120, (int) OPC_QUALITY_STATUS.GOOD),
            new Item("Plant.Line1.Vibration", 2, 0.5, 20, (int) OPC_QUALITY_STATUS.GOOD),
            new Item("Plant.Line2.Speed", 900, 30, 45, (int) OPC_QUALITY_STATUS.GOOD),
            new Item("Plant.Line2.Pressure", 4, 0.2, 30, (int) OPC_QUALITY_STATUS.UNCERTAIN),
            new Item("Plant.Line2.Flow", 0, 0, 1, (int) OPC_QUALITY_STATUS.BAD)
        };

        public static int IndexOf(string itemId)
        {
            return Array.FindIndex(Items, item => item.Id == itemId);
        }

        /// <summary>The value and quality of item index now, in the requested type.</summary>
        public static OPCItemState Read(int index, Type type)
        {
            var item = Items[index];
            var seconds = (DateTime.UtcNow - StartTime).TotalSeconds;
            var value = item.Mean + item.Swing * Math.Sin(2 * Math.PI * seconds / item.Period);
            return new OPCItemState
            {
                DataValue = Convert.ChangeType(value, type ?? typeof (double)),
                Quality = item.Quality,
                TimeStampNet = DateTime.UtcNow
            };
        }

        /// <summary>The children of a branch (null or empty: the root), branches before items.</summary>
        public static List<BrowseElement> Children(string branch)
        {
            var prefix = string.IsNullOrEmpty(branch) ? string.Empty : branch + ".";
            var children = new List<BrowseElement>();
            foreach (var item in Items.Where(item => item.Id.StartsWith(prefix)))
            {
                var name = item.Id.Substring(prefix.Length).Split('.')[0];
                var isItem = prefix + name == item.Id;
                if (children.All(c => c.Name != name))
                    children.Add(new BrowseElement {Name = name, ItemID = prefix + name, IsItem = isItem, HasChildren = !isItem});
            }
            return children;
        }

        private class Item
        {
            public readonly string Id;
            public readonly double Mean, Swing, Period;
            public readonly int Quality;

            public Item(string id, double mean, double swing, double period, int quality)
            {
                Id = id;
                Mean = mean;
                Swing = swing;
                Period = period;
                Quality = quality;
            }
        }
    }

    public class OpcServer
    {
        private readonly List<OpcGroup> groups = new List<OpcGroup>();
        private bool connected;

        public event ShutdownRequestEventHandler ShutdownRequested;

        /// <summary>Failed calls throw an OPCException instead of returning their code.</summary>
        public bool ErrorsAsExecptions { get; set; }

        public bool DeclareV2 { get; set; }

        public int Connect(string host, string progId)
        {
            if (progId != Simulation.ProgId)
                return Fail(HRESULTS.E_FAIL);
            connected = true;
            return HRESULTS.S_OK;
        }

        public int Disconnect()
        {
            foreach (var group in groups.ToArray())
                group.Remove(true);
            connected = false;
            return HRESULTS.S_OK;
        }

        public OpcGroup AddGroup(string groupName, bool setActive, int requestedUpdateRate, ref float percentDeadband, int timeBias, int localeId)
        {
            if (!connected)
            {
                Fail(HRESULTS.E_FAIL);
                return null;
            }
            var group = new OpcGroup(this, setActive, requestedUpdateRate);
            groups.Add(group);
            return group;
        }

        internal void Removed(OpcGroup group)
        {
            groups.Remove(group);
        }

        public int GetStatus(out SrvStatus status)
        {
            status = null;
            if (!connected)
                return Fail(HRESULTS.E_FAIL);
            status = new SrvStatus {ServerState = OpcServerState.OPC_STATUS_RUNNING};
            return HRESULTS.S_OK;
        }

        public string GetErrorString(int errorCode, int localeId)
        {
            return ErrorDescriptions.GetErrorDescription(errorCode);
        }

        /// <summary>
        /// The children of itemId, at most maxElements of them from continuationPoint on;
        /// continuationPoint is set where a further call goes on, or null at the end.
        /// </summary>
        public BrowseElement[] Browse(string itemId, ref string continuationPoint, int maxElements, browseFilter filter, string elementNameFilter, string vendorFilter, bool returnAllProperties, bool returnPropertyValues, int[] propertyIds, out bool moreElements)
        {
            moreElements = false;
            if (!connected)
            {
                Fail(HRESULTS.E_FAIL);
                return new BrowseElement[0];
            }
            var children = Simulation.Children(itemId);
            var start = string.IsNullOrEmpty(continuationPoint) ? 0 : int.Parse(continuationPoint);
            var count = maxElements > 0 ? Math.Min(maxElements, children.Count - start) : children.Count - start;
            moreElements = start + count < children.Count;
            continuationPoint = moreElements ? (start + count).ToString() : null;
            return children.Skip(start).Take(count).ToArray();
        }

        private int Fail(int hr)
        {
            if (ErrorsAsExecptions)
                throw new OPCException(hr);
            return hr;
        }
    }
}

namespace OPC
{
    /// <summary>Lists the OPC DA servers of a host; here the one in-process server.</summary>
    public class OpcServerBrowser
    {
        public OpcServerBrowser(string host)
        {
        }

        public void GetServerList(out string[] progIds)
        {
            progIds = new[] {OPCDA.NET.Simulation.ProgId};
        }
    }
}

namespace OPC.Common
{
    public static class ComApi
    {
        /// <summary>The computers of the network that can be browsed; here this machine.</summary>
        public static string[] EnumComputers()
        {
            return new[] {Environment.MachineName};
        }
    }
}
