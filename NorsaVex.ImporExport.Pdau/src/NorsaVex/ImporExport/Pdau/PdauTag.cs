/*
 * Defines the measurement tag for one device output: its channel and measurement inputs, node name
 * and setup number outputs, deadband, unit, limits and two condition commands. The default
 * constructor lays out two input and two output identifier slots, which PDauChannel,
 * PDauMeasurement, NodeName and SetupNo read by position. InitCommands attaches the condition and
 * limit commands whose callbacks (SetCondition1, SetCondition2, SetLimit) run when invoked.
 * GetObjectData and the serialization constructor store and restore fields by name, Clone makes a
 * fresh row from an existing one, and Validate gathers error messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Reflection;
using log4net;

using NorsaVex.ImportExport.IOCore;
using NorsaVex.ImportExport.CompassDb;
using NorsaVex.ImportExport.CompassDb.Data;
using LORVOTRO.XDAU.XMLSetup;

namespace NorsaVex.ImporExport.Pdau
{
    [Serializable()]

    public class PdauTag : MeasurementTag
    {
        /// <summary>
        /// This field is not written by GetObjectData, and the serialization constructor sets it to
        /// true.
        /// </summary>
        [NonSerialized]
        [GuiHidden]
        public bool ValidTagKey;

        /// <summary>
        /// Clone sets this to false on the copy.
        /// </summary>
        [GuiHidden]
        public bool IsExtended;

        /// <summary>
        /// Holds the output index, or 1000 plus the channel position for placeholder outputs;
        /// Validate skips the setup and key checks for values of 1000 and up.
        /// </summary>
        [GuiHidden]
        public int PdauVector
        {
            get;
            set;
        }

        public DisplayValue Setup
        {
            get;
            set;
        }

        public ScalarLimits Limits
        {
            get;
            set;
        }

        [GuiFormat("0.0####")]
        public double DeadBand;

        [GuiReadonly]
        public string Measurement;

        [GuiReadonly]
        [GuiDisplay("Phys. Param.")]
        public string PhysicalParameter;

        [GuiReadonly]
        public string Unit;

        [GuiDisplay("Limits")]
        public ClientCommand LimitsCommand;

        [GuiDisplay("Cond.1")]
        public PdauIdentifier Condition1Command;

        [GuiDisplay("Cond.2")]
        public PdauIdentifier Condition2Command;

        public ConditionParameter[] Condition;

        [GuiHidden]
        public string NodeKey
        {
            get;
            set;
        }

        /// <summary>
        /// Restores fields under the names GetObjectData writes, so renaming a key in one needs the
        /// same change in the other.
        /// </summary>
        public PdauTag(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            IsExtended = info.GetBoolean("IsExtended");
            PdauVector = info.GetInt32("PdauVector");
            Setup = (DisplayValue)info.GetValue("Setup", typeof(DisplayValue));
            Limits = (ScalarLimits)info.GetValue("Limits", typeof(ScalarLimits));
            DeadBand = info.GetDouble("DeadBand");
            Measurement = info.GetString("Measurement");
            PhysicalParameter = info.GetString("PhysicalParameter");
            Unit = info.GetString("Unit");
            Condition = (ConditionParameter[])info.GetValue("Condition", typeof(ConditionParameter[]));
            
            // Streams without NodeKey make GetString throw. Setup is restored above so the
            // fallback can use its measurement key, and the key is empty when there is no Setup.
            try
            {
                NodeKey = info.GetString("NodeKey");
            }
            catch (Exception)
            {
                NodeKey = Setup != null ? Setup.MeasurementKey : string.Empty;
            }

            // If either condition entry is missing, both commands fall back to fresh "-" commands
            // from InitCommands, which also rebuilds LimitsCommand.
            try
            {
                Condition1Command = (PdauIdentifier)info.GetValue("Condition1", typeof(PdauIdentifier));
                Condition2Command = (PdauIdentifier)info.GetValue("Condition2", typeof(PdauIdentifier));
            }
            catch (Exception)
            {
                InitCommands();
            }

            ValidTagKey = true;
        }

        /// <summary>
        /// Writes each field under a fixed name; ValidTagKey and the limits window are not written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("IsExtended", IsExtended);
            info.AddValue("PdauVector", PdauVector);
            info.AddValue("Setup", Setup);
            info.AddValue("Limits", Limits);
            info.AddValue("DeadBand", DeadBand);
            info.AddValue("Measurement", Measurement);
            info.AddValue("PhysicalParameter", PhysicalParameter);
            info.AddValue("Unit", Unit);
            info.AddValue("Condition", Condition);
            info.AddValue("NodeKey", NodeKey);
            info.AddValue("Condition1", Condition1Command);
            info.AddValue("Condition2", Condition2Command);
        }

        /// <summary>
        /// Builds the fixed identifier layout: input slot 0 is the channel, input slot 1 the
        /// measurement, output slot 0 the node name and output slot 1 the setup number typed as
        /// int. Each identifier's Tag points back to this tag.
        /// </summary>
        public PdauTag()
            : base()
        {
            Input = new InputTag();
            Input.Identifiers = new PdauIdentifier[2]; //This identifier is an input tag
            Input.Identifiers[0] = new PdauIdentifier();
            Input.Identifiers[1] = new PdauIdentifier();


            Input.Identifiers[0].IdType = typeof(string); //This is the tag's input expression;
            Input.Identifiers[0].IdQualifier = Qualifier.Normal;
            Input.Identifiers[0].IdName = "VdauChannel";
            (Input.Identifiers[0] as PdauIdentifier).Tag = this;

            Input.Identifiers[1].IdType = typeof(string); //This is the tag's input expression;
            Input.Identifiers[1].IdQualifier = Qualifier.Normal;
            Input.Identifiers[1].IdName = "VdauMeasurement";
            (Input.Identifiers[1] as PdauIdentifier).Tag = this;


            Output = new OutputTag();
            Output.Identifiers = new Identifier[2];
            Output.Identifiers[0] = new PdauIdentifier();
            Output.Identifiers[1] = new PdauIdentifier();


            Output.Identifiers[0].IdType = typeof(string);
            Output.Identifiers[0].IdName = "NodeName";
            (Output.Identifiers[0] as PdauIdentifier).Tag = this;

            Output.Identifiers[1].IdType = typeof(int);
            Output.Identifiers[1].IdName = "SetupNumber";
            (Output.Identifiers[1] as PdauIdentifier).Tag = this;


            ValidTagKey = true;
            InitCommands();
        }

        /// <summary>
        /// Takes basetag's Input and Output as they are, so the positional properties work only if
        /// basetag uses the same slot layout.
        /// </summary>
        public PdauTag(MeasurementTag basetag)
        {
            Input = basetag.Input;
            Output = basetag.Output;
            InitCommands();
        }

        /// <summary>
        /// Makes a shallow copy with MemberwiseClone, then resets the output identifiers,
        /// condition, setup, node key, measurement and physical parameter, so the clone needs its
        /// own node name and setup number.
        /// </summary>
        public override object Clone()
        {
            PdauTag t = (PdauTag)base.MemberwiseClone();

            t.Output = new OutputTag();
            t.Output.Identifiers = new Identifier[2];
            t.Output.Identifiers[0] = new PdauIdentifier();
            t.Output.Identifiers[1] = new PdauIdentifier();


            t.Output.Identifiers[0].IdType = typeof(string);
            t.Output.Identifiers[0].IdName = "NodeName";
            (t.Output.Identifiers[0] as PdauIdentifier).Tag = null;

            t.Output.Identifiers[1].IdType = typeof(int);
            t.Output.Identifiers[1].IdName = "SetupNumber";
            (t.Output.Identifiers[1] as PdauIdentifier).Tag = null;
            t.Condition = null;
            t.Setup = null;
            t.NodeKey = null;

            t.Measurement = string.Empty;
            t.PhysicalParameter = string.Empty;

            // The copied command fields still hold the source's commands, whose callbacks and Tag
            // refer to the source tag; this gives the clone commands bound to itself.
            t.InitCommands();
            // The clone is a new row that has not been expanded; the source keeps its flag.
            t.IsExtended = false;
            return t;
        }

        /// <summary>
        /// Resets both condition commands to "-" and the limit command to Show. The condition
        /// commands take GlobalCondition's default type, and all callbacks are bound to this
        /// instance.
        /// </summary>
        private void InitCommands()
        {
            Condition1Command = new PdauIdentifier
            {
                CallBack = SetCondition1,
                IdName = "Condition1Command",
                IdType = GlobalCondition.Instance.DefaultType,
                IdQualifier = Qualifier.RuntimeEnum,
                Passthrough = true,
                Tag = this,
                IdValue = "-"
            };

            Condition2Command = new PdauIdentifier
            {
                CallBack = SetCondition2,
                IdName = "Condition2Command",
                IdType = GlobalCondition.Instance.DefaultType,
                IdQualifier = Qualifier.RuntimeEnum,
                Passthrough = true,
                Tag = this,
                IdValue = "-"
            };

            LimitsCommand = new ClientCommand
            {
                CallBack = SetLimit,
                IdName = "LimitsCommand",
                IdType = typeof(LimitCommmand),
                IdQualifier = Qualifier.Command,
                Passthrough = true,
                ToolTip = "Show defined limits",
                CommandText = "show",
                IdValue = LimitCommmand.Show.ToString()
            };
        }

        /// <summary>
        /// For command fields it returns the object already in the field, so the callbacks set by
        /// InitCommands are kept; a null field or any other type is left to the base
        /// implementation.
        /// </summary>
        public override Identifier CreateIdentifier(FieldInfo fieldInfo)
        {
            switch (fieldInfo.FieldType.Name)
            {
                case "PdauIdentifier":
                case "ClientCommand":
                    Identifier id = (Identifier)fieldInfo.GetValue(this);
                    return id ?? base.CreateIdentifier(fieldInfo);

                default:
                    break;
            }
            return base.CreateIdentifier(fieldInfo);
        }

        public override string GetNodeName()
        {
            return NodeName;
        }

        /// <summary>
        /// Is this tag protected agains delete or change
        /// </summary>
        /// <returns></returns>
        public override bool IsProtected()
        {
            return false;
        }

        #region properties

        /// <summary>
        /// Reads input slot 0, as laid out by the default constructor; the next three properties
        /// read their slots the same way.
        /// </summary>
        public string PDauChannel
        {
            get { return Input.Identifiers[0].IdValue; }
        }

        public string PDauMeasurement
        {
            get { return Input.Identifiers[1].IdValue; }
        }

        public string NodeName
        {
            get { return Output.Identifiers[0].IdValue; }
        }

        public int SetupNo
        {
            get
            {
                // Returns 0 and logs when the output value does not parse as an int, including
                // when it is null; Validate reports 0 as illegal.
                int setupno = 0;
                try { setupno = int.Parse(Output.Identifiers[1].IdValue); }
                catch { Logger.Log.Info("Setup number not recognized as int"); }
                return setupno;
            }

        }

        #endregion

        #region commands

        /// <summary>
        /// Handles a change to the first condition. Choosing "-" when it differs from the current
        /// value replaces Condition1Command with a new "-" command typed by the client's enum, and
        /// sets Condition to the single condition GetCondition returns for slot 1, or null. Any
        /// other value, or an unchanged one, opens the condition dialog for slot 1, stores the
        /// edited condition in GlobalCondition when it has a name, and returns the handler's
        /// parameter, which starts as the current command.
        /// </summary>
        internal Identifier SetCondition1(object value, ImportClient client, MeasurementTag tag, Identifier identifier, int hWnd)
        {
            PdauTag pt = tag as PdauTag;
            ConditionHandler cd = new ConditionHandler(client, tag, value) { ActualConditionParameter = ((PdauTag)tag).Condition1Command };
            if (pt != null && pt.Condition1Command != null)
            {
                if (value.ToString() != identifier.IdValue)
                {
                    if (value.ToString() == "-")
                    {
                        pt.Condition1Command = new PdauIdentifier
                        {
                            CallBack = SetCondition1,
                            IdName = "Condition1Command",
                            IdType = GlobalCondition.Instance.GetEnumType(client as PdauClient),
                            IdQualifier = Qualifier.RuntimeEnum,
                            Passthrough = true,
                            IdValue = "-"
                        };
                        var cond = cd.GetCondition(pt, 1);
                        pt.Condition = cond != null ? new[] { cond } : null;
                        return pt.Condition1Command;
                    }
                }
                cd.ShowDialog(value.ToString(), 1);
                if (!string.IsNullOrEmpty(cd.Condition.Name))
                    GlobalCondition.Instance.Update(client as PdauClient, cd.Condition);
                return cd.ActualConditionParameter;
            }
            else
            {
                cd.ShowDialog(value.ToString(), 1);
                if (!string.IsNullOrEmpty(cd.Condition.Name))
                    GlobalCondition.Instance.Update(client as PdauClient, cd.Condition);
                return cd.ActualConditionParameter;

            }
        }

        /// <summary>
        /// Follows the same flow as SetCondition1 for slot 2, except that "-" clears the condition
        /// even when it equals the current value.
        /// </summary>
        internal Identifier SetCondition2(object value, ImportClient client, MeasurementTag tag, Identifier identifier, int hWnd)
        {
            PdauTag pt = tag as PdauTag;
            ConditionHandler cd = new ConditionHandler(client, tag, value) { ActualConditionParameter = ((PdauTag)tag).Condition2Command };
            if (pt != null && pt.Condition1Command != null)
            {
                if (value.ToString() == "-")
                {
                    pt.Condition2Command = new PdauIdentifier
                    {
                        CallBack = SetCondition2,
                        IdName = "Condition2Command",
                        IdType = GlobalCondition.Instance.GetEnumType(client as PdauClient),
                        IdQualifier = Qualifier.RuntimeEnum,
                        Passthrough = true,
                        IdValue = "-"
                    };
                    var cond = cd.GetCondition(pt, 2);
                    pt.Condition = cond != null ? new[] { cond } : null;
                    return pt.Condition2Command;
                }
                else
                {
                    cd.ShowDialog(value.ToString(), 2);
                    if (!string.IsNullOrEmpty(cd.Condition.Name))
                        GlobalCondition.Instance.Update(client as PdauClient, cd.Condition);
                    return cd.ActualConditionParameter;
                }
            }
            else
            {
                cd.ShowDialog(value.ToString(), 2);
                if (!string.IsNullOrEmpty(cd.Condition.Name))
                    GlobalCondition.Instance.Update(client as PdauClient, cd.Condition);
                return cd.ActualConditionParameter;

            }
        }

        #region condition
        private void AddTagCondition(ConditionParameter cond)
        {

        }
        private void RemoveTagCondition(ConditionParameter cond)
        {

        }
        private void UpdateTagCondition(ConditionParameter cond)
        {

        }
        #endregion

        /// <summary>
        /// Holds one limits window per tag, reused until it is disposed; its header with the client
        /// name is set only when the window is created.
        /// </summary>
        [NonSerialized]
        ShowSetup show = null;
        private Identifier SetLimit(object value, ImportClient client, MeasurementTag tag, Identifier identifier, int hWnd)
        {
            PdauTag vtag = tag as PdauTag;
            ScalarLimits sLimit = vtag.Limits;
            // Without Setup the unit is empty, so each value shows with only a trailing space.
            string unit = vtag.Setup != null ? vtag.Setup.Unit : "";

            if (show == null || show.IsDisposed)
                show = new ShowSetup { FormHeader = string.Format("Limit parameters - {0}", client.Name) };

            show.MeasHeader = vtag.Setup != null ? vtag.Setup.NodeName + " - " + vtag.SetupNo + vtag.Setup.MeasurementName : "?";
            // Each limit shows "?" when there are no limits, "n/a" when it equals the invalid
            // marker, and otherwise up to four decimals plus the unit; for example 12.5 with
            // "mm/s" gives "12.5 mm/s".
            show.DangerH = sLimit != null ? sLimit.highHigh != MeasurementValue.InvalidValue ? sLimit.highHigh.ToString("0.####") + " " + unit : "n/a" : "?";
            show.AlertH = sLimit != null ? sLimit.high != MeasurementValue.InvalidValue ? sLimit.high.ToString("0.####") + " " + unit : "n/a" : "?";
            show.Reference = sLimit != null ? sLimit.@ref != MeasurementValue.InvalidValue ? sLimit.@ref.ToString("0.####") + " " + unit : "n/a" : "?";
            show.AlertL = sLimit != null ? sLimit.low != MeasurementValue.InvalidValue ? sLimit.low.ToString("0.####") + " " + unit : "n/a" : "?";
            show.DangerL = sLimit != null ? sLimit.lowLow != MeasurementValue.InvalidValue ? sLimit.lowLow.ToString("0.####") + " " + unit : "n/a" : "?";
            // The window is shown owned by the control behind hWnd; a window that is already
            // visible just gets the new values.
            if (!show.Visible)
                show.Show(Control.FromHandle(new IntPtr(hWnd)));
            // Keeps the invoked command as this tag's LimitsCommand and returns it unchanged.
            LimitsCommand = identifier as ClientCommand;

            return identifier;
        }

        #endregion


        /// <summary>
        /// Returns one message per problem, or an empty list. Placeholder tags, whose vector from
        /// Okindex is 1000 or more (such as 1002), are checked only for channel, measurement and
        /// node name; other tags also need a setup number and a valid node key.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errmsg = new List<string>();
            if (PDauChannel == string.Empty)
                errmsg.Add(string.Format(" -- Tag: Vdau Channel is undefined!"));

            if (PDauMeasurement == string.Empty)
                errmsg.Add(string.Format(" -- Tag: Vdau Measurement is undefined!"));

            if (string.IsNullOrEmpty(NodeName))
                errmsg.Add(string.Format(" -- Tag: NodeName is missing!"));

            if (PdauVector < 1000)
            {
                if (SetupNo == 0)
                    errmsg.Add(string.Format(" -- Tag: Illegal Setup Number!"));


                // The key comes from Setup's measurement key, or is built as "NodeName/SetupNo"
                // such as "N1/3"; its server, database, node id, machine state and setup number
                // are then checked one by one.
                string mks = Setup != null ? Setup.MeasurementKey : NodeName + "/" + SetupNo;
                NodeKey key = new NodeKey(mks);
                if (string.IsNullOrEmpty(key.Server))
                    errmsg.Add(string.Format(" -- Tag: Illegal Server URL in ClientHandle!"));
                if (string.IsNullOrEmpty(key.Database))
                    errmsg.Add(string.Format(" -- Tag: Illegal Database in ClientHandle!"));
                if (key.NodeId < 0)
                    errmsg.Add(string.Format(" -- Tag: Illegal  NodeId in ClientHandle!"));
                // MachineState must lie from 0 up to the Unknown value inclusive.
                if (key.MachineState < 0 || key.MachineState > (int)MachineStates.Unknown)
                    errmsg.Add(string.Format(" -- Tag: Illegal MachineState in ClientHandle!"));
                if (key.SetupNo < 0)
                    errmsg.Add(string.Format(" -- Tag: Illegal setup number in ClientHandle!"));

                if (Condition != null && Condition.Length != 0)
                {
                    foreach (ConditionParameter cond in Condition)
                    {
                        // Each failing condition adds a header naming it, followed by its own
                        // messages.
                        if (cond.Validate().Count > 0)
                        {
                            errmsg.Add(string.Format(" -- Tag: Error(s) in ConditionParameter... ({0})!", cond.Name));
                            errmsg.AddRange(cond.Validate());
                        }
                    }
                }
            }
            return errmsg;
        }
    }
}
