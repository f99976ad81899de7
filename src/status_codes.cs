/*
 * Builds and tests 32-bit status codes. Built codes carry the warning and customer bits, the
 * facility from bit 16 up and the code's low 16 bits. Customer codes count as success unless every
 * SEVERITY_ERROR bit is set; any other code must equal SUCCESS.
 */
#pragma warning disable 1591

public struct status_codes {
  public const uint SEVERITY_WARNING = 0x80000000;
  public const uint CUSTOMER_ERROR_BIT = 0x20000000;
  public const uint FACILITY_MASK = 0x0fff0000;
  public const uint FACILITY_XSTATUS = 0x00;
  public static uint MAKESTATUS(uint _facility, uint _code) {
    // Facility 0 with code 0x12345 gives 0xA0002345, because the code's upper bits are masked off.
    return SEVERITY_WARNING | (_facility << 16) | 
        (_code & 0x0000ffff) | CUSTOMER_ERROR_BIT;
  }
  public static uint MAKEXSTATUS(uint _code) {
    return MAKESTATUS(FACILITY_XSTATUS, _code);
  }
  public static bool IS_CUSTOMER_ERROR(uint _err) {
    return (_err & CUSTOMER_ERROR_BIT) == CUSTOMER_ERROR_BIT;
  }
  public static bool IS_SUCCESS(XryCoreClr.STATUS Status) {
    return (IS_CUSTOMER_ERROR((uint)Status) ? 
        ((Status & XryCoreClr.STATUS.SEVERITY_ERROR) != XryCoreClr.STATUS.SEVERITY_ERROR) :
        (Status == XryCoreClr.STATUS.SUCCESS));
  }
}

#pragma warning restore 1591
