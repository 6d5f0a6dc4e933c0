/*
 * Fourteen-byte record: four bytes, two 16-bit values, a 32-bit Length at offset 8, then Checksum.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct ChunkInfo
{
    public Byte Red;
    public Byte Green;
    public Byte Blue;
    public Byte Alpha;
    public UInt16 Left;
    public UInt16 Top;
    public UInt32 Length;
    public UInt16 Checksum;
}
