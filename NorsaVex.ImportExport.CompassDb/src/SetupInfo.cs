using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Collections.Generic;


using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.CompassDb.Setup;
using NorsaVex.ImportExport.CompassDb.Data;
using log4net;

namespace NorsaVex.ImportExport.CompassDb
{
 /// <summary>
 /// Only the server nodes, the limit and display caches and the two connection strings are
 /// serialized; the client and the DBTreeNode cache are not.
 /// </summary>
 [Serializable()]
 public class SetupInfo : System.Runtime.Serialization.ISerializable
    {
    public static readonly ILog Log = LogManager.GetLogger(typeof(SetupInfo));

    PlantTreeNode[] serverNodes = null;
    readonly string cvmUrl;
    readonly string database;
    readonly ImportClient client;
    /// <summary>
    /// Keyed by node key and filled by InitDisplayData; Dictionary.Add throws on a repeated key, so
    /// calling InitDisplayData twice for the same nodes hits the catch and logs a warning.
    /// </summary>
    readonly Dictionary<string, Setup.NodeDetails> displayvalues=new Dictionary<string, NodeDetails>();
    /// <summary>
    /// Not readonly because the deserializing constructor replaces it.
    /// </summary>
    Dictionary<string, ScalarLimits> limitvalues=new Dictionary<string, ScalarLimits>();
    readonly Dictionary<string,DBTreeNode> nodevalues=new Dictionary<string,DBTreeNode>();

    readonly logview setup = new logview();
    readonly plotServer plot = new plotServer();

    /// <summary>
    /// Create a structure that have the ability to store and handle 
    /// a client overall view (left side of a database
    /// </summary>
    /// <param name="client">The import client</param>
    /// <param name="cvm">The inet addres of the computer where the cvm server is running</param>
    /// <param name="db">The name of the database</param>
    public SetupInfo(ImportClient client, string cvm, string db)
	{
	    database = db;
	    cvmUrl = cvm;
	    this.client = client;
	    // The web service URLs are derived from the CVM address rather than stored, so the
	    // deserializing constructor has to rebuild them.
	    setup.Url = CompassBackend.Instance.SetupUrl(cvmUrl);
	    plot.Url = CompassBackend.Instance.PlotUrl(cvmUrl);

	}

    public ImportClient ClientInstance
    {
        get { return client; }
    }

