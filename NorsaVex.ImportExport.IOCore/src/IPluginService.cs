namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// A service published by a plugin; a requester must match both Name and ServiceType to get it.
    /// </summary>
    public interface IPluginService
    {
        /// <summary>
        /// returns a name that can by up as e.g. Controlgroup by other plugins to request
        /// then ServiceType and a handel to iteself so they can access Names only this plugin knows how to pass to PLC etc.
        /// </summary>
        string Name { get;}

        /// <summary>
        /// Human-readable text only; it plays no part in matching a service request.
        /// </summary>
        string Description { get;}

        /// <summary>
        /// returns the underlying type (the .net type) of the instance returned by the service. When requesting a service both the
        /// servicetyep and the name of the strervice have to match.
        /// </summary>
        string ServiceType { get;}
    }
}
