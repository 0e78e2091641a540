/*
 * Abstract tree node for import browsing that remembers which ImportClient produced it. Derived
 * nodes say whether they stand for a measurement tag and supply a filter key.
 */
using System;
namespace NorsaVex.ImportExport.IOCore
{
    [Serializable]
    public abstract class ImportNode : ThreeStateTreeNode
    {
        private readonly ImportClient client;

        #region Abstract Properties & Methods
        public abstract bool IsMeasNode { get; }
        public abstract MeasurementTag MeasNode { get; }
        public abstract string FilterKey { get; }
        #endregion

        #region Constructor
        protected ImportNode(string text, ImportClient client)
            : base(text)
        {
            this.client = client;
        }

        /// <summary>
        /// The node text comes from the tag's GetNodeName; the tag itself is not stored here.
        /// </summary>
        protected ImportNode(MeasurementTag tag, ImportClient client)
            : base(tag.GetNodeName())
        {
            this.client = client;
        }
        #endregion

        public ImportClient Client
        {
            get { return client; }
        }
    }
}
