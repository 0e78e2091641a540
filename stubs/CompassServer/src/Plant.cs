// Stand-in for the Compass monitoring server: the plant it holds and the values it stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.CompassDb.Data;
using NorsaVex.ImportExport.CompassDb.Setup;

namespace NorsaVex.CompassServer
{
    /// <summary>
    /// One plant of one database. Keys sent to clients start with the CVM string the client used
    /// (host:port); inside, values are stored under the key without it ("db/chan/ms/setup").
    /// </summary>
    [XmlRoot("Plant")]
    public partial class Plant
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Database;
        [XmlAttribute] public string Version;
        [XmlElement("MachineState")] public List<MachineStateName> MachineStates = new List<MachineStateName>();
        [XmlElement("Machine")] public List<Machine> Machines = new List<Machine>();

        readonly Dictionary<string, List<Point>> values = new Dictionary<string, List<Point>>();

        public static Plant Load(string file)
        {
            Plant plant;
            using (var stream = File.OpenRead(file)) plant = (Plant)new XmlSerializer(typeof(Plant)).Deserialize(stream);
            double now = UnixTime.FromDateTime(DateTime.UtcNow);
            foreach (Machine machine in plant.Machines)
            {
                plant.Store(machine.StateKey(plant.Database), now, machine.State);
                foreach (Channel channel in machine.Channels)
                    foreach (Measurement meas in channel.Measurements)
                        plant.Store(meas.Key(plant.Database, channel), now, meas.Value);
            }
            return plant;
        }

        /// <summary>
        /// The machine-state names in the form of the server's mstates file.
        /// </summary>
        public string MachineStatesFile()
        {
            var text = new StringBuilder("# machine states\n");
            foreach (MachineStateName ms in MachineStates)
                text.AppendFormat("@{0}: \"{1}\", \"{2}\"\n", ms.Index, ms.Name, ms.Short);
            return text.ToString();
        }

        /// <summary>
        /// "127.0.0.1:8080/Demo/11/3/1" gives "Demo/11/3/1".
        /// </summary>
        public static string Relative(string key)
        {
            return key.Substring(key.IndexOf('/') + 1);
        }

        public void Store(string relativeKey, double time, float value)
        {
            lock (values)
            {
                if (!values.ContainsKey(relativeKey)) values[relativeKey] = new List<Point>();
                values[relativeKey].Add(new Point { pTime = time, pVal = value });
            }
        }

        /// <summary>
        /// The stored values of a key in the order they came, an empty list for an unknown key.
        /// </summary>
        public List<Point> Values(string key)
        {
            lock (values)
                return values.ContainsKey(Relative(key)) ? new List<Point>(values[Relative(key)]) : new List<Point>();
        }

        public Measurement Find(string key)
        {
            foreach (Machine machine in Machines)
                foreach (Channel c in machine.Channels)
                    foreach (Measurement meas in c.Measurements)
                        if (meas.Key(Database, c) == Relative(key))
                            return meas;
            return null;
        }

        /// <summary>
        /// The whole tree under "cvm/db/1": plant, machines, channels, their machine states and
        /// measurements, each node pointing at its father.
        /// </summary>
        public List<PlantTreeNode> Tree(string cvm)
        {
            string db = cvm + "/" + Database;
            var nodes = new List<PlantTreeNode> { Node(db + "/1", Name, cvm, NodeType.Plant) };
            foreach (Machine machine in Machines)
            {
                nodes.Add(Node(db + "/" + machine.Id, machine.Name, db + "/1", NodeType.Machine));
                foreach (Channel channel in machine.Channels)
                {
                    string channelKey = db + "/" + channel.Id;
                    nodes.Add(Node(channelKey, channel.Name, db + "/" + machine.Id, NodeType.Channel));
                    var states = new List<int>();
                    foreach (Measurement meas in channel.Measurements)
                    {
                        if (!states.Contains(meas.MachineState))
                        {
                            states.Add(meas.MachineState);
                            nodes.Add(Node(channelKey + "/" + meas.MachineState, channel.Name, channelKey, NodeType.MachineState));
                        }
                        PlantTreeNode node = Node(cvm + "/" + meas.Key(Database, channel), channel.Name, channelKey + "/" + meas.MachineState, NodeType.Measurement);
                        node.nodeLine = meas.Line;
                        node.measNode = new MeasurementNode { continuous = meas.Continuous, measName = meas.MeasName, monExt = MonExt.AllMonExt, nodeLine = meas.Line, physPar = meas.PhysParam };
                        nodes.Add(node);
                    }
                }
            }
            return nodes;
        }

