/*
 * Holds one node of the import tree, which is either a plain container or a node built from a
 * PdauTag. Only nodes built from a tag count as measurement nodes, and the filter key is the
 * node's full path.
 */
using System;
using System.Windows.Forms;

using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport;

namespace NorsaVex.ImporExport.Pdau
{
    [Serializable]
    public class PdauTreeNode : ImportNode
    {
        private PdauTag nodeTag = null;

        public PdauTreeNode(
            string nodeText, ImportClient client)
            : base(nodeText, client)
        {
            this.NodeKey = string.Empty;
        }

        public PdauTreeNode(
           PdauTag tag, ImportClient client)
            : base(tag.NodeName, client)
        {
            this.NodeKey = string.Empty;
            nodeTag = tag;
            Tag = tag;
        }

        /// <summary>
        /// Keeps the last three backslash-separated parts of FullPath, for example
        /// "Plant\Area\Machine\Point" gives "Area\Machine\Point". Fewer than three parts gives an
        /// empty string.
        /// </summary>
        public string MeasPath
        {
            get
            {
                string cutPath = string.Empty;
                if (FullPath.Split('\\').Length >= 3)
                {
                    string[] parts = FullPath.Split('\\');
                    cutPath = string.Format("{0}\\{1}\\{2}", parts[parts.Length - 3],
                           parts[parts.Length - 2], parts[parts.Length - 1]);

                }
                return cutPath;
            }
        }

        public string NodeKey
        {
            get;
            set;
        }

        public string PdauIdKey
        {
            get;
            set;
        }

        public int Vector
        {
            get;
            set;
        }

        public override string FilterKey
        {
            get
            {
                return FullPath;
            }
        }

        /// <summary>
        /// Copies the keys and the tag reference, so the clone shares the same PdauTag. Each child
        /// is cloned recursively.
        /// </summary>
        public override object Clone()
        {
            PdauTreeNode clone = new
                PdauTreeNode(Text, this.Client)
            {
                NodeKey = this.NodeKey,
                PdauIdKey = this.PdauIdKey,
                nodeTag = this.nodeTag,
                Tag = this.Tag
            };

            foreach (PdauTreeNode node in this.Nodes)
            {
                PdauTreeNode cloneNode = node.Clone() as PdauTreeNode;
                if (cloneNode != null)
                    clone.Nodes.Add(cloneNode);
            }
            return clone;
        }

        /// <summary>
        /// True only for nodes created from a tag.
        /// </summary>
        public override bool IsMeasNode
        {
            get
            {
                return nodeTag != null;
            }
        }
        public override MeasurementTag MeasNode
        {
            get
            {
                return nodeTag;
            }
        }
    }
}
