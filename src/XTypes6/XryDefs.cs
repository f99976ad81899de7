/*
 * Static helpers, named like C macros, that pass format and property-type queries straight to
 * XCoreWrapper and return its answer unchanged.
 */
using XryCoreClr;

namespace XTypes6
{
    public class XryDefs
    {
        public static XFMTCLASS GET_XRFMT_CLASS( XRFORMAT xrf )
        {
            return XryCore.XCoreWrapper.GetXrfmtClass( xrf );
        }

        public static XPROPCLASS GET_PT_CLASS( XPROPTYPE propType )
        {
            return XryCore.XCoreWrapper.GetPropertyClass( propType );
        }

        public static XRFORMAT GET_XRFMT_FMT( XRFORMAT xrf )
        {
            return XryCore.XCoreWrapper.GetXrfmtFmt( xrf );
        }
    }
}
