/*
 * Declares contracts for converting Modbus registers to a double and for scaling a value against
 * an optional range.
 */
using System;
using WSMBT;
using log4net;

namespace NorsaVex.ImportExport.Modbus
{
    public interface IModbusDataConverter
    {
        double ConvertData(short[] registers, WSMBTControl wsmbtControl);
        string GetName();
        UInt16 RegisterCount { get; }
    }
    
    public interface IScaling
    {
        double? ScalingData(double regsterValue, double? rangeHigh, double? rangeLow);
    }
}
