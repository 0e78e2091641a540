using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport.Modbus
{
    /// <summary>
    /// Modbus service interface. The modbus connector requests send on this exposed service.
    /// There every used connector object can updated or request connect/disconnect function be called
    /// </summary>
    public interface IModbusRequestService : IRequestService
    {
        /// <summary>
        /// Function requsted by connector to get the connector rest object for send a request
        /// </summary>
        /// <param name="modbusClient">modbus client</param>
        /// <returns>the connector resource</returns>
        ModbusConnector GetModbusConnector(ModbusClient modbusClient);

        /// <summary>
        /// Function requsted by connector to disconnect (after the last was isuued, to allows close the connection)
        /// </summary>
        /// <param name="deviceIp">Device (client) ip</param>
        void Disconnect(string deviceIp);
    }
}
