using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

/// <summary>
/// Builds a palette from the most frequent colors of the source image.
/// </summary>
public sealed class DefaultPaletteBuilder : IPaletteBuilder
{
	/// <inheritdoc/>
	public ColorPalette BuildPalette(Bitmap source, int colorCount, int alphaThreshold)
	{
		// The palette is taken from a temporary bitmap because ColorPalette has no public
		// constructor.
		Bitmap indexedBitmap = new Bitmap(1, 1, colorCount <= 16 ? PixelFormat.Format4bppIndexed : PixelFormat.Format8bppIndexed);
		ColorPalette palette = indexedBitmap.Palette;
		indexedBitmap.Dispose();

		// Counts each color; the list keeps the colors in the order they are first met.
		Dictionary<int, int> counts = new Dictionary<int, int>();
		List<int> colors = new List<int>();
		int width = source.Width;
		int height = source.Height;
		// Read as 32-bpp ARGB, so every source format is read alike.
		BitmapData sourceData = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

		try
		{
			unsafe
			{
				for (int y = 0; y < height; y++)
				{
					int* row = (int*)((byte*)sourceData.Scan0.ToPointer() + y * sourceData.Stride);

					for (int x = 0; x < width; x++)
					{
						int argb = row[x];
						int count;
						if ((argb >> 24 & 0xff) < alphaThreshold) continue;
						if (!counts.TryGetValue(argb, out count)) colors.Add(argb);
						counts[argb] = count + 1;
					}
				}
			}
		}
		finally
		{
			source.UnlockBits(sourceData);
		}

		// OrderByDescending is stable, so on a tie the color met first comes first.
		int index = 0;
		foreach (int argb in colors.OrderByDescending(color => counts[color]).Take(colorCount))
		{
			palette.Entries[index++] = Color.FromArgb(argb);
		}

		return palette;
	}
}
