using System;
using System.Runtime.Serialization;

namespace NorsaVex.ImportExport.OpcClientModule
{
    /// <summary>
    /// Measurement Value type is currently only used to achieve a more 
    /// consistent inheritance structure for the different types of 
    /// measurements acquired. 
    /// In case additional information about the measurement 
    /// value is required, this structure should be extended with the 
    /// necessary fields.
    /// </summary>
    [Serializable]
    public class MeasurementValue
    {
        /// <summary>
        /// Placeholder for an invalid reading; it is far below any normal measurement.
        /// </summary>
        public static float InvalidValue { get { return -1e37f; } }

    }


    [Serializable]
    public class OPCIdentifier :IOCore.Identifier
    {
        
        /// <summary>
        /// Tag is excluded from reflection but still written and read by the serialization methods
        /// below.
        /// </summary>
        [IOCore.ReflectIgnore]
        public OPCMeasurementTag Tag;
        public OPCIdentifier()
        {
        }
        //
        // The deserialization constructor
        //
        public OPCIdentifier(
            SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
           
            // GetObjectData and this constructor must use the same "Tag" key, or deserialization
            // fails.
            Tag = info.GetValue("Tag", typeof(OPCMeasurementTag)) as OPCMeasurementTag;

        }
        public override void GetObjectData(
            SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Tag", Tag);

        }

    }
}
