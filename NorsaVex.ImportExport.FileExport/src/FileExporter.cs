/*
 * Writes each scalar, alarm and object-wrapped scalar it receives as one text line into rolling
 * files in the client's SavePath. Initialize takes the FileExportClient from the definition, Start
 * creates the folder, the Handle methods feed WriteLine, and Stop closes the current file. Writing
 * and closing share one lock, so lines from several threads do not interleave. A write after Stop
 * opens a new file. Initialize must succeed before Start or any Handle call, because those read
 * client directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.IOCore;
using log4net;

namespace NorsaVex.ImportExport.FileExport
{
    /// <summary>
    /// Export plugin that writes one line per value into files as its FileExportClient describes:
    /// date, time, client handle and value joined by the separator.
    /// </summary>
    public class FileExporter : IImportExportPlugin, IExportService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FileExporter));

        /// <summary>
        /// The lock guards writer, fileStart, lines and files together, since the rotation check
        /// and the write have to see the same state.
        /// </summary>
        private readonly object locker = new object();
        private FileExportClient client;
        private StreamWriter writer;
        private DateTime fileStart;
        private int lines;
        /// <summary>
        /// The file counter rises with each file opened by this instance and goes into the file
        /// name. That keeps two files started within the same second apart.
        /// </summary>
        private int files;

        #region Implement IOCore.IImportExportPlugin
        public string PluginName { get { return typeof(FileExporter).FullName; } }
        public void OnLoad() { }
        public void OnUnLoad() { }
        public string PluginType { get { return typeof(FileExporter).FullName; } }
        public IPluginHost PluginHost { get { return null; } set { } }
        #endregion

        #region Implement IOCore.IExportService
        public ExportClient GetClentObject()
        {
            return new FileExportClient();
        }

        /// <summary>
        /// Defaults for a new client: the temp folder, semicolon-separated lines, and a new file
        /// every 10000 lines or every 3600 seconds (one hour).
        /// </summary>
        public ExportClient CreateNewInstance()
        {
            return new FileExportClient
                       {
                           SavePath = Path.GetTempPath(),
                           DateFormat = "yyyy-MM-dd",
                           TimeFormat = "HH:mm:ss",
                           Separator = ";",
                           Invalid = "invalid",
                           MaxNumberOfLines = 10000,
                           TimeInterval = 3600
                       };
        }

        /// <summary>
        /// Clients of another type get an empty list, meaning no complaints.
        /// </summary>
        public List<string> Validate(ExportClient ex)
        {
            if (ex is FileExportClient)
                return (ex as FileExportClient).Validate();
            return new List<string>();
        }

        public bool Initialize(ImportExportDefinition ex)
        {
            // When the definition holds another exporter type, client becomes null and false is
            // returned.
            client = ex.Exporter as FileExportClient;
            return client != null;
        }

        public void Cleanup() { }

        public void Start()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(client.SavePath);
        }

        public void Stop()
        {
            lock (locker)
            {
                if (writer != null)
                    writer.Close();
                writer = null;
            }
        }

        public void HandleScalar(ScalarDataItem[] item)
        {
            // The invalid marker is written as the client's Invalid text. Other values use the
            // invariant culture, so 3.5 is written as "3.5" whatever the machine's locale.
            foreach (var i in item)
                WriteLine(i.Timestamp, i.ClientHandle, i.Value == MeasurementValue.InvalidValue ? client.Invalid : i.Value.ToString(CultureInfo.InvariantCulture));
        }

        public void HandleAlarm(AlarmStateItem[] item)
        {
            foreach (var i in item)
                WriteLine(i.Timestamp, i.ClientHandle, i.Value.ToString());
        }

        /// <summary>
        /// Only scalar values wrapped in an object are written; other objects are ignored.
        /// </summary>
        public void HandleObject(DataObjectItem[] item)
        {
            foreach (var o in item)
                if (o.Value is ScalarDataItem)
                    HandleScalar(new ScalarDataItem[] { (ScalarDataItem)o.Value });
        }

        public void HandleConnectionState(string server, string alarmnode, ConnectionState state)
        {
            // Connection changes are only logged; nothing is written to the files.
            Log.Info(string.Format("{0} {1}: {2}", server, alarmnode, state));
        }
        #endregion

        /// <summary>
        /// A new file is begun after MaxNumberOfLines lines or TimeInterval seconds.
        /// </summary>
        private void WriteLine(DateTime stamp, string handle, string value)
        {
            lock (locker)
            {
                // Rotation is checked only when a line arrives. With 3600 seconds, a file begun at
                // 10:00:00 is closed by the first write at or after 11:00:00, so a quiet file can
                // stay open past its interval.
                if (writer != null && (lines >= client.MaxNumberOfLines || DateTime.Now >= fileStart.AddSeconds(client.TimeInterval)))
                {
                    writer.Close();
                    writer = null;
                }
                if (writer == null)
                {
                    fileStart = DateTime.Now;
                    lines = 0;
                    // The name joins the client name, the file's start time and the counter, for
                    // example Pump-yyyyMMdd-HHmmss-3.txt. This StreamWriter constructor replaces
                    // any existing file with that name.
                    string name = string.Format("{0}-{1:yyyyMMdd-HHmmss}-{2}.txt", client.Name, fileStart, ++files);
                    // AutoFlush pushes each line to disk at once, so an abrupt end loses little.
                    writer = new StreamWriter(Path.Combine(client.SavePath, name)) { AutoFlush = true };
                }
                // Date and time come from the item's own timestamp, not from the file's start
                // time.
                writer.WriteLine(string.Join(client.Separator, stamp.ToString(client.DateFormat), stamp.ToString(client.TimeFormat), handle, value));
                lines++;
            }
        }
    }
}
