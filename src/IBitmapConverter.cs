/*
 * Contract for turning a source Bitmap into one of a given PixelFormat.
 */
using System.Drawing;

public interface IBitmapConverter
{
    Bitmap ConvertBitmap(Bitmap source, System.Drawing.Imaging.PixelFormat format);
}
