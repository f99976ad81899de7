// Stand-in for the core library, which can't be had: one property, with its id, type, format, map
// and value. The value's kind follows the format's class: text, number (uint), bool, typed number,
// date-time with its offset (DateTimeOffset), or bytes.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Xml.Linq;
using XryCoreClr;
using XryCoreTypes;

namespace XryCore
{
    public class XryPropWrapper
    {
        readonly XPROPID _id;
        readonly XPROPTYPE _type;
        readonly MapId _map;
        XRFORMAT _format;

        internal object Value { get; private set; }

        internal XryPropWrapper(XPROPID id, XPROPTYPE type, MapId map)
        {
            _id = id;
            _type = type;
            _map = map;
        }

        public XPROPID GetId()
        {
            return _id;
        }

        public new XPROPTYPE GetType()
        {
            return _type;
        }

        public XRFORMAT GetFormat()
        {
            return _format;
        }

        public STATUS SetString(string text)
        {
            return Set(XRFORMAT.text, text);
        }

        public STATUS SetBool(bool value)
        {
            return Set(XRFORMAT.boolean, value);
        }

        public STATUS SetTypedNum(XRTYPEDNUM value)
        {
            return Set(XRFORMAT.xrt, value);
        }

        /// <summary>
        /// Takes a format whose class holds bytes: binary or one of the classes after it.
        /// </summary>
        public STATUS SetData(XRFORMAT format, byte[] data)
        {
            if (XCoreWrapper.GetXrfmtClass(format) < XFMTCLASS.XRFMTC_BINARY)
                return STATUS.STATUS_INVALID_ARGUMENT;
            return Set(format, data);
        }

        internal STATUS Set(XRFORMAT format, object value)
        {
            if (value == null)
                return STATUS.STATUS_INVALID_ARGUMENT;
            _format = format;
            Value = value;
            return STATUS.S_OK;
        }

        /// <summary>
        /// A memory stream needs no disposing, so the flag makes no difference here.
        /// </summary>
        public MemoryStream ToStream(XryImageWrapper image, bool canIRememberToDisposeIt)
        {
            return new MemoryStream(Bytes(image), false);
        }

        public object ToStream(XryImageWrapper image)
        {
            var stream = new MemoryStream();
            byte[] bytes = Bytes(image);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            return new ComStream(stream);
        }

        /// <summary>
        /// Stored bytes as they are; any other value as the UTF-8 of its display text.
        /// </summary>
        byte[] Bytes(XryImageWrapper image)
        {
            if (Value is byte[] bytes)
                return bytes;
            string text = string.Empty;
            XCoreWrapper.GetPropString(image, this, ref text);
            return Encoding.UTF8.GetBytes(text);
        }

        internal static XryPropWrapper FromXml(XElement element)
        {
            var prop = new XryPropWrapper((XPROPID)(uint)element.Attribute("id"),
                (XPROPTYPE)Enum.Parse(typeof(XPROPTYPE), (string)element.Attribute("type")),
                (MapId)Enum.Parse(typeof(MapId), (string)element.Attribute("map") ?? "MAPID_DEFAULT"));
            var format = (XRFORMAT)Enum.Parse(typeof(XRFORMAT), (string)element.Attribute("format") ?? "none");
            string text = element.Value;
            switch (XCoreWrapper.GetXrfmtClass(format))
            {
                case XFMTCLASS.XRFMTC_NONE: break;
                case XFMTCLASS.XRFMTC_TEXT: prop.Set(format, text); break;
                case XFMTCLASS.XRFMTC_NUMBER: prop.Set(format, uint.Parse(text, CultureInfo.InvariantCulture)); break;
                case XFMTCLASS.XRFMTC_BOOL: prop.Set(format, bool.Parse(text)); break;
                case XFMTCLASS.XRFMTC_TYPEDNUM: prop.Set(format, Enum.Parse(typeof(XRTYPEDNUM), text)); break;
                case XFMTCLASS.XRFMTC_DATE_TIME: prop.Set(format, DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)); break;
                default: prop.Set(format, Convert.FromBase64String(text)); break;
            }
            return prop;
        }

        internal XElement ToXml()
        {
            string text = Value is byte[] bytes ? Convert.ToBase64String(bytes)
                : Value is DateTimeOffset time ? time.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture)
                : Convert.ToString(Value, CultureInfo.InvariantCulture);
            return new XElement("prop", new XAttribute("id", (uint)_id), new XAttribute("type", _type),
                new XAttribute("format", _format), new XAttribute("map", _map), text);
        }

        /// <summary>
        /// A COM stream over a copy of the value's bytes. The copy lives in memory, so there is
        /// nothing to commit, revert or lock.
        /// </summary>
        sealed class ComStream : IStream
        {
            readonly MemoryStream _stream;

            public ComStream(MemoryStream stream)
            {
                _stream = stream;
            }

            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                Report(pcbRead, _stream.Read(pv, 0, cb));
            }

            public void Write(byte[] pv, int cb, IntPtr pcbWritten)
            {
                _stream.Write(pv, 0, cb);
                Report(pcbWritten, cb);
            }

            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
            {
                long position = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
                if (plibNewPosition != IntPtr.Zero)
                    Marshal.WriteInt64(plibNewPosition, position);
            }

            public void SetSize(long libNewSize)
            {
                _stream.SetLength(libNewSize);
            }

            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
            {
                var buffer = new byte[Math.Min(cb, _stream.Length - _stream.Position)];
                int read = _stream.Read(buffer, 0, buffer.Length);
                // The written count that pstm reports is not asked for (IntPtr.Zero is passed), so
                // pcbWritten gets the number of bytes read, and all of them are taken as written.
                pstm.Write(buffer, read, IntPtr.Zero);
                if (pcbRead != IntPtr.Zero)
                    Marshal.WriteInt64(pcbRead, read);
                if (pcbWritten != IntPtr.Zero)
                    Marshal.WriteInt64(pcbWritten, read);
            }

            public void Commit(int grfCommitFlags)
            {
            }

            public void Revert()
            {
            }

            public void LockRegion(long libOffset, long cb, int dwLockType)
            {
            }

            public void UnlockRegion(long libOffset, long cb, int dwLockType)
            {
            }

            public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
            {
                // grfStatFlag is ignored. Only the type and size are set; the name, times, mode
                // and the other fields stay at their defaults.
                pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { type = 2, cbSize = _stream.Length };
            }

            public void Clone(out IStream ppstm)
            {
                var copy = new MemoryStream();
                _stream.WriteTo(copy);
                copy.Position = _stream.Position;
                ppstm = new ComStream(copy);
            }

            static void Report(IntPtr count, int value)
            {
                if (count != IntPtr.Zero)
                    Marshal.WriteInt32(count, value);
            }
        }
    }
}
