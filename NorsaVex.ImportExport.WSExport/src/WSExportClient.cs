using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using NorsaVex.ImportExport.IOCore;
using System.Reflection ;
using log4net;
namespace NorsaVex.ImportExport.WSExport
{
    /// <summary>
    /// Parameters for the Webservice
    /// Additional Formating of the compass address....
    /// </summary>
    [Serializable]
    public class WSExportClient : ExportClient
    {
        public WSExportClient()
        {
            this.RequiredExportType = typeof(WSExportMain);
            // Name follows the export type, so it is "WSExportMain".
            this.Name = this.RequiredExportType.Name;
        }
        [GuiDisplay("Webservice port number")]
        public int Port { get; set; }

        [GuiDisplay("Date format")]
        public String DateFormat { get; set; } 
        [GuiDisplay("Time format")]
        public String TimeFormat { get; set; } 

        [GuiDisplay("Discard 'Invalid Values'")]
        public YesNoType IgnoreInvalid { get; set; }

        public List<String> Validate()
        {
            // An empty list means both formats are usable. Each failing format adds one message.
            List<String> result = new List<string>();
           
            try
            {
                // Formatting the current time is the test. A format string that cannot be used
                // throws FormatException here, and its message goes into the result. A null format
                // falls back to the general pattern and passes.
                DateTime.Now.ToString(DateFormat);
            }
            catch (Exception ex)
            {
                  result.Add(String.Format("WSExportClient: Illegal DateFormat {0}!", ex.Message));
            }
            try
            {
                DateTime.Now.ToString(TimeFormat);
            }
            catch (Exception ex)
            {
                result.Add(String.Format("WSExportClient: Illegal TimeFormat {0}!", ex.Message));
            }
            return result;
        }


        //Not in use in this context...
        public string CustomTagFormat()
        {
            return String.Empty;
        }

        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Verify impacted propertie to Client values
        /// Log changes..
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is WSExportClient)
            {
                WSExportClient another = obj as WSExportClient;

                ReflectChanges changes = new ReflectChanges(this, another);
                string[] chgs = null;
                bool bret = changes.HasChanged(out chgs);
                if (chgs != null)
                {
                    foreach (string str in chgs) Log.Debug(str);
                }
                // Equal only when ReflectChanges reports no changed property. Any differences it
                // lists are logged at debug level first.
                return bret == false;
	        }
        
            // Null and any other type are never equal.
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }
}
