// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary): a small working
// replacement that writes shell link (.lnk) files, with only the members the installer calls.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        // Link flags: HasRelativePath, HasIconLocation, IsUnicode.
        private const int Flags = 0x08 | 0x40 | 0x80;
        private readonly string pathLink;

        public WshShortcut(string pathLink)
        {
            this.pathLink = pathLink;
        }

        public string TargetPath { get; set; }
        public string IconLocation { get; set; }

        /// <summary>
        /// Writes the link header, the target and icon strings and the terminal block.
        /// </summary>
        public void Save()
        {
            using (var writer = new BinaryWriter(File.Create(pathLink)))
            {
                writer.Write(0x4C);
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                writer.Write(Flags);
                writer.Write(new byte[36]);
                writer.Write(1);
                writer.Write(new byte[12]);
                WriteString(writer, TargetPath);
                WriteString(writer, IconLocation);
                writer.Write(0);
            }
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            text = text ?? string.Empty;
            writer.Write((ushort)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
