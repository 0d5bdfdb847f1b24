/*
 * Holds one 8-bit image slice as a row-major byte array, together with the pixel spacing in
 * centimetres. It can fill itself from an image file.
 */
using System;
using System.Drawing;

namespace Image3D_2
{
	public class Slice
	{
		private const double DEFAULT_PIXEL_WIDTH_CM = 0.1;
		private const double DEFAULT_PIXEL_HEIGHT_CM = 0.1;
		public int width;
		public int height;

		public double pixelWidth_cm;  // horizontal distance in cm between pixels
		public double pixelHeight_cm; // vertical distance in cm between pixels

		private byte[] pixel;

		public Slice ()
		{
			width = 0;
			height = 0;
			pixelWidth_cm = DEFAULT_PIXEL_WIDTH_CM;
			pixelHeight_cm = DEFAULT_PIXEL_HEIGHT_CM;
			pixel = null;
		}


		public void reset (int w, int h)
		{
			// An unchanged size keeps the existing array and its contents. A non-positive area
			// leaves pixel null.
			if (w == width && h == height)
			   return;
			pixel = null;
			width = w;
			height = h;
			if (w*h > 0)
			   pixel = new byte [w*h];
		}


		public void reset (int w, int h, double pixWidth_cm, double pixHeight_cm)
		{
			reset (w, h);
			pixelWidth_cm = pixWidth_cm;
			pixelHeight_cm = pixHeight_cm;
		}


		public byte getPixel (int x, int y)
		{
			// Row-major index: x=3, y=2 in a slice 10 wide gives 2*10+3 = 23.
			return pixel [y*width + x];
		}


		public void setPixel(int x, int y, byte col)
		{
			pixel [y*width + x] = col;
		}


		public bool loadBitmap (string fileName)
		{
			Bitmap bitmap;
			try
			{
				bitmap = new Bitmap(fileName);
			}
			catch (Exception)
			{
				return false;
			}
			reset(bitmap.Width, bitmap.Height);
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++)
				{
					// Only the red channel is stored. Green and blue are dropped.
					byte col = bitmap.GetPixel(x, y).R;
					setPixel(x, y, col);
				}
			bitmap.Dispose();
			return true;
		}
	}
}
