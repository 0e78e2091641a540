/*
 * Holds the settings for writing exports to files, checks them, and compares two such settings
 * objects by their values. The constructor ties the client to the FileExporter type and names it
 * after that type. Validate gathers readable error messages instead of throwing. Equals asks
 * ReflectChanges for the differences, logs each one at debug level, and treats the objects as
 * equal only when none are reported.
 */
using System;
using System.Collections.Generic;
using NorsaVex.ImportExport.IOCore;
using log4net;

namespace NorsaVex.ImportExport.FileExport
{
    [Serializable]
    public class FileExportClient : ExportClient
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(FileExportClient));
        
        public FileExportClient()
        {
            RequiredExportType = typeof(FileExporter);
            // Copies the name from the type set just above, so it must run after that assignment.
            Name = RequiredExportType.Name;
		}

		[GuiDisplay("Save Path for Export files")]
		public string SavePath { get; set; }

		[GuiDisplay("Date format")]
		public string DateFormat { get; set;}
		[GuiDisplay("Time format")]
		public string TimeFormat { get; set; }
		public string Separator { get; set; }
		[GuiDisplay("Show invalid value as:")]
		public string Invalid { get; set; }
		[GuiDisplay("Max. number of lines in export file")]
		public int MaxNumberOfLines { get; set; }
		[GuiDisplay("Max number of seconds until a new export file is created")]
		public int TimeInterval { get; set; }

		public List<string> Validate()
		{
			List<string> l = new List<string>();
			// A missing path adds a message but does not stop the format checks below.
			if(string.IsNullOrEmpty(SavePath)) l.Add("FileExportClient: Illegal Savepath !");
			try
			{
				// Formats the current time only to see whether the pattern throws, and the text is
				// discarded. A null or empty pattern falls back to the default format and adds no
				// message.
				DateTime.Now.ToString(DateFormat);
			}
			catch( Exception e )
			{
				l.Add(string.Format("FileExportClient: Illegal DateFormat {0}!", e.Message));
			}
			try
			{
				DateTime.Now.ToString(TimeFormat);
			}
			catch( Exception e )
			{
				l.Add(string.Format("FileExportClient: Illegal TimeFormat {0}!", e.Message));
			}
			// An empty list means every check passed.
			return l;
		}

        public override bool Equals(object obj)
        {
            if (obj is FileExportClient)
            {
                FileExportClient client = obj as FileExportClient;
                ReflectChanges reflectChanges = new ReflectChanges(this, client);
                string[] changes;
                // Equality is the negation of this result. The change list may be null, so it is
                // checked before logging.
                bool hasChanged = reflectChanges.HasChanged(out changes);
                if (changes != null)
                    foreach (string change in changes)
                        Log.Debug(change);

                return !hasChanged;
            }
            // Null and any other type are never equal.
            return false;
        }
        public override int GetHashCode()
        {
            // Built from compared properties, so two objects that are equal here give the same
            // hash code.
            return MaxNumberOfLines ^ TimeInterval;
        }
    }
}
