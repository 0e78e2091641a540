using System;

namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// Serializable so values survive binary serialization; Yes is 0 and No is 1.
    /// </summary>
    [Serializable()]
    public enum YesNoType
    {
        Yes,
        No
    }


    /// <summary>
    /// Allows to qualify the propreties of an object, e.g. property is Read-Only or of complex type.
    /// </summary>
    [Serializable()]
    public enum Qualifier
    {
        /// <summary>
        /// normal or default
        /// </summary>
        Normal,

        /// <summary>
        /// for passing only as condition e.g. limits can only be viewed but not written
        /// do not set an Identifier for this property when reading from or writing to 
        /// the control or config DB.
        /// </summary>
        Readonly,        // DO NOT CHANGE oder of Enum typess. Order is intended for binary serialization

        /// <summary>
        /// do not display at all e.g. used to store unique IDs in otherwise user visible properties tables
        /// </summary>
        Hidden,			// DO NOT CHANGE oder of Enum typess. Order is intended for binary serialization

        /// <summary>
        /// Header sits between Hidden and RuntimeEnum, so moving or removing it shifts the stored
        /// values of later members.
        /// </summary>
        Header,

        /// <summary>
        /// e.g. run-time enumeration that once set cannot be changed without loss of information.
        /// </summary>
        RuntimeEnum, // DO NOT CHANGE oder of Enum typess. Order is intended for binary serialization

        /// <summary>
        /// Adding new members only at the end keeps existing serialized values valid; inserting
        /// earlier breaks stored data.
        /// </summary>
        Command,     // DO NOT CHANGE oder of Enum typess. Order is intended for binary serialization

        /// <summary>
        /// partial configuration item. Like Dataobject tables the identifiers for PDOs has to be added to row. For the moment just point the identifier at the assiciated PDQ.Identifer
        /// </summary>
        PassThrough
    }
}
