using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.IOCore
{
    /// <summary>
    /// Implementing classes handle the phyiscal connection to Iridium or DBs
    /// </summary>
    public interface IImportService
    {
        /// <summary>
        /// Copy IMporter object. Use only for settings purposes so that "Current" Values are not copied !!
        /// </summary>
        ImportClient GetClentObject();

        /// <summary>
        /// generates a new instance for the object returned by GetClenObject. Used to show what the config item would look like after addin it. Can be undone by Copy()
        /// </summary>
        /// <returns>new default object instance</returns>
        ImportClient CreateNewInstance();

        /// <summary>
        /// copies the object back to the live system. So, CreateNewInstance + Copy is usually used to addObject
        /// </summary>
        /// <param name="client">object to copy back to the live system</param>
        /// <returns>copy of object without "Current" Values, can be used as Baeline indicator</returns>
        ImportClient Copy(ImportClient client);

        /// <summary>
        /// copies client.Filter to the corresponding object in the running system
        /// </summary>
        /// <param name="node">Hierarchie to retrieve filter settings for</param>
        void CopyFilter(ImportNode node);

        /// <summary>
        /// returns an importClient with IsDirty == true for those elements whose importfilter changed.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        ImportClient GetFilterSettings(ImportNode node);

        /// <summary>
        /// get status client hierachie representing the running systemin a tree structure
        /// </summary>
        /// <param name="client">root element whose children should be inspected for most recent status</param>
        /// <returns>ImportClient that is a copy of the original running system in the clinet object</returns>
        ImportNode GetClientHierachi(ImportClient client);

        /// <summary>
        /// test validity of a hierarchie that has already been added to the sytem using Copy
        /// </summary>
        /// <returns>List string of error messages, empty if no problems have been detected</returns>
        List<string> Validate(List<ImportClient> importers);

        /// <summary>
        /// initializes the importer with the given import/export definition
        /// </summary>
        /// <returns>true if initialization succeeded</returns>
        bool Initialize(ImportExportDefinition io, bool startServer);

        /// <summary>
        /// Types that the GUI needs to serialize or de-serialize. see FileImportADI for details
        /// </summary>
        /// <returns></returns>
        Type[] GetImplementationTypes();

        /// <summary>
        /// menu strings and actions that a derived class wants to add for the given node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        System.Collections.Generic.List<MenuItem> ContextMenu(ImportNode node);

        /// <summary>
        /// Read Call sefore removing client from hierarchie
        /// </summary>
        /// <param name="client"></param>
        void Cleanup(ImportClient client);

        /// <summary>
        /// returns new copy of ImportNode if the rename of the client was successful. Otherwise return null
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        ImportNode OnClientRename(ImportClient client, string newname);

        /// <summary>
        /// starts communication
        /// </summary>
        void Start();

        /// <summary>
        /// stops communiacation
        /// </summary>
        void Stop();

        /// <summary>
        /// Invoked when a data package delegate arives from <see cref="IImportService"/>. This may be iridium, sql, or file data.
        /// </summary>
        event DataHandler DataChangedCallback;

        /// <summary>
        /// importer asks to change alarm state, e.g. Input = no Alarm -> Relais = conacted
        /// </summary>
        event AlarmStateHandler AlarmStateChangedCallback;

        /// <summary>
        /// client input change Callback
        /// </summary>
        event ConnectEventHandler ConnectionChanged;

        /// <summary>
        /// new object status info from importer
        /// </summary>
        event DatoObjectHandler ObjectChangedCallback;


        /// <summary>
        /// indicates whether the importer has been initialised
        /// </summary>
        /// <returns></returns>
        bool IsInitialised();

        /// <summary>
        /// indicates whether the importer is running
        /// </summary>
        /// <returns></returns>
        bool IsRunning();


    }


}
