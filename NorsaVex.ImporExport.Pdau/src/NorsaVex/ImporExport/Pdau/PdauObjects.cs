/*
 * Builds and indexes the node tree for a client's device setup and answers lookups against that
 * setup. GetNewHierachi turns the setup's channels and their measurement outputs into root,
 * channel and measurement nodes, registers them in a key-to-node dictionary held by the instance,
 * and gives each measurement a tag whose vector is the output index or, for placeholder outputs, a
 * value from OkValue. GetTreeNode reads that dictionary, and CleanUp and CleanUpAterRename drop or
 * rename a client's entries. SearchforPdauFiles loads XML setups from the template folder's
 * subfolders through LoadXml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Globalization;
using log4net;

using NorsaVex.ImportExport.IOCore;
using LORVOTRO.XDAU.XMLSetup;

namespace NorsaVex.ImporExport.Pdau
{
    /// <summary>
    /// Derives vectors and status values for placeholder outputs from the position of a channel in
    /// the setup, counting channels from 1.
    /// </summary>
    public class OkValue
    {
        private readonly DDAUSetup setup;
        public OkValue(DDAUSetup ddauSetup)
        {
            setup = ddauSetup;
        }

        public int NoOfChannels
        {
            get { return setup.Channels.Count; }
        }

        /// <summary>
        /// Returns 1000 plus the 1-based position of the first channel whose name matches the tag's
        /// channel and that has an output with the tag's measurement name, so a match on the second
        /// channel gives 1002. Any matching output counts, not only placeholders, and -1 means no
        /// match.
        /// </summary>
        public int Okindex(PdauTag pdauTag)
        {
            int channelindex = 1;
            foreach (var channel in setup.Channels)
            {
                if (pdauTag.PDauChannel == (string)channel.Name)
                {
                    List<ACDCOutput> outputs = channel.GetMeasurementOutputs();
                    foreach (ACDCOutput output in outputs)
                    {
                        if (pdauTag.PDauMeasurement == (string)output.DescriptorName)
                            return 1000 + channelindex;
                    }
                }
                // Incremented for every channel, matching or not, so the position follows setup
                // order.
                channelindex++;
            }
            return -1;
        }

        /// <summary>
        /// Finds a placeholder output (Index -1) on the channel at 1-based position index and tests
        /// that position's bit in allSensorValues: a set bit gives 0 and a clear bit gives 2. For
        /// index 3 the mask is 4, so 5 gives 0 and 3 gives 2. No placeholder on that channel gives
        /// 0.
        /// </summary>
        public double SensorOk(int allSensorValues, int index)
        {
            int channelindex = 1;
            foreach (var channel in setup.Channels)
            {
                var outputs = channel.GetMeasurementOutputs();
                int cindex = channelindex;
                foreach (ACDCOutput output in outputs)
                {
                    if (output.Index == -1 && cindex == index)  //Place holder for extra channles
                    {
                        return (allSensorValues & RotateLeft(1, index - 1)) != 0 ? 0 : 2;
                    }
                }
                channelindex++;
            }
            return 0;
        }

        /// <summary>
        /// Rotates left within 16 bits. For example, RotateLeft(1, 3) gives 8. For a rotate of 0 the
        /// right shift is by 16, which on an int still keeps bit 0 set.
        /// </summary>
        private static int RotateLeft(int bitVal, int rotate)
        {
            return ((bitVal << rotate) | (bitVal >> (16 - rotate))) & 0xFFFF;
        }
    }

    /// <summary>
    /// The dictionary maps keys to nodes made by GetNewHierachi; all users of Instance share one
    /// dictionary, while objects made with the public constructor get their own.
    /// </summary>
    public sealed class PdauObjects
    {
        private readonly Dictionary<string, PdauTreeNode> nodevalues = new Dictionary<string, PdauTreeNode>();
        
        /// <summary>
        /// An explicit static constructor keeps the type from being marked beforefieldinit, so
        /// localInstance is created when the type is first used.
        /// </summary>
        static PdauObjects() {}

        public PdauObjects() { }

        private static readonly PdauObjects localInstance = new PdauObjects();

        public static PdauObjects Instance
        {
            get { return localInstance; }
        }

        public void CreateClient(ImportClient client, string cvm, string database)
        {
        }

        /// <summary>
        /// Returns 0 when the channel or the measurement is not found. Later matches overwrite
        /// earlier ones. A placeholder output (Index -1, the sensor OK) gives the vector Okindex
        /// gives it: 1000 plus the channel's position.
        /// </summary>
        public int GetVector(DDAUSetup setup, string channel, string measurement)
        {
            // Receives the requested name only when some channel carries it.
            var foundChannel = String.Empty;
            int vector = 0;
            List<Channel> channels = setup.Channels;
            foreach (var dchannel in channels)
            {
                if ((string)dchannel.Name == channel)
                    foundChannel = channel;
            }

            // Outputs returns null for an unknown channel, which has no outputs and so gives 0.
            List<ACDCOutput> outputs = Outputs(setup, foundChannel) ?? new List<ACDCOutput>();
            foreach (var output in outputs)
            {
                if ((string)output.DescriptorName == measurement)
                    vector = output.Index == -1 ? 1001 + channels.FindIndex(c => (string)c.Name == channel) : output.Index;
            }
            return vector;
        }

        /// <summary>
        /// Names are returned in setup order.
        /// </summary>
        public List<String> GetChannels(DDAUSetup setup)
        {
            List<String> chan = new List<string>();

            foreach (var dchannel in setup.Channels)
            {
                chan.Add((string)dchannel.Name);
            }
            return chan;
        }

        /// <summary>
        /// When several channels share the name, the last one's outputs are used; an unknown
        /// channel gives an empty list rather than null.
        /// </summary>
        public List<String> GetMeasurements(DDAUSetup setup, String channelname)
        {
            List<String> measurementNames = new List<string>();
            List<ACDCOutput> outputs=null;
            foreach (var dchannel in setup.Channels)
                if (channelname == (string)dchannel.Name) outputs = dchannel.GetMeasurementOutputs();

            if (outputs != null)
            {
                foreach (var output in outputs)
                    measurementNames.Add((string)output.DescriptorName);
            }
            return measurementNames;
        }

        /// <summary>
        /// Copies into a new list, so adding or removing items does not change setup.Channels.
        /// </summary>
        public List<Channel> Channels(DDAUSetup setup)
        {
            List<Channel> channelList = new List<Channel>();

            foreach (var dchannel in setup.Channels)
            {
                channelList.Add(dchannel);
            }
            return channelList;
        }
        /// <summary>
        /// Unlike GetMeasurements this returns null for an unknown channel, which GetVector handles
        /// with its null fallback.
        /// </summary>
        public List<ACDCOutput> Outputs(DDAUSetup setup, String channelname)
        {
            List<ACDCOutput> outputs = null;
            foreach (var dchannel in setup.Channels)
                if (channelname == (string)dchannel.Name) outputs = dchannel.GetMeasurementOutputs();

            return outputs;
        }

        /// <summary>
        /// Removes the keys of the client (its name and the keys under it); other clients whose
        /// names or channels contain it keep theirs.
        /// </summary>
        public void CleanUp(PdauClient client)
        {
            // Keys are collected first because removing from a Dictionary while enumerating its
            // Keys throws InvalidOperationException.
            List<string> removekeys = new List<string>();
            foreach (var key in nodevalues.Keys)
                if (ImportClient.IsKeyOf(key, client.Name)) removekeys.Add(key);

            foreach (var key in removekeys)
                nodevalues.Remove(key);
        }
        /// <summary>
        /// Moves each of the client's entries to the key ImportClient.Rekey builds for newName,
        /// keeping the same node objects. It must run while client.Name still holds the old name,
        /// and Add throws if a rewritten key is already present.
        /// </summary>
        public void CleanUpAterRename(PdauClient client, string newName)
        {
            List<string> removekeys = new List<string>();
            foreach (var key in nodevalues.Keys)
                if (ImportClient.IsKeyOf(key, client.Name)) removekeys.Add(key);

            foreach (var key in removekeys)
            {
                var value = nodevalues[key];
                nodevalues.Remove(key);
                string newkey = ImportClient.Rekey(key, client.Name, newName);
                nodevalues.Add(newkey, value);
            }
        }
        
        /// <summary>
        /// Scans only the direct subfolders of the template directory. Files that fail to parse
        /// or deserialize come back as null and are skipped.
        /// </summary>
        public List<DDAUSetup> SearchforPdauFiles()
        {
            List<DDAUSetup> pdauFiles = new List<DDAUSetup>();
            ResourcePaths paths = new ResourcePaths();
            string fileRepository = paths.MonitoringTemplateDirectory;
            // Throws DirectoryNotFoundException when the template folder does not exist.
            IEnumerable<string> subDirectories = Directory.EnumerateDirectories(fileRepository);
            foreach (var files in subDirectories.Select(subdirectory => Directory.GetFiles(subdirectory, "*.xml")))
                pdauFiles.AddRange(files.Select(LoadXml<DDAUSetup>).Where(cc => cc != null));

            return pdauFiles;

        }

        /// <summary>
        /// Builds the tree root, then channels, then measurements, and registers each node by key
        /// ("client", "client/channel", "client/channel/vector"). A later call for the same client
        /// replaces the nodes registered before.
        /// </summary>
        public PdauTreeNode GetNewHierachi(PdauClient client)
        {
            // setup may be null; then the bare root is returned without being registered or given
            // children.
            DDAUSetup setup = client.ObjectModel;
            OkValue oks = new OkValue(setup);
            // Uses the invariant culture's number format with '.' as decimal separator, so
            // deadband conversion does not depend on the user's locale.
            NumberFormatInfo nfi = new CultureInfo("", false).NumberFormat;
            nfi.NumberDecimalSeparator = ".";

            PdauTreeNode root = new PdauTreeNode(client.Name, client) { PdauIdKey = client.Name };
            if (setup != null)
            {
                nodevalues[root.PdauIdKey] = root;
                foreach (var channel in setup.Channels)
                {
                    PdauTreeNode cnode = new PdauTreeNode((string)channel.Name, client)
                    {
                        PdauIdKey = string.Format("{0}/{1}", client.Name, channel.Name)
                    };
                    nodevalues[cnode.PdauIdKey] = cnode;
                    // Inserting at Count appends, keeping setup order among the children.
                    root.Nodes.Insert(root.Nodes.Count, cnode);

                    foreach (var output in channel.GetMeasurementOutputs())
                    {
                        // Display text is the descriptor with its raw index, for example "Rms
                        // [5]", or "[-1]" for a placeholder.
                        PdauTreeNode vnode = new PdauTreeNode(string.Format("{0} [{1}]", output.DescriptorName, output.Index), client);
                        var pdauTag = new PdauTag();
                        // The measurement slot first holds the bare descriptor name, because
                        // Okindex compares PDauMeasurement against DescriptorName.
                        pdauTag.Input.Identifiers[0].IdValue = (string)channel.Name;
                        pdauTag.Input.Identifiers[1].IdValue = (string)output.DescriptorName;
                        // A NaN default deadband is stored as 0, as is a missing one.
                        if (output.DefaultDeadband != null)
                          pdauTag.DeadBand = (double.IsNaN((double)output.DefaultDeadband) ? 0 : Convert.ToDouble(output.DefaultDeadband.Value, nfi));
                        else
                            pdauTag.DeadBand = 0;
                        pdauTag.Unit = (string)output.Unit;
                        // Placeholder outputs get 1000 plus the channel position, such as 1002 on
                        // the second channel; other outputs keep their index.
                        var vector = (output.Index == -1) ? oks.Okindex(pdauTag) : output.Index;
                        // The key uses the vector, as in "Pump/Ch1/5"; two outputs of one channel
                        // with the same vector share a key, and the later node replaces the
                        // earlier one in the dictionary.
                        vnode.PdauIdKey = string.Format("{0}/{1}/{2}", client.Name, channel.Name, vector);
                        vnode.Vector = vector;
                        nodevalues[vnode.PdauIdKey] = vnode;
                        pdauTag.Input.Identifiers[0].IdValue = (string)channel.Name;
                        // Once the vector is known, the measurement slot switches to the display
                        // form "name [index]".
                        pdauTag.Input.Identifiers[1].IdValue = string.Format("{0} [{1}]", output.DescriptorName, output.Index);
                        pdauTag.PdauVector = vector;

                        vnode.Tag = pdauTag;
                        cnode.Nodes.Insert(cnode.Nodes.Count, vnode);
                    }

                }

            }
            return root;
        }

        public ImportClient GetClientInstance(ImportNode actualnode)
        {
            return null;
        }

        /// <summary>
        /// Returns null for an unknown key, including one removed by CleanUp.
        /// </summary>
        public ImportNode GetTreeNode(string key)
        {
            if (nodevalues.ContainsKey(key))
                return nodevalues[key];
            return null;    
        }
        /// <summary>
        /// Reads the whole file into an XmlDocument, writes its OuterXml to a memory stream, and
        /// deserializes T from that stream.
        /// </summary>
        public T LoadXml<T>(string fileName)
        {
            StreamReader reads = new StreamReader(fileName);
            String xmlLines = reads.ReadToEnd();
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities.
            doc.XmlResolver = null;
            T result = default(T);
            StreamWriter writers = new StreamWriter(new MemoryStream());
            writers.AutoFlush = true;
            try
            {
                // A file that is not well-formed or fails to deserialize is logged and default(T)
                // is returned, so callers must handle null.
                doc.LoadXml(xmlLines);
                writers.Write(doc.OuterXml);
                // Rewinds after writing so Deserialize reads from the start.
                writers.BaseStream.Position = 0;
                result = (T)new XmlSerializer(typeof(T)).Deserialize(writers.BaseStream);
            }
            catch
            {
                Logger.Log.Warn("Failed to handle :" + fileName);
            }
            writers.BaseStream.Close();
            writers.Close();
            return result;
        }
    }
}
