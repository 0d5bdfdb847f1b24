using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Globalization;

namespace Image3D_2
{
	/// <summary>
	/// Voxel data set
	/// </summary>
	public class Volume
	{
		/// <summary>Standard value for voxel size in x direction [cm]</summary>
		public const double DEFAULT_VOXEL_WIDTH_CM  = 0.1;
		/// <summary>Standard value for voxel size in y direction [cm]</summary>
		public const double DEFAULT_VOXEL_HEIGHT_CM = 0.1;
		/// <summary>Standard value for voxel size in z direction [cm]</summary>
		public const double DEFAULT_VOXEL_DEPTH_CM  = 0.1;

		/// <summary>Standard culture data for numbers.</summary>
		private static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;

		/// <summary>Number of voxels in x direction</summary>
		public int width;
		/// <summary>Number of voxels in y direction</summary>
		public int height;
		/// <summary>Number of voxels in z direction</summary>
		public int depth;
		/// <summary>Voxel size in x direction [cm]</summary>
		public double voxelWidth_cm;
		/// <summary>Voxel size in y direction [cm]</summary>
		public double voxelHeight_cm;
		/// <summary>Voxel size in z direction [cm]</summary>
		public double voxelDepth_cm;
		/// <summary>Names of the image files (only file names, no pathes)</summary>
		public string[] fileName;
		/// <summary>Voxel values of the volume. Values range between 0 (black) and 255 (white).</summary>
		public byte[] voxel;


		/// <summary>
		/// Stores a value in the voxel array.
		/// </summary>
		/// <param name="x">X coordinate of voxel (horizontal, left-to-right, zero based)</param>
		/// <param name="y">Y coordinate of voxel (vertical, top-to-botttom, zero based)</param>
		/// <param name="z">Z coordinate of voxel (depth direction, foreground-to-background, zero based)</param>
		/// <param name="c">Value of voxel at location (x, y, z)</param>
		public void setVoxel(int x, int y, int z, byte c) {
			// Voxels are stored slice by slice, then row by row, so x varies fastest. For example,
			// with width 4 and height 3, voxel (1, 2, 5) is at index 5*12 + 2*4 + 1 = 69. No
			// bounds check is done beyond the array's own.
			voxel[z * width * height + y * width + x] = c;
		}


		/// <summary>
		/// Reads a value from the voxel array.
		/// </summary>
		/// <param name="x">X coordinate of voxel (horizontal, left-to-right, zero based)</param>
		/// <param name="y">Y coordinate of voxel (vertical, top-to-botttom, zero based)</param>
		/// <param name="z">Z coordinate of voxel (depth direction, foreground-to-background, zero based)</param>
		/// <returns>Value of voxel at location (x, y, z)</returns>
		public byte getVoxel(int x, int y, int z) {
			// Uses the same x-fastest layout as setVoxel. Coordinates outside the volume either
			// throw or alias to another voxel, for example x == width reads (0, y+1, z).
			return voxel[z * width * height + y * width + x];
		}


		/// <summary>Variable used for path name where all images of a volume are stored.</summary>
		string dataDirectory = "";
		/// <summary>
		/// Flag that is set to false if loading volume data from files did not work.
		/// </summary>
		bool loadingOk = true;
		/// <summary>
		/// Flag that is set to false if saving volume data to files did not work.
		/// </summary>
		bool savingOk = true;


		/// <summary>
		/// Constructor
		/// </summary>
		public Volume()
		{
			width = 0;
			height = 0;
			depth = 0;
			voxelWidth_cm  = DEFAULT_VOXEL_WIDTH_CM;
			voxelHeight_cm = DEFAULT_VOXEL_HEIGHT_CM;
			voxelDepth_cm  = DEFAULT_VOXEL_DEPTH_CM;
			voxel = null;
		}


		
		/// <summary>
		/// Checks whether the volume data set is empty.
		/// </summary>
		public bool isEmpty() {
			if (width > 0 && height > 0 && depth > 0) return false;
			return true;
		}


		/// <summary>
		/// Resets the voxel array. This also changes its size.
		/// </summary>
		/// <param name="w">Number of voxels in x direction</param>
		/// <param name="h">Number of voxels in y direction</param>
		/// <param name="d">Number of voxels in z direction</param>
		public void reset(int w, int h, int d) {
			int voxelCnt;

			// if volume has already the given width, height and depth, we can just return
			if (w == width && h == height && d == depth) return;

			// get rid of old arrays
			voxel = null;

			// set new dimensions
			width = w;
			height = h;
			depth = d;

			// total number of voxels
			voxelCnt = w * h * d;
			// If any dimension is zero or negative, voxel stays null while width, height and depth
			// keep the new values. isEmpty covers the zero case, but only a null check on voxel
			// protects against access.
			if (voxelCnt > 0) {
				// allocate new arrays
				voxel = new byte[voxelCnt];

				// initialize with 0 = black
				for (int i=0; i<voxelCnt; i++) voxel[i] = 0;
			}
		}


		/// <summary>
		/// Resets the volume
		/// </summary>
		/// <param name="w">Number of voxels in x direction</param>
		/// <param name="h">Number of voxels in y direction</param>
		/// <param name="d">Number of voxels in z direction</param>
		/// <param name="voxWidth_cm">Voxel size in x direction [cm]</param>
		/// <param name="voxHeight_cm">Voxel size in y direction [cm]</param>
		/// <param name="voxDepth_cm">Voxel size in z direction [cm]</param>
		public void reset(int w, int h, int d, double voxWidth_cm, double voxHeight_cm, double voxDepth_cm) {
			// The voxel sizes are set even when the early return in reset(w, h, d) leaves the
			// array untouched.
			reset(w, h, d);
			voxelWidth_cm = voxWidth_cm;
			voxelHeight_cm = voxHeight_cm;
			voxelDepth_cm = voxDepth_cm;
		}


		/// <summary>
		/// Loads volume data from bitmap files
		/// </summary>
		/// <param name="directory">Path to the directory where the bitmap files are stored</param>
		/// <returns>true if successful, false if not</returns>
		public bool load(string directory) {
			// store directory
			dataDirectory = directory;

			// show progress dialog and start load thread
			ProgressDialog progress = new ProgressDialog(false);
			// The worker starts on a pool thread once the dialog is shown, while ShowDialog blocks
			// this thread in a modal loop. loadingOk is therefore read only after the worker has
			// called progress.End and the dialog has closed.
			progress.Shown += delegate { ThreadPool.QueueUserWorkItem(new WaitCallback(loadThread), progress); };
			progress.ShowDialog();
			progress.Dispose();

			// return error code
			return loadingOk;
		}


