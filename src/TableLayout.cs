/*
 * Fixed 224-byte record of blittable fields: scalars occupy the first 96 bytes and sixteen 8-byte
 * SizeValue cells the rest.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

// Bởi vì Struct Alignment = 2.
[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct TableLayout
{
    public UInt16 Id;

    public Byte Mode;

    public Byte Style;

    /// <summary>
    /// Two single bytes after Id bring Width to offset 4, keeping later 32-bit fields four-aligned.
    /// </summary>
    public UInt32 Width;

    public UInt32 Height;

    public UInt32 Left;

    public UInt32 Top;

    public UInt32 Right;

    public UInt32 Bottom;

    public UInt32 Spacing;

    public UInt32 Margin;

    public UInt32 Padding;

    public UInt16 Weight;

    public UInt16 Depth;

    public UInt16 Rows;

    public UInt16 Columns;

    public UInt16 Kind;

    public UInt16 Group;

    /// <summary>
    /// Offset sits at byte 52, following six 16-bit fields from offset 40.
    /// </summary>
    public UInt32 Offset;

    public UInt32 Length;

    public UInt32 Capacity;

    public UInt32 Limit;

    public UInt16 Index;

    public UInt16 Slot;

    public UInt32 BaseValue;

    public UInt32 Extent;

    public UInt32 Anchor;

    public UInt32 Origin;

    public UInt32 Tag;
    public UInt32 Checksum;

    /// <summary>
    /// Sixteen separate fields rather than an array keep the struct blittable; Cell00 starts at
    /// byte 96.
    /// </summary>
    public SizeValue Cell00;
    public SizeValue Cell01;
    public SizeValue Cell02;
    public SizeValue Cell03;
    public SizeValue Cell04;
    public SizeValue Cell05;
    public SizeValue Cell06;
    public SizeValue Cell07;
    public SizeValue Cell08;
    public SizeValue Cell09;
    public SizeValue Cell10;
    public SizeValue Cell11;
    public SizeValue Cell12;
    public SizeValue Cell13;
    public SizeValue Cell14;
    public SizeValue Cell15;
}
