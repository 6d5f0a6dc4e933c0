/*
 * Twenty-byte header: two 16-bit fields, three 32-bit fields from offset 4, then two 16-bit
 * fields.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct ImageHeader
{
    public ushort Type;
    public ushort Reserved;

    public UInt32 DataSize;
    public UInt32 DataOffset;

    public UInt32 Flags;

    public UInt16 Count;

    public UInt16 Extra;
}