    /// <summary>
    /// A method that build up a hierachical tree with the client as root, 
    /// and nodes from the server
    /// </summary>
    /// <param name="actualClient"></param>
    /// <param name="dbnodetext">The database</param>
    /// <returns>A DB tree node (is a treenode)</returns>
    public ImportNode GetHierachi(ImportClient actualClient, string dbnodetext)
    {
	DBTreeNode dbnode=new DBTreeNode(dbnodetext, actualClient);

	PlantTreeNode cvmNode = null;
	// The tree is fetched once and reused; an empty array counts as not loaded and triggers a new
	// fetch.
	if (serverNodes == null || serverNodes.Length == 0)
            serverNodes = GetTreeInfo(database);
	if (serverNodes != null)
	    foreach (PlantTreeNode nodeItem in serverNodes)
		if (nodeItem.kind == NodeType.Plant)
		    cvmNode = nodeItem;
			
	if ( cvmNode != null)
	{
	    dbnode.Nodes.AddRange(GetSonNodes(actualClient,cvmNode,serverNodes).ToArray());
	    // The key suffix "/1" matches the "{cvm}/{db}/1" form used for the GetTree request.
	    dbnode.NodeKey = dbnodetext + "/1";
	    // Cache keys are prefixed by the client name; calling this twice for the same client and
	    // database throws on the duplicate key.
	    nodevalues.Add(actualClient.Name + "/" + dbnode.NodeKey, dbnode);
	    return dbnode;
		}
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Gets a list of the databases that on the server
    /// </summary>
    /// <returns> List of databases</returns>
    public List<string> GetDatabases()
    {
	List<string> re=new List<string>();
	try
	{
	    // Depth 1 from the server root returns only the databases.
	    PlantTreeNode[] nodes = setup.GetTree(new string[] { cvmUrl }, 1, 0);
            foreach (PlantTreeNode node in nodes)
                re.Add(node.nodeName);

	}
	catch
	{
	    // Any failure gives an empty or partial list instead of an exception.
	    Log.Warn("Failed to get available databases from cvm: " + cvmUrl);
	}

	return re;
    }

    /// <summary>
    /// Returns a unique key for this node in the form:
    /// {Plant identifier}/{database}/1/{channel}/{node}
    /// </summary>
    /// <param name="tag"></param>
    public string GetNodeKey(MeasurementTag tag)
	{
	string re = string.Empty;
		
	if (tag.Input != null)
	    if(tag.Input.Identifiers[0]!=null)
            re=Getkey(tag.Input.Identifiers[0].IdValue);
      
	return re;
    }

    /// <summary>get the node key from a channel name.</summary>
    /// <param name="channelName">the name of the channel.</param>
    /// <returns>the node key of the channel.</returns>
    public string GetChannelKey(string channelName) 
	{
	if (serverNodes != null)
	{
	    foreach (PlantTreeNode item in serverNodes)
		if (item.nodeName == channelName && item.kind == NodeType.Channel)
		    return (item.nodeKey);
	}

	return string.Empty;
    }

    /// <summary>get the node key from a machine name</summary>
    /// <param name="machineName">the name of the machine.</param>
    /// <returns>the node key of the machine.</returns>
	public string GetMachineKey(string machineName)
	{
		if (serverNodes != null)
            foreach (PlantTreeNode item in serverNodes)			
				if (item.nodeName == machineName && item.kind == NodeType.Machine)
					return (item.nodeKey);

		return string.Empty;
	}

    /// <summary>get the node key of an alarm node</summary>
    /// <param name="AlarmNode">the name of the of the alarm node.</param>
    /// <returns>the node key of the alarm node.</returns>
	public string GetAlarmNodeKey(string AlarmNode)
	{
		if (serverNodes != null)
            foreach (PlantTreeNode item in serverNodes)			
				if (item.nodeName == AlarmNode)
					return (item.nodeKey);

		return string.Empty;
	}	
	
    /// <summary>
    /// Find nodename and return the nodekey to corresponding nodename
    /// </summary>
    /// <param name="nodename">nodename</param>
    /// <returns>return nodekey</returns>
    public string Getkey(string nodename)
    {
	// Linear search by display text; when texts repeat, the first match in dictionary order wins.
	foreach (DBTreeNode nodeItem in nodevalues.Values)
	    {
		if(nodeItem.Text==nodename)
		    return nodeItem.NodeKey;
	    }
	return string.Empty;
    }

    /// <summary>
    /// Fetch the display data for the given servernodes
    /// </summary>
    /// <param name="nodes"></param>
    public void InitDisplayData(PlantTreeNode[] nodes)
    {
	if (nodes == null) {
	    return;
    }
	// Sorting keeps the key order stable for the web call; a repeated measurement key makes Add
	// throw, so nothing would be cached.
	SortedList<string, string> nodekeysSorted=new SortedList<string, string>();
	for (int i=0;i<nodes.Length;i++)
	{
	    if(nodes[i].kind==NodeType.Measurement && nodes[i].visible==true)
		nodekeysSorted.Add(nodes[i].nodeKey,nodes[i].nodeKey);
	}

	List<string> outlist=new List<string>();
	foreach (string item in nodekeysSorted.Values)
	    outlist.Add(item);
	string[] keys=outlist.ToArray();

	try
	{
	    NodeDetails[] nodeInfos = setup.GetNodeDetails(keys);
			
	    // nodeInfos is assumed to be parallel to keys, one result per requested key in the same
	    // order.
	    for (int i=0; i<keys.Length;i++)
	    {
		foreach (PlantTreeNode item in nodes)
		{
		    if(item.kind==NodeType.Measurement)
		    {
			// Invisible measurements are skipped because only keys requested above have a details
			// entry.
			if (item.nodeKey==keys[i])
			{
			    displayvalues.Add(item.nodeKey,
                                new NodeDetails(item, nodeInfos[i]));
			    break;
			}
		    }
		}
	    }

	    foreach (PlantTreeNode item in nodes)
	    {
		if(item.kind==NodeType.Machine && item.visible==true)
		{
		    // Machines get synthetic details with measName XPMS, so DisplayData also returns a
		    // value for machine nodes.
		    NodeDetails tmpNodeInfo=new Setup.NodeDetails();
		    tmpNodeInfo.measName=MeasName.XPMS;
		    item.measNode=new Setup.MeasurementNode();
		    item.measNode.continuous=false;
		    item.measNode.measName=MeasName.XPMS;
		    item.measNode.monExt=MonExt.AllMonExt;
		    item.measNode.nodeLine=NodeLine.XPCMM;
		    item.measNode.physPar="";
		    displayvalues.Add(item.nodeKey,
                        new NodeDetails(item, tmpNodeInfo));
		}
	    }

	    // Limits are fetched only for the measurement keys and only when the details call
	    // succeeded.
	    InitScalarLimits(keys);

	}
        catch( Exception ex)
	{
	    Log.Warn("InitDisplay exception: " + ex.Message);
	}
    }

    /// <summary>
    /// Fetch scalar limits for a number of nodes
    /// </summary>
    /// <param name="nodekeys"></param>
    void InitScalarLimits(string[] nodekeys)
    {
	try
	{
	    ScalarLimits[] limits=plot.GetScalarLimits(nodekeys);
	    for (int i=0; i<nodekeys.Length;i++)
	    {
		// limits is assumed to be parallel to nodekeys; one failure stops the loop, keeping the
		// entries already added.
		limitvalues.Add(nodekeys[i],limits[i]);
	    }
	}
        catch( Exception ex)
	{
	    Log.Warn("InitScalarLimits exception: " + ex.Message);
	}
    }

    /// <summary>
    /// Return the tree instance of the database
    /// </summary>
    /// <param name="db">The key to a XG database</param>
    /// <returns>A tree view structure</returns>
    public PlantTreeNode[] GetTreeInfo(string db)
    {
        try
	{
            if (serverNodes == null || serverNodes.Length<1)
                serverNodes = setup.GetTree(new string[] {string.Format("{0}/{1}/1",cvmUrl, db)}, -1, 0);
            return serverNodes;
	}catch (Exception ex){ 
        Log.Warn("GetTreInfo failed: ("+setup.Url+") -> "+ex.Message);
	}

	return null;
    }
    
    /// <summary>
    /// Instanciate all nodes linked to this node.
    /// </summary>
    /// <param name="actualClient"></param>
    /// <param name="parentNode">parent node</param>
    /// <param name="nodes"></param>
    /// <returns>return the instance of the TreeNode to the tree.</returns>
    List<DBTreeNode> GetSonNodes(ImportClient actualClient, PlantTreeNode parentNode, IEnumerable<PlantTreeNode> nodes)
    {
        List<DBTreeNode> temp = new List<DBTreeNode>();

        foreach (PlantTreeNode node in nodes)
	{
            if (!node.visible) continue;
            string[] keys = node.nodeKey.Split(new[] { '/' });
	    // A five-part key whose fourth part is "8" is hung directly under the first three parts.
	    // For example "p/db/1/8/x" gets the parent "p/db/1".
	    bool isMachineState = keys.Length == 5 && keys[3] == "8";
	    // Computed, offline and web-imported measurements also have their parent set to the first
	    // three key parts instead of fatherKey.
	    bool isMeasurement = node.kind == NodeType.Measurement &&
		(node.nodeLine == NodeLine.XPCOMPUTED ||
		 node.nodeLine == NodeLine.XPOFFLINE ||
		 node.nodeLine == NodeLine.XPWEBIMP);

	    var msKey = isMachineState ? string.Format("{0}/{1}/{2}", keys[0], 
        keys[1], keys[2]) : string.Empty;
	    // This is computed for every node, so keys must have at least three parts or the format
	    // throws.
	    var measKey = string.Format("{0}/{1}/{2}", keys[0], keys[1], 
        keys[2]);

	    var fatherKey = isMachineState ? msKey : isMeasurement ? measKey :
		    node.fatherKey;

            // Each call scans the whole node list, so the build costs nodes times depth.
            if ( fatherKey == parentNode.nodeKey )
            {
                if ( node.kind == NodeType.Machine )
                {
                    // Insert in hierarchy
                    DbMeasurementTag tag = new DbMeasurementTag();
                    DisplayValue disp = DisplayData(node.nodeKey);
                    string cvm = keys[0];
		    // Uses the machine-state enum registered for this plant identifier, otherwise the type
		    // of the second identifier.
		    var meType =CompassBackend.Instance.MSEnumTable.ContainsKey(cvm)?CompassBackend.Instance.MSEnumTable[cvm]:tag.Input.Identifiers[1].IdType;
                    tag.Setup = disp;
                    tag.Input.Identifiers[0].IdValue = node.nodeName + " (Machine State)";
                    if (meType == null) meType = tag.Input.Identifiers[1].IdType;
                    // Machines are tagged with enum value 6 from the chosen enum type.
                    tag.Input.Identifiers[1].IdValue = Enum.GetName(meType, 6);
                    tag.Input.Identifiers[2].IdValue = "0";
                    DBTreeNode dbNode = new DBTreeNode(tag, actualClient);
                    dbNode.NodeKey = node.nodeKey;
                    nodevalues.Add(actualClient.Name + "/" + dbNode.NodeKey, dbNode);
                    dbNode.Nodes.AddRange(GetSonNodes(actualClient, node, nodes).ToArray());
                    temp.Add(dbNode);
                }
                else if ( node.kind==NodeType.Measurement )
                {
                    DbMeasurementTag tag = new DbMeasurementTag();
                    DisplayValue disp = DisplayData(node.nodeKey);
		    string cvm = keys[0];
		    var meType =CompassBackend.Instance.MSEnumTable.ContainsKey(cvm)?CompassBackend.Instance.MSEnumTable[cvm]:tag.Input.Identifiers[1].IdType;

                    tag.Setup = disp;
                    string s = disp != null ? disp.MeasurementName : "??";
                    // keys[4] assumes a five-part measurement key; a shorter key throws here,
                    // outside the try.
                    tag.Input.Identifiers[0].IdValue = parentNode.nodeName + " (" + keys[4] + " " + s + ")";
                    try
                    {
                        int type = int.Parse(keys[3]);
			tag.Input.Identifiers[1].IdValue = Enum.GetName(meType, type);
                    }
                    catch
                    {
                        // If the fourth key part is not a number or the name lookup fails, the raw
                        // text is used.
                        tag.Input.Identifiers[1].IdValue = keys[3];
                    }
                    tag.Input.Identifiers[2].IdValue = keys[4];
                    DBTreeNode dbNode = new DBTreeNode(tag, actualClient);
                    dbNode.NodeKey = node.nodeKey;
                    nodevalues.Add(actualClient.Name + "/" + dbNode.NodeKey, dbNode);
                    temp.Add(dbNode);
                }
                else if (node.kind==NodeType.MachineState )
                {
                    keys = node.nodeKey.Split(new[] { '/' });
                    string name = "?";
                    try
                    {
                        // An index out of range gives an empty name rather than an exception.
                        name = CompassBackend.Instance.Machinestate.AsString(int.Parse(keys[3]));
                    }catch{
                        Log.Debug("Cannot convert machinestate numper to string");
                    }
                    DBTreeNode dbNode = new DBTreeNode(node.nodeName + " (" + name + ")", actualClient);
                    dbNode.NodeKey = node.nodeKey;
                    nodevalues.Add(actualClient.Name + "/" + dbNode.NodeKey, dbNode);
                    dbNode.Nodes.AddRange(GetSonNodes(actualClient, node, nodes).ToArray());
                    temp.Add(dbNode);
                }
                else
                {
                    DBTreeNode dbNode = new DBTreeNode(node.nodeName, actualClient);
                    dbNode.NodeKey = node.nodeKey;
                    nodevalues.Add(actualClient.Name + "/" + dbNode.NodeKey, dbNode);
                    dbNode.Nodes.AddRange(GetSonNodes(actualClient, node, nodes).ToArray());
                    temp.Add(dbNode);
                }
            }
        }
        return temp;
    }

    /// <summary>
    /// The display data as an array
    /// </summary>
    public DisplayValue[] DisplayValues {
	get{
	    List<DisplayValue> temp = new List<DisplayValue>() ;
	    foreach (string key in displayvalues.Keys)
	    {
		temp.Add(new DisplayValue(displayvalues[key],key));
	    }
	    return temp.ToArray();
	}
    }

    /// <summary>
    /// gets scalar limits for a node
    /// </summary>
    /// <param name="key">nodekey</param>
    /// <returns>scalar limits</returns>
    public ScalarLimits ScalarLimit(string key)
    {
	if(limitvalues.ContainsKey(key))
	    return limitvalues[key];
	else
	    return null;
    }

    /// <summary>
    /// Gets displaydata of a node
    /// </summary>
    /// <param name="key">The key to the node</param>
    /// <returns>Display Data</returns>
    public DisplayValue DisplayData(string key)
    {
	// Returns a new wrapper on each call, so changes to it are not stored back.
	if(displayvalues.ContainsKey(key))
	    return new DisplayValue(displayvalues[key],key);
	else
	    return null;
    }

    /// <summary>
    /// Gets the tree node of a node
    /// </summary>
    /// <param name="key">The key to the node</param>
    /// <returns>The tree node</returns>
    public DBTreeNode NodeData(string key)
    {
	if(nodevalues.ContainsKey(key))
	    return nodevalues[key];
	else
	    return null;
    }

    #region ISerializable
    /// <summary>
    /// Constructor used when deserializing
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public SetupInfo(SerializationInfo info, StreamingContext context)
	{
	    // client and the node cache are not restored, so ClientInstance is null and NodeData finds
	    // nothing until GetHierachi runs again.
	    serverNodes  = info.GetValue("serverNodes", typeof(PlantTreeNode[])) as PlantTreeNode[];
	    limitvalues = info.GetValue("limitvalues", typeof(Dictionary<string, ScalarLimits>)) as Dictionary<string, ScalarLimits>;
	    displayvalues = info.GetValue("displayvalues", typeof(Dictionary<string, NodeDetails>)) as Dictionary<string, NodeDetails>;
	    cvmUrl = info.GetString("cvmUrl");
	    database = info.GetString("database");
	    setup.Url = CompassBackend.Instance.SetupUrl(cvmUrl);
	    plot.Url = CompassBackend.Instance.PlotUrl(cvmUrl);
	}

    /// <summary>
    /// A method used when serializing the object
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
	    info.AddValue("serverNodes",serverNodes);
	    info.AddValue("limitvalues",limitvalues);
	    info.AddValue("displayvalues",displayvalues);
	    info.AddValue("cvmUrl", cvmUrl);
	    info.AddValue("database", database);
	}
    #endregion
}
 }
