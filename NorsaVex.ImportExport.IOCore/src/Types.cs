/*
 * Shared enums for connection status, machine states, alarm set commands and alarm severity, plus
 * the delegate signatures used to pass batches of scalar, alarm and object data and connection
 * changes.
 */
using System;

namespace NorsaVex.ImportExport.IOCore
{
    [Serializable]
    public enum ConnectionState
    {
        GoingOnline,
        GoingOffline,
        Unknown,
        Connected,
        Disconnected
    }
    /// <summary>
    /// Matches IExportService.HandleConnectionState, so that method can be attached directly.
    /// </summary>
    public delegate void ConnectEventHandler(string server, string alarmnode, ConnectionState state);

    /// <summary>
    /// Machine states by their index on the server; a server's own names replace these at run time.
    /// </summary>
    [Serializable]
    public enum GenericMachineStateType
    {
        Stopped,
        Turning,
        RunUp,
        Running,
        CoastDown,
        Otherwise,
        AllStates,
        Invalid,
        Primary
    }

    [Serializable]
    public enum AlarmSetEnum
    {
        ALANOTUSED,
        ALASET,
        ALACLEAR,
        ALASPIKE,
        ALACLEARALLALARMS,
        ALACLEARSYSALARMS
    }

    [Serializable, Flags]
    public enum AlarmState
    {
        /// <summary>
        /// A flags enum: Alert, Danger and System are separate bits, and the other members are
        /// their combinations; for example SystemDanger is System 4 plus Danger 2, giving 6.
        /// </summary>
        Ok = 0,
        Alert = 1,
        Danger = 2,
        DangerAlert = 3,
        System = 4,
        SystemAlert = 5,
        SystemDanger = 6,
        SystemDangerAlert = 7

    }
    /// <summary>
    /// These three signatures match HandleAlarm, HandleScalar and HandleObject on IExportService.
    /// </summary>
    public delegate void AlarmStateHandler(AlarmStateItem[] data);

    public delegate void DataHandler(ScalarDataItem[] data);

    public delegate void DatoObjectHandler(DataObjectItem[] dataObject);
}
