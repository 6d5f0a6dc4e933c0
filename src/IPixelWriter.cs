/*
 * Contract writing a Color via raw pixel pointer, stride and bit depth.
 */
using System.Drawing;
using System.Drawing.Imaging;

public interface IPixelWriter
{
    unsafe void WritePixels(byte* pixel, int x, int y, byte bitsPerPixel, int stride, int width, int height, Color color);
}
