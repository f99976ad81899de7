/*
 * Wraps a pointer in a HandleRef that the sole constructor sets to zero. GetCPtr also maps a null
 * object to a zero handle.
 */
namespace XTypes6 {

using System;
using System.Runtime.InteropServices;

public class SwigtypePGuid {
  private readonly HandleRef swigCPtr;

  protected SwigtypePGuid() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef GetCPtr(SwigtypePGuid obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
