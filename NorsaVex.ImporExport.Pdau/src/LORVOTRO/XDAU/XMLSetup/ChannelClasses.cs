/*
 * Defines the channel types that an XML setup document holds, each written and read by
 * XmlSerializer in the urn:LORVOTRO.XDAU.XMLSetup namespace. ACDCChannel owns lists of
 * measurements and filters and merges their outputs into one list sorted by Index. ComputedChannel
 * holds its outputs directly, and TachoChannel hands out the outputs of its Tacho. The physical
 * channels keep a DisableInBitVector whose Number follows the channel's Number through the Number
 * setter, so that vector must exist before Number is assigned. The static DDAUSetup.DetailedText
 * switch picks between a short and a detailed ToString for all three channel types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVOTRO.XDAU.UI;

namespace LORVOTRO.XDAU.XMLSetup
{
    /// <summary>
    /// The XmlInclude list names the derived types that XmlSerializer must know while handling this
    /// class's members; a runtime type it does not know makes serialization throw
    /// InvalidOperationException.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(FixedFilter))]
    [System.Xml.Serialization.XmlInclude(typeof(TrackingFilter))]
    [System.Xml.Serialization.XmlInclude(typeof(ECU))]
    [System.Xml.Serialization.XmlInclude(typeof(CustomMeasurement))]
    [System.Xml.Serialization.XmlInclude(typeof(SensorOK))]
    [System.Xml.Serialization.XmlInclude(typeof(RV))]
    [System.Xml.Serialization.XmlInclude(typeof(PT100))]
    [System.Xml.Serialization.XmlInclude(typeof(DCMeasurement))]
    [System.Xml.Serialization.XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [System.Xml.Serialization.XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    public class ACDCChannel : Channel, IPhysicalChannel
    {
        /// <summary>
        /// Creates a DisableInBitVector from the channel number for callers that have none; the
        /// Number setter then writes the number into it as well.
        /// </summary>
        public ACDCChannel(string name, string transducerType, int number, float rangeLow, float rangeHigh, string sensitivity) :
            this(name, transducerType, number, rangeLow, rangeHigh, sensitivity, new DisableInBitVector(false, number))
        {
        	
        }

        /// <summary>
        /// The sensitivity is tagged as documentation data and the OK range as configuration data.
        /// Both lists start empty, so the output and lookup methods never meet null lists on a
        /// channel built here.
        /// </summary>
        public ACDCChannel(string name, string transducerType, int number, float rangeLow, float rangeHigh, string sensitivity, DisableInBitVector disableInBitVector) :
            base(name, transducerType)
        {
        	// The vector is stored before Number is set because the Number setter writes through
        	// to DisableInBitVector.Number; swapping these two lines would dereference a null
        	// vector.
        	DisableInBitVector = disableInBitVector;
            Number = number;
			Sensitivity = new Field<string>(sensitivity, false, InfoType.Documentation);
			OKRangeLow = new Field<float>(rangeLow, false, InfoType.Config);
        	OKRangeHigh = new Field<float>(rangeHigh, false, InfoType.Config);
        	Measurements = new List<Measurement>();
            Filters = new List<Filter>();
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; the placeholder name "Undef" and
        /// number -1 remain unless the XML supplies other values.
        /// </summary>
        public ACDCChannel()
            : this("Undef", "Undef", -1, 24, -1, "Undef", new DisableInBitVector())
        {
        }

    	private int _number;
        /// <summary>
        /// With DetailedText on, a channel numbered 3 and named X prints as "[3] X TransducerType:
        /// ..." followed by its sensitivity and OK range; otherwise only the name is printed.
        /// </summary>
        public override string ToString()
        {
            if (DDAUSetup.DetailedText)
                return string.Format("[{0}] {1} TransducerType: {2} Sensitivity: {3} OKLow: {4} OKHigh: {5}", Number,
                                     Name, TransducerType, Sensitivity, OKRangeLow, OKRangeHigh);
            return string.Format("{0}", Name);
        }

        /// <summary>
        /// Gathers outputs from every direct measurement first and then from every filter, and
        /// sorts the combined list by Index. List.Sort is not stable, so outputs with equal Index
        /// come back in no fixed order.
        /// </summary>
        public override List<ACDCOutput> GetMeasurementOutputs()
        {
            List<ACDCOutput> outputs = new List<ACDCOutput>();
            foreach (Measurement measurement in Measurements)
            {
                outputs.AddRange(measurement.GetOutPuts());
            }

            foreach (Filter filter in Filters)
            {
                outputs.AddRange(filter.GetOutputs());
            }

            outputs.Sort((o1, o2) => o1.Index.CompareTo(o2.Index));
            return outputs;
        }

        /// <summary>
        /// Searches the direct measurements first and falls back to the filters' measurements in
        /// list order, so a direct measurement wins over a filter measurement with the same
        /// BlockID. Returns null when nothing matches.
        /// </summary>
        public ACDCMeasurement GetMeasurement(string blockId)
        {
            ACDCMeasurement measurement = Measurements.OfType<ACDCMeasurement>().FirstOrDefault(m => m.BlockID.Equals(blockId));

            if (measurement != null)
            {
                return measurement;
            }
            
            return Filters.SelectMany(filter => filter.Measurements).FirstOrDefault(m => m.BlockID.Equals(blockId));
        }

        /// <summary>
        /// Returns a new list holding the direct ACDCMeasurement entries followed by those of all
        /// filters, so adding to it or removing from it leaves the channel's own lists unchanged.
        /// </summary>
        public IEnumerable<ACDCMeasurement> GetACDCMeasurements()
        {
            List<ACDCMeasurement> measurements = new List<ACDCMeasurement>();
            measurements.AddRange(Measurements.OfType<ACDCMeasurement>().ToList());
            measurements.AddRange(Filters.SelectMany(filter => filter.Measurements).OfType<ACDCMeasurement>().ToList());
            return measurements;
        }

		[System.Xml.Serialization.XmlAttribute]
		public int Number
		{
			get { return _number; }
			// Keeps the bit vector's number in step with the channel. A DisableInBitVector
			// assigned later through its own setter does not get this number until Number is set
			// again.
			set { _number = value; DisableInBitVector.Number = value; }
		}

		[System.Xml.Serialization.XmlElement]
        public DisableInBitVector DisableInBitVector { get; set; }

		[System.Xml.Serialization.XmlElement]
		public Field<string> Sensitivity { get; set; }

		[System.Xml.Serialization.XmlElement]
		public Field<float> OKRangeHigh { get; set; }

		[System.Xml.Serialization.XmlElement]
		public Field<float> OKRangeLow { get; set; }
        
        /// <summary>
        /// Measurements and Filters carry no XmlElement attribute, but as public read/write
        /// properties XmlSerializer still writes them under their property names.
        /// </summary>
        public List<Measurement> Measurements { get; set; }

        public List<Filter> Filters { get; set; }
    }

    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ACDCOutput))]
    [System.Xml.Serialization.XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [System.Xml.Serialization.XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    public class ComputedChannel : Channel
    {
        public ComputedChannel(string name, string transducerType)
            : base(name, transducerType)
        {
            // This type has no measurements or filters; its outputs are held only in this list.
            Outputs = new List<ACDCOutput>();
        }

        public ComputedChannel()
            : this("Undef", "Undef")
        {
        }

        public override string ToString()
        {
            return DDAUSetup.DetailedText
                       ? string.Format("[{0}] {1} TransducerType: {2}", "ComputedChannel", Name, TransducerType)
                       : string.Format("{0}", Name);
        }
        /// <summary>
        /// ToList returns a new list, so a caller that adds to or sorts the result leaves Outputs
        /// unchanged; the output objects themselves are shared.
        /// </summary>
        public override List<ACDCOutput> GetMeasurementOutputs()
        {
            return Outputs.ToList();
        }

        public List<ACDCOutput> Outputs { get; set; }
        
    }

    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(Tacho))]
    [System.Xml.Serialization.XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [System.Xml.Serialization.XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    public class TachoChannel : Channel, IPhysicalChannel
    {
        /// <summary>
        /// Leaves both OK range bounds and both trigger levels as NaN and creates a default
        /// DisableInBitVector, which then receives the channel number through the Number setter.
        /// </summary>
        public TachoChannel(string name, string transducerType, int number) :
            this(name, transducerType, number, float.NaN, float.NaN, float.NaN, float.NaN, new DisableInBitVector())
        {
        }

        public TachoChannel(string name, string transducerType, int number, float rangeLow, float rangeHigh, float triggerLevelLow, float triggerLevelHigh, DisableInBitVector disableInBitVector) :
            base(name, transducerType)
        {
            DisableInBitVector = disableInBitVector;
            Number = number;
            // A NaN trigger level leaves that property null, while a NaN OK range bound is still
            // stored in a Field. The float is widened to double for the NaN test, which does not
            // change the result.
            if(!double.IsNaN(triggerLevelLow))
                TriggerLevelLow = new Field<float>(triggerLevelLow, true, InfoType.Config);
            if (!double.IsNaN(triggerLevelHigh))
            TriggerLevelHigh = new Field<float>(triggerLevelHigh, true, InfoType.Config);
            OKRangeLow = new Field<float>(rangeLow, true, InfoType.Config);
            OKRangeHigh = new Field<float>(rangeHigh, true, InfoType.Config);
        }
 
        public TachoChannel()
            : this("Undef", "Undef", -1)
        {
        }


        private int _number;
        public override string ToString()
        {
            if (DDAUSetup.DetailedText)
                return string.Format("[{0}] {1} TransducerType: {2}", Number, Name, TransducerType);
            return string.Format("{0}", Name);
        }

        /// <summary>
        /// Tacho is set by neither constructor, so it must be assigned or deserialized before this
        /// is called.
        /// </summary>
        public override List<ACDCOutput> GetMeasurementOutputs()
        {
            return Tacho.Outputs;
        }


        [System.Xml.Serialization.XmlAttribute]
        public int Number
        {
            get { return _number; }
            set { _number = value; DisableInBitVector.Number = value; }
        }

        [System.Xml.Serialization.XmlElement]
        public DisableInBitVector DisableInBitVector { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<float> TriggerLevelLow { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<float> TriggerLevelHigh { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<float> OKRangeHigh { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<float> OKRangeLow { get; set; }

        public Tacho Tacho { get; set;}
    }
}
