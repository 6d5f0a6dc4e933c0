/*
 * Converts a bitmap to a 1, 4 or 8 bits-per-pixel indexed bitmap without dithering. Each source
 * pixel is mapped to the palette entry nearest in squared RGB distance. For 1bpp the palette is
 * fixed to black and white; for 4bpp and 8bpp it comes from the palette builder. Both bitmaps are
 * locked and walked row by row. Source pixels are decoded by GetPixelFromBitmapBuffer, and the
 * chosen index is packed into the output row. A per-call cache keyed by pixel value skips repeated
 * palette searches, and an optional pixel writer receives every pixel with its chosen color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

/// <summary>
/// A converter class that contains optimized methods for getting/setting bitmap data.
/// This converter does not dither the image, so some colors may break when converting from an RGB source to an indexed format.
/// </summary>
public sealed class IndexedBitmapConverter : IBitmapConverter
{
    /// <summary>
    /// May be null, in which case no pixel is forwarded during conversion.
    /// </summary>
    private IPixelWriter pixelWriter;
    private IPaletteBuilder paletteBuilder;
    /// <summary>
    /// Maps a decoded pixel key to its palette index. It is replaced at the start of each
    /// ConvertBitmap call, so it is only valid for that call's palette.
    /// </summary>
    private Dictionary<uint, byte> cache;

    /// <summary>
    /// Instantiates an instance of this class with the default parameters.
    /// </summary>
    public IndexedBitmapConverter()
		: this(new DefaultPaletteBuilder(), new DefaultPixelObserver())
	{
    }

    /// <summary>
    /// Instantiates an instance of this class with the specified parameters.
    /// </summary>
    /// <param name="paletteBuilder">An <see cref="IPaletteBuilder"/> implementation to generate a new <see cref="ColorPalette"/>.</param>
    /// <param name="pixelWriter">An <see cref="IPixelWriter"/> implementation that receives each processed pixel, or null.</param>
    public IndexedBitmapConverter(IPaletteBuilder paletteBuilder,  IPixelWriter pixelWriter)
    {
		// Only the palette builder is required; a null pixel writer is accepted.
		if (paletteBuilder == null) throw new Exception("FastColorQuantizer requires an IQuantizerMethods");
        this.paletteBuilder = paletteBuilder;
		this.pixelWriter = pixelWriter;
    }
	
	/// <inheritdoc/>
	public Bitmap ConvertBitmap(Bitmap source, PixelFormat indexedPixelFormat)
	{
        // Tests only the Indexed flag bit. Indexed formats other than 1, 4 and 8 bpp pass here and
        // are rejected by the switch below.
        if ((indexedPixelFormat & PixelFormat.Indexed) != PixelFormat.Indexed)
		{
			throw new Exception("Invalid indexed pixel format provided, unable to quantize to non-indexed pixel formats");
		}
		
		Bitmap quantizedBitmap = new Bitmap(source.Width, source.Height, indexedPixelFormat);
        // A fresh cache keeps indexes chosen against an earlier palette from being applied to this
        // one.
        cache = new Dictionary<uint, byte>();
		ColorPalette palette;

        switch (indexedPixelFormat)
        {
			case PixelFormat.Format1bppIndexed:
				// A throwaway 1x1 bitmap supplies a ColorPalette object. Entry 0 is set to black
				// and entry 1 to white, so index 1 means a set bit.
				Bitmap indexedBitmap = new Bitmap(1, 1, PixelFormat.Format1bppIndexed);
				palette = indexedBitmap.Palette;
				indexedBitmap.Dispose();
				palette.Entries[0] = Color.FromArgb(255, 0, 0, 0);
				palette.Entries[1] = Color.FromArgb(255, 255, 255, 255);
				break;
			case PixelFormat.Format4bppIndexed:
				// 16 entries fill the 4-bit index range.
				palette = paletteBuilder.BuildPalette(source, 16, 4);
				break;
			case PixelFormat.Format8bppIndexed:
				palette = paletteBuilder.BuildPalette(source, 256, 8);
				break;
			default:
				throw new Exception("Unable to quantize to pixel format");
        }

		// The source is locked in its own format, so its raw bytes are decoded according to
		// bitsPerPixel.
		BitmapData sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadWrite, source.PixelFormat);
		BitmapData quantizedData = quantizedBitmap.LockBits(new Rectangle(0, 0, quantizedBitmap.Width, quantizedBitmap.Height), ImageLockMode.WriteOnly, quantizedBitmap.PixelFormat);
		
		try
		{
			unsafe
			{
                byte* sourcePixels = (byte*)sourceData.Scan0.ToPointer();
				byte* sourceRow;
				byte* indexedPixels = (byte*)quantizedData.Scan0.ToPointer();
				byte* indexedPixel;
				int width = source.Width;
				int height = source.Height;
				byte bitsPerPixel = (byte)Image.GetPixelFormatSize(source.PixelFormat);
				byte r = 0, g = 0, b = 0;
				uint colorKey = 0;
				quantizedBitmap.Palette = palette;

                for (int y = 0; y < height; y++)
				{
                    // Rows are addressed through Stride rather than width because rows may be
                    // padded.
                    sourceRow = sourcePixels + y * sourceData.Stride;
                    indexedPixel = indexedPixels + y * quantizedData.Stride;

                    for (int x = 0; x < width; x++)
                    {
                        // Pixels with the same key reuse the cached index, so the nearest-color
                        // search runs once per distinct key.
                        GetPixelFromBitmapBuffer(sourceRow, bitsPerPixel, x, ref r, ref g, ref b, ref colorKey);
                        byte index = 0;
                        if (!cache.TryGetValue(colorKey, out index))
						{
							index = (byte)GetClosestPaletteColor(r, g, b, palette.Entries);
							cache.Add(colorKey, index);
						}
						
                        switch (indexedPixelFormat)
                        {
                            case PixelFormat.Format1bppIndexed:
                                // Bits are packed most significant first. For example, x = 0 gives
                                // mask 0x80 and x = 7 gives 0x01, after which the pointer moves to
                                // the next byte.
                                byte mask = (byte)(0x80 >> (x & 0x7));

                                if (index == 1) *indexedPixel |= mask;
                                else *indexedPixel &= (byte)~mask;
								indexedPixel += ((x & 0x7) == 0x7 ? 1 : 0);
                                break;
                            case PixelFormat.Format4bppIndexed:
                                *indexedPixel |= (byte)(index << ((x - 1 & 0x1) << 2));
								indexedPixel += (x & 0x1);
                                break;
                            case PixelFormat.Format8bppIndexed:
                                *indexedPixel = index;
								indexedPixel++;
                                break;
                        }

                        // hands the processed pixel to the pixel writer, if one was given
                        if (pixelWriter != null) pixelWriter.WritePixels(sourceRow, x, y, bitsPerPixel, sourceData.Stride, width, height, palette.Entries[index]);
                    }
                }
			}
		}
		finally
		{
			if (source     != null) source.    UnlockBits(sourceData);
			if (quantizedBitmap != null) quantizedBitmap.UnlockBits(quantizedData);
		}
		
		return quantizedBitmap;
	}
	
	private int GetClosestPaletteColor(byte r, byte g, byte b, Color[] availableColors)
	{
        int r2, g2, b2, dist;
        // The largest possible distance is 3 × 255² = 195075, so a start one above it lets any
        // palette entry win. If the palette is empty, the method returns 0.
        int minDistance = 195076, index = 0;

        for (int i = 0; i < availableColors.Length; i++)
		{
			r2 = r - availableColors[i].R;
			g2 = g - availableColors[i].G;
			b2 = b - availableColors[i].B;
			dist = (r2 * r2) + (g2 * g2) + (b2 * b2);

            // The strict comparison means that, on ties, the earliest palette entry is kept.
            if (dist < minDistance)
			{
                minDistance = dist;
                index = i;
            }
		}
		
		return index;
	}
	
	private unsafe void GetPixelFromBitmapBuffer(byte* firstPixel, byte bitsPerPixel, int x, ref byte r, ref byte g, ref byte b, ref uint colorKey)
	{
		byte* pixel;
		
		// For other sizes, r, g, b and colorKey keep the previous pixel's values.
		switch (bitsPerPixel)
		{
			case 16:
				pixel = firstPixel + (x * 2);
				// Decodes a 5-5-5 layout into the top five bits of each byte. For example, a full
				// red field 0x7C00 >> 7 gives 0xF8.
				r = (byte)((*(ushort*)pixel & 0x7C00) >> 7);
				g = (byte)((*(ushort*)pixel & 0x03E0) >> 2);
				b = (byte)((*(ushort*)pixel & 0x001F) << 3);
				colorKey = *(ushort*)pixel;
				break;
			case 24:
				pixel = firstPixel + (x * 3);
				r = *(pixel + 2);
				g = *(pixel + 1);
				b = *(pixel + 0);
				colorKey = ((uint)r << 16) | ((uint)g << 8) | b;
				break;
            case 32:
				pixel = firstPixel + (x * 4);
				r = *(pixel + 2);
				g = *(pixel + 1);
				b = *(pixel + 0);
				// The key is the whole 32-bit value, fourth byte included, so pixels with equal
				// RGB but a different fourth byte are cached separately.
				colorKey = *(uint*)pixel;
                break;
        }
	}
}
