/*
 * Root object of the XML setup: it carries identifying and documentation fields plus a list of
 * channels, and it answers queries across all channels. Output queries delegate to each channel's
 * own GetMeasurementOutputs. The measurement, channel-number and block-id lookups consider only
 * ACDCChannel entries. The static DetailedText flag is shared by the whole process and also
 * controls how the channel classes format themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVOTRO.XDAU.XMLSetup
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ACDCChannel))]
    [System.Xml.Serialization.XmlInclude(typeof(ComputedChannel))]
    [System.Xml.Serialization.XmlInclude(typeof(TachoChannel))]
    [System.Xml.Serialization.XmlType(Namespace = "urn:LORVOTRO.XDAU.XMLSetup")]
    [System.Xml.Serialization.XmlRoot(Namespace = "urn:LORVOTRO.XDAU.XMLSetup", IsNullable = true)]
    public class DDAUSetup
    {
        /// <summary>
        /// Process-wide switch read by the ToString methods of the setup and channel classes;
        /// changing it affects every instance at once.
        /// </summary>
        public static bool DetailedText = false;

        /// <summary>
        /// SchemaVersion is always 1 on an object built here. ModifyDate goes through
        /// SetModifyDate, so the date is packed into an int the same way as on later changes.
        /// </summary>
        public DDAUSetup(int masterObjectModelId, string objectModelName, int objectModelId, DateTime modifyDate, string targetType, string userComment) :
            base()
        {
        	MasterObjectModelID = new Field<int>(masterObjectModelId, false, InfoType.Documentation);
            ObjectModelName = new Field<string>(objectModelName, true, InfoType.Documentation);
            ObjectModelID = new Field<int>(objectModelId, true, InfoType.Config);
			SetModifyDate(modifyDate);
            UserComment = new Field<string>(userComment, true, InfoType.Documentation);
        	SchemaVersion = new Field<int>(1, false, InfoType.Documentation);
        	TargetType = new Field<string>(targetType, false, InfoType.Documentation);
            Channels = new List<Channel>();
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; DateTime.MinValue gives a ModifyDate
        /// of 0.
        /// </summary>
        public DDAUSetup()
            : this(-1, string.Empty, -1, DateTime.MinValue, "DDAU", "-")
        {
        }

        public override string ToString()
        {
            if (DetailedText)
            {
                return string.Format("[{0}] ObjectModelName: {1} ModifyDate: {2}", ObjectModelID, ObjectModelName, ModifyDate);
            }
            
            return string.Format("[{0}] ModifyDate: {1}", ObjectModelID, ModifyDate);
        }

        /// <summary>
        /// The outputs are collected into a list on this call, but OrderBy sorts them each time the
        /// result is enumerated. OrderBy is stable, so outputs with equal Index keep channel order.
        /// </summary>
        public IEnumerable<ACDCOutput> GetMeasurementOutputs()
        {
            List<ACDCOutput> outputs = new List<ACDCOutput>();
            foreach (Channel channel in Channels)
            {
                outputs.AddRange(channel.GetMeasurementOutputs());
            }
            return outputs.OrderBy(a => a.Index);
        }

        /// <summary>
        /// Channels are asked in order and enumeration stops at the first non-null answer, so later
        /// channels are not searched. Returns null when no ACDCChannel holds the BlockID.
        /// </summary>
        public ACDCMeasurement GetMeasurement(string blockId)
        {
            var meas = from ch in Channels.OfType<ACDCChannel>()
                       select ch.GetMeasurement(blockId);

            return meas.FirstOrDefault(m => m != null);
        }

        /// <summary>
        /// Only ACDCChannel entries are matched, so a TachoChannel with the same number is never
        /// returned; with duplicate numbers the first one in Channels wins.
        /// </summary>
        public ACDCChannel GetChannel(int channelNumber)
        {
            var channel = from ch in Channels.OfType<ACDCChannel>()
                          where ch.Number.Equals(channelNumber)
                          select ch;

            return channel.FirstOrDefault();
        }

        public IEnumerable<ACDCMeasurement> GetACDCMeasurements()
        {
            List<ACDCMeasurement> measurements = new List<ACDCMeasurement>();
            
            var channels = from ch in Channels.OfType<ACDCChannel>()
                           select ch;

            foreach (ACDCChannel channel in channels)
            {
                measurements.AddRange(channel.GetACDCMeasurements());
            }

            return measurements;
        }


        /// <summary>
        /// The projection runs lazily over a list built on this call; a BlockID appears several
        /// times if several measurements share it.
        /// </summary>
        public IEnumerable<string> GetBlockIds()
        {

            IEnumerable<ACDCMeasurement> measurements = GetACDCMeasurements();

            return from m in measurements select m.BlockID;

        }

        /// <summary>
        /// Packs the two-digit year, month and day into one int, so a two-digit year below 10 loses
        /// its leading zero in the stored number. DateTime.MinValue stands for no date and stores
        /// 0.
        /// </summary>
        public void SetModifyDate(DateTime modifyDate)
        {
            string dateValue = modifyDate != DateTime.MinValue ? string.Format("{0:yyMMdd}", modifyDate) : "0";
            // An existing Field is updated in place, so anything that holds this ModifyDate object
            // sees the new value; the constructor's call is the one that creates it.
            if (ModifyDate != null)
            {
                ModifyDate.Value = Convert.ToInt32(dateValue);
            }
            else
            {
                ModifyDate = new Field<int>(Convert.ToInt32(dateValue), false, InfoType.Documentation);
            }
        }

        [System.Xml.Serialization.XmlElement]
        public Field<int> MasterObjectModelID { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<string> ObjectModelName { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<int> ObjectModelID { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<int> SchemaVersion { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<int> ModifyDate { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<string> UserComment { get; set; }

        [System.Xml.Serialization.XmlElement]
        public Field<string> TargetType { get; set; }

        public List<Channel> Channels { get; set; }

    }
}
