// Stand-in for the WSMBT Modbus TCP client component: only the members the Modbus import module
// calls, speaking real Modbus TCP (function codes 3 and 4, big-endian registers) over a socket.
using System;
using System.IO;
using System.Net.Sockets;

namespace WSMBT
{
    public enum Result
    {
        OK,
        TIMEOUT,
        EXCEPTION,
        WSMBT2_SOCK_DISCONNECTED
    }

    public class WSMBTControl
    {
        /// <summary>Milliseconds a request waits for the device's answer.</summary>
        private const int ResponseTimeout = 1000;
        private TcpClient tcp;
        private NetworkStream stream;
        private ushort transactionId;

        public Result Connect(string ipAddress, int port)
        {
            Close();
            try
            {
                tcp = new TcpClient();
                if (!tcp.ConnectAsync(ipAddress, port).Wait(ResponseTimeout))
                {
                    Close();
                    return Result.TIMEOUT;
                }
                stream = tcp.GetStream();
                stream.ReadTimeout = ResponseTimeout;
                return Result.OK;
            }
            catch (Exception)
            {
                Close();
                return Result.WSMBT2_SOCK_DISCONNECTED;
            }
        }

        public void Close()
        {
            if (tcp != null) tcp.Close();
            tcp = null;
            stream = null;
        }

        public Result ReadHoldingRegisters(byte slaveId, ushort startAddress, ushort count, short[] registers)
        {
            return ReadRegisters(3, slaveId, startAddress, count, registers);
        }

        public Result ReadInputRegisters(byte slaveId, ushort startAddress, ushort count, short[] registers)
        {
            return ReadRegisters(4, slaveId, startAddress, count, registers);
        }

        /// <summary>The first register holds the high word of the IEEE 754 single.</summary>
        public float RegistersToFloat(short high, short low)
        {
            int bits = ((ushort)high << 16) | (ushort)low;
            return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
        }

        private Result ReadRegisters(byte function, byte slaveId, ushort startAddress, ushort count, short[] registers)
        {
            if (stream == null) return Result.WSMBT2_SOCK_DISCONNECTED;
            transactionId++;
            // MBAP header (transaction, protocol 0, length, unit) and the PDU (function, address, count)
            var request = new byte[] { (byte)(transactionId >> 8), (byte)transactionId, 0, 0, 0, 6, slaveId, function,
                                       (byte)(startAddress >> 8), (byte)startAddress, (byte)(count >> 8), (byte)count };
            try
            {
                stream.Write(request, 0, request.Length);
                byte[] header = ReadExactly(7);
                byte[] pdu = ReadExactly(((header[4] << 8) | header[5]) - 1);
                if (pdu[0] != function) return Result.EXCEPTION;
                for (int i = 0; i < count && 2 + 2 * i < pdu.Length; i++)
                    registers[i] = (short)((pdu[2 + 2 * i] << 8) | pdu[3 + 2 * i]);
                return Result.OK;
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // A late answer would be taken for the next request's, so the link is dropped on a timeout too.
                var socketError = ex.InnerException as SocketException;
                Close();
                return socketError != null && socketError.SocketErrorCode == SocketError.TimedOut ? Result.TIMEOUT : Result.WSMBT2_SOCK_DISCONNECTED;
            }
        }

        private byte[] ReadExactly(int length)
        {
            var buffer = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = stream.Read(buffer, read, length - read);
                if (n == 0) throw new IOException("Connection closed by the device");
                read += n;
            }
            return buffer;
        }
    }
}
