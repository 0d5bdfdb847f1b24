/*
 * Drives the File menu of the main window end to end. It covers saving a volume and its view data
 * to a folder and loading them into another slot, and the messages for a folder without bmp files
 * and for a folder removed before saving. It also covers storing and restoring slice views with
 * their splines, and Exit. One test reads a slice-view XML element directly to check how spline
 * point lists are parsed. Every test works in the folder dir on the main window main.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Image3D_2;
using Xunit;

namespace Image3D.Tests
{
	public class FileMenuTests : UiTest
	{
		[Fact]
		public void SavedVolumeLoadsBackWithItsVoxelsInSliceOrderAndItsViewData()
		{
			Volume saved = Sample(7, 5, 12);
			Show(saved, 0);
			main.volumeData[0].directory = dir;
			main.volumeData[0].description = "Head";
			main.volumeData[0].volume.voxelDepth_cm = 0.25;
			Ui.Answer(Ui.Slot(0), Ui.Close(DialogResult.OK));
			Menu("File", "Save volume");
			Ui.Answer(Ui.Close(DialogResult.OK));
			Menu("File", "Save view data");
			// One bmp per slice, numbered ima000 to ima011 for 12 slices. Ordinal sorting matches
			// the three-digit zero padding.
			Assert.Equal(Enumerable.Range(0, 12).Select(i => string.Format("ima{0:000}.bmp", i)),
				Directory.GetFiles(dir, "*.bmp").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));

			main.volumeData[2].directory = dir;
			Ui.Answer(Ui.Slot(2), Ui.Close(DialogResult.OK));
			Menu("File", "Load volume");

			// Slot 2 was empty before the load. Its size, voxels, slice file names, description
			// and voxel depth must all match what slot 0 held when saved.
			VolumeData loaded = main.volumeData[2];
			Assert.Equal(new[] { 7, 5, 12 }, Size(loaded.volume));
			Assert.Equal(saved.voxel, loaded.volume.voxel);
			Assert.Equal("ima011.bmp", loaded.volume.fileName[11]);
			Assert.Equal("Head", loaded.description);
			Assert.Equal(0.25, loaded.volume.voxelDepth_cm);
		}

		[Fact]
		public void LoadFromAFolderWithoutBmpFilesAndSaveIntoARemovedFolderSayWhyAbovePleaseWait()
		{
			var texts = new List<string>();
			main.volumeData[1].directory = dir;
			Ui.Answer(Ui.Slot(1), Ui.Close(DialogResult.OK), AbovePleaseWait(texts));
			Menu("File", "Load volume");
			Assert.True(main.volumeData[1].volume.isEmpty());

			Show(Sample(3, 3, 2), 0);
			// A fresh subfolder, which the handler below deletes after the folder has been chosen,
			// so the save meets a folder that no longer exists.
			string removed = main.volumeData[0].directory = Directory.CreateDirectory(Path.Combine(dir, "a")).FullName;
			Ui.Answer(Ui.Slot(0), form => { Directory.Delete(removed); Ui.Close(DialogResult.OK)(form); },
				AbovePleaseWait(texts));
			Menu("File", "Save volume");
			// Both texts come from message boxes that opened above the progress window, in the
			// order of the two menu actions.
			Assert.Equal(new[] { "There are no bmp-files in this folder!",
				"The directory '" + removed + "' does not exist." }, texts);
			Assert.False(Directory.Exists(removed));
		}

		/// <summary>
		/// Answers a MessageBox as Ui.Message does, if it opened after the "Please wait..." window,
		/// and so lies above it.
		/// </summary>
		static Action<Form> AbovePleaseWait(List<string> texts)
		{
			return form =>
			{
				// Application.OpenForms lists forms in the order they opened, so the forms before
				// this one opened earlier. A ProgressDialog among them means the box appeared
				// while the work was running; any other form is closed with OK.
				if (Application.OpenForms.Cast<Form>().TakeWhile(f => f != form).Any(f => f is ProgressDialog))
					Ui.Message(texts)(form);
				else
					form.DialogResult = DialogResult.OK;
			};
		}

		[Fact]
		public void SavedViewDataLoadsBackWithStoredViewsAndSplines()
		{
			Show(Sample(40, 30, 5), 0);
			VolumeData vd = main.volumeData[0];
			vd.directory = dir;
			View.spline[0].addControlPoint(new Point2D(1.234, 2.346));
			View.spline[0].addControlPoint(new Point2D(3, 4));
			View.spline[1].addControlPoint(new Point2D(0.5, 0.5));
			View.spline[1].addControlPoint(new Point2D(1.5, 2.5));
			View.spline[1].addControlPoint(new Point2D(2.5, 1.5));
			View.splineName[0] = "Jaw";
			View.splineName[1] = "Skull";
			View.isDashedSpline[1] = true;
			Ui.Answer(Ui.Type("front"));
			Ui.Control<Button>(main, "btnToList").PerformClick();
			Ui.Answer(Ui.Close(DialogResult.OK));
			Menu("File", "Save view data");

			// Changed after saving, so the load must bring back 0.1.
			vd.volume.voxelWidth_cm = 0.3;
			vd.sliceView[0].reset();
			Ui.Answer(Ui.Close(DialogResult.OK));
			Menu("File", "Load view data");

			SliceView stored = vd.sliceView[0];
			Assert.Equal(0.1, vd.volume.voxelWidth_cm);
			Assert.True(stored.used);
			Assert.Equal("front", stored.description);
			Assert.Equal(new[] { "Jaw", "Skull" }, stored.splineName.Take(2));
			Assert.Equal(new[] { false, true }, stored.isDashedSpline.Take(2));
			// Points come back rounded to two decimals: 1.234 becomes 1.23 and 2.346 becomes 2.35.
			Assert.Equal(new[] { 1.23, 2.35, 3, 4 }, Points(stored.spline[0]));
			Assert.Equal(new[] { 0.5, 0.5, 1.5, 2.5, 2.5, 1.5 }, Points(stored.spline[1]));
			// The restored view is listed once and not added a second time.
			Assert.Single(Ui.Control<ListBox>(main, "lstSliceViews").Items);
		}

		[Fact]
		public void SplinePointsAreReadUntilThePairIsIncomplete()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<slice-view plane='sagittal' oblique='false' ortho-plane-z-cm='0.5'>"
				+ "<spline name='a' dashed='False'>1 2 3 4 5</spline>"
				+ "<spline name='b' dashed='True'>1 2 x 4</spline></slice-view>");
			var view = new SliceView();
			view.readFromXmlFile(doc.DocumentElement);
			// The fifth number has no partner and is dropped.
			Assert.Equal(new double[] { 1, 2, 3, 4 }, Points(view.spline[0]));
			// In.ReadDouble fails on x and sets In.Done to false, so reading stops after the first
			// pair and the 4 is never reached.
			Assert.Equal(new double[] { 1, 2 }, Points(view.spline[1]));
		}

		[Fact]
		public void ExitClosesTheMainWindow()
		{
			Menu("File", "Exit");
			// Exit must leave the main window hidden.
			Assert.False(main.Visible);
		}
	}
}
