using System.IO.Compression;
using System;
using System.IO;
using System.Text;

namespace Evritra.TELREVEX.CustomerFeedback.Manager
{
    /// <summary>
    /// Round-trips text as GZip-compressed UTF-8 bytes. Decompress reverses Compress. Either method
    /// throws on null input.
    /// </summary>
    public static class CompressedString
    {
        public static byte[] Compress(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            byte[] data = null;

            using (MemoryStream stream = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(stream, CompressionMode.Compress, false))
                {
                    byte[] messageBytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(messageBytes, 0, messageBytes.Length);
                    gzip.Flush();
                    // Closing the GZip stream writes its footer, so the bytes are copied only
                    // after this. ToArray still works on the MemoryStream even though the close
                    // also closed it.
                    gzip.Close();
                    data = stream.ToArray();
                }
            }

            return data;
        }

        public static string Decompress(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            string text = null;

            // Opens a read-only view over the caller's array, so decompressing never changes it.
            using (MemoryStream stream = new MemoryStream(data, false))
            {
                using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress, false))
                {
                    using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                        reader.Close();
                    }

                    gzip.Close();
                }
            }

            return text;
        }
    }
}
