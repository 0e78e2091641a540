using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.Server;
using Xunit;

// Mono's WinForms is not safe for modal dialogs shown from several test threads at once: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorsaVex.ImportExport.Tests
{
    /// <summary>
    /// Import plugin of the tests: at Start it raises a few values for each of its clients.
    /// </summary>
    public class TestImportPlugin : IImportExportPlugin, IImportService
    {
        private ImportExportDefinition definition;
        private bool running;

        public string PluginName { get { return "Test import"; } }
        public void OnLoad() { }
        public void OnUnLoad() { }
        public string PluginType { get { return "Import"; } }
        public IPluginHost PluginHost { get; set; }

        public ImportClient GetClentObject() { return new SampleImportClient { RequiredImportType = typeof(TestImportPlugin) }; }
        public ImportClient CreateNewInstance() { return GetClentObject(); }
        public ImportClient Copy(ImportClient client) { return client; }
        public void CopyFilter(ImportNode node) { }
        public ImportClient GetFilterSettings(ImportNode node) { return null; }
        public ImportNode GetClientHierachi(ImportClient client) { return null; }
        public List<string> Validate(List<ImportClient> importers) { return new List<string>(); }
        public bool Initialize(ImportExportDefinition io, bool startServer) { definition = io; return true; }
        public Type[] GetImplementationTypes() { return new Type[0]; }
        public List<MenuItem> ContextMenu(ImportNode node) { return new List<MenuItem>(); }
        public void Cleanup(ImportClient client) { }
        public ImportNode OnClientRename(ImportClient client, string newname) { return null; }
        public bool IsInitialised() { return definition != null; }
        public bool IsRunning() { return running; }
        public void Stop() { running = false; }

        public void Start()
        {
            running = true;
            foreach (ImportClient client in definition.Importers)
            {
                if (client.RequiredImportType != GetType())
                    continue;
                ConnectionChanged(client.Name, "", ConnectionState.Connected);
                DataChangedCallback(new[] { new ScalarDataItem { ClientHandle = client.Name + ".1", Value = 1.5, Timestamp = DateTime.Now }, new ScalarDataItem { ClientHandle = client.Name + ".2", Value = 2, Timestamp = DateTime.Now } });
                ObjectChangedCallback(new[] { new DataObjectItem { ClientHandle = client.Name, Value = new ScalarDataItem { ClientHandle = client.Name + ".3", Value = 3, Timestamp = DateTime.Now } } });
            }
        }

        public event DataHandler DataChangedCallback;
        public event AlarmStateHandler AlarmStateChangedCallback;
        public event ConnectEventHandler ConnectionChanged;
        public event DatoObjectHandler ObjectChangedCallback;
    }

    public static class Dialogs
    {
        /// <summary>Acts on the first shown form of type T once the modal loop shows it.</summary>
        public static void WhenShown<T>(Action<T> act) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                act(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Runs action; each modal dialog it opens is given to answer, or else gets its default
        /// button pressed.
        /// </summary>
        public static void AnsweringDialogs(Action action, Func<Form, bool> answer = null)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                        if ((answer == null || !answer(form)) && form.AcceptButton != null)
                            form.AcceptButton.PerformClick();
                };
                timer.Start();
                action();
            }
        }

        /// <summary>Gives path to a file dialog, confirms the node filter and closes message boxes.</summary>
        public static bool Answer(Form form, string path)
        {
            if (form.GetType().DeclaringType == typeof(CommonDialog))
            {
                form.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                form.AcceptButton.PerformClick();
            }
            else if (form is NodeFilter)
                Control<Button>(form, "OK").PerformClick();
            else
                form.Close();
            return true;
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T) form.Controls.Find(name, true).Single();
        }
    }

    public static class ServerRun
    {
        /// <summary>
        /// Runs a saved configuration in the server until its export files in dir hold the marker
        /// (30 s at most) and gives their text, all files joined.
        /// </summary>
        public static string ExportedText(string cxport, string dir, string marker)
        {
            var server = new CompassExportServer(cxport);
            server.Start();
            string text = "";
            for (int i = 0; i < 300 && !text.Contains(marker); i++, Thread.Sleep(100))
                if (Directory.Exists(dir))
                    text = string.Concat(Directory.GetFiles(dir).Select(File.ReadAllText));
            server.Stop();
            return text;
        }
    }
}
