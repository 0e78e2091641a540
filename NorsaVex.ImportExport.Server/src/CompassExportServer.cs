/*
 * Runs one import/export configuration as a console process. Start first loads every plugin from
 * the executable's folder and calls OnLoad on each, then reads the binary configuration. It makes
 * the plugin whose exact type the exporter requires the exporter, and wires each plugin whose type
 * a configured importer requires so that its data, alarm, object and connection callbacks go to
 * the exporter. The exporter starts before the importers; Stop tears everything down in reverse.
 * Main maps the outcome to exit codes: 2 for usage, 1 for a failed start, 0 after a normal stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport.Server
{
    /// <summary>
    /// Runs one configuration (.cxport): its importers send their values to its exporter.
    /// </summary>
    public class CompassExportServer : ImportExportServer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CompassExportServer));

        private readonly string configurationFile;
        /// <summary>
        /// Starts empty so that Stop also works when Start throws before the plugins are loaded.
        /// </summary>
        private List<IImportExportPlugin> plugins = new List<IImportExportPlugin>();
        private readonly List<IImportService> importers = new List<IImportService>();
        private IExportService exporter;

        public CompassExportServer(string configurationFile)
        {
            this.configurationFile = configurationFile;
        }

        /// <summary>
        /// Throws when the configuration can't be loaded or its exporter plugin isn't there.
        /// </summary>
        public override void Start()
        {
            LogInitializer.Init();
            plugins = new PluginHandler().LoadPlugins(AppDomain.CurrentDomain.BaseDirectory);
            foreach (IImportExportPlugin plugin in plugins)
                plugin.OnLoad();

            // A file that loads as some other type gives null through "as" and so raises the same
            // exception.
            var def = ClientSetup.LoadBinaryDocument(configurationFile) as ImportExportDefinition;
            if (def == null || def.Exporter == null)
                throw new InvalidOperationException("No configuration in " + configurationFile);

            foreach (IImportExportPlugin plugin in plugins)
            {
                // The match is on the exact runtime type, so a subclass does not qualify; if
                // several plugins match, the last one wins.
                if (plugin is IExportService && plugin.GetType() == def.Exporter.RequiredExportType)
                    exporter = (IExportService)plugin;
            }
            if (exporter == null)
                throw new InvalidOperationException("No export plugin " + def.Exporter.RequiredExportType);
            exporter.Initialize(def);

            foreach (IImportExportPlugin plugin in plugins)
            {
                var importer = plugin as IImportService;
                // A plugin is used as an importer only when some configured importer client
                // requires exactly its type.
                if (importer == null || !def.Importers.Exists(client => client.RequiredImportType == plugin.GetType()))
                    continue;
                importer.Initialize(def, true);
                importer.DataChangedCallback += exporter.HandleScalar;
                importer.AlarmStateChangedCallback += exporter.HandleAlarm;
                importer.ObjectChangedCallback += exporter.HandleObject;
                importer.ConnectionChanged += exporter.HandleConnectionState;
                importers.Add(importer);
            }

            // The exporter starts first so that it is already running when the importers begin
            // raising callbacks.
            exporter.Start();
            foreach (IImportService importer in importers)
                importer.Start();
            Log.Info(string.Format("Running {0}: {1} importer(s) into {2}", configurationFile, importers.Count, exporter));
        }

        public override void Stop()
        {
            // Importers stop in reverse order of start, before the exporter they feed.
            for (int i = importers.Count - 1; i >= 0; i--)
                importers[i].Stop();
            importers.Clear();
            // Null when Start failed before an exporter was chosen.
            if (exporter != null)
                exporter.Stop();
            exporter = null;
            // Every loaded plugin gets OnUnLoad, even when Start threw partway through.
            foreach (IImportExportPlugin plugin in plugins)
                plugin.OnUnLoad();
            plugins.Clear();
        }

        /// <summary>
        /// CompassExport.exe file.cxport: runs the configuration until Enter or Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: CompassExport.exe <file.cxport>");
                return 2;
            }
            var server = new CompassExportServer(args[0]);
            try
            {
                server.Start();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; Stop then undoes whatever Start had
                // already done.
                Log.Error(ex.Message);
                server.Stop();
                return 1;
            }

            var stop = new ManualResetEvent(false);
            // Setting e.Cancel keeps the process alive, so Stop runs and Main returns 0.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            // Without a console (stdin at its end) ReadLine returns null at once: then only Ctrl+C stops.
            new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            Console.WriteLine("Running, press Enter or Ctrl+C to stop.");
            // Blocks until either Enter or Ctrl+C sets the event.
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
