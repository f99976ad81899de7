// Stand-in for the core library, which can't be had: the static look-ups that src/ calls, each
// computed from its argument: classes from the value's high bits, names from the enums, views from
// the view table, texts from the XRT text table in two languages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using XryCoreClr;

namespace XryCore
{
    public static class XCoreWrapper
    {
        /// <summary>
        /// The predefined views, in their display order.
        /// </summary>
        static readonly (NODEID Id, string StringId, string Name, string Description, NODEID Parent)[] Views =
        {
            (XNodeId.XNODEID_ROOT, "ROOT", "Root", "Everything read from the device", XNodeId.XNODEID_NULL),
            (XNodeId.XNODEID_DEVICE_INFORMATION, "DEVICE_INFORMATION", "Device information", "What the device tells about itself", XNodeId.XNODEID_ROOT),
            (XNodeId.XNODEID_CONTACTS, "CONTACTS", "Contacts", "The device's address book", XNodeId.XNODEID_ROOT),
            (XNodeId.XNODEID_MESSAGES, "MESSAGES", "Messages", "Messages sent and received", XNodeId.XNODEID_ROOT),
            (XNodeId.XNODEID_PICTURES, "PICTURES", "Pictures", "Pictures stored on the device", XNodeId.XNODEID_ROOT),
            (XNodeId.XNODEID_TAGS, "TAGS", "Tags", "Items marked by the examiner", XNodeId.XNODEID_ROOT),
        };

        static readonly string[] Languages = { "English", "Français" };

        static readonly Dictionary<XRTYPEDNUM, string[]> XrtTexts = new Dictionary<XRTYPEDNUM, string[]>
        {
            { XRTYPEDNUM.XRTY_RELEVANT, new[] { "Relevant", "Pertinent" } },
            { XRTYPEDNUM.XRTY_NOT_RELEVANT, new[] { "Not relevant", "Non pertinent" } },
            { XRTYPEDNUM.XRTY_REMARKABLE, new[] { "Remarkable", "Remarquable" } },
            { XRTYPEDNUM.XRTY_ITEM_CONTACT, new[] { "Contact", "Contact" } },
            { XRTYPEDNUM.XRTY_ITEM_SMS, new[] { "SMS", "SMS" } },
            { XRTYPEDNUM.XRTY_ITEM_PICTURE, new[] { "Picture", "Image" } },
            { XRTYPEDNUM.XRTY_GROUP_PHONE_NUMBERS, new[] { "Phone numbers", "Numéros de téléphone" } },
        };

        static readonly Dictionary<STATUS, string> Messages = new Dictionary<STATUS, string>
        {
            { STATUS.S_OK, "The operation succeeded." },
            { STATUS.STATUS_INVALID_ARGUMENT, "An argument is not valid." },
            { STATUS.STATUS_NOT_FOUND, "Nothing of that name or id was found." },
            { STATUS.STATUS_WRONG_FORMAT, "The property's value is not of the format asked for." },
            { STATUS.STATUS_READ_ONLY, "The file was opened without write access." },
            { STATUS.STATUS_WRITE_FAILED, "The file could not be written." },
        };

        static readonly Dictionary<XRTYPEDNUM, string> XrtOverrides = new Dictionary<XRTYPEDNUM, string>();
        static int _language;

        /// <summary>
        /// The stand-in's own version and that of the runtime it runs on.
        /// </summary>
        public static string[] GetXRYVersion()
        {
            return new[] { typeof(XCoreWrapper).Assembly.GetName().Version.ToString(), Environment.Version.ToString() };
        }

        /// <summary>
        /// MkUltra is a separate program that can't be had here.
        /// </summary>
        public static bool CanLaunchMkUltra()
        {
            return false;
        }

        public static XRTCLASS GetXrtClass(XRTYPEDNUM xrt)
        {
            return (XRTCLASS)((uint)xrt >> 16);
        }

        public static XFMTCLASS GetXrfmtClass(XRFORMAT fmt)
        {
            return (XFMTCLASS)((uint)fmt >> 16);
        }

        public static XRFORMAT GetXrfmtFmt(XRFORMAT fmt)
        {
            return (XRFORMAT)((uint)fmt & 0xFFFF);
        }

        public static XPROPCLASS GetPropertyClass(XPROPTYPE type)
        {
            return (XPROPCLASS)((uint)type >> 16);
        }

        public static string GetXrtText(XRTYPEDNUM xrt)
        {
            if (XrtOverrides.TryGetValue(xrt, out string text))
                return text;
            return XrtTexts.TryGetValue(xrt, out string[] texts) ? texts[_language] : string.Empty;
        }

        public static void SetXrtOverride(XRTYPEDNUM xrt, string text)
        {
            XrtOverrides[xrt] = text;
        }

        public static STATUS GetXrtStringId(XRTYPEDNUM xrt, ref string stringId)
        {
            return NameOf(xrt, ref stringId);
        }

        public static STATUS GetPropTypeStringId(XPROPTYPE type, ref string stringId)
        {
            return NameOf(type, ref stringId);
        }

