/*
 * Displays and edits up to four voxel volumes. The large main picture shows an orthogonal slice,
 * an oblique slice or a projection of the current volume, with an optional overlay volume on top.
 * The small side picture shows the orthogonal slice and, for oblique views, the line where the
 * oblique plane cuts it. Event handlers change fields such as the volume indexes, zoom, scroll and
 * the slice view settings, set mainSliceChanged when the slice must be taken from the volume
 * again, then call setControls and paintAll. The painters fill the DisplayTransformation objects
 * that every mouse handler and coordinate helper reads, so mouse tools only work after a
 * successful paint.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;

namespace Image3D_2
{
	public class Image3D : System.Windows.Forms.Form
	{
		/// <summary>
		/// paths are built by adding this name, after a backslash, to a volume folder; loadViewData
		/// reads the file and miSaveViewData_Click writes it.
		/// </summary>
		private const string VIEW_DATA_FILE_NAME = "ViewData.xml";

		/// <summary>
		/// These sizes are used for the picture controls, the bitmaps and the
		/// windowW_pix/windowH_pix of mainPictureTrans and overlayTrans, so all three stay the same
		/// size.
		/// </summary>
		private const int MAIN_PICTURE_WIDTH = 768;
		private const int MAIN_PICTURE_HEIGHT = 768;
		/// <summary>
		/// The side picture is half the main picture's size on each axis and is always fitted
		/// whole, with no zoom or scroll.
		/// </summary>
		private const int SIDE_PICTURE_WIDTH = 384;
		private const int SIDE_PICTURE_HEIGHT = 384;

		/// <summary>
		/// Both volume combo boxes list one entry per slot, and cutAndSave saves slot
		/// NUM_VOLUMES-1.
		/// </summary>
		public const int NUM_VOLUMES = 4;
		/// <summary>
		/// Loops over sliceView.spline, splineName and isDashedSpline run to this count, so those
		/// arrays must have at least this many entries.
		/// </summary>
		public const int MAX_SPLINES = 32;
		/// <summary>
		/// btnToList_Click and loadViewData index vd.sliceView up to this count.
		/// </summary>
		public const int MAX_SLICE_VIEWS = 32;

		/// <summary>
		/// setControls sets this to true while it writes control values. The ValueChanged,
		/// CheckedChanged and SelectedIndexChanged handlers return at once while it is true, so
		/// programmatic updates do not change state or start another repaint.
		/// </summary>
		private bool internalUpdate;

		/// <summary>
		/// Set in Main before Application.Run, and public static, so the running form can be
		/// reached through the class.
		/// </summary>
		public static Image3D image3D;

		private System.Windows.Forms.ContextMenu splineContextMenu;
		private System.Windows.Forms.VScrollBar scrMainVert;
		private System.Windows.Forms.HScrollBar scrMainHorz;
		private System.Windows.Forms.Panel panPlane;
		private System.Windows.Forms.RadioButton rbtnPlaneXZ;
		private System.Windows.Forms.RadioButton rbtnPlaneYZ;
		private System.Windows.Forms.RadioButton rbtnPlaneXY;
		private System.Windows.Forms.Label labSliceDepth;
		private System.Windows.Forms.HScrollBar scrSliceDepth;
		private System.Windows.Forms.Label labObliqueAngle;
		private System.Windows.Forms.VScrollBar scrObliqueAngle;
		private System.Windows.Forms.PictureBox picMain;
		private System.Windows.Forms.PictureBox picSide;
		private System.Windows.Forms.Button btnTest;
		private System.Windows.Forms.Label labOverlayThreshold;
		private System.Windows.Forms.Label labBasisThreshold;
		private System.Windows.Forms.HScrollBar scrOverlayThreshold;
		private System.Windows.Forms.HScrollBar scrBasisThreshold;
		private System.Windows.Forms.Label statOverlayThreshold;
		private System.Windows.Forms.Label statBasisThreshold;
		private System.Windows.Forms.ComboBox lstOverlayVolume;
		private System.Windows.Forms.ComboBox lstBasisVolume;
		private System.Windows.Forms.Label statOverlayVolume;
		private System.Windows.Forms.Label statBasisVolume;
		private System.Windows.Forms.Label statMainZoom;
		private System.Windows.Forms.Label labMainZoom;
		private System.Windows.Forms.VScrollBar scrMainZoom;
		private System.Windows.Forms.CheckBox chkObliqueSlice;
		private System.Windows.Forms.ListBox lstSliceViews;
		private System.Windows.Forms.Panel panTools;
		private System.Windows.Forms.RadioButton rbtnNoTool;
		private System.Windows.Forms.RadioButton rbtnSelectRegion;
		private System.Windows.Forms.RadioButton rbtnMoveOverlay;
		private System.Windows.Forms.RadioButton rbtnMeasureDistance;
		private System.Windows.Forms.Label labPosition2D;
		private System.Windows.Forms.Label labPosition3D;


		/// <summary>
		/// These three dialogs are created once and reused on every call of their menu handlers.
		/// The other dialogs are created anew for each call.
		/// </summary>
		public RotateVolumeDialog rotateVolumeDialog = new RotateVolumeDialog();
		public FlipVolumeDialog flipVolumeDialog = new FlipVolumeDialog();
		public CopyVolumeDialog copyVolumeDialog = new CopyVolumeDialog();

		/// <summary>
		/// Invariant culture formatting gives a '.' decimal point in labels, in the view data XML
		/// and in the SVG output, whatever the system locale is.
		/// </summary>
		private static System.Globalization.NumberFormatInfo numberFormat
		= System.Globalization.CultureInfo.InvariantCulture.NumberFormat;

		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem miFile;
		private MenuItem miVolume;
		private MenuItem miSelectBasisVolume;
		private MenuItem miCopyVolume;
		private MenuItem miClearVolume;
		private MenuItem miFlipVolume;
		private MenuItem menuItem7;
		private MenuItem miRotateVolume;
		private MenuItem menuItem10;
		private MenuItem miHistogramEquaization;
		private MenuItem miSettings;
		private MenuItem miMergeVolumes;
		private MenuItem miCutRegion;
		private MenuItem miLoadVolume;
		private MenuItem miSaveVolume;
		private MenuItem menuItem17;
		private MenuItem miExit;
		private Label labSeparator;
		/// <summary>
		/// Index into volumeData of the volume shown, always in 0..NUM_VOLUMES-1.
		/// </summary>
		private int currentVolume;
		/// <summary>
		/// -1 means no overlay. lstOverlayVolume holds "none" at index 0, so the combo index is
		/// always overlayVolume+1.
		/// </summary>
		private int overlayVolume;
		private ToolType selectedTool;
		/// <summary>
		/// When true, each new slice is sent through runEdgeDetector, and the edge image replaces
		/// the slice pixels that are shown.
		/// </summary>
		private bool showEdgePicture;

		/// <summary>
		/// paintMainPicture takes the slice from the volume again only while this is true, and then
		/// clears it. The zoom handler leaves it unchanged, because zooming only changes how the
		/// existing slice is mapped to the window.
		/// </summary>
		private bool mainSliceChanged;

		/// <summary>
		/// Used only for non-oblique views. They choose getOrthogonalProjection* instead of
		/// getOrthogonalSlice* and pass the direction flag through.
		/// </summary>
		private bool doProjection;
		private bool projectionDirection;

		/// <summary>
		/// Region corners are in volume cm. At mouse down the coordinate on the axis normal to the
		/// plane is set to 0, and cutVolume then replaces that axis with the full volume range.
		/// </summary>
		private double regionX0_cm;
		private double regionY0_cm;
		private double regionZ0_cm;
		private double regionX1_cm;
		private double regionY1_cm;
		private double regionZ1_cm;

		/// <summary>
		/// Cleared whenever the plane, the oblique mode or the loaded volume changes, because the
		/// corners only make sense in the plane in which they were drawn.
		/// </summary>
		private bool isValidRegion;

		/// <summary>
		/// Distance endpoints are in the slice plane's own cm coordinates, not in volume
		/// coordinates, so the measured length is a 2D length within the shown slice.
		/// </summary>
		private double distanceX0_cm;
		private double distanceY0_cm;
		private double distanceX1_cm;
		private double distanceY1_cm;

		private bool isValidDistance;

		/// <summary>
		/// Position of the overlay volume's origin relative to the basis origin, in cm. Painting
		/// and mergeVolumes both read it, and a MOVE_OVERLAY drag changes it.
		/// </summary>
		private double overlayX_cm;
		private double overlayY_cm;
		private double overlayZ_cm;

		/// <summary>
		/// Ranges from 1.0 to 4.0 (scrMainZoom 10..40 divided by 10). The visible region of the
		/// slice is the fitted size divided by zoom.
		/// </summary>
		private double zoom;

		/// <summary>
		/// A fraction from 0 to 1 (scrollbar value/100). It gives the share of the spare width
		/// (image width minus visible width) that lies left of the visible region. Example: a 20 cm
		/// image at zoom 2 shows 10 cm, so scrollX 0.5 starts the view at 5 cm.
		/// </summary>
		private double scrollX;

		private double scrollY;

		/// <summary>
		/// Created in initVars and never replaced. Operations copy into the existing Volume
		/// objects, so each slot keeps its description, directory and slice views.
		/// </summary>
		public VolumeData[] volumeData;

		private string selectedDirectory;


		/// <summary>
		/// mxOld/myOld hold the previous mouse position. Drags for the overlay and for whole
		/// splines use the difference to it, and picMain_MouseMove updates them after every event.
		/// </summary>
		private bool dragInMainPicture;
		private int mxOld;
		private int myOld;

		/// <summary>
		/// -1 means nothing is selected. A selected spline with selectedSplinePoint -1 is dragged
		/// as a whole, so every control point moves.
		/// </summary>
		private int selectedSpline = -1;
		private int selectedSplinePoint = -1;
		/// <summary>
		/// Curve parameter of the point on the selected spline nearest to the right click.
		/// addSplinePoint treats exactly 0 and exactly 1 as the two ends.
		/// </summary>
		private double selectedSplineParam;

		/// <summary>
		/// Set on a right click so that the selection survives the mouse-up or mouse-leave that
		/// follows while the context menu is open. Every context menu handler clears it again.
		/// </summary>
		private bool keepSplineSelection;

		private bool showSplineNames;

		/// <summary>
		/// Right-click position in slice cm. addSpline and addSplinePoint insert their new points
		/// here.
		/// </summary>
		private Point2D splinePoint_cm = new Point2D();
		private bool splinesChanged;

		/// <summary>
		/// Both bitmaps are 24-bit RGB, and the painters write the same gray byte into all three
		/// channels.
		/// </summary>
		private Bitmap mainPicture;
		private Bitmap sidePicture;
		/// <summary>
		/// mainPictureSlice holds the slice taken from the volume, and after edge detection it
		/// holds the edge image. The next four buffers are scratch space for runEdgeDetector.
		/// </summary>
		private Slice mainPictureSlice;
		private Slice mainPictureSmooth;
		private Slice mainPictureEdges;
		private Slice edgeDirection;
		private Slice edgeStrength;
		private Slice sidePictureSlice;
		private Slice overlaySlice;
		/// <summary>
		/// The painters fill these on every paint. The coordinate helpers read them to convert
		/// between window pixels, slice pixels and cm.
		/// </summary>
		private DisplayTransformation mainPictureTrans;
		private DisplayTransformation sidePictureTrans;
		private DisplayTransformation overlayTrans;
		/// <summary>
		/// Every spline with at least two control points is sampled into these 512 points and drawn
		/// as one polyline. The same array is reused for each spline.
		/// </summary>
		private PointF[] splineHelpPoints = new PointF[512];

		private System.Windows.Forms.RadioButton rbtnSpline;

		private Button btnToView;
		private Button btnToList;
		private CheckBox chkShowSplineNames;
		private Button btnDeleteListItem;
		private MenuItem menuItem1;
		private MenuItem miSaveViewData;
		private MenuItem miLoadViewData;
		private MenuItem miView;
		private MenuItem miSaveSplinesTxt;
		private CheckBox chkShowEdgePicture;
		private MenuItem miHelp;
		private MenuItem miHelpKeys;
		private MenuItem miSaveSplinesSvg;
		private MenuItem miDashedSpline;
		private MenuItem menuItem4;
		private MenuItem miMedianSlice;
		private Label labFileName;
		private CheckBox chkProjection;
		private CheckBox chkProjectionDirection;

		/// <summary>
		/// The order matters. Controls, bitmaps, slices and transformations must exist before
		/// paintAll. initVars must run before setControls, because setControls reads
		/// volumeData[currentVolume].
		/// </summary>
		public Image3D()
		{
			InitializeComponent();

			// The picture boxes are resized to the constants, so they match the bitmaps whatever
			// size the designer gave them.
			picMain.Size = new Size(MAIN_PICTURE_WIDTH, MAIN_PICTURE_HEIGHT);
			picSide.Size = new Size(SIDE_PICTURE_WIDTH, SIDE_PICTURE_HEIGHT);

			mainPicture = new Bitmap(
				MAIN_PICTURE_WIDTH,
				MAIN_PICTURE_HEIGHT,
				PixelFormat.Format24bppRgb);

			sidePicture = new Bitmap(
				SIDE_PICTURE_WIDTH,
				SIDE_PICTURE_HEIGHT,
				PixelFormat.Format24bppRgb);

			mainPictureSlice = new Slice();
			mainPictureSmooth = new Slice();
			mainPictureEdges = new Slice();
			edgeDirection = new Slice();
			edgeStrength = new Slice();
			sidePictureSlice = new Slice();
			overlaySlice = new Slice();

			mainPictureTrans = new DisplayTransformation();
			sidePictureTrans = new DisplayTransformation();
			overlayTrans = new DisplayTransformation();

			// The spline context menu is built in code. miDashedSpline is kept in a field so that
			// the right-click handler can show, hide and check it for the spline under the cursor.
			splineContextMenu = new System.Windows.Forms.ContextMenu();
			splineContextMenu.MenuItems.Add("Add control point", new System.EventHandler(addSplinePoint));
			splineContextMenu.MenuItems.Add("Delete control point", new System.EventHandler(deleteSplinePoint));
			splineContextMenu.MenuItems.Add("-");
			splineContextMenu.MenuItems.Add("Add spline", new System.EventHandler(addSpline));
			splineContextMenu.MenuItems.Add("Delete spline", new System.EventHandler(deleteSpline));
			splineContextMenu.MenuItems.Add("Set spline name", new System.EventHandler(setSplineName));
			miDashedSpline = new MenuItem("Dashed spline", new System.EventHandler(dashedSpline));
			splineContextMenu.MenuItems.Add(miDashedSpline);
			splineContextMenu.MenuItems.Add("-");
			splineContextMenu.MenuItems.Add("Delete all splines", new System.EventHandler(deleteAllSplines));

			// initVars creates volumeData, which setControls and paintAll both read at once.
			initVars();
			setControls();
			paintAll();
		}

		/// <summary>
		/// Creates every volume slot with a numbered default description. It then sets directories
		/// and voxel sizes for slots 0 and 1: slot 0 has 0.5 cm depth and 0.1 cm width and height,
		/// and slot 1 is 0.1 cm on all axes.
		/// </summary>
		private void initVars()
		{
			volumeData = new VolumeData[NUM_VOLUMES];
			for(int i=0; i<NUM_VOLUMES; i++)
			{
				volumeData[i] = new VolumeData();
				volumeData[i].description = "Volume data set "+i.ToString(numberFormat);
			}

			VolumeData vd = volumeData[0];
			vd.directory = @"C:\Data\Volumes\Set0";
			vd.volume.voxelDepth_cm = 0.5;
			vd.volume.voxelWidth_cm = 0.1;
			vd.volume.voxelHeight_cm = 0.1;

			vd = volumeData[1];
			vd.directory = @"C:\Data\Volumes\Teeth";
			vd.description = "Teeth";
			vd.volume.voxelDepth_cm = 0.1;
			vd.volume.voxelWidth_cm = 0.1;
			vd.volume.voxelHeight_cm = 0.1;

			currentVolume = 0;
			overlayVolume = -1;

			overlayX_cm = 0;
			overlayY_cm = 0;
			overlayZ_cm = 0;

			regionX0_cm = 0;
			regionY0_cm = 0;
			regionZ0_cm = 0;
			// The starting region is a 6 cm square at the origin. It is drawn only when the
			// select-region tool is active.
			regionX1_cm = 6;
			regionY1_cm = 6;
			regionZ1_cm = 0;

			isValidRegion = true;

			zoom = 1;

			scrollX = 0;
			scrollY = 0;

			selectedTool = ToolType.NONE;

			showEdgePicture = false;

			mainSliceChanged = true;

			doProjection = false;
			projectionDirection = true;
		}

		/// <summary>
		/// Copies the form's state into all widgets. It must be called after any change that the
		/// controls show. Every write happens under internalUpdate, so the change events it fires
		/// are ignored.
		/// </summary>
		private void setControls()
		{
			VolumeData vd = volumeData[currentVolume];
			SliceView sliceView = vd.currSliceView;

			internalUpdate = true;

			// Both lists are rebuilt on each call so that description changes from the settings
			// dialog or from view data appear at once.
			lstBasisVolume.Items.Clear();
			lstOverlayVolume.Items.Clear();
			lstOverlayVolume.Items.Add("none");
			for(int i=0; i<NUM_VOLUMES; i++)
			{
				lstBasisVolume.Items.Add("#"+i+": "+volumeData[i].description);
				lstOverlayVolume.Items.Add("#"+i+": "+volumeData[i].description);
			}
			lstBasisVolume.SelectedIndex = currentVolume;
			// The +1 skips the "none" entry, so overlayVolume -1 selects index 0.
			lstOverlayVolume.SelectedIndex = overlayVolume+1;

			scrBasisThreshold.Value = vd.transparencyThreshold;
			labBasisThreshold.Text =
				vd.transparencyThreshold.ToString(numberFormat)+"     ";

			// With no overlay the threshold scrollbar is disabled and keeps its old value. The
			// label is blanked with spaces.
			if(overlayVolume == -1)
			{
				scrOverlayThreshold.Enabled = false;
				labOverlayThreshold.Text = "          ";
			}
			else
			{
				scrOverlayThreshold.Enabled = true;
				scrOverlayThreshold.Value =
					volumeData[overlayVolume].transparencyThreshold;
				labOverlayThreshold.Text =
					volumeData[overlayVolume].transparencyThreshold.ToString(numberFormat)+"     ";

			}

			// Maps zoom back to the 10..40 scrollbar range, so zoom 2.5 becomes 25.
			scrMainZoom.Value = (int) (zoom*10);
			labMainZoom.Text = zoom+"    ";

			// Math.Round is needed because the double product can fall just below a whole number:
			// 0.29*100 is 28.999999999999996, which a plain cast would turn into 28.
			scrMainHorz.Value = (int) Math.Round(scrollX*100);
			scrMainVert.Value = (int) Math.Round(scrollY*100);

			switch(sliceView.planeType)
			{
				case PlaneType.XY:
					rbtnPlaneXY.Checked = true;
					break;
				case PlaneType.YZ:
					rbtnPlaneYZ.Checked = true;
				   break;
				default:
					rbtnPlaneXZ.Checked = true;
					break;
			}

			// The angle shown depends on the plane: XY uses the Z angle, YZ the X angle and XZ the
			// Y angle, which is rotation about the axis normal to the plane.
			if(sliceView.isOblique)
			{
				scrObliqueAngle.Enabled = true;
				labObliqueAngle.Enabled = true;

				double obliqueAngle;
				switch(sliceView.planeType)
				{
					case PlaneType.XY:
						obliqueAngle = sliceView.obliqueAngleZ_deg;
						break;
					case PlaneType.YZ:
						obliqueAngle = sliceView.obliqueAngleX_deg;
						break;
					default:
						obliqueAngle = sliceView.obliqueAngleY_deg;
						break;
				}
				// The scrollbar stores tenths of a degree, and its range 0..1800 gives 0..180°.
				// Example: 45.3° is stored as 453.
				scrObliqueAngle.Value = (int) (obliqueAngle*10);
				labObliqueAngle.Text = obliqueAngle.ToString(numberFormat)+"       ";

			}
			else
			{
				scrObliqueAngle.Enabled = false;
				labObliqueAngle.Enabled = false;
			}

			// An empty volume has no depth range, so the depth control is disabled and the file
			// name label is blanked.
			if(vd.volume.isEmpty())
			{
				scrSliceDepth.Enabled = false;
				labSliceDepth.Enabled = false;
				labFileName.Text = "                                                           ";
			}
			else
			{
				scrSliceDepth.Enabled = true;
				labSliceDepth.Enabled = true;

				scrSliceDepth.Minimum = 0;

				int vol;
				switch(sliceView.planeType)
				{
					case PlaneType.XY:
						// Maximum is set before Value, and vol is clamped to Minimum..Maximum,
						// because a ScrollBar throws ArgumentOutOfRangeException for a Value
						// outside its range.
						scrSliceDepth.Maximum = vd.volume.depth-1;
						// The slice index is the depth in cm divided by the voxel size and
						// rounded. Example: 1.26 cm at 0.5 cm voxels gives 2.52, which rounds to
						// 3. If the volume has depth 3, Maximum is 2 and the index is clamped to
						// 2.
						vol = (int) System.Math.Round(
							sliceView.orthoPlaneZ_cm/vd.volume.voxelDepth_cm);
						if(vol < scrSliceDepth.Minimum)
							vol = scrSliceDepth.Minimum;
						if(vol > scrSliceDepth.Maximum)
							vol = scrSliceDepth.Maximum;
						scrSliceDepth.Value = vol;
						labSliceDepth.Text = "z="+sliceView.orthoPlaneZ_cm+"    ("+vol+")  ";
						break;
					case PlaneType.YZ:
						scrSliceDepth.Maximum = vd.volume.width-1;
						vol = (int) System.Math.Round(
							sliceView.orthoPlaneX_cm/vd.volume.voxelWidth_cm);
						if(vol < scrSliceDepth.Minimum)
							vol = scrSliceDepth.Minimum;
						if(vol > scrSliceDepth.Maximum)
							vol = scrSliceDepth.Maximum;
						scrSliceDepth.Value = vol;
						labSliceDepth.Text = "x="+sliceView.orthoPlaneX_cm+"    ("+vol+") ";
						break;
					default:
						scrSliceDepth.Maximum = vd.volume.height-1;
						vol = (int) System.Math.Round(
							sliceView.orthoPlaneY_cm/vd.volume.voxelHeight_cm);
						if(vol < scrSliceDepth.Minimum)
							vol = scrSliceDepth.Minimum;
						if(vol > scrSliceDepth.Maximum)
							vol = scrSliceDepth.Maximum;
						scrSliceDepth.Value = vol;
						labSliceDepth.Text = "y="+sliceView.orthoPlaneY_cm+"    ("+vol+") ";
						break;
				}

				// Only XY slices map to one source image each, so only they look up fileName by
				// slice index. The index is checked against the array bounds first.
				if(sliceView.planeType == PlaneType.XY)
				{
					vol = (int) System.Math.Round(
						sliceView.orthoPlaneZ_cm/vd.volume.voxelDepth_cm);
					if(vd.volume.fileName != null && vol >= 0
						&& vol < vd.volume.fileName.Length)
					{
						labFileName.Text = vd.volume.fileName[vol];
					}
				}
				else
				{
					labFileName.Text = "                                                           ";
				}
			}

			chkObliqueSlice.Checked = sliceView.isOblique;

			chkShowSplineNames.Checked = showSplineNames;
			chkShowEdgePicture.Checked = showEdgePicture;
			chkProjection.Checked = doProjection;
			chkProjectionDirection.Checked = projectionDirection;

			switch(selectedTool)
			{
				case ToolType.SELECT_REGION:
					rbtnSelectRegion.Checked = true;
					break;
				case ToolType.DISTANCE:
					rbtnMeasureDistance.Checked = true;
					break;
				case ToolType.MOVE_OVERLAY:
					rbtnMoveOverlay.Checked = true;
					break;
				case ToolType.SPLINE:
					rbtnSpline.Checked = true;
					break;
				default:
					rbtnNoTool.Checked = true;
					break;
			}

			internalUpdate = false;
		}

		/// <summary>
		/// The list holds the used SliceView objects themselves, not copies. Their ToString text is
		/// shown, sorted because Sorted is true. btnDeleteListItem_Click relies on this and clears
		/// used directly on the selected item.
		/// </summary>
		private void refillSliceViewList()
		{
			VolumeData vd = volumeData[currentVolume];
			lstSliceViews.Items.Clear();
			for(int i=0; i<vd.sliceView.Length; i++)
			{
				if(vd.sliceView[i].used)
					lstSliceViews.Items.Add(vd.sliceView[i]);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer's components are disposed only on an explicit Dispose call, not from a
			// finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.scrMainVert = new System.Windows.Forms.VScrollBar();
			this.scrMainHorz = new System.Windows.Forms.HScrollBar();
			this.panPlane = new System.Windows.Forms.Panel();
			this.rbtnPlaneXZ = new System.Windows.Forms.RadioButton();
			this.rbtnPlaneYZ = new System.Windows.Forms.RadioButton();
			this.rbtnPlaneXY = new System.Windows.Forms.RadioButton();
			this.labSliceDepth = new System.Windows.Forms.Label();
			this.scrSliceDepth = new System.Windows.Forms.HScrollBar();
			this.labObliqueAngle = new System.Windows.Forms.Label();
			this.scrObliqueAngle = new System.Windows.Forms.VScrollBar();
			this.picMain = new System.Windows.Forms.PictureBox();
			this.picSide = new System.Windows.Forms.PictureBox();
			this.btnTest = new System.Windows.Forms.Button();
			this.labOverlayThreshold = new System.Windows.Forms.Label();
			this.labBasisThreshold = new System.Windows.Forms.Label();
			this.scrOverlayThreshold = new System.Windows.Forms.HScrollBar();
			this.scrBasisThreshold = new System.Windows.Forms.HScrollBar();
			this.statOverlayThreshold = new System.Windows.Forms.Label();
			this.statBasisThreshold = new System.Windows.Forms.Label();
			this.lstOverlayVolume = new System.Windows.Forms.ComboBox();
			this.lstBasisVolume = new System.Windows.Forms.ComboBox();
			this.statOverlayVolume = new System.Windows.Forms.Label();
			this.statBasisVolume = new System.Windows.Forms.Label();
			this.statMainZoom = new System.Windows.Forms.Label();
			this.labMainZoom = new System.Windows.Forms.Label();
			this.scrMainZoom = new System.Windows.Forms.VScrollBar();
			this.chkObliqueSlice = new System.Windows.Forms.CheckBox();
			this.lstSliceViews = new System.Windows.Forms.ListBox();
			this.panTools = new System.Windows.Forms.Panel();
			this.chkShowEdgePicture = new System.Windows.Forms.CheckBox();
			this.chkShowSplineNames = new System.Windows.Forms.CheckBox();
			this.rbtnSpline = new System.Windows.Forms.RadioButton();
			this.rbtnMeasureDistance = new System.Windows.Forms.RadioButton();
			this.rbtnMoveOverlay = new System.Windows.Forms.RadioButton();
			this.rbtnSelectRegion = new System.Windows.Forms.RadioButton();
			this.rbtnNoTool = new System.Windows.Forms.RadioButton();
			this.labPosition2D = new System.Windows.Forms.Label();
			this.labPosition3D = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miLoadVolume = new System.Windows.Forms.MenuItem();
			this.miSaveVolume = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.miLoadViewData = new System.Windows.Forms.MenuItem();
			this.miSaveViewData = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.miVolume = new System.Windows.Forms.MenuItem();
			this.miSelectBasisVolume = new System.Windows.Forms.MenuItem();
			this.miCopyVolume = new System.Windows.Forms.MenuItem();
			this.miClearVolume = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.miFlipVolume = new System.Windows.Forms.MenuItem();
			this.miRotateVolume = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.miMergeVolumes = new System.Windows.Forms.MenuItem();
			this.miCutRegion = new System.Windows.Forms.MenuItem();
			this.miHistogramEquaization = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.miMedianSlice = new System.Windows.Forms.MenuItem();
			this.miSettings = new System.Windows.Forms.MenuItem();
			this.miView = new System.Windows.Forms.MenuItem();
			this.miSaveSplinesTxt = new System.Windows.Forms.MenuItem();
			this.miSaveSplinesSvg = new System.Windows.Forms.MenuItem();
			this.miHelp = new System.Windows.Forms.MenuItem();
			this.miHelpKeys = new System.Windows.Forms.MenuItem();
			this.labSeparator = new System.Windows.Forms.Label();
			this.btnToView = new System.Windows.Forms.Button();
			this.btnToList = new System.Windows.Forms.Button();
			this.btnDeleteListItem = new System.Windows.Forms.Button();
			this.labFileName = new System.Windows.Forms.Label();
			this.chkProjection = new System.Windows.Forms.CheckBox();
			this.chkProjectionDirection = new System.Windows.Forms.CheckBox();
			this.panPlane.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picSide)).BeginInit();
			this.panTools.SuspendLayout();
			this.SuspendLayout();
			// 
			// scrMainVert
			// 
			this.scrMainVert.LargeChange = 1;
			this.scrMainVert.Location = new System.Drawing.Point(444, 72);
			this.scrMainVert.Name = "scrMainVert";
			this.scrMainVert.Size = new System.Drawing.Size(20, 768);
			this.scrMainVert.TabIndex = 0;
			this.scrMainVert.ValueChanged += new System.EventHandler(this.scrMainVert_ValueChanged);
			// 
			// scrMainHorz
			// 
			this.scrMainHorz.LargeChange = 1;
			this.scrMainHorz.Location = new System.Drawing.Point(464, 840);
			this.scrMainHorz.Name = "scrMainHorz";
			this.scrMainHorz.Size = new System.Drawing.Size(768, 20);
			this.scrMainHorz.TabIndex = 19;
			this.scrMainHorz.ValueChanged += new System.EventHandler(this.scrMainHorz_ValueChanged);
			// 
			// panPlane
			// 
			this.panPlane.Controls.Add(this.rbtnPlaneXZ);
			this.panPlane.Controls.Add(this.rbtnPlaneYZ);
			this.panPlane.Controls.Add(this.rbtnPlaneXY);
			this.panPlane.Location = new System.Drawing.Point(28, 529);
			this.panPlane.Name = "panPlane";
			this.panPlane.Size = new System.Drawing.Size(384, 28);
			this.panPlane.TabIndex = 17;
			// 
			// rbtnPlaneXZ
			// 
			this.rbtnPlaneXZ.Location = new System.Drawing.Point(260, 4);
			this.rbtnPlaneXZ.Name = "rbtnPlaneXZ";
			this.rbtnPlaneXZ.Size = new System.Drawing.Size(110, 20);
			this.rbtnPlaneXZ.TabIndex = 2;
			this.rbtnPlaneXZ.Text = "XZ-plane (top)";
			this.rbtnPlaneXZ.CheckedChanged += new System.EventHandler(this.selectPlaneType);
			// 
			// rbtnPlaneYZ
			// 
			this.rbtnPlaneYZ.Location = new System.Drawing.Point(132, 4);
			this.rbtnPlaneYZ.Name = "rbtnPlaneYZ";
			this.rbtnPlaneYZ.Size = new System.Drawing.Size(110, 20);
			this.rbtnPlaneYZ.TabIndex = 1;
			this.rbtnPlaneYZ.Text = "YZ-plane (front)";
			this.rbtnPlaneYZ.CheckedChanged += new System.EventHandler(this.selectPlaneType);
			// 
			// rbtnPlaneXY
			// 
			this.rbtnPlaneXY.Location = new System.Drawing.Point(4, 4);
			this.rbtnPlaneXY.Name = "rbtnPlaneXY";
			this.rbtnPlaneXY.Size = new System.Drawing.Size(110, 20);
			this.rbtnPlaneXY.TabIndex = 0;
			this.rbtnPlaneXY.Text = "XY-plane (side)";
			this.rbtnPlaneXY.CheckedChanged += new System.EventHandler(this.selectPlaneType);
			// 
			// labSliceDepth
			// 
			this.labSliceDepth.Location = new System.Drawing.Point(328, 476);
			this.labSliceDepth.Name = "labSliceDepth";
			this.labSliceDepth.Size = new System.Drawing.Size(88, 20);
			this.labSliceDepth.TabIndex = 16;
			this.labSliceDepth.Text = "x=...";
			// 
			// scrSliceDepth
			// 
			this.scrSliceDepth.LargeChange = 1;
			this.scrSliceDepth.Location = new System.Drawing.Point(32, 472);
			this.scrSliceDepth.Name = "scrSliceDepth";
			this.scrSliceDepth.Size = new System.Drawing.Size(296, 20);
			this.scrSliceDepth.TabIndex = 15;
			this.scrSliceDepth.ValueChanged += new System.EventHandler(this.scrSliceDepth_ValueChanged);
			// 
			// labObliqueAngle
			// 
			this.labObliqueAngle.Location = new System.Drawing.Point(12, 68);
			this.labObliqueAngle.Name = "labObliqueAngle";
			this.labObliqueAngle.Size = new System.Drawing.Size(36, 16);
			this.labObliqueAngle.TabIndex = 14;
			this.labObliqueAngle.Text = "xx°";
			// 
			// scrObliqueAngle
			// 
			this.scrObliqueAngle.LargeChange = 1;
			this.scrObliqueAngle.Location = new System.Drawing.Point(12, 88);
			this.scrObliqueAngle.Maximum = 1800;
			this.scrObliqueAngle.Name = "scrObliqueAngle";
			this.scrObliqueAngle.Size = new System.Drawing.Size(20, 280);
			this.scrObliqueAngle.TabIndex = 13;
			this.scrObliqueAngle.ValueChanged += new System.EventHandler(this.scrObliqueAngle_ValueChanged);
			// 
			// picMain
			// 
			this.picMain.BackColor = System.Drawing.Color.Black;
			this.picMain.Location = new System.Drawing.Point(464, 72);
			this.picMain.Name = "picMain";
			this.picMain.Size = new System.Drawing.Size(768, 768);
			this.picMain.TabIndex = 12;
			this.picMain.TabStop = false;
			this.picMain.MouseLeave += new System.EventHandler(this.picMain_MouseLeave);
			this.picMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picMain_MouseDown);
			this.picMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picMain_MouseMove);
			this.picMain.Paint += new System.Windows.Forms.PaintEventHandler(this.picMain_Paint);
			this.picMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picMain_MouseUp);
			// 
			// picSide
			// 
			this.picSide.BackColor = System.Drawing.Color.Black;
			this.picSide.Location = new System.Drawing.Point(32, 88);
			this.picSide.Name = "picSide";
			this.picSide.Size = new System.Drawing.Size(384, 384);
			this.picSide.TabIndex = 11;
			this.picSide.TabStop = false;
			this.picSide.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picSide_Mouse);
			this.picSide.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picSide_Mouse);
			this.picSide.Paint += new System.Windows.Forms.PaintEventHandler(this.picSide_Paint);
			// 
			// btnTest
			// 
			this.btnTest.Location = new System.Drawing.Point(1104, 16);
			this.btnTest.Name = "btnTest";
			this.btnTest.Size = new System.Drawing.Size(144, 24);
			this.btnTest.TabIndex = 10;
			this.btnTest.Text = "Test";
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// labOverlayThreshold
			// 
			this.labOverlayThreshold.Location = new System.Drawing.Point(580, 48);
			this.labOverlayThreshold.Name = "labOverlayThreshold";
			this.labOverlayThreshold.Size = new System.Drawing.Size(48, 16);
			this.labOverlayThreshold.TabIndex = 9;
			this.labOverlayThreshold.Text = "xx";
			// 
			// labBasisThreshold
			// 
			this.labBasisThreshold.Location = new System.Drawing.Point(580, 16);
			this.labBasisThreshold.Name = "labBasisThreshold";
			this.labBasisThreshold.Size = new System.Drawing.Size(48, 16);
			this.labBasisThreshold.TabIndex = 8;
			this.labBasisThreshold.Text = "xx";
			// 
			// scrOverlayThreshold
			// 
			this.scrOverlayThreshold.LargeChange = 1;
			this.scrOverlayThreshold.Location = new System.Drawing.Point(408, 44);
			this.scrOverlayThreshold.Maximum = 255;
			this.scrOverlayThreshold.Name = "scrOverlayThreshold";
			this.scrOverlayThreshold.Size = new System.Drawing.Size(164, 20);
			this.scrOverlayThreshold.TabIndex = 7;
			this.scrOverlayThreshold.ValueChanged += new System.EventHandler(this.scrOverlayThreshold_ValueChanged);
			// 
			// scrBasisThreshold
			// 
			this.scrBasisThreshold.LargeChange = 1;
			this.scrBasisThreshold.Location = new System.Drawing.Point(408, 12);
			this.scrBasisThreshold.Maximum = 255;
			this.scrBasisThreshold.Name = "scrBasisThreshold";
			this.scrBasisThreshold.Size = new System.Drawing.Size(164, 20);
			this.scrBasisThreshold.TabIndex = 6;
			this.scrBasisThreshold.ValueChanged += new System.EventHandler(this.scrBasisThreshold_ValueChanged);
			// 
			// statOverlayThreshold
			// 
			this.statOverlayThreshold.Location = new System.Drawing.Point(336, 48);
			this.statOverlayThreshold.Name = "statOverlayThreshold";
			this.statOverlayThreshold.Size = new System.Drawing.Size(64, 16);
			this.statOverlayThreshold.TabIndex = 5;
			this.statOverlayThreshold.Text = "Threshold:";
			// 
			// statBasisThreshold
			// 
			this.statBasisThreshold.Location = new System.Drawing.Point(336, 16);
			this.statBasisThreshold.Name = "statBasisThreshold";
			this.statBasisThreshold.Size = new System.Drawing.Size(64, 16);
			this.statBasisThreshold.TabIndex = 4;
			this.statBasisThreshold.Text = "Threshold:";
			// 
			// lstOverlayVolume
			// 
			this.lstOverlayVolume.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstOverlayVolume.ItemHeight = 13;
			this.lstOverlayVolume.Location = new System.Drawing.Point(108, 44);
			this.lstOverlayVolume.Name = "lstOverlayVolume";
			this.lstOverlayVolume.Size = new System.Drawing.Size(216, 21);
			this.lstOverlayVolume.TabIndex = 3;
			this.lstOverlayVolume.SelectedIndexChanged += new System.EventHandler(this.lstOverlayVolume_SelectedIndexChanged);
			// 
			// lstBasisVolume
			// 
			this.lstBasisVolume.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstBasisVolume.ItemHeight = 13;
			this.lstBasisVolume.Location = new System.Drawing.Point(108, 12);
			this.lstBasisVolume.Name = "lstBasisVolume";
			this.lstBasisVolume.Size = new System.Drawing.Size(216, 21);
			this.lstBasisVolume.TabIndex = 2;
			this.lstBasisVolume.SelectedIndexChanged += new System.EventHandler(this.lstBasisVolume_SelectedIndexChanged);
			// 
			// statOverlayVolume
			// 
			this.statOverlayVolume.Location = new System.Drawing.Point(16, 48);
			this.statOverlayVolume.Name = "statOverlayVolume";
			this.statOverlayVolume.Size = new System.Drawing.Size(88, 16);
			this.statOverlayVolume.TabIndex = 1;
			this.statOverlayVolume.Text = "Overlay volume:";
			// 
			// statBasisVolume
			// 
			this.statBasisVolume.Location = new System.Drawing.Point(16, 16);
			this.statBasisVolume.Name = "statBasisVolume";
			this.statBasisVolume.Size = new System.Drawing.Size(88, 16);
			this.statBasisVolume.TabIndex = 0;
			this.statBasisVolume.Text = "Current volume:";
			// 
			// statMainZoom
			// 
			this.statMainZoom.Location = new System.Drawing.Point(1224, 48);
			this.statMainZoom.Name = "statMainZoom";
			this.statMainZoom.Size = new System.Drawing.Size(40, 16);
			this.statMainZoom.TabIndex = 20;
			this.statMainZoom.Text = "Zoom:";
			// 
			// labMainZoom
			// 
			this.labMainZoom.Location = new System.Drawing.Point(1236, 72);
			this.labMainZoom.Name = "labMainZoom";
			this.labMainZoom.Size = new System.Drawing.Size(20, 16);
			this.labMainZoom.TabIndex = 21;
			this.labMainZoom.Text = "xx";
			// 
			// scrMainZoom
			// 
			this.scrMainZoom.LargeChange = 1;
			this.scrMainZoom.Location = new System.Drawing.Point(1232, 96);
			this.scrMainZoom.Maximum = 40;
			this.scrMainZoom.Minimum = 10;
			this.scrMainZoom.Name = "scrMainZoom";
			this.scrMainZoom.Size = new System.Drawing.Size(20, 216);
			this.scrMainZoom.TabIndex = 22;
			this.scrMainZoom.Value = 10;
			this.scrMainZoom.ValueChanged += new System.EventHandler(this.scrMainZoom_ValueChanged);
			// 
			// chkObliqueSlice
			// 
			this.chkObliqueSlice.Location = new System.Drawing.Point(288, 565);
			this.chkObliqueSlice.Name = "chkObliqueSlice";
			this.chkObliqueSlice.Size = new System.Drawing.Size(104, 24);
			this.chkObliqueSlice.TabIndex = 23;
			this.chkObliqueSlice.Text = "Oblique slice";
			this.chkObliqueSlice.Click += new System.EventHandler(this.chkObliqueSlice_Click);
			// 
			// lstSliceViews
			// 
			this.lstSliceViews.Location = new System.Drawing.Point(32, 569);
			this.lstSliceViews.Name = "lstSliceViews";
			this.lstSliceViews.Size = new System.Drawing.Size(208, 368);
			this.lstSliceViews.Sorted = true;
			this.lstSliceViews.TabIndex = 24;
			// 
			// panTools
			// 
			this.panTools.Controls.Add(this.chkShowEdgePicture);
			this.panTools.Controls.Add(this.chkShowSplineNames);
			this.panTools.Controls.Add(this.rbtnSpline);
			this.panTools.Controls.Add(this.rbtnMeasureDistance);
			this.panTools.Controls.Add(this.rbtnMoveOverlay);
			this.panTools.Controls.Add(this.rbtnSelectRegion);
			this.panTools.Controls.Add(this.rbtnNoTool);
			this.panTools.Location = new System.Drawing.Point(468, 864);
			this.panTools.Name = "panTools";
			this.panTools.Size = new System.Drawing.Size(764, 104);
			this.panTools.TabIndex = 25;
			// 
			// chkShowEdgePicture
			// 
			this.chkShowEdgePicture.AutoSize = true;
			this.chkShowEdgePicture.Location = new System.Drawing.Point(636, 33);
			this.chkShowEdgePicture.Name = "chkShowEdgePicture";
			this.chkShowEdgePicture.Size = new System.Drawing.Size(115, 17);
			this.chkShowEdgePicture.TabIndex = 6;
			this.chkShowEdgePicture.Text = "Show edge picture";
			this.chkShowEdgePicture.UseVisualStyleBackColor = true;
			this.chkShowEdgePicture.CheckedChanged += new System.EventHandler(this.chkShowEdgePicture_CheckedChanged);
			// 
			// chkShowSplineNames
			// 
			this.chkShowSplineNames.AutoSize = true;
			this.chkShowSplineNames.Location = new System.Drawing.Point(636, 10);
			this.chkShowSplineNames.Name = "chkShowSplineNames";
			this.chkShowSplineNames.Size = new System.Drawing.Size(117, 17);
			this.chkShowSplineNames.TabIndex = 5;
			this.chkShowSplineNames.Text = "Show spline names";
			this.chkShowSplineNames.UseVisualStyleBackColor = true;
			this.chkShowSplineNames.CheckedChanged += new System.EventHandler(this.chkShowSplineNames_CheckedChanged);
			// 
			// rbtnSpline
			// 
			this.rbtnSpline.Appearance = System.Windows.Forms.Appearance.Button;
			this.rbtnSpline.Location = new System.Drawing.Point(130, 3);
			this.rbtnSpline.Name = "rbtnSpline";
			this.rbtnSpline.Size = new System.Drawing.Size(120, 24);
			this.rbtnSpline.TabIndex = 4;
			this.rbtnSpline.Text = "Edit spline";
			this.rbtnSpline.Click += new System.EventHandler(this.selectTool);
			// 
			// rbtnMeasureDistance
			// 
			this.rbtnMeasureDistance.Appearance = System.Windows.Forms.Appearance.Button;
			this.rbtnMeasureDistance.Location = new System.Drawing.Point(4, 76);
			this.rbtnMeasureDistance.Name = "rbtnMeasureDistance";
			this.rbtnMeasureDistance.Size = new System.Drawing.Size(120, 24);
			this.rbtnMeasureDistance.TabIndex = 3;
			this.rbtnMeasureDistance.Text = "Measure distance";
			this.rbtnMeasureDistance.Click += new System.EventHandler(this.selectTool);
			// 
			// rbtnMoveOverlay
			// 
			this.rbtnMoveOverlay.Appearance = System.Windows.Forms.Appearance.Button;
			this.rbtnMoveOverlay.Location = new System.Drawing.Point(4, 28);
			this.rbtnMoveOverlay.Name = "rbtnMoveOverlay";
			this.rbtnMoveOverlay.Size = new System.Drawing.Size(120, 24);
			this.rbtnMoveOverlay.TabIndex = 1;
			this.rbtnMoveOverlay.Text = "Move overlay volume";
			this.rbtnMoveOverlay.Click += new System.EventHandler(this.selectTool);
			// 
			// rbtnSelectRegion
			// 
			this.rbtnSelectRegion.Appearance = System.Windows.Forms.Appearance.Button;
			this.rbtnSelectRegion.Location = new System.Drawing.Point(4, 52);
			this.rbtnSelectRegion.Name = "rbtnSelectRegion";
			this.rbtnSelectRegion.Size = new System.Drawing.Size(120, 24);
			this.rbtnSelectRegion.TabIndex = 2;
			this.rbtnSelectRegion.Text = "Select region";
			this.rbtnSelectRegion.Click += new System.EventHandler(this.selectTool);
			// 
			// rbtnNoTool
			// 
			this.rbtnNoTool.Appearance = System.Windows.Forms.Appearance.Button;
			this.rbtnNoTool.Location = new System.Drawing.Point(4, 4);
			this.rbtnNoTool.Name = "rbtnNoTool";
			this.rbtnNoTool.Size = new System.Drawing.Size(120, 24);
			this.rbtnNoTool.TabIndex = 0;
			this.rbtnNoTool.Text = "No tool";
			this.rbtnNoTool.Click += new System.EventHandler(this.selectTool);
			// 
			// labPosition2D
			// 
			this.labPosition2D.Location = new System.Drawing.Point(660, 16);
			this.labPosition2D.Name = "labPosition2D";
			this.labPosition2D.Size = new System.Drawing.Size(256, 16);
			this.labPosition2D.TabIndex = 26;
			// 
			// labPosition3D
			// 
			this.labPosition3D.Location = new System.Drawing.Point(660, 48);
			this.labPosition3D.Name = "labPosition3D";
			this.labPosition3D.Size = new System.Drawing.Size(256, 16);
			this.labPosition3D.TabIndex = 27;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miFile,
            this.miVolume,
            this.miView,
            this.miHelp});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLoadVolume,
            this.miSaveVolume,
            this.menuItem17,
            this.miLoadViewData,
            this.miSaveViewData,
            this.menuItem1,
            this.miExit});
			this.miFile.Text = "File";
			// 
			// miLoadVolume
			// 
			this.miLoadVolume.Index = 0;
			this.miLoadVolume.Text = "Load volume";
			this.miLoadVolume.Click += new System.EventHandler(this.miLoadVolume_Click);
			// 
			// miSaveVolume
			// 
			this.miSaveVolume.Index = 1;
			this.miSaveVolume.Text = "Save volume";
			this.miSaveVolume.Click += new System.EventHandler(this.miSaveVolume_Click);
			// 
			// menuItem17
			// 
			this.menuItem17.Index = 2;
			this.menuItem17.Text = "-";
			// 
			// miLoadViewData
			// 
			this.miLoadViewData.Index = 3;
			this.miLoadViewData.Text = "Load view data";
			this.miLoadViewData.Click += new System.EventHandler(this.miLoadViewData_Click);
			// 
			// miSaveViewData
			// 
			this.miSaveViewData.Index = 4;
			this.miSaveViewData.Text = "Save view data";
			this.miSaveViewData.Click += new System.EventHandler(this.miSaveViewData_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 5;
			this.menuItem1.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Index = 6;
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// miVolume
			// 
			this.miVolume.Index = 1;
			this.miVolume.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSelectBasisVolume,
            this.miCopyVolume,
            this.miClearVolume,
            this.menuItem7,
            this.miFlipVolume,
            this.miRotateVolume,
            this.menuItem10,
            this.miMergeVolumes,
            this.miCutRegion,
            this.miHistogramEquaization,
            this.menuItem4,
            this.miMedianSlice,
            this.miSettings});
			this.miVolume.Text = "Volume";
			// 
			// miSelectBasisVolume
			// 
			this.miSelectBasisVolume.Index = 0;
			this.miSelectBasisVolume.Text = "Select current volume";
			this.miSelectBasisVolume.Click += new System.EventHandler(this.callSelectVolumeDialog);
			// 
			// miCopyVolume
			// 
			this.miCopyVolume.Index = 1;
			this.miCopyVolume.Text = "Copy volume";
			this.miCopyVolume.Click += new System.EventHandler(this.miCopyVolume_Click);
			// 
			// miClearVolume
			// 
			this.miClearVolume.Index = 2;
			this.miClearVolume.Text = "Clear volume";
			this.miClearVolume.Click += new System.EventHandler(this.miClearVolume_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 3;
			this.menuItem7.Text = "-";
			// 
			// miFlipVolume
			// 
			this.miFlipVolume.Index = 4;
			this.miFlipVolume.Text = "Flip volume";
			this.miFlipVolume.Click += new System.EventHandler(this.miFlipVolume_Click);
			// 
			// miRotateVolume
			// 
			this.miRotateVolume.Index = 5;
			this.miRotateVolume.Text = "Rotate volume";
			this.miRotateVolume.Click += new System.EventHandler(this.miRotateVolume_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 6;
			this.menuItem10.Text = "-";
			// 
			// miMergeVolumes
			// 
			this.miMergeVolumes.Index = 7;
			this.miMergeVolumes.Text = "Merge basis and overlay volume";
			this.miMergeVolumes.Click += new System.EventHandler(this.miMergeVolumes_Click);
			// 
			// miCutRegion
			// 
			this.miCutRegion.Index = 8;
			this.miCutRegion.Text = "Cut region";
			this.miCutRegion.Click += new System.EventHandler(this.miCutRegion_Click);
			// 
			// miHistogramEquaization
			// 
			this.miHistogramEquaization.Index = 9;
			this.miHistogramEquaization.Text = "Histogram equalization";
			this.miHistogramEquaization.Click += new System.EventHandler(this.miHistogramEquaization_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 10;
			this.menuItem4.Text = "-";
			// 
			// miMedianSlice
			// 
			this.miMedianSlice.Index = 11;
			this.miMedianSlice.Text = "Get median slice";
			this.miMedianSlice.Click += new System.EventHandler(this.miMedianSlice_Click);
			// 
			// miSettings
			// 
			this.miSettings.Index = 12;
			this.miSettings.Text = "Settings";
			this.miSettings.Click += new System.EventHandler(this.miSettings_Click);
			// 
			// miView
			// 
			this.miView.Index = 2;
			this.miView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSaveSplinesTxt,
            this.miSaveSplinesSvg});
			this.miView.Text = "View";
			// 
			// miSaveSplinesTxt
			// 
			this.miSaveSplinesTxt.Index = 0;
			this.miSaveSplinesTxt.Text = "Save splines as txt-file";
			this.miSaveSplinesTxt.Click += new System.EventHandler(this.miSaveSplinesTxt_Click);
			// 
			// miSaveSplinesSvg
			// 
			this.miSaveSplinesSvg.Index = 1;
			this.miSaveSplinesSvg.Text = "Save splines as svg-file";
			this.miSaveSplinesSvg.Click += new System.EventHandler(this.miSaveSplinesSvg_Click);
			// 
			// miHelp
			// 
			this.miHelp.Index = 3;
			this.miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miHelpKeys});
			this.miHelp.Text = "Help";
			// 
			// miHelpKeys
			// 
			this.miHelpKeys.Index = 0;
			this.miHelpKeys.Text = "Hints";
			this.miHelpKeys.Click += new System.EventHandler(this.miHelpKeys_Click);
			// 
			// labSeparator
			// 
			this.labSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labSeparator.Location = new System.Drawing.Point(4, 0);
			this.labSeparator.Name = "labSeparator";
			this.labSeparator.Size = new System.Drawing.Size(1260, 4);
			this.labSeparator.TabIndex = 28;
			// 
			// btnToView
			// 
			this.btnToView.Location = new System.Drawing.Point(282, 609);
			this.btnToView.Name = "btnToView";
			this.btnToView.Size = new System.Drawing.Size(130, 24);
			this.btnToView.TabIndex = 29;
			this.btnToView.Text = "From list to view -->";
			this.btnToView.UseVisualStyleBackColor = true;
			this.btnToView.Click += new System.EventHandler(this.btnToView_Click);
			// 
			// btnToList
			// 
			this.btnToList.Location = new System.Drawing.Point(282, 639);
			this.btnToList.Name = "btnToList";
			this.btnToList.Size = new System.Drawing.Size(130, 24);
			this.btnToList.TabIndex = 30;
			this.btnToList.Text = "<-- From view to list";
			this.btnToList.UseVisualStyleBackColor = true;
			this.btnToList.Click += new System.EventHandler(this.btnToList_Click);
			// 
			// btnDeleteListItem
			// 
			this.btnDeleteListItem.Location = new System.Drawing.Point(282, 669);
			this.btnDeleteListItem.Name = "btnDeleteListItem";
			this.btnDeleteListItem.Size = new System.Drawing.Size(130, 24);
			this.btnDeleteListItem.TabIndex = 31;
			this.btnDeleteListItem.Text = "Delete selected item";
			this.btnDeleteListItem.UseVisualStyleBackColor = true;
			this.btnDeleteListItem.Click += new System.EventHandler(this.btnDeleteListItem_Click);
			// 
			// labFileName
			// 
			this.labFileName.AutoSize = true;
			this.labFileName.Location = new System.Drawing.Point(31, 504);
			this.labFileName.MinimumSize = new System.Drawing.Size(350, 0);
			this.labFileName.Name = "labFileName";
			this.labFileName.Size = new System.Drawing.Size(350, 13);
			this.labFileName.TabIndex = 33;
			this.labFileName.Text = "File name";
			// 
			// chkProjection
			// 
			this.chkProjection.AutoSize = true;
			this.chkProjection.Location = new System.Drawing.Point(940, 16);
			this.chkProjection.Name = "chkProjection";
			this.chkProjection.Size = new System.Drawing.Size(73, 17);
			this.chkProjection.TabIndex = 34;
			this.chkProjection.Text = "Projection";
			this.chkProjection.UseVisualStyleBackColor = true;
			this.chkProjection.CheckedChanged += new System.EventHandler(this.chkProjection_CheckedChanged);
			// 
			// chkProjectionDirection
			// 
			this.chkProjectionDirection.AutoSize = true;
			this.chkProjectionDirection.Location = new System.Drawing.Point(940, 39);
			this.chkProjectionDirection.Name = "chkProjectionDirection";
			this.chkProjectionDirection.Size = new System.Drawing.Size(149, 17);
			this.chkProjectionDirection.TabIndex = 35;
			this.chkProjectionDirection.Text = "Positiv projection direction";
			this.chkProjectionDirection.UseVisualStyleBackColor = true;
			this.chkProjectionDirection.CheckedChanged += new System.EventHandler(this.chkProjectionDirection_CheckedChanged);
			// 
			// Image3D
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.AutoScrollMinSize = new System.Drawing.Size(500, 500);
			this.ClientSize = new System.Drawing.Size(1272, 987);
			this.Controls.Add(this.chkProjectionDirection);
			this.Controls.Add(this.chkProjection);
			this.Controls.Add(this.labFileName);
			this.Controls.Add(this.btnDeleteListItem);
			this.Controls.Add(this.btnToList);
			this.Controls.Add(this.btnToView);
			this.Controls.Add(this.labSeparator);
			this.Controls.Add(this.labPosition3D);
			this.Controls.Add(this.labPosition2D);
			this.Controls.Add(this.panTools);
			this.Controls.Add(this.lstSliceViews);
			this.Controls.Add(this.chkObliqueSlice);
			this.Controls.Add(this.scrMainZoom);
			this.Controls.Add(this.labMainZoom);
			this.Controls.Add(this.statMainZoom);
			this.Controls.Add(this.scrMainVert);
			this.Controls.Add(this.scrMainHorz);
			this.Controls.Add(this.panPlane);
			this.Controls.Add(this.labSliceDepth);
			this.Controls.Add(this.scrSliceDepth);
			this.Controls.Add(this.labObliqueAngle);
			this.Controls.Add(this.scrObliqueAngle);
			this.Controls.Add(this.picMain);
			this.Controls.Add(this.picSide);
			this.Controls.Add(this.btnTest);
			this.Controls.Add(this.labOverlayThreshold);
			this.Controls.Add(this.labBasisThreshold);
			this.Controls.Add(this.scrOverlayThreshold);
			this.Controls.Add(this.scrBasisThreshold);
			this.Controls.Add(this.statOverlayThreshold);
			this.Controls.Add(this.statBasisThreshold);
			this.Controls.Add(this.lstOverlayVolume);
			this.Controls.Add(this.lstBasisVolume);
			this.Controls.Add(this.statOverlayVolume);
			this.Controls.Add(this.statBasisVolume);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "Image3D";
			this.Text = "Image3D";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Image3D_KeyDown);
			this.panPlane.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picSide)).EndInit();
			this.panTools.ResumeLayout(false);
			this.panTools.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The static field is assigned before the message loop starts.
			image3D = new Image3D();
			Application.Run(image3D);
		}

		/// <summary>
		/// Builds a new volume that covers the bounding box of the basis (placed at the origin) and
		/// the overlay (placed at the overlay offset). On each axis it uses the smaller of the two
		/// voxel sizes. Each target voxel takes the overlay value if it is above the overlay
		/// threshold, and the basis value otherwise. The result is copied into slot targetIndex.
		/// </summary>
		private void mergeVolumes(int targetIndex)
		{
			// Nothing is merged without an overlay or a target, or if either volume has no voxels.
			if(overlayVolume == -1 || targetIndex == -1)
				return;

			Volume basis = volumeData[currentVolume].volume;
			Volume overlay = volumeData[overlayVolume].volume;
			if(basis.voxel == null || overlay.voxel == null)
				return;

			// These locals hold each volume's extent in cm. The overlay offset is the field,
			// reached through this.overlay*_cm, which the locals of the same name hide.
			double basisX_cm = basis.width*basis.voxelWidth_cm;
			double basisY_cm = basis.height*basis.voxelHeight_cm;
			double basisZ_cm = basis.depth*basis.voxelDepth_cm;
			double overlayX_cm = overlay.width*overlay.voxelWidth_cm;
			double overlayY_cm = overlay.height*overlay.voxelHeight_cm;
			double overlayZ_cm = overlay.depth*overlay.voxelDepth_cm;
			
			// The box starts as the basis extent and grows to include the overlay. Example: a 10
			// cm wide basis and a 4 cm overlay at offset -2 cm give min -2 and max 10, so the box
			// is 12 cm wide.
			double minX_cm = 0;
			double maxX_cm = basisX_cm;
			double minY_cm = 0;
			double maxY_cm = basisY_cm;
			double minZ_cm = 0;
			double maxZ_cm = basisZ_cm;
			if(this.overlayX_cm < minX_cm)
				minX_cm = this.overlayX_cm;
			if(this.overlayX_cm+overlayX_cm > maxX_cm)
				maxX_cm = this.overlayX_cm+overlayX_cm;
			if(this.overlayY_cm < minY_cm)
				minY_cm = this.overlayY_cm;
			if(this.overlayY_cm+overlayY_cm > maxY_cm)
				maxY_cm = this.overlayY_cm+overlayY_cm;
			if(this.overlayZ_cm < minZ_cm)
				minZ_cm = this.overlayZ_cm;
			if(this.overlayZ_cm+overlayZ_cm > maxZ_cm)
				maxZ_cm = this.overlayZ_cm+overlayZ_cm;

			// Taking the finer voxel size on each axis keeps the detail of both sources. Example:
			// 0.1 and 0.2 cm give 0.1 cm.
			double voxelWidth_cm;
			if(basis.voxelWidth_cm < overlay.voxelWidth_cm)
				voxelWidth_cm = basis.voxelWidth_cm;
			else
				voxelWidth_cm = overlay.voxelWidth_cm;

			double voxelHeight_cm;
			if(basis.voxelHeight_cm < overlay.voxelHeight_cm)
				voxelHeight_cm = basis.voxelHeight_cm;
			else
				voxelHeight_cm = overlay.voxelHeight_cm;

			double voxelDepth_cm;
			if(basis.voxelDepth_cm < overlay.voxelDepth_cm)
				voxelDepth_cm = basis.voxelDepth_cm;
			else
				voxelDepth_cm = overlay.voxelDepth_cm;

			// The cast truncates. Example: 12 cm / 0.1 cm gives 120 voxels, and any partial voxel
			// at the far edge is dropped.
			int targetW = (int) ((maxX_cm-minX_cm)/voxelWidth_cm);
			int targetH = (int) ((maxY_cm-minY_cm)/voxelHeight_cm);
			int targetD = (int) ((maxZ_cm-minZ_cm)/voxelDepth_cm);

			Volume target = new Volume();
			target.reset(targetW, targetH, targetD, voxelWidth_cm, voxelHeight_cm, voxelDepth_cm);

			for(int i=0; i<target.width; i++)
			{
				// Each target voxel is sampled at its lower corner, counted from the box minimum,
				// which can be negative.
				double x_cm = minX_cm + i*target.voxelWidth_cm;
				for(int j=0; j<target.height; j++)
				{
					double y_cm = minY_cm + j*target.voxelHeight_cm;
					for(int k=0; k<target.depth; k++)
					{
						double z_cm = minZ_cm + k*target.voxelDepth_cm;

						// Floor gives a sample at a negative coordinate a negative index. The bounds
						// checks send everything outside to the value 0.
						int basisI = (int) Math.Floor(x_cm/basis.voxelWidth_cm);
						int basisJ = (int) Math.Floor(y_cm/basis.voxelHeight_cm);
						int basisK = (int) Math.Floor(z_cm/basis.voxelDepth_cm);
						byte basisVoxel;
						if(basisI>=0 && basisJ>=0 && basisK>=0
							&& basisI<basis.width && basisJ<basis.height && basisK<basis.depth)
						{
							basisVoxel = basis.getVoxel(
								basisI,
								basisJ,
								basisK);
						}
						else
						{
							basisVoxel = 0;
						}

						// Overlay indexes are measured from the overlay offset, so the overlay is
						// sampled where it is shown on screen.
						int overlayI = (int) Math.Floor((x_cm-this.overlayX_cm)/overlay.voxelWidth_cm);
						int overlayJ = (int) Math.Floor((y_cm-this.overlayY_cm)/overlay.voxelHeight_cm);
						int overlayK = (int) Math.Floor((z_cm-this.overlayZ_cm)/overlay.voxelDepth_cm);
						byte overlayVoxel;
						if(overlayI>=0 && overlayJ>=0 && overlayK>=0
							&& overlayI<overlay.width && overlayJ<overlay.height && overlayK<overlay.depth)
						{
							overlayVoxel = overlay.getVoxel(overlayI, overlayJ, overlayK);
						}
						else
						{
							overlayVoxel = 0;
						}

						// The comparison is strict, so an overlay voxel equal to the threshold
						// keeps the basis value. With threshold 0, every non-zero overlay voxel
						// wins, and empty space outside the overlay (0) keeps the basis.
						byte targetVoxel = basisVoxel;
						if(overlayVoxel > volumeData[overlayVolume].transparencyThreshold)
						{
							targetVoxel = overlayVoxel;
						}

						target.setVoxel(i, j, k, targetVoxel);
					}
				}
			}

			// The result is copied into the existing slot, which keeps its VolumeData. The
			// temporary volume is then reset to size 0 to release its voxels.
			target.copyTo(volumeData[targetIndex].volume);
			target.reset(0,0,0);
		}

		/// <summary>
		/// On OK the chosen slot becomes the current volume and its slice is taken again.
		/// </summary>
		private void callSelectVolumeDialog(object sender, System.EventArgs e)
		{
			SelectVolumeDialog dlg = new SelectVolumeDialog();
			dlg.selection = currentVolume;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				currentVolume = dlg.selection;
				mainSliceChanged = true;
				setControls();
				paintAll();
			}
		}

		private void miCopyVolume_Click(object sender, System.EventArgs e)
		{
			CopyVolumeDialog dlg = copyVolumeDialog;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				// Copying a slot onto itself is skipped, but the view is still redrawn.
				if(dlg.source != dlg.target)
					volumeData[dlg.source].volume.copyTo(volumeData[dlg.target].volume);
				mainSliceChanged = true;
				paintAll();
			}
		}

		/// <summary>
		/// Axis 0 flips X, 1 flips Y and any other value flips Z. The current volume is changed in
		/// place.
		/// </summary>
		private void miFlipVolume_Click(object sender, System.EventArgs e)
		{
			FlipVolumeDialog dlg = flipVolumeDialog;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				if(dlg.axis == 0)
					volumeData[currentVolume].volume.flipX();
				else if(dlg.axis == 1)
					volumeData[currentVolume].volume.flipY();
				else
					volumeData[currentVolume].volume.flipZ();
				mainSliceChanged = true;
				paintAll();
			}
		}

		/// <summary>
		/// Rotates the source slot into the target slot about the chosen axis by angle_deg, using
		/// the same axis numbering as flipping.
		/// </summary>
		private void miRotateVolume_Click(object sender, System.EventArgs e)
		{
			RotateVolumeDialog dlg = rotateVolumeDialog;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				if(dlg.axis == 0)
					volumeData[dlg.source].volume.rotateX(dlg.angle_deg, volumeData[dlg.target].volume);
				else if(dlg.axis == 1)
					volumeData[dlg.source].volume.rotateY(dlg.angle_deg, volumeData[dlg.target].volume);
				else
					volumeData[dlg.source].volume.rotateZ(dlg.angle_deg, volumeData[dlg.target].volume);
				mainSliceChanged = true;
				paintAll();
			}
		}

		/// <summary>
		/// The dialog works in millimetres and the volume in centimetres, hence ×10 and /10.
		/// Example: 0.5 cm is shown as 5 mm.
		/// </summary>
		private void miSettings_Click(object sender, System.EventArgs e)
		{
			SettingsDialog dlg = new SettingsDialog();
			Volume volume = volumeData[currentVolume].volume;
			dlg.voxelWidth_mm = volume.voxelWidth_cm*10;
			dlg.voxelHeight_mm = volume.voxelHeight_cm*10;
			dlg.voxelDepth_mm = volume.voxelDepth_cm*10;
			dlg.description = volumeData[currentVolume].description;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				volume.voxelWidth_cm = dlg.voxelWidth_mm/10;
				volume.voxelHeight_cm = dlg.voxelHeight_mm/10;
				volume.voxelDepth_cm = dlg.voxelDepth_mm/10;
				volumeData[currentVolume].description = dlg.description;
				mainSliceChanged = true;
				setControls();
				paintAll();
			}
		}

		private void miLoadVolume_Click(object sender, System.EventArgs e)
		{
			SelectVolumeDialog dlg1 = new SelectVolumeDialog();
			dlg1.selection = currentVolume;
			dlg1.title = "Select a slot where the volume shall be loaded to.";
			if(dlg1.ShowDialog() == DialogResult.OK)
			{
				int vol = dlg1.selection;
				FolderBrowserDialog dlg2 = new FolderBrowserDialog();
				dlg2.SelectedPath = volumeData[vol].directory;
				dlg2.Description = "Select a folder with image files!";
				// The directory is stored only if the folder dialog returns OK and the load
				// succeeds. If the view data file fails, the volume stays loaded and only a
				// message appears.
				if(dlg2.ShowDialog() == DialogResult.OK
					&& volumeData[vol].volume.load(dlg2.SelectedPath))
				{
					volumeData[vol].directory = dlg2.SelectedPath;
					if(loadViewData(dlg2.SelectedPath, vol))
						refillSliceViewList();
					else
						MessageBox.Show("The view data file "+VIEW_DATA_FILE_NAME+" for this volume could not be loaded!");
				}
				// These lines run even when the folder dialog is cancelled. The region is cleared
				// and the view is redrawn anyway.
				mainSliceChanged = true;
				isValidRegion = false;
				setControls();
				paintAll();
			}
		}

		/// <summary>
		/// Paint only copies the cached bitmap. The painters build the bitmaps and also draw them
		/// directly, and this handler restores the picture after the window is uncovered.
		/// </summary>
		private void picSide_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawImage(sidePicture, 0, 0);
		}

		private void picMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawImage(mainPicture, 0, 0);
		}

		/// <summary>
		/// Replaces the pixels of mainPictureSlice with a normalized edge strength image. It
		/// optionally smooths into mainPictureSmooth, computes a Sobel gradient into edgeStrength,
		/// then scales so that the strongest edge maps to about 255. paintMainPicture calls it with
		/// smooth false, so that path takes the plain copy branch.
		/// </summary>
		private void runEdgeDetector(bool smooth)
		{
			Slice it = mainPictureSlice;

			// An empty slice leaves every buffer as it was.
			if(it.width == 0 || it.height == 0)
				return;

			// With this false the 5x5 branch is skipped, and smooth alone chooses between the 3x3
			// kernel and a plain copy.
			bool do_Gauss_5x5 = false;

			bool do_Gauss_3x3 = smooth;

			mainPictureEdges.reset(it.width, it.height);
			int width = it.width;
			int height = it.height;
			mainPictureSmooth.reset(it.width, it.height);
			edgeDirection.reset(it.width, it.height);
			edgeStrength.reset(it.width, it.height);

			// Gaussian weights summing to 273. Neighbours outside the image are left out but the
			// sum is still divided by 273, so borders darken. Example: a uniform 100 at a corner
			// only reaches weights summing to 132, giving 13200/273 = 48.
			if(do_Gauss_5x5)
			{
				int sum = 0;
				for(int x=0; x<it.width; x++)
				{
					for(int y=0; y<it.height; y++)
					{
						sum = 0;
						// first row
						if(y-2 >= 0)
						{
							if(x-2 >= 0) {
								sum += 1*it.getPixel(x-2, y-2);
							}
							if(x-1 >= 0) {
								sum += 4*it.getPixel(x-1, y-2);
							}
							sum += 7*it.getPixel(x, y-2);
							if(x+1 < width) {
								sum += 4*it.getPixel(x+1, y-2);
							}
							if(x+2 < width) {
								sum += 1*it.getPixel(x+2, y-2);
							}
						}
						// second row
						if(y-1 >= 0)
						{
							if(x-2 >= 0) {
								sum += 4*it.getPixel(x-2, y-1);
							}
							if(x-1 >= 0) {
								sum += 16*it.getPixel(x-1, y-1);
							}
							sum += 26*it.getPixel(x, y-1);
							if(x+1 < width) {
								sum += 16*it.getPixel(x+1, y-1);
							}
							if(x+2 < width) {
								sum += 4*it.getPixel(x+2, y-1);
							}
						}
						// third row
						if(x-2 >= 0) sum += 7*it.getPixel(x-2, y);
						if(x-1 >= 0) sum += 26*it.getPixel(x-1, y);
						sum += 41*it.getPixel(x, y);
						if(x+1 < width) sum += 26*it.getPixel(x+1, y);
						if(x+2 < width) sum += 7*it.getPixel(x+2, y);
						// fourth row
						if(y+1 < height)
						{
							if(x-2 >= 0) {
								sum += 4*it.getPixel(x-2, y+1);
							}
							if(x-1 >= 0) {
								sum += 16*it.getPixel(x-1, y+1);
							}
							sum += 26*it.getPixel(x, y+1);
							if(x+1 < width) {
								sum += 16*it.getPixel(x+1, y+1);
							}
							if(x+2 < width) {
								sum += 4*it.getPixel(x+2, y+1);
							}
						}
						// fifth row
						if(y+2 < height)
						{
							if(x-2 >= 0) {
								sum += 1*it.getPixel(x-2, y+2);
							}
							if(x-1 >= 0) {
								sum += 4*it.getPixel(x-1, y+2);
							}
							sum += 7*it.getPixel(x, y+2);
							if(x+1 < width) {
								sum += 4*it.getPixel(x+1, y+2);
							}
							if(x+2 < width) {
								sum += 1*it.getPixel(x+2, y+2);
							}
						}

						sum /= 273;
						if(sum > 255)
							sum = 255;
						mainPictureSmooth.setPixel(x, y, (byte) sum);
					}
				}
			}
			else if(do_Gauss_3x3)
			{
				int sum = 0;
				for(int x=0; x<it.width; x++)
				{
					for(int y=0; y<it.height; y++)
					{
						sum = 0;
						// first row
						if(y-1 >= 0)
						{
							if(x-1 >= 0)
							{
								sum += it.getPixel(x-1, y-1);
							}
							sum += 2*it.getPixel(x, y-1);
							if(x+1 < width) {
								sum += it.getPixel(x+1, y-1);
							}
						}
						// second row
						if(x-1 >= 0) {
							sum += 2*it.getPixel(x-1, y);
						}
						sum += 4*it.getPixel(x, y);
						if(x+1 < width) {
							sum += 2*it.getPixel(x+1, y);
						}
						// third row
						if(y+1 < height)
						{
							if(x-1 >= 0) {
								sum += it.getPixel(x-1, y+1);
							}
							sum += 2*it.getPixel(x, y+1);
							if(x+1 < width) {
								sum += it.getPixel(x+1, y+1);
							}
						}

						sum /= 16;
						if(sum > 255)
							sum = 255;
						mainPictureSmooth.setPixel(x, y, (byte) sum);
					}
				}
			}
			else
			{
				// Without smoothing the slice is copied unchanged, so the Sobel step always reads
				// mainPictureSmooth.
				for(int x=0; x<it.width; x++)
				{
					for(int y=0; y<it.height; y++)
					{
						mainPictureSmooth.setPixel(x, y, it.getPixel(x, y));
					}
				}
			}

			int dxSum;
			int dySum;
			int maxStrength = 0;

			// The Sobel kernels give dx as right column minus left column and dy as upper row
			// minus lower row, each with centre weight 2. Neighbours outside the image count as
			// missing.
			for(int x=0; x<width; x++)
			{
				for(int y=0; y<height; y++)
				{
					dxSum = 0;
					if(x-1 >= 0)
					{
						if(y-1 >= 0)
							dxSum += -mainPictureSmooth.getPixel(x-1, y-1);
						dxSum += -2*mainPictureSmooth.getPixel(x-1, y);
						if(y+1 < height)
							dxSum += -mainPictureSmooth.getPixel(x-1, y+1);
					}
					if(x+1 < width)
					{
						if(y-1 >= 0)
							dxSum += mainPictureSmooth.getPixel(x+1, y-1);
						dxSum += 2*mainPictureSmooth.getPixel(x+1, y);
						if(y+1 < height)
							dxSum += mainPictureSmooth.getPixel(x+1, y+1);
					}
					dySum = 0;
					if(y-1 >= 0)
					{
						if(x-1 >= 0)
							dySum += mainPictureSmooth.getPixel(x-1, y-1);
						dySum += 2*mainPictureSmooth.getPixel(x, y-1);
						if(x+1 < width)
							dySum += mainPictureSmooth.getPixel(x+1, y-1);
					}
					if(y+1 < height)
					{
						if(x-1 >= 0)
							dySum += -mainPictureSmooth.getPixel(x-1, y+1);
						dySum += -2*mainPictureSmooth.getPixel(x, y+1);
						if(x+1 < width)
							dySum += -mainPictureSmooth.getPixel(x+1, y+1);
					}

					// Strength is (|dx|+|dy|)/2, clamped to 255. Example: a vertical step from 0
					// to 255 gives dx = 4·255 = 1020 and dy 0, so 510, which is clamped to 255.
					int strength = Math.Abs(dxSum)+Math.Abs(dySum);
					strength /= 2;

					if(strength > 255)
						strength = 255;

					if(strength > maxStrength)
						maxStrength = strength;

					edgeStrength.setPixel(x, y, (byte) strength);
				}
			}

			// A flat image has maximum strength 0. Using 1 avoids dividing by zero, and the output
			// stays all 0.
			if(maxStrength == 0)
				maxStrength = 1;

			for(int x=0; x<width; x++)
			{
				for(int y=0; y<height; y++)
				{
					int strength = edgeStrength.getPixel(x, y);
					// Scales by 256/max and clamps. Example: with max 100, a strength of 50
					// becomes 128, and 100 becomes 256, which is clamped to 255.
					strength = strength*256/maxStrength;
					if(strength > 255)
						strength = 255;
					// The edge image is written over the slice that was taken, so it is recomputed
					// only when mainSliceChanged causes the slice to be taken again.
					mainPictureSlice.setPixel(x, y, (byte) strength);
				}
			}
		}


		/// <summary>
		/// Renders the main picture in layers. The slice is taken again only if needed, the fitted
		/// and zoomed region is sampled into the bitmap by nearest neighbour, and then the overlay,
		/// the region rectangle, the distance line and the splines are drawn. It also fills
		/// mainPictureTrans and overlayTrans, which the mouse handlers need.
		/// </summary>
		private unsafe void paintMainPicture()
		{
			SliceView sliceView = volumeData[currentVolume].currSliceView;
			Bitmap bitmap = mainPicture;
			Volume volume = volumeData[currentVolume].volume;
			Slice slice = mainPictureSlice;
			DisplayTransformation trans = mainPictureTrans;
			VolumeData vd = volumeData[currentVolume];

			// The basis transparency threshold is passed as a byte. The scrollbar keeps it in
			// 0..255, so the cast keeps its value.
			if(mainSliceChanged)
			{
				mainSliceChanged = false;

				// An oblique slice is given by its pivot point in the plane and its rotation about
				// the normal axis.
				if(sliceView.isOblique)
				{
					switch(sliceView.planeType)
					{
						case PlaneType.XY:
							volume.getObliqueSliceXY(
								sliceView.obliquePlaneX_cm,
								sliceView.obliquePlaneY_cm,
								sliceView.obliqueAngleZ_deg,
								slice,
								(byte) vd.transparencyThreshold);
							break;
						case PlaneType.YZ:
							volume.getObliqueSliceYZ(
								sliceView.obliquePlaneY_cm,
								sliceView.obliquePlaneZ_cm,
								sliceView.obliqueAngleX_deg,
								slice,
								(byte) vd.transparencyThreshold);
							break;
						default:
							volume.getObliqueSliceXZ(
								sliceView.obliquePlaneX_cm,
								sliceView.obliquePlaneZ_cm,
								sliceView.obliqueAngleY_deg,
								slice,
								(byte) vd.transparencyThreshold);
							break;
					}
				}
				else
				{
					// Orthogonal views take either a single slice or a projection along the
					// normal, starting at the stored depth, in the chosen direction.
					switch(sliceView.planeType)
					{
						case PlaneType.XY:
							if(doProjection)
								volume.getOrthogonalProjectionXY(
									sliceView.orthoPlaneZ_cm,
									slice,
									(byte) vd.transparencyThreshold,
									projectionDirection);
							else
								volume.getOrthogonalSliceXY(
									sliceView.orthoPlaneZ_cm,
									slice,
									(byte) vd.transparencyThreshold);
							break;
						case PlaneType.YZ:
							if(doProjection)
								volume.getOrthogonalProjectionYZ(
									sliceView.orthoPlaneX_cm,
									slice,
									(byte) vd.transparencyThreshold,
									projectionDirection);
							else
								volume.getOrthogonalSliceYZ(
									sliceView.orthoPlaneX_cm,
									slice,
									(byte) vd.transparencyThreshold);
							break;
						default:
							if(doProjection)
								volume.getOrthogonalProjectionXZ(
									sliceView.orthoPlaneY_cm,
									slice,
									(byte) vd.transparencyThreshold,
									projectionDirection);
							else
								volume.getOrthogonalSliceXZ(
									sliceView.orthoPlaneY_cm,
									slice,
									(byte) vd.transparencyThreshold);

							break;
					}
				}
				if(showEdgePicture)
				{
					runEdgeDetector(false);
				}
			}

			// For an empty slice the bitmap is cleared to black and drawn at once. The
			// transformation is marked invalid, so coordinate helpers return 0 and mouse tools do
			// nothing.
			if(slice.width == 0 || slice.height == 0)
			{
				Graphics graph = Graphics.FromImage(bitmap);
				Region region = new Region(new Rectangle(0, 0, bitmap.Width, bitmap.Height));
				SolidBrush brush = new SolidBrush(Color.Black);
				graph.FillRegion(brush, region);
				Graphics picGraph = picMain.CreateGraphics();
				picGraph.DrawImage(bitmap, 0, 0);
				trans.isValid = false;
				return;
			}

			// Fills the transformation so that the whole image fits the window's aspect ratio.
			// Example: a 20×10 cm image in a square window takes the wider branch, so the region
			// is 20×20 cm.
			trans.isValid = true;
			trans.imageW_pix = slice.width;
			trans.imageH_pix = slice.height;
			trans.imageW_cm = slice.width*slice.pixelWidth_cm;
			trans.imageH_cm = slice.height*slice.pixelHeight_cm;
			trans.windowW_pix = MAIN_PICTURE_WIDTH;
			trans.windowH_pix = MAIN_PICTURE_HEIGHT;

			if((trans.imageW_cm/trans.imageH_cm)
				> ((double)trans.windowW_pix/trans.windowH_pix))
			{
				trans.regionW_cm = trans.imageW_cm;
				trans.regionH_cm = trans.regionW_cm*trans.windowH_pix/trans.windowW_pix;
			}
			else
			{
				trans.regionH_cm = trans.imageH_cm;
				trans.regionW_cm = trans.regionH_cm*trans.windowW_pix/trans.windowH_pix;
			}

			// Zoom shrinks the visible region. At zoom 2 the 20×20 cm region becomes 10×10 cm.
			trans.regionW_cm = trans.regionW_cm/zoom;
			trans.regionH_cm = trans.regionH_cm/zoom;

			// If the image is larger than the region, scroll picks the offset within the spare
			// space. Otherwise the region is centred and its origin is negative. Example: a 10 cm
			// image in a 20 cm region gives regionY = 5−10 = −5 cm, with black bands on both
			// sides.
			double dx = trans.imageW_cm-trans.regionW_cm;
			if(dx > 0)
				trans.regionX_cm = dx*scrollX;
			else
				trans.regionX_cm = 0.5*trans.imageW_cm-0.5*trans.regionW_cm;

			dx = trans.imageH_cm-trans.regionH_cm;
			if(dx > 0)
				trans.regionY_cm = dx*scrollY;
			else
				trans.regionY_cm = 0.5*trans.imageH_cm-0.5*trans.regionH_cm;

			// The region is converted to slice pixels so the sampling loop can step through slice
			// pixel indexes directly.
			trans.regionW_pix = trans.regionW_cm/slice.pixelWidth_cm;
			trans.regionX_pix = trans.regionX_cm/slice.pixelWidth_cm;
			trans.regionH_pix = trans.regionH_cm/slice.pixelHeight_cm;
			trans.regionY_pix = trans.regionY_cm/slice.pixelHeight_cm;

			int x, y, xx, yy;
			double r, rr, rc, rrc;

			// Each window column advances r slice pixels, and each row advances rc. The running
			// sums are truncated to choose the nearest lower pixel. Example: 100 region pixels
			// across 768 window pixels gives r ≈ 0.13, so each slice pixel covers about 7.7 window
			// columns.
			rr = trans.regionX_pix;
			rrc = trans.regionY_pix;
			r = trans.regionW_pix/trans.windowW_pix;
			rc = trans.regionH_pix/trans.windowH_pix;
			byte pixel;
			// The bitmap is locked for direct writes. Rows are Stride bytes apart and pixels 3
			// bytes apart, and because all three channels get the same gray value their order does
			// not matter.
			BitmapData bmd = bitmap.LockBits(
				new Rectangle(0,0,bitmap.Width, bitmap.Height),
				ImageLockMode.ReadWrite, bitmap.PixelFormat);
			byte* data = (byte*) bmd.Scan0;
			for(x=0; x<trans.windowW_pix; x++)
			{
				xx = (int) rr;
				rrc = trans.regionY_pix;
				for(y=0; y<trans.windowH_pix; y++)
				{
					yy = (int) rrc;
					if(xx >= 0 && xx < slice.width
						&& yy >= 0 && yy < slice.height)
					{
						pixel = slice.getPixel(xx, yy);
						// Window pixels that fall outside the slice, such as the bands from
						// centring, are written black.
						byte* temp = data+y*bmd.Stride+x*3;
						*temp++ = pixel;
						*temp++ = pixel;
						*temp++ = pixel;
					}
					else
					{
						byte* temp = data+y*bmd.Stride+x*3;
						*temp++ = 0;
						*temp++ = 0;
						*temp++ = 0;
					}
					rrc += rc;
				}
				rr += r;
			}
			bitmap.UnlockBits(bmd);

			// The overlay is drawn only in orthogonal views. Its slice is taken at the basis depth
			// minus the overlay offset along the normal axis.
			if(overlayVolume != -1 && !sliceView.isOblique)
			{
				Volume ovVolume = volumeData[overlayVolume].volume;
				VolumeData ovVolumeData = volumeData[overlayVolume];
				double x_cm;
				double y_cm;

				// x_cm and y_cm are the overlay offset along the picture's horizontal and vertical
				// axes: YZ shows Z horizontally, and XZ shows Z vertically.
				switch(sliceView.planeType)
				{
					case PlaneType.XY:
						ovVolume.getOrthogonalSliceXY(
							sliceView.orthoPlaneZ_cm-overlayZ_cm,
							overlaySlice,
							(byte) ovVolumeData.transparencyThreshold);
						x_cm = overlayX_cm;
						y_cm = overlayY_cm;
						break;
					case PlaneType.YZ:
						ovVolume.getOrthogonalSliceYZ(
							sliceView.orthoPlaneX_cm-overlayX_cm,
							overlaySlice,
							(byte) ovVolumeData.transparencyThreshold);
						x_cm = overlayZ_cm;
						y_cm = overlayY_cm;
						break;
					default:
						ovVolume.getOrthogonalSliceXZ(
							sliceView.orthoPlaneY_cm-overlayY_cm,
							overlaySlice,
							(byte) ovVolumeData.transparencyThreshold);
						x_cm = overlayX_cm;
						y_cm = overlayZ_cm;
						break;
				}

				// The overlay uses the main view's cm region, moved by the overlay offset, and
				// then converted with the overlay's own pixel sizes. Volumes with different voxel
				// sizes therefore line up at the same cm positions.
				overlayTrans.isValid = false;
				if(overlaySlice.width > 0 && overlaySlice.height > 0)
				{
					overlayTrans.isValid = true;
					overlayTrans.imageW_pix = overlaySlice.width;
					overlayTrans.imageH_pix = overlaySlice.height;
					overlayTrans.imageW_cm = overlaySlice.width*overlaySlice.pixelWidth_cm;
					overlayTrans.imageH_cm = overlaySlice.height*overlaySlice.pixelHeight_cm;
					overlayTrans.windowW_pix = MAIN_PICTURE_WIDTH;
					overlayTrans.windowH_pix = MAIN_PICTURE_HEIGHT;

					overlayTrans.regionX_cm = mainPictureTrans.regionX_cm-x_cm;
					overlayTrans.regionY_cm = mainPictureTrans.regionY_cm-y_cm;
					overlayTrans.regionW_cm = mainPictureTrans.regionW_cm;
					overlayTrans.regionH_cm = mainPictureTrans.regionH_cm;
					overlayTrans.regionW_pix = overlayTrans.regionW_cm/overlaySlice.pixelWidth_cm;
					overlayTrans.regionX_pix = overlayTrans.regionX_cm/overlaySlice.pixelWidth_cm;
					overlayTrans.regionH_pix = overlayTrans.regionH_cm/overlaySlice.pixelHeight_cm;
					overlayTrans.regionY_pix = overlayTrans.regionY_cm/overlaySlice.pixelHeight_cm;


					trans = overlayTrans;
					slice = overlaySlice;

					rr = trans.regionX_pix;
					rrc = trans.regionY_pix;
					r = trans.regionW_pix/trans.windowW_pix;
					rc = trans.regionH_pix/trans.windowH_pix;
					BitmapData bmp = bitmap.LockBits(
						new Rectangle(0,0,bitmap.Width, bitmap.Height),
						ImageLockMode.ReadWrite, bitmap.PixelFormat);
					byte* dat = (byte*) bmp.Scan0;
					for(x=0; x<trans.windowW_pix; x++)
					{
						xx = (int) rr;
						rrc = trans.regionY_pix;
						for(y=0; y<trans.windowH_pix; y++)
						{
							yy = (int) rrc;
							if(xx >= 0 && xx < slice.width
								&& yy >= 0 && yy < slice.height)
							{
								pixel = slice.getPixel(xx, yy);
								// Overlay pixels equal to 0 are not written, so the basis image
								// shows through there.
								if(pixel != 0)
								{
									byte* temp = dat+y*bmp.Stride+x*3;
									*temp++ = pixel;
									*temp++ = pixel;
									*temp++ = pixel;
								}
							}
							rrc += rc;
						}
						rr += r;
					}
					bitmap.UnlockBits(bmp);
				}
			}

			// The region rectangle is drawn only with the select tool in an orthogonal view. The
			// corners are taken from the two volume axes that lie in the current plane.
			if(isValidRegion && selectedTool == ToolType.SELECT_REGION
				&& !sliceView.isOblique)
			{
				double windowX0, windowY0, windowX1, windowY1;
				switch(sliceView.planeType)
				{
					case PlaneType.XY:
						getWindowCoord(
							mainPictureTrans,
							regionX0_cm, regionY0_cm,
							out windowX0, out windowY0
							);
						getWindowCoord(
							mainPictureTrans,
							regionX1_cm, regionY1_cm,
							out windowX1, out windowY1
							);
						break;
					case PlaneType.YZ:
						getWindowCoord(
							mainPictureTrans,
							regionZ0_cm, regionY0_cm,
							out windowX0, out windowY0
							);
						getWindowCoord(
							mainPictureTrans,
							regionZ1_cm, regionY1_cm,
							out windowX1, out windowY1
							);
						break;
					default:
						getWindowCoord(
							mainPictureTrans,
							regionX0_cm, regionZ0_cm,
							out windowX0, out windowY0
							);
						getWindowCoord(
							mainPictureTrans,
							regionX1_cm, regionZ1_cm,
							out windowX1, out windowY1
							);
						break;
				}
				// Width and height are made non-negative by starting at the smaller corner, so
				// dragging up or left gives the same rectangle.
				int wdt = (int) (windowX1-windowX0);
				int hgt = (int) (windowY1-windowY0);
				if(wdt < 0)
				{
					wdt = -wdt;
					windowX0 = windowX1;
				}
				if(hgt < 0)
				{
					hgt = -hgt;
					windowY0 = windowY1;
				}
				Graphics.FromImage(mainPicture).DrawRectangle(
					new Pen(Color.Yellow), (int) windowX0, (int) windowY0, wdt, hgt);
			}

			// graph2 is used for both the distance line and the splines, so both end up in the
			// bitmap before it is shown.
			Graphics graph2 = Graphics.FromImage(mainPicture);
			if(isValidDistance && selectedTool == ToolType.DISTANCE)
			{
				double windowX0, windowY0, windowX1, windowY1;
				getWindowCoord(mainPictureTrans, distanceX0_cm, distanceY0_cm, out windowX0, out windowY0);
				getWindowCoord(mainPictureTrans, distanceX1_cm, distanceY1_cm, out windowX1, out windowY1);
				graph2.DrawLine(new Pen(Color.Yellow),
					(float) windowX0, (float) windowY0, (float) windowX1, (float) windowY1);
				// Euclidean length in the slice plane. Example: from (0,0) to (3,4) cm it shows
				// "5.00 cm" at the second endpoint.
				double distance_cm = Math.Sqrt(
					(distanceX1_cm-distanceX0_cm)*(distanceX1_cm-distanceX0_cm)
					+(distanceY1_cm-distanceY0_cm)*(distanceY1_cm-distanceY0_cm));
				graph2.DrawString(string.Format(numberFormat, "{0:0.00} cm", distance_cm),
					this.Font,
					new SolidBrush(Color.White),
					new PointF((float) windowX1, (float) windowY1));
			}
			// The pens are shared by all splines, so each spline sets or resets its dash style
			// before drawing. Otherwise a dashed spline's pattern would carry over to the next
			// spline drawn with the same pen.
			Pen splinePen = new Pen(Color.Aqua);
			Pen splinePenSelected = new Pen(Color.Red);
			SolidBrush splineHandleBrush = new SolidBrush(Color.Aqua);
			SolidBrush splineHandleBrushSelected = new SolidBrush(Color.Red);
			float[] splinePenDashPattern = {9, 4};
			for(int i=0; i<MAX_SPLINES; i++)
			{
				Spline2D spline = sliceView.spline[i];
				if(spline.numControlPoints > 1)
				{
					// Samples at parameters k/511, from 0 to 1 inclusive, so the polyline reaches
					// both ends of the curve.
					for(int k=0; k<splineHelpPoints.Length; k++)
					{
						Point2D p = spline.getPoint((double) k/(splineHelpPoints.Length-1));
						double windowX, windowY;
						getWindowCoord(mainPictureTrans, p.x, p.y, out windowX, out windowY);
						splineHelpPoints[k].X = (float) windowX;
						splineHelpPoints[k].Y = (float) windowY;
					}
					Pen sPen;
					if(i==selectedSpline)
						sPen = splinePenSelected;
					else
						sPen = splinePen;
					if(sliceView.isDashedSpline[i])
						sPen.DashPattern = splinePenDashPattern;
					else
						sPen.DashStyle = DashStyle.Solid;
					graph2.DrawLines(sPen, splineHelpPoints);
					
					// Control point handles are 6×6 squares centred on each point and appear only
					// with the spline tool. The selected point is drawn red.
					if(selectedTool == ToolType.SPLINE)
					{
						for(int k=0; k<spline.numControlPoints; k++)
						{
							Point2D p = spline.getControlPoint(k);
							double windowX, windowY;
							getWindowCoord(mainPictureTrans, p.x, p.y, out windowX, out windowY);
							SolidBrush sBrush;
							if(i==selectedSpline && k==selectedSplinePoint)
								sBrush = splineHandleBrushSelected;
							else
								sBrush = splineHandleBrush;
							graph2.FillRectangle(
								sBrush,
								new Rectangle((int) windowX-3, (int) windowY-3, 6, 6)
								);
						}
					}

					// The name is drawn at the first control point. The numControlPoints > 1 check
					// above guarantees that this point exists.
					if(showSplineNames)
					{
						Point2D p = spline.getControlPoint(0);
						double windowX, windowY;
						getWindowCoord(mainPictureTrans, p.x, p.y, out windowX, out windowY);
						graph2.DrawString(sliceView.splineName[i],
							this.Font,
							new SolidBrush(Color.White),
							new PointF((float) windowX, (float) windowY));
					}
				}
			}
			// Drawing straight onto the control updates the screen at once, without waiting for a
			// Paint event.
			picMain.CreateGraphics().DrawImage(mainPicture, 0, 0);
		}

		/// <summary>
		/// Renders the side picture. It always shows the orthogonal slice of the current plane type
		/// at the stored depth, with threshold 0 and no zoom or scroll. For oblique views it adds
		/// the cut line, a red dot at its second end and a yellow dot at the pivot point.
		/// </summary>
		private unsafe void paintSidePicture()
		{
			SliceView sliceView = volumeData[currentVolume].currSliceView;
			Bitmap bitmap = sidePicture;
			Volume volume = volumeData[currentVolume].volume;
			DisplayTransformation trans = sidePictureTrans;
			Slice slice = sidePictureSlice;

			double x0_cm = 0;
			double y0_cm = 0;
			double x1_cm = 0;
			double y1_cm = 0;

			// The side picture always uses the orthogonal depth, even in oblique mode, so the
			// oblique plane appears as a line across it.
			switch(sliceView.planeType)
			{
				case PlaneType.XY:
					volumeData[currentVolume].volume.getOrthogonalSliceXY(
						sliceView.orthoPlaneZ_cm,
						slice,
						0);
					if(sliceView.isOblique)
					{
						volume.getObliqueLineXY(
							sliceView.obliquePlaneX_cm,
							sliceView.obliquePlaneY_cm,
							sliceView.obliqueAngleZ_deg,
							out x0_cm,
							out y0_cm,
							out x1_cm,
							out y1_cm);
					}
					break;
				case PlaneType.YZ:
					volumeData[currentVolume].volume.getOrthogonalSliceYZ(
						sliceView.orthoPlaneX_cm,
						slice,
						0);
					if(sliceView.isOblique)
					{
						volume.getObliqueLineYZ(
							sliceView.obliquePlaneY_cm,
							sliceView.obliquePlaneZ_cm,
							sliceView.obliqueAngleX_deg,
							out x0_cm,
							out y0_cm,
							out x1_cm,
							out y1_cm);
					}
					break;
				default:
					volumeData[currentVolume].volume.getOrthogonalSliceXZ(
						sliceView.orthoPlaneY_cm,
						slice,
						0);
					if(sliceView.isOblique)
					{
						volume.getObliqueLineXZ(
							sliceView.obliquePlaneX_cm,
							sliceView.obliquePlaneZ_cm,
							sliceView.obliqueAngleY_deg,
							out x0_cm,
							out y0_cm,
							out x1_cm,
							out y1_cm);
					}
					break;
			}

			// An empty slice is handled as in the main picture: a black bitmap and an invalid
			// transformation, so picSide_Mouse gets zeros.
			if(slice.width == 0 || slice.height == 0)
			{
				Graphics graphX = Graphics.FromImage(bitmap);
				Region region = new Region(new Rectangle(0, 0, bitmap.Width, bitmap.Height));
				SolidBrush brushX = new SolidBrush(Color.Black);
				graphX.FillRegion(brushX, region);
				Graphics picGraph = picSide.CreateGraphics();
				picGraph.DrawImage(bitmap, 0, 0);
				trans.isValid = false;
				return;
			}

			trans.isValid = true;
			trans.imageW_pix = slice.width;
			trans.imageH_pix = slice.height;
			trans.imageW_cm = slice.width*slice.pixelWidth_cm;
			trans.imageH_cm = slice.height*slice.pixelHeight_cm;
			trans.windowW_pix = SIDE_PICTURE_WIDTH;
			trans.windowH_pix = SIDE_PICTURE_HEIGHT;

			// Uses the same aspect-ratio fitting as the main picture, but always centred.
			if((trans.imageW_cm/trans.imageH_cm)
				> ((double)trans.windowW_pix/trans.windowH_pix))
			{
				trans.regionW_cm = trans.imageW_cm;
				trans.regionH_cm = trans.regionW_cm*trans.windowH_pix/trans.windowW_pix;
			}
			else
			{
				trans.regionH_cm = trans.imageH_cm;
				trans.regionW_cm = trans.regionH_cm*trans.windowW_pix/trans.windowH_pix;
			}

			trans.regionX_cm = 0.5*trans.imageW_cm-0.5*trans.regionW_cm;
			trans.regionY_cm = 0.5*trans.imageH_cm-0.5*trans.regionH_cm;

			// Pixels per cm. Multiplying by it is the same as dividing by the slice pixel size, as
			// the main painter does.
			double scaleX = trans.imageW_pix/trans.imageW_cm;
			double scaleY = trans.imageH_pix/trans.imageH_cm;
			trans.regionW_pix = scaleX*trans.regionW_cm;
			trans.regionX_pix = scaleX*trans.regionX_cm;
			trans.regionH_pix = scaleY*trans.regionH_cm;
			trans.regionY_pix = scaleY*trans.regionY_cm;

			int x, y, xx, yy;
			double r, rr, rc, rrc;
			rr = trans.regionX_pix;
			rrc = trans.regionY_pix;
			r = trans.regionW_pix/trans.windowW_pix;
			rc = trans.regionH_pix/trans.windowH_pix;
			byte pixel;
			BitmapData bmd = bitmap.LockBits(
				new Rectangle(0,0,bitmap.Width, bitmap.Height),
				ImageLockMode.ReadWrite,
				bitmap.PixelFormat);
			byte* data = (byte*) bmd.Scan0;
			for(x=0; x<trans.windowW_pix; x++)
			{
				xx = (int) rr;
				rrc = trans.regionY_pix;
				for(y=0; y<trans.windowH_pix; y++)
				{
					yy = (int) rrc;
					if(xx >= 0 && xx < slice.width
						&& yy >= 0 && yy < slice.height)
					{
						pixel = slice.getPixel(xx, yy);
						byte* temp = data+y*bmd.Stride+x*3;
						*temp++ = pixel;
						*temp++ = pixel;
						*temp++ = pixel;
					}
					else
					{
						byte* temp = data+y*bmd.Stride+x*3;
						*temp++ = 0;
						*temp++ = 0;
						*temp++ = 0;
					}
					rrc += rc;
				}
				rr += r;
			}
			bitmap.UnlockBits(bmd);

			Graphics graph;
			// The side transformation has just been filled, so getWindowCoord can map the line
			// ends and the pivot in the same paint.
			if(sliceView.isOblique)
			{
				double wx0, wy0;
				getWindowCoord(sidePictureTrans, x0_cm, y0_cm, out wx0, out wy0);

				double wx1, wy1;
				getWindowCoord(sidePictureTrans, x1_cm, y1_cm, out wx1, out wy1);

				graph = Graphics.FromImage(bitmap);
				graph.DrawLine(new Pen(Color.Yellow), (int) wx0, (int) wy0, (int) wx1, (int) wy1);
				graph.FillEllipse(
					new SolidBrush(Color.Red),
					(int) wx1-3, (int) wy1-3, 6, 6);

				double wx, wy;
				switch(sliceView.planeType)
				{
					case PlaneType.XY:
						getWindowCoord(
							sidePictureTrans,
							sliceView.obliquePlaneX_cm, sliceView.obliquePlaneY_cm,
							out wx, out wy);
						break;
					case PlaneType.YZ:
						getWindowCoord(
							sidePictureTrans,
							sliceView.obliquePlaneZ_cm, sliceView.obliquePlaneY_cm,
							out wx, out wy);
						break;
					default:
						getWindowCoord(
							sidePictureTrans,
							sliceView.obliquePlaneX_cm, sliceView.obliquePlaneZ_cm,
							out wx, out wy);
						break;
				}
				// The pivot dot uses the same axis order as picSide_Mouse: YZ puts Z horizontally
				// and Y vertically.
				graph.FillEllipse(
					new SolidBrush(Color.Yellow),
					(int) wx-3, (int) wy-3, 6, 6);
			}
			picSide.CreateGraphics().DrawImage(sidePicture, 0, 0);
		}

		/// <summary>
		/// Redraws both pictures. The side picture comes first, and neither painter reads the
		/// other's transformation.
		/// </summary>
		public void paintAll()
		{
			paintSidePicture();
			paintMainPicture();
		}

		/// <summary>
		/// The Test button runs the fixed cut-and-save sequence in cutAndSave.
		/// </summary>
		private void btnTest_Click(object sender, System.EventArgs e)
		{
			cutAndSave();
		}

		/// <summary>
		/// Maps slice-plane cm to window pixels through the fraction of the visible region.
		/// Example: region from 5 cm, 10 cm wide, in 768 pixels, so x = 7.5 cm gives 0.25 → 192. An
		/// invalid transformation gives (0,0).
		/// </summary>
		private void getWindowCoord(DisplayTransformation trans,
			double x_cm, double y_cm,
			out double x_pix, out double y_pix)
		{
			if(trans.isValid)
			{
				double scaleX = (x_cm-trans.regionX_cm)/trans.regionW_cm;
				double scaleY = (y_cm-trans.regionY_cm)/trans.regionH_cm;
				// The result is truncated to a whole pixel even though it is returned as a double.
				x_pix = (int) (scaleX*trans.windowW_pix);
				y_pix = (int) (scaleY*trans.windowH_pix);
			}
			else
			{
				x_pix = 0;
				y_pix = 0;
			}
		}

		/// <summary>
		/// Inverse of getWindowCoord, without truncation. It returns both slice pixels and cm.
		/// Example: window x 192 in the region above gives 5 + 0.25·10 = 7.5 cm.
		/// </summary>
		private void getSliceCoord(DisplayTransformation trans,
			double windowX_pix, double windowY_pix,
			out double x_pix, out double y_pix,
			out double x_cm, out double y_cm)
		{
			if(trans.isValid)
			{
				double scaleX = windowX_pix/trans.windowW_pix;
				double scaleY = windowY_pix/trans.windowH_pix;
				x_cm = trans.regionX_cm+scaleX*trans.regionW_cm;
				y_cm = trans.regionY_cm+scaleY*trans.regionH_cm;
				x_pix = trans.regionX_pix+scaleX*trans.regionW_pix;
				y_pix = trans.regionY_pix+scaleY*trans.regionH_pix;
			}
			else
				x_pix = x_cm = y_pix = y_cm = 0;
		}

		/// <summary>
		/// Converts a window position into a 3D volume position. Orthogonal views place the two
		/// slice axes on their volume axes and use the stored depth for the third. Oblique views
		/// move along the cut line instead. Results are fractional voxel indexes and cm.
		/// </summary>
		private void getVolumeCoord(DisplayTransformation trans,
			SliceView sliceView,
			double windowX_pix, double windowY_pix,
			out double x_pix, out double y_pix, out double z_pix,
			out double x_cm, out double y_cm, out double z_cm)
		{
			x_pix = y_pix = z_pix = 0;
			x_cm = y_cm = z_cm = 0;

			// All outputs stay 0 for a volume without voxels or an invalid transformation.
			if(volumeData[currentVolume].volume.voxel == null)
				return;
			
			if(trans.isValid)
			{
				Volume volume = volumeData[currentVolume].volume;
				double sliceX, sliceY, sliceX_cm, sliceY_cm;
				getSliceCoord(trans, windowX_pix, windowY_pix,
					out sliceX, out sliceY, out sliceX_cm, out sliceY_cm);

				// The slice-axis mapping matches the other handlers: YZ uses slice x as Z, and XZ
				// uses slice y as Z.
				if(!sliceView.isOblique)
				{
					switch(sliceView.planeType)
					{
						case PlaneType.XY:
							x_cm = sliceX_cm;
							y_cm = sliceY_cm;
							z_cm = sliceView.orthoPlaneZ_cm;
							break;
						case PlaneType.YZ:
							x_cm = sliceView.orthoPlaneX_cm;
							y_cm = sliceY_cm;
							z_cm = sliceX_cm;
							break;
						default:
							x_cm = sliceX_cm;
							y_cm = sliceView.orthoPlaneY_cm;
							z_cm = sliceY_cm;
							break;
					}
					x_pix = x_cm/volume.voxelWidth_cm;
					y_pix = y_cm/volume.voxelHeight_cm;
					z_pix = z_cm/volume.voxelDepth_cm;
				} 
				else
				{
					switch(sliceView.planeType)
					{
						case PlaneType.XY:
						{
							double obliqueX0, obliqueY0, obliqueX1, obliqueY1;
							volume.getObliqueLineXY(
								sliceView.obliquePlaneX_cm, sliceView.obliquePlaneY_cm,
								sliceView.obliqueAngleZ_deg, 
								out obliqueX0, out obliqueY0, out obliqueX1, out obliqueY1);
							// tt measures the slice's vertical position from the bottom as a
							// fraction of the image height and moves that far from line end 0 to
							// end 1. Example: a 10 cm image with sliceY 2.5 gives tt 0.75. The
							// slice's horizontal axis gives the normal-axis coordinate.
							double tt = (trans.imageH_cm-sliceY_cm)/trans.imageH_cm;
							x_cm = obliqueX0+tt*(obliqueX1-obliqueX0);
							y_cm = obliqueY0+tt*(obliqueY1-obliqueY0);
							z_cm = sliceX_cm;
							break;
						}
						case PlaneType.YZ:
						{
							double obliqueX0, obliqueY0, obliqueX1, obliqueY1;
							volume.getObliqueLineYZ(
								sliceView.obliquePlaneY_cm, sliceView.obliquePlaneZ_cm,
								sliceView.obliqueAngleX_deg,
								out obliqueX0, out obliqueY0, out obliqueX1, out obliqueY1);
							double tt = (trans.imageH_cm-sliceY_cm)/trans.imageH_cm;
							x_cm = sliceX_cm;
							y_cm = obliqueY0+tt*(obliqueY1-obliqueY0);
							z_cm = obliqueX0+tt*(obliqueX1-obliqueX0);
							break;
						}
						default:
						{
							double obliqueX0, obliqueY0, obliqueX1, obliqueY1;
							volume.getObliqueLineXZ(
								sliceView.obliquePlaneX_cm, sliceView.obliquePlaneZ_cm,
								sliceView.obliqueAngleY_deg,
								out obliqueX0, out obliqueY0, out obliqueX1, out obliqueY1);
							double tt = (trans.imageH_cm-sliceY_cm)/trans.imageH_cm;
							x_cm = obliqueX0+tt*(obliqueX1-obliqueX0);
							y_cm = sliceX_cm;
							z_cm = obliqueY0+tt*(obliqueY1-obliqueY0);
							break;
						}
					}
					// Dividing by voxel size gives fractional indexes. The mouse-move label
					// truncates them for display.
					x_pix = x_cm/volume.voxelWidth_cm;
					y_pix = y_cm/volume.voxelHeight_cm;
					z_pix = z_cm/volume.voxelDepth_cm;
				}
			}
		}

		/// <summary>
		/// Here the repaint comes before setControls. The SelectedIndex that setControls writes
		/// back raises this event again, and internalUpdate ignores it.
		/// </summary>
		private void lstBasisVolume_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			currentVolume = lstBasisVolume.SelectedIndex;
			mainSliceChanged = true;
			paintAll();
			setControls();
		}

		private void lstOverlayVolume_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			// -1 removes the slot offset of the "none" entry, so choosing "none" gives
			// overlayVolume -1.
			overlayVolume = lstOverlayVolume.SelectedIndex - 1;
			mainSliceChanged = true;
			paintAll();
			setControls();
		}

		/// <summary>
		/// The threshold is stored per volume, so switching volumes shows each volume's own value
		/// again.
		/// </summary>
		private void scrBasisThreshold_ValueChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			volumeData[currentVolume].transparencyThreshold = scrBasisThreshold.Value;
			mainSliceChanged = true;
			paintAll();
			setControls();
		}

		private void scrOverlayThreshold_ValueChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			if(overlayVolume != -1)
			{
				volumeData[overlayVolume].transparencyThreshold = scrOverlayThreshold.Value;
				mainSliceChanged = true;
				paintAll();
				setControls();
			}
		}

		/// <summary>
		/// Histogram equalization changes the current volume's voxels in place, so the slice is
		/// taken again.
		/// </summary>
		private void miHistogramEquaization_Click(object sender, System.EventArgs e)
		{
			volumeData[currentVolume].volume.histogramEqualization();
			mainSliceChanged = true;
			paintAll();
		}

		/// <summary>
		/// Zoom only changes the mapping of the cached slice, so mainSliceChanged is left
		/// unchanged.
		/// </summary>
		private void scrMainZoom_ValueChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			zoom = scrMainZoom.Value/10.0;
			setControls();
			paintAll();
		}

		/// <summary>
		/// Scroll fractions run from 0 to 1, because the scrollbar's default range with LargeChange
		/// 1 reaches at most 100.
		/// </summary>
		private void scrMainHorz_ValueChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			scrollX = scrMainHorz.Value/100.0;
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		private void scrMainVert_ValueChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			scrollY = scrMainVert.Value/100.0;
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		private void scrObliqueAngle_ValueChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			// Tenths of a degree. Example: 453 becomes 45.3°, stored on the angle for the axis
			// normal to the current plane.
			double angle = scrObliqueAngle.Value*0.1;
			switch(volumeData[currentVolume].currSliceView.planeType)
			{
				case PlaneType.XY:
					volumeData[currentVolume].currSliceView.obliqueAngleZ_deg = angle;
					break;
				case PlaneType.YZ:
					volumeData[currentVolume].currSliceView.obliqueAngleX_deg = angle;
					break;
				default:
					volumeData[currentVolume].currSliceView.obliqueAngleY_deg = angle;
					break;
			}

			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		private void chkObliqueSlice_Click(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			if(chkObliqueSlice.Checked)
				volumeData[currentVolume].currSliceView.isOblique = true;
			else
				volumeData[currentVolume].currSliceView.isOblique = false;
			mainSliceChanged = true;
			// Region corners were taken in orthogonal plane coordinates, so they are dropped when
			// the view mode changes.
			isValidRegion = false;
			setControls();
			paintAll();
		}

		/// <summary>
		/// Reads which radio button is checked. CheckedChanged fires for both the button turning
		/// off and the one turning on, and both calls store the same result.
		/// </summary>
		private void selectPlaneType(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			if(rbtnPlaneXY.Checked)
				volumeData[currentVolume].currSliceView.planeType = PlaneType.XY;
			else if(rbtnPlaneYZ.Checked)
				volumeData[currentVolume].currSliceView.planeType = PlaneType.YZ;
			else
				volumeData[currentVolume].currSliceView.planeType = PlaneType.XZ;
			isValidRegion = false;
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		private void scrSliceDepth_ValueChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			VolumeData vd = volumeData[currentVolume];
			SliceView sliceView = vd.currSliceView;
			switch(sliceView.planeType)
			{
				case PlaneType.XY:
					// The depth in cm is the index times the voxel size. Example: index 12 at 0.5
					// cm gives 6 cm. setControls divides and rounds it back to 12.
					sliceView.orthoPlaneZ_cm = scrSliceDepth.Value*vd.volume.voxelDepth_cm;
					break;
				case PlaneType.YZ:
					sliceView.orthoPlaneX_cm = scrSliceDepth.Value*vd.volume.voxelWidth_cm;
					break;
				default:
					sliceView.orthoPlaneY_cm = scrSliceDepth.Value*vd.volume.voxelHeight_cm;
					break;
			}
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		private void picSide_Mouse(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			SliceView sliceView = volumeData[currentVolume].currSliceView;
			// Control.MouseButtons reads the current button state, so the same handler serves
			// MouseDown and MouseMove: clicking or dragging with the left button moves the oblique
			// pivot.
			if(Control.MouseButtons == MouseButtons.Left && sliceView.isOblique)
			{
				double x_cm, y_cm, x_pix, y_pix;
				getSliceCoord(
					sidePictureTrans, e.X, e.Y,
					out x_pix, out y_pix, out x_cm, out y_cm);
				switch(sliceView.planeType)
				{
					case PlaneType.XY:
						sliceView.obliquePlaneX_cm = x_cm;
						sliceView.obliquePlaneY_cm = y_cm;
						break;
					case PlaneType.YZ:
						sliceView.obliquePlaneY_cm = y_cm;
						sliceView.obliquePlaneZ_cm = x_cm;
						break;
					default:
						sliceView.obliquePlaneX_cm = x_cm;
						sliceView.obliquePlaneZ_cm = y_cm;
						break;
				}
				mainSliceChanged = true;
				paintAll();
			}
		}

		/// <summary>
		/// A left press records the drag start for all tools, then starts the action of the
		/// selected tool. A right press with the spline tool selects the nearest spline and point
		/// and opens the context menu.
		/// </summary>
		private void picMain_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				dragInMainPicture = true;
				mxOld = e.X;
				myOld = e.Y;
				SliceView sliceView = volumeData[currentVolume].currSliceView;
				if(selectedTool == ToolType.SELECT_REGION
					&& !sliceView.isOblique
					&& mainPictureTrans.isValid)
				{
					// Both corners start at the click, so the region is empty until the mouse
					// moves. The coordinate normal to the plane is set to 0 because cutVolume
					// spans that axis fully.
					isValidRegion = true;
					double x_pix, y_pix;
					switch(sliceView.planeType)
					{
						case PlaneType.XY:
							getSliceCoord(
								mainPictureTrans, e.X, e.Y,
								out x_pix, out y_pix, out regionX0_cm, out regionY0_cm);
							this.regionZ0_cm = 0;
							break;
						case PlaneType.YZ:
							getSliceCoord(
								mainPictureTrans, e.X, e.Y,
								out x_pix, out y_pix, out regionZ0_cm, out regionY0_cm);
							regionX0_cm = 0;
							break;
						default:
							getSliceCoord(
								mainPictureTrans, e.X, e.Y,
								out x_pix, out y_pix, out regionX0_cm, out regionZ0_cm);
							regionY0_cm = 0;
							break;
					}
					regionX1_cm = regionX0_cm;
					regionY1_cm = regionY0_cm;
					regionZ1_cm = regionZ0_cm;
					paintAll();
				}

				// Like the region, the distance starts at zero length and picMain_MouseMove moves
				// its second endpoint.
				if(selectedTool == ToolType.DISTANCE && mainPictureTrans.isValid)
				{
					isValidDistance = true;
					double x_pix, y_pix;
					getSliceCoord(
						mainPictureTrans, e.X, e.Y,
						out x_pix, out y_pix, out distanceX0_cm, out distanceY0_cm);
					distanceX1_cm = distanceX0_cm;
					distanceY1_cm = distanceY0_cm;
					paintAll();
				}

				// A new left press always clears the previous spline selection before searching
				// again.
				if(selectedTool == ToolType.SPLINE
					&& mainPictureTrans.isValid) 
				{
					double min_distance = 1E09; 
					selectedSpline = -1;
					selectedSplinePoint = -1;

					double x_pix, y_pix, x_cm, y_cm;
					getSliceCoord(mainPictureTrans, e.X, e.Y,
						out x_pix, out y_pix, out x_cm, out y_cm);

					// With Shift held, a whole curve is selected with point -1, so a later drag
					// moves all its control points.
					bool doSelectCurve = false;
					if(Control.ModifierKeys == Keys.Shift)
						doSelectCurve = true;

					for(int i=0; i<MAX_SPLINES; i++)
					{
						Spline2D spline = sliceView.spline[i];
						if(doSelectCurve)
						{
							if(spline.numControlPoints > 1)
							{
								double param, distance;
								spline.getNearestNonuniformCurveParam(new Point2D(x_cm, y_cm), out param);
								distance = param*mainPictureTrans.windowW_pix/mainPictureTrans.regionW_cm;
								if(distance < 4)
								{
									selectedSpline = i;
									selectedSplinePoint = -1;
								}
							}
						}
						else
						{
							// Without Shift, the control point nearest in cm is chosen among those
							// within 6 window pixels of the click. Example: points 4 and 5 pixels
							// away both qualify, and the nearer one wins.
							for(int j=0; j<spline.numControlPoints; j++)
							{
								Point2D p = spline.getControlPoint(j);
								double x, y;
								getWindowCoord(mainPictureTrans,
									p.x, p.y, out x, out y);
								double distance2 = Math.Sqrt((x-e.X)*(x-e.X)+(y-e.Y)*(y-e.Y));
								double distance =
									Math.Sqrt((p.x-x_cm)*(p.x-x_cm)+(p.y-y_cm)*(p.y-y_cm));
								if(distance < min_distance && distance2 < 6)
								{
									min_distance = distance;
									selectedSpline = i;
									selectedSplinePoint = j;
								}
							}
						}
					}

					paintAll();
					if(selectedSpline != -1) 
					{
						splinesChanged = true;
						return;
					}
				}
			}
			else if(e.Button == MouseButtons.Right
				&& selectedTool == ToolType.SPLINE
				&& mainPictureTrans.isValid)
			{
				// The right click picks the spline whose curve is nearest to the click, skipping
				// splines with fewer than two points. It then picks the control point whose curve
				// parameter is closest to the click's parameter, so the context menu acts on that
				// point.
				SliceView sliceView = volumeData[currentVolume].currSliceView;
				double sliceX_pix, sliceY_pix;
				double min_distance = 1E09;
				selectedSpline = -1;
				selectedSplinePoint = -1;
				selectedSplineParam = 0;
				getSliceCoord(mainPictureTrans, e.X, e.Y,
					out sliceX_pix, out sliceY_pix,
					out splinePoint_cm.x, out splinePoint_cm.y);
				for(int splineIndex=0; splineIndex<MAX_SPLINES; splineIndex++)
				{
					Spline2D spline = sliceView.spline[splineIndex];
					if(spline.numControlPoints <= 1)
						continue;
					double distance;
					double param = spline.getNearestNonuniformCurveParam(splinePoint_cm, out distance);
					if(distance < min_distance)
					{
						min_distance = distance;
						selectedSpline = splineIndex;
						selectedSplineParam = param;
					}
				}
				if(selectedSpline != -1)
				{
					Spline2D spline = sliceView.spline[selectedSpline];
					min_distance = 1E09;
					for(int i=0; i<spline.numControlPoints; i++)
					{
						if(Math.Abs(selectedSplineParam-spline.getNonuniformControlPointParam(i)) < min_distance)
						{
							min_distance = Math.Abs(selectedSplineParam-spline.getNonuniformControlPointParam(i));
							selectedSplinePoint = i;
						}
					}
				}

				paintAll();

				// The selection must survive the mouse-up that follows, which would otherwise
				// clear it before a menu item runs.
				keepSplineSelection = true;
				if(selectedSpline != -1)
				{
					miDashedSpline.Visible = true;
					if(sliceView.isDashedSpline[selectedSpline])
					{
						miDashedSpline.Checked = true;
					}
					else
					{
						miDashedSpline.Checked = false;
					}
				}
				else
				{
					miDashedSpline.Visible = false;
				}
				// The "Dashed spline" item is shown only when a spline was hit, and its check mark
				// reflects that spline's current style.
				splineContextMenu.Show(picMain, picMain.PointToClient(Cursor.Position));
			}
		}

		/// <summary>
		/// The drag ends. With the spline tool the selection is cleared unless a context menu
		/// operation is still pending.
		/// </summary>
		private void picMain_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			dragInMainPicture = false;
			if(selectedTool == ToolType.SPLINE && !keepSplineSelection)
			{
				selectedSpline = -1;
				selectedSplinePoint = -1;
				paintAll();
			}
		}

		/// <summary>
		/// Leaving the picture ends a drag the same way as releasing the button.
		/// </summary>
		private void picMain_MouseLeave(object sender, System.EventArgs e)
		{
			dragInMainPicture = false;
			if(selectedTool == ToolType.SPLINE && !keepSplineSelection)
			{
				selectedSpline = -1;
				selectedSplinePoint = -1;
				paintAll();
			}
		}

		/// <summary>
		/// With the left button held, each tool is applied to the mouse position or the mouse
		/// movement. The last position and the 2D/3D coordinate labels are then updated. Nothing
		/// happens except blanking the labels when no slice is shown.
		/// </summary>
		private void picMain_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			VolumeData vd = volumeData[currentVolume];
			SliceView sliceView = vd.currSliceView;
			DisplayTransformation trans = mainPictureTrans;
			if(trans.isValid)
			{
				// Overlay moving needs a valid overlay transformation, so it only works while an
				// overlay is visible in an orthogonal view.
				if(selectedTool == ToolType.MOVE_OVERLAY
					&& Control.MouseButtons == MouseButtons.Left
					&& !sliceView.isOblique
					&& dragInMainPicture
					&& overlayTrans.isValid)
				{
					int mdx = e.X-mxOld;
					int mdy = e.Y-myOld;
					double dx_cm = 0;
					double dy_cm = 0;
					double dz_cm = 0;

					switch(sliceView.planeType)
					{
						case PlaneType.XY:
							// Window movement becomes cm through the region's cm-per-pixel.
							// Example: a 10 cm region over 768 pixels and a 77 pixel drag gives
							// about 1.0 cm, added to the volume axis shown horizontally.
							dx_cm = trans.regionW_cm*mdx/trans.windowW_pix;
							dy_cm = trans.regionH_cm*mdy/trans.windowH_pix;
							break;
						case PlaneType.YZ:
							dy_cm = trans.regionH_cm*mdy/trans.windowH_pix;
							dz_cm = trans.regionW_cm*mdx/trans.windowW_pix;
							break;
						default:
							dx_cm = trans.regionW_cm*mdx/trans.windowW_pix;
							dz_cm = trans.regionH_cm*mdy/trans.windowH_pix;
							break;
					}

					overlayX_cm += dx_cm;
					overlayY_cm += dy_cm;
					overlayZ_cm += dz_cm;

					setControls();
					paintAll();
				}

				if(selectedTool == ToolType.SELECT_REGION
					&& Control.MouseButtons == MouseButtons.Left
					&& !sliceView.isOblique
					&& dragInMainPicture)
				{
					double x_pix, y_pix;
					switch(sliceView.planeType)
					{
						case PlaneType.XY:
							getSliceCoord(
								mainPictureTrans, e.X, e.Y,
								out x_pix, out y_pix,
								out regionX1_cm, out regionY1_cm);
							break;
						case PlaneType.YZ:
							getSliceCoord(
								mainPictureTrans, e.X, e.Y,
								out x_pix, out y_pix,
								out regionZ1_cm, out regionY1_cm);
							break;
						default:
							getSliceCoord(
								mainPictureTrans, e.X, e.Y,
								out x_pix, out y_pix,
								out regionX1_cm, out regionZ1_cm);
							break;
					}
					paintAll();
				}

				if(selectedTool == ToolType.DISTANCE
					&& Control.MouseButtons == MouseButtons.Left
					&& dragInMainPicture)
				{
					double x_pix, y_pix;
					getSliceCoord(
						mainPictureTrans, e.X, e.Y,
						out x_pix, out y_pix, out distanceX1_cm, out distanceY1_cm);
					paintAll();
				}

				if(selectedTool == ToolType.SPLINE
					&& Control.MouseButtons == MouseButtons.Left
					&& selectedSpline != -1)
				{
					double pointX_pix, pointY_pix, pointX_cm, pointY_cm;
					if(selectedSplinePoint == -1)
					{
						// With no single point selected, every control point of the spline is
						// shifted by the same cm delta since the last event.
						int mdx = e.X-mxOld;
						int mdy = e.Y-myOld;
						double dx_cm = trans.regionW_cm*mdx/trans.windowW_pix;
						double dy_cm = trans.regionH_cm*mdy/trans.windowH_pix;
						Spline2D spline = sliceView.spline[selectedSpline];
						for(int i=0; i<spline.numControlPoints; i++)
						{
							Point2D p = spline.getControlPoint(i);
							p.x += dx_cm;
							p.y += dy_cm;
							spline.setControlPoint(i, p);
						}
					}
					else
					{
						// A single selected point follows the mouse exactly, rather than by
						// relative movement.
						getSliceCoord(
							mainPictureTrans, e.X, e.Y,
							out pointX_pix, out pointY_pix, out pointX_cm, out pointY_cm);
						sliceView.spline[selectedSpline].setControlPoint(
							selectedSplinePoint, new Point2D(pointX_cm, pointY_cm));
						
					}
					paintAll();
				}

				// Updated after every tool has run, so each delta is measured from the previous
				// event.
				mxOld = e.X;
				myOld = e.Y;

				double sliceX, sliceY, sliceX_cm, sliceY_cm;
				getSliceCoord(mainPictureTrans, e.X, e.Y,
					out sliceX, out sliceY, out sliceX_cm, out sliceY_cm);
				labPosition2D.Text = string.Format(numberFormat,
					"2D: ({0},{1})_pix = ({2:f}, {3:f})_cm",
					(int) sliceX, (int) sliceY, sliceX_cm, sliceY_cm);
				
				double volX;
				double volY;
				double volZ;
				double volX_cm;
				double volY_cm;
				double volZ_cm;
				// The 3D label uses the same conversion as getVolumeCoord, including the cut-line
				// mapping for oblique views.
				getVolumeCoord(mainPictureTrans, sliceView, e.X, e.Y,
					out volX, out volY, out volZ,
					out volX_cm, out volY_cm, out volZ_cm);
				labPosition3D.Text = string.Format(numberFormat,
					"3D: ({0},{1}, {2})_pix = ({3:f}, {4:f}, {5:f})_cm",
					(int) volX, (int) volY, (int) volZ, volX_cm, volY_cm, volZ_cm);
			}
			else
			{
				// Spaces blank the labels, as elsewhere in the form.
				labPosition2D.Text = 		"                                                                                     ";
				labPosition3D.Text = 		"                                                                                     ";
			}
		}

		/// <summary>
		/// Starts a spline at the right-click position with a second point 1 cm to the right,
		/// because only splines with two or more points are drawn or can be selected.
		/// </summary>
		private void addSpline(object sender, System.EventArgs e)
		{
			SliceView sliceView = volumeData[currentVolume].currSliceView;

			// search for an empty spline:
			int newSplineIndex = -1;
			// The loop does not stop at the first match, so the last empty slot is used.
			for(int i=0; i<MAX_SPLINES; i++)
			{
				if(sliceView.spline[i].numControlPoints == 0)
					newSplineIndex = i;
			}
			if(newSplineIndex == -1)
			{
				MessageBox.Show("You can not have mor than "+MAX_SPLINES+" splines in one view!");
				return;
			}

			Spline2D spline = sliceView.spline[newSplineIndex];
			spline.addControlPoint(splinePoint_cm);
			spline.addControlPoint(new Point2D(splinePoint_cm.x+1, splinePoint_cm.y));
			selectedSpline = -1;
			keepSplineSelection = false;
			paintAll();
		}

		/// <summary>
		/// Clears the spline after confirmation. The selection and keepSplineSelection are reset
		/// either way, ending the context menu interaction.
		/// </summary>
		private void deleteSpline(object sender, System.EventArgs e)
		{
			if(selectedSpline == -1)
				return;
			if(MessageBox.Show(
				"Area you sure you want to delete the selected spline?",
				"Pease confirm!",
				MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				volumeData[currentVolume].currSliceView.spline[selectedSpline].clear();
			}
			selectedSpline = -1;
			keepSplineSelection = false;
			paintAll();
		}

		/// <summary>
		/// Affects every spline slot of the current view after a single confirmation.
		/// </summary>
		private void deleteAllSplines(object sender, System.EventArgs e)
		{
			if(MessageBox.Show(
				"Area you sure you want to delete all splines in this view?",
				"Pease confirm!",
				MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				SliceView sliceView = volumeData[currentVolume].currSliceView;
				for(int i=0; i<sliceView.spline.Length; i++)
				{
					sliceView.spline[i].clear();
				}
			}
			selectedSpline = -1;
			keepSplineSelection = false;
			paintAll();
		}

		/// <summary>
		/// The entered name is used as a label and as the txt export file name.
		/// </summary>
		private void setSplineName(object sender, System.EventArgs e)
		{
			if(selectedSpline == -1)
				return;
			StringDialog dlg = new StringDialog();
			dlg.input = volumeData[currentVolume].currSliceView.splineName[selectedSpline];
			dlg.title = "Change the spline name";
			dlg.description = "Please enter a name for the selected spline!";
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				volumeData[currentVolume].currSliceView.splineName[selectedSpline] = dlg.input;
			}
			selectedSpline = -1;
			keepSplineSelection = false;
			paintAll();
		}

		/// <summary>
		/// Toggles the flag that both the painter and the SVG export read.
		/// </summary>
		private void dashedSpline(object sender, System.EventArgs e)
		{
			if(selectedSpline == -1)
				return;
			volumeData[currentVolume].currSliceView.isDashedSpline[selectedSpline] =
				!volumeData[currentVolume].currSliceView.isDashedSpline[selectedSpline];
			selectedSpline = -1;
			keepSplineSelection = false;
			paintAll();
		}

		/// <summary>
		/// Inserts the right-click position into the selected spline at the place that matches its
		/// curve parameter: before the first point, after the last, or between the two control
		/// points whose parameters bracket it.
		/// </summary>
		private void addSplinePoint(object sender, System.EventArgs e)
		{
			if(selectedSpline == -1)
			{
				MessageBox.Show("No spline is selected!");
				return;
			}
			Spline2D spline = volumeData[currentVolume].currSliceView.spline[selectedSpline];
			// Exact 0 and 1 mark clicks beyond the ends of the curve, which prepend or append the
			// new point.
			if(selectedSplineParam == 0)
			{
				spline.insertControlPoint(0, splinePoint_cm);
			} 
			else if(selectedSplineParam == 1)
			{
				spline.addControlPoint(splinePoint_cm);
			}
			else
			{
				// Finds the segment whose control-point parameters bracket the click, with 1e-6
				// tolerance, and inserts after its first point. Example: parameters 0, 0.4 and 1
				// with a click at 0.6 give i = 1, so the point is inserted at index 2. A later
				// match overrides an earlier one.
				int insertIndex = -1;
				for(int i=0; i<=spline.numControlPoints-2; i++)
				{
					if(spline.getNonuniformControlPointParam(i) -1E-6 < selectedSplineParam
						&& spline.getNonuniformControlPointParam(i+1) +1E-6 > selectedSplineParam)
					{
						insertIndex = i;
					}
				}
				if(insertIndex != -1)
					spline.insertControlPoint(insertIndex+1, splinePoint_cm);

			}
			selectedSpline = -1;
			keepSplineSelection = false;
			paintAll();
		}

		private void deleteSplinePoint(object sender, System.EventArgs e)
		{
			if(selectedSpline == -1 || selectedSplinePoint == -1)
			{
				MessageBox.Show("No spline is selected!");
				return;
			}
			Spline2D spline = volumeData[currentVolume].currSliceView.spline[selectedSpline];
			// A spline needs at least two points to be drawn, so removing from two or fewer clears
			// it entirely.
			if(spline.numControlPoints < 3)
			{
				spline.clear();
			}
			else 
			{
				spline.remove(selectedSplinePoint);
			}
			selectedSpline = -1;
			keepSplineSelection = false;
			paintAll();
		}

		/// <summary>
		/// Reads the radio buttons instead of the sender, so any tool button click leads to the
		/// same result.
		/// </summary>
		private void selectTool(object sender, System.EventArgs e)
		{
			if(rbtnSelectRegion.Checked)
				selectedTool = ToolType.SELECT_REGION;
			else if(rbtnMeasureDistance.Checked)
				selectedTool = ToolType.DISTANCE;
			else if(rbtnMoveOverlay.Checked)
				selectedTool = ToolType.MOVE_OVERLAY;
			else if(rbtnSpline.Checked)
				selectedTool = ToolType.SPLINE;
			else
				selectedTool = ToolType.NONE;
			setControls();
			paintAll();
		}

		/// <summary>
		/// Checks are made before the target dialog opens, because mergeVolumes would otherwise
		/// return without saying why.
		/// </summary>
		private void miMergeVolumes_Click(object sender, System.EventArgs e)
		{
			if(overlayVolume == -1)
			{
				MessageBox.Show("You have not selected an overlay volume.", "Attention!");
				return;
			}
			if(volumeData[currentVolume].volume.voxel == null
				|| volumeData[overlayVolume].volume.voxel == null)
			{
				MessageBox.Show("One of the two volumes is empty.", "Attention!");
				return;
			}
			SelectVolumeDialog dlg = new SelectVolumeDialog();
			dlg.title = "Select target volume for the merge operation!";
			dlg.selection = currentVolume;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				int target = dlg.selection;
				// After merging, the target becomes the current volume and the overlay is turned
				// off, because the overlay's content is now part of the result.
				mergeVolumes(target);
				this.currentVolume = target;
				this.overlayVolume = -1;
				setControls();
				mainSliceChanged = true;
				paintAll();
			}
		}

		/// <summary>
		/// Refuses to save an empty slot. The slot's directory is updated only when the save
		/// succeeds.
		/// </summary>
		private void miSaveVolume_Click(object sender, System.EventArgs e)
		{
			SelectVolumeDialog dlg1 = new SelectVolumeDialog();
			dlg1.selection = currentVolume;
			dlg1.title = "Select the volume to be saved!";
			if(dlg1.ShowDialog() == DialogResult.OK)
			{
				int vol = dlg1.selection;
				if(volumeData[vol].volume.voxel == null)
				{
					MessageBox.Show("The selected volume does not contain any voxels.");
					return;
				}
				FolderBrowserDialog dlg2 = new FolderBrowserDialog();
				dlg2.SelectedPath = volumeData[vol].directory;
				dlg2.Description = "Select a folder for the image files!";
				if(dlg2.ShowDialog() == DialogResult.OK
					&& volumeData[vol].volume.save(dlg2.SelectedPath))
				{
					volumeData[vol].directory = dlg2.SelectedPath;
				}
			}
		}


		/// <summary>
		/// Copies the voxels inside the selected region into slot target, keeping the source voxel
		/// sizes. The axis normal to the plane is always taken in full. Corner cm values are
		/// truncated to indexes, put in order, clamped to the volume, and the region is refused if
		/// it lies fully outside.
		/// </summary>
		private void cutVolume(int target)
		{
			Volume volume = volumeData[currentVolume].volume;
			SliceView sliceView = volumeData[currentVolume].currSliceView;
			if(!isValidRegion || selectedTool != ToolType.SELECT_REGION
				|| volume.voxel == null || sliceView.isOblique)
				return;
			int i0, j0, k0;
			int i1, j1, k1;
			int w, h, d;
			// Example: X corners at 1.25 and 0.5 cm with 0.1 cm voxels give 12 and 5. After
			// swapping this is 5..12, a width of 8 voxels.
			i0 = (int) (regionX0_cm / volume.voxelWidth_cm);
			j0 = (int) (regionY0_cm / volume.voxelHeight_cm);
			k0 = (int) (regionZ0_cm / volume.voxelDepth_cm);
			i1 = (int) (regionX1_cm / volume.voxelWidth_cm);
			j1 = (int) (regionY1_cm / volume.voxelHeight_cm);
			k1 = (int) (regionZ1_cm / volume.voxelDepth_cm);
			// The normal axis is replaced by its full range, so the cut is a prism through the
			// entire volume.
			switch(sliceView.planeType)
			{
				case PlaneType.XY:
					k0 = 0;
					k1 = volume.depth-1;
					break;
				case PlaneType.YZ:
					i0 = 0;
					i1 = volume.width-1;
					break;
				default:
					j0 = 0;
					j1 = volume.height-1;
					break;
			}
			if(i0 > i1)
			{
				int temp = i0;
				i0 = i1;
				i1 = temp;
			}
			if(j0 > j1)
			{
				int temp = j0;
				j0 = j1;
				j1 = temp;
			}
			if(k0 > k1)
			{
				int temp = k0;
				k0 = k1;
				k1 = temp;
			}
			// The region is refused only if it misses the volume on some axis. Partial overlap is
			// clamped below.
			if(i1 < 0 || j1 < 0 || k1 < 0
				|| i0 >= volume.width || j0 >= volume.height || k0 >= volume.depth)
			{
				MessageBox.Show("The selected region in completely outside the source volume!");
				return;
			}
			if(i0 < 0) i0 = 0;
			if(j0 < 0) j0 = 0;
			if(k0 < 0) k0 = 0;
			if(i0 >= volume.width) i0 = volume.width-1;
			if(j0 >= volume.height) j0 = volume.height-1;
			if(k0 >= volume.depth) k0 = volume.depth-1;
			if(i1 < 0) i1 = 0;
			if(j1 < 0) j1 = 0;
			if(k1 < 0) k1 = 0;
			if(i1 >= volume.width) i1 = volume.width-1;
			if(j1 >= volume.height) j1 = volume.height-1;
			if(k1 >= volume.depth) k1 = volume.depth-1;
			w = i1-i0+1;
			h = j1-j0+1;
			d = k1-k0+1;
			// The sub-box is built in a temporary volume first, so target may be the current
			// volume without reading voxels that have already been overwritten.
			Volume tmp = new Volume();
			tmp.reset(w, h, d);
			for(int x=0; x<w; x++)
			{
				for(int y=0; y<h; y++)
				{
					for(int z=0; z<d; z++)
					{
						tmp.setVoxel(x, y, z, volume.getVoxel(i0+x, j0+y, k0+z));
					}
				}
			}
			// Voxel sizes are set after copyTo, so they match the source volume whatever copyTo
			// leaves there.
			tmp.copyTo(volumeData[target].volume);
			volumeData[target].volume.voxelWidth_cm = volume.voxelWidth_cm;
			volumeData[target].volume.voxelHeight_cm = volume.voxelHeight_cm;
			volumeData[target].volume.voxelDepth_cm = volume.voxelDepth_cm;
		}

		/// <summary>
		/// Runs a fixed sequence: it selects a 128×128 voxel XY region starting at voxel (25, 90),
		/// cuts it into slot 3, saves slot NUM_VOLUMES-1 through a folder dialog, and returns to
		/// slot 0.
		/// </summary>
		void cutAndSave()
		{
			// The corners are computed from voxel indexes and the current voxel sizes, with the
			// last voxel at start+size−1.
			int x = 25;
			int y = 90;
			int x1 = 128;
			int y1 = 128;
			
			regionX0_cm = x*volumeData[currentVolume].volume.voxelWidth_cm;
			regionY0_cm = y*volumeData[currentVolume].volume.voxelHeight_cm;
			regionX1_cm = (x+x1-1)*volumeData[currentVolume].volume.voxelWidth_cm;
			regionY1_cm = (y+y1-1)*volumeData[currentVolume].volume.voxelHeight_cm;
			isValidRegion = true;
			selectedTool = ToolType.SELECT_REGION;
			mainSliceChanged = true;
			setControls();
			paintAll();

			// The region rectangle has already been drawn straight to the screen, so it stays
			// visible during this pause on the UI thread.
			Thread.Sleep(500);

			cutVolume(3);
			currentVolume = 3;
			selectedTool = ToolType.NONE;
			mainSliceChanged = true;
			setControls();
			paintAll();

			// With NUM_VOLUMES 4 this is slot 3, the slot that cutVolume has just filled.
			int volume = Image3D.NUM_VOLUMES-1;
			if(volumeData[volume].volume.voxel == null)
			{
				MessageBox.Show("The selected volume does not contain any voxels.");
			}
			else
			{
				FolderBrowserDialog dlg2 = new FolderBrowserDialog();
				dlg2.SelectedPath = volumeData[volume].directory;
				dlg2.Description = "Select a folder for the image files!";
				if(dlg2.ShowDialog() == DialogResult.OK
					&& volumeData[volume].volume.save(dlg2.SelectedPath))
				{
					volumeData[volume].directory = dlg2.SelectedPath;
				}
			}
			currentVolume = 0;
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		/// <summary>
		/// The cut needs an active region selection, which is cleared after use.
		/// </summary>
		private void miCutRegion_Click(object sender, System.EventArgs e)
		{
			if(!isValidRegion || selectedTool != ToolType.SELECT_REGION)
			{
				MessageBox.Show("You must select the tool 'Select region' and make a selection first!");
				return;
			}
			SelectVolumeDialog dlg = new SelectVolumeDialog();
			dlg.selection = currentVolume;
			dlg.title = "Select the target for the cut volume!";
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				cutVolume(dlg.selection);
				currentVolume = dlg.selection;
				isValidRegion = false;
				setControls();
				mainSliceChanged = true;
				paintAll();
			}
		}

		/// <summary>
		/// Stores the current view in the list under a description. It overwrites an entry with
		/// identical settings after confirmation, or otherwise uses the first unused slot.
		/// </summary>
		private void btnToList_Click(object sender, System.EventArgs e)
		{
			VolumeData vd = volumeData[currentVolume];
			SliceView sliceView = vd.currSliceView;

			StringDialog strDlg = new StringDialog();
			strDlg.title = "Slice view description";
			strDlg.description = "Please enter a short description for the current slice view!";
			strDlg.input = sliceView.description;
			if(strDlg.ShowDialog() == DialogResult.Cancel)
				return;
			sliceView.description = strDlg.input;

			// A single pass finds the last used slot with the same settings and the first unused
			// slot.
			int identicalIndex = -1;
			int emptyIndex = -1;
			for(int i=0; i<MAX_SLICE_VIEWS; i++)
			{
				if(vd.sliceView[i].used)
				{
					if(sliceView.hasSameSettingsAs(vd.sliceView[i]))
						identicalIndex = i;
				}
				else
				{
					if(emptyIndex == -1)
						emptyIndex = i;
				}
			}
			
			// Overwriting the identical entry takes the place of using the empty slot. Answering
			// No aborts without storing.
			if(identicalIndex != -1)
			{
				if(MessageBox.Show(
				"There is one list entry that shows exactly the same view and has the same description.\nPress 'Yes' to overwrite it or 'No' to abort.",
				"Attention",
				MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					emptyIndex = identicalIndex;
				}
				else 
				{
					return;
				}
			}
			if(emptyIndex == -1)
			{
				MessageBox.Show("There is no more available space in the list for this view, because maximal "+MAX_SLICE_VIEWS+ " viwes can be stored in the list.");
				return;
			}
			// A copy is stored, so later edits of the current view do not change the list entry.
			sliceView.copyTo(vd.sliceView[emptyIndex]);
			vd.sliceView[emptyIndex].used = true;
			refillSliceViewList();
		}

		/// <summary>
		/// The flag is flipped instead of reading Checked. They stay in step because setControls
		/// writes the box only under internalUpdate.
		/// </summary>
		private void chkShowSplineNames_CheckedChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			showSplineNames = !showSplineNames;
			setControls();
			paintAll();
		}

		/// <summary>
		/// Marks the entry unused instead of removing it, so btnToList_Click can reuse the slot.
		/// </summary>
		private void btnDeleteListItem_Click(object sender, System.EventArgs e)
		{
			int index = lstSliceViews.SelectedIndex;
			if(index != -1)
			{
				if(MessageBox.Show(
					"Are you sure you want to delete the selected item?",
					"Please confirm!",
					MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					// The list items are the slot objects themselves, so setting used here changes
					// vd.sliceView directly.
					SliceView sliceView = (SliceView) lstSliceViews.Items[index];
					sliceView.used = false;
					refillSliceViewList();
				}
			}
			else
			{
				MessageBox.Show("You have not selected an item in the list!");
			}

		}

		/// <summary>
		/// Writes a "volume" root element with the description and the voxel sizes in invariant
		/// format, followed by one element for each used slice view. An exception during writing is
		/// shown in a message box.
		/// </summary>
		private void miSaveViewData_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.SelectedPath = volumeData[currentVolume].directory;
			dlg.Description = "Select a folder for the view data file!";
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				VolumeData vd = volumeData[currentVolume];
				string fileName = dlg.SelectedPath;
				// A backslash separator is added unless the path already ends with one.
				if(!fileName.EndsWith("\\"))
					fileName += "\\";
				fileName += VIEW_DATA_FILE_NAME;
				try
				{
					System.Xml.XmlTextWriter file = new System.Xml.XmlTextWriter(
						fileName,
						System.Text.Encoding.UTF8);
					file.WriteStartDocument();
					file.WriteStartElement("volume");
					file.WriteAttributeString("desc", vd.description);
					file.WriteAttributeString(
						"voxel-width-cm", vd.volume.voxelWidth_cm.ToString(numberFormat));
					file.WriteAttributeString(
						"voxel-height-cm", vd.volume.voxelHeight_cm.ToString(numberFormat));
					file.WriteAttributeString(
						"voxel-depth-cm", vd.volume.voxelDepth_cm.ToString(numberFormat));

					// Only used slots are written, so loadViewData reads them back into slots 0,
					// 1, 2 and so on, in order.
					for(int i=0; i<MAX_SLICE_VIEWS; i++)
					{
						if(vd.sliceView[i].used)
							vd.sliceView[i].addToXmlFile(file);
					}

					file.WriteEndElement();
					file.WriteEndDocument();
					file.Flush();
					file.Close();
				}
				catch(Exception e2)
				{
					MessageBox.Show("Writing the file "+fileName+" failed!\nError: "+e2, "Error!");
				}
			}
		}

		/// <summary>
		/// Reads the view data file from a folder into slot volumeIndex and returns false with a
		/// message box if the file cannot be read or a voxel size does not parse. It sets the
		/// description and voxel sizes, then replaces all slice views with those in the file.
		/// </summary>
		private bool loadViewData(string directory, int volumeIndex)
		{
			VolumeData vd = volumeData[volumeIndex];
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// With no resolver, no external DTDs or entities are fetched while the document loads.
			doc.XmlResolver = null;
			string fileName = directory;
			if(!fileName.EndsWith("\\"))
				fileName += "\\";
			fileName += VIEW_DATA_FILE_NAME;
			try
			{
				doc.Load(fileName);
			}
			catch
			{
				MessageBox.Show("Error reading the file "+fileName);
				return false;
			}

			// The description is set before parsing the numbers, so a later parse failure leaves
			// the new description and any sizes already parsed.
			System.Xml.XmlElement volume = doc.DocumentElement;
			vd.description = volume.GetAttribute("desc");
			// A missing attribute gives an empty string, which Double.Parse rejects, so the method
			// returns false.
			try
			{
				vd.volume.voxelWidth_cm = Double.Parse(
					volume.GetAttribute("voxel-width-cm"), numberFormat);
				vd.volume.voxelHeight_cm = Double.Parse(
					volume.GetAttribute("voxel-height-cm"), numberFormat);
				vd.volume.voxelDepth_cm = Double.Parse(
					volume.GetAttribute("voxel-depth-cm"), numberFormat);
			}
			catch
			{
				MessageBox.Show("Invalid number format in xml-file!", "Error");
				return false;
			}

			// Every slot is reset first, so views from an earlier file do not remain.
			for(int i=0; i<MAX_SLICE_VIEWS; i++)
			{
				vd.sliceView[i].reset();
			}

			// GetElementsByTagName finds "slice-view" elements at any depth. Only the first
			// MAX_SLICE_VIEWS are read, into consecutive slots.
			System.Xml.XmlNodeList views = volume.GetElementsByTagName("slice-view");
			for(int i=0; i<views.Count && i<MAX_SLICE_VIEWS; i++)
			{
				vd.sliceView[i].readFromXmlFile((System.Xml.XmlElement) views[i]);
			}

			return true;
		}

		/// <summary>
		/// Loads into the current volume, then refreshes the list, the controls and the slice.
		/// </summary>
		private void miLoadViewData_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.SelectedPath = volumeData[currentVolume].directory;
			dlg.Description = "Select the folder from which to load the view data file!";
			if(dlg.ShowDialog() == DialogResult.OK
				&& loadViewData(dlg.SelectedPath, currentVolume))
			{
				refillSliceViewList();
				mainSliceChanged = true;
				setControls();
				paintAll();
			}
		}

		/// <summary>
		/// Replaces the current view with the selected list entry. If the current view has splines,
		/// the user may keep them: they are saved, the entry is copied in, and each saved spline is
		/// moved into an empty slot of the new view.
		/// </summary>
		private void btnToView_Click(object sender, System.EventArgs e)
		{
			VolumeData vd = volumeData[currentVolume];
			if(lstSliceViews.SelectedItem != null)
			{
				int numSplines = 0;
				SliceView sliceView = vd.currSliceView;
				for(int i=0; i<MAX_SPLINES; i++)
				{
					if(sliceView.spline[i].numControlPoints > 0 )
						numSplines ++;
				}
				// The question defaults to No, which discards the current splines.
				if(numSplines > 0)
				{
					if(MessageBox.Show(
					"Do you want to keep the splines in the current view ?",
					"Question",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)  == DialogResult.Yes)
					{
						// The current view is saved first, because copyTo overwrites
						// vd.currSliceView, which is the same object as sliceView.
						SliceView savedSliceView =  new SliceView();

						sliceView.copyTo(savedSliceView);
						((SliceView)(lstSliceViews.SelectedItem)).copyTo(vd.currSliceView);
						for(int i=0; i<MAX_SPLINES; i++)
						{
							if(savedSliceView.spline[i].numControlPoints > 0 )
							{
								int freeIndex = -1;
								// Uses the last empty slot, and each copy fills that slot before
								// the next search. A spline is dropped when no slot is free.
								for(int j=0; j<MAX_SPLINES; j++)
								{
									if(sliceView.spline[j].numControlPoints == 0 )
									{	
										freeIndex = j;
									}
								}
								if(freeIndex != -1)
								{
									savedSliceView.spline[i].copyTo(sliceView.spline[freeIndex]);
								}
							}
						}
					}
					else
					{
						((SliceView)(lstSliceViews.SelectedItem)).copyTo(vd.currSliceView);
					}
				}
				else
				{
					((SliceView)(lstSliceViews.SelectedItem)).copyTo(vd.currSliceView);
				}
				mainSliceChanged = true;
				setControls();
				paintAll();
			}
			else
			{
				MessageBox.Show("You must select an item from the list!");
			}
		}

		/// <summary>
		/// Writes each spline with points to its own text file in the chosen folder, named after
		/// the spline or "curve" plus its index. Each file holds 100 sampled points as "x y" lines.
		/// </summary>
		private void miSaveSplinesTxt_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.SelectedPath = volumeData[currentVolume].directory;
			dlg.Description = "Select a folder for the spline files!";
			if(dlg.ShowDialog() == DialogResult.OK) {
				SliceView sliceView = volumeData[currentVolume].currSliceView;
				string fileName;
				for(int i=0; i<sliceView.spline.Length; i++) {
					if(sliceView.spline[i].numControlPoints > 0) 
					{
						sliceView.spline[i].toLineStrip2D(100);
						fileName = dlg.SelectedPath;
						if(!fileName.EndsWith("\\"))
							fileName += "\\";
						// Name collisions are not checked, so two splines with the same name write
						// to the same file and the later one wins.
						if(sliceView.splineName[i] == "")
						{
							fileName += "curve"+i;
						}
						else
						{
							fileName += sliceView.splineName[i];
						}
						fileName += ".txt";
						try 
						{
							LineStrip2D c = sliceView.spline[i].toLineStrip2D(100);
							System.IO.TextWriter file = new System.IO.StreamWriter(fileName);
							for(int j=0; j<c.numControlPoints; j++)
							{
								Point2D p = c.getControlPoint(j);
								// No format provider is passed, so the decimal separator follows
								// the current culture, unlike the SVG export.
								file.WriteLine(
									string.Format("{0:0.000} {1:0.000}", p.x, p.y));
							}
							file.Close();
						}
						catch
						{
							MessageBox.Show("Error writing the file "+fileName+" !", "Error!");
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes all splines of the current view as SVG polylines inside a single group. A dashed
		/// spline gets a stroke-dasharray. Only failure to create the file returns false with a
		/// message.
		/// </summary>
		private bool saveSplinesAsSVG(string fileName)
		{
			System.Xml.XmlTextWriter file;
			try
			{
				file = new System.Xml.XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			}
			catch
			{
				MessageBox.Show("Saving the splines into the file "+fileName+" failed!", "Error");
				return false;
			}

			file.WriteStartDocument();
			file.WriteStartElement("svg");
			file.WriteAttributeString("width", "100%");
			file.WriteAttributeString("height", "100%");
			file.WriteAttributeString("version", "1.1");
			file.WriteAttributeString("xmlns", "http://www.w3.org/2000/svg");

			SliceView sliceView = volumeData[currentVolume].currSliceView;
			LineStrip2D lineStrip = null;

			// dashed line pattern length
			string dashVector = string.Format(
				numberFormat, "{0:0.000}, {1:0.000}", 4.158, 4.158);

			// Each spline with points becomes a polyline of 100 samples with a black 1.5 wide
			// stroke and no fill.
			file.WriteStartElement("g");
			for(int idx=0; idx<sliceView.spline.Length; idx++)
			{
				if(sliceView.spline[idx].numControlPoints > 0) 
				{
					lineStrip = sliceView.spline[idx].toLineStrip2D(100);
					string points = "";
					for(int i=0; i<lineStrip.numControlPoints; i++)
					{
						Point2D p2 = lineStrip.getControlPoint(i);
						// Coordinates are scaled by 37.8, about 96 px per inch divided by 2.54, so
						// 1 cm in the slice is about 1 cm in SVG user units.
						points += string.Format(
							numberFormat, "{0:0.000} {1:0.000}",
							p2.x*37.8, p2.y*37.8);

						if(i<lineStrip.numControlPoints-1)
							points += ", ";
					}

					file.WriteStartElement("polyline");
					file.WriteAttributeString("stroke", "black");
					file.WriteAttributeString("stroke-width", "1.5");
					file.WriteAttributeString("stroke-linecap", "round");
					file.WriteAttributeString("stroke-linejoin", "round");
					file.WriteAttributeString("fill", "none");
					if(sliceView.isDashedSpline[idx])
					{
						file.WriteAttributeString("stroke-dasharray", dashVector);
					}
					file.WriteAttributeString("points", points);
					file.WriteEndElement();
				}
			}
			// These two calls close the group and then the svg root.
			file.WriteEndElement();
			file.WriteEndElement();

			file.Close();

			return true;
		}

		/// <summary>
		/// The chosen file gets the ".svg" extension added if it has none.
		/// </summary>
		private void miSaveSplinesSvg_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.InitialDirectory = volumeData[currentVolume].directory;
			dlg.FileName = "";
			dlg.Title = "Save splines in SVG-format.";
			dlg.DefaultExt = "svg";
			dlg.AddExtension = true;
			dlg.Filter = "svg-files|*.svg";
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				saveSplinesAsSVG(dlg.FileName);
			}
		}

		/// <summary>
		/// The slice is taken again so that the edge image is computed, or the raw slice comes
		/// back.
		/// </summary>
		private void chkShowEdgePicture_CheckedChanged(object sender, System.EventArgs e)
		{
			if(internalUpdate)
				return;
			showEdgePicture = !showEdgePicture;
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		/// <summary>
		/// Resetting to 0×0×0 leaves the slot empty, and setControls then disables the depth
		/// control.
		/// </summary>
		private void miClearVolume_Click(object sender, System.EventArgs e)
		{
			volumeData[currentVolume].volume.reset(0, 0, 0);
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Ctrl+Left and Ctrl+Right step the slice depth by one. KeyPreview lets the form see the
		/// keys first.
		/// </summary>
		private void Image3D_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.Control) 
			{
				if ((e.KeyCode == System.Windows.Forms.Keys.Left) 
					|| (e.KeyCode == System.Windows.Forms.Keys.Right)) {
					// Handled stops the focused control from also acting on the arrow key.
					e.Handled = true;
					if(e.KeyCode == System.Windows.Forms.Keys.Left) 
					{
						// Changing Value raises scrSliceDepth_ValueChanged, which moves the plane.
						// The bound checks keep Value inside the scrollbar range.
						if(scrSliceDepth.Value > scrSliceDepth.Minimum)
							scrSliceDepth.Value--;
					} else 
					{
						if(scrSliceDepth.Value < scrSliceDepth.Maximum)
							scrSliceDepth.Value++;
					}
				}
			}
		}

		/// <summary>
		/// Opens help.html, relative to the working directory, with the desktop's default program,
		/// and shows a message if that fails.
		/// </summary>
		private void miHelpKeys_Click(object sender, System.EventArgs e)
		{
			string fileName = "help.html";
			try 
			{
				// Mono does not hand a document to the desktop, so it is given to xdg-open there.
				if(Environment.OSVersion.Platform == PlatformID.Unix)
					System.Diagnostics.Process.Start("xdg-open", fileName);
				else
					System.Diagnostics.Process.Start(fileName);
			}
			catch
			{
				MessageBox.Show("The web browser could not be started with the file "
					+fileName+".!", "Error!");
			}
		}

		/// <summary>
		/// Returns the XY slice index whose summed absolute voxel difference to all other slices is
		/// smallest, -1 for an empty volume and 0 for a single slice. Example: pairwise sums
		/// d01=10, d02=30 and d12=20 give totals 40, 30 and 50, so the result is 1. Ties keep the
		/// lower index.
		/// </summary>
		private int getMedianSlice(int volumeIndex)
		{
			Volume volume = volumeData[volumeIndex].volume;
			if(volume.isEmpty())
				return -1;
			if(volume.depth == 1)
				return 0;

			// The matrix is symmetric, so each pair is computed once and stored in both halves.
			// The cost grows with depth squared times width times height.
			long[,] diff = new long[volume.depth,volume.depth];
			for(int i1=0; i1<volume.depth; i1++)
			{
				diff[i1,i1] = 0;
				for(int i2=i1+1; i2<volume.depth; i2++)
				{
					long difference = 0;
					for(int x=0; x<volume.width; x++)
					{
						for(int y=0; y<volume.height; y++)
						{
							difference += Math.Abs(volume.getVoxel(x,y,i1)-volume.getVoxel(x,y,i2));
						}
					}
					diff[i1,i2] = difference;
					diff[i2,i1] = difference;
				}
			}
			// Each row total is one slice's total difference to all others.
			long[] diffSum = new long[volume.depth];
			int minIndex = 0;
			long minSum = 0;
			for(int i=0; i<volume.depth; i++)
			{
				diffSum[i] = 0;
				for(int j=0; j<volume.depth; j++)
				{
					diffSum[i] += diff[i,j];
				}
				if(i==0)
				{
					minIndex = i;
					minSum = diffSum[i];
				}
				else if(diffSum[i] < minSum)
				{
					minIndex = i;
					minSum = diffSum[i];
				}
			}
			return minIndex;
		}

		/// <summary>
		/// Reports the median slice and then shows it as an orthogonal XY view.
		/// </summary>
		private void miMedianSlice_Click(object sender, EventArgs e)
		{
			Volume volume = volumeData[currentVolume].volume;
			if(volume.isEmpty())
			{
				MessageBox.Show("The current volume is empty! So the median picture can not be calculated.");
				return;
			}
			int medianSlice = getMedianSlice(currentVolume);
			if(medianSlice == -1)
			{
				MessageBox.Show("The median picture could not be calculated!", "Error!");
			}
			else
			{
				MessageBox.Show("The median slice has the index "+medianSlice+".", "Finished");
			}

			SliceView sliceView = volumeData[currentVolume].currSliceView;
			sliceView.isOblique = false;
			sliceView.planeType = PlaneType.XY;
			// The depth in cm is the slice index times the voxel depth. Example: slice 7 at 0.5 cm
			// gives 3.5 cm.
			sliceView.orthoPlaneZ_cm = volume.voxelDepth_cm*medianSlice;
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		/// <summary>
		/// Projection settings only change how the slice is taken, so both toggles set
		/// mainSliceChanged.
		/// </summary>
		private void chkProjection_CheckedChanged(object sender, EventArgs e)
		{
			if(internalUpdate)
				return;
			doProjection = !doProjection;
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		private void chkProjectionDirection_CheckedChanged(object sender, EventArgs e)
		{
			if(internalUpdate)
				return;
			projectionDirection = !projectionDirection;
			mainSliceChanged = true;
			setControls();
			paintAll();
		}

		/// <summary>
		/// Maps one picture window onto one slice. The image is the whole slice, the region is the
		/// visible part in cm and in slice pixels, and the window is the picture size. A centred
		/// region can start at negative values. isValid is false when no slice was shown.
		/// </summary>
		public class DisplayTransformation
		{
			public double imageW_cm;
			public double imageH_cm;
			public int imageW_pix;
			public int imageH_pix;
			/// <summary>
			/// regionX/Y are the region's top-left corner in the slice, and regionW/H its size.
			/// </summary>
			public double regionX_cm;
			public double regionY_cm;
			public double regionW_cm;
			public double regionH_cm;
			public double regionX_pix;
			public double regionY_pix;
			public double regionW_pix;
			public double regionH_pix;
			public int windowW_pix;
			public int windowH_pix;
			public bool isValid;
		}

		/// <summary>
		/// The switches in this form send any value other than XY and YZ to their default branch,
		/// which treats it as XZ.
		/// </summary>
		public enum PlaneType
		{
			XY = 0,
			YZ = 1,
			XZ = 2
		}

		/// <summary>
		/// setControls maps each value to a tool radio button, with NONE as its default.
		/// </summary>
		private enum ToolType
		{
			NONE = 0,
			MOVE_OVERLAY = 1,
			SELECT_REGION = 2,
			DISTANCE = 3,
			SPLINE = 4
		}

	}
}
