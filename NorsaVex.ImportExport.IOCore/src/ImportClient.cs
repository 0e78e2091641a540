/*
 * Abstract base for import clients. It holds a name, the required import type, a hierarchy node,
 * an update rate in seconds and the measurement tags, and GUI attributes decide how each property
 * is shown. Subclasses supply the tag factories, InfoKey and IncludeTagsOnSheet. Serialization
 * writes and reads Name, RequiredImportType, UpdateRate and Tags by key. Hierachi is not written,
 * so it is null after a round trip, and subclass state needs an override of GetObjectData plus a
 * matching constructor. IsKeyOf and Rekey treat keys as "client/item" paths.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace NorsaVex.ImportExport.IOCore
{
    [Serializable]
    public abstract class ImportClient : ISerializable, IIoClient
    {

        [GuiHeader]
        public string Name { get; set; }
        [GuiHidden]
        public Type RequiredImportType { get; set; }
        [GuiHidden]
        public ImportNode Hierachi { get; set; }
        [GuiDisplay("UpdateRate (Sec.)")]
        public int UpdateRate { get; set; }

        public MeasurementTag[] Tags { get; set; }


        public abstract MeasurementTag GetMeasurementObject();

        public abstract MeasurementTag GetMeasurementObject(int index);

        [GuiHidden]
        public abstract string InfoKey { get; }

       


        public abstract YesNoType IncludeTagsOnSheet { get; set; }   

        protected ImportClient() { }

        //For serialization
        protected ImportClient(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the ones GetObjectData writes; GetString or GetValue throws
            // SerializationException for a missing key.
            Name = info.GetString("Name");
            Tags = (MeasurementTag[])info.GetValue("Tags", typeof(MeasurementTag[]));
            RequiredImportType = (Type)info.GetValue("RequiredImportType", typeof(Type));
            UpdateRate = info.GetInt32("UpdateRate");
 
        }

        /// <summary>
        /// Whether the key belongs to the client: its name, or "name/item".
        /// </summary>
        public static bool IsKeyOf(string key, string clientName)
        {
            // Appending "/" to both sides stops matches on a bare prefix. Key "Pump1/Temp" with
            // client "Pump1" tests "Pump1/Temp/" against "Pump1/" and gives true. With client
            // "Pump" it tests against "Pump/" and gives false. A key equal to the name also
            // matches.
            return (key + "/").StartsWith(clientName + "/");
        }

        /// <summary>
        /// A key of the client oldName under newName; any other key as it is.
        /// </summary>
        public static string Rekey(string key, string oldName, string newName)
        {
            // Only the leading client name is swapped. Rekey("Pump1/Temp", "Pump1", "Pump2") gives
            // "Pump2" + "/Temp". "Pump10/Temp" is not a key of "Pump1", so it comes back
            // unchanged.
            return IsKeyOf(key, oldName) ? newName + key.Substring(oldName.Length) : key;
        }

        public virtual void UpdateTags(MeasurementTag[] tags)
        {
            Tags = tags;
        }

        public virtual Identifier CreateIdentifier(PropertyInfo propertyInfo)
        {
            Identifier ident = new Identifier()
            {
                IdName = propertyInfo.Name,
                IdType = propertyInfo.PropertyType,
                IdValue = "Undefined"
            };

            // Header wins over Readonly when a property has both. IdValue starts as the
            // placeholder "Undefined", and FormatString stays null, unlike in the field version in
            // MeasurementTag.
            if(Attr.HasHeaderAttribute(propertyInfo))
                ident.IdQualifier = Qualifier.Header;
            else if(Attr.HasReadOnlyAttribute(propertyInfo))
                ident.IdQualifier = Qualifier.Readonly;
            else
                ident.IdQualifier = Qualifier.Normal;

            return ident;
        }

        #region ISerializable Members
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("RequiredImportType", RequiredImportType);
            info.AddValue("UpdateRate", UpdateRate);
            info.AddValue("Tags", Tags);

        }
        #endregion
    }
}
