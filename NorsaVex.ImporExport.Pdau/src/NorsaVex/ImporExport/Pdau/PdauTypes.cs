using System;
using log4net;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImporExport.Pdau
{
    /// <summary>
    /// Kind of object model a client was made for; older files without a setup name fall back to
    /// its text.
    /// </summary>
    [Serializable]
    public enum PdauType
    {
        ObjectModel1
    }

    /// <summary>
    /// Value of a tag's limits command.
    /// </summary>
    [Serializable]
    public enum LimitCommmand
    {
        Show
    }

    /// <summary>
    /// Machine states a node key may name; Unknown is the highest one.
    /// </summary>
    public enum MachineStates
    {
        Unknown = 9
    }

    /// <summary>
    /// The log shared by the VDAU classes.
    /// </summary>
    public static class Logger
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(Logger));
    }

    /// <summary>
    /// One vector read from a unit with the tag it belongs to.
    /// </summary>
    public class PdauVectorValue
    {
        public ScalarDataItem Data;
        public int Vector;
        public string PdauChannel;
        public string PdauMeas;
        public PdauTag Tag;
    }

    /// <summary>
    /// The object model chosen for a new client: its name, id and modify date as the unit reports
    /// them.
    /// </summary>
    public class PdauMeasurementSetup
    {
        public string ObjectName;
        public string ObjectId;
        public string ObjectDate;
    }
}
