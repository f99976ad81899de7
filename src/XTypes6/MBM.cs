/*
 * Decodes an in-memory MBM bitmap into a WPF BitmapSource. LoadMBM calls MbmDec, which checks the
 * file and bitmap headers, reads the payload and expands whichever run-length scheme the header
 * names. MbmDec then strips row padding and fills an MBMInfo. For depths of 1, 2, 4, 8 and 12
 * bits, LoadMBM widens the pixels to 3 bytes each through ConvertTo24Bit and the palette tables,
 * then picks a pixel format and stride. The pixel bytes move between these steps in one List<byte>
 * passed by ref, and any failed check returns false with no image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace XTypes6
{
    class MBM
    {

        //////////////////////////////////
        //  MBM
        //////////////////////////////////

        #region struct and defines


        const UInt32 KDirectFileStoreLayoutUidValue = 268435511;
        /// <summary>
        /// MbmDec rejects the stream unless its first two header words equal this constant and the
        /// one above.
        /// </summary>
        const UInt32 KMultiBitmapFileImageUid = 268435522;


        /// <summary>
        /// Five words read in this order from the stream's current position; BinaryReader reads
        /// each as little-endian.
        /// </summary>
        struct mbm_header
        {
            public UInt32 epocId;
            public UInt32 mbmId;
            public UInt32 uid3;
            public UInt32 uid3checksum;
            public UInt32 trailerOffset;
        };

        /// <summary>
        /// Ten words read right after the file header. headerLength must be 40, and length counts
        /// this header plus the pixel payload that follows it.
        /// </summary>
        struct mbm_bitmap_header
        {
            public UInt32 length;
            public UInt32 headerLength;
            public UInt32 xSize;
            public UInt32 ySize;
            public UInt32 xTwips;
            public UInt32 yTwips;
            public UInt32 bitsPerPixel;
            public UInt32 imageIsColor;
            public UInt32 paletteSize;
            public UInt32 compression;
        }

        /// <summary>
        /// Results MbmDec hands to LoadMBM. LoadMBM rewrites BitDepth to 24 once it has widened the
        /// low depths.
        /// </summary>
        struct MBMInfo
        {
            public UInt32 Width;
            public UInt32 Height;
            public UInt32 BitDepth;
            public UInt32 IsColor;
            public double XDpi;
            public double YDpi;
        }


        /// <summary>
        /// Size in bytes of the ten-word bitmap header.
        /// </summary>
        const UInt32 MBM_HEADER_LENGTH = 40;

        /// <summary>
        /// Indexed by a 2-bit value, so the four rows cover every index.
        /// </summary>
        static readonly byte[,] mbm2bitPalette =
        {
		    { 0x00,0x00,0x00 },
		    { 0x55,0x55,0x55 },
		    { 0xaa,0xaa,0xaa },
		    { 0xff,0xff,0xff }
	    };
        /// <summary>
        /// Indexed by one nibble for color 4-bit images; the sixteen rows cover every nibble value.
        /// </summary>
        static readonly byte[,] mbm4bitCPalette =
	    {
		    { 0x00,0x00,0x00 },
		    { 0x55,0x55,0x55 },
		    { 0x00,0x00,0x80 },
		    { 0x00,0x80,0x80 },
		    { 0x00,0x80,0x00 },
		    { 0x00,0x00,0xff },
		    { 0x00,0xff,0x00 },
		    { 0x00,0xff,0xff },
		    { 0xff,0x00,0xff },
		    { 0xff,0x00,0x00 },
		    { 0xff,0xff,0x00 },
		    { 0x80,0x00,0x80 },
		    { 0x80,0x00,0x00 },
		    { 0x80,0x80,0x00 },
		    { 0xaa,0xaa,0xaa },
		    { 0xff,0xff,0xff }
	    };

        /// <summary>
        /// Indexed by a whole byte for color 8-bit images; there is one row for each byte value 0
        /// to 255.
        /// </summary>
        static readonly byte[,] mbm8bitCPalette =
	    {
		    { 0x00,0x00,0x00 },{0x00,0x00,0x33},{0x00,0x00,0x66},{0x00,0x00,0x99},{0x00,0x00,0xCC},{0x00,0x00,0xFF},
		    { 0x00,0x33,0x00 },{0x00,0x33,0x33},{0x00,0x33,0x66},{0x00,0x33,0x99},{0x00,0x33,0xCC},{0x00,0x33,0xFF},
		    { 0x00,0x66,0x00 },{0x00,0x66,0x33},{0x00,0x66,0x66},{0x00,0x66,0x99},{0x00,0x66,0xCC},{0x00,0x66,0xFF},
		    { 0x00,0x99,0x00 },{0x00,0x99,0x33},{0x00,0x99,0x66},{0x00,0x99,0x99},{0x00,0x99,0xCC},{0x00,0x99,0xFF},
		    { 0x00,0xCC,0x00 },{0x00,0xCC,0x33},{0x00,0xCC,0x66},{0x00,0xCC,0x99},{0x00,0xCC,0xCC},{0x00,0xCC,0xFF},
		    { 0x00,0xFF,0x00 },{0x00,0xFF,0x33},{0x00,0xFF,0x66},{0x00,0xFF,0x99},{0x00,0xFF,0xCC},{0x00,0xFF,0xFF},
			  
		    { 0x33,0x00,0x00 },{0x33,0x00,0x33},{0x33,0x00,0x66},{0x33,0x00,0x99},{0x33,0x00,0xCC},{0x33,0x00,0xFF},
		    { 0x33,0x33,0x00 },{0x33,0x33,0x33},{0x33,0x33,0x66},{0x33,0x33,0x99},{0x33,0x33,0xCC},{0x33,0x33,0xFF},
		    { 0x33,0x66,0x00 },{0x33,0x66,0x33},{0x33,0x66,0x66},{0x33,0x66,0x99},{0x33,0x66,0xCC},{0x33,0x66,0xFF},
		    { 0x33,0x99,0x00 },{0x33,0x99,0x33},{0x33,0x99,0x66},{0x33,0x99,0x99},{0x33,0x99,0xCC},{0x33,0x99,0xFF},
		    { 0x33,0xCC,0x00 },{0x33,0xCC,0x33},{0x33,0xCC,0x66},{0x33,0xCC,0x99},{0x33,0xCC,0xCC},{0x33,0xCC,0xFF},
		    { 0x33,0xFF,0x00 },{0x33,0xFF,0x33},{0x33,0xFF,0x66},{0x33,0xFF,0x99},{0x33,0xFF,0xCC},{0x33,0xFF,0xFF},

		    { 0x66,0x00,0x00 },{0x66,0x00,0x33},{0x66,0x00,0x66},{0x66,0x00,0x99},{0x66,0x00,0xCC},{0x66,0x00,0xFF},
		    { 0x66,0x33,0x00 },{0x66,0x33,0x33},{0x66,0x33,0x66},{0x66,0x33,0x99},{0x66,0x33,0xCC},{0x66,0x33,0xFF},
		    { 0x66,0x66,0x00 },{0x66,0x66,0x33},{0x66,0x66,0x66},{0x66,0x66,0x99},{0x66,0x66,0xCC},{0x66,0x66,0xFF},
		    { 0x66,0x99,0x00 },{0x66,0x99,0x33},{0x66,0x99,0x66},{0x66,0x99,0x99},{0x66,0x99,0xCC},{0x66,0x99,0xFF},
		    { 0x66,0xCC,0x00 },{0x66,0xCC,0x33},{0x66,0xCC,0x66},{0x66,0xCC,0x99},{0x66,0xCC,0xCC},{0x66,0xCC,0xFF},
		    { 0x66,0xFF,0x00 },{0x66,0xFF,0x33},{0x66,0xFF,0x66},{0x66,0xFF,0x99},{0x66,0xFF,0xCC},{0x66,0xFF,0xFF},

		    { 0x11,0x11,0x11 },{ 0x22,0x22,0x22 },{0x44,0x44,0x44},{0x55,0x55,0x55},{0x77,0x77,0x77},
		    { 0x00,0x00,0x11 },{ 0x00,0x00,0x22 },{0x00,0x00,0x44},{0x00,0x00,0x55},{0x00,0x00,0x77},
		    { 0x00,0x11,0x00 },{ 0x00,0x22,0x00 },{0x00,0x44,0x00},{0x00,0x55,0x00},{0x00,0x77,0x00},
		    { 0x11,0x00,0x00 },{ 0x22,0x00,0x00 },{0x44,0x00,0x00},{0x55,0x00,0x00},{0x77,0x00,0x00},
		    { 0x88,0x00,0x00 },{ 0xaa,0x00,0x00 },{0xbb,0x00,0x00},{0xdd,0x00,0x00},{0xee,0x00,0x00},
		    { 0x00,0x88,0x00 },{ 0x00,0xaa,0x00 },{0x00,0xbb,0x00},{0x00,0xdd,0x00},{0x00,0xee,0x00},
		    { 0x00,0x00,0x88 },{ 0x00,0x00,0xaa },{0x00,0x00,0xbb},{0x00,0x00,0xdd},{0x00,0x00,0xEE},

		    { 0x88,0x88,0x88 },{ 0xaa,0xaa,0xaa },{0xbb,0xbb,0xbb},{0xdd,0xdd,0xdd},{0xee,0xee,0xee},

		    { 0x99,0x00,0x00 },{ 0x99,0x00,0x33 },{0x99,0x00,0x66},{0x99,0x00,0x99},{0x99,0x00,0xCC},{0x99,0x00,0xFF},
		    { 0x99,0x33,0x00 },{ 0x99,0x33,0x33 },{0x99,0x33,0x66},{0x99,0x33,0x99},{0x99,0x33,0xCC},{0x99,0x33,0xFF},
		    { 0x99,0x66,0x00 },{ 0x99,0x66,0x33 },{0x99,0x66,0x66},{0x99,0x66,0x99},{0x99,0x66,0xCC},{0x99,0x66,0xFF},
		    { 0x99,0x99,0x00 },{ 0x99,0x99,0x33 },{0x99,0x99,0x66},{0x99,0x99,0x99},{0x99,0x99,0xCC},{0x99,0x99,0xFF},
		    { 0x99,0xCC,0x00 },{ 0x99,0xCC,0x33 },{0x99,0xCC,0x66},{0x99,0xCC,0x99},{0x99,0xCC,0xCC},{0x99,0xCC,0xFF},
		    { 0x99,0xFF,0x00 },{ 0x99,0xFF,0x33 },{0x99,0xFF,0x66},{0x99,0xFF,0x99},{0x99,0xFF,0xCC},{0x99,0xFF,0xFF},

		    { 0xcc,0x00,0x00 },{ 0xcc,0x00,0x33 },{0xcc,0x00,0x66},{0xcc,0x00,0x99},{0xcc,0x00,0xcc},{0xcc,0x00,0xFF},
		    { 0xcc,0x33,0x00 },{ 0xcc,0x33,0x33 },{0xcc,0x33,0x66},{0xcc,0x33,0x99},{0xcc,0x33,0xCC},{0xcc,0x33,0xFF},
		    { 0xcc,0x66,0x00 },{ 0xcc,0x66,0x33 },{0xcc,0x66,0x66},{0xcc,0x66,0x99},{0xcc,0x66,0xcc},{0xcc,0x66,0xFF},
		    { 0xcc,0x99,0x00 },{ 0xcc,0x99,0x33 },{0xcc,0x99,0x66},{0xcc,0x99,0x99},{0xcc,0x99,0xcc},{0xcc,0x99,0xFF},
		    { 0xcc,0xcc,0x00 },{ 0xcc,0xcc,0x33 },{0xcc,0xcc,0x66},{0xcc,0xcc,0x99},{0xcc,0xcc,0xcc},{0xcc,0xcc,0xFF},
		    { 0xcc,0xff,0x00 },{ 0xcc,0xff,0x33 },{0xcc,0xff,0x66},{0xcc,0xff,0x99},{0xcc,0xff,0xcc},{0xcc,0xff,0xFF},

		    { 0xff,0x00,0x00 },{ 0xff,0x00,0x33 },{0xff,0x00,0x66},{0xff,0x00,0x99},{0xff,0x00,0xcc},{0xff,0x00,0xff},
		    { 0xff,0x33,0x00 },{ 0xff,0x33,0x33 },{0xff,0x33,0x66},{0xff,0x33,0x99},{0xff,0x33,0xcc},{0xff,0x33,0xff},
		    { 0xff,0x66,0x00 },{ 0xff,0x66,0x33 },{0xff,0x66,0x66},{0xff,0x66,0x99},{0xff,0x66,0xcc},{0xff,0x66,0xff},
		    { 0xff,0x99,0x00 },{ 0xff,0x99,0x33 },{0xff,0x99,0x66},{0xff,0x99,0x99},{0xff,0x99,0xcc},{0xff,0x99,0xff},
		    { 0xff,0xcc,0x00 },{ 0xff,0xcc,0x33 },{0xff,0xcc,0x66},{0xff,0xcc,0x99},{0xff,0xcc,0xcc},{0xff,0xcc,0xff},
		    { 0xff,0xff,0x00 },{ 0xff,0xff,0x33 },{0xff,0xff,0x66},{0xff,0xff,0x99},{0xff,0xff,0xcc},{0xff,0xff,0xff}
	    };

        #endregion

        #region Helper functions

        /// <summary>
        /// Bit b is counted from the least significant bit. These three helpers drive the
        /// bit-by-bit row compaction for depths below 8.
        /// </summary>
        static byte Bitset(byte a, int b) { return (byte)(a | (1 << b)); }
        static byte Bitclr(byte a, int b) { return (byte)(a & ~(1 << b)); }
        static bool Bittest(int a, int b) { return 0 != ((a >> b) & 1); }

        /// <summary>
        /// Appends one 3-byte output pixel in slot order 0, 1, 2.
        /// </summary>
        static void PushBack(ref List<byte> buffer, ref byte[] pixel) 
        {
            buffer.Add(pixel[0]);
            buffer.Add(pixel[1]);
            buffer.Add(pixel[2]);
        }

        /// <summary>
        /// Copies one palette row into the 3-byte pixel. The index must be below the table's row
        /// count.
        /// </summary>
        static void ArrayToRGB(byte[,] ar1, int index, ref byte[] ar2)
        {
            ar2[0] = ar1[index, 0];
            ar2[1] = ar1[index, 1];
            ar2[2] = ar1[index, 2];
        }

        /// <summary>
        /// Expands packed pixels to 3 bytes each. data is replaced only after the whole conversion
        /// succeeds; an unsupported depth returns false and leaves it as it was. The capacity
        /// follows the depth: 100 bytes at 4 bits per pixel reserve 600 bytes, and 12-bit input,
        /// stored in 2 bytes per pixel, is sized as if it were 16 bits.
        /// </summary>
        static bool ConvertTo24Bit(UInt32 bitDepth, UInt32 isColor, ref List<byte> data)
        {
            byte[] pixel = new byte[3]; 
            List<byte> temp = new List<byte>();
            
            if(0xc == bitDepth)
                temp.Capacity = data.Count * 24 / 16;
            else
                temp.Capacity = (Int32)((long)data.Count * 24 / (long)bitDepth);

            switch (bitDepth)
            {
                #region 1 bitpix
                case 1:
                {
                    // Pixels come least significant bit first within each byte. A set bit becomes
                    // 255 in all three slots and a clear bit becomes 0.
                    for (int i = 0; i < data.Count*8; i++)
                    {
                        if (Bittest(data[i/8], i%8))
                        {
                            pixel[0] = pixel[1] = pixel[2] = 255;
                        }
                        else
                        {
                            pixel[0] = pixel[1] = pixel[2] = 0;
                        }

                        PushBack(ref temp, ref pixel);
                    } 
                }
                    break;
                #endregion

                #region 2 bitpix
                case 2:
                {
                    // Four pixels per byte, lowest bit pair first: 0xE4 yields palette rows 0, 1,
                    // 2, 3 in that order.
                    foreach (byte element in data)
                    {
                        ArrayToRGB(mbm2bitPalette, (element & 3), ref pixel);
                        PushBack(ref temp, ref pixel);
                        ArrayToRGB(mbm2bitPalette, ((element >> 2) & 3), ref pixel);
                        PushBack(ref temp, ref pixel);
                        ArrayToRGB(mbm2bitPalette, ((element >> 4) & 3), ref pixel);
                        PushBack(ref temp, ref pixel);
                        ArrayToRGB(mbm2bitPalette, (element >> 6), ref pixel);
                        PushBack(ref temp, ref pixel);
                    }
                }
                    break;
                #endregion

                #region 4 bitpix
                case 4:
                {
                    foreach (byte element in data)
                    {
                        // Low nibble first, then high nibble, each looked up in the 16-row table.
                        if(0 != isColor)
                        {
                            ArrayToRGB(mbm4bitCPalette, element & 0xf, ref pixel);
                            PushBack(ref temp, ref pixel);
                            ArrayToRGB(mbm4bitCPalette, (element >> 4), ref pixel);
                            PushBack(ref temp, ref pixel);
                        }
                        else
                        {
                            // For gray images each nibble is widened by copying it into both
                            // halves of a byte. Byte 0xA3 gives 0x33 here and 0xAA on the next
                            // pixel, from the high nibble.
                            pixel[0] = pixel[1] = pixel[2] = (byte)(((element & 0x0F) | ((element & 0x0F) << 4)));
                            PushBack(ref temp, ref pixel);
                            pixel[0] = pixel[1] = pixel[2] = (byte)(((element >> 4) | ((element >> 0) & 0xF0)));
                            PushBack(ref temp, ref pixel);
                        }
                    }
                }
                    break;
                #endregion

                #region 8 bitpix
                case 8:
                {
                    foreach (byte element in data)
                    {
                        if (0 != isColor)
                        {
                            ArrayToRGB(mbm8bitCPalette, element, ref pixel); 
                            PushBack(ref temp, ref pixel);
                        }
                        else
                        {
                            // Gray 8-bit input repeats the byte in all three slots.
                            pixel[0] = pixel[1] = pixel[2] = element;
                            PushBack(ref temp, ref pixel);
                        }
                    }
                }
                    break;
                #endregion

                #region 12 bitpix
                case 0xc:
                {
                        // Each pixel takes two bytes and uses three of their nibbles, widening
                        // each one; the second byte's high nibble is not read. Bytes 0x5A, 0x0C
                        // give slot 2 = 0xAA, slot 0 = 0xCC and slot 1 = 0x55.
                        for (int i = 0; i < data.Count; i += 2)
                        {
                            pixel[2] = (byte)((data[i] & 0x0f) | ((data[i] & 0x0f) << 4));
                            pixel[0] = (byte)((data[i + 1] & 0x0f) | ((data[i + 1] & 0x0f) << 4));
                            pixel[1] = (byte)((data[i] & 0xf0) | ((data[i] & 0xf0) >> 4));

                            PushBack(ref temp, ref pixel);
                        }
                }
                    break;
                #endregion

                default: return false;
            }

            data = temp;
            
            return true;
        }

        #endregion

        #region MBM decoder

        /// <summary>
        /// Parses the headers, fills mbmInfo, and leaves unpadded pixel rows in data at their
        /// stored depth. The compressed paths append to data, so LoadMBM passes an empty list.
        /// Returns false on a bad header, a short payload, a decompression overrun of the size cap,
        /// or too few bits for the image.
        /// </summary>
        static bool MbmDec(MemoryStream stream, ref MBMInfo mbmInfo, ref List<byte> data)
        {
            if (null == stream)
            {
                return false;
            }

            mbm_header hdr;
            mbm_bitmap_header bmh;

            BinaryReader bin = new BinaryReader(stream);

            hdr.epocId = bin.ReadUInt32();
            hdr.mbmId = bin.ReadUInt32();
            hdr.uid3 = bin.ReadUInt32();
            hdr.uid3checksum = bin.ReadUInt32();
            hdr.trailerOffset = bin.ReadUInt32();

            // Both identifying words must match before the bitmap header is read from the bytes
            // that follow.
            if (KDirectFileStoreLayoutUidValue != hdr.epocId || KMultiBitmapFileImageUid != hdr.mbmId)
            {
                return false;
            }

            bmh.length = bin.ReadUInt32();
            bmh.headerLength = bin.ReadUInt32();
            bmh.xSize = bin.ReadUInt32();
            bmh.ySize = bin.ReadUInt32();
            bmh.xTwips = bin.ReadUInt32();
            bmh.yTwips = bin.ReadUInt32();
            bmh.bitsPerPixel = bin.ReadUInt32();
            bmh.imageIsColor = bin.ReadUInt32();
            bmh.paletteSize = bin.ReadUInt32();
            bmh.compression = bin.ReadUInt32();

            //sanity check
            if (MBM_HEADER_LENGTH != bmh.headerLength ||
                4 < bmh.compression ||
                0 == bmh.ySize ||
                0 == bmh.xSize)
            {
                return false;
            }

            // Depth 12 is stored in two bytes per pixel later on, unlike the other depths, which
            // pack bits exactly.
            if (0x20 != bmh.bitsPerPixel && 0x18 != bmh.bitsPerPixel && 0x10 != bmh.bitsPerPixel && 0x0c != bmh.bitsPerPixel &&
                8 != bmh.bitsPerPixel && 4 != bmh.bitsPerPixel && 2 != bmh.bitsPerPixel && 1 != bmh.bitsPerPixel)
            {
                return false;
            }

            // length includes the 40-byte header, so this demands a non-empty payload. It also
            // keeps the unsigned length - 40 subtractions below from wrapping.
            if (MBM_HEADER_LENGTH >= bmh.length)
            {
                return false;
            }

            mbmInfo.Width = bmh.xSize;
            mbmInfo.Height = bmh.ySize;
            mbmInfo.BitDepth = bmh.bitsPerPixel;
            mbmInfo.IsColor = bmh.imageIsColor;

            // Twips divided by 1440 give inches, so 176 pixels over 2640 twips give 96 DPI. A zero
            // twip size falls back to 720 rather than dividing by zero.
            if (0.0 != bmh.xTwips)
            {
                mbmInfo.XDpi = (double)bmh.xSize / ((double)bmh.xTwips / 1440.0);
            }
            else
            {
                mbmInfo.XDpi = 720.0;
            }

            if (0.0 != bmh.yTwips)
            {
                mbmInfo.YDpi = (double)bmh.ySize / ((double)bmh.yTwips / 1440.0);
            }
            else
            {
                mbmInfo.YDpi = 720.0;
            }

            // The remaining stream must hold the whole payload before it is read.
            if ((long)(bmh.length - MBM_HEADER_LENGTH) > stream.Length - stream.Position)
            {
                return false;
            }

            // Upper bound on decompressed bytes: 4 bytes per pixel plus 12 per row. A 10×2 image
            // caps at 2 × (40 + 12) = 104.
            long maxDataLength = (long)bmh.ySize * ((long)bmh.xSize * 4 + 12);

            byte[] mbmBuffer = new byte[bmh.length - MBM_HEADER_LENGTH];

            UInt32 i;
            try
            {
                // A read error during this loop is caught and turns into a false result.
                for (i = 0; i < bmh.length - MBM_HEADER_LENGTH; i++)
                    mbmBuffer[i] = (byte)bin.ReadByte(); 
            }
            catch (Exception)
            {
                return false;
            }
            
            if (0 != bmh.compression)
            {
                // Scheme 2 reads byte pairs. The second byte's high nibble plus 1 is the repeat
                // count, and each repeat appends the first byte followed by the second byte's low
                // nibble. 0x34, 0x25 appends 0x34, 0x05 three times.
                if (2 == bmh.compression)
                {
                    // The loop needs two bytes per step, so an odd trailing byte is ignored.
                    for(int dataTotalCounter = 0; mbmBuffer.Length > dataTotalCounter + 1; dataTotalCounter+=2)
                    {
                        int timesToRepeat = ( mbmBuffer[dataTotalCounter + 1] >> 4 ) + 1;

                        for (UInt32 j = 0; j < timesToRepeat; j++)
                        { 
                            data.Add(mbmBuffer[dataTotalCounter]);
                            data.Add((byte)(mbmBuffer[dataTotalCounter + 1] & 0xf));
                        }   

                        if (data.Count > maxDataLength)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    var bytesPerPixel=0;
                    var i2 = 0;

                    // Only schemes 1, 3 and 4 reach here, because 0 and 2 are handled elsewhere,
                    // so bytesPerPixel is always set.
                    switch (bmh.compression)
                    {
                        case 1:
                            bytesPerPixel = 1;
                            break;
                        case 3:
                            bytesPerPixel = 2;
                            break;
                        case 4:
                            bytesPerPixel = 3;
                            break;
                    }

                    while (mbmBuffer.Length > i2 + 1)
                    {

                        byte run = mbmBuffer[i2++];

                        // A run byte with the high bit set means 256 - run pixels copied
                        // literally: 0xFE copies 2 pixels, or 4 bytes when bytesPerPixel is 2.
                        // Otherwise one pixel is repeated run + 1 times, so 0x02 writes it three
                        // times.
                        if ((run & 0x80) != 0)
                        {
                            int count = (256 - run) * bytesPerPixel;

                            // The literal bytes must lie inside the buffer before they are copied.
                            if (mbmBuffer.Length < i2 + count)
                            {
                                return false;
                            }

                            for (int j = i2; j < i2 + count; j++)
                            {
                                data.Add(mbmBuffer[j]);
                            }
                            i2 += count;
                        }
                        else
                        {
                            int count = run + 1;

                            // The single pixel to repeat must be fully present in the buffer.
                            if (mbmBuffer.Length < i2 + bytesPerPixel)
                            {
                                return false;
                            }

                            for (int j = 0; j < count; j++)
                            {
                                for (int k = i2; k < i2 + bytesPerPixel; k++)
                                {
                                    data.Add(mbmBuffer[k]);
                                }
                            }
                            i2 += bytesPerPixel;
                        }

                        // Checked after every run, so a run that would pass the cap stops decoding
                        // early.
                        if (data.Count > maxDataLength)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                // Uncompressed payloads are used as they are.
                data.Clear();
                data.AddRange(mbmBuffer);
            }


            /* line padding */
            
            

            if (8 <= bmh.bitsPerPixel)
            {
                //remove end of line padding which is added by symbian
                UInt32 padding = 0;
                // Unpadded row size in bytes: 2 per pixel for 12-bit, otherwise bits / 8. A
                // 5-pixel row at 16 bits is 10 bytes.
                UInt32 orgLineLSize; 

                if (0xc == bmh.bitsPerPixel)
                {
                    orgLineLSize = bmh.xSize * 2;
                }
                else
                {
                    orgLineLSize = (bmh.xSize * bmh.bitsPerPixel) / 8;
                }
                
                // 24-bit rows are padded to a multiple of 12 bytes: 5 pixels make 15 bytes, so
                // padding is 9 and the stored row is 24. The other depths pad to a multiple of 4,
                // so 10 bytes get padding 2.
                if (0x18 == bmh.bitsPerPixel)
                {
                    for (;  0 != ((orgLineLSize + padding) % 12); padding++)
                        ;
                    
                    while (0 != ((orgLineLSize + padding) % 4))
                        padding++;
                }
                else
                {
                    while (0 != ((orgLineLSize + padding) % 4))
                        padding++;
                }

                if (0 != padding)
                {
                    int j = 0;

                    // In-place compaction: the write index j trails the read index, and after
                    // every full unpadded row written, the read index skips the padding. The list
                    // keeps its length, so only its front holds the compacted rows.
                    for (int i2 = 0; i2 < data.Count; i2++)
                    {
                        data[j] = data[i2];
                        if (0 == ((j + 1) % orgLineLSize))
                        {
                            i2 += (int)padding;
                        }
                        j++;
                    }
                }
            }
            else
            {              
                UInt32 padding = 0;

                // Rows below 8 bits are padded in bits to a multiple of 32: 10 pixels at 1 bit use
                // 10 bits, so padding is 22.
                UInt32 bitScanWidth = bmh.xSize * bmh.bitsPerPixel;

                for (; ((long)bitScanWidth + (long)padding) % 32 != 0; padding++)
                    ;

                if (0 != padding)
                {
                    int j = 0;
                    
                    // Copies bit by bit, least significant first, and skips padding bits after
                    // each row of bitScanWidth written bits.
                    for (int i2 = 0; i2 < data.Count*8; i2++)
                    {
                        if ((Bittest(data[i2 / 8], i2 % 8)))
                        {
                            data[j / 8] = Bitset(data[j / 8], j % 8);
                        }
                        else
                        {
                            data[j / 8] = Bitclr(data[j / 8], j % 8);
                        }

                        if (0 == ((j + 1) % bitScanWidth))
                        {
                            i2 += (int)padding;
                        }

                        j++;
                    }
                }
            }

            // The data must hold at least width × height × depth bits. A 10×2 image at 4 bits
            // needs 80 bits, or 10 bytes.
            if (((double)data.Count * 8) < ((double)mbmInfo.Width * mbmInfo.Height * mbmInfo.BitDepth))    
            {
                return false;
            }
            
            return true;
        }

        #endregion

        /// <summary>
        /// pRetImage stays null on any failure. The stream is read from its current position.
        /// </summary>
        public static bool LoadMBM(out BitmapSource pRetImage, MemoryStream stream)
        {
            pRetImage = null;

            if (null == stream)
            {
                return false;
            }

            List<byte> data = new List<byte>();

            MBMInfo mbmInfo = new MBMInfo();

            if (false == MbmDec(stream, ref mbmInfo, ref data))
            {
                return false;
            }

            PixelFormat pxf;
            int stride;
     
            switch (mbmInfo.BitDepth)
            {
                case 1:
                case 2:
                case 4:
                case 8:
                case 0xC:
                    // Depths below 16 are widened to 3 bytes per pixel, so the stride is width × 3
                    // and matches the rows ConvertTo24Bit produced.
                    if (false == ConvertTo24Bit(mbmInfo.BitDepth, mbmInfo.IsColor, ref data))
                    {
                        return false;
                    }

                    mbmInfo.BitDepth = 24;
                    stride = (int)mbmInfo.Width * 3;
                    pxf = PixelFormats.Bgr24; 
                    break;
                // 16-, 24- and 32-bit data is passed on without conversion, with the stride set to
                // width times bytes per pixel.
                case 0x10: pxf = PixelFormats.Bgr565; stride = (int)mbmInfo.Width * 2; break;
                case 0x18: pxf = PixelFormats.Bgr24; stride = (int)mbmInfo.Width * 3; break;
                case 0x20: pxf = PixelFormats.Bgr32; stride = (int)mbmInfo.Width * 4; break;
                default:
                    return false;
            }

            byte[] pixels = data.ToArray();
            // No palette is given, because every format chosen here carries its color in each
            // pixel.
            BitmapSource ret = BitmapSource.Create((Int32)mbmInfo.Width, (Int32)mbmInfo.Height, mbmInfo.XDpi, mbmInfo.YDpi, pxf, null, pixels, stride);
            
            pRetImage = ret;

            return true;
        }


    }
}
