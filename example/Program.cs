using System;
using System.Drawing;
using System.Drawing.Imaging;

/// <summary>
/// Usage: INPUT OUTPUT FORMAT. Converts the image file INPUT to the indexed pixel format FORMAT
/// and saves the result to OUTPUT as PNG.
/// </summary>
internal static class Program
{
	private static int Main(string[] args)
	{
		PixelFormat format = (PixelFormat)Enum.Parse(typeof(PixelFormat), args[2]);

		using (Bitmap source = new Bitmap(args[0]))
		{
			Bitmap result;

			try
			{
				result = new IndexedBitmapConverter().ConvertBitmap(source, format);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}

			result.Save(args[1], ImageFormat.Png);
			result.Dispose();
		}

		return 0;
	}
}
