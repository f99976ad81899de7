// Stand-in for the core library, which can't be had: the types that src/ uses, written from its
// callers. XRFORMAT, XPROPTYPE and XRTYPEDNUM values carry their class in their high 16 bits.
using System;
using System.Collections.Generic;

namespace XryCoreClr
{
    public enum STATUS : uint
    {
        S_OK = 0,
        STATUS_OK = 0,
        SUCCESS = 0,
        SEVERITY_ERROR = 0xC0000000,
        STATUS_INVALID_ARGUMENT = 0xC000000D,
        STATUS_NOT_FOUND = 0xE0000001,
        STATUS_WRONG_FORMAT = 0xE0000002,
        STATUS_READ_ONLY = 0xE0000003,
        STATUS_WRITE_FAILED = 0xE0000004,
    }

    public enum XFMTCLASS : uint
    {
        XRFMTC_NONE, XRFMTC_TEXT, XRFMTC_NUMBER, XRFMTC_BOOL, XRFMTC_TYPEDNUM, XRFMTC_DATE_TIME,
        XRFMTC_BINARY, XRFMTC_CONTACT, XRFMTC_IODATA, XRFMTC_LOCATION, XRFMTC_USERDATA,
        XRFMTC_USER_APP, XRFMTC_USRPROP,
    }

    public enum XRFORMAT : uint
    {
        none = 0,
        text = 0x10001,
        uint32 = 0x20001,
        boolean = 0x30001,
        xrt = 0x40001,
        datetime = 0x50001,
        bin = 0x60001,
        png_bit = 0x60002,
        wbmp = 0x60003,
        mbm = 0x60004,
        tag_desc = 0xA0001,
    }

    public enum XPROPCLASS : uint
    {
        XPC_NONE, XPC_NODE, XPC_DEVICE, XPC_CONTACT, XPC_MESSAGE, XPC_FILE, XPC_TAG,
    }

    public enum XPROPTYPE : uint
    {
        XPROPTYPE_NULL = 0,
        XPROPTYPE_NODE_XRT = 0x10001,
        XPROPTYPE_NODE_RELEVANCE = 0x10002,
        XPROPTYPE_NODE_COMMENT = 0x10003,
        XPROPTYPE_DEVICE_PRODUCT_NAME = 0x20001,
        XPROPTYPE_CONTACT_NAME = 0x30001,
        XPROPTYPE_CONTACT_PHONE_NUMBER = 0x30002,
        XPROPTYPE_MESSAGE_TEXT = 0x40001,
        XPROPTYPE_MESSAGE_TIME = 0x40002,
        XPROPTYPE_FILE_DATA = 0x50001,
        XPROPTYPE_FILE_SIZE = 0x50002,
        XPROPTYPE_TAG_TITLE = 0x60001,
        XPROPTYPE_TAG_COLOR = 0x60002,
        XPROPTYPE_TAG_ICON = 0x60003,
    }

    public enum XRTCLASS : uint
    {
        XRTC_NONE, XRTC_RELEVANCE, XRTC_ITEM, XRTC_GROUP,
    }

    public enum XRTYPEDNUM : uint
    {
        XRTY_RELEVANT = 0x10001,
        XRTY_NOT_RELEVANT = 0x10002,
        XRTY_REMARKABLE = 0x10003,
        XRTY_ITEM_CONTACT = 0x20001,
        XRTY_ITEM_SMS = 0x20002,
        XRTY_ITEM_PICTURE = 0x20003,
        XRTY_GROUP_PHONE_NUMBERS = 0x30001,
    }

    public enum NODEID : uint
    {
    }

    public enum XPROPID : uint
    {
    }

    /// <summary>
    /// A date and time with its offset from UTC in minutes.
    /// </summary>
    public struct XDATETIMEZONENAMED_EXT_CLR
    {
        public int Year;
        public int Month;
        public int Day;
        public int Hour;
        public int Minute;
        public int Second;
        public int OffsetMinutes;
    }

    public interface XryNodeIfcClr
    {
        NODEID GetId();
    }

    public interface XryImageIfcClr_4_1
    {
        XryNodeIfcClr AcquirePredefNode(NODEID id);
        XryNodeIfcClr GetNode(NODEID id);
        XryCore.XryPropWrapper GetProperty(NODEID node, XPROPTYPE type);
    }

