/*
 * Request whose DoRequest runs the assigned ModbusWorker's Read and keeps the list. Worker must be
 * set first, and GetResults returns null until DoRequest has run.
 */
using System.Collections.Generic;
using NorsaVex.ImportExport.IOCore;
using WSMBT;

namespace NorsaVex.ImportExport.Modbus
{
    public class GetModbusDataRequest : Request
    {
        private IModbusRequestService modbusService;
        private WSMBTControl wsmbtControl;
        private List<ScalarDataItem> list;

        public ModbusWorker Worker;

        protected override void DoRequest()
        {
            list = Worker.Read();
        }

        public List<ScalarDataItem> GetResults()
        {
            return list;
        }
    }
}
