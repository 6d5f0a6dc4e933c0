/*
 * Three 16-bit fields then a ChunkInfo at offset 6, totaling 20 bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct ExtendedHeader
{
    public UInt16 Version;

    public UInt16 Flags;

    public UInt16 Count;

    public ChunkInfo Info;
}
