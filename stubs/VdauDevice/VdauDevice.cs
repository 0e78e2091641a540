// Stand-in for a VDAU unit (plain device stand-in, not the real unit): serves on 127.0.0.1 the
// two pages the VDAU import reads, as HTML tables: /vicstatus with the model id and modify date
// of a unit setup file, and /vic with a header row, then vector/value rows: vector 0 is the
// sensor-OK bit word (a set bit marks a failed sensor), then a changing value for each output
// vector of the setup.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace NorsaVex.Stubs.VdauDevice
{
    public class VdauDevice
    {
        private static readonly XNamespace Ns = "urn:LORVOTRO.XDAU.XMLSetup";
        private readonly TcpListener listener;
        private readonly string modelId;
        private readonly string modifyDate;
        private readonly int[] vectors;
        private int requests;

        /// <summary>Bit word sent as vector 0; bit n-1 set means the sensor of channel n failed.</summary>
        public int SensorWord = 2;

        /// <summary>Port 0 takes a free port; Port tells which.</summary>
        public VdauDevice(int port, string setupFile)
        {
            XElement setup = XDocument.Load(setupFile).Root;
            modelId = setup.Element(Ns + "ObjectModelID").Value;
            modifyDate = setup.Element(Ns + "ModifyDate").Value;
            vectors = setup.Descendants(Ns + "ACDCOutput").Select(o => (int)o.Attribute("Index")).Where(i => i > 0).Distinct().ToArray();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>
        /// Value of a vector at the n-th /vic request: ten times the vector plus a tenth of n
        /// modulo 10, so vector 3 moves between 30.0 and 30.9.
        /// </summary>
        public static double Value(int vector, int request)
        {
            return vector * 10 + (request % 10) / 10.0;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string request = reader.ReadLine() ?? string.Empty;
                        // The headers are read to their end, so closing does not reset the connection.
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        string path = request.Split(' ').Length > 1 ? request.Split(' ')[1] : string.Empty;
                        string body = "<html><body><table>" + Rows(path) + "</table></body></html>";
                        string head = path == "/vic" || path == "/vicstatus" ? "200 OK" : "404 Not Found";
                        byte[] answer = Encoding.ASCII.GetBytes(string.Format(
                            "HTTP/1.0 {0}\r\nContent-Type: text/html\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n{2}",
                            head, body.Length, body));
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private string Rows(string path)
        {
            if (path == "/vicstatus")
                return Row("0", modelId) + Row("1", modifyDate);
            if (path != "/vic") return string.Empty;
            int n = Interlocked.Increment(ref requests);
            var rows = new StringBuilder(Row("Vector", "Value"));
            rows.Append(Row("0", SensorWord.ToString(CultureInfo.InvariantCulture)));
            foreach (int vector in vectors)
                rows.Append(Row(vector.ToString(CultureInfo.InvariantCulture), Value(vector, n).ToString("0.0", CultureInfo.InvariantCulture)));
            return rows.ToString();
        }

        private static string Row(string key, string value)
        {
            return "<tr><td>" + key + "</td><td>" + value + "</td></tr>";
        }

        /// <summary>VdauDevice.exe port [setup file]; runs until stopped (Ctrl+C).</summary>
        public static void Main(string[] args)
        {
            string setupFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "ObjConfigDir", "MonitoringTemplates", "VDAU-Demo", "VDAU-Demo.xml");
            var device = new VdauDevice(int.Parse(args[0]), setupFile);
            Console.WriteLine("VDAU unit on 127.0.0.1:{0}", device.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
