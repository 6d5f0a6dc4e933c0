/*
 * Tests for the indexed converter: each test draws a small source with Draw, converts it, reads
 * the raw palette indices back with Indices, and compares the palette entries they point to
 * against the expected colors. Most comparisons go through RGB, so alpha is ignored except where a
 * test checks it on purpose. One test calls the 16-bpp writer directly on a hand-made row.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Xunit;

public class IndexedBitmapConverterTests
{
	/// <summary>
	/// Four distinct colors, fewer than a 4-bpp palette holds, so each should get its own entry;
	/// the second has alpha 200, which a 24-bpp source drops.
	/// </summary>
	private static readonly Color[] FewColors = { Color.FromArgb(255, 10, 20, 30), Color.FromArgb(200, 250, 0, 0), Color.FromArgb(255, 0, 128, 0), Color.FromArgb(255, 7, 7, 200) };

	[Fact]
	public void OneBppTakesTheNearerOfBlackAndWhite()
	{
		// Ten pixels a row, so the second byte of each row holds two pixels.
		Bitmap source = Draw(10, 2, PixelFormat.Format24bppRgb, (x, y) => (x + y) % 3 == 0 ? Color.FromArgb(200, 180, 150) : Color.FromArgb(60, 90, 40));

		Bitmap result = new IndexedBitmapConverter().ConvertBitmap(source, PixelFormat.Format1bppIndexed);

		Assert.Equal(PixelFormat.Format1bppIndexed, result.PixelFormat);
		// Entry 0 must be black and entry 1 white, so index 1 marks the light color and 0 the dark
		// one below.
		Assert.Equal(Color.Black.ToArgb(), result.Palette.Entries[0].ToArgb());
		Assert.Equal(Color.White.ToArgb(), result.Palette.Entries[1].ToArgb());
		int[,] indices = Indices(result);
		for (int y = 0; y < 2; y++)
			for (int x = 0; x < 10; x++)
				Assert.Equal((x + y) % 3 == 0 ? 1 : 0, indices[x, y]);
	}

	[Fact]
	public void NonIndexedFormatIsRefused()
	{
		// Assert.Throws matches the exact type, so a subclass of Exception would fail this test.
		Exception e = Assert.Throws<Exception>(() => new IndexedBitmapConverter().ConvertBitmap(new Bitmap(2, 2), PixelFormat.Format24bppRgb));
		Assert.Contains("non-indexed", e.Message);
	}

	[Theory]
	[InlineData(PixelFormat.Format24bppRgb, PixelFormat.Format4bppIndexed)]
	[InlineData(PixelFormat.Format24bppRgb, PixelFormat.Format8bppIndexed)]
	[InlineData(PixelFormat.Format32bppArgb, PixelFormat.Format4bppIndexed)]
	[InlineData(PixelFormat.Format32bppArgb, PixelFormat.Format8bppIndexed)]
	public void FewColorsConvertExactly(PixelFormat sourceFormat, PixelFormat format)
	{
		// An odd width, so both nibbles of a 4-bpp byte and a lone last nibble are checked.
		Bitmap source = Draw(5, 3, sourceFormat, (x, y) => FewColors[(x * 3 + y) % 4]);

		Bitmap result = new IndexedBitmapConverter().ConvertBitmap(source, format);

		Color[] entries = result.Palette.Entries;
		int[,] indices = Indices(result);
		for (int y = 0; y < 3; y++)
			for (int x = 0; x < 5; x++)
				Assert.Equal(RGB(FewColors[(x * 3 + y) % 4]), RGB(entries[indices[x, y]]));
	}

	[Theory]
	[InlineData(PixelFormat.Format24bppRgb)]
	[InlineData(PixelFormat.Format32bppArgb)]
	public void ManyColorsTakeTheMostFrequentAndTheSourceShowsTheResult(PixelFormat sourceFormat)
	{
		// Color i is met counts[i] times. Color 16 ties with color 15 and is met first, so it takes
		// the last entry; color 17 lies next to color 3, with another alpha.
		Color[] colors = new Color[18];
		// Red rises by 16 as blue falls, so colors 0 to 15 are all distinct.
		for (int i = 0; i < 16; i++) colors[i] = Color.FromArgb(i * 16, 0, 255 - i * 16);
		colors[16] = Color.FromArgb(100, 100, 100);
		colors[17] = Color.FromArgb(150, 49, 1, 208);
		// The counts add up to 206, which is 103 by 2 pixels: 200 for colors 0 to 15, plus 5 and
		// 1.
		int[] counts = { 20, 19, 18, 17, 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 5, 1 };
		// Color 15 gets no entry, so its nearest kept color is 14, each channel 16 away; color 17
		// (49, 1, 208) is one step from color 3 (48, 0, 207).
		int[] nearest = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 14, 16, 3 };
		int[] order = new int[206];
		// Fills from color 17 down, so color 16 is met before color 15 and wins their tie.
		for (int i = 17, pixel = 0; i >= 0; i--)
			for (int n = 0; n < counts[i]; n++) order[pixel++] = i;
		Bitmap source = Draw(103, 2, sourceFormat, (x, y) => colors[order[y * 103 + x]]);
		Color[,] before = new Color[103, 2];
		// Keeps each pixel's alpha, since the write-back changes only the color bytes.
		for (int pixel = 0; pixel < 206; pixel++) before[pixel % 103, pixel / 103] = source.GetPixel(pixel % 103, pixel / 103);

		Bitmap result = new IndexedBitmapConverter().ConvertBitmap(source, PixelFormat.Format4bppIndexed);

		Color[] entries = result.Palette.Entries;
		// Entries 0 to 14 hold colors 0 to 14 in order of count, and entry 15 holds color 16.
		for (int i = 0; i < 16; i++) Assert.Equal(RGB(colors[i < 15 ? i : 16]), RGB(entries[i]));
		int[,] indices = Indices(result);
		for (int pixel = 0; pixel < 206; pixel++)
		{
			int x = pixel % 103, y = pixel / 103;
			Color color = entries[indices[x, y]];
			Assert.Equal(RGB(colors[nearest[order[pixel]]]), RGB(color));
			// The source must now show the palette color under its old alpha.
			Assert.Equal(Color.FromArgb(before[x, y].A, color).ToArgb(), source.GetPixel(x, y).ToArgb());
		}
	}

	[Fact]
	public void ColorsBelowTheAlphaThresholdAreLeftOutOfThePalette()
	{
		// The test expects alpha 3 to fall below the converter's default threshold and alpha 4 not
		// to.
		Color transparent = Color.FromArgb(3, 10, 20, 30), opaque = Color.FromArgb(4, 200, 100, 50);
		Bitmap source = Draw(3, 1, PixelFormat.Format32bppArgb, (x, y) => x < 2 ? transparent : opaque);

		Color[] entries = new IndexedBitmapConverter().ConvertBitmap(source, PixelFormat.Format4bppIndexed).Palette.Entries;

		// The kept color takes entry 0 even though the dropped one is met twice as often.
		Assert.Equal(opaque.ToArgb(), entries[0].ToArgb());
		Assert.DoesNotContain(transparent.ToArgb(), Array.ConvertAll(entries, entry => entry.ToArgb()));
	}

	[Fact]
	public void WithoutAPixelWriterTheSourceIsUnchanged()
	{
		Bitmap source = Draw(2, 1, PixelFormat.Format24bppRgb, (x, y) => FewColors[x]);

		// A null writer means no write-back, so the source keeps its colors.
		new IndexedBitmapConverter(new DefaultPaletteBuilder(), null).ConvertBitmap(source, PixelFormat.Format1bppIndexed);

		Assert.Equal(RGB(FewColors[0]), RGB(source.GetPixel(0, 0)));
		Assert.Equal(RGB(FewColors[1]), RGB(source.GetPixel(1, 0)));
	}

	[Fact]
	public unsafe void SixteenBppIsWrittenAs555()
	{
		// The neighbors keep 0x8001, showing that only pixel 1 is touched.
		ushort[] row = { 0x8001, 0x8001, 0x8001 };

		// Stride 6 is three 2-byte pixels; x = 1 writes at byte offset 2.
		fixed (ushort* pixel = row)
			new DefaultPixelObserver().WritePixels((byte*)pixel, 1, 0, 16, 6, 3, 1, Color.FromArgb(0x88, 0x4F, 0xFF));

		// 0x88 & 0xF8 gives 0x11 in bits 10 to 14, 0x4F & 0xF8 gives 0x09 in bits 5 to 9, and 0xFF
		// >> 3 gives 0x1F; bit 15 ends up 0.
		Assert.Equal(new ushort[] { 0x8001, (0x11 << 10) | (0x09 << 5) | 0x1F, 0x8001 }, row);
	}

	private static Bitmap Draw(int width, int height, PixelFormat format, Func<int, int, Color> colorAt)
	{
		Bitmap bitmap = new Bitmap(width, height, format);
		for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
				bitmap.SetPixel(x, y, colorAt(x, y));
		return bitmap;
	}

	private static int RGB(Color color)
	{
		// Masks off the alpha byte.
		return color.ToArgb() & 0xffffff;
	}

	/// <summary>
	/// Reads each pixel's palette index from the raw rows, the leftmost pixel in the highest bits.
	/// </summary>
	private static int[,] Indices(Bitmap bitmap)
	{
		int bits = Image.GetPixelFormatSize(bitmap.PixelFormat);
		BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
		byte[] bytes = new byte[data.Stride * bitmap.Height];
		// Copies the whole buffer so the bits can be read after UnlockBits.
		Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
		bitmap.UnlockBits(data);
		int[,] indices = new int[bitmap.Width, bitmap.Height];
		// For 4 bpp and x = 3, the byte is 12 / 8 = 1 and the shift is 8 - 4 - 12 % 8 = 0, the low
		// nibble; for 1 bpp and x = 9, byte 1 and shift 6.
		for (int y = 0; y < bitmap.Height; y++)
			for (int x = 0; x < bitmap.Width; x++)
				indices[x, y] = bytes[y * data.Stride + x * bits / 8] >> (8 - bits - x * bits % 8) & ((1 << bits) - 1);
		return indices;
	}
}
