/*
 * Writes and reads the Compass CSV export files. SaveCSVLines opens the file through
 * CreateExportFile, writes the caller's lines, then ends the file through EndFile. These three
 * steps share the stream field, which CreateExportFile sets to null on failure so that writing is
 * skipped. LoadCSVLines returns every line of a file as read, header and footer comment lines
 * included. Failures are shown to the user in a MessageBox rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.CompassDb
{
    public class FileHandler
    {
        private StreamWriter stream;
        private StreamReader streamReader;

        /// <summary>
        /// The file holds a header block, then the given lines, then a footer block. If
        /// CreateExportFile failed, it has told the user and nothing is written.
        /// </summary>
        public void SaveCSVLines(string fileName, IEnumerable<string> items)
        {
            CreateExportFile(fileName);
            if (stream == null) return;

              foreach(var item in items)
                stream.WriteLine(item);

            EndFile();
        }

        private void EndFile()
        {
            stream.WriteLine("###");
            stream.WriteLine("### End of Compass csv file");
            stream.WriteLine("###");

            // AutoFlush, set at creation, has already pushed every line out, so closing the base
            // stream directly loses no text.
            stream.BaseStream.Close();
        }

        private void CreateExportFile(string name)
        {
            string fileName = string.Format(name);
            try
            {
                stream = File.CreateText(fileName);

                stream.AutoFlush = true;

                stream.WriteLine("###");
                stream.WriteLine("### Compass Export CSV File");
                stream.WriteLine("###");
            }
            catch (Exception e)
            {
                // Null marks the failure for SaveCSVLines and keeps a stream from an earlier call
                // from being reused.
                stream = null;
                MessageBox.Show("The csv file could not be created: " + e.Message);
            }
        }

        /// <summary>
        /// On an IOException the user is told the file may be locked; any other failure is
        /// swallowed. Either way, the lines read before the failure are returned, possibly none.
        /// </summary>
        public List<String> LoadCSVLines(String fileName)
        {
            var returnvalue = new List<string>();
             
            try
            {
                streamReader = File.OpenText(fileName);

                string input = streamReader.ReadLine();
                while (input != null)
                {
                    returnvalue.Add(input);
                    input = streamReader.ReadLine();
                }
            }
            catch (IOException)
            {
                MessageBox.Show("The csv file seems to be used by another process" + Environment.NewLine +
                                "If you just saved it from Excel - Please close Excel and try again !");
            }
            catch
            {
                // Do nothing here, but customize as needed by the UI.
            }
            finally
            {
                // The reader is a field, so it is closed here whether reading ended normally or
                // with an exception.
                if (streamReader != null)
                    streamReader.Close();
            }
            return returnvalue;
        }
    }


}
