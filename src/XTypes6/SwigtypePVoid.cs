/*
 * Carries a HandleRef that its single constructor sets to zero. GetCPtr returns it, or a zero
 * handle when given null.
 */
namespace XTypes6 {

using System;
using System.Runtime.InteropServices;

public class SwigtypePVoid {
  private readonly HandleRef swigCPtr;

  protected SwigtypePVoid() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef GetCPtr(SwigtypePVoid obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
