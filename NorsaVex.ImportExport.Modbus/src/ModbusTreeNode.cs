/*
 * Tree node for a Modbus import client. A node built from a tag is a measurement node exposing
 * that tag, while a node built from plain text is not. Clone copies the node and its children
 * recursively.
 */
using System;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport.Modbus
{
    [Serializable]
    public class ModbusTreeNode : ImportNode
    {
        /// <summary>
        /// Joins the last three backslash-separated parts of FullPath, so A\B\C\D gives B\C\D. A
        /// path with fewer than three parts gives an empty string.
        /// </summary>
        public string MeasPath
        {
            get
            {
                string measPath = string.Empty;
                if (FullPath.Split(new char[] { '\\' }).Length >= 3)
                {
                    string[] splittedPath = FullPath.Split(new char[] { '\\' });
                    measPath = splittedPath[splittedPath.Length - 3] + "\\" + splittedPath[splittedPath.Length - 2] + "\\" +
                               splittedPath[splittedPath.Length - 1];
                }
                return measPath;
            }
        }

        private ModbusMeasurementTag nodeTag;

        public string NodeKey { get; set; }

        public string ModbusIdKey { get; set; }

        public int Vector { get; set; }

        public override string FilterKey
        {
            get { return FullPath; }
        }

        public ModbusTreeNode(string nodeText, ImportClient client)
            : base(nodeText, client)
        {            
            NodeKey = string.Empty;
        }

        /// <summary>
        /// The node text is the tag's register name. The tag is kept both in nodeTag, which drives
        /// IsMeasNode and MeasNode, and in the base Tag.
        /// </summary>
        public ModbusTreeNode(ModbusMeasurementTag tag, ImportClient client)
            : base(tag.GetRegName(), client)
        {
            NodeKey = string.Empty;
            nodeTag = tag;
            Tag = tag;
        }

        /// <summary>
        /// Children are cloned one by one, so the whole subtree is copied, but the clones share the
        /// original's tag objects.
        /// </summary>
        public override object Clone()
        {
            ModbusTreeNode node = new ModbusTreeNode(Text, Client)
                                       {
                                           NodeKey = NodeKey,
                                           ModbusIdKey = ModbusIdKey,
                                           nodeTag = nodeTag,
                                           Tag = Tag                                       
                                       };

            foreach (ModbusTreeNode childNode in Nodes)
            {
                if (childNode.Clone() is ModbusTreeNode cloneNode)
                    node.Nodes.Add(cloneNode);
            }

            return node;
        }

        public override bool IsMeasNode
        {
            get { return nodeTag != null; }
        }

        public override MeasurementTag MeasNode
        {
            get { return nodeTag; }
        }
    }   
}
