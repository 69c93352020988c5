using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace IxnoNix.Core
{
    /// <summary>
    /// Resolves the logical paths the game asks for (assets/...) to the files that hold them.
    /// Without an index they are plain files relative to the working folder. SetFromDatFile("data") reads the
    /// index "data.dat": one "logical path|file" line per packed file, the file relative to the folder "data";
    /// a file ending in ".gz" is gzip-compressed.
    /// </summary>
    public static class PathIndexer
    {
        private const char SEPARATOR = '|';
        private const string COMPRESSED_EXTENSION = ".gz";

        private static Dictionary<string, string> mIndex;

        public static void SetFromDatFile(string aName)
        {
            // Each call replaces the whole index. A missing .dat file throws before the old index
            // is dropped.
            mIndex = new Dictionary<string, string>();

            foreach (string line in File.ReadAllLines(aName + ".dat"))
            {
                int separatorIndex = line.IndexOf(SEPARATOR);
                // Lines with no '|' or a leading '|' are skipped. The split is at the first '|',
                // so the file part may contain more. A repeated logical path keeps its last line.
                if (separatorIndex > 0)
                {
                    mIndex[line.Substring(0, separatorIndex)] = Path.Combine(aName, line.Substring(separatorIndex + 1));
                }
            }
        }

        /// <summary>
        /// The real path of a logical one: its packed file when the index holds it, else the plain file
        /// (files the game writes itself are never packed); made absolute when aFullPath is set.
        /// </summary>
        public static string GetPath(string aPath, bool aFullPath = false)
        {
            string realPath;
            // Before SetFromDatFile runs, every path resolves to itself.
            if (mIndex == null || !mIndex.TryGetValue(aPath, out realPath))
            {
                realPath = aPath;
            }

            return aFullPath ? Path.GetFullPath(realPath) : realPath;
        }

        public static bool IsCompressed(string aRealPath)
        {
            // The match is case-sensitive, so a name ending in ".GZ" is read as a plain file.
            return aRealPath.EndsWith(COMPRESSED_EXTENSION);
        }

        /// <summary>
        /// The caller disposes the result; disposing the GZipStream also closes the file under it.
        /// </summary>
        private static Stream OpenRead(string aRealPath)
        {
            Stream stream = File.OpenRead(aRealPath);
            return IsCompressed(aRealPath) ? new GZipStream(stream, CompressionMode.Decompress) : stream;
        }

        public static string ReadAllText(string aRealPath)
        {
            using (var reader = new StreamReader(OpenRead(aRealPath)))
            {
                return reader.ReadToEnd();
            }
        }

        public static XmlDocument GetXml(string aRealPath)
        {
            var document = new XmlDocument();
            using (Stream stream = OpenRead(aRealPath))
            {
                document.Load(stream);
            }
            return document;
        }
    }
}
