/*
 * Resolves where setup templates live: a VDAU-6000Tool folder under the shared documents folder
 * when it exists, otherwise ObjConfigDir beside the application, with MonitoringTemplates below
 * whichever folder was chosen.
 */
using System;
using System.IO;
namespace NorsaVex.ImporExport.Pdau
{
    public sealed class ResourcePaths
    {
        private const string VdauFilesFolderName = "VDAU-6000Tool";
        private readonly string baseDirectory;

        public ResourcePaths()
        {
            baseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                         VdauFilesFolderName);
            if (!Directory.Exists(baseDirectory))
            {
                baseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObjConfigDir");
            }
            
        }

        public string MonitoringTemplateDirectory
        {
            get { return Path.Combine(baseDirectory, "MonitoringTemplates"); }
        }

    }
}