        static STATUS NameOf(Enum value, ref string name)
        {
            if (!Enum.IsDefined(value.GetType(), value))
                return STATUS.STATUS_NOT_FOUND;
            name = value.ToString();
            return STATUS.S_OK;
        }

        /// <summary>
        /// Unknown names leave the language as it is.
        /// </summary>
        public static void SetLanguage(string language)
        {
            int index = Array.IndexOf(Languages, language);
            if (index >= 0)
                _language = index;
        }

        public static List<string> GetLanguageList()
        {
            return Languages.ToList();
        }

        public static string GetStatusMessage(STATUS status)
        {
            return Messages.TryGetValue(status, out string message) ? message : string.Format("Unknown status 0x{0:X8}.", (uint)status);
        }

        /// <summary>
        /// The extension that a binary format is saved under, from the format's name.
        /// </summary>
        public static string GetFileExtension(XRFORMAT fmt)
        {
            return GetXrfmtClass(fmt) == XFMTCLASS.XRFMTC_BINARY ? fmt.ToString().Split('_')[0] : string.Empty;
        }

        internal static int ViewOrder(NODEID id)
        {
            int index = Array.FindIndex(Views, view => view.Id == id);
            return index < 0 ? int.MaxValue : index;
        }

        /// <summary>
        /// The view's row, or a row of nulls for an id that isn't in the table.
        /// </summary>
        static (NODEID Id, string StringId, string Name, string Description, NODEID Parent) FindView(NODEID id)
        {
            return Views.FirstOrDefault(view => view.Id == id);
        }

        public static NODEID GetStructuralParent(NODEID id)
        {
            return FindView(id).Parent;
        }

        public static string GetNodeName(NODEID id)
        {
            return FindView(id).Name ?? string.Empty;
        }

        public static string GetViewDescription(NODEID id)
        {
            return FindView(id).Description ?? string.Empty;
        }

        public static STATUS GetNodeStringId(NODEID id, ref string stringId)
        {
            string found = FindView(id).StringId;
            if (found == null)
                return STATUS.STATUS_NOT_FOUND;
            stringId = found;
            return STATUS.S_OK;
        }

        /// <summary>
        /// The type's display name, made from its name: XPROPTYPE_CONTACT_NAME gives "Contact name".
        /// </summary>
        public static string GetPropName(XryImageWrapper image, XPROPTYPE type, NODEID node = XNodeId.XNODEID_NULL)
        {
            string name = type.ToString().Replace("XPROPTYPE_", "").Replace('_', ' ').ToLowerInvariant();
            return name.Length == 0 ? name : char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        /// <summary>
        /// The value as display text: text as is, numbers in decimal, bool as Yes or No, typed
        /// numbers by GetXrtText, date-times with their offset, and bytes as their count.
        /// </summary>
        public static STATUS GetPropString(XryImageWrapper image, XryPropWrapper prop, ref string text)
        {
            switch (prop.Value)
            {
                case null: text = string.Empty; break;
                case bool flag: text = flag ? "Yes" : "No"; break;
                case XRTYPEDNUM xrt: text = GetXrtText(xrt); break;
                case DateTimeOffset time: text = time.ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture); break;
                case byte[] bytes: text = bytes.Length + " bytes"; break;
                default: text = Convert.ToString(prop.Value, CultureInfo.InvariantCulture); break;
            }
            return STATUS.S_OK;
        }

        public static STATUS GetPropXRT(XryImageWrapper image, XryPropWrapper prop, ref XRTYPEDNUM value)
        {
            return Read(prop, ref value);
        }

        public static STATUS GetPropBool(XryImageWrapper image, XryPropWrapper prop, ref bool value)
        {
            return Read(prop, ref value);
        }

        public static STATUS GetPropULong(XryImageWrapper image, XryPropWrapper prop, ref uint value)
        {
            return Read(prop, ref value);
        }

        static STATUS Read<T>(XryPropWrapper prop, ref T value)
        {
            if (!(prop?.Value is T found))
                return STATUS.STATUS_WRONG_FORMAT;
            value = found;
            return STATUS.S_OK;
        }

        /// <summary>
        /// The stored date-time moved to UTC by its stored offset.
        /// </summary>
        public static STATUS NormalizeDateTime(XryImageWrapper image, XryPropWrapper prop, ref XDATETIMEZONENAMED_EXT_CLR result)
        {
            DateTimeOffset time = default;
            STATUS status = Read(prop, ref time);
            if (status == STATUS.S_OK)
            {
                DateTime utc = time.UtcDateTime;
                result = new XDATETIMEZONENAMED_EXT_CLR { Year = utc.Year, Month = utc.Month, Day = utc.Day, Hour = utc.Hour, Minute = utc.Minute, Second = utc.Second };
            }
            return status;
        }

        /// <summary>
        /// The same instant as one sortable integer, yyyyMMddHHmmss in UTC.
        /// </summary>
        public static STATUS NormalizeDateTimeToLocalInteger(XryImageWrapper image, XryPropWrapper prop, ref long result)
        {
            DateTimeOffset time = default;
            STATUS status = Read(prop, ref time);
            if (status == STATUS.S_OK)
                result = long.Parse(time.UtcDateTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            return status;
        }
    }
}
