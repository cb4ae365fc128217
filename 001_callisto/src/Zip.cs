/*
 * Compresses and restores whole byte arrays in memory with SharpZipLib's zlib deflate streams.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace callisto
{
    /// <summary>
    /// zlib compression of byte arrays in memory.
    /// </summary>
    static class Zip
    {
        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Disposing the deflater stream finishes the compressed data and closes ms, so the
                // result is read only after this using ends; MemoryStream.ToArray still works on a
                // closed stream.
                using (DeflaterOutputStream zs = new DeflaterOutputStream(ms, new Deflater()))
                    zs.Write(data, 0, data.Length);

                return ms.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (InflaterInputStream zs = new InflaterInputStream(new MemoryStream(data)))
            using (MemoryStream ms = new MemoryStream())
            {
                zs.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