		/// <summary>
		/// Loads volume data from bitmap files (thread function)
		/// </summary>
		/// <param name="status">Reference to a progress window. Progress bar will display progress.</param>
		void loadThread(object status) {
			IProgressCallback progress = (IProgressCallback) status;
			int i, j, k;
			int last;
			bool sized = false;
			Slice sl = new Slice();

			// clear error code
			loadingOk = false;

			// list all files in the directory
			string[] fileNames = System.IO.Directory.GetFiles(dataDirectory, "*.bmp");
			Array.Sort(fileNames, StringComparer.Ordinal);

			// if list length  is zero, then there are no files in this directory
			if (fileNames.Length < 1) {
				System.Windows.Forms.MessageBox.Show("There are no bmp-files in this folder!");
				progress.End();
				return;
			}

			// store file names in an array
			fileName = new string[fileNames.Length];
			for (k=0; k<fileNames.Length; k++) {
				try {
					// This keeps only the part after the last directory separator. A name without
					// one gives -1, and Substring(0) then returns the whole string.
					last = fileNames[k].LastIndexOf(Path.DirectorySeparatorChar);
					fileName[k] = fileNames[k].Substring(last+1);
				}
				catch {
					fileName[k] = "Invalid file name.";
				}
			} // k

			// set up progress bar
			progress.Begin(0, fileNames.Length - 1);

			// Files are read in the order of their names, and that order becomes the z order of
			// the slices.
			for (k=0; k<fileNames.Length; k++) {
				// update progress bar
				progress.StepTo(k);
				progress.SetText((k+1).ToString() + " of " + fileNames.Length.ToString() + "       ");

				// load a single picture
				if (sl.loadBitmap(fileNames[k])) {
					// The first file that loads sizes the volume.
					if (!sized) {
						sized = true;
						// Set up voxel array for the dimensions of the first picture.
						// We assume that width and height of all pictures are identical,
						// but we can't know the number of pictures without loading them
						// all into memory.
						reset(sl.width, sl.height, fileNames.Length);
					} 

					// check dimensions
					if (sl.width != width || sl.height != height) {
						Image3D.image3D.BeginInvoke((System.Windows.Forms.MethodInvoker) delegate { Image3D.image3D.Cursor = System.Windows.Forms.Cursors.Default; });
						System.Windows.Forms.MessageBox.Show("Error: The dimensions (width x height) are not the same for all single pictures in the directory.");
						progress.End();
						return;
					}

					// copy pixels to voxels
					for (i=0; i<width; i++) {
						for (j=0; j<height; j++) {
							setVoxel(i, j, k, sl.getPixel(i, j));
						}
					} // j
				}
				else {
					// A file that fails to load leaves its slice unwritten and does not make the
					// load fail, so loadingOk still becomes true.
					System.Windows.Forms.MessageBox.Show("Error: File could not be loaded!");
				}
			} // k
			// no progress update required

			// clear error code
			loadingOk = true;

			// close progress dialog
			progress.End();
		}


		/// <summary>
		/// Saves volume data set to a bitmap file series
		/// </summary>
		/// <param name="directory">Directory where the bitmap files should be stored.</param>
		/// <returns>true if successful, false if not</returns>
		public bool save(string directory) {
			// store directory
			dataDirectory = directory;

			// show progress dialog and start save thread
			ProgressDialog progress = new ProgressDialog(false);
			// Uses the same modal pattern as load. savingOk is read after the worker has closed
			// the dialog.
			progress.Shown += delegate { ThreadPool.QueueUserWorkItem(new WaitCallback(saveThread), progress); };
			progress.ShowDialog();
			progress.Dispose();

			// return error code
			return savingOk;
		}


		/// <summary>
		/// Saves volume data set to a bitmap file series
		/// </summary>
		/// <param name="status">Reference to a progress window. Progress bar will display progress.</param>
		public unsafe void saveThread(object status) {
			IProgressCallback progress = (IProgressCallback) status;

			// clear error code
			savingOk = false;

			// make sure there is volume data
			if (voxel == null) {
				progress.End();
				return;
			}

			// check whether the directory exists
			if (! System.IO.Directory.Exists(dataDirectory)) {
				System.Windows.Forms.MessageBox.Show("The directory '" + dataDirectory + "' does not exist.", "Error!");
				progress.End();
				return;
			}

			// Make sure directory ends with a directory separator.
			if (dataDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) == false) dataDirectory += Path.DirectorySeparatorChar;

			// create necessary objects for unsafe access to the bitmap data
			Bitmap bmp = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
			int x, y, z;
			string fileName;

			// Specify a pallete for a grayscale 8 bit image. Images loaded in Image3D
			// always have a 24 Bit format, so even though the colour entries are
			// identical (grayscale), the format could be 24bit. Specifying a 
			// grayscaled 8 bit format here conserves memory.
			ColorPalette palette = bmp.Palette;
			// An 8bpp indexed bitmap needs a palette that maps index i to gray (i, i, i), so that
			// each voxel byte is written straight out as its gray level.
			for (int i=0; i<256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
			bmp.Palette = palette;

			// initialize progress bar
			progress.Begin(0, depth-1);

			// image data access
			BitmapData	bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
			byte* ptrToPixel = null;	// points to a pixel in the bitmap

			// write one bitmap file for each slice
			for (z=0; z<depth; z++) {
				progress.StepTo(z);
				progress.SetText((z+1).ToString() + " of " + depth + "       ");
				
				for (x=0; x<width; x++) {
					for (y=0; y<height; y++) {
						// Stride is used instead of width because each bitmap row is padded to a
						// 4-byte boundary. For example, width 5 gives stride 8.
						ptrToPixel = (byte*) bmpData.Scan0 + y*bmpData.Stride + x;
						*ptrToPixel = getVoxel(x, y, z);
					}
				}

				// The format "00#" pads to at least three digits, giving ima000.bmp, ima001.bmp
				// and so on. This keeps sorted file order equal to z order below 1000 slices.
				fileName = dataDirectory + "ima" + string.Format(numberFormat, "{0:00#}", z) + ".bmp";
				try {
					bmp.Save(fileName, ImageFormat.Bmp);
				}
				catch(Exception) {
					System.Windows.Forms.MessageBox.Show("The file '" + fileName + "' could not be saved.", "Error!");
					break;
				}
			}

			// Clean up
			bmp.UnlockBits(bmpData);
			bmp.Dispose();
			savingOk = (z == depth);
			progress.End();
		}


