/*
 * Turns text or bytes into GZip-compressed data encoded as Base64, and reverses it, for example
 * Compress("abc") followed by DecompressText returns "abc". Text goes through UTF-8 in both
 * directions. Decompression streams the GZip output into memory in 2048-byte chunks through
 * CopyTo.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System;

public static class CompressUtils
{
    public static string Compress(string inputText)
    {
        return Compress(Encoding.UTF8.GetBytes(inputText));
    }

    public static string Compress(byte[] inputBytes)
    {
        byte[] data;

        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
            {
                gzipStream.Write(inputBytes, 0, inputBytes.Length);
                // The GZip stream is closed before ToArray so that its final block and footer are
                // written into the memory stream.
                gzipStream.Close();
                data = memoryStream.ToArray();
            }
        }

        return Convert.ToBase64String(data);
    }

    public static string DecompressText(string compressedText)
    {
        return Encoding.UTF8.GetString(DecompressBytes(compressedText));
    }

    public static byte[] DecompressBytes(string compressedText)
    {
        byte[] data;

        // FromBase64String throws a FormatException on text that is not Base64, and data that is
        // not GZip fails while reading.
        using (MemoryStream dataStream = new MemoryStream(Convert.FromBase64String(compressedText)))
        {
            using (GZipStream zipStream = new GZipStream(dataStream, CompressionMode.Decompress))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    CopyTo(zipStream, memoryStream);
                    data = memoryStream.ToArray();
                }
            }
        }
        return data;
    }

    /// <summary>
    /// Copies until Read returns zero and returns the total number of bytes; it is called by its
    /// static name above, so this version is the one used there.
    /// </summary>
    public static long CopyTo(this Stream source, Stream destination)
    {
        byte[] buffer = new byte[2048];
        int bytesRead;
        long totalBytes = 0;
        while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
        {
            destination.Write(buffer, 0, bytesRead);
            totalBytes += bytesRead;
        }
        return totalBytes;
    }
}
