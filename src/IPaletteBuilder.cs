/*
 * Contract that derives a ColorPalette from a Bitmap and two integers.
 */
using System.Drawing;
using System.Drawing.Imaging;

public interface IPaletteBuilder
{
    ColorPalette BuildPalette(Bitmap source, int colorCount, int alphaThreshold);
}
