/*
 * Marshals to 3,604 bytes: a 20-byte header followed by 256 fourteen-byte items.
 */
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct EntryBuffer
{
    public ExtendedHeader Header;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public ChunkInfo[] Items;
}
