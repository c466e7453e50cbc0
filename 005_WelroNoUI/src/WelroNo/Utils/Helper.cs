using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using WelroNo.UI.Model;

namespace WelroNo.Utils
{
    public static class Helper
    {
        public enum CreateOrEditLib { CreateNewRootLibrary, EditExistingRootLibrary, EditExistingSubLibrary }

        /// <summary>The folder this assembly was loaded from.</summary>
        public static string GetAssemblyLocation()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static bool IsDirectoryExist(string path)
        {
            return Directory.Exists(path);
        }

        public static bool IsFileExist(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Reads the library sections that Library.ToString writes. Type 0 (the main INI) gives null when the
        /// file is missing or holds no library; type 1 (a sub-library INI) gives the list, maybe empty.
        /// A key that is not there reads as empty text.
        /// </summary>
        public static List<Library> ReadINI(string path, int type = 0)
        {
            var libs = new List<Library>();
            Library lib = null;
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    string name = line.EndsWith("]") ? Value(line.Substring(1, line.Length - 2), INIFields.libName) : null;
                    lib = name == null ? null : new Library(name, "", "", "", "", "", "");
                    if (lib != null)
                        libs.Add(lib);
                }
                else if (lib != null)
                {
                    lib.AppName = Value(line, INIFields.appName) ?? lib.AppName;
                    lib.Path = Value(line, INIFields.workDirPath) ?? lib.Path;
                    lib.Extension = Value(line, INIFields.extension) ?? lib.Extension;
                    lib.Status = Value(line, INIFields.status) ?? lib.Status;
                    lib.Layer = Value(line, INIFields.layerName) ?? lib.Layer;
                    lib.Colour = Value(line, INIFields.colour) ?? lib.Colour;
                }
            }
            return libs.Count == 0 && type == 0 ? null : libs;
        }

        private static string Value(string line, string key)
        {
            return line.StartsWith(key) ? line.Substring(key.Length) : null;
        }

        public static void AppendLibraryToINI(Library lib, string path)
        {
            File.AppendAllText(path, lib.ToString());
        }

        /// <summary>Removes the library's section (found by its name) and keeps every other line.</summary>
        public static void RemoveLibraryFromINI(Library lib, string path)
        {
            if (!File.Exists(path))
                return;
            string header = "[" + INIFields.libName + lib.Name + "]";
            bool inSection = false;
            var kept = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().StartsWith("["))
                    inSection = line.Trim() == header;
                if (!inSection)
                    kept.Add(line + Environment.NewLine);
            }
            ReWriteINI(path, string.Concat(kept));
        }

        public static void ReWriteINI(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// The count shown after a library's name: " (n)", n being the files of the given extensions in the
        /// folder itself.
        /// </summary>
        public static string BuildTreeNodeBlockCounter(DirectoryInfo dirInfo, string[] extensions)
        {
            int count = dirInfo.EnumerateFiles().Count(f => extensions.Any(e => string.Equals(f.Extension, "." + e, StringComparison.OrdinalIgnoreCase)));
            return " (" + count + ")";
        }

        /// <summary>The BMP preview stored in the drawing's header, or null when it has none.</summary>
        public static Image GetDWGthumbnail(string path)
        {
            byte[] dib = ReadDwgPreview(path, 2);
            if (dib == null)
                return null;
            // The stored picture is a DIB (header, palette, pixels); a BMP file puts a 14-byte file header before it.
            int bitCount = BitConverter.ToInt16(dib, 14);
            int colours = BitConverter.ToInt32(dib, 32);
            if (colours == 0 && bitCount <= 8)
                colours = 1 << bitCount;
            int offset = 14 + BitConverter.ToInt32(dib, 0) + colours * 4;
            var bmp = new MemoryStream();
            var writer = new BinaryWriter(bmp);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(14 + dib.Length);
            writer.Write(0);
            writer.Write(offset);
            writer.Write(dib);
            bmp.Position = 0;
            return new Bitmap(bmp);
        }

        /// <summary>The PNG preview that newer drawings store in their header, or null when it has none.</summary>
        public static Image GetDWGthumbnail2(string path)
        {
            byte[] png = ReadDwgPreview(path, 6);
            return png == null ? null : new Bitmap(new MemoryStream(png));
        }

        private static readonly byte[] PreviewSentinel = { 0x1F, 0x25, 0x6D, 0x07, 0xD4, 0x36, 0x28, 0x28, 0x9D, 0x57, 0xCA, 0x3F, 0x9D, 0x44, 0x10, 0x2B };

        /// <summary>
        /// The preview entry of the given code (2 BMP, 3 WMF, 6 PNG) from a .dwg file. The file names the
        /// preview's address at byte 13; there a sentinel, the overall size and a count of entries follow,
        /// each entry a code byte, a start address and a size.
        /// </summary>
        private static byte[] ReadDwgPreview(string path, byte code)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Position = 13;
                int address = reader.ReadInt32();
                if (address <= 0 || address + 21 > reader.BaseStream.Length)
                    return null;
                reader.BaseStream.Position = address;
                if (!reader.ReadBytes(16).SequenceEqual(PreviewSentinel))
                    return null;
                reader.ReadInt32();
                int count = reader.ReadByte();
                for (int i = 0; i < count; i++)
                {
                    byte entry = reader.ReadByte();
                    int start = reader.ReadInt32();
                    int size = reader.ReadInt32();
                    if (entry == code && size > 0)
                    {
                        reader.BaseStream.Position = start;
                        byte[] data = reader.ReadBytes(size);
                        if (data.Length < size)
                            throw new EndOfStreamException("The preview of " + path + " is cut short.");
                        return data;
                    }
                }
            }
            return null;
        }
    }
}
