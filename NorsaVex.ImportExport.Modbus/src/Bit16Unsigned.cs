/*
 * Reads one Modbus register as an unsigned 16-bit value and can scale it linearly onto a range.
 */
using System;
using WSMBT;

namespace NorsaVex.ImportExport.Modbus
{
    public class Bit16Unsigned : IModbusDataConverter, IScaling
    {
        #region IModbusDataConverter Members

        /// <summary>
        /// The Int16 bit pattern is reread as UInt16, so a register holding -1 gives 65535. The
        /// array must hold at least one element.
        /// </summary>
        public double ConvertData(Int16[] registers, WSMBTControl wsmbtControl)
        {
            byte[] numberBytes = BitConverter.GetBytes(registers[0]);                       
            UInt16 number = BitConverter.ToUInt16(numberBytes, 0);              
            return Convert.ToDouble(number);

        }

        public string GetName()
        {
            return ModbusDataType.Bit16Unsigned.ToString();
        }

        public ushort RegisterCount
        {
            get { return 1; }
        }

        #endregion

        #region IScaling Members

        /// <summary>
        /// With low 0 and high 100, 65535 maps to about 99.998; one bound alone gives null.
        /// </summary>
        public double? ScalingData(double regsterValue, double? rangeHigh, double? rangeLow)
        {            
            if (rangeHigh != null || rangeLow != null)
            {
                //f(x)=((high-low)/65536)*x+low
                return (((rangeHigh - rangeLow) / 65536) * regsterValue) + rangeLow;
            }
            else
                return regsterValue;
        }
        #endregion
    }
}
