/*
 * Keeps a readonly HandleRef that its one constructor sets to a zero pointer. GetCPtr gives a zero
 * handle for a null argument.
 */
namespace XTypes6 {

using System;
using System.Runtime.InteropServices;

public class SwigtypePPropertyTripletT {
  private readonly HandleRef swigCPtr;

  protected SwigtypePPropertyTripletT() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef GetCPtr(SwigtypePPropertyTripletT obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
