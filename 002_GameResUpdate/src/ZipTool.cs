using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

public class ZipTool
{
    /// <summary>
    /// Decompresses an LZMA-alone file: 5 bytes of properties, an 8-byte little-endian size
    /// (-1 when unknown), then the data.
    /// </summary>
    public static void DecompressFileLZMA(string inFile, string outFile)
    {
        using (FileStream input = new FileStream(inFile, FileMode.Open, FileAccess.Read))
        using (FileStream output = new FileStream(outFile, FileMode.Create))
        {
            byte[] properties = new byte[5];
            input.Read(properties, 0, 5);
            byte[] size = new byte[8];
            input.Read(size, 0, 8);
            long outSize = BitConverter.ToInt64(size, 0);

            using (LzmaStream lzma = new LzmaStream(properties, input, input.Length - input.Position, outSize))
            {
                lzma.CopyTo(output);
            }
        }
    }
}
