/*
 * Checks the file exporter's output and the messages its validation gives. The first test sets a
 * two-line limit and an invalid-value text, sends three scalar items through Initialize, Start,
 * HandleScalar and Stop, then reads every file back in name order. The second test feeds Validate
 * an empty save path and a bad time format, then fixes both.
 */
using System;
using System.IO;
using System.Linq;
using NorsaVex.ImportExport.FileExport;
using NorsaVex.ImportExport.IOCore;
using Xunit;

namespace NorsaVex.ImportExport.Tests
{
    public class FileExportTests
    {
        [Fact]
        public void FileExporterBeginsANewFileAfterMaxLinesAndWritesTheInvalidText()
        {
            // A fresh random directory under the temp path, so the files counted later can only
            // come from this run.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var exporter = new FileExporter();
            var client = (FileExportClient)exporter.CreateNewInstance();
            client.SavePath = dir;
            // With a limit of two lines, the three items are expected to fill one file with two
            // lines and a second file with one line.
            client.MaxNumberOfLines = 2;
            client.Invalid = "n/a";
            exporter.Initialize(new ImportExportDefinition { Exporter = client });
            exporter.Start();
            var stamp = new DateTime(2020, 5, 17, 8, 30, 0);
            // The test expects the value -1.0e37F to be written as the Invalid text "n/a" rather
            // than as a number.
            exporter.HandleScalar(new[]
            {
                new ScalarDataItem { ClientHandle = "a", Value = 1, Timestamp = stamp },
                new ScalarDataItem { ClientHandle = "b", Value = -1.0e37F, Timestamp = stamp },
                new ScalarDataItem { ClientHandle = "c", Value = 3, Timestamp = stamp }
            });
            exporter.Stop();

            // The assertions take files[0] as the file holding a and b, so they rely on the file
            // names sorting in the order the files were written.
            var files = Directory.GetFiles(dir).OrderBy(f => f).Select(File.ReadAllLines).ToList();
            // The directory is deleted before the asserts run, so a failing assertion does not
            // leave it behind.
            Directory.Delete(dir, true);
            Assert.Equal(2, files.Count);
            Assert.Equal(new[] { "2020-05-17;08:30:00;a;1", "2020-05-17;08:30:00;b;n/a" }, files[0]);
            Assert.Equal(new[] { "2020-05-17;08:30:00;c;3" }, files[1]);
        }

        [Fact]
        public void ValidateReportsAnEmptySavePathAndABadFormat()
        {
            // The date format passes, but TimeFormat "%" is rejected. The test expects exactly two
            // messages, with the TimeFormat message second.
            var client = new FileExportClient { SavePath = "", DateFormat = "yyyy-MM-dd", TimeFormat = "%" };
            var messages = new FileExporter().Validate(client);
            Assert.Equal(2, messages.Count);
            Assert.Contains("FileExportClient: Illegal Savepath !", messages);
            Assert.StartsWith("FileExportClient: Illegal TimeFormat", messages[1]);
            client.SavePath = "out";
            client.TimeFormat = "HH:mm";
            // Once both fields are fixed, the client's own Validate returns no messages.
            Assert.Empty(client.Validate());
        }
    }
}
