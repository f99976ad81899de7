/*
 * Four fields laid out in order with 4-byte packing for marshaling; Data4 marshals inline as
 * exactly eight bytes.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public class XryGuid {
  public uint Data1;
  public ushort Data2;
  public ushort Data3;
  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  public byte[] Data4;
}
