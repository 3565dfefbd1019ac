using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// Reads and writes objects as XML files with the XmlSerializer. Reading allows no DTD and
    /// resolves no external entities, so a file cannot make the reader fetch or expand anything.
    /// Errors (missing file, bad XML) are thrown to the caller.
    /// </summary>
    public static class XmlReaderSafe
    {
        public static T ReadFromXmlFile<T>(string filePath)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
            };

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes the object to the file, replacing it; the folder is created if missing.
        /// </summary>
        public static void WriteToXmlFile<T>(T value, string filePath)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(directory);

            var settings = new XmlWriterSettings { Indent = true };
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }
        }
    }
}
