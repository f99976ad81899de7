/*
 * Holds a native pointer as a HandleRef. The only constructor stores a zero handle, and GetCPtr
 * returns a zero handle for null.
 */
namespace XTypes6 {

using System;
using System.Runtime.InteropServices;

public class SwigtypePFixvectorTUnsignedLongT {
  private readonly HandleRef swigCPtr;

  protected SwigtypePFixvectorTUnsignedLongT() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef GetCPtr(SwigtypePFixvectorTUnsignedLongT obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
