/*
 * Defines the object model for a measurement setup that XmlSerializer reads and writes, with every
 * type in one shared XML namespace. Each setting is wrapped in Field<T>, which stores the value
 * plus an Editable flag and an InfoType tag as XML attributes. A Filter holds ACDCMeasurement
 * objects, each measurement owns a list of ACDCOutput entries, and Filter.GetOutputs flattens
 * those lists into one. IsConfigureable decides from BlockID and, in some subclasses, FilterIndex
 * whether an item can be configured; several constructors copy that answer into the Editable flags
 * of their Config fields. Every ToString reads the static DDAUSetup.DetailedText flag to choose a
 * long or short description.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using log4net;
using System.Xml;

namespace LORVOTRO.XDAU.XMLSetup
{
    #region Field<T>

    /// <summary>
    /// Generic wrapper for one setup value, serialized as the element text with Editable and
    /// InfoType as attributes; because the value is written as XmlText, T has to be a simple type
    /// such as string, float, double or an enum.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class Field<T>
    {
        //---------------Konstructors------------------------------------------------
        #region Konstructors

        public Field():this(default(T),false,InfoType.Documentation)
        {
            //EMPTY
        }

        /// <summary>
        /// Every field-building constructor in this file goes through here. The parameterless
        /// overload gives default(T), non-editable and Documentation, which is what XmlSerializer
        /// constructs before it fills in the properties from the XML.
        /// </summary>
        public Field(T val, bool editable, InfoType infoType)
        {
            Value = val;
            Editable = editable;
            InfoType = infoType;
        }

        #endregion //Konstructors

        //---------------static funcs------------------------------------------------
        #region static funcs

        public static implicit operator T(Field<T> val)
        {
            // Lets a Field<float> be used directly as a float, as DFT.ToString does for BandWidth.
            // Converting a null Field reference throws NullReferenceException, because the
            // operator dereferences it without checking.
            return val.Value;
        }

        #endregion //static funcs

        //---------------Properties--------------------------------------------------
        #region Properties

        [XmlAttribute]
        public bool Editable { get; set; }

        /// <summary>
        /// Stored as the text content of the element, so Editable and InfoType must stay
        /// attributes; with a second element or text member the XML layout would change.
        /// </summary>
        [XmlText]
        public T Value { get; set; }

        /// <summary>
        /// Tags the value as documentation or configuration. Constructors in this file pass either
        /// InfoType.Documentation or InfoType.Config.
        /// </summary>
        [XmlAttribute]
        public InfoType InfoType { get; set; }

        #endregion //Properties

        //---------------Object funcs-------------------------------------------------
        #region Object funcs

        public override string ToString()
        {
            // Only reference types such as string can reach the "NULL" branch; for float, double
            // or an enum Value is never null, so the value's own text is always returned.
            return Value != null ? Value.ToString() : "NULL";
        }
        #endregion //Object funcs
    }
    #endregion //Field

    #region InitValues
    /// <summary>
    /// Initial value and linear sensor scaling for an output, each stored as an editable Config
    /// field.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class InitValues
    {
        #region Konstructors

        /// <summary>
        /// All three values are marked editable and InfoType.Config, regardless of the owning
        /// output.
        /// </summary>
        public InitValues(float initVal, float sensorFactor, float sensorOffset)
        {
            InitVal = new Field<float>(initVal, true, InfoType.Config);
            SensorFactor = new Field<float>(sensorFactor, true, InfoType.Config);
            SensorOffset = new Field<float>(sensorOffset, true, InfoType.Config);
        }

        /// <summary>
        /// Neutral defaults: initial value 0, factor 1 and offset 0.
        /// </summary>
        public InitValues():this(0,1,0)
        {
            //EMPTY
        }

    #endregion //Konstructors

        #region Properties

        [XmlElement]
        public Field<float> InitVal { get; set; }

        [XmlElement]
        public Field<float> SensorFactor { get; set; }

        [XmlElement]
        public Field<float> SensorOffset { get; set; }

        #endregion //Properties
    }
    #endregion //InitValues

    #region ACDCOutput
    /// <summary>
    /// One output channel of a measurement: its index, descriptive texts, optional range limits,
    /// deadband, initial values, detector type and frequency mode.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class ACDCOutput
    {
        #region Konstructors

        /// <summary>
        /// Convenience overload that creates a fresh InitValues (0, 1, 0) and passes Double.NaN as
        /// the default deadband.
        /// </summary>
        public ACDCOutput(int index, string descriptorName, string physicalParameter, string unit, 
            double rangeLow, double rangeHigh, string detectorType, FrequencyMode  frequencyMode)
            : this(index, descriptorName, physicalParameter, unit, rangeLow, rangeHigh, new InitValues(), Double.NaN,
            detectorType,frequencyMode)
        {
            //EMPTY
        }

        /// <summary>
        /// Only DescriptorName and FrequencyMode are created as editable. PhysicalParameter, Unit,
        /// ranges, deadband and DetectorType are fixed, and DefaultDeadband is the only Config
        /// field here.
        /// </summary>
        public ACDCOutput(int index, string descriptorName, string physicalParameter, string unit, double rangeLow, 
            double rangeHigh, InitValues initValues, double defaultDeadband, string detectorType, FrequencyMode frequencyMode)
        {
            Index = index;
            DescriptorName = new Field<string>(descriptorName, true, InfoType.Documentation);
            PhysicalParameter = new Field<string>(physicalParameter, false, InfoType.Documentation);
            Unit = new Field<string>(unit, false, InfoType.Documentation);
            // Through the shorter constructor this stores NaN, so the deadband field exists even
            // when no deadband was given.
            DefaultDeadband = new Field<double>(defaultDeadband, false, InfoType.Config);
            InitValues = initValues;
            // A NaN limit leaves RangeLow or RangeHigh null, and XmlSerializer then omits that
            // element. For example, rangeLow NaN with rangeHigh 10 writes only RangeHigh.
            if (!Double.IsNaN(rangeLow))
                RangeLow = new Field<double>(rangeLow, false, InfoType.Documentation);
            if (!Double.IsNaN(rangeHigh))
                RangeHigh = new Field<double>(rangeHigh, false, InfoType.Documentation);
            DetectorType = new Field<string>(detectorType, false, InfoType.Documentation);
            FrequencyMode = new Field<FrequencyMode>(frequencyMode,true, InfoType.Documentation);
        }

        /// <summary>
        /// Index -1 and the texts "Undef" mark an unset output. Ranges of 0 are not NaN, so both
        /// range fields are created here.
        /// </summary>
        public ACDCOutput():this(-1,"Undef","Undef","Undef",0,0,new InitValues(),Double.NaN, "Undef",
            LORVOTRO.XDAU.XMLSetup.FrequencyMode.Undef)
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Object funcs

        /// <summary>
        /// The detailed form prints every documented field; RangeLow or RangeHigh that were left
        /// null show as empty text in String.Format.
        /// </summary>
        public override string ToString()
        {
            // The static DetailedText flag is read on every call, so the same object prints
            // differently when that flag changes.
            if (DDAUSetup.DetailedText)
            {
                return String.Format("[{0}] {1} PhysParm: {2} Unit: {3} Low: {4} High: {5} Detector: {6} Mode: {7}", Index,
                    DescriptorName, PhysicalParameter, Unit, RangeLow, RangeHigh,DetectorType, FrequencyMode);
            }
            return String.Format("[{0}] {1}", Index, DescriptorName);
        }

        #endregion //Object funcs

        #region Properties

        /// <summary>
        /// Written as an XML attribute. Index -1 is the value used for an output that has not been
        /// set up.
        /// </summary>
        [XmlAttribute()]
        public int Index { get; set;}

        [XmlElement()]
        public Field<string> DescriptorName { get; set; }

        [XmlElement()]
        public Field<string> PhysicalParameter { get; set;}

        [XmlElement()]
        public Field<string> Unit { get; set;}

        /// <summary>
        /// Null when the constructor received NaN for the upper limit; see the NaN check in the
        /// main constructor.
        /// </summary>
        [XmlElement()]
        public Field<Double> RangeHigh { get; set;}

        [XmlElement()]
        public Field<Double> RangeLow { get; set;}

        [XmlElement()]
        public Field<double> DefaultDeadband { get; set; }

        [XmlElement()]
        public InitValues InitValues { get; set; }

        [XmlElement()]
        public Field<string> DetectorType { get; set; }

        [XmlElement()]
        public Field<FrequencyMode> FrequencyMode { get; set; }

        #endregion //Properties
    }
    #endregion //ACDCOutput

    #region Filter
    /// <summary>
    /// These XmlInclude entries let Measurements hold ACDCMeasurement and its DFT, BP, CREST and
    /// PEAKPEAK subclasses, which are written with an xsi:type attribute. A new subclass stored in
    /// a Filter needs an entry here as well.
    /// </summary>
    [XmlInclude(typeof(ACDCMeasurement))]
    [XmlInclude(typeof(DFT))]
    [XmlInclude(typeof(BP))]
    [XmlInclude(typeof(CREST))]
    [XmlInclude(typeof(PEAKPEAK))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public abstract class Filter
    {
        #region Konstructors

        /// <summary>
        /// Passes descriptor "FPGAInterface" and BlockID "Undef", so a Filter created this way
        /// reports IsConfigureable false.
        /// </summary>
        protected Filter():this("FPGAInterface", "Undef")
        {
            //EMPTY
        }
        /// <summary>
        /// Used by FixedFilter: the block id is always "FPGAInterface", which passes the base
        /// IsConfigureable check.
        /// </summary>
        protected Filter(String descriptorName):this(descriptorName, "FPGAInterface")
        {
            //EMPTY
        }
        /// <summary>
        /// The constructor never leaves BlockID null or empty, and it always starts with an empty
        /// Measurements list.
        /// </summary>
        protected Filter(String descriptorName, String blockId)
        {
            // A null or empty id becomes "-", which IsConfigureable later rejects because its
            // length is 1. For example, blockId "" becomes "-" and the filter is not configurable.
            BlockID = String.IsNullOrEmpty(blockId) ? "-" : blockId;
            DescriptorName = new Field<string>(descriptorName, true, InfoType.Documentation);
            // The list is created here rather than left null, so GetOutputs can iterate it
            // straight after construction.
            Measurements = new List<ACDCMeasurement>();
        }

        #endregion //Konstructors

        #region Properties

        [XmlAttribute()]
        public String BlockID { get; set;}

        [XmlElement()]
        public Field<string> DescriptorName { get; set; }

        /// <summary>
        /// Has no XmlElement attribute, so XmlSerializer writes it as a wrapping Measurements
        /// element with one child per item.
        /// </summary>
        public List<ACDCMeasurement> Measurements { get; set;}

        #endregion //Properties

        #region virtual Funcs
        /// <summary>
        /// Gibt zurück ob der Filter konfiguriert werden kann (IDs müssen gesetzt sein)
        /// </summary>
        /// <returns></returns>
        public virtual bool IsConfigureable()
        {
            // Three conditions must all hold: not empty, longer than one character (this rules out
            // the "-" placeholder) and not "Undef". "FPGAInterface" passes, while "-" and "Undef"
            // fail.
            return !String.IsNullOrEmpty(BlockID) 
                && BlockID.Length > 1
                && BlockID != "Undef";
        }

        /// <summary>
        /// Gibt die Outputs des Filters zurück. Jede Measurement kann dabei mehrere OUtputs haben.
        /// </summary>
        /// <returns></returns>
        public virtual List<ACDCOutput> GetOutputs()
        {
            // A new list is built on every call, so adding to the result does not change any
            // measurement. The ACDCOutput objects themselves are shared, not copied.
            List<ACDCOutput> outputs = new List<ACDCOutput>();

            // Measurements are visited in list order and their outputs appended in that order. An
            // empty list gives an empty result; a Measurements property set to null throws.
            foreach (ACDCMeasurement m in Measurements)
            {
                // AddRange throws ArgumentNullException if a measurement returns a null output
                // list, for example after its Outputs property was set to null.
                outputs.AddRange(m.GetOutPuts());
            }
            return outputs;
        }

        #endregion //virtual Funcs
    }
    #endregion //Filter

    #region FixedFilter

    /// <summary>
    /// Filter identified by a numeric FilterIndex. Its BlockID is always "FPGAInterface" through
    /// the one-argument base constructor.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class FixedFilter : Filter
    {
        #region Konstructors

        /// <summary>
        /// Index and both frequencies are -1, which makes IsConfigureable false because FilterIndex
        /// is negative.
        /// </summary>
        public FixedFilter():this("Undef", -1, -1, -1)
        {
            //EMPTY
        }

        /// <summary>
        /// Both frequency limits are editable Config fields; no check is made that lowerFreq is
        /// below upperFreq.
        /// </summary>
        public FixedFilter(String descriptorName, int filterIndex, float lowerFreq, float upperFreq)
            :base(descriptorName)
        {
            FilterIndex = filterIndex;
            LowerFrequency = new Field<float>(lowerFreq, true, InfoType.Config);
            UpperFrequency = new Field<float>(upperFreq, true, InfoType.Config);
        }

        #endregion //Konstructors

        #region Properties

        [XmlAttribute()]
        public int FilterIndex { get; set; }

        [XmlElement()]
        public Field<float> LowerFrequency{ get; set; }

        [XmlElement()]
        public Field<float> UpperFrequency { get; set; }

        #endregion //Properties

        #region Filter-Overrides

        /// <summary>
        /// Gibt zurück ob der Filter konfiguriert werden kann (IDs müssen gesetzt sein)
        /// </summary>
        /// <returns></returns>
        public override bool IsConfigureable()
        {
            // Adds the index check to the BlockID check. For example, FilterIndex 0 passes and -1
            // fails.
            return base.IsConfigureable() && FilterIndex >= 0;
        }

        #endregion //Filter-Overrides

        #region Object-Overrides

        /// <summary>
        /// Detailed form prints descriptor, index and the two frequencies through Field.ToString.
        /// </summary>
        public override string ToString()
        {
            if (DDAUSetup.DetailedText)
            {
                return String.Format("[Fixed Filter][{0} ({1})] {2}Hz - {3}Hz", DescriptorName, FilterIndex, LowerFrequency, UpperFrequency);
            }
            return String.Format("[Fixed Filter] {0}", DescriptorName);
        }

        
        #endregion //Object-Overrides
    }

    #endregion //FixedFilter

    #region TrackingFilter
    /// <summary>
    /// Filter whose band is given by a lower and upper order instead of fixed frequencies, and
    /// whose block id is supplied by the caller.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class TrackingFilter : Filter
    {
        #region Konstructors

        /// <summary>
        /// Defaults: BlockID "Undef", which fails IsConfigureable, with lower order 1 and upper
        /// order 2.
        /// </summary>
        public TrackingFilter():this("Undef", "Undef", 1, 2)
        {
            //EMPTY
        }

        /// <summary>
        /// Both orders are editable Config fields. IsConfigureable is inherited from Filter
        /// unchanged, so only the BlockID decides it.
        /// </summary>
        public TrackingFilter(String descriptorName, String blockId, float lowerOrder, float upperOrder)
            :base(descriptorName, blockId)
        {
            LowerOrder = new Field<float>(lowerOrder, true, InfoType.Config);
            UpperOrder = new Field<float>(upperOrder, true, InfoType.Config);
        }

        #endregion //Konstructors

        #region Properties

        [XmlElement()]
        public Field<float> LowerOrder { get; set; }

        [XmlElement()]
        public Field<float> UpperOrder { get; set; }
        #endregion //Properties

        #region Object-Overrides

        public override string ToString()
        {
            if (DDAUSetup.DetailedText)
            {
                return String.Format("[Tracking Filter][{0} ({1})] {2}Hz - {3}Hz", DescriptorName, BlockID, LowerOrder, UpperOrder);
            }
            return String.Format("[Tracking Filter] {0}", DescriptorName);
        }
        #endregion //Object-Overrides
    }
    #endregion //TrackingFilter

    #region Measurement
    /// <summary>
    /// Base of all measurement kinds. Each subclass supplies the list of outputs it owns through
    /// GetOutPuts.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public abstract class Measurement
    {
        #region virtual Funcs

        /// <summary>
        /// Implementations in this file return their own Outputs list itself, so callers that
        /// change the returned list change the measurement.
        /// </summary>
        public abstract List<ACDCOutput> GetOutPuts();

        protected Measurement(String descriptorName)
        {
            DescriptorName = new Field<string>(descriptorName, true, InfoType.Documentation);
        }

        /// <summary>
        /// Gives the descriptor "Undef"; XmlSerializer needs the public parameterless constructors
        /// that the concrete subclasses expose.
        /// </summary>
        protected Measurement()
            :this("Undef")
        {
            //EMPTY
        }

        /// <summary>
        /// Gibt zurück ob Measurement konfiguriert werden kann (IDs müssen gesetzt sein)
        /// </summary>
        /// <returns></returns>
        public virtual bool IsConfigureable()
        {
            // Only ACDCMeasurement and its subclasses override this; DC, RV, PT100, custom, ECU
            // and SensorOK measurements always report false.
            return false;
        }

        #endregion //virtual Funcs

        #region Properties
        
        /// <summary>
        /// IsNullable false means a null DescriptorName is left out of the XML instead of being
        /// written with xsi:nil.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public Field<string> DescriptorName { get; set; }

        #endregion //Properties
    }
    #endregion //Measurement

    #region DCMeasurement
    /// <summary>
    /// Plain measurement that stores its outputs directly. It adds no block id and no configuration
    /// check of its own.
    /// </summary>
    [XmlInclude(typeof(ACDCOutput))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class DCMeasurement : Measurement
    {
        #region Konstructors

        public DCMeasurement(String descriptorName):base(descriptorName)
        {
            // Starting with an empty list keeps GetOutPuts from returning null for a newly built
            // object.
            Outputs = new List<ACDCOutput>();
        }

        public DCMeasurement() : this("Undef")
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Object-Overrides

        public override string ToString()
        {
            return DDAUSetup.DetailedText ? String.Format("[{0}] {1}", "DC", DescriptorName) : String.Format("[{0}] {1}","DC",DescriptorName);
        }

        #endregion //Object-Overrides

        //---------------Measurement Overrides---------------------------------------
        #region Measurement overrides

        public override List<ACDCOutput> GetOutPuts()
        {
            // Returns the stored list itself, not a copy.
            return Outputs;
        }

        #endregion //Measurement overrides

        #region Properties

        /// <summary>
        /// Without an attribute this is written as an Outputs element that wraps one ACDCOutput
        /// element per entry.
        /// </summary>
        public List<ACDCOutput> Outputs { get; set; }

        #endregion //Properties
    }
    #endregion DCMeasurement

    #region RV
    /// <summary>
    /// Same structure as DCMeasurement: a descriptor and an owned Outputs list, labelled "RV" in
    /// ToString.
    /// </summary>
    [XmlInclude(typeof(ACDCOutput))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class RV : Measurement
    {
        #region Konstructors

        public RV(String descriptorName)
            : base(descriptorName)
        {
            Outputs = new List<ACDCOutput>();
        }

        public RV()
            : this("Undef")
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Object-Overrides

        public override string ToString()
        {
            return DDAUSetup.DetailedText ? String.Format("[{0}] {1}", "RV", DescriptorName) : String.Format("[{0}] {1}", "RV", DescriptorName);
        }

        #endregion //Object-Overrides

        //---------------Measurement Overrides---------------------------------------
        #region Measurement overrides

        public override List<ACDCOutput> GetOutPuts()
        {
            return Outputs;
        }

        #endregion //Measurement overrides

        #region Properties

        public List<ACDCOutput> Outputs { get; set; }

        #endregion //Properties
    }
    #endregion RV

    #region PT100

    /// <summary>
    /// Same structure as DCMeasurement, labelled "PT100" in ToString.
    /// </summary>
    [XmlInclude(typeof(ACDCOutput))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class PT100 : Measurement
    {
        #region Konstructors

        public PT100(String descriptorName)
            : base(descriptorName)
        {
            Outputs = new List<ACDCOutput>();
        }

        public PT100()
            : this("Undef")
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Object-Overrides

        public override string ToString()
        {
            return DDAUSetup.DetailedText ? String.Format("[{0}] {1}", "PT100", DescriptorName) : String.Format("[{0}] {1}", "PT100", DescriptorName);
        }

        #endregion //Object-Overrides

        //---------------Measurement Overrides---------------------------------------
        #region Measurement overrides

        public override List<ACDCOutput> GetOutPuts()
        {
            return Outputs;
        }

        #endregion //Measurement overrides

        #region Properties

        public List<ACDCOutput> Outputs { get; set; }

        #endregion //Properties
    }

    #endregion PT100

    #region CustomMeasurement
    /// <summary>
    /// Same structure as DCMeasurement; its short ToString prints only the descriptor, without a
    /// bracketed type tag.
    /// </summary>
    [XmlInclude(typeof(ACDCOutput))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class CustomMeasurement : Measurement
    {
        #region Konstructors

        public CustomMeasurement(String descriptorName)
            : base(descriptorName)
        {
            Outputs = new List<ACDCOutput>();
        }

        public CustomMeasurement()
            : this("Undef")
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Properties
        public List<ACDCOutput> Outputs { get; set; }

        #endregion //Properties

        #region Object-Overrides

        public override string ToString()
        {
            // Only the detailed form adds the "[CustomMeasurement]" prefix before the descriptor.
            return DDAUSetup.DetailedText ? String.Format("[{0}] {1}", "CustomMeasurement", DescriptorName) : String.Format("{0}", DescriptorName);
        }
        #endregion //Object-Overrides

        //---------------Measurement Overrides---------------------------------------
        #region Measurement overrides

        public override List<ACDCOutput> GetOutPuts()
        {
            return Outputs;
        }

        #endregion //Measurement overrides
    }
    #endregion //CustomMeasurement

    #region ECU
    /// <summary>
    /// Same structure as DCMeasurement, labelled "ECU" in ToString.
    /// </summary>
    [XmlInclude(typeof(ACDCOutput))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class ECU : Measurement
    {
        #region Konstructors

        public ECU(String descriptorName)
            : base(descriptorName)
        {
            Outputs = new List<ACDCOutput>();
        }

        public ECU()
            : this("Undef")
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Object-Overrides

        public override string ToString()
        {
            return DDAUSetup.DetailedText ? String.Format("[{0}] {1}", "ECU", DescriptorName) : String.Format("[{0}] {1}", "ECU", DescriptorName);
        }

        #endregion //Object-Overrides

        //---------------Measurement Overrides---------------------------------------
        #region Measurement overrides

        public override List<ACDCOutput> GetOutPuts()
        {
            return Outputs;
        }

        #endregion //Measurement overrides

        #region Properties

        public List<ACDCOutput> Outputs { get; set; }

        #endregion //Properties
    }
    #endregion //ECU

    #region SensorOK [Nicht-Datenbank-Measurement]
    /// <summary>
    /// Same structure as DCMeasurement, labelled "SensorOK" in ToString.
    /// </summary>
    [XmlInclude(typeof (ACDCOutput))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class SensorOK : Measurement
    {
        #region Konstructors

        public SensorOK(String descriptorName) : base(descriptorName)
        {
            Outputs = new List<ACDCOutput>();
        }

        public SensorOK() : this("Undef")
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Overrides

        public override string ToString()
        {
            return DDAUSetup.DetailedText
                       ? String.Format("[{0}] {1}", "SensorOK", DescriptorName)
                       : String.Format("[{0}] {1}", "SensorOK", DescriptorName);
        }

        #endregion //Overrides

        #region Properties

        public List<ACDCOutput> Outputs { get; set; }

        #endregion //Properties

        #region Measurement-Overrides

        /// <summary>
        /// Returns the stored Outputs list itself, so changes through the result affect this
        /// measurement.
        /// </summary>
        public override List<ACDCOutput> GetOutPuts()
        {
            return Outputs;
        }

        #endregion //Measurement-Overrides
    }

    #endregion //SensorOK

    #region ACDCMeasurement
    /// <summary>
    /// Measurement tied to a hardware block by BlockID, and the base class for Tacho, DFT, BP,
    /// CREST and PEAKPEAK.
    /// </summary>
    [XmlInclude(typeof(ACDCOutput))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class ACDCMeasurement : Measurement
    {
        #region Konstructors

        /// <summary>
        /// As in Filter, a null or empty block id becomes "-", which validBlockId rejects because
        /// its length is 1.
        /// </summary>
        public ACDCMeasurement(String descriptorName, String blockId):base(descriptorName)
        {
            BlockID = String.IsNullOrEmpty(blockId) ? "-" : blockId;
            Outputs = new List<ACDCOutput>();
        }

        public ACDCMeasurement()
            : this("Undef", "Undef")
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Funcs

        protected bool validBlockId()
        {
            // Checks only that the id exists and is longer than one character. The "Undef" rule is
            // added in IsConfigureable, so subclasses calling this alone would accept "Undef".
            return !String.IsNullOrEmpty(BlockID) && BlockID.Length > 1;
        }

        #endregion //Funcs

        #region Properties

        [XmlAttribute()]
        public String BlockID { get; set;}

        public List<ACDCOutput> Outputs { get; set;}

        #endregion //Properties

        #region Measurement overrides

        public override bool IsConfigureable()
        {
            // Subclasses read this during their own construction, after the base constructor has
            // set BlockID. For example, "Undef" gives false and "B3" gives true.
            return validBlockId() && BlockID != "Undef";
        }

        public override string ToString()
        {
            // Detailed form shows the descriptor and the block id; the short form shows the
            // descriptor only.
            return DDAUSetup.DetailedText ? String.Format("[{0} ({1})]", DescriptorName, BlockID) : String.Format("{0}", DescriptorName);
        }

        public override List<ACDCOutput> GetOutPuts()
        {
            return Outputs;
        }
        #endregion //Measurement overrides
    }
    #endregion //ACDCMeasurement

    #region Tacho

    /// <summary>
    /// Speed reference measurement. It adds a MaxSpeed value and keeps the inherited BlockID-based
    /// IsConfigureable.
    /// </summary>
    [XmlInclude(typeof(ACDCOutput))]
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class Tacho : ACDCMeasurement
    {
        #region Konstructors

        /// <summary>
        /// MaxSpeed is created as editable but tagged Documentation rather than Config.
        /// </summary>
        public Tacho(String descriptorName, String blockId, float maxSpeed) 
            : base(descriptorName, blockId)
        {
            MaxSpeed = new Field<float>(maxSpeed, true, InfoType.Documentation);
        }

        /// <summary>
        /// Defaults to BlockID "Undef", so a default Tacho is not configurable, with a MaxSpeed of
        /// 100.
        /// </summary>
        public Tacho()
            :this("Undef", "Undef", 100)
        {
            //EMPTY
        }

        #endregion //Konstructors

        #region Object FUncs

        public override string ToString()
        {
            return DDAUSetup.DetailedText ? String.Format("[{0} ({1})] MaxSpeed: {2}Hz", DescriptorName, BlockID, MaxSpeed) : String.Format("{0}", DescriptorName);
        }

        #endregion //Object FUncs
        #region Properties

        [XmlElement()]
        public Field<float> MaxSpeed { get; set; }

        #endregion //Properties
    }

    #endregion Tacho

    #region DFT
    /// <summary>
    /// Spectral measurement referring to a tacho by name, with centre frequency, bandwidth, sample
    /// rate and a fixed-spectra value.
    /// </summary>
    [XmlType(Namespace="urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace="urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class DFT : ACDCMeasurement
    {
        #region Konstructors

        public DFT(String descriptorName, String blockId, string usedTacho, float centerFreq, 
            float bandWidth, int sampleFreq) : this(descriptorName, blockId, usedTacho,centerFreq,bandWidth,sampleFreq,0)
        {
            //EMPTY
        }

        /// <summary>
        /// The editability of the three Config fields is fixed here from IsConfigureable. Setting
        /// BlockID later, including during XML deserialization after the default constructor, does
        /// not change these flags unless the XML supplies its own Editable attributes.
        /// </summary>
        public DFT(String descriptorName, String blockId, string usedTacho, float centerFreq,
            float bandWidth, int sampleFreq, float fixedSpectra)
            : base(descriptorName, blockId)
        {
            UsedTacho = new Field<string>(usedTacho, false, InfoType.Documentation);
            // Virtual call made inside the constructor. It works because BlockID was already set
            // by the base constructor; with BlockID "Undef" these fields are created non-editable.
            CenterFreq = new Field<float>(centerFreq, IsConfigureable(), InfoType.Config);
            BandWidth = new Field<float>(bandWidth, IsConfigureable(), InfoType.Config);
            SampleFreq = new Field<float>(sampleFreq, IsConfigureable(), InfoType.Config);
            // FixedSpectra is always non-editable, whatever the block id.
            FixedSpectra = new Field<float>(fixedSpectra, false, InfoType.Config);
        }

        /// <summary>
        /// Defaults: centre 1, bandwidth 0.03, sample rate 25600 and FixedSpectra 0. BlockID
        /// "Undef" leaves all Config fields non-editable.
        /// </summary>
        public DFT():this("Undef", "Undef", "Undef", 1, 0.03f, 25600,0)
        {
            //EMPTY
        }
        #endregion //Konstructors

        #region Object Funcs

        public override string ToString()
        {
            // The bandwidth is printed multiplied by 200 with a percent sign; the default 0.03
            // prints as about 6. The cast uses Field's implicit conversion, so a null BandWidth
            // throws here.
            return DDAUSetup.DetailedText ? String.Format("[{0} ({1})] UsedTacho: {2} CenterFreq: {3}Hz BandWidth: {4}% SampleFreq: {5}Hz FixedSpectra: {6}", 
                DescriptorName, BlockID, UsedTacho, CenterFreq, ((float)BandWidth)*200, SampleFreq, FixedSpectra) 
                : String.Format("[DFT] {0}", DescriptorName);
        }

        #endregion //Object Funcs

        #region Properties
        
        [XmlElement()]
        public Field<string> UsedTacho { get; set; }

        [XmlElement()]
        public Field<float> CenterFreq{ get; set; }

        [XmlElement]
        public Field<float> BandWidth{ get; set; }

        [XmlElement()]
        public Field<float> SampleFreq{ get; set; }

        [XmlElement()]
        public Field<float> FixedSpectra { get; set;}


        #endregion //Properties
    }
    #endregion DFT

    #region BP
    /// <summary>
    /// Measurement that adds a FilterIndex to the BlockID check and carries one MeasureTime
    /// setting.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class BP : ACDCMeasurement
    {
        #region Konstructors

        public BP(String descriptorName, String blockId, int filterIndex,
            float measureTime) : base(descriptorName, blockId)
        {
            // Must stay before the MeasureTime line. IsConfigureable reads FilterIndex, and before
            // this assignment it still holds 0, which would pass the FilterIndex >= 0 check even
            // for index -1.
            FilterIndex = filterIndex;
            // Editable only when the block id is valid and the filter index is not negative. For
            // example, ("X", "B1", 2, 1) gives an editable MeasureTime, while index -1 gives a
            // fixed one.
            MeasureTime = new Field<float>(measureTime, IsConfigureable(), InfoType.Config);
        }

        /// <summary>
        /// Index -1 with BlockID "Undef" makes MeasureTime non-editable.
        /// </summary>
        public BP():this("Undef", "Undef", -1, 1)
        {
            //EMPTY
        }
        #endregion //Konstructors

        #region Measurement-Overrides

        public override bool IsConfigureable()
        {
            // Both conditions are needed: a valid block id other than "Undef", and FilterIndex 0
            // or above.
            return base.IsConfigureable() && FilterIndex >= 0;
        }

        #endregion //Measurement-Overrides

        #region Object Funcs

        public override string ToString()
        {
            return DDAUSetup.DetailedText
                       ? String.Format("[{0} ({1}/{2})] MeasureTime: {3}", DescriptorName, BlockID, FilterIndex,
                                       MeasureTime) 
                                       : String.Format("[BP] {0}", DescriptorName);
        }

        #endregion //Object Funcs

        #region Properties
        
        [XmlAttribute()]
        public int FilterIndex { get; set; }

        [XmlElement()]
        public Field<float> MeasureTime { get; set; }

        #endregion //Properties
    }
    #endregion BP

    #region CREST
    /// <summary>
    /// Like BP with an additional RMSLimit. Both Config fields take their editability from
    /// IsConfigureable at construction.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class CREST : ACDCMeasurement
    {
        #region Konstructors

        public CREST(String descriptorName, String blockId, int filterIndex,
            float measureTime, float rmsLimit) : base(descriptorName, blockId)
        {
            // Assigned before the two IsConfigureable calls below, for the same reason as in BP.
            FilterIndex = filterIndex;
            MeasureTime = new Field<float>(measureTime, IsConfigureable(), InfoType.Config);
            RMSLimit = new Field<float>(rmsLimit, IsConfigureable(), InfoType.Config);
        }

        /// <summary>
        /// Defaults: index -1, measure time 1 and RMS limit 1, so neither field is editable.
        /// </summary>
        public CREST():this("Undef", "Undef", -1, 1,1)
        {
            //EMPTY
        }
        #endregion //Konstructors

        #region Measurement-Overrides

        public override bool IsConfigureable()
        {
            return base.IsConfigureable() && FilterIndex >= 0;
        }

        #endregion //Measurement-Overrides
        #region Object Funcs

        public override string ToString()
        {
            return DDAUSetup.DetailedText
                       ? String.Format("[{0} ({1}/{2})] MeasureTime: {3} RMSLimit: {4}", DescriptorName, BlockID, FilterIndex,
                                       MeasureTime, RMSLimit) 
                                       : String.Format("[Crest] {0}", DescriptorName);
        }

        #endregion //Object Funcs

        #region Properties
        
        [XmlAttribute()]
        public int FilterIndex { get; set; }

        [XmlElement()]
        public Field<float> MeasureTime { get; set; }

        [XmlElement()]
        public Field<float> RMSLimit { get; set; }

        #endregion //Properties
}
    #endregion CREST

    #region PEAKPEAK
    /// <summary>
    /// Like BP: FilterIndex plus MeasureTime, with the same configurability rule.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class PEAKPEAK : ACDCMeasurement
    {
        #region Konstructors

        public PEAKPEAK(String descriptorName, String blockId, int filterIndex,
            float measureTime):base(descriptorName, blockId)
        {
            // Set before IsConfigureable is evaluated for MeasureTime; otherwise the default 0
            // would count as a valid index.
            FilterIndex = filterIndex;
            MeasureTime = new Field<float>(measureTime, IsConfigureable(), InfoType.Config);
        }

        /// <summary>
        /// Index -1 with BlockID "Undef" produces a non-editable MeasureTime.
        /// </summary>
        public PEAKPEAK():this("Undef", "Undef", -1, 1)
        {
            //EMPTY
        }
        #endregion //Konstructors

        #region Measurement-Overrides

        public override bool IsConfigureable()
        {
            return base.IsConfigureable() && FilterIndex >= 0;
        }

        #endregion //Measurement-Overrides

        #region Object Funcs

        public override string ToString()
        {
            return DDAUSetup.DetailedText
                       ? String.Format("[{0} ({1}/{2})] MeasureTime: {3}", DescriptorName, BlockID, FilterIndex,
                                       MeasureTime) 
                                       : String.Format("[PeakPeak] {0}", DescriptorName);
        }

        #endregion //Object Funcs

        #region Properties
        
        [XmlAttribute()]
        public int FilterIndex { get; set; }

        [XmlElement()]
        public Field<float> MeasureTime { get; set; }

        #endregion //Properties
    }
    #endregion PEAKPEAK

    #region DisableInBitVector

    /// <summary>
    /// One flag for a numbered entry of a bit vector, written as an element holding true or false
    /// with BlockID and Number attributes.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public class DisableInBitVector
    {
        #region Konstructors

        public DisableInBitVector():this(false,-1)
        {
            //EMPTY
        }

        public DisableInBitVector(bool enabled, int number)
        {
            // The constructor always sets "InputOK", but the property stays settable, so XML
            // deserialization overwrites it with whatever the BlockID attribute contains.
            BlockID = "InputOK"; //IMMER InputOK
            Enabled = enabled;
            Number = number;
        }
        #endregion //Konstructors

        #region Properties

        /// <summary>
        /// The boolean is the element text, so BlockID and Number can only be attributes.
        /// </summary>
        [XmlText()]
        public Boolean Enabled { get; set; }

        [XmlAttribute()]
        public String BlockID { get; set; }
        // ReSharper disable InconsistentNaming
        [XmlAttribute()]
        public int Number { get; set;}
        // ReSharper restore InconsistentNaming

        #endregion //Properties
    }
    #endregion DisableInBitVector

    #region Channel
    /// <summary>
    /// Base of input channels, holding an editable Name and a fixed TransducerType. Subclasses
    /// report the outputs of their measurements.
    /// </summary>
    [XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    [Serializable()]
    public abstract class Channel
    {
        #region Virtual Channel Funcs

        /// <summary>
        /// Name is created editable and TransducerType non-editable, and both are tagged
        /// Documentation.
        /// </summary>
        protected Channel(String name, String transducerType)
        {
            Name = new Field<string>(name, true, InfoType.Documentation);
            TransducerType = new Field<string>(transducerType, false, InfoType.Documentation);
        }

        protected Channel()
            :this("Undef", "Undef")
        {
            //EMPTY
        }
        /// <summary>
        /// Each concrete channel decides how its measurement outputs are collected into the
        /// returned list.
        /// </summary>
        public abstract List<ACDCOutput> GetMeasurementOutputs();

        #endregion //Virtual Channel Funcs

        #region Properties

        [XmlElement]
        public Field<string> Name { get; set; }

        [XmlElement]
        public Field<string> TransducerType { get; set; }

        #endregion //Properties
    }
    #endregion Channel
}
