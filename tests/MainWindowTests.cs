/*
 * Checks the main window's controls against the pixels of the computed slice and against the view
 * settings they change. The controls cover slice plane and position, threshold, zoom and
 * scrolling, position readouts, oblique slices, projection, overlay and edge picture. They also
 * cover distance measuring, splines and their context menu, the list of stored views, and the test
 * button. Each test builds a small volume with Sample or Filled, shows it in slot 0, and compares
 * voxels, slice pixels or screen colours at positions given in cm. The voxels are 0.1 cm wide, so
 * pixel numbers are the cm values times ten: 3.0 cm is pixel 30.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Image3D_2;
using Xunit;

namespace Image3D.Tests
{
	public class MainWindowTests : UiTest
	{
		const int ControlKey = 0xffe3, LeftKey = 0xff51;

		[Fact]
		public void PlaneSliceBarAndCtrlArrowsChooseTheSlice()
		{
			Volume volume = Sample(6, 5, 4);
			Show(volume, 0);
			Ui.Control<RadioButton>(main, "rbtnPlaneYZ").Checked = true;
			// On the YZ plane the slice is as wide as the volume's depth (4) and as high as its
			// height (5).
			Assert.Equal(new[] { 4, 5 }, new[] { MainSlice.width, MainSlice.height });
			SliceBar.Value = 3;
			// Slice 3 at 0.1 cm per voxel puts the plane at x = 0.3 cm.
			Assert.Equal(0.3, View.orthoPlaneX_cm, 9);
			// Pixel (1, 2) of the YZ slice at x = 3 is voxel (3, 2, 1): the pixel's column is z
			// and its row is y.
			Assert.Equal(volume.getVoxel(3, 2, 1), MainSlice.getPixel(1, 2));

			Ui.MoveTo(PicMain, new Point(10, 10));
			// Ctrl goes down before Left and comes up after it, so the arrow press is seen with
			// Ctrl held and the slice moves from 3 to 2.
			Ui.Key(ControlKey, true);
			Ui.Key(LeftKey, true);
			Ui.Key(LeftKey, false);
			Ui.Key(ControlKey, false);
			Assert.Equal(2, SliceBar.Value);
			Assert.Equal(volume.getVoxel(2, 2, 1), MainSlice.getPixel(1, 2));
		}

		[Fact]
		public void ThresholdZoomScrollAndPositionReadouts()
		{
			Show(Sample(40, 30, 2), 0);
			Ui.Control<HScrollBar>(main, "scrBasisThreshold").Value = 50;
			Assert.Equal(0, MainSlice.getPixel(0, 0));
			Assert.Equal(61, MainSlice.getPixel(30, 10));

			Ui.Control<VScrollBar>(main, "scrMainZoom").Value = 20;
			Ui.Control<HScrollBar>(main, "scrMainHorz").Value = 100;
			var trans = Ui.Get<Image3D_2.Image3D.DisplayTransformation>(main, "mainPictureTrans");
			// At zoom 20 the shown region is 2 cm wide, and scroll value 100 puts its left edge at
			// 2 cm.
			Assert.Equal(2.0, trans.regionW_cm, 9);
			Assert.Equal(2.0, trans.regionX_cm, 9);

			Ui.MoveTo(PicMain, Window(3.0, 1.0));
			// The mouse at 3.0, 1.0 cm lies on pixel (30, 10) of slice z = 0.
			Assert.Equal("2D: (30,10)_pix = (3.00, 1.00)_cm", Ui.Control<Label>(main, "labPosition2D").Text);
			Assert.Equal("3D: (30,10, 0)_pix = (3.00, 1.00, 0.00)_cm", Ui.Control<Label>(main, "labPosition3D").Text);
		}

		[Fact]
		public void ObliqueSliceTurnsAboutThePivotClickedInTheSidePicture()
		{
			Show(Sample(40, 30, 4), 0);
			CheckBox oblique = Ui.Control<CheckBox>(main, "chkObliqueSlice");
			// Clicking the box exercises its click handling rather than only setting Checked.
			Ui.ClickAt(oblique, new Point(8, oblique.Height / 2));
			Assert.True(View.isOblique);
			Ui.Control<VScrollBar>(main, "scrObliqueAngle").Value = 450;
			// The angle bar counts tenths of a degree: 450 gives 45 degrees.
			Assert.Equal(45, View.obliqueAngleZ_deg, 9);

			Ui.ClickAt(Ui.Control<PictureBox>(main, "picSide"), Window(2.0, 1.5, "sidePictureTrans"));
			// Compared to one decimal only, because the click lands on a whole screen pixel.
			Assert.Equal(2.0, View.obliquePlaneX_cm, 1);
			Assert.Equal(1.5, View.obliquePlaneY_cm, 1);
			// The slice runs along the 45 degree line through the pivot, 3 * sqrt(2) cm long.
			Assert.Equal(4, MainSlice.width);
			// 3 * sqrt(2) cm is about 4.24 cm, or about 42 pixels of 0.1 cm; the range allows one
			// pixel either way.
			Assert.InRange(MainSlice.height, 41, 43);
		}

		[Fact]
		public void ProjectionShowsWhatLiesBehindThePlaneInTheChosenDirection()
		{
			Volume volume = Filled(4, 4, 5, 0);
			volume.setVoxel(1, 2, 3, 200);
			Show(volume, 0);
			Ui.Control<HScrollBar>(main, "scrBasisThreshold").Value = 1;
			Ui.Control<CheckBox>(main, "chkProjection").Checked = true;
			// With threshold 1, the single voxel of 200 at depth 3 reaches pixel (1, 2) in the
			// default direction, while empty columns such as (0, 0) stay 0.
			Assert.Equal(127, MainSlice.getPixel(1, 2));
			Assert.Equal(0, MainSlice.getPixel(0, 0));
			Ui.Control<CheckBox>(main, "chkProjectionDirection").Checked = false;
			// Reversing the direction leaves that voxel out, so the pixel becomes 0.
			Assert.Equal(0, MainSlice.getPixel(1, 2));
		}

		[Fact]
		public void OverlayIsDrawnOverTheBasisAndMovedByDragging()
		{
			Show(Filled(40, 30, 2, 10), 0);
			Filled(10, 10, 2, 200).copyTo(main.volumeData[1].volume);
			OverlayList.SelectedIndex = 2;
			// Before the move, the 1 by 1 cm overlay of 200 covers 0.5, 0.5, while 1.8, 1.3 shows
			// the basis value 10.
			Assert.Equal(200, MainPixel(Window(0.5, 0.5)).R);
			Assert.Equal(10, MainPixel(Window(1.8, 1.3)).R);

			Tool("rbtnMoveOverlay");
			Ui.Drag(PicMain, Window(0.5, 0.5), Window(1.5, 1.0));
			// Dragging by (1.0, 0.5) cm puts the overlay at 1.0, 0.5, so it now spans 1.0 to 2.0
			// by 0.5 to 1.5 and covers 1.8, 1.3.
			Assert.Equal(1.0, Ui.Get<double>(main, "overlayX_cm"), 2);
			Assert.Equal(0.5, Ui.Get<double>(main, "overlayY_cm"), 2);
			Assert.Equal(200, MainPixel(Window(1.8, 1.3)).R);

			Ui.Control<HScrollBar>(main, "scrOverlayThreshold").Value = 250;
			Assert.Equal(250, main.volumeData[1].transparencyThreshold);
			// The overlay's voxels of 200 lie below the threshold of 250 and are no longer drawn,
			// so the basis shows again.
			Assert.Equal(10, MainPixel(Window(1.8, 1.3)).R);
		}

		[Fact]
		public void EdgePictureShowsTheEdgesOfTheSlice()
		{
			Volume volume = Filled(20, 20, 1, 0);
			// Columns from x = 10 on are 200 and the left half stays 0, giving one vertical edge.
			for (int x = 10; x < 20; x++)
				for (int y = 0; y < 20; y++)
					volume.setVoxel(x, y, 0, 200);
			Show(volume, 0);
			Ui.Control<CheckBox>(main, "chkShowEdgePicture").Checked = true;
			Assert.Equal(0, MainSlice.getPixel(3, 10));
			// The edge is marked at x = 9, the last dark column, while pixels away from it on
			// either side stay 0.
			Assert.Equal(255, MainSlice.getPixel(9, 10));
			Assert.Equal(0, MainSlice.getPixel(14, 10));
		}

		/// <summary>
		/// Searches a 5 by 5 pixel square around p for pure yellow, so a line drawn a pixel or two
		/// off still counts.
		/// </summary>
		bool YellowNear(Point p)
		{
			for (int dx = -2; dx <= 2; dx++)
				for (int dy = -2; dy <= 2; dy++)
				{
					Color c = MainPixel(new Point(p.X + dx, p.Y + dy));
					if (c.R == 255 && c.G == 255 && c.B == 0)
						return true;
				}
			return false;
		}

		[Fact]
		public void MeasureDistanceShowsTheLineAndItsLengthWhileTheToolIsSelected()
		{
			Show(Filled(60, 60, 1, 0), 0);
			Tool("rbtnMeasureDistance");
			// From (1, 1) to (4, 5) cm the sides are 3 and 4, so the length is 5. The midpoint
			// 2.5, 3.0 lies on the line.
			Ui.Drag(PicMain, Window(1.0, 1.0), Window(4.0, 5.0));
			double dx = Ui.Get<double>(main, "distanceX1_cm") - Ui.Get<double>(main, "distanceX0_cm");
			double dy = Ui.Get<double>(main, "distanceY1_cm") - Ui.Get<double>(main, "distanceY0_cm");
			Assert.Equal(5.0, Math.Sqrt(dx * dx + dy * dy), 1);
			Assert.True(YellowNear(Window(2.5, 3.0)));

			Tool("rbtnNoTool");
			// The line is drawn only while the measuring tool is selected.
			Assert.False(YellowNear(Window(2.5, 3.0)));
		}

		[Fact]
		public void SplinesAreAddedFromTheMenuAndDraggedByPointOrWhole()
		{
			Show(Filled(60, 60, 1, 0), 0);
			Tool("rbtnSpline");
			// Menu item 3 at 2, 2 cm adds a spline in slot 31 with the points (2, 2) and (3, 2).
			Ui.ChooseFromMenu(PicMain, Window(2.0, 2.0), Ui.Get<ContextMenu>(main, "splineContextMenu"), 3);
			Spline2D spline = View.spline[31];
			Assert.Equal(new[] { 2.0, 2.0, 3.0, 2.0 }, Points(spline).Select(v => Math.Round(v, 1)));

			// A drag that starts on a control point moves only that point: (3, 2) goes to (3, 3).
			Ui.Drag(PicMain, Window(3.0, 2.0), Window(3.0, 3.0));
			Assert.Equal(new[] { 2.0, 2.0, 3.0, 3.0 }, Points(spline).Select(v => Math.Round(v, 1)));

			Ui.Key(Ui.ShiftKey, true);
			// With Shift held, a drag from 2.5, 2.5, the middle of the segment, moves the whole
			// spline 1 cm in x.
			Ui.Drag(PicMain, Window(2.5, 2.5), Window(3.5, 2.5));
			Ui.Key(Ui.ShiftKey, false);
			Assert.Equal(new[] { 3.0, 2.0, 4.0, 3.0 }, Points(spline).Select(v => Math.Round(v, 1)));
		}

		[Fact]
		public void SplineMenuNamesDashesEditsAndDeletesSplines()
		{
			Show(Filled(60, 60, 1, 0), 0);
			View.spline[0].addControlPoint(new Point2D(1, 1));
			View.spline[0].addControlPoint(new Point2D(3, 1));
			Tool("rbtnSpline");
			var menu = Ui.Get<ContextMenu>(main, "splineContextMenu");
			// Every menu choice is made at 2, 1 cm, the middle of the spline from (1, 1) to (3,
			// 1).
			Action<int> choose = item => Ui.ChooseFromMenu(PicMain, Window(2.0, 1.0), menu, item);

			Ui.Answer(Ui.Type("Jaw"));
			// Item 5 names the spline with the typed text; item 6 below makes it dashed.
			choose(5);
			Assert.Equal("Jaw", View.splineName[0]);
			Ui.Control<CheckBox>(main, "chkShowSplineNames").Checked = true;
			Assert.True(Ui.Get<bool>(main, "showSplineNames"));

			choose(6);
			Assert.True(View.isDashedSpline[0]);

			// Item 1 adds a point at the clicked spot between the two ends, and item 2 takes the
			// count back to two.
			choose(1);
			Assert.Equal(new[] { 1.0, 1.0, 2.0, 1.0, 3.0, 1.0 }, Points(View.spline[0]).Select(v => Math.Round(v, 1)));
			choose(2);
			Assert.Equal(2, View.spline[0].numControlPoints);

			Ui.Answer(Ui.Close(DialogResult.Yes));
			// Item 4 empties the spline once the confirmation is answered Yes.
			choose(4);
			Assert.Equal(0, View.spline[0].numControlPoints);
		}

		[Fact]
		public void StoredViewsGoIntoTheListBackIntoTheViewAndOut()
		{
			Show(Sample(6, 5, 4), 0);
			ListBox list = Ui.Control<ListBox>(main, "lstSliceViews");
			SliceBar.Value = 2;
			// Cancelling the name prompt stores nothing.
			Ui.Answer(Ui.Press("btnCancel"));
			Ui.Control<Button>(main, "btnToList").PerformClick();
			Assert.Empty(list.Items);
			Ui.Answer(Ui.Type("front"));
			Ui.Control<Button>(main, "btnToList").PerformClick();
			// Slice 2 on the XY plane lies at z = 0.20 cm, which the list entry shows before the
			// name.
			Assert.Equal("orthoXY(0.20): front", list.Items[0].ToString());

			SliceBar.Value = 0;
			list.SelectedIndex = 0;
			Ui.Control<Button>(main, "btnToView").PerformClick();
			// Taking the entry back into the view moves the slice bar from 0 back to 2.
			Assert.Equal(2, SliceBar.Value);

			Ui.Answer(Ui.Close(DialogResult.Yes));
			Ui.Control<Button>(main, "btnDeleteListItem").PerformClick();
			Assert.Empty(list.Items);
		}

		[Fact]
		public void StoredViewsOnAnotherPlaneOrTiltAreNotTheSameView()
		{
			var yz = new SliceView { planeType = Image3D_2.Image3D.PlaneType.YZ, description = "view B" };
			var xz = new SliceView { planeType = Image3D_2.Image3D.PlaneType.XZ, description = "view B" };
			var obliqueYZ = new SliceView { planeType = Image3D_2.Image3D.PlaneType.YZ, isOblique = true, description = "view B" };
			// The same description on a different plane, or with only a different tilt, still
			// counts as a different view.
			Assert.False(xz.hasSameSettingsAs(yz));
			Assert.False(obliqueYZ.hasSameSettingsAs(yz));
		}

		[Fact]
		public void MainScrollBarsDraggedToTheirEndsShowTheLastVoxelAndStepPast29()
		{
			Show(Sample(40, 40, 1), 0);
			Ui.Control<VScrollBar>(main, "scrMainZoom").Value = 20;
			HScrollBar horz = Ui.Control<HScrollBar>(main, "scrMainHorz");
			VScrollBar vert = Ui.Control<VScrollBar>(main, "scrMainVert");
			// Each drag ends 40 pixels beyond the bar, so the scroll bar is pushed as far as it
			// goes.
			Ui.Drag(horz, new Point(21, horz.Height / 2), new Point(horz.Width + 40, horz.Height / 2));
			Ui.Drag(vert, new Point(vert.Width / 2, 21), new Point(vert.Width / 2, vert.Height + 40));
			// 3.95 cm is the middle of the last voxel, 39, of a 40-voxel row, and it must be on
			// screen at the scrolled-to end.
			Assert.Equal(157, MainPixel(Window(3.95, 3.95)).R);

			// 0.29 * 100 is a little less than 29.
			horz.Value = 28;
			// A click near the right end of the bar must take the value from 28 to 29.
			Ui.ClickAt(horz, new Point(horz.Width - 8, horz.Height / 2));
			Assert.Equal(29, horz.Value);
		}

		[Fact]
		public void TestButtonCutsTheFixedRegionIntoSlot3AndSavesIt()
		{
			Volume source = Sample(160, 230, 2);
			Show(source, 0);
			main.volumeData[3].directory = dir;
			Ui.Answer(Ui.Close(DialogResult.OK));
			Ui.Control<Button>(main, "btnTest").PerformClick();
			Volume cut = main.volumeData[3].volume;
			// A fixed 128 by 128 region is cut out, and both slices are kept.
			Assert.Equal(new[] { 128, 128, 2 }, Size(cut));
			// Voxel (0, 0) of the cut equals source voxel (25, 90), so the region starts there.
			Assert.Equal(source.getVoxel(25, 90, 1), cut.getVoxel(0, 0, 1));
			// The cut is also saved with one bmp per slice; ima001.bmp is the second slice.
			Assert.True(File.Exists(Path.Combine(dir, "ima001.bmp")));
		}
	}
}
