using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImportExport.Modbus
{
    /// <summary>
    /// One register read: input identifiers register name, start register, Modbus command, data
    /// type; output identifiers node name, setup number. Other code indexes them by these positions.
    /// </summary>
    [Serializable]
    public class ModbusMeasurementTag : MeasurementTag
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ModbusMeasurementTag));

        public DisplayValue Setup { get; set; }

        /// <summary>
        /// A value is sent only when it moved at least this far from the last value sent.
        /// </summary>
        public double DeadBand;

        /// <summary>
        /// Scaling range of the 16 bit types; left empty, the converted value is sent unscaled.
        /// </summary>
        public double? RangeHigh;

        public double? RangeLow;

        public ModbusMeasurementTag()
        {
            BuildIdentifiers();
        }

        public ModbusMeasurementTag(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Setup = (DisplayValue) info.GetValue("Setup", typeof (DisplayValue));
            DeadBand = info.GetDouble("DeadBand");
            RangeHigh = (double?) info.GetValue("RangeHigh", typeof (double?));
            RangeLow = (double?) info.GetValue("RangeLow", typeof (double?));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Setup", Setup);
            info.AddValue("DeadBand", DeadBand);
            info.AddValue("RangeHigh", RangeHigh);
            info.AddValue("RangeLow", RangeLow);
        }

        private void BuildIdentifiers()
        {
            var input = new[] {"Register Name", "Start Register", "Modbus Command", "Data Type"};
            Input = new InputTag {Identifiers = input.Select(name => (Identifier) new ModbusIdentifier {IdName = name, IdType = typeof (string), Tag = this}).ToArray()};
            Output = new OutputTag {Identifiers = new Identifier[]
                {
                    new ModbusIdentifier {IdName = "NodeName", IdType = typeof (string), Tag = this},
                    new ModbusIdentifier {IdName = "SetupNumber", IdType = typeof (int), Tag = this}
                }};
        }

        /// <summary>
        /// The copy gets its own identifiers holding the same values, and no setup: it takes its
        /// own from the database.
        /// </summary>
        public override object Clone()
        {
            var r = (ModbusMeasurementTag) MemberwiseClone();
            r.BuildIdentifiers();
            for (int i = 0; i < Input.Identifiers.Length; i++)
                r.Input.Identifiers[i].IdValue = Input.Identifiers[i].IdValue;
            for (int i = 0; i < Output.Identifiers.Length; i++)
                r.Output.Identifiers[i].IdValue = Output.Identifiers[i].IdValue;
            r.Setup = null;
            return r;
        }

        public string GetRegName()
        {
            return Input.Identifiers[0].IdValue;
        }

        public string GetRegNo()
        {
            return Input.Identifiers[1].IdValue;
        }

        public string GetCommand()
        {
            return Input.Identifiers[2].IdValue;
        }

        public string GetDataType()
        {
            return Input.Identifiers[3].IdValue;
        }

        public override string GetNodeName()
        {
            return NodeName;
        }

        public override bool IsProtected()
        {
            return false;
        }

        public string NodeName { get { return Output.Identifiers[0].IdValue; } }

        public int SetupNo
        {
            get
            {
                // A missing or non-numeric setup number yields 0, which Validate reports as illegal.
                int n;
                if (!int.TryParse(Output.Identifiers[1].IdValue, out n))
                    Log.Info("Setup number not recognized as int");
                return n;
            }
        }

        /// <summary>
        /// The Compass measurement key the values are sent under; without a database setup it falls
        /// back to NodeName/SetupNo.
        /// </summary>
        public string CompassKey
        {
            get { return Setup != null ? Setup.MeasurementKey : NodeName + "/" + SetupNo; }
        }

        public List<string> Validate()
        {
            var result = new List<string>();
            ushort register;
            if (string.IsNullOrEmpty(GetRegName()))
                result.Add(" -- Tag: Register name is missing!");
            if (!ushort.TryParse(GetRegNo(), out register))
                result.Add(string.Format(" -- Tag {0}: Illegal start register {1}!", GetRegName(), GetRegNo()));
            if (!Enum.GetNames(typeof (ModbusCommand)).Contains(GetCommand()))
                result.Add(string.Format(" -- Tag {0}: Unknown Modbus command {1}!", GetRegName(), GetCommand()));
            if (!Enum.GetNames(typeof (ModbusDataType)).Contains(GetDataType()))
                result.Add(string.Format(" -- Tag {0}: Unknown data type {1}!", GetRegName(), GetDataType()));
            if (string.IsNullOrEmpty(NodeName))
                result.Add(" -- Tag: NodeName is missing!");
            if (SetupNo == 0)
                result.Add(" -- Tag: Illegal Setup Number!");
            return result;
        }
    }
}
