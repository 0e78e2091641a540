using System;

namespace NorsaVex.ImportExport.Modbus
{
    /// <summary>
    /// Available source input
    /// </summary>
    [Serializable]
    public enum InputType
    {
        /// <summary>
        /// Numeric values are stored in serialized settings, so their order must not change.
        /// </summary>
        Disabled = 0,
        Modbus,
        RandomTest
    }

    public enum ModbusDataType
    {
        /// <summary>
        /// Unsigned 16 bit (1 register)
        /// </summary>
        Bit16Unsigned = 0,
        /// <summary>
        /// Signed 16 bit (1 register)
        /// </summary>
        Bit16Signed = 1,
        /// <summary>
        /// Float (32 bit / 2 registers)
        /// </summary>
        Bit32Float = 2
    }

    /// <summary>
    /// Enum values do not match the Modbus function codes; ReadHoldingRegisters is 0 and uses code
    /// 0x03.
    /// </summary>
    public enum ModbusCommand
    {
        /// <summary>
        /// wsmbClient.ReadInputRegisters: Read function code 0x04
        /// </summary>
        ReadInputRegisters = 1,

        /// <summary>
        /// wsmbClient.ReadHoldingRegisters: Function code 0x03 
        /// </summary>
        ReadHoldingRegisters = 0
    }

    /// <summary>
    /// ConfigurationError and Failed are kept apart because a restart helps only with Failed.
    /// </summary>
    public enum ModbusWorkerState
    {
        /// <summary>
        /// Initial unknown state
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Initialising wsmbt session
        /// </summary>
        Initialising = 1,
        /// <summary>
        /// Working. Waiting for get producer requests
        /// </summary>
        Working = 2,
        /// <summary>
        /// Error state (configuration error - should not solved by restart)
        /// </summary>
        ConfigurationError = 3,
        /// <summary>
        /// Failed state (should solved by restart)
        /// </summary>
        Failed = 4,
        /// <summary>
        /// Stopped
        /// </summary>
        Stopped = 5
    }
}