		/// <summary>
		/// Computes the coordinates of the line for an oblique slice in the xy plane.
		/// </summary>
		/// <param name="Ax_cm">x coordinate of the point A in cm</param>
		/// <param name="Ay_cm">y coordinate of the point A in cm</param>
		/// <param name="angle_deg">Inclination angle in degree</param>
		/// <param name="x0_cm">Returns the x coordinate of the start of the plane in cm</param>
		/// <param name="y0_cm">Returns the y coordinate of the start of the plane in cm</param>
		/// <param name="x1_cm">Returns the x coordinate of the end of the plane in cm</param>
		/// <param name="y1_cm">Returns the y coordinate of the end of the plane in cm</param>
		public void getObliqueLineXY(double Ax_cm, double Ay_cm, double angle_deg, out double x0_cm, out double y0_cm, out double x1_cm, out double y1_cm) {
			double volumeWidth_cm, volumeHeight_cm;

			// compute width and height of the volume
			volumeWidth_cm = width * voxelWidth_cm;
			volumeHeight_cm = height * voxelHeight_cm;

			// compute sin() and cos() of tilt angle, multiply by -1 to adjust to bitmap coordinate system
			double cosValue = Math.Cos(angle_deg*Math.PI/180.0);
			// The sign of sin is flipped because bitmap y grows downward. A positive angle then
			// tilts the line upward on screen.
			double sinValue = -Math.Sin(angle_deg*Math.PI/180.0);

			// avoid division by zero by replacing zero values by small numbers
			if (cosValue <= 0.0 && cosValue > -1.0e-9) cosValue = -1.0e-9;
			if (cosValue >= 0.0 && cosValue <  1.0e-9) cosValue =  1.0e-9;

			if (sinValue <= 0.0 && sinValue > -1.0e-9) sinValue = -1.0e-9;
			if (sinValue >= 0.0 && sinValue <  1.0e-9) sinValue =  1.0e-9;

			// check limits of A
			if (Ax_cm < 0.0) Ax_cm = 0.0;
			if (Ax_cm > volumeWidth_cm) Ax_cm = volumeWidth_cm;
			if (Ay_cm < 0.0) Ay_cm = 0.0;
			if (Ay_cm > volumeHeight_cm) Ay_cm = volumeHeight_cm;

			// Compute intersections of the line with the outer boundaries of the volume.
			double x0x = Ax_cm - Ay_cm * cosValue / sinValue;
			double x1x = Ax_cm + (volumeHeight_cm - Ay_cm) * cosValue / sinValue;
			double y0x = Ay_cm - Ax_cm * sinValue / cosValue;
			double y1x = Ay_cm + (volumeWidth_cm  - Ax_cm) * sinValue / cosValue;

			// Decide which intersections to use. We will confirm that they are inside
			// the ranges. Intersections with the corners are not a problem then.
			int k0 = 0;
			int k1 = 0;
			int k2 = 0;
			int k3 = 0;
			// The slot indices fix which hit becomes the start (index 0) and which becomes the end
			// (index 1). The choice depends on the line's direction, so the outputs come out in a
			// consistent order.
			if (cosValue >= 0.0) k3 = 1; else k2 = 1;
			if (sinValue >= 0.0) k1 = 1; else k0 = 1;

			// Finally store the intersections if they are inside the respective
			// boundary ranges.
			double[] x = new double[2];
			double[] y = new double[2];
			// The 1e-9 slack accepts hits that land on a corner through rounding. When two edges
			// both qualify for the same slot, the later check overwrites the earlier one.
			if (x0x >= -1.0e-9 && x0x < volumeWidth_cm + 1.0e-9) {
				x[k0] = x0x;
				y[k0] = 0.0;
			}
			if (x1x >= -1.0e-9 && x1x < volumeWidth_cm + 1.0e-9) {
				x[k1] = x1x;
				y[k1] = volumeHeight_cm;
			}
			if (y0x >= -1.0e-9 && y0x < volumeHeight_cm + 1.0e-9) {
				x[k2] = 0.0;
				y[k2] = y0x;
			}
			if (y1x >= -1.0e-9 && y1x < volumeHeight_cm + 1.0e-9) {
				x[k3] = volumeWidth_cm;
				y[k3] = y1x;
			}

			// return start and end point
			x0_cm = x[0];
			y0_cm = y[0];
			x1_cm = x[1];
			y1_cm = y[1];
		}


		/// <summary>
		/// Computes the coordinates of the line for an oblique slice in the yz plane.
		/// </summary>
		/// <param name="By_cm">y coordinate of the point B in cm</param>
		/// <param name="Bz_cm">z coordinate of the point B in cm</param>
		/// <param name="angle_deg">Inclination angle in degree</param>
		/// <param name="x0_cm">Returns the x coordinate of the start of the plane in cm</param>
		/// <param name="y0_cm">Returns the y coordinate of the start of the plane in cm</param>
		/// <param name="x1_cm">Returns the x coordinate of the end of the plane in cm</param>
		/// <param name="y1_cm">Returns the y coordinate of the end of the plane in cm</param>
		public void getObliqueLineYZ(double By_cm, double Bz_cm, double angle_deg, out double x0_cm, out double y0_cm, out double x1_cm, out double y1_cm) {
			// We are doing exactly the same as in the xy plane, but with different names
			// for the coordinates.

			// simulates A(x, y) while being an (z, y) point
			double Ax_cm = Bz_cm;
			// The yz plane is mapped onto the xy solver with z in the role of x, so the outputs
			// are (z, y) pairs in cm.
			double Ay_cm = By_cm;

			// simulates volume width and height while being depth and height
			double volumeWidth_cm = depth * voxelDepth_cm;
			double volumeHeight_cm = height * voxelHeight_cm;

			// compute sin() and cos() of tilt angle, mulitply by -1 to adjust to bitmap coordinate system
			double cosValue = Math.Cos(angle_deg*Math.PI/180.0);
			double sinValue = -Math.Sin(angle_deg*Math.PI/180.0);

			// avoid division by zero by replacing zero values by small numbers
			if (cosValue <= 0.0 && cosValue > -1.0e-9) cosValue = -1.0e-9;
			if (cosValue >= 0.0 && cosValue <  1.0e-9) cosValue =  1.0e-9;

			if (sinValue <= 0.0 && sinValue > -1.0e-9) sinValue = -1.0e-9;
			if (sinValue >= 0.0 && sinValue <  1.0e-9) sinValue =  1.0e-9;

			// check limits of A
			if (Ax_cm < 0.0) Ax_cm = 0.0;
			if (Ax_cm > volumeWidth_cm) Ax_cm = volumeWidth_cm;
			if (Ay_cm < 0.0) Ay_cm = 0.0;
			if (Ay_cm > volumeHeight_cm) Ay_cm = volumeHeight_cm;

			// Compute intersections of the line with the outer boundaries of the volume.
			double x0x = Ax_cm - Ay_cm * cosValue / sinValue;
			double x1x = Ax_cm + (volumeHeight_cm - Ay_cm) * cosValue / sinValue;
			double y0x = Ay_cm - Ax_cm * sinValue / cosValue;
			double y1x = Ay_cm + (volumeWidth_cm  - Ax_cm) * sinValue / cosValue;

			// Decide which intersections to use. We will confirm that they are inside
			// the ranges. Intersections with the corners are not a problem then.
			int k0 = 0;
			int k1 = 0;
			int k2 = 0;
			int k3 = 0;
			if (cosValue >= 0.0) k3 = 1; else k2 = 1;
			if (sinValue >= 0.0) k1 = 1; else k0 = 1;

			// Finally store the intersections if they are inside the respective
			// boundary ranges.
			double[] x = new double[2];
			double[] y = new double[2];
			if (x0x >= -1.0e-9 && x0x < volumeWidth_cm + 1.0e-9) {
				x[k0] = x0x;
				y[k0] = 0.0;
			}
			if (x1x >= -1.0e-9 && x1x < volumeWidth_cm + 1.0e-9) {
				x[k1] = x1x;
				y[k1] = volumeHeight_cm;
			}
			if (y0x >= -1.0e-9 && y0x < volumeHeight_cm + 1.0e-9) {
				x[k2] = 0.0;
				y[k2] = y0x;
			}
			if (y1x >= -1.0e-9 && y1x < volumeHeight_cm + 1.0e-9) {
				x[k3] = volumeWidth_cm;
				y[k3] = y1x;
			}

			// return start and end point
			x0_cm = x[0];
			y0_cm = y[0];
			x1_cm = x[1];
			y1_cm = y[1];
		}


