using WSMBT;

namespace NorsaVex.ImportExport.Modbus
{
    /// <summary>
    /// One WSMBT connection to a device. The worker clears IsConnected when a read finds the link
    /// gone; the request service connects it again.
    /// </summary>
    public class ModbusConnector
    {
        public ModbusConnector(string deviceIp, int port)
        {
            DeviceIp = deviceIp;
            Port = port;
            WSMBTControl = new WSMBTControl();
        }

        public string DeviceIp { get; private set; }

        public int Port { get; private set; }

        public WSMBTControl WSMBTControl { get; private set; }

        public bool IsConnected { get; set; }

        public bool Connect()
        {
            IsConnected = WSMBTControl.Connect(DeviceIp, Port) == Result.OK;
            return IsConnected;
        }

        public void Disconnect()
        {
            WSMBTControl.Close();
            IsConnected = false;
        }
    }
}
