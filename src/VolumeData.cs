using System.Globalization;

namespace Image3D_2
{
	/// <summary>
	/// Stores all information that describes a volume data set in Image3D.
	/// </summary>
	public class VolumeData
	{
		/// <summary>Standard culture data for numbers.</summary>
		private static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;


		/// <summary>
		/// Volume data consisting of 3D coordinates and gray values (8 bit integer representing luminance, where 0=black and 255=white).
		/// </summary>
		public Volume volume;

		/// <summary>
		/// Path name where all the 2D images of the volume data set are stored.
		/// </summary>
		public string directory;

		/// <summary>
		/// Informal description of the content of the volume data set.
		/// </summary>
		public string description;

		/// <summary>
		/// Specifies which volume values will be taken into account when building slices
		/// and projections. If, for example, the transparencyThreshold is 25, then all voxels
		/// with a value &lt;25 will be treated as totally transparent.
		/// </summary>
		public int transparencyThreshold;

		/// <summary>
		/// Current slice view of the volume.
		/// </summary>
		public SliceView currSliceView;

		/// <summary>
		/// Slices of the volume that can be stored in the volume file and retrieved later. The tagging of slices with
		/// labels is useful to store different informative slices of the same volume data in one file.
		/// </summary>
		public SliceView[] sliceView;



		/// <summary>
		/// Constructor
		/// </summary>
		public VolumeData()
		{
			// The views and the volume must exist before reset, because reset calls into them.
			currSliceView = new SliceView();

			volume = new Volume();

			// store some custom views
			sliceView = new SliceView[Image3D.MAX_SLICE_VIEWS];
			// There are always MAX_SLICE_VIEWS stored view slots, each preallocated so that reset
			// and later access never see null.
			for (int i=0; i<Image3D.MAX_SLICE_VIEWS; i++) sliceView[i] = new SliceView();

			reset();
		}


		private void reset() {
			// volume
			volume.reset(0, 0, 0, Volume.DEFAULT_VOXEL_WIDTH_CM, Volume.DEFAULT_VOXEL_HEIGHT_CM, Volume.DEFAULT_VOXEL_DEPTH_CM);

			// volume data description string
			directory = "";
			description = "Volume data set";
			// A value of 0 means no voxel counts as transparent, since no byte value is below 0.
			transparencyThreshold = 0;

			// current view
			currSliceView.reset();

			// stored views
			for (int i=0; i<sliceView.Length; i++) sliceView[i].reset();
		}
	}
}
