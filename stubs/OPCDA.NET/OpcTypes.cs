// Stand-in for the OPCDA.NET wrapper (not available here): the result codes, enums, item and
// event types that the OPC DA import plugin (007) uses, in the namespaces its usings name.
using System;

namespace OPC
{
    /// <summary>HRESULT codes of COM and OPC DA, and the success test on them.</summary>
    public static class HRESULTS
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int OPC_E_INVALIDHANDLE = unchecked((int)0xC0040001);
        public const int OPC_E_UNKNOWNITEMID = unchecked((int)0xC0040007);

        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }
    }

    /// <summary>A failed call when the server is set to raise errors as exceptions.</summary>
    public class OPCException : Exception
    {
        public OPCException(int hr)
            : base(string.Format("OPC call failed 0x{0:X8}: {1}", hr, OPCDA.NET.ErrorDescriptions.GetErrorDescription(hr)))
        {
            Result = hr;
        }

        public int Result { get; private set; }
    }
}

namespace OPCDA
{
    public enum OPCDATASOURCE
    {
        OPC_DS_CACHE = 1
    }

    public enum OpcServerState
    {
        OPC_STATUS_RUNNING = 1,
        OPC_STATUS_FAILED = 2
    }

    /// <summary>Quality bit masks of an item value.</summary>
    public enum OPC_QUALITY_STATUS
    {
        BAD = 0x00,
        COMM_FAILURE = 0x18,
        UNCERTAIN = 0x40,
        GOOD = 0xC0
    }
}

namespace OPC.Data
{
    /// <summary>One entry of a browse result: a branch or an item of the server's address space.</summary>
    public class BrowseElement
    {
        public string Name { get; set; }
        public string ItemID { get; set; }
        public bool IsItem { get; set; }
        public bool HasChildren { get; set; }
    }
}

namespace OPCDA.NET
{
    using OPC;

    public enum browseFilter
    {
        all = 1
    }

    public class OPCItemDef
    {
        public OPCItemDef(string itemID, bool active, int handleClient, Type requestedDataType)
        {
            ItemID = itemID;
            Active = active;
            HandleClient = handleClient;
            RequestedDataType = requestedDataType;
            AccessPath = string.Empty;
        }

        public string ItemID { get; set; }
        public string AccessPath { get; set; }
        public bool Active { get; set; }
        public int HandleClient { get; set; }
        public Type RequestedDataType { get; set; }
    }

    public class OPCItemResult
    {
        public int Error { get; set; }
        public int HandleServer { get; set; }
    }

    public class OPCItemState
    {
        public int Error { get; set; }
        public int HandleClient { get; set; }
        public object DataValue { get; set; }
        public int Quality { get; set; }
        public DateTime TimeStampNet { get; set; }
    }

    public class SrvStatus
    {
        public OPCDA.OpcServerState ServerState { get; set; }
    }

    public class DataChangeEventArgs : EventArgs
    {
        public int masterError;
        public OPCItemState[] sts;
    }

    public class ShutdownRequestEventArgs : EventArgs
    {
    }

    public delegate void DataChangeEventHandler(object sender, DataChangeEventArgs e);

    public delegate void ShutdownRequestEventHandler(object sender, ShutdownRequestEventArgs e);

    /// <summary>Text of the result codes the stand-in returns.</summary>
    public static class ErrorDescriptions
    {
        public static string GetErrorDescription(int hr)
        {
            switch (hr)
            {
                case HRESULTS.S_OK: return "The operation succeeded.";
                case HRESULTS.S_FALSE: return "The operation succeeded for some items only.";
                case HRESULTS.E_FAIL: return "Unspecified error.";
                case HRESULTS.OPC_E_INVALIDHANDLE: return "The item handle is invalid.";
                case HRESULTS.OPC_E_UNKNOWNITEMID: return "The item is not in the server's address space.";
                default: return "Unknown error.";
            }
        }
    }
}
