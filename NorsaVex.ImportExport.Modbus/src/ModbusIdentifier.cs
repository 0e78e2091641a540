/*
 * Identifier that carries a reference to its Modbus tag and writes it, with the base identifier
 * data, into the serialization stream under the key "Tag".
 */
using System;
using NorsaVex.ImportExport.IOCore;
using System.Runtime.Serialization;

namespace NorsaVex.ImportExport.Modbus
{
    [Serializable]
    public class ModbusIdentifier : Identifier
    {
        [ReflectIgnore]
        public ModbusMeasurementTag Tag;

        public ModbusIdentifier()
        {

        }

        public ModbusIdentifier(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The as-cast leaves Tag null if the stored object is not a ModbusMeasurementTag.
            Tag = info.GetValue("Tag", typeof(ModbusMeasurementTag)) as ModbusMeasurementTag;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Tag", Tag);
        }

    }
}
