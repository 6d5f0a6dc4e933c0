using System.Drawing;

/// <summary>
/// Writes each processed pixel back into the source buffer in the source's own layout, so the
/// source shows the colors that the indexed result holds.
/// </summary>
public sealed class DefaultPixelObserver : IPixelWriter
{
	/// <inheritdoc/>
	public unsafe void WritePixels(byte* pixel, int x, int y, byte bitsPerPixel, int stride, int width, int height, Color color)
	{
		// The reverse of IndexedBitmapConverter's reader; other sizes are left alone, as the
		// reader leaves them.
		switch (bitsPerPixel)
		{
			case 16:
				// Writes a 5-5-5 layout from the top five bits of each channel.
				*(ushort*)(pixel + (x * 2)) = (ushort)(((color.R & 0xF8) << 7) | ((color.G & 0xF8) << 2) | (color.B >> 3));
				break;
			case 24:
			case 32:
				// 32 bpp leaves the fourth (alpha) byte as it was.
				pixel += x * (bitsPerPixel / 8);
				*(pixel + 2) = color.R;
				*(pixel + 1) = color.G;
				*(pixel + 0) = color.B;
				break;
		}
	}
}