		/// <summary>
		/// Computes the coordinates of the line for an oblique slice in the xz plane.
		/// </summary>
		/// <param name="Bx_cm">x coordinate of the point B in cm</param>
		/// <param name="Bz_cm">z coordinate of the point B in cm</param>
		/// <param name="angle_deg">Inclination angle in degree</param>
		/// <param name="x0_cm">Returns the x coordinate of the start of the plane in cm</param>
		/// <param name="y0_cm">Returns the y coordinate of the start of the plane in cm</param>
		/// <param name="x1_cm">Returns the x coordinate of the end of the plane in cm</param>
		/// <param name="y1_cm">Returns the y coordinate of the end of the plane in cm</param>
		public void getObliqueLineXZ(double Bx_cm, double Bz_cm, double angle_deg, out double x0_cm, out double y0_cm, out double x1_cm, out double y1_cm) {
			// We are doing exactly the same as in the xy plane, but with different names
			// for the coordinates.

			// use given B(x, z) instead of A(x, y)
			double Ax_cm = Bx_cm;
			// The xz plane is mapped with x staying x and z in the role of y, so the outputs are
			// (x, z) pairs in cm.
			double Ay_cm = Bz_cm;

			// simulates volume width and height while being width and depth
			double volumeWidth_cm = width * voxelWidth_cm;
			double volumeHeight_cm = depth * voxelDepth_cm;

			// compute sin() and cos() of tilt angle, multiply by -1 to adjust to bitmap coordinate system
			double cosValue = Math.Cos(angle_deg*Math.PI/180.0);
			double sinValue = -Math.Sin(angle_deg*Math.PI/180.0);

			// avoid division by zero by replacing zero values by small numbers
			if (cosValue <= 0.0 && cosValue > -1.0e-9) cosValue = -1.0e-9;
			if (cosValue >= 0.0 && cosValue <  1.0e-9) cosValue =  1.0e-9;

			if (sinValue <= 0.0 && sinValue > -1.0e-9) sinValue = -1.0e-9;
			if (sinValue >= 0.0 && sinValue <  1.0e-9) sinValue =  1.0e-9;

			// check limits of A
			if (Ax_cm < 0.0) Ax_cm = 0.0;
			if (Ax_cm > volumeWidth_cm) Ax_cm = volumeWidth_cm;
			if (Ay_cm < 0.0) Ay_cm = 0.0;
			if (Ay_cm > volumeHeight_cm) Ay_cm = volumeHeight_cm;

			// Compute intersections of the line with the outer boundaries of the volume.
			double x0x = Ax_cm - Ay_cm * cosValue / sinValue;
			double x1x = Ax_cm + (volumeHeight_cm - Ay_cm) * cosValue / sinValue;
			double y0x = Ay_cm - Ax_cm * sinValue / cosValue;
			double y1x = Ay_cm + (volumeWidth_cm  - Ax_cm) * sinValue / cosValue;

			// Decide which intersections to use. We will confirm that they are inside
			// the ranges. Intersections with the corners are not a problem then.
			int k0 = 0;
			int k1 = 0;
			int k2 = 0;
			int k3 = 0;
			if (cosValue >= 0.0) k3 = 1; else k2 = 1;
			if (sinValue >= 0.0) k1 = 1; else k0 = 1;

			// Finally store the intersections if they are inside the respective
			// boundary ranges.
			double[] x = new double[2];
			double[] y = new double[2];
			if (x0x >= -1.0e-9 && x0x < volumeWidth_cm + 1.0e-9) {
				x[k0] = x0x;
				y[k0] = 0.0;
			}
			if (x1x >= -1.0e-9 && x1x < volumeWidth_cm + 1.0e-9) {
				x[k1] = x1x;
				y[k1] = volumeHeight_cm;
			}
			if (y0x >= -1.0e-9 && y0x < volumeHeight_cm + 1.0e-9) {
				x[k2] = 0.0;
				y[k2] = y0x;
			}
			if (y1x >= -1.0e-9 && y1x < volumeHeight_cm + 1.0e-9) {
				x[k3] = volumeWidth_cm;
				y[k3] = y1x;
			}

			// return start and end point
			x0_cm = x[0];
			y0_cm = y[0];
			x1_cm = x[1];
			y1_cm = y[1];
		}


		/// <summary>
		/// Creates an oblique slice in the xy plane.
		/// </summary>
		/// <param name="Ax_cm">x coordinate of the point A in cm</param>
		/// <param name="Ay_cm">y coordinate of the point A in cm</param>
		/// <param name="angle_deg">Inclination angle in degree</param>
		/// <param name="slice">Returns the slice</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		public void getObliqueSliceXY(double Ax_cm, double Ay_cm, double angle_deg, Slice slice, byte threshold) {
			double x0_cm, x1_cm, y0_cm, y1_cm;

			// determine start and end point of the oblique line in the xy plane
			getObliqueLineXY(Ax_cm, Ay_cm, angle_deg, out x0_cm, out y0_cm, out x1_cm, out y1_cm);

			// variables for loops, computations
			int i, j;
			double sx_cm, sy_cm;
			int ix, iy;
			byte v;

