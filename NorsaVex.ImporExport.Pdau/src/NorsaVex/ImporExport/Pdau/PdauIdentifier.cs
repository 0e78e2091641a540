using System;
using System.Runtime.Serialization;
using NorsaVex.ImportExport.IOCore;

namespace NorsaVex.ImporExport.Pdau
{
    /// <summary>
    /// Identifier of a VDAU tag's cells; Tag points back at the tag that owns it.
    /// </summary>
    [Serializable]
    public class PdauIdentifier : Identifier
    {
        [ReflectIgnore]
        public PdauTag Tag;

        public PdauIdentifier()
        {
        }

        public PdauIdentifier(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Tag = info.GetValue("Tag", typeof(PdauTag)) as PdauTag;
        }

        /// <summary>
        /// A condition enum is built at run time in a dynamic assembly that no later load can
        /// resolve, so such a type is stored as null; the client builds the enum again after
        /// loading (PdauClient.DoConditions).
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Type type = IdType;
            if (type != null && type.Assembly.IsDynamic) IdType = null;
            base.GetObjectData(info, context);
            IdType = type;
            info.AddValue("Tag", Tag);
        }
    }
}
