using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ICSharpCode.SharpZipLib.Zip.Compression.Streams
{
    /// <summary>
    /// XML serialization of a type through SharpZipLib's deflate streams
    /// </summary>
    /// <typeparam name="TXML">The serializable type</typeparam>
    public static class ZStreamer<TXML>
    {
        /// <summary>
        /// Save compressed XML to a file
        /// </summary>
        /// <param name="tx">The object to save</param>
        /// <param name="sPath">The file path</param>
        /// <param name="bUnicode">True: the XML is UTF-16 text, as SaveBinaryCompresssed writes it with Encoding.Unicode; false: UTF-8</param>
        public static void Save(TXML tx, string sPath, bool bUnicode)
        {
            File.WriteAllBytes(sPath, SaveBinaryCompresssed(tx, bUnicode ? Encoding.Unicode : Encoding.UTF8));
        }
        /// <summary>
        /// Load compressed XML from a file
        /// </summary>
        /// <param name="sPath">The file path</param>
        /// <param name="bUnicode">True: text without a byte order mark is read as UTF-16; false: as UTF-8</param>
        /// <returns>The loaded object</returns>
        public static TXML Load(string sPath, bool bUnicode)
        {
            using (FileStream fs = File.OpenRead(sPath))
                return Load(fs, bUnicode ? Encoding.Unicode : Encoding.UTF8);
        }
        /// <summary>
        /// Compressed XML in a buffer
        /// </summary>
        /// <param name="tx">The object to save</param>
        /// <param name="enc">The text encoding of the XML</param>
        /// <returns>The compressed bytes</returns>
        public static byte[] SaveBinaryCompresssed(TXML tx, Encoding enc)
        {
            MemoryStream ms = new MemoryStream();
            using (StreamWriter wrt = new StreamWriter(new DeflaterOutputStream(ms), enc))
                new XmlSerializer(typeof(TXML)).Serialize(wrt, tx);
            return ms.ToArray();
        }
        /// <summary>
        /// Load from a buffer made by SaveBinaryCompresssed
        /// </summary>
        /// <param name="buf">The compressed bytes</param>
        /// <returns>The loaded object</returns>
        public static TXML LoadBinaryCompressed(byte[] buf)
        {
            return Load(new MemoryStream(buf), Encoding.UTF8);
        }
        private static TXML Load(Stream stream, Encoding enc)
        {
            using (TextReader rdr = new StreamReader(new InflaterInputStream(stream), enc))
                return (TXML)new XmlSerializer(typeof(TXML)).Deserialize(rdr);
        }
    }//END: ZStreamer
}
