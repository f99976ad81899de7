using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace XTypes6.Tests
{
    /// <summary>
    /// WPF does not run here, so a Symbian MBM picture is taken as far as LoadMBM takes it before
    /// it hands the pixels to WPF: the decoder, then the conversion to 24 bits.
    /// </summary>
    public class PictureTests
    {
        static readonly Type Mbm = typeof(GfxFmt).Assembly.GetType("XTypes6.MBM");

        static List<byte> Decode(uint width, uint height, uint bitsPerPixel, uint isColor, byte[] rows)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (uint word in new uint[] { 268435511, 268435522, 0, 0, 0, 40 + (uint)rows.Length, 40, width, height, 0, 0, bitsPerPixel, isColor, 0, 0 })
                writer.Write(word);
            writer.Write(rows);
            stream.Position = 0;

            var args = new object[] { stream, Activator.CreateInstance(Mbm.GetNestedType("MBMInfo", BindingFlags.NonPublic)), new List<byte>() };
            Assert.True((bool)Mbm.GetMethod("MbmDec", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args));
            args = new object[] { bitsPerPixel, isColor, args[2] };
            Assert.True((bool)Mbm.GetMethod("ConvertTo24Bit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args));
            return (List<byte>)args[2];
        }

        [Fact]
        public void Mbm_DropsTheRowPaddingAndMapsThePalette()
        {
            // 20 pixels of 2 bits are 40 bits a row, stored padded to 64: grey 0x55, then grey 0xAA.
            byte[] rows = { 0x55, 0x55, 0x55, 0x55, 0x55, 0, 0, 0, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0, 0, 0 };
            var grey = Enumerable.Repeat((byte)0x55, 60).Concat(Enumerable.Repeat((byte)0xAA, 60));
            Assert.Equal(grey, Decode(20, 2, 2, 0, rows).Take(120));

            // Entry 9 of the 16-colour palette is blue, stored blue, green, red.
            Assert.Equal(new byte[] { 0xFF, 0, 0, 0xFF, 0, 0 }, Decode(8, 1, 4, 1, new byte[] { 0x99, 0, 0, 0 }).Take(6));
        }
    }
}
