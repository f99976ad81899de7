/*
 * Turns raw image bytes into WPF BitmapSource objects. GfxFmt.CreatePicture picks a path by
 * XRFORMAT: png_bit goes to PhonePng, which rebuilds a PNG whose first chunk is CgBI into a
 * standard PNG and then swaps red and blue; wbmp goes to Wbmp, which reads a small header and
 * packed 1-bit rows; mbm goes to MBM.LoadMBM; every other format is decoded by BitmapImage. In the
 * BitmapImage path, CREATE_NONE copies the full image into a new 96 DPI bitmap, and other options
 * fit the image to 300 pixels. CreatePicture catches any exception and returns false with its
 * output left null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using XryCoreClr;

namespace XTypes6
{
    class Wbmp
    {
        /// <summary>
        /// Limits the multi-byte integer reader: the loop runs i from 0 through this value
        /// inclusive, so it reads at most four bytes (28 bits) before giving up.
        /// </summary>
        private const int MAX_LIKELY_WBMP_MULTI_INT_LENGTH = 3;

        /// <summary>
        /// The stream is rewound first, so its earlier position does not matter. Only
        /// ApplicationException becomes false here; an exception from BitmapSource.Create reaches
        /// the caller, where CreatePicture turns it into false.
        /// </summary>
        public static bool LoadWbmp(out BitmapSource pRetImage, MemoryStream stream)
        {
            pRetImage = null;
            try
            {
                stream.Seek(0, SeekOrigin.Begin);

                // ReadByte returns -1 at the end of the stream, and CixGetStreamByte casts that to
                // 255, so an empty stream fails this check instead of reading as zero.
                if (CixGetStreamByte(stream) != 0)
                {
                    throw new ApplicationException();
                }
                if (CixGetStreamByte(stream) != 0)
                {
                    throw new ApplicationException();
                }
                // Width and height use the variable-length form read by CixGetWbmpMultiInt, so
                // each can take one to four bytes.
                uint width = CixGetWbmpMultiInt(stream);
                uint height = CixGetWbmpMultiInt(stream);
                // Each row is padded to a whole byte: a width of 10 gives (10 + 7) / 8 = 2 bytes
                // per row.
                uint rowStride = (width + 7) / 8;
                // The product is taken as ulong so that large header values cannot wrap around
                // before the length check.
                ulong fullSize = (ulong)rowStride * height; // Because it's 1 bit per pixel!
                // Data shorter than the header claims is rejected; any bytes beyond rowStride *
                // height are ignored.
                if (fullSize > (ulong)(stream.Length - stream.Position))
                {
                    throw new ApplicationException();
                }
                uint bufferSize = (uint)fullSize;
                byte[] bits = new byte[bufferSize];
                // The length check above ensures that the MemoryStream still holds at least
                // bufferSize bytes at this point.
                stream.Read(bits, 0, (int)bufferSize);
                // The packed rows are passed as they are, with no palette, at 72 DPI.
                pRetImage = BitmapSource.Create(
                    (int) width,
                    (int) height,
                    72.0f,
                    72.0f,
                    PixelFormats.BlackWhite,
                    null,
                    bits,
                    (int) rowStride
                );
                return true;

            }
            catch (ApplicationException)
            {

                return false;
            }
        }
        /// <summary>
        /// At the end of the stream the -1 from ReadByte becomes 255. Because 255 has its high bit
        /// set, the multi-int reader keeps reading and throws once it reaches the length cap.
        /// </summary>
        static private byte CixGetStreamByte(MemoryStream stream)
        {
            return (byte)stream.ReadByte();
        }

        /// <summary>
        /// Each byte adds its low 7 bits, with the most significant group first, and a set high bit
        /// means another byte follows. For example, 0x82 0x2C gives (2 &lt;&lt; 7) + 44 = 300. If
        /// the fourth byte still has its high bit set, the method throws.
        /// </summary>
        static private uint CixGetWbmpMultiInt(MemoryStream stream)
        {
            int ret = 0;
            for (int i = 0; i <= MAX_LIKELY_WBMP_MULTI_INT_LENGTH; i++)
            {
                byte data = CixGetStreamByte(stream);
                ret = (ret << 7) + (data & 0x7F);
                if ((data & 0x80) == 0)
                {
                    return (uint)ret;
                }
            }
            throw new ApplicationException();
        }
    }
    /// <summary>
    /// Converts a PNG whose first chunk is CgBI into a standard PNG in memory, then decodes it with
    /// System.Drawing and swaps the red and blue channels.
    /// </summary>
    class PhonePng
    {
        #region Internal implementation
        /// <summary>
        /// LoadIPhonePng creates one instance and reuses it for every chunk; GetChunk overwrites
        /// Name and replaces Data on each call.
        /// </summary>
        private class PNG_CHUNK
        {
            /// <summary>
            /// Name of current chunk which represented by 4 characters (for example IHDR, IDATA...)
            /// </summary>
            public readonly byte[] Name;

            /// <summary>
            /// Current chunk processed data
            /// </summary>
            public byte[] Data;

            public PNG_CHUNK()
            {
                Name = new byte[4];
                Data = null;
            }

            /// <summary>
            /// Validate current chunk with specific 4 byte name
            /// </summary>
            /// <param name="s">4 byte name that will be validated with current chunk</param>
            /// <returns>True in case current chuck is the same as in given parameter. otherwise returns false</returns>
            public bool CompareName(string s)
            {
                // Only the first four characters of s are compared, and each is cast to a byte, so
                // the names must be 4 ASCII characters.
                for (int i = 0; i < 4; i++)
                {
                    if (Name[i] != (byte)s[i])
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// This function preform get whole data compressed in Zlib as in input and decompress data using raw deflat format
        /// and then re-compress data using Zlib with compression level 0
        /// </summary>
        /// <param name="inBuffer">compressed data that should be decompress and recompress</param>
        /// <returns>new recompressed data</returns>
        private static byte[] ProcessData(byte[] inBuffer)
        {
            // Get data and decompress using raw deflat decompressor
            byte[] decompressData = Ionic.Zlib.DeflateStream.UncompressBuffer(inBuffer);

            // The input is decoded as raw deflate with no zlib wrapper. Writing it back through
            // ZlibStream at Level0 stores the data uncompressed and adds the zlib header and
            // Adler-32 trailer.
            using (var outStream = new MemoryStream(decompressData.Length))
            {
                // Set new stream on out port of zLib compressor
                using (System.IO.Stream zip = new Ionic.Zlib.ZlibStream(outStream, Ionic.Zlib.CompressionMode.Compress, Ionic.Zlib.CompressionLevel.Level0))
                {
                    // Disposing zip at the end of the inner using block flushes the last block and
                    // the trailer, which is why ToArray runs only after that block ends.
                    if (zip.CanWrite)
                    {
                        // Set data into ZLib compressor
                        zip.Write(decompressData, 0, decompressData.Length);
                    }
                }
                // Get new compressed data
                return outStream.ToArray();
            }
        }

        /// <summary>
        /// Reads one chunk in order: a big-endian length, the 4-byte name, the data, and the 4-byte
        /// CRC. The CRC is read but not checked, and the stream is left just after it. The method
        /// returns false at the end of the stream, on a short read, or when the length is larger
        /// than fileSize. valid is reset to false first and set to true only when the whole chunk
        /// was read.
        /// </summary>
        private static bool GetChunk(PNG_CHUNK pngChunk, MemoryStream stream, long fileSize, ref bool valid)
        {
            bool chunkProcessed = false;

            valid = false;

            pngChunk.Data = null;

            byte[] length = new byte[4];
            if (4 == stream.Read(length, 0, 4))
            {
                // get chunk length
                int len = (length[0] << 24) | (length[1] << 16) | (length[2] << 8) | (length[3]);

                // fileSize is the caller's running count of bytes not yet used, so a length larger
                // than what remains fails before any data is allocated.
                if (len > fileSize)
                {
                    return false;
                }
                // get chunk name
                if (4 == stream.Read(pngChunk.Name, 0, 4))
                {
                    // Zero-length chunks such as IEND get an empty array, and the data Read is
                    // skipped for them.
                    pngChunk.Data = new byte[len];
                    // read chunk data
                    if ((len != 0) && (len != stream.Read(pngChunk.Data, 0, len)))
                    {
                        // file corruption
                        return false;
                    }

                    // get CRC
                    if (4 == stream.Read(length, 0, 4))
                    {
                        chunkProcessed = true;
                        valid = true;
                    }
                }
            }
            return chunkProcessed;
        }

#endregion

        /// <summary>
        /// Attempts to load image (We only support PNG!) for iphone. The screenshot must be of valid PNG file format.
        /// </summary>
        /// <param name="pRetImage">Loaded image or NULL</param>
        /// <param name="stream">A read-only stream that contains valid PNG file</param>
        /// <returns>true if successful, false if not</returns>
        public static bool LoadIPhonePng(out BitmapSource pRetImage, MemoryStream stream)
        {

            // Checks the signature and the CgBI marker, rewinds, copies the signature, and then
            // walks the chunks until IEND. CgBI is dropped, IDAT data is re-encoded, and every
            // other chunk is copied unchanged.
            pRetImage = null;

            long fileSize = stream.Length;
            bool valid = true;
            byte[] header = new byte[16];
            // Bytes 8 to 11 are the first chunk's length and bytes 12 to 15 are its name. A stream
            // shorter than 16 bytes leaves zeros in the array, and these fail the comparisons
            // below.
            stream.Read(header, 0, 16);
            // Verify valid PNG unique ID & Iphone PNG additional ID
            byte[] pngId = { 137, 80, 78, 71, 13, 10, 26, 10 };
            byte[] iphId = { 67, 103, 66, 73 };
            // Where with an index compares header[i] with each signature byte, and Any becomes
            // true at the first mismatch.
            var pngIsInvalid = pngId.Where((t, i) => header[i] != t).Any();

            if (pngIsInvalid)
            { // Not a PNG file
                return false;
            }
            // The first chunk's name must be CgBI.
            if (iphId.Where((t, i) => header[i + 12] != t).Any())
            {
                pngIsInvalid = true;
            }
            if (pngIsInvalid)
            {  // Not an iPhone enhanced PNG (first chunk is not CgBI)
                return false;
            }

            // Create the byte list that will contain new data fixed and updated from iPhone enhanced PNG file
            stream.Seek(0, SeekOrigin.Begin);
            var pngBytes = new List<byte>();

            // Fill out new PNG file with PNG ID
            byte[] data = new byte[8];
            // After the rewind, the 8-byte signature is copied to the output unchanged.
            if (stream.Read(data, 0, 8) != 8)
            {
                return false;
            }

            // From here on, fileSize counts the bytes after the signature. Each chunk lowers it by
            // its data length plus 12, which keeps GetChunk's length check up to date.
            fileSize -= 8;
            pngBytes.AddRange(data);

            PNG_CHUNK pngChunk = new PNG_CHUNK();
            var idatData = new List<byte>();
            // Loop over all chunks untill IEND will be reached
            while (GetChunk(pngChunk, stream, fileSize, ref valid))
            {
                // The CgBI chunk is read but never copied, so the rebuilt file starts with the
                // chunk that follows it.
                if (pngChunk.CompareName("CgBI") == false)
                {
                    if (pngChunk.CompareName("IDAT"))
                    {
                        // The deflate stream runs on across consecutive IDAT chunks, so their data
                        // is gathered and re-encoded as one chunk after the last of them. An IDAT
                        // chunk whose re-encoded output is empty is left out of the rebuilt file.
                        idatData.AddRange(pngChunk.Data);
                        // The next chunk's length and name are read ahead to check whether it is
                        // also IDAT, and then the position is restored so the main loop can read
                        // that chunk normally.
                        byte[] next = new byte[8];
                        long position = stream.Position;
                        bool lastIdat = stream.Read(next, 0, 8) < 8 || System.Text.Encoding.ASCII.GetString(next, 4, 4) != "IDAT";
                        stream.Position = position;
                        // Only the last IDAT in a run triggers ProcessData. Earlier ones give
                        // empty output and are skipped, so the merged chunk takes the place of the
                        // last IDAT in the run.
                        byte[] output = lastIdat ? ProcessData(idatData.ToArray()) : new byte[0];
                        if (output.Length > 0)
                        {
                            // Write new length of the processed data
                            int outputLength = output.Length;
                            // The new length is written big-endian, as PNG requires.
                            pngBytes.Add((byte)((outputLength >> 24) & 0xFF));
                            pngBytes.Add((byte)((outputLength >> 16) & 0xFF));
                            pngBytes.Add((byte)((outputLength >> 8) & 0xFF));
                            pngBytes.Add((byte)((outputLength) & 0xFF));

                            // Copy chunk name and processed data
                            pngBytes.AddRange(pngChunk.Name);
                            pngBytes.AddRange(output);

                            // Calculate new CRC
                            Ionic.Crc.CRC32 crc = new Ionic.Crc.CRC32();
                            crc.SlurpBlock(pngChunk.Name, 0, 4);
                            crc.SlurpBlock(output, 0, output.Length);
                            int crcResult = crc.Crc32Result;
                            // Copy CRC
                            pngBytes.Add((byte)((crcResult >> 24) & 0xFF));
                            pngBytes.Add((byte)((crcResult >> 16) & 0xFF));
                            pngBytes.Add((byte)((crcResult >> 8) & 0xFF));
                            pngBytes.Add((byte)((crcResult) & 0xFF));
                        }
                    }
                    else
                    {
                        // 12 = 4 length bytes + 4 name bytes + 4 CRC bytes. Because the stream
                        // sits just after the CRC, seeking back by chunkSize copies the whole
                        // chunk unchanged, including its original CRC.
                        int chunkSize = pngChunk.Data.Length + 12;
                        var buffer = new byte[chunkSize];

                        // All other chunks that should not be processed should be copy to new out file
                        stream.Seek(-chunkSize, SeekOrigin.Current);
                        stream.Read(buffer, 0, chunkSize);
                        pngBytes.AddRange(buffer);
                    }
                }
                // IEND has already been copied by the else branch, so the loop stops here and any
                // bytes after it are ignored.
                if (pngChunk.CompareName("IEND"))
                {
                    break;
                }
                fileSize -= (pngChunk.Data.Length + 12);
            }

            // valid is still true only when the loop ended at IEND; if GetChunk failed or the data
            // ran out first, the result is false.
            if (valid)
            {
                // Get bitmap from data stream of fixed PNG
                System.IO.MemoryStream imgStream = new MemoryStream(pngBytes.ToArray());
                // System.Drawing decodes the rebuilt PNG, and a decode failure throws to the
                // caller.
                System.Drawing.Bitmap pngImage = new System.Drawing.Bitmap(imgStream);
                int height = pngImage.Height;
                int width = pngImage.Width;
                // Swap R-B position for fixed PNG
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        var col = pngImage.GetPixel(j, i);
                        var newCol = System.Drawing.Color.FromArgb(col.A, col.B, col.G, col.R);
                        pngImage.SetPixel(j, i, newCol);
                    }
                }
                // The GDI handle from GetHbitmap is released by DeleteObject below, after the
                // BitmapSource has been built from it and frozen.
                nint raw = pngImage.GetHbitmap();
                var sizeOptions = BitmapSizeOptions.FromEmptyOptions();
                var ret = Imaging.CreateBitmapSourceFromHBitmap(
                  raw,
                  System.IntPtr.Zero,
                  System.Windows.Int32Rect.Empty,
                  sizeOptions);

                ret.Freeze();
                DeleteObject(raw);
                pngImage.Dispose();
                imgStream.Dispose();
                pRetImage = ret;
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Imports the gdi32 call that frees a GDI object handle, used here for the HBITMAP made by
        /// GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(nint hObject);
    }
    /// <summary>
    /// Entry point that turns stored image data into a BitmapSource.
    /// </summary>
    public class GfxFmt
    {
        /// <summary>
        /// The stream from xp.ToStream is disposed by the using block after the call returns,
        /// whatever option is used; MemoryStream accepts being disposed twice.
        /// </summary>
        public static bool CreatePicture(XProp xp, out BitmapSource outImage, int MaxHeight, int MaxWidth, CREATE_PICTURE_OPTION from = CREATE_PICTURE_OPTION.CREATE_NONE)
        {
            using (var ms = xp.ToStream())
            {
                return CreatePicture(xp.GetFormat(), ms, out outImage, MaxHeight, MaxWidth, from);
            }
        }
        /// <summary>
        /// Sends png_bit, wbmp and mbm to their own loaders and decodes every other format with
        /// BitmapImage. Any exception inside is caught and turned into false, and outImage stays
        /// null in that case.
        /// </summary>
        public static bool CreatePicture(XryCoreClr.XRFORMAT fmt, System.IO.MemoryStream ms, out BitmapSource outImage, int MaxHeight, int MaxWidth, CREATE_PICTURE_OPTION from = CREATE_PICTURE_OPTION.CREATE_NONE)
        {
            outImage = null;
            try
            {
                switch (fmt)
                {


                    case XryCoreClr.XRFORMAT.png_bit:
                        {

                            if (PhonePng.LoadIPhonePng(out BitmapSource img, ms))
                            {
                                outImage = img;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    case XryCoreClr.XRFORMAT.wbmp:
                        {
                            if (Wbmp.LoadWbmp(out BitmapSource img, ms))
                            {
                                outImage = img;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    case XryCoreClr.XRFORMAT.mbm:
                        {
                            if (MBM.LoadMBM(out BitmapSource img, ms))
                            {
                                outImage = img;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    default:
                        {

                            // CREATE_NONE keeps the full size and the decoder's pixel format. Any
                            // other option lets the format be converted and fits the image to 300
                            // pixels.
                            if (from == CREATE_PICTURE_OPTION.CREATE_NONE)
                            {
                                BitmapImage first = new BitmapImage();

                                try
                                {
                                    first.BeginInit();
                                    // With OnLoad, all pixels are read during EndInit, so the
                                    // image no longer depends on the stream afterwards;
                                    // IgnoreColorProfile skips colour profile handling.
                                    first.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
                                    first.CacheOption = BitmapCacheOption.OnLoad;
                                    first.StreamSource = ms;
                                    first.EndInit();
                                    first.Freeze();
                                }
                                catch
                                {
                                    return false;
                                }

                                // The stride is rounded up to whole bytes: a width of 3 at 24 bits
                                // per pixel gives (72 + 7) / 8 = 9 bytes.
                                int stride = (first.PixelWidth * first.Format.BitsPerPixel + 7) / 8;
                                int size = first.PixelHeight * stride;
                                byte[] pixels = new byte[size];

                                first.CopyPixels(pixels, stride, 0);

                                // The pixels are copied into a new bitmap at 96 DPI, so the result
                                // no longer carries the file's DPI setting.
                                BitmapSource ret = BitmapSource.Create(
                                    first.PixelWidth,
                                    first.PixelHeight,
                                    96.0,
                                    96.0,
                                    first.Format,
                                    first.Palette,
                                    pixels,
                                    stride);

                                ret.Freeze();

                                outImage = ret;
                                return true;
                            }
                            else
                            {
                                BitmapImage first = new BitmapImage();
                                try
                                {
                                    first.BeginInit();
                                    // Without PreservePixelFormat, the decoder may convert the
                                    // pixels to another format.
                                    first.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                                    first.CacheOption = BitmapCacheOption.OnLoad;
                                    first.StreamSource = ms;
                                    first.EndInit();
                                    first.Freeze();
                                }
                                catch
                                {
                                    return false;
                                }

                                // A longer side over 300 pixels is fitted to 300 pixels:
                                // 1200x900 gives scale 0.25 and a 300x225 result.
                                if (Math.Max(first.PixelWidth, first.PixelHeight) > 300)
                                {
                                    var scale = 300.0 / Math.Max(first.PixelWidth, first.PixelHeight);
                                    var w = (int)Math.Round((scale * first.PixelWidth));
                                    var h = (int)Math.Round((scale * first.PixelHeight));
                                    var ret = CreateResizedImage(first, w, h);
                                    outImage = ret;
                                }
                                else
                                {
                                    outImage = first;
                                }
                                // Outside CREATE_FOR_EXPORT the stream is disposed here. The XProp
                                // overload's using block disposes it in any case.
                                if (from != CREATE_PICTURE_OPTION.CREATE_FOR_EXPORT)
                                    ms.Dispose();

                                return true;
                            }
                        }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Draws source stretched into a width × height rectangle and renders that into a new 96
        /// DPI RenderTargetBitmap. The result is not frozen here, so it stays bound to the thread
        /// that created it.
        /// </summary>
        public static BitmapSource CreateResizedImage(ImageSource source, int width, int height)
        {
            var rect = new Rect(0, 0, width, height);

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(source, rect);
            }

            var resizedImage = new RenderTargetBitmap(
                (int)rect.Width, (int)rect.Height,
                96, 96,
                PixelFormats.Default);
            resizedImage.Render(drawingVisual);

            return resizedImage;
        }

        /// <summary>
        /// Takes no input and always returns false.
        /// </summary>
        public static bool ThumbnailCallback()
        {
            return false;
        }
    }
}
