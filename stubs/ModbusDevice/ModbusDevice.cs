// Stand-in for a Modbus TCP device: holding and input registers on a port of 127.0.0.1, answering
// function codes 3 and 4, and an exception for any other function or an unknown address.
// Start: ModbusDevice.exe <port> [holding:<address>=<value> | input:<address>=<value> ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusDevice
{
    /// <summary>
    /// Takes its registers from the command line and accepts connections on a background thread,
    /// with one more thread per connection. It answers each request by copying the transaction and
    /// protocol ids, setting a new length and echoing the unit id around the answer.
    /// </summary>
    public class Device
    {
        public readonly Dictionary<ushort, short> HoldingRegisters = new Dictionary<ushort, short>();
        public readonly Dictionary<ushort, short> InputRegisters = new Dictionary<ushort, short>();
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private TcpListener listener;

        public int Port { get; private set; }

        public static void Main(string[] args)
        {
            var device = new Device();
            for (int i = 1; i < args.Length; i++)
            {
                string[] kind = args[i].Split(':');
                string[] value = kind[1].Split('=');
                var registers = kind[0] == "input" ? device.InputRegisters : device.HoldingRegisters;
                registers[ushort.Parse(value[0])] = short.Parse(value[1]);
            }
            device.Start(args.Length > 0 ? int.Parse(args[0]) : 502);
            Console.WriteLine("Modbus device listening on 127.0.0.1:{0}, Enter stops it", device.Port);
            Console.ReadLine();
            device.Stop();
        }

        /// <summary>Port 0 takes a free port; Port tells which.</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start(listener);
        }

        /// <summary>Closes the port and every open connection, as a device that is switched off.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (connections)
            {
                foreach (var connection in connections) connection.Close();
                connections.Clear();
            }
        }

        private void Accept(object state)
        {
            var server = (TcpListener)state;
            try
            {
                while (true)
                {
                    var connection = server.AcceptTcpClient();
                    lock (connections) connections.Add(connection);
                    new Thread(Serve) { IsBackground = true }.Start(connection);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(object state)
        {
            var connection = (TcpClient)state;
            try
            {
                var stream = connection.GetStream();
                while (true)
                {
                    byte[] header = ReadExactly(stream, 7);
                    byte[] pdu = ReadExactly(stream, ((header[4] << 8) | header[5]) - 1);
                    byte[] answer = Answer(pdu);
                    var frame = new byte[7 + answer.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((answer.Length + 1) >> 8);
                    frame[5] = (byte)(answer.Length + 1);
                    frame[6] = header[6];
                    Array.Copy(answer, 0, frame, 7, answer.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>Exception 1 for an unknown function, 2 for an address that holds no register.</summary>
        private byte[] Answer(byte[] pdu)
        {
            byte function = pdu[0];
            var registers = function == 3 ? HoldingRegisters : function == 4 ? InputRegisters : null;
            if (registers == null || pdu.Length < 5) return new byte[] { (byte)(function | 0x80), 1 };
            int start = (pdu[1] << 8) | pdu[2];
            // The register count is not checked here, unlike the Modbus specification, which
            // answers a quantity outside 1 to 125 with exception code 3.
            int count = (pdu[3] << 8) | pdu[4];
            var answer = new byte[2 + 2 * count];
            answer[0] = function;
            answer[1] = (byte)(2 * count);
            lock (registers)
                for (int i = 0; i < count; i++)
                {
                    short value;
                    if (!registers.TryGetValue((ushort)(start + i), out value)) return new byte[] { (byte)(function | 0x80), 2 };
                    answer[2 + 2 * i] = (byte)(value >> 8);
                    answer[3 + 2 * i] = (byte)value;
                }
            return answer;
        }

        private static byte[] ReadExactly(Stream stream, int length)
        {
            var buffer = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = stream.Read(buffer, read, length - read);
                if (n == 0) throw new IOException("Connection closed");
                read += n;
            }
            return buffer;
        }
    }
}
