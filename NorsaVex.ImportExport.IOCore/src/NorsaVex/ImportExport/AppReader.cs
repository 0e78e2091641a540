#region

using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Xml;

#endregion

namespace NorsaVex.ImportExport
{
    /// <summary>
    /// Section type for the IMEXModules section: keeps the section's XML for GetConfiguredPlugins,
    /// which Mono's configuration does not keep for other section types.
    /// </summary>
    public class RawXmlSection : ConfigurationSection
    {
        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            SectionInformation.SetRawXml(reader.ReadOuterXml());
        }
    }


    /// <summary>
    /// Reads the application configuration.
    /// </summary>
    public class Appreader
    {
        /// <summary>
        /// Gets Configfile
        /// </summary>
        /// <returns>
        /// The configfile.
        /// </returns>
        private static Configuration GetConfigfile()
        {
            // Only the mapped branch below uses this map; the other branch opens the host's own
            // exe configuration.
            var configMap = new ExeConfigurationFileMap();
            var currentProcessFriendlyName = AppDomain.CurrentDomain.FriendlyName;
            // The file name joins correctly with or without a trailing separator. For example,
            // "C:\App" and "C:\App\" both give "C:\App\ImportExport.dll.config".
            string basepath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            // The chained assignment also writes this path into the AppDomain setup information.
            configMap.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile = System.IO.Path.Combine(basepath, "ImportExport.dll.config");

            // Only a domain whose friendly name is exactly "GenericTemplate.xltx" reads
            // ImportExport.dll.config. Every other host reads its own exe configuration.
            if (currentProcessFriendlyName == "GenericTemplate.xltx") return ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
            
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Reads AppSettings
        /// </summary>
        /// <returns>
        /// The application settings.
        /// </returns>
        public static KeyValueConfigurationCollection ReadAppSettings()
        {
            // Any failure, including a missing appSettings section, is written to debug output and
            // returns null. Callers must check for null.
            try
            {
                Configuration config = GetConfigfile();
                var section = (AppSettingsSection)config.GetSection("appSettings");
                return section.Settings;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets ApplicationValue
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The application value.
        /// </returns>
        public static string GetApplicationValue(string key)
        {
            try
            {
                Configuration config = GetConfigfile();
                var section = (AppSettingsSection)config.GetSection("appSettings");
                var infoSettings = section.Settings;
                // A missing key makes the indexer return null, so .Value throws. The catch then
                // returns string.Empty, which looks the same as a key with an empty value.
                return infoSettings[key].Value;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets ConfiguredPlugins
        /// </summary>
        /// <returns>
        /// The configured plugins.
        /// </returns>
        public static NameValueCollection GetConfiguredPlugins()
        {
            // There is no catch here, so configuration and XML errors reach the caller.
            Configuration config = GetConfigfile();
            ConfigurationSectionGroup group = config.GetSectionGroup("PluginLoader");
            ConfigurationSection section = null;
            var coll = new NameValueCollection();
            // Without a PluginLoader group or an IMEXModules section, an empty collection is
            // returned.
            if (group != null) section = group.Sections["IMEXModules"];
            var docXml = new XmlDocument();
            if (section != null && section.SectionInformation.GetRawXml() != null)
            {
                docXml.LoadXml(section.SectionInformation.GetRawXml());
                if (docXml.DocumentElement != null)
                {
                    // Element children of the section's root are read, and each must carry both
                    // "key" and "value" attributes. NameValueCollection.Add joins values for a
                    // repeated key, so key "A" with values "x" and "y" gives "x,y".
                    foreach (XmlNode xmlNode in docXml.ChildNodes[0])
                    if (xmlNode is XmlElement)
                    if (xmlNode.Attributes != null) coll.Add(xmlNode.Attributes["key"].Value, xmlNode.Attributes["value"].Value);
                }
            }

            return coll;
        }
    }
}
