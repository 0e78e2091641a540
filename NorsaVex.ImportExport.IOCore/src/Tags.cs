/*
 * Defines the tag model passed between import clients and export. An Identifier describes one
 * named, typed value with a Qualifier, an optional callback, a passthrough flag and a format
 * string. InputTag and OutputTag each hold an array of identifiers, and a MeasurementTag pairs one
 * of each. Each type serializes through ISerializable with named keys, and ClientCommand calls the
 * Identifier constructor and GetObjectData before handling its own keys. Identifier equality
 * compares type, name and value, and InputTag equality compares its identifiers in order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;

namespace NorsaVex.ImportExport.IOCore
{
    [Serializable]
    public class ClientCommand : Identifier
    {
        public string CommandText;
        public string ToolTip;
        public ClientCommand() 
        {
        }

        /// <summary>
        /// The base constructor reads the Identifier keys first. CommandText and ToolTip must be
        /// present, or GetString throws.
        /// </summary>
        public ClientCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            CommandText = info.GetString("CommandText");
            ToolTip = info.GetString("ToolTip");

        }

        /// <summary>
        /// Lists and combo boxes show the command text; this is null when it is unset.
        /// </summary>
        public override string ToString()
        {
            return CommandText;
        }
      
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("CommandText", CommandText);
            info.AddValue("ToolTip", ToolTip);

        }
    }

    [Serializable]
    public class Identifier : ISerializable, ICloneable
    {
        public Qualifier IdQualifier;
        public Type IdType;
        public string IdName;
        public string IdValue;

        /// <summary>
        /// Callbacks receive the value, the owning client, the tag, this identifier and a window
        /// handle, and return an Identifier.
        /// </summary>
        public delegate Identifier IdCallback(object value, ImportClient client, MeasurementTag tag, Identifier id, int winHnd);
        public IdCallback CallBack;

        public bool Passthrough;
        public string FormatString;

        public Identifier() { }

        /// <summary>
        /// The base version ignores typeName and returns IdType; overrides can resolve a type from
        /// the name.
        /// </summary>
        public virtual Type GetRuntimeEnum(string typeName)
        {
            return IdType;
        }

        public override bool Equals(object obj)
        {
            Identifier other = obj as Identifier;

            if (other != null)
            {
                // Equality ignores IdQualifier, Passthrough, CallBack and FormatString. Two
                // identifiers named "Speed" of type double with value "Undefined" are equal even
                // if one is Header and the other Normal.
                return (IdType == other.IdType && IdName == other.IdName && IdValue == other.IdValue);
            }

            else
                return false;
        }

        public override int GetHashCode()
        {
            // Hashes only IdName, which Equals also compares, so equal identifiers share a hash;
            // identifiers that differ only in type or value collide.
            return IdName != null ? IdName.GetHashCode() : 0;
        }

        public object Clone()
        {
            // Shallow copy: the IdType and CallBack references are shared, and the strings are
            // immutable.
            return MemberwiseClone();
        }


        #region ISerializable Members
        public Identifier(SerializationInfo info, StreamingContext context)
        {
            IdQualifier = (Qualifier)info.GetValue("IdQualifier", typeof(Qualifier));
            IdType = (Type)info.GetValue("IdType", typeof(Type));
            IdName = info.GetString("IdName");
            IdValue = info.GetString("IdValue");
            // The last three keys are read inside try blocks so a stream lacking them still loads,
            // falling back to false and null.
            try
            {
                Passthrough = info.GetBoolean("Passthrough");
            }
            catch
            {
                Passthrough = false;
            }
            try
            {
                CallBack = (IdCallback)info.GetValue("CallBack", typeof(IdCallback));
            }
            catch
            {
                CallBack = null;
            }
            try
            {
                FormatString = info.GetString("FormatString");
            }
            catch
            {
                FormatString = null;
            }
           
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IdQualifier", IdQualifier);
            info.AddValue("IdType", IdType);
            info.AddValue("IdName", IdName);
            info.AddValue("IdValue", IdValue);
            info.AddValue("Passthrough", Passthrough);
            // Serializing a delegate writes its target object too, so any callback target must
            // itself be serializable.
            info.AddValue("CallBack", CallBack);
            info.AddValue("FormatString", FormatString);
        }

        #endregion

    }


    /// <summary>
    /// This class encapsulates identifiers for input information
    /// </summary>
    [Serializable]
    public class InputTag : ICloneable, ISerializable
    {
        public Identifier[] Identifiers;

        public InputTag() { }

        protected InputTag(SerializationInfo info, StreamingContext context)
        {
            Identifiers = (Identifier[])info.GetValue("Identifiers", typeof(Identifier[]));
        }

        public override bool Equals(object obj)
        {
            bool equals = true;

            // With both arrays present, tags are equal when the lengths match and identifiers
            // match pairwise in the same order; a tag with an array differs from one without.
            InputTag iotag = obj as InputTag;
            if (iotag != null)
            {
                if (Identifiers != null && iotag.Identifiers != null)
                {
                    if (Identifiers.Length == iotag.Identifiers.Length)
                    {
                        for (int i = 0; i < Identifiers.Length; i++)
                        {
                            // Uses Identifier.Equals on this side's element, so a null element in
                            // this array throws NullReferenceException.
                            if (!Identifiers[i].Equals(iotag.Identifiers[i]))
                            {
                                equals = false;
                                break;
                            }
                        }
                    }
                    else
                        equals = false;
                }
                else if (Identifiers != null || iotag.Identifiers != null)
                    equals = false;
            }
            else
                equals = false;

            return equals;
        }

        /// <summary>
        /// Folds the identifier hashes in order with multiplier 31, matching the order sensitivity
        /// of Equals. Name hashes 1 then 2 give 1*31+2 = 33; reversed they give 2*31+1 = 63.
        /// Overflow wraps in C#'s default unchecked context. A null array hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (Identifiers != null)
                foreach (Identifier id in Identifiers)
                    hash = hash * 31 + id.GetHashCode();
            return hash;
        }

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Identifiers", Identifiers);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The result is an Identifier[] of shallow clones of each identifier, not an InputTag, so
        /// callers cast to the array type.
        /// </summary>
        public object Clone()
        {
            List<Identifier> objects = new List<Identifier>();
            foreach (Identifier id in Identifiers)
            {
                objects.Add((Identifier)id.Clone());
            }
            return objects.ToArray();
        }

        #endregion
    }

    /// <summary>
    /// This class encapsulates identifiers for output information
    /// </summary>
    [Serializable]
    public class OutputTag : ICloneable, ISerializable
    {
        /// <summary>
        /// OutputTag has no Equals override, so OutputTags compare by reference, unlike InputTag.
        /// </summary>
        public Identifier[] Identifiers;

        public OutputTag() { }

        protected OutputTag(SerializationInfo info, StreamingContext context)
        {
            Identifiers = (Identifier[])info.GetValue("Identifiers", typeof(Identifier[]));
        }

        #region ICloneable Members

        /// <summary>
        /// Same as InputTag.Clone: yields an Identifier[] of per-identifier shallow clones.
        /// </summary>
        public object Clone()
        {
            List<Identifier> objects = new List<Identifier>();
            foreach (Identifier id in Identifiers)
            {
                objects.Add((Identifier)id.Clone());
            }
            return objects.ToArray();
        }
        #endregion

        #region ISerializable Members
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Identifiers", Identifiers);
        }
        #endregion
    }

    /// <summary>
    /// This class encapsulates identifiers for both input and output information, and is the object passed to the export function.
    /// </summary>
    [Serializable]
    public abstract  class MeasurementTag : ICloneable, ISerializable
    {
        public InputTag Input;
        public OutputTag Output;

        public abstract string GetNodeName();

        public abstract bool IsProtected();


        protected MeasurementTag () { }
        /// <summary>
        /// Copies nothing from basetag; a subclass doing copy construction must copy Input and
        /// Output itself.
        /// </summary>
        protected MeasurementTag(MeasurementTag basetag)
        {
        }

        //For serialization
        protected MeasurementTag(SerializationInfo info, StreamingContext context)
        {
            Input = (InputTag)info.GetValue("Input", typeof(InputTag));
            Output = (OutputTag)info.GetValue("Output", typeof(OutputTag));
        }

        /// <summary>
        /// Works like ImportClient.CreateIdentifier but for fields, and also sets FormatString,
        /// which is string.Empty when the field has no GuiFormat attribute.
        /// </summary>
        public virtual Identifier CreateIdentifier(FieldInfo fieldInfo)
        {
            Identifier ident = new Identifier()
            {
                IdName = fieldInfo.Name,
                IdType = fieldInfo.FieldType,
                IdValue = "Undefined"
            };

            if (Attr.HasHeaderAttribute(fieldInfo))
                ident.IdQualifier = Qualifier.Header;
            else if (Attr.HasReadOnlyAttribute(fieldInfo))
                ident.IdQualifier = Qualifier.Readonly;
            else
                ident.IdQualifier = Qualifier.Normal;

            ident.FormatString = Attr.GetFormatFromAttribute(fieldInfo);

            return ident;
        }


        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone shares the Input and Output objects with the original, so changes to
        /// their identifiers show in both.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Subclass overrides must call this to write the Input and Output keys the serialization
        /// constructor reads.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Input", Input);
            info.AddValue("Output", Output);
        }

        #endregion

    }


}
