/*
 * Holds one saved configuration: a version string, a validated flag, one exporter and a list of
 * importers. Serialization is custom, so the constructor can read a stream in which the exporter
 * or the importers fail to deserialize: it logs the problem and leaves that member null instead of
 * failing the whole load. Equality looks only at the exporter and the importers, not at VersionId
 * or Validated.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;
using System.Text;

namespace NorsaVex.ImportExport.IOCore
{
    [Serializable]
    public class ImportExportDefinition : ISerializable
    {
        #region Logging
        private static readonly ILog log = LogManager.GetLogger("ImportExportDefinition");
        #endregion

        #region fields
        public string VersionId;
        public bool Validated;
        public ExportClient Exporter;
        public List<ImportClient> Importers;
        #endregion

        #region constructors
        public ImportExportDefinition(){}

        public ImportExportDefinition(SerializationInfo info, StreamingContext context)
        {
            // GetString throws when the entry is absent, so a stream without VersionId still fails
            // the whole load.
            VersionId = info.GetString("VersionId");

            try
            {
                Exporter = (ExportClient)info.GetValue("Exporter", typeof(ExportClient));
            }
            catch (Exception)
            {
                log.Error("Incompatible Exporter in configuration");
            }

            try
            {
                Importers = (List<ImportClient>)info.GetValue("Importers", typeof(List<ImportClient>));
            }
            catch (Exception)
            {
                log.Error("One or more incompatible Importer(s) in configuration");
            }
            try
            {
                Validated = info.GetBoolean("Validated");
            }
            catch (Exception)
            {
                // A stream with no Validated entry, or one that cannot be read as a bool, is
                // treated as validated.
                Validated = true;
            }
        
        }
        #endregion

        #region methods
        public override bool  Equals(object obj)
        {
            if (obj is ImportExportDefinition)
            {
                ImportExportDefinition ied = obj as ImportExportDefinition;

                // The definitions are unequal when exactly one side has an exporter.
                if (Exporter != null && ied.Exporter == null || Exporter == null && ied.Exporter != null)
                    return false;
                else if (Exporter != null && ied.Exporter != null)
                {
                    if (!Exporter.Equals(ied.Exporter))
                        return false;
                }

                // Both importer lists being null counts as equal, because the exporters have
                // already matched at this point.
                if (Importers == null && ied.Importers == null)
                    return true;

                if (Importers != null && ied.Importers == null || Importers == null && ied.Importers != null)
                    return false;


                if (Importers != null && ied.Importers != null)
                {
                    if (Importers.Count != ied.Importers.Count)
                        return false;

                    // Each importer here must find some equal importer in the other list. Matches
                    // are not used up, so with equal counts [A, A] and [A, B] compare equal.
                    foreach (ImportClient client in Importers)
                        if (!IdenticalImporterInList(client, ied.Importers))
                            return false;
                }

                return true;

            }
            else
                return false;
        }

        private static bool IdenticalImporterInList(ImportClient client, IEnumerable<ImportClient> otherImporters)
        {
            foreach (ImportClient ic in otherImporters)
                if (client.Equals(ic))
                    return true;
            return false;
        }

        public override int GetHashCode()
        {
            // Uses only the importer count, which equal definitions always share (0 when both
            // lists are null), so it stays consistent with Equals.
            return Importers != null ? Importers.Count : 0;
        }

        /// <summary>
        /// Writes the same four entry names that the deserializing constructor reads; renaming any
        /// of them stops files written under the old names from loading.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("VersionId", VersionId);
            info.AddValue("Exporter", Exporter);
            info.AddValue("Importers", Importers);
            info.AddValue("Validated", Validated);
        }
        #endregion
    }
}
