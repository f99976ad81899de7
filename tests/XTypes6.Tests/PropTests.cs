/*
 * Checks how XProp values from the sample phone image read back: as text, as typed numbers, as UTC
 * timestamps and as raw bytes, and how common.MkTime clamps dates. Each helper call opens a new
 * copy of the sample file, so a test can change a value through DataString without touching other
 * tests. Node 200 is a message with text and time, 201 a second message, 300 a file and 400 a tag.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using XLib6;
using XryCore;
using XryCoreClr;
using Xunit;

namespace XTypes6.Tests
{
    public class PropTests
    {
        static XProp Property(uint node, XPROPTYPE type)
        {
            // Each call goes through Sample.Phone, so two calls in one test read two separate
            // images and changes made to one property are not seen in the other.
            return Sample.Phone().GetNodeById((NODEID)node).GetProperty(type);
        }

        [Fact]
        public void Property_ShowsItsValueAsText()
        {
            XProp text = Property(200, XPROPTYPE.XPROPTYPE_MESSAGE_TEXT);
            Assert.Equal("Meet at the station at ten.", text.ShortText);
            Assert.Equal(text.ShortText, text.ToString());
            Assert.Equal(text.ShortText, text.toString);
            Assert.Equal(text.ShortText, text.DataString);
            Assert.Equal("Meet", text.ToLimitedString(4));
            Assert.Equal("Message text", text.GetName(XNodeId.XNODEID_MESSAGES));
            Assert.True(text.HasTextRepresentation());
            Assert.False(Property(300, XPROPTYPE.XPROPTYPE_FILE_DATA).HasTextRepresentation());
        }

        [Fact]
        public void ShortText_JoinsLinesAndCutsAt600()
        {
            XProp text = Property(200, XPROPTYPE.XPROPTYPE_MESSAGE_TEXT);
            // Setting DataString replaces the value that ShortText, toString and ToNumber read
            // afterwards.
            text.DataString = "first" + Environment.NewLine + "second";
            Assert.Equal("first second", text.ShortText);
            Assert.Equal("first" + Environment.NewLine + "second", text.toString);
            // 700 characters check both limits: ShortText stops at 600 and toLimitedString at 200.
            text.DataString = new string('x', 700);
            Assert.Equal(600, text.ShortText.Length);
            Assert.Equal(200, text.toLimitedString.Length);
        }

        [Fact]
        public void Property_ReadsSizesAndTypedValues()
        {
            // 1572864 is 1.5 × 1024 × 1024, so the stored size is read in binary units.
            Assert.Equal(1572864, Property(300, XPROPTYPE.XPROPTYPE_FILE_SIZE).ToNumber);
            Assert.True(Property(400, XPROPTYPE.XPROPTYPE_TAG_COLOR).GetUintValue(out uint argb));
            Assert.Equal(0xFFFF0000u, argb);

            XProp kind = Property(300, XPropType.XPROPTYPE_NODE_XRT);
            Assert.Equal(XRTYPEDNUM.XRTY_ITEM_PICTURE, kind.GetXrtValue());
            Assert.Equal(XRFORMAT.xrt, kind.GetFormat());
            Assert.Equal(XPropType.XPROPTYPE_NODE_XRT, kind.GetPropertyType());
            Assert.Equal(XPropType.XPROPTYPE_NODE_XRT, kind.PropType);
            // After SetBoolValue, GetBoolValue succeeds on the XRT-format property.
            kind.SetBoolValue(true);
            Assert.True(kind.GetBoolValue(out bool flag));
        }

        [Fact]
        public void TypedReads_OfAnotherFormatFail()
        {
            // The message text is not in a numeric format, so every typed read fails, and
            // GetXrtValue gives zero instead of throwing.
            XProp text = Property(200, XPROPTYPE.XPROPTYPE_MESSAGE_TEXT);
            Assert.False(text.GetUintValue(out uint number));
            Assert.False(text.GetBoolValue(out bool flag));
            Assert.Equal((XRTYPEDNUM)0, text.GetXrtValue());
        }

        [Fact]
        public void ToNumber_ScalesByUnitAndReadsOnlyTheLeadingNumber()
        {
            XProp size = Property(300, XPROPTYPE.XPROPTYPE_FILE_SIZE);
            // The units are powers of 1024: "2 KB" is 2 × 1024 = 2048 and "3 GB" is 3 × 1024³ =
            // 3221225472; in "12 MB/20 MB" only the leading 12 MB counts, and text that does not
            // start with a number gives 0.
            var cases = new[] { ("700", 700L), ("2 KB", 2048L), ("3 GB", 3221225472L), ("12 MB/20 MB", 12582912L), ("about 5 MB", 0L) };
            foreach (var (text, bytes) in cases)
            {
                size.DataString = text;
                Assert.Equal(bytes, size.ToNumber);
            }
        }

        [Fact]
        public void Timestamps_AreMovedToUtcByTheirOffset_AndSortSo()
        {
            XImage phone = Sample.Phone();
            XProp first = phone.GetNodeById((NODEID)200).GetProperty(XPROPTYPE.XPROPTYPE_MESSAGE_TIME);
            XProp second = phone.GetNodeById((NODEID)201).GetProperty(XPROPTYPE.XPROPTYPE_MESSAGE_TIME);

            var utc = new XDATETIMEZONENAMED_EXT_CLR();
            Assert.True(first.GetNormalizedTimeStamp(ref utc));
            // The first message was sent at 10:00 at +02:00, so its UTC time is 08:00.
            Assert.Equal((2024, 5, 1, 8, 0), (utc.Year, utc.Month, utc.Day, utc.Hour, utc.Minute));
            // ToNormalizedTime uses DateTime.ToString, so this comparison follows the current
            // culture.
            Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0).ToString(), first.ToNormalizedTime);

            // 10:00 at +02:00 comes before 09:30 at -01:00.
            long firstNumber = 0;
            Assert.True(first.GetNormalizedTimeStampAsLocalInteger(ref firstNumber));
            Assert.Equal(firstNumber, first.SortTimeToNumber);
            // The second message, 09:30 at -01:00, is 10:30 UTC, so its sort number is larger.
            Assert.True(second.SortTimeToNumber > firstNumber);

            XProp text = phone.GetNodeById((NODEID)200).GetProperty(XPROPTYPE.XPROPTYPE_MESSAGE_TEXT);
            // A property with no timestamp fails the conversion; ToNormalizedTime then shows the
            // plain text and SortTimeToNumber gives 0.
            Assert.False(text.GetNormalizedTimeStamp(ref utc));
            Assert.Equal(text.ToString(), text.ToNormalizedTime);
            Assert.Equal(0, text.SortTimeToNumber);
        }

        [Fact]
        public void MkTime_ClampsOutOfRangeFieldsAndAddsTheOffsets()
        {
            var time = new XDATETIMEZONENAMED_EXT_CLR { Year = 40000, Month = 13, Day = 32, Hour = 24, Minute = 60, Second = 60 };
            // Every field out of range falls to its lowest value, giving 1 January of year 1; the
            // offsets then move it by one day, one hour and thirty minutes.
            Assert.Equal(new DateTime(1, 1, 2, 1, 30, 0), common.MkTime(time, 1, 30, 1));
            Assert.Equal(DateTime.MinValue, common.MkTime(new XDATETIMEZONENAMED_EXT_CLR { Year = 2023, Month = 2, Day = 30 }));
            // An invalid date, or one clamped to the first day, is not moved below the minimum.
            Assert.Equal(DateTime.MinValue, common.MkTime(new XDATETIMEZONENAMED_EXT_CLR { Year = 2023, Month = 2, Day = 30 }, -1));
            Assert.Equal(DateTime.MinValue, common.MkTime(time, 0, -30));
        }

        [Fact]
        public void Property_GivesItsRawBytes()
        {
            XProp data = Property(300, XPROPTYPE.XPROPTYPE_FILE_DATA);
            byte[] wbmp = { 0, 0, 8, 2, 0xFF, 0x00 };
            // The data is a tiny WBMP: type 0, header 0, width 8, height 2, then one byte for each
            // row.
            Assert.Equal(wbmp, data.ToStream().ToArray());
            Assert.Equal(wbmp, data.ToStream(true).ToArray());

            IStream stream = data.ToIStream();
            stream.Stat(out STATSTG stat, 0);
            Assert.Equal(wbmp.Length, stat.cbSize);
            var buffer = new byte[16];
            // The buffer is larger than the data, so only the first six bytes are compared.
            stream.Read(buffer, buffer.Length, IntPtr.Zero);
            Assert.Equal(wbmp, buffer.Take(wbmp.Length));
        }
    }
}
