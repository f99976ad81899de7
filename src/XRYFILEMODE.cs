/*
 * Bit flags for opening a file; both can be combined for read-write access.
 */
using System;

[Flags]
public enum XRYFILEMODE
{
    EOpenRead = 0x0001,
    EOpenWrite = 0x0002
}
