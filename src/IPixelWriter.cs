using System.Drawing;
using System.Drawing.Imaging;

public interface IPixelWriter
{
    /// <summary>
    /// The memory behind pixel must stay locked or pinned for the whole call.
    /// </summary>
    unsafe void WritePixels(byte* pixel, int bitsPerPixel, int bytesPerScanline, byte lineMask, int width, int height, int scanlineIncr, Color color);
}
