/*
 * Static helpers, most of which pass straight through to XCoreWrapper for version strings, type
 * classes and text, status messages, file extensions, languages and node names. A few do their own
 * work: MkTime turns a wrapper date structure into a DateTime, resetting out-of-range fields and
 * applying offsets; MediaTypeToStringId maps a number to one of two labels; GetTimeZonesList
 * collects the system time zone names. The class keeps no state, so the calls can be made in any
 * order.
 */
namespace XLib6
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using XTypes6;
    using XryCore;
    using XryCoreClr;
    using System.Reflection;
    using System.Collections.ObjectModel;

    public class common
    {
        public static string GetXRYVersion()
        {
            // Only major, minor and build are formatted, so the fourth (revision) part of the
            // assembly version is dropped: a version a.b.c.d gives "a.b.c".
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
        }
        public static List<string> GetXCoreVersion()
        {
            // Takes the first two entries of the wrapper's version list, calling the wrapper once
            // for each entry.
            return new List<string>() { XCoreWrapper.GetXRYVersion()[0], XCoreWrapper.GetXRYVersion()[1] };
        }
        public static XRTCLASS GetXrtClass(XRTYPEDNUM xrt)
        {
            return XCoreWrapper.GetXrtClass(xrt);
        }
        public static string GetXrtText(XRTYPEDNUM xrt)
        {
            return XCoreWrapper.GetXrtText(xrt);
        }
        public static string XrtToStringId(XRTYPEDNUM xrt)
        {
            string strStringId = string.Empty;
            // The wrapper fills the string through ref. If it never assigns it, the empty string
            // set above is returned; the other *ToStringId helpers work the same way.
            XCoreWrapper.GetXrtStringId(xrt, ref strStringId);
            return strStringId;
        }
        public static string GetStatusMessage(STATUS status)
        {
            return XCoreWrapper.GetStatusMessage(status);
        }
        public static string GetFileExtension(XRFORMAT fmt)
        {
            return XCoreWrapper.GetFileExtension(fmt);
        }
        public static bool CanLaunchMkUltra()
        {
            return (XCoreWrapper.CanLaunchMkUltra());
        }

        public static void SetLanguage(string language)
        {
            XCoreWrapper.SetLanguage(language);
        }
        public static string GetLanguageName(UInt32 index)
        {
            List<string> lstLanguages = XCoreWrapper.GetLanguageList();
            // The list is fetched again on every call. Because index is unsigned, only the upper
            // bound needs checking: an index at or above the count (3 when there are three
            // languages) returns an empty string.
            if (lstLanguages.Any() == true && index < lstLanguages.Count)
                return lstLanguages[(int)index];

            return string.Empty;
        }
        public static UInt32 GetNumberOfLanguages()
        {
            List<string> lang = XCoreWrapper.GetLanguageList();

            return (UInt32)lang.Count;
        }
        public static void InitLanguages()
        {
        }
        public static void SetXrtOverride(XRTYPEDNUM xrt, string str)
        {
            XCoreWrapper.SetXrtOverride(xrt, str);
        }
        public static NODEID GetStructuralParent(NODEID viewNodeId)
        {
            return XCoreWrapper.GetStructuralParent(viewNodeId);
        }
        public static string GetViewName(NODEID viewNodeId)
        {
            return XCoreWrapper.GetNodeName(viewNodeId);
        }
        public static string GetViewDescription(NODEID viewNodeId)
        {
            return XCoreWrapper.GetViewDescription(viewNodeId);
        }
        public static DateTime MkTime(XDATETIMEZONENAMED_EXT_CLR nTime, int hourOffset = 0, int minuteOffset = 0, int daysOffset = 0)
        {
            DateTime dLocalDate;
            try
            {
                // Fields past their limits are reset before the DateTime is built: month 13
                // becomes 1, hour 24 becomes 0, and a year at or past either 16-bit signed limit
                // becomes 1.
                if (nTime.Year >= 32767 || nTime.Year <= -32768)
                    nTime.Year = 1;
                if (nTime.Month > 12)
                    nTime.Month = 1;
                if (nTime.Day > 31)
                    nTime.Day = 1;
                if (nTime.Hour > 23)
                    nTime.Hour = 0;
                if (nTime.Minute > 59)
                    nTime.Minute = 0;
                if (nTime.Second > 59)
                    nTime.Second = 0;

                // The resets can still let invalid values through, such as month 0, day 31 in a
                // 30-day month or a negative year. The constructor then throws, and the catch
                // returns DateTime.MinValue.
                dLocalDate = new DateTime(Convert.ToInt32(nTime.Year),
                                               Convert.ToInt32(nTime.Month),
                                               Convert.ToInt32(nTime.Day),
                                               Convert.ToInt32(nTime.Hour),
                                               Convert.ToInt32(nTime.Minute),
                                               Convert.ToInt32(nTime.Second));

                // Offsets are applied hours first, then minutes, then days. A shift that leaves
                // the DateTime range also throws and ends in MinValue.
                if (hourOffset != 0)
                    dLocalDate = dLocalDate.AddHours(hourOffset);

                if (minuteOffset != 0)
                    dLocalDate = dLocalDate.AddMinutes(minuteOffset);

                if (daysOffset != 0)
                    dLocalDate = dLocalDate.AddDays(daysOffset);
            }
            catch
            {
                dLocalDate = DateTime.MinValue;
            }

            return dLocalDate;
        }
        public static string NodeIdToStringId(NODEID nodeId)
        {
            string strStringId = string.Empty;
            XCoreWrapper.GetNodeStringId(nodeId, ref strStringId);
            return strStringId;
        }
        public static string PropTypeToStringId(XPROPTYPE propType)
        {
            string strStringId = string.Empty;
            XCoreWrapper.GetPropTypeStringId(propType, ref strStringId);
            return strStringId;
        }
        public static string MediaTypeToStringId(uint mediaType)
        {
            string strStringId = string.Empty;

            // Only 0x04 maps to "BLUETOOTH"; every other value, zero included, gives "CABLE".
            if (mediaType == 0x04)
            {
                strStringId = "BLUETOOTH";
            }
            else
            {
                strStringId = "CABLE";
            }
            return strStringId;
        }
        public static List<string> GetTimeZonesList()
        {
            ReadOnlyCollection<TimeZoneInfo> sysTimeZones = TimeZoneInfo.GetSystemTimeZones();
            List<string> lstTimeZonesList = new List<string>();

            // Names are added in the order GetSystemTimeZones returns them, and only display names
            // are copied.
            foreach (TimeZoneInfo timezone in sysTimeZones)
            {
                lstTimeZonesList.Add(timezone.DisplayName);
            }
            return lstTimeZonesList;
        }
    }
}
