using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// Two 4-byte fields make each SizeValue 8 bytes with no padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct SizeValue
{
    /// <summary>
    /// W
    /// </summary>
    public UInt32 Width;

    /// <summary>
    /// H
    /// </summary>
    public UInt32 Height;
}
