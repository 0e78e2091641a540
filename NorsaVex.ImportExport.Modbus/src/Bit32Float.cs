/*
 * Turns two consecutive registers into a 32-bit float through the WSMBT control, which decides how
 * the two words combine; RegisterCount of 2 matches the two reads.
 */
using System;
using WSMBT;

namespace NorsaVex.ImportExport.Modbus
{
    public class Bit32Float : IModbusDataConverter
    {
        #region IModbusDataConverter Members

        public double ConvertData(Int16[] registers, WSMBTControl wsmbtControl)
        {
            return wsmbtControl.RegistersToFloat(registers[0], registers[1]);
        }

        public string GetName()
        {
            return ModbusDataType.Bit32Float.ToString();
        }

        public ushort RegisterCount
        {
            get { return 2; }
        }

        #endregion
    }
}
