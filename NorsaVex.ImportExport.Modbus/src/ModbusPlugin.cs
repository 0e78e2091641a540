/*
 * Connects Modbus import clients to the host: it creates, copies, renames, validates and starts
 * them, and builds their tag trees for the editor. Initialize makes one ModbusHandler per client
 * when the server starts, and the plugin forwards that handler's connection and data events to its
 * own subscribers. Tag tree nodes are cached in nodevalues under "client/register" keys, and node
 * filters and FilterKey use the same keys. ContextMenu stores the right-clicked node in
 * contextNode, and the click handlers then act on it to export or import CSV tags, edit filters or
 * copy channel names. clientNames holds every client name that is taken, and GetUniqueName checks
 * against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.CompassDb.Setup;
using NorsaVex.ImportExport.IOCore;
using System.Configuration;
using log4net;

namespace NorsaVex.ImportExport.Modbus
{
  public class ModbusPlugin : IImportExportPlugin, IImportService
  {
    /// <summary>
    /// Shared by all instances for debug, warning and error output about loading, CSV import and
    /// handler cleanup.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof (ModbusPlugin));
    /// <summary>
    /// Set once, by the first OnLoad call, to the shared RequestController instance.
    /// </summary>
    private RequestController requestController;
    private IModbusRequestService modbusRequestService;
    /// <summary>
    /// The node last passed to ContextMenu. Each menu click handler reads it, so a handler works on
    /// whichever node was right-clicked most recently.
    /// </summary>
    private ModbusTreeNode contextNode;
    /// <summary>
    /// One running handler per client, filled only by Initialize when startServer is true. Stop
    /// empties it.
    /// </summary>
    private readonly Dictionary<ImportClient, ModbusHandler> instances = new Dictionary<ImportClient, ModbusHandler>();
    /// <summary>
    /// Cache of tree nodes. A client's root node is stored under the client name and each tag node
    /// under "client/register". Cleanup and rename remove every key that belongs to a client.
    /// </summary>
    private readonly Dictionary<string, ModbusTreeNode> nodevalues = new Dictionary<string, ModbusTreeNode>();
    /// <summary>
    /// Names already taken by clients. GetUniqueName checks this list by default, and each create,
    /// copy, rename and load updates it.
    /// </summary>
    private readonly List<string> clientNames = new List<string>();
    private ImportExportDefinition config;

    /// <summary>
    /// Splits one CSV row into the six columns that ExportCsvClick writes: register name, register,
    /// command, data type, node name and setup number.
    /// </summary>
    internal class CsvDecoder
    {
      private readonly string[] parts;
      public string TagName = string.Empty;
      public string Register = string.Empty;
      public string Command = string.Empty;
      public string DataType = string.Empty;
      public string NodeName = string.Empty;
      public int SetupNumber = -1;
      public CsvDecoder(string csvLine)
      {
        // The separators are tried in order, and the first split that yields at least six parts is
        // used. "T1;100;3;Int;Pump;2" splits into one part on ',' and then six on ';', so ';' is
        // used. If no separator gives six parts, parts keeps the tab split and Valid is false.
        var separators = new[]{ ',', ';', '\t' };
        foreach (var separator in separators)
        {
          parts = csvLine.Split(separator);
          if (!Valid)
          {
            continue;
          }
          TagName = parts[0];
          Register = parts[1];
          Command = parts[2];
          DataType = parts[3];
          NodeName = parts[4];
          // When the text is not a number, TryParse stores 0. Only a row that never became valid
          // keeps -1, so ImportCsvClick cannot reject a non-numeric setup column by its -1 check.
          int.TryParse(parts[5], out SetupNumber);
          break;
        }
      }     
      public bool Valid
      {
        get { return parts.Length >= 6; }
      }
    }

    public override string ToString()
    {
      return "Modbus Import Module";
    }

    /**
     * Plugin overloads
     */
    public void OnLoad()
    {
      // Only the first call initializes the shared controller. Later calls do nothing.
      if (requestController == null)
      {
        requestController = RequestController.Instance;
        requestController.OnLoad();
      }
    }

    public void OnUnLoad()
    {
    }

    public IPluginHost PluginHost
    {
      get { return null; }
      set { }
    }

    public string PluginName
    {
      get { return typeof (ModbusPlugin).FullName; }
    }

    public string PluginType
    {
      get { return typeof (ModbusPlugin).FullName; }
    }

    public event AlarmStateHandler AlarmStateChangedCallback;

    public void Cleanup(ImportClient client)
    {
      // Every cached tree key for this client goes, both the root under its name and its
      // "name/register" tag nodes, so a client created later under the same name builds a new
      // tree.
      var items = nodevalues.Keys.Where(key => ImportClient.IsKeyOf(key, client.Name)).ToList();
      foreach (var item in items)
        nodevalues.Remove(item);

      ModbusHandler handler = null;
      // A client without a running handler passes null, and CleanupHandler ignores null.
      if (instances.ContainsKey(client))
        handler = instances[client];
      CleanupHandler(handler);
      clientNames.Remove(client.Name);
    }

    public void CleanupHandler(ModbusHandler handler)
    {
      // The handler is shut down and then unsubscribed, so it no longer raises the plugin's
      // ConnectionChanged or DataChangedCallback events.
      if (handler != null)
      {
        handler.CleanUp();
        handler.ResetConnection();
        handler.ConnectionChanged -= ServerConnectionChanged;
        handler.DataChangedCallBack -= ServerDataChangedCallBack;
      }
    }


    public event ConnectEventHandler ConnectionChanged;

    public List<MenuItem> ContextMenu(ImportNode node)
    {
      var retVal = new List<MenuItem>();

      // Only Modbus tree nodes that have a client get a menu. Other nodes get an empty list.
      if (!(node is ModbusTreeNode))
        return retVal;

      var instance = (ModbusClient) node.Client;
      if (instance == null)
        return retVal;

      // Stored for the click handlers, which run after the user picks an entry.
      contextNode = node as ModbusTreeNode;

      if (contextNode.Nodes.Count > 0)
      {
        var exportitem = new MenuItem("Export tags to .csv file...", ExportCsvClick);
        retVal.Add(exportitem);
        // Create is offered unless this node already holds the client's filter. With FilterKey
        // "Pump/R1" and the root node "Pump" both Create and Edit show, while on node "Pump/R1"
        // only Edit shows.
        if (instance.FilterKey != contextNode.ModbusIdKey || instance.FilterKey == String.Empty)
        {
          var filterItem = new MenuItem("Create new NodeFilter", NewfilterClick);
          retVal.Add(filterItem);
        }
        if (instance.FilterKey != String.Empty)
        {
          var editfilter = new MenuItem("Edit NodeFilter", EditfilterClick);
          retVal.Add(editfilter);
        }
      }
      // Import and channel copy are offered on every Modbus node, but export and filter entries
      // only on nodes with children.
      var importitem = new MenuItem("Import tags from .csv file...", ImportCsvClick);
      retVal.Add(importitem);
      var channelsitem = new MenuItem("Copy channel names to clipboard", ChannelnamesClick);
      retVal.Add(channelsitem);
      return retVal;
    }

    public ImportClient Copy(ImportClient client)
    {
      var instance = client as ModbusClient;
      if (instance == null)
        return null;

      var copy = new ModbusClient
        {
            Name = GetUniqueName(instance.Name),
            DeviceIp = instance.DeviceIp,
            Port = instance.Port,
            SlaveId = instance.SlaveId,
            AlarmNode = instance.AlarmNode,
            UpdateRate = instance.UpdateRate,
            Input = instance.Input,
            NodeFilter = instance.NodeFilter,
            FilterKey = instance.FilterKey,
            IncludeTagsOnSheet = instance.IncludeTagsOnSheet,
            RemoteHostName = instance.RemoteHostName,
            RemoteDatabaseName = instance.RemoteDatabaseName,
            Tags = instance.Tags.Select(tag => tag.Clone() as ModbusMeasurementTag).ToArray()
        };

      // The new name is reserved before it is returned, so the next copy of the same source gets
      // the next suffix.
      clientNames.Add(copy.Name);
      // Filter keys start with the client name ("Client/Register"). They are rewritten to the
      // copy's name so the copy's filter points at its own tree nodes.
      copy.FilterKey = ImportClient.Rekey(copy.FilterKey, instance.Name, copy.Name);
      var nodeselection = copy.NodeFilter.Select(key => ImportClient.Rekey(key, instance.Name, copy.Name)).ToList();
      copy.NodeFilter = nodeselection;

      return copy;
    }

    public void CopyFilter(ImportNode node)
    {
      if (node != null)
      {
        var instance = node.Client as ModbusClient;
        // The node argument is replaced by the cached node for the client's current filter key.
        // Without a cached node no dialog opens.
        node = nodevalues.ContainsKey(instance.FilterKey) ? nodevalues[instance.FilterKey] : null;
        if (node != null)
        {
          // The dialog is filled with the client's saved selection and then shown. OK writes the
          // new selection back to the client.
          var nodeFilter = new NodeFilter(node.FilterKey);
          PutFilterSettings(instance, nodeFilter, node);
          Showfilter(instance, nodeFilter, node);
        }
      }
    }

    public ImportClient CreateNewInstance()
    {
      ModbusClient retVal = null;
      var newModbus = new ModbusDialog();
      // This setting is read but has no effect on the client that is built.
      var supportedVersion = ConfigurationSettings.AppSettings["SupportedInterfaceVersion"];
      if (newModbus.ShowDialog() == DialogResult.OK)
      {
        // Values not set here, such as SlaveId and tags, keep the defaults of a new ModbusClient,
        // and the update rate starts at 10.
        retVal = new ModbusClient
          {
              Name = GetUniqueName(newModbus.DeviceName),
              Port = newModbus.Port,
              DeviceIp = newModbus.Ip,
              Input = InputType.Modbus,
              RemoteHostName = newModbus.CVM,
              RemoteDatabaseName = newModbus.Database,
              UpdateRate = 10
          };
        // The name is reserved only when the dialog ends with OK. A cancelled dialog returns null
        // and reserves nothing.
        clientNames.Add(retVal.Name);
      }

      return retVal;
    }

    public event DataHandler DataChangedCallback;

    public ImportClient GetClentObject()
    {
      return new ModbusClient();
    }

    public ImportNode GetClientHierachi(ImportClient client)
    {
      var instance = client as ModbusClient;
      if (instance == null)
        return null;

      // A client that has both a remote host and a database is registered with the Compass backend
      // once, keyed by its InfoKey.
      if (!string.IsNullOrEmpty(instance.RemoteHostName) && !string.IsNullOrEmpty(instance.RemoteDatabaseName))
        if (!CompassBackend.Instance.ClientExist(instance.InfoKey))
          CompassBackend.Instance.CreateClient(instance, instance.RemoteHostName, instance.RemoteDatabaseName);

      ModbusTreeNode node;
      // The tree is built on the first call for a client name and later returned from the cache.
      // Tags added to the client after that appear only if the cache entry is removed first.
      if (!nodevalues.ContainsKey(client.Name))
      {
        node = new ModbusTreeNode(instance.Name, instance){ModbusIdKey = instance.Name};
        nodevalues.Add(node.ModbusIdKey, node);
        if (client.Tags != null)
          foreach (ModbusMeasurementTag tag in client.Tags)
          {
            // The key is "client/register name", the same form that NodeFilter and FilterKey
            // store. A second tag with the same register name gets the next free key.
            var modbusTag = new ModbusTreeNode(tag, client){ModbusIdKey = GetUniqueName(String.Format("{0}/{1}", client.Name, tag.GetRegName()), nodevalues.Keys), Tag = tag};
            nodevalues.Add(modbusTag.ModbusIdKey, modbusTag);
            node.Nodes.Insert(node.Nodes.Count, modbusTag);
          }
      }
      else
        node = nodevalues[client.Name];

      return node;
    }

    public ImportClient GetFilterSettings(ImportNode node)
    {
      var instance = node.Client as ModbusClient;
      if (instance == null)
        return null;
      // The tags are replaced with an empty array on the same client object, which is then
      // returned. No copy is made.
      instance.Tags = new List<ModbusMeasurementTag>().ToArray();
      return instance;
    }

    public Type[] GetImplementationTypes()
    {
      return null;
    }

    public bool Initialize(ImportExportDefinition io, bool startServer)
    {
      Log.Debug("Modbus Plugin is initialized.");
      config = io;

      // Every loaded client's name is reserved, whatever its CheckConfig says.
      foreach (var client in io.Importers)
        if (!clientNames.Contains(client.Name))
          clientNames.Add(client.Name);

      // Stops at the first client that fails CheckConfig and returns false. Clients handled before
      // it stay registered in instances.
      foreach (var client in io.Importers)
      {
        // When the server starts, the || makes CheckConfig run for no client, so a backend that
        // cannot be reached does not stop startup.
        if (startServer || CheckConfig(client))
        {
          // A handler is made only for clients whose RequiredImportType is this plugin's type.
          // Dictionary.Add throws if the client already has a handler, so Stop must run before a
          // second start.
          if (client.RequiredImportType == GetType() && startServer)
          {
            var newInstance = new ModbusHandler(this, client as ModbusClient);
            instances.Add(client, newInstance);
            newInstance.ConnectionChanged += ServerConnectionChanged;
            newInstance.DataChangedCallBack += ServerDataChangedCallBack;
          }
        }
        else
          return false;
      }
      return true;
    }

    public bool IsInitialised()
    {
      return true;
    }

    public bool IsRunning()
    {
      return true;
    }

    private void ServerDataChangedCallBack(ScalarDataItem[] data)
    {
      // With no subscriber the data is dropped.
      if (DataChangedCallback != null)
        DataChangedCallback(data);
    }

    private void ServerConnectionChanged(string server, string alarmnode, ConnectionState state)
    {
      if (ConnectionChanged != null)
        ConnectionChanged(server, alarmnode, state);
    }

    public event DatoObjectHandler ObjectChangedCallback;


    public ImportNode OnClientRename(ImportClient client, string newName)
    {
      var modbusClient = client as ModbusClient;
      if (modbusClient != null)
      {
        // The old name is still in clientNames at this point, so renaming a client to its own name
        // yields "name_1".
        string uniqName = GetUniqueName(newName);
        // update the object keys
        modbusClient.FilterKey = ImportClient.Rekey(modbusClient.FilterKey, modbusClient.Name, uniqName);
        var keys = modbusClient.NodeFilter.Select(key => ImportClient.Rekey(key, modbusClient.Name, uniqName)).ToList();
        modbusClient.NodeFilter = keys;
        // The tree cached under the old name goes, so a client that takes that name later gets
        // its own.
        foreach (var item in nodevalues.Keys.Where(key => ImportClient.IsKeyOf(key, modbusClient.Name)).ToList())
          nodevalues.Remove(item);
        clientNames.Remove(modbusClient.Name);
        clientNames.Add(uniqName);
        modbusClient.Name = uniqName;
        // Called after the name changes and the cache is cleared, so a new tree is built under the
        // new keys.
        var node = GetClientHierachi(modbusClient);
        node.Text = modbusClient.Name;
        return node;
      }
      return null;
    }

    public void Start()
    {
      Log.Debug(String.Format("{0} is started", this));
    }

    public void Stop()
    {
      // Every handler is cleaned up before the dictionary is cleared, because clearing inside the
      // loop would break the enumeration.
      foreach (var handler in instances.Values)
      {
        CleanupHandler(handler);
        Log.Debug(String.Format("Modbus handler {0} is cleared.", handler));
      }
      instances.Clear();
      Log.Debug(String.Format("{0} is stopped", this));
    }

    public List<string> Validate(List<ImportClient> importers)
    {
      var retVal = new List<string>();
      // Holds the first Modbus client's host as the reference. While that is empty, the next
      // client's host takes its place. With hosts "", "A", "B" the reference becomes "A", and only
      // the third client is reported.
      var modbustyperemotehost = String.Empty;
      var modbustyperemotedatabase = String.Empty;
      var modbustypedevices = new List<string>();
      foreach (var importClient in importers)
      {
        if (importClient is ModbusClient)
        {
          var instance = importClient as ModbusClient;
          // Each client's own checks come first, then the rules that compare clients.
          retVal.AddRange(instance.Validate());
          if (modbustyperemotehost == String.Empty)
            modbustyperemotehost = instance.RemoteHostName;

          if (modbustyperemotehost != String.Empty && instance.RemoteHostName != modbustyperemotehost)
            retVal.Add(String.Format("RemoteHostName must be the same for all Modbus import clients: {0} is different.",
                                     importClient.Name));
          if (modbustyperemotedatabase == String.Empty)
            modbustyperemotedatabase = instance.RemoteDatabaseName;

          if (modbustyperemotedatabase != String.Empty && instance.RemoteDatabaseName != modbustyperemotedatabase)
            retVal.Add(String.Format("RemoteDatabaseName must be the same for all Modbus import clients: {0} is different.",
                                     importClient.Name));
          if (!modbustypedevices.Contains(instance.DeviceIp))
            modbustypedevices.Add(instance.DeviceIp);
        }
      }
      return retVal;
    }

    public bool CheckConfig(ImportClient client)
    {
      // True only when the client implements ICompassSetup and the backend version for its CVM
      // could be initialized.
      var compassSetup = client as ICompassSetup;
      if (compassSetup != null)
      {
        if (CompassBackend.Instance.InitBackendVersion(compassSetup.CVM))
        {
          return true;
        }
      }
      return false;
    }

    /********************************************************************
     *   Context Menu fucntions
     ********************************************************************/

    private void LoadPdcClick(object sender, EventArgs args)
    {
      if (contextNode != null)
      {
        var instance = contextNode.Client as ModbusClient;
        if (instance != null)
          try
          {
            MeasurementTag[] tags = instance.GetDefaultPDCheckTags();
            foreach (ModbusMeasurementTag tag in tags)
            {
              // Keys use the register identifier, Identifiers[1]. If a key is already cached,
              // Dictionary.Add throws, and the catch below logs it. Tags added before that error
              // stay in the tree.
              var newTag = new ModbusTreeNode(tag, instance){ModbusIdKey = String.Format("{0}/{1}", instance.Name, tag.Input.Identifiers[1].IdValue)};
              nodevalues.Add(newTag.ModbusIdKey, newTag);
              contextNode.Nodes.Add(newTag);
            }
          }
          catch (Exception ex)
          {
            Log.Error(String.Format("Loading default PDCheck settings failed: {0}", ex.Message));
          }
      }
    }

    private void NewfilterClick(object sender, EventArgs args)
    {
      if (contextNode != null)
      {
        ModbusTreeNode node = contextNode;
        var instance = node.Client as ModbusClient;
        // Here the filter starts with every node of a clone of the tree checked. EditfilterClick
        // instead loads the client's saved selection.
        var nodeFilter = new NodeFilter(contextNode.FilterKey);
        var cloned = node.Clone() as ModbusTreeNode;
        nodeFilter.SelectAll(cloned, n => ((ModbusTreeNode) n).ModbusIdKey);
        Showfilter(instance, nodeFilter, node);
      }
    }

    private void EditfilterClick(object sender, EventArgs args)
    {
      if (contextNode != null)
      {
        var instance = contextNode.Client as ModbusClient;
        var node = contextNode;
        var nodeFilter = new NodeFilter(node.FilterKey);
        PutFilterSettings(instance, nodeFilter, node);
        Showfilter(instance, nodeFilter, node);
      }
    }

    private void ExportCsvClick(object sender, EventArgs args)
    {
      if (contextNode != null)
      {
        var instance = contextNode.Client as ModbusClient;
        if (instance == null)
          return;
        if (instance.Tags != null)
        {
          var sfd = new SaveFileDialog {Filter = "Modbus Client .csv Export file (*.csv)|*.csv", InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal), AddExtension = true, RestoreDirectory = true};
          if (sfd.ShowDialog() != DialogResult.OK)
            return;
          // Columns are joined with the current culture's list separator. The importer only splits
          // on comma, semicolon or tab, so a file written under another separator cannot be read
          // back.
          var listSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
          var handler = new FileHandler();
          // The header row uses the literal names "Register Name" and "Node Name". ImportCsvClick
          // drops any row carrying these, so an exported file can be imported again.
          var csvlines = new List<string>{
                       String.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}", "Register Name", listSeparator, "Start Register",
                                     listSeparator,
                                     "Modbus Command", listSeparator, "Data Type",
                                     listSeparator, "Node Name", listSeparator,
                                     "Setup Number")};
          // Each tag gives one row with six columns in the order CsvDecoder reads them, the
          // register number going into the "Start Register" column.
          csvlines.AddRange(instance.Tags.Select(
                                                 tag =>
                                                 String.Format(
                                                               "{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}",
                                                               ((ModbusMeasurementTag) tag).GetRegName(), listSeparator,
                                                               ((ModbusMeasurementTag) tag).GetRegNo(), listSeparator,
                                                               ((ModbusMeasurementTag) tag).GetCommand(),
                                                               listSeparator,
                                                               ((ModbusMeasurementTag) tag).GetDataType(),
                                                               listSeparator,
                                                               tag.GetNodeName(), listSeparator,
                                                               ((ModbusMeasurementTag) tag).SetupNo)));

          handler.SaveCSVLines(sfd.FileName, csvlines);
        }
        else
        {
          MessageBox.Show("No Tags to export for the selected import client");
        }
      }
    }

    private void ImportCsvClick(object sender, EventArgs args)
    {
      var ofd = new OpenFileDialog {Filter = "Modbus .csv Import files (*.csv)|*.csv", Multiselect = false, InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)};
      if (ofd.ShowDialog() != DialogResult.OK)
        return;
      var csvFile = string.Empty;
      List<string> csvlines;
      try
      {
        csvFile = ofd.FileName;
        var handle = new FileHandler();
        csvlines = handle.LoadCSVLines(csvFile);
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Loading csv failed: {0}: {1})", csvFile, ex.Message));
        // The error is logged and then rethrown to the caller, so no tags are imported from an
        // unreadable file.
        throw;
      }

      // A row is kept only when it has six columns, a tag name, a node name and a setup number
      // that was parsed. A row is dropped if its tag name or its node name matches the header
      // text.
      var decoders =
               csvlines.Select(line => new CsvDecoder(line)).Where(
                                                                 decoder =>
                                                                 decoder.Valid && !string.IsNullOrEmpty(decoder.TagName) &&
                                                                 !string.IsNullOrEmpty(decoder.NodeName) &&
                                                                 decoder.SetupNumber != -1 &&
                                                                 (decoder.TagName != "Register Name" && decoder.NodeName != "Node Name"))
                              .ToList();
      if (contextNode != null)
      {
        var client = contextNode.Client as ModbusClient;
        if (client == null)
          return;
        // The lookup fails only when no setup info is available for the client. Rows whose node
        // names are unknown are logged, but they are still imported.
        if (CheckSetupInfo(client, decoders, csvFile))
        {
          // DecoderToTag also adds tree nodes under contextNode, so contextNode must still be the
          // node chosen for the import.
          var tags = DecoderToTag(client, decoders);
          MessageBox.Show(string.Format("{0} Tags added (Tags already defined was discarded)", tags.Count));
          var cloned = contextNode.Clone() as ModbusTreeNode;
          if (client.Tags != null)
          {
            var currTags = client.Tags.ToList();
            // New tags come first in the array, and the client's existing tags follow.
            tags.AddRange(currTags);
          }
          client.Tags = tags.ToArray();
        }
        else
        {
          MessageBox.Show("Please specify a CVM and a Database before importing the csv-file");
        }
      }
    }

    public void PutFilterSettings(ModbusClient instance, NodeFilter nodeFilter, ImportNode node)
    {
      var nodeClone = node.Clone() as ModbusTreeNode;
      // A clone is passed, so the dialog marks the saved keys without touching the live tree.
      nodeFilter.SetNodeSelection(instance.NodeFilter, nodeClone, n => ((ModbusTreeNode) n).ModbusIdKey);
    }

    private static void Showfilter(ModbusClient instance, NodeFilter nodeFilter, ImportNode node)
    {
      // Order matters on OK. The selection is read before the dialog closes, and NodeFilter is set
      // before GetActualTags, which reads it.
      nodeFilter.ShowDialog();
      if (nodeFilter.DialogResult == DialogResult.OK)
      {
        instance.NodeFilter = nodeFilter.GetSelectedNodes();
        // On a Modbus node the filter key is its ModbusIdKey, the same "client/register" form that
        // NodeFilter holds.
        instance.FilterKey = node is ModbusTreeNode ? (node as ModbusTreeNode).ModbusIdKey : node.FilterKey;
        nodeFilter.Close();
        instance.Tags = GetActualTags(instance, node);
        instance.FilterNode = node as ModbusTreeNode;
      }
    }

    /// <summary>
    /// Returns the tags under node whose keys are in client.NodeFilter. For each checked tag, every
    /// existing client tag with an equal Input is kept. Checked tags with no match are added after
    /// them, and unchecked client tags are dropped. With existing tags A and B and checks on A and
    /// C, the result is A then C.
    /// </summary>
    private static ModbusMeasurementTag[] GetActualTags(ModbusClient client, ImportNode node)
    {
      var allCheckedTags = new List<ModbusMeasurementTag>();
      var newTags = new List<ModbusMeasurementTag>();
      var retTags = new List<ModbusMeasurementTag>();
      var treenodeTag = node.Tag as ModbusMeasurementTag;
      if (node.Tag is ModbusMeasurementTag)
      {
        if (client.NodeFilter.Contains(((ModbusTreeNode) node).ModbusIdKey))
          allCheckedTags.Add(treenodeTag);
      }
      if (node.Nodes != null)
        allCheckedTags.AddRange(Getchecked(client, node.Nodes));

      foreach (var item in allCheckedTags)
      {
        var matchFound = false;
        if (client.Tags != null)
        {
          foreach (MeasurementTag tag in client.Tags)
          {
            if (tag.Input.Equals(item.Input))
            {
              retTags.Add((ModbusMeasurementTag) tag);
              matchFound = true;
            }
          }
        }

        if (!matchFound)
          newTags.Add(item);
      }
      retTags.AddRange(newTags);
      return retTags.ToArray();
    }

    private static IEnumerable<ModbusMeasurementTag> Getchecked(ModbusClient client, TreeNodeCollection nodes)
    {
      var ret = new List<ModbusMeasurementTag>();
      // Walks the whole subtree depth first, checking a node before its children.
      foreach (ModbusTreeNode node in nodes)
      {
        if (node.Tag is ModbusMeasurementTag)
        {
          var tag = (ModbusMeasurementTag) node.Tag;
          if (client.NodeFilter.Contains(node.ModbusIdKey))
            ret.Add(tag);
        }
        ret.AddRange(Getchecked(client, node.Nodes));
      }
      return ret;
    }

    /// <summary>
    /// Import channels and node names from the import file should exists in the CVM database
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="decoders"></param>
    /// <param name="csvFile"></param>
    /// <returns>If return Error: is false</returns>
    private static bool CheckSetupInfo(ModbusClient instance, IEnumerable<CsvDecoder> decoders, string csvFile)
    {
      var unknowntags = new List<CsvDecoder>();
      var knowntags = new List<string>();
      // Setup info cached on the client is used first. If there is none, it is fetched from the
      // backend using the client's remote host and database.
      SetupInfo info = instance.Info ?? CompassBackend.Instance.GetBackendInfo(instance.RemoteHostName, instance.RemoteDatabaseName);
      if (info != null)
      {
        foreach (var decoder in decoders)
        {
          string channelKey = info.GetChannelKey(decoder.NodeName);
          var modbusTag = String.Format("{0}/{1}", instance.Name, decoder.TagName);
          // An empty channel key means the node name is not known to the database. That row is
          // logged as unknown and does not stop the import.
          if (channelKey == String.Empty)
          {
            unknowntags.Add(decoder);
          }
          else
            knowntags.Add(modbusTag);
        }
        if (unknowntags.Count > 0)
        {
          MessageBox.Show("Errors detected in imported list, Please refer to log-file for details");
          Log.Warn(string.Format("Imported Csv-file: {0} contains unknown Tag(s)", csvFile));
          foreach (var decoder in unknowntags)
          {
            Log.Warn(
                     string.Format(" ---> Unknown Tag: ModbusRegister:{0} NodeName: {1} SetupNo:{2}", decoder.TagName,
                                   decoder.NodeName, decoder.SetupNumber));
          }
        }
        return true;
      }
      return false;
    }

    private List<MeasurementTag> DecoderToTag(ModbusClient client, IEnumerable<CsvDecoder> decoders)
    {
      var retVal = new List<MeasurementTag>();

      foreach (var csvtag in decoders)
      {
        // A row that matches an existing tag on register name, node name and setup number is
        // skipped, and it does not count in the number reported.
        if (TagExist(client, csvtag)) continue;
        // The key is made free against every cached key, so a repeated register name gets "_1",
        // "_2" and so on.
        var tagnode = new ModbusTreeNode(csvtag.TagName, client){ModbusIdKey = GetUniqueName(String.Format("{0}/{1}", client.Name, csvtag.TagName), nodevalues.Keys)};
        var tag = new ModbusMeasurementTag();
        // The column positions map to identifiers: input 0 to 3 hold tag name, register, command
        // and data type, and output 0 and 1 hold node name and setup number.
        tag.Input.Identifiers[0].IdValue = csvtag.TagName;
        tag.Input.Identifiers[1].IdValue = csvtag.Register;
        tag.Input.Identifiers[2].IdValue = csvtag.Command;
        tag.Input.Identifiers[3].IdValue = csvtag.DataType;
        tag.Output.Identifiers[0].IdValue = csvtag.NodeName;
        tag.Output.Identifiers[1].IdValue = csvtag.SetupNumber.ToString();
        // The key is free among the tree's keys, so every row gets a new tree node and its tag is
        // returned and added to the client.
        if (!nodevalues.ContainsKey(tagnode.ModbusIdKey))
        {
          nodevalues.Add(tagnode.ModbusIdKey, tagnode);
          tagnode.Tag = tag;
          contextNode.Nodes.Insert(contextNode.Nodes.Count, tagnode);
          retVal.Add(tag);
        }
        else
        {
          tagnode = nodevalues[tagnode.ModbusIdKey];
          tagnode.Tag = tag;
        }
      }
      return retVal;
    }

    private static bool TagExist(ImportClient instance, CsvDecoder newTag)
    {
      // A client with no tags, null or empty, never matches, so every row counts as new.
      if (instance.Tags != null && instance.Tags.Length > 0)
        return instance.Tags.Cast<ModbusMeasurementTag>().Any(
                                                              tag => tag.GetRegName() == newTag.TagName && tag.NodeName == newTag.NodeName &&
                                                                     tag.SetupNo == newTag.SetupNumber);
      return false;
    }

    /// <summary>
    /// Appends the lowest free counter. With "Pump" and "Pump_1" taken, "Pump" becomes "Pump_2". A
    /// name not yet taken comes back unchanged. This checks clientNames, or the names given, so
    /// callers add the result there to reserve it.
    /// </summary>
    private string GetUniqueName(string name, ICollection<string> names = null)
    {
      names = names ?? clientNames;
      var nameCounter = 0;
      if (names.Contains(name))
      {
        nameCounter++;
        while (names.Contains(name + "_" + nameCounter))
          nameCounter++;
      }

      return nameCounter > 0 ? name + "_" + nameCounter : name;
    }

    private void ChannelnamesClick(object sender, EventArgs args)
    {
      if (contextNode != null)
      {
        var instance = contextNode.Client as ModbusClient;
        var channelNames = new List<string>();
        // Only nodes whose kind is Channel are copied, in the order they appear in the client's
        // plant nodes.
        if (instance != null && instance.Nodes != null)
        {
          foreach (PlantTreeNode node in instance.Nodes)
          {
            if (node.kind == NodeType.Channel)
              channelNames.Add(node.nodeName);
          }
          var strBuilder = new StringBuilder();
          foreach (var name in channelNames)
          {
            // Each name is followed by the culture's list separator and a line break, so a
            // spreadsheet pastes one name per row.
            strBuilder.Append(name + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator + Environment.NewLine);
          }
          var encoded = Encoding.UTF8.GetBytes(strBuilder.ToString());
          var stream = new MemoryStream(encoded);
          var dataObject = new DataObject();
          dataObject.SetData(DataFormats.CommaSeparatedValue, stream);
          // The data goes on the clipboard as UTF-8 CSV, and the true argument keeps it there
          // after the application exits.
          Clipboard.SetDataObject(dataObject, true);
        }
      }
    }
  }
}
