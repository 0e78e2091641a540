/*
 * Client proxy for a SOAP plant-tree service, built like the plot proxy: the arguments go through
 * Invoke as an RPC call, and the first result is cast to the declared array type. GetTree returns
 * nodes for the given keys, down to a depth and at a point in time. GetNodeDetails returns details
 * for keys. Each PlantTreeNode names its parent in fatherKey, so a flat array can be rebuilt into
 * a tree, and a measurement node carries its extra data in measNode.
 */
namespace NorsaVex.ImportExport.CompassDb.Setup {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="LogViewServer", Namespace="http://norsavex.com/compass")]
    public class logview : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/ILogViewServer/GetTree", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("nodes")]
        public PlantTreeNode[] GetTree(string[] keys, int depth, double time) {
            // The array must list the values in the order of the method's parameters, because
            // Invoke matches them by position to the parameter names it serializes.
            object[] results = this.Invoke("GetTree", new object[] {
                        keys,
                        depth,
                        time});
            // The cast throws if the response holds another type, and a null reply gives null.
            return ((PlantTreeNode[])(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/compass/ILogViewServer/GetNodeDetails", RequestNamespace="http://norsavex.com/compass", ResponseNamespace="http://norsavex.com/compass")]
        [return: System.Xml.Serialization.SoapElementAttribute("details")]
        public NodeDetails[] GetNodeDetails(string[] keys) {
            // All keys go in one request.
            object[] results = this.Invoke("GetNodeDetails", new object[] {
                        keys});
            // The first element of the results holds the return value.
            return ((NodeDetails[])(results[0]));
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class PlantTreeNode {

        /// <remarks/>
        public string nodeKey;

        /// <remarks/>
        public string nodeName;

        /// <remarks/>
        public string fatherKey;

        /// <remarks/>
        public NodeType kind;

        /// <remarks/>
        public bool visible;

        /// <remarks/>
        public NodeLine nodeLine;

        /// <remarks/>
        public MeasurementNode measNode;
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class MeasurementNode {

        /// <remarks/>
        public bool continuous;

        /// <remarks/>
        public MeasName measName;

        /// <remarks/>
        public MonExt monExt;

        /// <remarks/>
        public NodeLine nodeLine;

        /// <remarks/>
        public string physPar;
    }
}