			// compute interval size and number of intervals in the oblique line
			double intervalWidth_cm  = voxelWidth_cm * Math.Cos(angle_deg * Math.PI / 180.0);
			double intervalHeight_cm = voxelHeight_cm * Math.Sin(angle_deg * Math.PI / 180.0);
			double intervalSize_cm = Math.Sqrt(intervalWidth_cm*intervalWidth_cm + intervalHeight_cm*intervalHeight_cm);
			intervalWidth_cm  = x1_cm - x0_cm;
			intervalHeight_cm = y1_cm - y0_cm;
			// The count is truncated, so a remainder shorter than one step is dropped. A line of
			// zero length gives 0 rows, and the increments below then divide by zero. With no rows
			// the loop does not run.
			int intervalCnt = (int) (Math.Sqrt(intervalWidth_cm*intervalWidth_cm + intervalHeight_cm*intervalHeight_cm) / intervalSize_cm);

			// prepare the slice
			slice.reset(depth, intervalCnt, voxelDepth_cm, intervalSize_cm);

			// decide on increments (walk from the end point back to the start point)
			sx_cm = x1_cm;
			sy_cm = y1_cm;
			intervalWidth_cm  = (x0_cm - x1_cm) / intervalCnt;
			intervalHeight_cm = (y0_cm - y1_cm) / intervalCnt;

			// set pixels
			for (j=0; j<intervalCnt; j++) {
				// Truncation picks the voxel that contains the sample point. Points exactly on the
				// far edge give index == width and fall into the zero branch.
				ix = (int) (sx_cm / voxelWidth_cm);
				iy = (int) (sy_cm / voxelHeight_cm);

				if (ix >= 0 && ix < width && iy >= 0 && iy < height) {
					// the shifted coordinate line is inside the graphic volume boundaries
					for (i=0; i<depth; i++) {
						v = getVoxel(ix, iy, i);
						if (v < threshold) v = 0;
						slice.setPixel(i, j, v);
					} // i
				} else {
					// the shifted coordinate line is outside the graphic volume boundaries
					// (then we have to drop all values for transparency determination)
					for (i=0; i<depth; i++) {
						slice.setPixel(i, j, 0);
					} // i
				}
				sx_cm += intervalWidth_cm;
				sy_cm += intervalHeight_cm;
			} // j
		}


		/// <summary>
		/// Creates an oblique slice in the yz plane.
		/// </summary>
		/// <param name="Ay_cm">y coordinate of the point A in cm</param>
		/// <param name="Az_cm">z coordinate of the point A in cm</param>
		/// <param name="angle_deg">Inclination angle in degree</param>
		/// <param name="slice">Returns the slice</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		public void getObliqueSliceYZ(double Ay_cm, double Az_cm, double angle_deg, Slice slice, byte threshold) {
			double x0_cm, x1_cm, y0_cm, y1_cm;

			// determine start and end point of the oblique line in the yz plane
			getObliqueLineYZ(Ay_cm, Az_cm, angle_deg, out x0_cm, out y0_cm, out x1_cm, out y1_cm);

			// variables for loops, computations
			int i, j;
			double sx_cm, sy_cm;
			int ix, iy;
			byte v;

			// compute interval size and number of intervals in the oblique line
			double intervalWidth_cm  = voxelDepth_cm * Math.Cos(angle_deg * Math.PI / 180.0);
			double intervalHeight_cm = voxelHeight_cm * Math.Sin(angle_deg * Math.PI / 180.0);
			double intervalSize_cm = Math.Sqrt(intervalWidth_cm*intervalWidth_cm + intervalHeight_cm*intervalHeight_cm);
			intervalWidth_cm  = x1_cm - x0_cm;
			intervalHeight_cm = y1_cm - y0_cm;
			int intervalCnt = (int) (Math.Sqrt(intervalWidth_cm*intervalWidth_cm + intervalHeight_cm*intervalHeight_cm) / intervalSize_cm);

			// prepare the slice
			slice.reset(width, intervalCnt, voxelWidth_cm, intervalSize_cm);

			// decide on increments (walk from the end point back to the start point)
			sx_cm = x1_cm;
			sy_cm = y1_cm;
			intervalWidth_cm  = (x0_cm - x1_cm) / intervalCnt;
			intervalHeight_cm = (y0_cm - y1_cm) / intervalCnt;

