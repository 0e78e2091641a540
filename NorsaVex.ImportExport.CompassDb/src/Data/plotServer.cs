/*
 * Client proxy for a SOAP plot service. Each method packs its arguments into an object array and
 * passes them to SoapHttpClientProtocol.Invoke as an RPC call named after the method. It then
 * casts the first returned element to the declared array type. The service address comes from the
 * inherited Url property. The classes after the proxy give the SOAP-encoded shapes of the data
 * exchanged: five limit values, time/value points, time/marker points, a union of both point
 * arrays, and a key with a start and end time for event queries.
 */
namespace NorsaVex.ImportExport.CompassDb.Data {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="plotServer", Namespace="http://norsavex.com/plot")]
    public class plotServer : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetScalarLimits", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("limits")]
        public ScalarLimits[] GetScalarLimits(string[] keys) {
            // Invoke blocks until the response arrives. A SOAP fault comes back as an exception
            // rather than as an empty result.
            object[] results = this.Invoke("GetScalarLimits", new object[] {
                        keys});
            // results[0] holds the call's return value; any out parameters would follow it, and
            // this method has none. The cast throws if the response is of another type.
            return ((ScalarLimits[])(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetLastMeasurementSet", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("points")]
        public Point[] GetLastMeasurementSet(string[] keys) {
            // The keys travel in a single request, so one round trip serves all of them.
            object[] results = this.Invoke("GetLastMeasurementSet", new object[] {
                        keys});
            // A null reply casts to null, so callers should allow for a missing array.
            return ((Point[])(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://norsavex.com/plot/IPlotServer/GetEventsOnlySet", RequestNamespace="http://norsavex.com/plot", ResponseNamespace="http://norsavex.com/plot")]
        [return: System.Xml.Serialization.SoapElementAttribute("plots")]
        public PlotAllUnion[] GetEventsOnlySet(EventsOnly[] events) {
            // Each EventsOnly entry carries a key and a time window given as start and end ticks
            // in doubles.
            object[] results = this.Invoke("GetEventsOnlySet", new object[] {
                        events});
            // Each returned union may fill points, Mpoints or both, so a reader checks both
            // arrays.
            return ((PlotAllUnion[])(results[0]));
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class ScalarLimits {

        /// <remarks/>
        public float highHigh;

        /// <remarks/>
        public float high;

        /// <remarks/>
        public float @ref;

        /// <remarks/>
        public float low;

        /// <remarks/>
        public float lowLow;
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class Point {

        /// <remarks/>
        public double pTime;

        /// <remarks/>
        public float pVal;
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class MPoint {

        /// <remarks/>
        public double Time;

        /// <remarks/>
        public int Last;
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class PlotAllUnion {

        /// <remarks/>
        public Point[] points;

        /// <remarks/>
        public MPoint[] Mpoints;
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/plot")]
    public class EventsOnly {

        /// <remarks/>
        public string key;

        /// <remarks/>
        public double startTicks;

        /// <remarks/>
        public double endTicks;
    }
}
