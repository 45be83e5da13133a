/*
 * Turns text into GZip-compressed UTF-8 bytes, returned either as Base64 or as a stream, and
 * inflates GZip byte arrays back into raw bytes or a stream. Compress builds on CompressToStream
 * and rewinds its stream before copying the bytes out.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Talretor.Util.Compression
{
    public class GZipHelper
    {
        public static String Compress(String input)
        {
            String output;
            using (var stream = CompressToStream(input)) {
                // CompressToStream hands back the stream positioned at the end of the written
                // data, so it must be rewound before reading.
                stream.Position = 0;
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                output = Convert.ToBase64String(buffer);
            }
            return output;
        }

        public static Byte[] Decompress(Byte[] data)
        {
            using (var dataStream = new MemoryStream(data)) {
                using (var zippedStream = new GZipStream(dataStream, CompressionMode.Decompress)) {
                    using (var outputStream = new MemoryStream()) {
                        zippedStream.CopyTo(outputStream);
                        return outputStream.ToArray();
                    }
                }
            }
        }

        public static Stream CompressToStream(String input)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(input);
            var ms = new MemoryStream();

            // Passing true keeps ms open after the compressor is disposed, and disposing the
            // compressor writes the final GZip block and footer into ms.
            using (var compressor = new GZipStream(ms, CompressionMode.Compress, true)) {
                compressor.Write(buffer, 0, buffer.Length);
            }

            // The caller owns this stream, and its position is at the end of the data.
            return ms;
        }

        public static Stream DecompressToStream(Byte[] data)
        {
            Stream outputStream = new MemoryStream();
            using (var dataStream = new MemoryStream(data)) {
                using (var zippedStream = new GZipStream(dataStream, CompressionMode.Decompress)) {
                    zippedStream.CopyTo(outputStream);
                }
            }
            // The position is left at the end of the decompressed bytes, so callers must rewind
            // before reading.
            return outputStream;
        }
    }
}
