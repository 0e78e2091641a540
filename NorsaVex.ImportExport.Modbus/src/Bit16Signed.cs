/*
 * Reads one Modbus register as a signed 16-bit value and, when a range is given, maps it linearly
 * onto that range.
 */
using System;
using WSMBT;

namespace NorsaVex.ImportExport.Modbus
{
    public class Bit16Signed : IModbusDataConverter, IScaling
    {
        #region IModbusDataConverter Members

        public double ConvertData(Int16[] registers, WSMBTControl wsmbtControl)
        {
            byte[] numberBytes = BitConverter.GetBytes(registers[0]);
            Int16 number = BitConverter.ToInt16(numberBytes, 0);                                 
            return Convert.ToDouble(number);
        }

        public string GetName()
        {
            return ModbusDataType.Bit16Signed.ToString();
        }

        public ushort RegisterCount
        {
            get { return 1; }
        }

        #endregion

        #region IScaling Members

        /// <summary>
        /// With high 100 and low 0, a value of 32768 gives 100/65536*32768+0 = 50. If only one
        /// bound is set, the lifted nullable arithmetic yields null, and with neither the value is
        /// returned unchanged.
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