			// set pixels
			for (j=0; j<intervalCnt; j++) {
				// Here ix is the z index and iy the y index, following the (z, y) mapping of
				// getObliqueLineYZ.
				ix = (int) (sx_cm / voxelDepth_cm);
				iy = (int) (sy_cm / voxelHeight_cm);

				if (ix >= 0 && ix < depth && iy >= 0 && iy < height) {
					// the shifted coordinate line is inside the graphic volume boundaries
					for (i=0; i<width; i++) {
						v = getVoxel(i, iy, ix);
						if (v < threshold) v = 0;
						slice.setPixel(i, j, v);
					} // i
				} else {
					// the shifted coordinate line is outside the graphic volume boundaries
					// (then we have to drop all values for transparency determination)
					for (i=0; i<width; i++) {
						slice.setPixel(i, j, 0);
					} // i
				}
				sx_cm += intervalWidth_cm;
				sy_cm += intervalHeight_cm;
			} // j
		}


		/// <summary>
		/// Creates an oblique slice in the xz plane.
		/// </summary>
		/// <param name="Ax_cm">x coordinate of the point A in cm</param>
		/// <param name="Az_cm">z coordinate of the point A in cm</param>
		/// <param name="angle_deg">Inclination angle in degree</param>
		/// <param name="slice">Returns the slice</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		public void getObliqueSliceXZ(double Ax_cm, double Az_cm, double angle_deg, Slice slice, byte threshold) {
			double x0_cm, x1_cm, y0_cm, y1_cm;

			// determine start and end point of the oblique line in the xz plane
			getObliqueLineXZ(Ax_cm, Az_cm, angle_deg, out x0_cm, out y0_cm, out x1_cm, out y1_cm);

			// variables for loops, computations
			int i, j;
			double sx_cm, sy_cm;
			int ix, iy;
			byte v;

			// compute interval size and number of intervals in the oblique line
			double intervalWidth_cm  = voxelWidth_cm * Math.Cos(angle_deg * Math.PI / 180.0);
			double intervalHeight_cm = voxelDepth_cm * Math.Sin(angle_deg * Math.PI / 180.0);
			double intervalSize_cm = Math.Sqrt(intervalWidth_cm*intervalWidth_cm + intervalHeight_cm*intervalHeight_cm);
			intervalWidth_cm  = x1_cm - x0_cm;
			intervalHeight_cm = y1_cm - y0_cm;
			int intervalCnt = (int) (Math.Sqrt(intervalWidth_cm*intervalWidth_cm + intervalHeight_cm*intervalHeight_cm) / intervalSize_cm);

			// prepare the slice
			slice.reset(height, intervalCnt, voxelHeight_cm, intervalSize_cm);

			// decide on increments (walk from the end point back to the start point)
			sx_cm = x1_cm;
			sy_cm = y1_cm;
			intervalWidth_cm  = (x0_cm - x1_cm) / intervalCnt;
			intervalHeight_cm = (y0_cm - y1_cm) / intervalCnt;

			// set pixels
			for (j=0; j<intervalCnt; j++) {
				ix = (int) (sx_cm / voxelWidth_cm);
				// Here ix is the x index and iy the z index, following the (x, z) mapping of
				// getObliqueLineXZ.
				iy = (int) (sy_cm / voxelDepth_cm);

				if (ix >= 0 && ix < width && iy >= 0 && iy < depth) {
					// the shifted coordinate line is inside the graphic volume boundaries
					for (i=0; i<height; i++) {
						v = getVoxel(ix, i, iy);
						if (v < threshold) v = 0;
						slice.setPixel(i, j, v);
					} // i
				} else {
					// the shifted coordinate line is outside the graphic volume boundaries
					// (then we have to drop all values for transparency determination)
					for (i=0; i<height; i++) {
						slice.setPixel(i, j, 0);
					} // i
				}
				sx_cm += intervalWidth_cm;
				sy_cm += intervalHeight_cm;
			} // j
		}


		/// <summary>
		/// Creates an orthogonal slice in the xy plane.
		/// </summary>
		/// <param name="z_cm">z coordinate of plane [cm]</param>
		/// <param name="slice">Returns the slice.</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		public void getOrthogonalSliceXY(double z_cm, Slice slice, byte threshold) {
			// check range
			if (z_cm < 0.0 || z_cm >= depth*voxelDepth_cm) {
				// A plane outside the volume yields an empty 0×0 slice rather than an error.
				slice.reset(0, 0);
				return;
			}

			// compute slice number
			int sliceNumber = Math.Min((int) Math.Round(z_cm/voxelDepth_cm), depth-1);

			// reset slice
			slice.reset(width, height, voxelWidth_cm, voxelHeight_cm);

			// copy from volume
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					byte v = getVoxel(i, j, sliceNumber);
					if (v < threshold) v = 0;
					slice.setPixel(i, j, v);
				}
			}
		}


		/// <summary>
		/// Creates an orthogonal slice in the yz plane.
		/// </summary>
		/// <param name="x_cm">x coordinate of plane [cm]</param>
		/// <param name="slice">Returns the slice.</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		public void getOrthogonalSliceYZ(double x_cm, Slice slice, byte threshold) {
			// check range
			if (x_cm < 0.0 || x_cm >= width*voxelWidth_cm) {
				slice.reset(0, 0);
				return;
			}

			// compute slice number
			int sliceNumber = Math.Min((int) Math.Round(x_cm/voxelWidth_cm), width-1);

			// reset slice
			slice.reset(depth, height, voxelDepth_cm, voxelHeight_cm);

			// copy from volume
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					byte v = getVoxel(sliceNumber, j, i);
					if (v < threshold) v = 0;
					slice.setPixel(i, j, v);
				}
			}
		}


		/// <summary>
		/// Creates an orthogonal slice in the xz plane.
		/// </summary>
		/// <param name="y_cm">y coordinate of plane [cm]</param>
		/// <param name="slice">Returns the slice.</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		public void getOrthogonalSliceXZ(double
			y_cm, Slice slice, byte threshold) {
			// check range
			if (y_cm < 0.0 || y_cm >= height*voxelHeight_cm) {
				slice.reset(0, 0);
				return;
			}

			// compute slice number
			int sliceNumber = Math.Min((int) Math.Round(y_cm/voxelHeight_cm), height-1);

			// reset slice
			slice.reset(width, depth, voxelWidth_cm, voxelDepth_cm);

			// copy from volume
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					byte v = getVoxel(i, sliceNumber, j);
					if (v < threshold) v = 0;
					slice.setPixel(i, j, v);
				}
			}
		}


		/// <summary>
		/// Creates an orthogonal projection slice in the xy plane.
		/// </summary>
		/// <param name="z_cm">z coordinate of plane [cm]</param>
		/// <param name="slice">Returns the slice.</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		/// <param name="positiveDepthDirection">True if ahead is positive depth direction, false if behind is positive depth direction.</param>
		public void getOrthogonalProjectionXY(double z_cm, Slice slice, byte threshold, bool positiveDepthDirection) {
			// check range
			if (z_cm < 0.0 || z_cm >= depth*voxelDepth_cm) {
				slice.reset(0, 0);
				return;
			}

			// reset slice
			slice.reset(width, height, voxelWidth_cm, voxelHeight_cm);

			// Avoid overlapping of depending images by marking all values that are beyond
			// the actual plane. This way we can not just compute the most distant image
			// value, but we have to take only the visible ones.
			int[,] depthCoord = new int[width, height];
			int zSlice = Math.Min((int) Math.Round(z_cm/voxelDepth_cm), depth-1);

			// store most distant value
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = zSlice;
					// The march stops at the volume edge, at depth-1 or 0, so d always stays a
					// valid index even when nothing passes the threshold.
					if (positiveDepthDirection) for (; d<depth-1 && getVoxel(i, j, d) < threshold; d++);
					else for (; d>0 && getVoxel(i, j, d) < threshold; d--);

					// store max depth coordinate with a value >= threshold
					byte v = getVoxel(i, j, d);
					if (v >= threshold) depthCoord[i, j] = d;
					else                depthCoord[i, j] = -1;

					// store max depth value >= threshold, make dark if below threshold
					if (d == zSlice) {
						if (v < threshold) v = 0;
						slice.setPixel(i, j, v);
					}
				}
			}

			// create depth coordinate histogram
			int[] depthHisto = new int[depth];
			for (int i=0; i<depthHisto.Length; i++) depthHisto[i] = 0;

			// compute histogram
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = depthCoord[i, j];
					if (d != -1 && d != zSlice) depthHisto[d]++;
				}
			}
			// This turns the counts into a cumulative distribution, so each shade reflects the
			// share of hits at or before that depth.
			for (int i=1; i<depthHisto.Length; i++) depthHisto[i] += depthHisto[i-1];

			// convert depth histogram to color lookup table
			int[] depthLUT = new int[depth];
			int maxHisto = depthHisto[depthHisto.Length - 1];
			// If there are no off-plane hits, all counts are zero. Using 1 avoids dividing by zero
			// and gives every entry the end value of its range.
			if (maxHisto == 0) maxHisto = 1;
			if (positiveDepthDirection) {
				// Going forward, nearer hits come out brighter: 255 falls toward 127 as the
				// cumulative share grows. Backward, the shades go from 127 up toward 255. For
				// example, with half the hits at or before d, the shade is 255 - 64 = 191 in one
				// direction and 127 + 64 = 191 in the other.
				for (int i=0; i<depthHisto.Length; i++) depthLUT[i] = 255 - (128 * depthHisto[i] / maxHisto);
			} else {
				for (int i=0; i<depthHisto.Length; i++) depthLUT[i] = 127 + (128 * depthHisto[i] / maxHisto);
			}

			// apply depth coordinates as grays (luminances)
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = depthCoord[i, j];
					if (d != -1 && d != zSlice) slice.setPixel(i, j, (byte) depthLUT[d]);
						else if (d == -1)       slice.setPixel(i, j, 0);
				}
			}
		}


		/// <summary>
		/// Creates an orthogonal projection slice in the yz plane.
		/// </summary>
		/// <param name="x_cm">x coordinate of plane [cm]</param>
		/// <param name="slice">Returns the slice.</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		/// <param name="positiveDepthDirection">True if ahead is positive depth direction, false if behind is positive depth direction.</param>
		public void getOrthogonalProjectionYZ(double x_cm, Slice slice, byte threshold, bool positiveDepthDirection) {
			// check range
			if (x_cm < 0.0 || x_cm >= width*voxelWidth_cm) {
				slice.reset(0, 0);
				return;
			}

			// reset slice
			slice.reset(depth, height, voxelDepth_cm, voxelHeight_cm);

			// Avoid overlapping of depending images by marking all values that are beyond
			// the actual plane. This way we can not just compute the most distant image
			// value, but we have to take only the visible ones.
			int[,] depthCoord = new int[depth, height];
			int xSlice = Math.Min((int) Math.Round(x_cm/voxelWidth_cm), width-1);

			// store most distant value
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = xSlice;
					if (positiveDepthDirection) for (; d<width-1 && getVoxel(d, j, i) < threshold; d++);
					else for (; d>0 && getVoxel(d, j, i) < threshold; d--);

					// store max depth coordinate with a value >= threshold
					byte v = getVoxel(d, j, i);
					if (v >= threshold) depthCoord[i, j] = d;
					else                depthCoord[i, j] = -1;

					// store max depth value >= threshold, make dark if below threshold
					if (d == xSlice) {
						if (v < threshold) v = 0;
						slice.setPixel(i, j, v);
					}
				}
			}

			// create depth coordinate histogram
			int[] depthHisto = new int[width];
			for (int i=0; i<depthHisto.Length; i++) depthHisto[i] = 0;

			// compute histogram
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = depthCoord[i, j];
					if (d != -1 && d != xSlice) depthHisto[d]++;
				}
			}
			for (int i=1; i<depthHisto.Length; i++) depthHisto[i] += depthHisto[i-1];

			// convert depth histogram to color lookup table
			int[] depthLUT = new int[width];
			int maxHisto = depthHisto[depthHisto.Length - 1];
			if (maxHisto == 0) maxHisto = 1;
			if (positiveDepthDirection) {
				for (int i=0; i<depthHisto.Length; i++) depthLUT[i] = 255 - (128 * depthHisto[i] / maxHisto);
			} else {
				for (int i=0; i<depthHisto.Length; i++) depthLUT[i] = 127 + (128 * depthHisto[i] / maxHisto);
			}

			// apply depth coordinates as grays (luminances)
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = depthCoord[i, j];
					if (d != -1 && d != xSlice) slice.setPixel(i, j, (byte) depthLUT[d]);
						else if (d == -1)       slice.setPixel(i, j, 0);
				}
			}
		}


		/// <summary>
		/// Creates an orthogonal projection slice in the xz plane.
		/// </summary>
		/// <param name="y_cm">y coordinate of plane [cm]</param>
		/// <param name="slice">Returns the slice.</param>
		/// <param name="threshold">Pixel values (voxels) smaller than this value will be replaced by zero.</param>
		/// <param name="positiveDepthDirection">True if ahead is positive depth direction, false if behind is positive depth direction.</param>
		public void getOrthogonalProjectionXZ(double y_cm, Slice slice, byte threshold, bool positiveDepthDirection) {
			// check range
			if (y_cm < 0.0 || y_cm >= height*voxelHeight_cm) {
				slice.reset(0, 0);
				return;
			}

			// reset slice
			slice.reset(width, depth, voxelWidth_cm, voxelDepth_cm);

			// Avoid overlapping of depending images by marking all values that are beyond
			// the actual plane. This way we can not just compute the most distant image
			// value, but we have to take only the visible ones.
			int[,] depthCoord = new int[width, depth];
			int ySlice = Math.Min((int) Math.Round(y_cm/voxelHeight_cm), height-1);

			// store most distant value
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = ySlice;
					if (positiveDepthDirection) for (; d<height-1 && getVoxel(i, d, j) < threshold; d++);
					else for (; d>0 && getVoxel(i, d, j) < threshold; d--);

					// store max depth coordinate with a value >= threshold
					byte v = getVoxel(i, d, j);
					if (v >= threshold) depthCoord[i, j] = d;
					else                depthCoord[i, j] = -1;

					// store max depth value >= threshold, make dark if below threshold
					if (d == ySlice) {
						if (v < threshold) v = 0;
						slice.setPixel(i, j, v);
					}
				}
			}

			// create depth coordinate histogram
			int[] depthHisto = new int[height];
			for (int i=0; i<depthHisto.Length; i++) depthHisto[i] = 0;

			// compute histogram
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = depthCoord[i, j];
					if (d != -1 && d != ySlice) depthHisto[d]++;
				}
			}
			for (int i=1; i<depthHisto.Length; i++) depthHisto[i] += depthHisto[i-1];

			// convert depth histogram to color lookup table
			int[] depthLUT = new int[height];
			int maxHisto = depthHisto[depthHisto.Length - 1];
			if (maxHisto == 0) maxHisto = 1;
			if (positiveDepthDirection) {
				for (int i=0; i<depthHisto.Length; i++) depthLUT[i] = 255 - (128 * depthHisto[i] / maxHisto);
			} else {
				for (int i=0; i<depthHisto.Length; i++) depthLUT[i] = 127 + (128 * depthHisto[i] / maxHisto);
			}

			// apply depth coordinates as grays (luminances)
			for (int i=0; i<slice.width; i++) {
				for (int j=0; j<slice.height; j++) {
					int d = depthCoord[i, j];
					if (d != -1 && d != ySlice) slice.setPixel(i, j, (byte) depthLUT[d]);
						else if (d == -1)       slice.setPixel(i, j, 0);
				}
			}
		}


		/// <summary>
		/// Copies this volume to a target volume.
		/// </summary>
		/// <param name="target">Volume that receives the copy</param>
		public void copyTo(Volume target) {
			if (target == null) return;
			// Calling reset resizes the target only when its dimensions differ. The copy below
			// then overwrites every voxel.
			target.reset(width, height, depth, voxelWidth_cm, voxelHeight_cm, voxelDepth_cm);

			int voxelCnt = width * height * depth;
			// The target array is null only when this volume has zero voxels, and in that case
			// there is nothing to copy.
			if (target.voxel != null) {
				for (int i=0; i<voxelCnt; i++) target.voxel[i] = voxel[i];
			}
		}



		/// <summary>
		/// Flips volume around the x direction (left-right)
		/// </summary>
		public void flipX() {
			if (voxel == null) return;
			byte tmp;
			// Only half the columns are swapped. With an odd width, the middle column maps onto
			// itself and stays as it is.
			for (int x=0; x<width/2; x++) {
				for (int y=0; y<height; y++) {
					for (int z=0; z<depth; z++) {
						tmp = getVoxel(x, y, z);
						setVoxel(x, y, z, getVoxel(width-1-x, y, z));
						setVoxel(width-1-x, y, z, tmp);
					}
				}
			}
		}


		/// <summary>
		/// Flips volume around the y direction (top-down)
		/// </summary>
		public void flipY() {
			if (voxel == null) return;
			byte tmp;
			for (int x=0; x<width; x++) {
				for (int y=0; y<height/2; y++) {
					for (int z=0; z<depth; z++) {
						tmp = getVoxel(x, y, z);
						setVoxel(x, y, z, getVoxel(x, height-1-y, z));
						setVoxel(x, height-1-y, z, tmp);
					}
				}
			}
		}


		/// <summary>
		/// Flips volume around the z direction (foreground-background)
		/// </summary>
		public void flipZ() {
			if (voxel == null) return;
			byte tmp;
			for (int x=0; x<width; x++) {
				for (int y=0; y<height; y++) {
					for (int z=0; z<depth/2; z++) {
						tmp = getVoxel(x, y, z);
						setVoxel(x, y, z, getVoxel(x, y, depth-1-z));
						setVoxel(x, y, depth-1-z, tmp);
					}
				}
			}
		}


		/// <summary>
		/// Rotates volume around the x direction through its centre and writes the result into target
		/// </summary>
		/// <param name="angle_deg">Rotation angle in degree</param>
		/// <param name="target">Volume that receives the rotated volume (may be this volume)</param>
		public void rotateX(double angle_deg, Volume target) {
			rotate(1, 2, angle_deg, target);
		}


		/// <summary>
		/// Rotates volume around the y direction through its centre and writes the result into target
		/// </summary>
		/// <param name="angle_deg">Rotation angle in degree</param>
		/// <param name="target">Volume that receives the rotated volume (may be this volume)</param>
		public void rotateY(double angle_deg, Volume target) {
			rotate(2, 0, angle_deg, target);
		}


		/// <summary>
		/// Rotates volume around the z direction through its centre and writes the result into target
		/// </summary>
		/// <param name="angle_deg">Rotation angle in degree</param>
		/// <param name="target">Volume that receives the rotated volume (may be this volume)</param>
		public void rotateZ(double angle_deg, Volume target) {
			rotate(0, 1, angle_deg, target);
		}


		/// <summary>
		/// Turns the volume in the plane of the axes u and v (0=x, 1=y, 2=z), from u towards v.
		/// The target keeps the voxel sizes and grows so that it holds the whole turned volume.
		/// Each target voxel takes the source voxel that contains its centre under the inverse
		/// turn, and 0 where that lies outside the source.
		/// </summary>
		private void rotate(int u, int v, double angle_deg, Volume target) {
			if (voxel == null) return;
			double c = Math.Cos(angle_deg*Math.PI/180.0);
			double s = Math.Sin(angle_deg*Math.PI/180.0);
			int[] size = {width, height, depth};
			double[] voxSize = {voxelWidth_cm, voxelHeight_cm, voxelDepth_cm};
			double sizeU_cm = size[u]*voxSize[u];
			double sizeV_cm = size[v]*voxSize[v];

			// The turned box spans the projections of both sides; the small offset keeps
			// rounding noise (cos 90° is not exactly 0) from adding a voxel.
			int[] newSize = {width, height, depth};
			newSize[u] = (int) Math.Ceiling((Math.Abs(c)*sizeU_cm + Math.Abs(s)*sizeV_cm)/voxSize[u] - 1.0e-6);
			newSize[v] = (int) Math.Ceiling((Math.Abs(s)*sizeU_cm + Math.Abs(c)*sizeV_cm)/voxSize[v] - 1.0e-6);

			// The result is built in a temporary volume, because the target may be this volume.
			Volume tmp = new Volume();
			tmp.reset(newSize[0], newSize[1], newSize[2], voxelWidth_cm, voxelHeight_cm, voxelDepth_cm);
			int[] t = new int[3];
			int[] src = new int[3];
			for (t[0]=0; t[0]<newSize[0]; t[0]++) {
				for (t[1]=0; t[1]<newSize[1]; t[1]++) {
					for (t[2]=0; t[2]<newSize[2]; t[2]++) {
						// centre of the target voxel relative to the centre of the target
						double pu = (t[u]+0.5)*voxSize[u] - newSize[u]*voxSize[u]/2;
						double pv = (t[v]+0.5)*voxSize[v] - newSize[v]*voxSize[v]/2;
						t.CopyTo(src, 0);
						src[u] = (int) Math.Floor(( c*pu + s*pv + sizeU_cm/2)/voxSize[u]);
						src[v] = (int) Math.Floor((-s*pu + c*pv + sizeV_cm/2)/voxSize[v]);
						if (src[u] >= 0 && src[u] < size[u] && src[v] >= 0 && src[v] < size[v])
							tmp.setVoxel(t[0], t[1], t[2], getVoxel(src[0], src[1], src[2]));
					}
				}
			}
			tmp.copyTo(target);
		}


		/// <summary>
		/// Performs a histogram equalization of the volume data. 
		/// </summary>
		public void histogramEqualization() 
		{
			int i;
			int[] histo = new int[256];
			int[] cumHisto = new int[256];
			int voxelCnt = width * height * depth;
			// voxelCnt is taken before this check, and a null array is accepted. A non-null array
			// with zero voxels would divide by zero below.
			if (voxel == null) return;

			// calc histogram
			for (i=0; i<256; i++) histo[i] = 0;
			for (i=0; i<voxelCnt; i++) histo[voxel[i]]++;

			// calc cumulative histogram
			cumHisto[0] = histo[0];
			for (i=1; i<256; i++) cumHisto[i] = cumHisto[i-1] + histo[i];

			// normalize cumulated histogram
			int[] normCumHisto = new int[256];
			for (i=0; i<256; i++) {
				// Each value is mapped to its cumulative fraction scaled to 0..256. Only values
				// whose cumulative count equals the total reach 256, and those are clamped to 255.
				// For example, if 30% of voxels are at or below a value, it maps to 76.
				normCumHisto[i] = (int) ((long) cumHisto[i] * 256 / voxelCnt);
				if (normCumHisto[i] >= 256) normCumHisto[i] = 255;
			}

			// apply lookup table
			for (i=0; i<voxelCnt; i++) voxel[i] = (byte) normCumHisto[voxel[i]];
		}
	}
}
