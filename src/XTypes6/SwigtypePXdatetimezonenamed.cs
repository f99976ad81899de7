/*
 * Stores a readonly HandleRef that is zero once the only constructor runs. GetCPtr returns it, or
 * a zero handle for a null object.
 */
namespace XTypes6 {

using System;
using System.Runtime.InteropServices;

public class SwigtypePXdatetimezonenamed {
  private readonly HandleRef swigCPtr;

  protected SwigtypePXdatetimezonenamed() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef GetCPtr(SwigtypePXdatetimezonenamed obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
