/*
 * Compresses and decompresses byte arrays in the GZip format, using Ionic.Zlib streams over
 * in-memory buffers. Both methods return an empty array on any failure, so callers get an empty
 * result instead of an exception. Failures include a null argument and, for Decompress, input that
 * is not valid GZip data.
 */
using System;
using System.IO;
using Ionic.Zlib;
namespace RENLEREN.Common.Helpers
{
    public static class Compressor
    {
        /// <summary>
        /// Comprime determinado array de bytes
        /// </summary>
        /// <param name="data">Oray de bytes a ser comprimido</param>
        public static byte[] Compress(byte[] data)
        {
            // GZip output always begins with a header, so a successful result is never empty and
            // an empty array means the call failed.
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var gs = new GZipStream(ms, CompressionMode.Compress))
                    {
                        gs.Write(data, 0, data.Length);
                        // Closing the GZip stream writes the remaining compressed bytes and the
                        // trailer into ms, and reading ms before this would give truncated data.
                        // MemoryStream.ToArray still works after the stream is closed.
                        gs.Close();

                        return ms.ToArray();
                    }
                }
            }
            catch
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// Descomprime determinado array de bytes
        /// </summary>
        /// <param name="data">Oray de bytes a ser descomprimido</param>
        public static byte[] Decompress(byte[] data)
        {
            try
            {
                using (var input = new MemoryStream())
                {
                    // The input is copied into a fresh stream and rewound, so decompression reads
                    // from the first byte.
                    input.Write(data, 0, data.Length);
                    input.Position = 0;

                    using (var gs = new GZipStream(input, CompressionMode.Decompress))
                    {
                        using (var output = new MemoryStream())
                        {
                            var buff = new byte[64];
                            var read = -1;
                            // Reads up to 64 bytes at a time until Read returns 0, so output of
                            // any size is collected; for example, 150 decompressed bytes could
                            // arrive as 64, 64 and 22.
                            read = gs.Read(buff, 0, buff.Length);
                            while (read > 0)
                            {
                                output.Write(buff, 0, read);
                                read = gs.Read(buff, 0, buff.Length);
                            }

                            gs.Close();
                            return output.ToArray();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }
    }
}
