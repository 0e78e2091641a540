using System;

namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// One sample per client handle: a value with its timestamp. Value must itself be serializable
    /// for the item to serialize.
    /// </summary>
    [Serializable]
    public class DataObjectItem
    {
        public string ClientHandle;
        public object Value;
        public DateTime Timestamp;
    }
    [Serializable]
    public class ScalarDataItem
    {
        public string ClientHandle;
        public double Value;
        public DateTime Timestamp;
    }
    
    /// <summary>
    /// Value is an AlarmState for one handle. GenericAlarmItem's Enum fields need their concrete
    /// enum types to be loadable wherever they are deserialized.
    /// </summary>
    [Serializable]
    public class AlarmStateItem
    {
        public string ClientHandle;
        public AlarmState Value;
        public DateTime Timestamp;
    }


    /// <summary>
    /// Alarms in IO-Mode
    /// </summary>
    [Serializable]
    public class GenericAlarmItem
    {
        /// <summary>
        /// Machine-induced alarms 
        /// E.g.: 
        /// {
        ///     Ready, 
        ///     Stop, 
        ///     Damage, 
        ///     Slow_Roll_Recording, 
        ///     Functional_Test
        /// }
        /// </summary>
        public Enum AlarmEnum;

        /// <summary>
        /// Alarms set by the mechanical-engineer in Element-Designer (put on lists)
        /// </summary>
        public Enum AlrmSetEnum;

        /// <summary>
        /// Free text that goes with the alarm.
        /// </summary>
        public string AlarmMeassage;
    }
}