    public interface XryImageIfcClr_5_3 : XryImageIfcClr_4_1
    {
        Guid GetGuid();
    }

    public interface XryImageIfcClr_6_0 : XryImageIfcClr_5_3
    {
        void GetChildViews(NODEID node, List<NODEID> result);
    }

    public interface XryImageIfcClr_6_3 : XryImageIfcClr_6_0
    {
        void GetChildViewsOrdered(NODEID node, List<NODEID> result);
    }

    public interface XryImageIfcClr_6_14 : XryImageIfcClr_6_3
    {
        ulong GetNodeCount();
        void GetPropertiesOfClass(XPROPCLASS cls, List<XPROPID> result);
        void GetPropertiesOfType(XPROPTYPE type, List<XPROPID> result);
        NODEID GetImpliedOwner(XPROPID prop);
        void EditTag(NODEID tag, UserCollectionDescClr desc);
        void ClearTag(NODEID tag);
        void DeleteTag(NODEID tag);
        void TagItem(NODEID node, NODEID tag);
        void UntagItem(NODEID node, NODEID tag);
    }

    public interface XryImageIfcClr_6_15 : XryImageIfcClr_6_14
    {
        bool DeleteNode(NODEID node);
        bool DeleteProperty(XPROPID prop);
    }

    public interface XryFileIfcClr_6_13
    {
        XryImageIfcClr_6_15 GetImage(ulong index);
    }

    public interface XryFileIfcClr_6_14 : XryFileIfcClr_6_13
    {
        ulong GetFlags();
        STATUS Save();
        STATUS SaveAs(string path, bool switchToNewFile);
    }

    /// <summary>
    /// What a tag shows: its title, its colour as ARGB, and its icon in the given format.
    /// </summary>
    public class UserCollectionDescClr
    {
        public readonly string Title;
        public readonly uint Argb;
        public readonly byte[] Icon;
        public readonly XRFORMAT Format;

        public UserCollectionDescClr(string title, uint argb, byte[] icon, XRFORMAT format)
        {
            Title = title;
            Argb = argb;
            Icon = icon;
            Format = format;
        }
    }
}

namespace XryCoreTypes
{
    public enum MapId
    {
        MAPID_DEFAULT = 0,
        MAPID_USERDATA = 1,
    }
}

namespace XryCore
{
    using XryCoreClr;

    public static class XNodeId
    {
        public const NODEID XNODEID_NULL = 0;
        public const NODEID XNODEID_ROOT = (NODEID)1;
        public const NODEID XNODEID_DEVICE_INFORMATION = (NODEID)2;
        public const NODEID XNODEID_CONTACTS = (NODEID)3;
        public const NODEID XNODEID_MESSAGES = (NODEID)4;
        public const NODEID XNODEID_PICTURES = (NODEID)5;
        public const NODEID XNODEID_TAGS = (NODEID)6;
    }

    public static class XPropType
    {
        public const XPROPTYPE XPROPTYPE_NULL = XPROPTYPE.XPROPTYPE_NULL;
        public const XPROPTYPE XPROPTYPE_NODE_XRT = XPROPTYPE.XPROPTYPE_NODE_XRT;
        public const XPROPTYPE XPROPTYPE_NODE_RELEVANCE = XPROPTYPE.XPROPTYPE_NODE_RELEVANCE;
        public const XPROPTYPE XPROPTYPE_NODE_COMMENT = XPROPTYPE.XPROPTYPE_NODE_COMMENT;
        public const XPROPTYPE XPROPTYPE_DEVICE_PRODUCT_NAME = XPROPTYPE.XPROPTYPE_DEVICE_PRODUCT_NAME;
    }

    public static class XRTypedNum
    {
        public const XRTYPEDNUM XRTYPEDNUM_NONE = 0;
    }

    public static class XRFormat
    {
        public const XRFORMAT XRFORMAT_TITLE_DESC_COLOR_ICON16 = XRFORMAT.tag_desc;
    }

    /// <summary>
    /// A tag description made from a WPF colour.
    /// </summary>
    public class UserCollectionDesc_NET : UserCollectionDescClr
    {
        public UserCollectionDesc_NET(string title, System.Windows.Media.Color color, byte[] icon, XRFORMAT format)
            : base(title, (uint)color.A << 24 | (uint)color.R << 16 | (uint)color.G << 8 | color.B, icon, format)
        {
        }
    }
}
