namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// Contract for clients that build an Identifier from a property's reflection data, so
    /// identifiers follow the property definitions.
    /// </summary>
    public interface IIoClient
    {
        /// <summary>
        /// Creates a new VI_IO_Identifier based on the reflection information passed in the property Info.
        /// </summary>
        /// <param name="propertyInfo">Reflection information</param>
        /// <returns></returns>
        Identifier CreateIdentifier(System.Reflection.PropertyInfo propertyInfo);
    }
}
