/*
 * Keeps a registry of client names and a map from each started PdauClient to its PdauServer, and
 * passes server events on through the plugin's own events. Initialize registers names and, when
 * asked to, builds and subscribes servers; Cleanup and Stop take them down again. Creating,
 * copying and renaming clients all go through the names list, so GetUniqueName can add a numeric
 * suffix. Filter editing fills a NodeFilter dialog from a tree node, and an OK result becomes the
 * client's NodeFilter and, through GetActualTags, its tag list. The context-menu handlers act on
 * the node stored by the last ContextMenu call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.ImportExport;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.IOCore;
using System.Windows.Forms;
using System.IO;
using NorsaVex.ImportExport.CompassDb.Setup;
using LORVOTRO.XDAU.XMLSetup;
using System.Text;
using log4net;
namespace NorsaVex.ImporExport.Pdau
{
  public class PdauPlugin : IImportExportPlugin, IImportService
  {

    /// <summary>
    /// Holds only clients for which Initialize started a server, keyed by the client object itself;
    /// Cleanup and Stop remove entries.
    /// </summary>
    private readonly Dictionary<ImportClient, PdauServer> instances = new Dictionary<ImportClient, PdauServer>();
    /// <summary>
    /// Names registered by Initialize, CreateNewInstance, Copy and OnClientRename; GetUniqueName
    /// checks against it, and Cleanup frees a name for reuse.
    /// </summary>
    private readonly List<string> names = new List<string>();
    private ImportExportDefinition config;
    /// <summary>
    /// Refreshed by CreateNewInstance and searched by GetSetup; until CreateNewInstance has run it
    /// is empty, so GetSetup returns null.
    /// </summary>
    private List<DDAUSetup> validatedObjectModels = new List<DDAUSetup>(); 

    public static readonly ILog log = LogManager.GetLogger(typeof(PdauPlugin));
    public PdauPlugin()
    {
    }

    public event AlarmStateHandler AlarmStateChangedCallback = null;

    public event ConnectEventHandler ConnectionChanged = null;

    public event DatoObjectHandler ObjectChangedCallback = null;

    public event DataHandler DataChangedCallback = null;

    /// <summary>
    /// An importer whose name is already registered is skipped entirely, so a second importer with
    /// the same name gets no server. A server is built only when the importer is a PdauClient,
    /// startServer is true and its RequiredImportType is this plugin. The method returns true in
    /// every case.
    /// </summary>
    bool IImportService.Initialize(ImportExportDefinition io, bool startServer)
    {
      config = io;
      foreach (ImportClient importer in io.Importers)
      {
        if (!names.Contains(importer.Name))
        {
          names.Add(importer.Name);
          var importclient = importer as PdauClient;
          if (importclient != null && startServer &&
              importer.RequiredImportType == typeof(PdauPlugin))
          {
            var server = new PdauServer(importer as PdauClient);
            instances.Add(importer, server);
            server.ConnectionChanged += ServerConnectionChanged;
            server.DataObjectChangedCallBack += ServerDataObjectChangedCallBack;
            server.DataChangedCallBack += ServerDataChangedCallBack;
          }
        }
      }
      return true;
    }


    /// <summary>
    /// These relays forward a server's data unchanged; with no subscriber on the plugin's event the
    /// data is dropped.
    /// </summary>
    private void ServerDataObjectChangedCallBack(DataObjectItem[] data)
    {
      if (ObjectChangedCallback != null) ObjectChangedCallback(data);
    }
    private void ServerDataChangedCallBack(ScalarDataItem[] data)
    {
      if (DataChangedCallback != null) DataChangedCallback(data);
    }
    private void ServerAlarmStateChangedCallBack(AlarmStateItem[] data)
    {
      if (AlarmStateChangedCallback != null) AlarmStateChangedCallback(data);
    }


    private void ServerConnectionChanged(string server, string alarmnode, ConnectionState state)
    {
      if (ConnectionChanged != null) ConnectionChanged(server, alarmnode, state);
    }

    /// <summary>
    /// Example: with "A" and "A_1" registered, uniquify becomes 1, "A_1" is taken so it becomes 2,
    /// and "A_2" is returned. If "A" itself is free, "A" is returned even when "A_1" exists. The
    /// result is not registered here; callers add it to names.
    /// </summary>
    private string GetUniqueName(string name)
    {
      var uniquify = 0;
      if (names.Contains(name))
      {
        uniquify++;
        while (names.Contains(name + "_" + uniquify)) uniquify++;
      }
      return uniquify > 0 ? name + "_" + uniquify : name;
    }

    /// <summary>
    /// A client that is not a PdauClient yields null. The given newName is used as is, without
    /// GetUniqueName.
    /// </summary>
    public ImportNode OnClientRename(ImportClient client, string newName)
    {
      var c = client as PdauClient;
      if (c != null)
      {
        // Any saved conditions are held in conditionList and the client's entry is emptied during
        // the rename, then written back once the client carries the new name.
        var conditionList = GlobalCondition.Instance.Get(c);
        if (conditionList != null) GlobalCondition.Instance.Update(c, new List<ConditionParameter>());
        // The filter key and node filter keys of the client are put under the new name.
        c.FilterKey = ImportClient.Rekey(c.FilterKey, c.Name, newName);
        var list = new List<string>();
        foreach (string key in c.NodeFilter)
        {
          var s = ImportClient.Rekey(key, c.Name, newName);
          list.Add(s);
        }
        c.NodeFilter = list;
        // Runs while the client still has its old name, before names and Name are switched over.
        PdauObjects.Instance.CleanUp(c);
        names.Remove(c.Name);
        c.Name = newName;
        names.Add(newName);
        if (conditionList != null) GlobalCondition.Instance.Update(c, conditionList);
        return PdauObjects.Instance.GetNewHierachi(c);
      }
      return null;
    }



    /// <summary>
    /// Unsubscribing keeps the plugin's events from carrying that server's data after removal. The
    /// name and object entries are released even when no server was started for the client.
    /// </summary>
    public void Cleanup(ImportClient client)
    {
      PdauServer pdauServer = null;
      if (instances.ContainsKey(client)) pdauServer = instances[client];
      if (pdauServer != null)
      {
        pdauServer.CleanUp();
        pdauServer.ResetConnection();
        pdauServer.ConnectionChanged -= ServerConnectionChanged;
        pdauServer.DataChangedCallBack -= ServerDataChangedCallBack;
        pdauServer.DataObjectChangedCallBack -= ServerDataObjectChangedCallBack;
      }
      if (instances.ContainsKey(client)) instances.Remove(client);
      names.Remove(client.Name);
      PdauObjects.Instance.CleanUp(client as PdauClient);
    }

    public override string ToString()
    {
      return "VDAU scalar reader module";
    }

    public Type[] GetImplementationTypes()
    {
      return null;
    }

    public ImportClient GetClentObject()
    {
      return new PdauClient();
    }

    /// <summary>
    /// The dialog is shown again until it returns OK or Cancel. On OK the client gets fixed
    /// connection defaults, a unique name, and the object model that GetSetup finds in the list
    /// refreshed just above. Cancel returns null.
    /// </summary>
    public ImportClient CreateNewInstance()
    {
      PdauClient newclient = null;
      validatedObjectModels = PdauObjects.Instance.SearchforPdauFiles();
      var dlg = new PdauDialog(validatedObjectModels);
      var exit = false;
      var ifver = Appreader.GetApplicationValue("SupportedInterfaceVersion");
      while (!exit && dlg.DialogResult != DialogResult.Cancel)
      {
        dlg.ShowDialog();
        if (dlg.DialogResult == DialogResult.OK)
        {
          newclient = new PdauClient
          {
            Name = GetUniqueName(dlg.PdauName),
            ServiceName = "vic",
            UpdateRate = 10,
            IP = "192.168.01.01",
            Port = 8080,
            Input = InputType.HttpRequest,
            ObjectModel = GetSetup(dlg.PdauType),
            PDauMeasurementsetupName = dlg.PdauType.ObjectName,
            PDauModelId = dlg.PdauType.ObjectId,
            PDauDate = dlg.PdauType.ObjectDate,
            RemoteHostName = dlg.Cvm,
            RemoteDatabaseName = dlg.Database
          };

          names.Add(newclient.Name);
          exit = true;
        }
      }
      dlg.Close();
      if (exit)
        return newclient;
      return null;
    }

    /// <summary>
    /// The copy first shares the original's NodeFilter list, then receives a new rekeyed list, so
    /// the original's list is not changed. The copy's name is made unique and registered before
    /// rekeying.
    /// </summary>
    public ImportClient Copy(ImportClient client)
    {
      var instance = client as PdauClient;
      var copy = new PdauClient
      {
        Name = GetUniqueName(instance.Name),
        AlarmNode = instance.AlarmNode,
        ServiceName = instance.ServiceName,
        UpdateRate = instance.UpdateRate,
        IP = instance.IP,
        Port = instance.Port,
        RetryRequest = instance.RetryRequest,
        Input = instance.Input,
        NodeFilter = instance.NodeFilter,
        FilterKey = instance.FilterKey,
        AllMeas = instance.AllMeas,
        SingleMeas = instance.SingleMeas,
        IncludeTagsOnSheet = instance.IncludeTagsOnSheet,
        PType = instance.PType,
        RemoteHostName = instance.RemoteHostName,
        RemoteDatabaseName = instance.RemoteDatabaseName,
        PDauMeasurementsetupName = instance.PDauMeasurementsetupName,
        PDauModelId = instance.PDauModelId,
        PDauDate = instance.PDauDate,
        ObjectModel = instance.ObjectModel
      };
      names.Add(copy.Name);
      copy.FilterKey = ImportClient.Rekey(copy.FilterKey, instance.Name, copy.Name);
      List<string> list = copy.NodeFilter.Select(key => ImportClient.Rekey(key, instance.Name, copy.Name)).ToList();
      copy.NodeFilter = list;
      return copy;
    }


    /// <summary>
    /// A backend client is created only when both remote host and database are set and none exists
    /// yet under InfoKey. A non-Pdau client throws.
    /// </summary>
    public ImportNode GetClientHierachi(ImportClient client)
    {
      var importclient = client as PdauClient;
      if (importclient != null)
      {
        if (!string.IsNullOrEmpty(importclient.RemoteHostName) && !string.IsNullOrEmpty(importclient.RemoteDatabaseName))
          if (!CompassBackend.Instance.ClientExist(importclient.InfoKey))
            CompassBackend.Instance.CreateClient(
              importclient, importclient.RemoteHostName, importclient.RemoteDatabaseName
              );
        return PdauObjects.Instance.GetNewHierachi(importclient);
      }
      throw new ApplicationException("GetClentHierachi parameter must be Pdau client");
    }

    /// <summary>
    /// The passed node is replaced by the client's current filter root, and the dialog opens
    /// preselected with the client's present NodeFilter.
    /// </summary>
    public void CopyFilter(ImportNode node)
    {
      if (node != null)
      {
        var client = node.Client as PdauClient;
        node = PdauObjects.Instance.GetTreeNode(client.FilterKey) as PdauTreeNode;
        if (node != null)
        {
          var nodeFilter = new NodeFilter(node.FilterKey);
          PutFilterSettings(client, nodeFilter, node);
          Showfilter(client, nodeFilter, node);
        }
      }
    }

    /// <summary>
    /// Matches on both the id and the modify date as strings; the first match is returned, or null
    /// when none matches.
    /// </summary>
    public DDAUSetup GetSetup(PdauMeasurementSetup pdauMeasurementSetup)
    {
      foreach (var m in validatedObjectModels)
      {
        if (((pdauMeasurementSetup.ObjectId == m.ObjectModelID.Value.ToString()) && (pdauMeasurementSetup.ObjectDate == m.ModifyDate.Value.ToString())))
          return m;

      }
      return null;
    }

    /// <summary>
    /// Collects tags of nodes in this subtree whose key is in NodeFilter, and only while AllMeas is
    /// true. Each one that shares an Input with an existing client tag is replaced by that tag,
    /// keeping its settings, and new ones follow. Example: client tags X,Y and selected X,Z give
    /// [existing X, Z]; Y is dropped.
    /// </summary>
    private static PdauTag[] GetActualTags(PdauClient client, ImportNode node)
    {
      var taglist = new List<PdauTag>();
      var newlist = new List<PdauTag>();
      var merge = new List<PdauTag>();
      var tag = node.Tag as PdauTag;
      if (node.Tag is PdauTag)
      {
        if (client.NodeFilter.Contains((node as PdauTreeNode).PdauIdKey))

          if (client.AllMeas) taglist.Add(tag);
      }
      if (node.Nodes != null) taglist.AddRange(Getchecked(client, node.Nodes));
      foreach (var t in taglist)
      {
        var isbound = false;
        if (client.Tags != null)
        {
          foreach (var tt in client.Tags)
          {
            if (tt.Input.Equals(t.Input))
            {
              merge.Add((PdauTag)tt);
              isbound = true;
            }
          }
        }
        if (!isbound) newlist.Add(t);
      }
      merge.AddRange(newlist);
      return merge.ToArray();
    }

    /// <summary>
    /// Depth-first walk over the whole subtree. Each node must be a PdauTreeNode, because the
    /// foreach casts every element.
    /// </summary>
    private static List<PdauTag> Getchecked(PdauClient client, TreeNodeCollection nodes)
    {
      var taglist = new List<PdauTag>();
      foreach (PdauTreeNode node in nodes)
      {
        if (node.Tag is PdauTag)
        {
          var tag = (PdauTag)node.Tag;
          if (client.NodeFilter.Contains(node.PdauIdKey))
            if (client.AllMeas) taglist.Add(tag);
        }
        taglist.AddRange(Getchecked(client, node.Nodes));
      }
      return taglist;
    }

    /// <summary>
    /// The first non-empty host and database become the reference; each later client that differs
    /// gets a message. Example: A on "h1" and B on "h2" adds one message naming B. Per-client
    /// messages from PdauClient.Validate come first for each client.
    /// </summary>
    public List<string> Validate(List<ImportClient> importers)
    {
      var vlist = new List<string>();
      var hostname = string.Empty;
      var databasename = string.Empty;
      foreach (var i in importers)
      {
        if (i is PdauClient)
        {
          vlist.AddRange(((i as PdauClient)).Validate());
          if (string.IsNullOrEmpty(hostname)) hostname = (i as PdauClient).RemoteHostName;
          if (!string.IsNullOrEmpty(hostname) && (i as PdauClient).RemoteHostName != hostname)
            vlist.Add(string.Format("RemoteHostName must be the same for all Vdau import clients: {0} is different.", i.Name));
          if (string.IsNullOrEmpty(databasename)) databasename = (i as PdauClient).RemoteDatabaseName;
          if (!string.IsNullOrEmpty(databasename) && (i as PdauClient).RemoteDatabaseName != databasename)
            vlist.Add(string.Format("RemoteDatabaseName must be the same for all Vdau import clients: {0} is different.", i.Name));
        }
      }
      return vlist;
    }

    /// <summary>
    /// Set by ContextMenu and read by the click handlers, so a menu item acts on the node passed in
    /// the most recent ContextMenu call.
    /// </summary>
    private PdauTreeNode contextNode;

    /// <summary>
    /// Edit and copy-names items appear only when the client has a filter. The create item appears
    /// when there is no filter or this node is not the current filter root. A node that is not a
    /// PdauTreeNode gives an empty menu.
    /// </summary>
    public List<MenuItem> ContextMenu(ImportNode node)
    {
      contextNode = node as PdauTreeNode;
      var menulist = new List<MenuItem>();
      if (contextNode == null) return menulist;
      var client = node.Client as PdauClient;
      if (client != null)
      {
        if (client.FilterKey != string.Empty)
        {
          var editItem = new MenuItem("Edit NodeFilter", EditfilterClick);
          menulist.Add(editItem);
          var channelnames = new MenuItem("Copy channel names to clipboard", ChannelnamesClick);
          menulist.Add(channelnames);
        }
        if ((contextNode != null && client.FilterKey != contextNode.PdauIdKey) || client.FilterKey == string.Empty)
        {
          var newItem = new MenuItem("Create new NodeFilter", NewfilterClick);
          menulist.Add(newItem);
        }
      }
      return menulist;
    }

    /// <summary>
    /// The dialog works on a clone of the node, and the client's current NodeFilter keys are
    /// preselected by PdauIdKey.
    /// </summary>
    public void PutFilterSettings(PdauClient instance, NodeFilter nodeFilter, ImportNode node)
    {
      var newnode = node.Clone() as PdauTreeNode;
      nodeFilter.SetNodeSelection(instance.NodeFilter, newnode, n => ((PdauTreeNode)n).PdauIdKey);
    }

    /// <summary>
    /// On any result other than OK the client is returned unchanged. Unlike Showfilter, FilterKey
    /// and FilterNode are left as they are.
    /// </summary>
    public ImportClient GetFilterSettings(ImportNode node)
    {
      var client = node.Client as PdauClient;
      var nodeFilter = new NodeFilter(node.FilterKey);
      nodeFilter.ShowDialog();
      if (nodeFilter.DialogResult == DialogResult.OK)
      {
        client.NodeFilter = nodeFilter.GetSelectedNodes();
        nodeFilter.Close();
        client.Tags = GetActualTags(client, node);
      }
      
      return client;
    }

    /// <summary>
    /// NodeFilter is set before GetActualTags runs, because GetActualTags reads it. On OK the node
    /// also becomes the filter root through FilterKey and FilterNode.
    /// </summary>
    private static ImportClient Showfilter(PdauClient instance, NodeFilter nodeFilter, ImportNode node)
    {
      nodeFilter.ShowDialog();
      if (nodeFilter.DialogResult == DialogResult.OK)
      {
        instance.NodeFilter = nodeFilter.GetSelectedNodes();
        instance.FilterKey = node is PdauTreeNode ? (node as PdauTreeNode).PdauIdKey : node.FilterKey;
        nodeFilter.Close();
        instance.Tags = GetActualTags(instance, node);
        instance.FilterNode = node as PdauTreeNode;
      }
      return instance;
    }

    /// <summary>
    /// Channel nodes of the client are put on the clipboard twice: as text with one name and a tab
    /// per line, and as a UTF-8 CSV stream with one name and a comma per line. Passing true keeps
    /// the data after the application exits.
    /// </summary>
    private void ChannelnamesClick(object sender, EventArgs args)
    {
      if (contextNode != null)
      {
        var client = contextNode.Client as PdauClient;
        var selnames = new List<string>();
        if (client != null && client.Nodes != null)
        {
          foreach (PlantTreeNode node in client.Nodes)
          {
            if (node.kind == NodeType.Channel) selnames.Add(node.nodeName);
          }
          var sels = string.Empty;
          var csv = string.Empty;
          var clipboardData = new DataObject();
          var builder = new StringBuilder();
          foreach (var s in selnames)
          {
            csv = csv + s + "," + Environment.NewLine;
            sels = sels + s + "\t" + Environment.NewLine;
            builder.Append(s + "," + Environment.NewLine);
          }
          clipboardData.SetText(sels);
          var csvBytes = Encoding.UTF8.GetBytes(csv);
          var csvStream = new MemoryStream(csvBytes);
          clipboardData.SetData(DataFormats.CommaSeparatedValue, csvStream);
          Clipboard.SetDataObject(clipboardData, true);
        }
      }
    }



    /// <summary>
    /// Opens the existing filter root when the client has a filter, otherwise the right-clicked
    /// node.
    /// </summary>
    private void EditfilterClick(object sender, EventArgs args)
    {
      if (contextNode != null)
      {
        PdauTreeNode contextTreeNode;
        var client = contextNode.Client as PdauClient;
        if (client != null && client.FilterKey != string.Empty) contextTreeNode = PdauObjects.Instance.GetTreeNode(client.FilterKey) as PdauTreeNode;
        else contextTreeNode = contextNode;
        var nodeFilter = new NodeFilter(contextTreeNode.FilterKey);
        PutFilterSettings(client, nodeFilter, contextTreeNode);
        Showfilter(client, nodeFilter, contextTreeNode);
      }
    }

    /// <summary>
    /// Every node under a clone of the right-clicked node starts selected; on OK that node becomes
    /// the client's new filter root.
    /// </summary>
    private void NewfilterClick(object sender, EventArgs args)
    {
      if (contextNode != null)
      {
        var node = contextNode;
        var client = node.Client as PdauClient;
        var nodeFilter = new NodeFilter(contextNode.FilterKey);
        var tmpnode = node.Clone() as PdauTreeNode;
        nodeFilter.SelectAll(tmpnode, n => ((PdauTreeNode)n).PdauIdKey);
        Showfilter(client, nodeFilter, node);
      }
    }

    public void Start()
    {
    }

    /// <summary>
    /// Each server is cleaned up and the map emptied. Unlike Cleanup, ResetConnection is not called
    /// and names are kept.
    /// </summary>
    public void Stop()
    {
      foreach (var server in instances.Values)
      {
        server.CleanUp();
      }
      instances.Clear();
    }

    public bool IsInitialised()
    {
      return true;
    }

    public bool IsRunning()
    {
      return true;
    }

    /// <summary>
    /// PluginName and PluginType both return the class's full type name.
    /// </summary>
    public string PluginName
    {
      get { return typeof(PdauPlugin).FullName; }
    }

    public void OnLoad()
    {
    }

    public void OnUnLoad()
    {
    }

    public string PluginType
    {
      get
      {
        return typeof(PdauPlugin).FullName;
      }
    }
    public IPluginHost PluginHost
    {
      get
      {
        return null;
      }
      set
      {
      }
    }
  }
}