        static PlantTreeNode Node(string key, string name, string father, NodeType kind)
        {
            return new PlantTreeNode { nodeKey = key, nodeName = name, fatherKey = father, kind = kind, visible = true };
        }
    }

    public class MachineStateName
    {
        [XmlAttribute] public int Index;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Short;
    }

    public class Machine
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public int State;
        [XmlElement("Channel")] public List<Channel> Channels = new List<Channel>();

        /// <summary>
        /// The machine's own state is read as the measurement "db/machine/6/0".
        /// </summary>
        public string StateKey(string database)
        {
            return string.Format("{0}/{1}/6/0", database, Id);
        }
    }

    public class Channel
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Name;
        [XmlElement("Measurement")] public List<Measurement> Measurements = new List<Measurement>();
    }

    public class Measurement
    {
        [XmlAttribute] public int MachineState;
        [XmlAttribute] public int Setup;
        [XmlAttribute] public MeasName MeasName;
        [XmlAttribute] public bool Continuous;
        [XmlAttribute] public NodeLine Line;
        [XmlAttribute] public string PhysParam;
        [XmlAttribute] public string Unit;
        [XmlAttribute] public float Value;
        [XmlAttribute] public float HighHigh = MeasurementValue.InvalidValue;
        [XmlAttribute] public float High = MeasurementValue.InvalidValue;
        [XmlAttribute] public float Ref = MeasurementValue.InvalidValue;
        [XmlAttribute] public float Low = MeasurementValue.InvalidValue;
        [XmlAttribute] public float LowLow = MeasurementValue.InvalidValue;

        public string Key(string database, Channel channel)
        {
            return string.Format("{0}/{1}/{2}/{3}", database, channel.Id, MachineState, Setup);
        }
    }

    /// <summary>
    /// LogViewServer: the plant tree and the details of its measurements.
    /// </summary>
    public class LogViewService
    {
        readonly Plant plant;

        public LogViewService(Plant plant)
        {
            this.plant = plant;
        }

        /// <summary>
        /// A bare CVM key lists the database; any other key gives the whole tree of that database.
        /// </summary>
        public PlantTreeNode[] GetTree(string[] keys, int depth, double time)
        {
            string cvm = keys[0].Split('/')[0];
            if (keys[0] == cvm) return plant.Tree(cvm).GetRange(0, 1).ToArray();
            return plant.Tree(cvm).ToArray();
        }

        public NodeDetails[] GetNodeDetails(string[] keys)
        {
            var details = new List<NodeDetails>();
            foreach (string key in keys)
            {
                Measurement meas = plant.Find(key);
                details.Add(meas == null ? new NodeDetails { transducer = Transducer.NOTRANSDUCERDEFINED } :
                    new NodeDetails { nodeLine = meas.Line, measName = meas.MeasName, transducer = Transducer.XPUSERTEXTCOMPUTED, compPhysParam = meas.PhysParam, compUnit = meas.Unit, detector = Detector.XPRMS });
            }
            return details.ToArray();
        }
    }

    /// <summary>
    /// plotServer: limits and the stored values of measurements and machine states.
    /// </summary>
    public class PlotService
    {
        readonly Plant plant;

        public PlotService(Plant plant)
        {
            this.plant = plant;
        }

        public ScalarLimits[] GetScalarLimits(string[] keys)
        {
            var limits = new List<ScalarLimits>();
            foreach (string key in keys)
            {
                Measurement meas = plant.Find(key) ?? new Measurement();
                limits.Add(new ScalarLimits { highHigh = meas.HighHigh, high = meas.High, @ref = meas.Ref, low = meas.Low, lowLow = meas.LowLow });
            }
            return limits.ToArray();
        }

        /// <summary>
        /// The newest stored value of each key, or an invalid value at time 0.
        /// </summary>
        public Point[] GetLastMeasurementSet(string[] keys)
        {
            var points = new List<Point>();
            foreach (string key in keys)
            {
                List<Point> stored = plant.Values(key);
                points.Add(stored.Count > 0 ? stored[stored.Count - 1] : new Point { pTime = 0, pVal = MeasurementValue.InvalidValue });
            }
            return points.ToArray();
        }

        /// <summary>
        /// The values stored in each window (start, end]; machine-state keys ("/6/0") come back
        /// as machine-state points.
        /// </summary>
        public PlotAllUnion[] GetEventsOnlySet(EventsOnly[] events)
        {
            var plots = new List<PlotAllUnion>();
            foreach (EventsOnly window in events)
            {
                var inWindow = plant.Values(window.key).FindAll(p => p.pTime > window.startTicks && p.pTime <= window.endTicks);
                if (!window.key.EndsWith("/6/0")) plots.Add(new PlotAllUnion { points = inWindow.ToArray() });
                else plots.Add(new PlotAllUnion { Mpoints = inWindow.ConvertAll(p => new MPoint { Time = p.pTime, Last = (int)p.pVal }).ToArray() });
            }
            return plots.ToArray();
        }
    }
}
