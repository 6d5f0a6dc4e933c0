/*
 * Byte-packed record whose pointers follow the 32-bit fields directly, without alignment padding.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct WindowState
{
    public Boolean IsEnabled;
    public UInt32 Flags;
    public UInt32 Size;
    public IntPtr Handle;
    public IntPtr Context;
}
