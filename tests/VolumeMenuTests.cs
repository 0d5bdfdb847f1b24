/*
 * Runs each item of the Volume menu on small volumes, then checks the slots, controls and main
 * slice. The dialogs are answered by actions that Ui.Answer queues before the menu click. Several
 * tests first trigger the message shown when a precondition is missing. Expected voxels are found
 * by tracing coordinates through the transform under test.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Image3D_2;
using Xunit;

namespace Image3D.Tests
{
	public class VolumeMenuTests : UiTest
	{
		[Fact]
		public void SelectCurrentVolumeSwitchesSlotAndKeepsEditedDescriptions()
		{
			Ui.Answer(f =>
			{
				// Description 3 is edited before slot 2 is chosen, so the list must keep text
				// typed for a slot other than the selected one.
				Ui.Get<TextBox[]>(f, "txtDescription")[3].Text = "Lower jaw";
				Ui.Slot(2)(f);
			});
			Menu("Volume", "Select current volume");
			Assert.Equal(2, Ui.Get<int>(main, "currentVolume"));
			Assert.Equal(2, BasisList.SelectedIndex);
			// Basis list entries read "#index: description".
			Assert.Equal("#3: Lower jaw", BasisList.Items[3]);
		}

		[Fact]
		public void CopyVolumeCopiesSourceIntoTarget()
		{
			Volume source = Sample(6, 5, 4);
			// A voxel depth other than the default shows that the copy carries the voxel sizes as
			// well as the voxels.
			source.voxelDepth_cm = 0.5;
			Show(source, 0);
			Ui.Answer(f =>
			{
				Ui.Control<ComboBox>(f, "lstTarget").SelectedIndex = 2;
				Ui.Press("btnOK")(f);
			});
			Menu("Volume", "Copy volume");
			Volume copy = main.volumeData[2].volume;
			Assert.Equal(new[] { 6, 5, 4 }, Size(copy));
			Assert.Equal(source.voxel, copy.voxel);
			Assert.Equal(0.5, copy.voxelDepth_cm);
		}

		[Fact]
		public void ClearVolumeEmptiesTheCurrentSlot()
		{
			Show(Sample(6, 5, 4), 0);
			Menu("Volume", "Clear volume");
			Assert.True(main.volumeData[0].volume.isEmpty());
			Assert.False(SliceBar.Enabled);
			Assert.Equal(0, MainSlice.width);
		}

		[Fact]
		public void FlipVolumeMirrorsAlongTheChosenAxis()
		{
			Volume before = Sample(6, 5, 4);
			Show(before, 0);
			Ui.Answer(f =>
			{
				Ui.Control<RadioButton>(f, "rbtnFlipY").Checked = true;
				Ui.Press("btnOK")(f);
			});
			Menu("Volume", "Flip volume");
			Volume flipped = main.volumeData[0].volume;
			// Flipping Y on a height of 5 sends y to 4 - y: (1, 4, 2) lands at (1, 0, 2), and (5,
			// 1, 3) lands at (5, 3, 3).
			Assert.Equal(before.getVoxel(1, 4, 2), flipped.getVoxel(1, 0, 2));
			Assert.Equal(before.getVoxel(5, 1, 3), flipped.getVoxel(5, 3, 3));
		}

		[Fact]
		public void RotateVolumeTurnsTheSourceAQuarterIntoTheTarget()
		{
			Volume source = Sample(6, 4, 3);
			Show(source, 0);
			Ui.Answer(f =>
			{
				Ui.Control<ComboBox>(f, "lstTarget").SelectedIndex = 1;
				Ui.Control<RadioButton>(f, "rbtnZ").Checked = true;
				Ui.Control<NumericUpDown>(f, "txtAngle").Value = 90;
				Ui.Press("btnOK")(f);
			});
			Menu("Volume", "Rotate volume");
			Volume turned = main.volumeData[1].volume;
			// A quarter turn about Z swaps width and height, so 6×4 becomes 4×6. Voxel (x, y, z)
			// moves to (3 - y, x, z); for example, (0, 0, z) goes to (3, 0, z).
			Assert.Equal(new[] { 4, 6, 3 }, Size(turned));
			for (int x = 0; x < 6; x++)
				for (int y = 0; y < 4; y++)
					for (int z = 0; z < 3; z++)
						Assert.Equal(source.getVoxel(x, y, z), turned.getVoxel(3 - y, x, z));
		}

		[Fact]
		public void MergeWritesTheOverlayOverTheBasisIntoTheChosenSlot()
		{
			var texts = new List<string>();
			Ui.Answer(Ui.Message(texts));
			Menu("Volume", "Merge basis and overlay volume");
			// With no overlay selected, the merge stops with this message and asks for no target
			// slot.
			Assert.Equal(new[] { "You have not selected an overlay volume." }, texts);

			Show(Filled(4, 4, 2, 10), 0);
			Filled(2, 2, 2, 200).copyTo(main.volumeData[1].volume);
			OverlayList.SelectedIndex = 2;
			Ui.Answer(Ui.Slot(2));
			Menu("Volume", "Merge basis and overlay volume");
			Volume merged = main.volumeData[2].volume;
			Assert.Equal(new[] { 4, 4, 2 }, Size(merged));
			// The 2×2×2 overlay covers only the low corner of the 4×4×2 basis. So (1, 1, 1) takes
			// the overlay's 200, while (3, 3, 1) keeps the basis's 10.
			Assert.Equal(200, merged.getVoxel(1, 1, 1));
			Assert.Equal(10, merged.getVoxel(3, 3, 1));
			// After the merge, the target slot becomes the current volume.
			Assert.Equal(2, Ui.Get<int>(main, "currentVolume"));
		}

		[Fact]
		public void CutRegionCopiesTheDraggedBoxIntoTheChosenSlot()
		{
			var texts = new List<string>();
			Ui.Answer(Ui.Message(texts));
			Menu("Volume", "Cut region");
			Assert.Equal(new[] { "You must select the tool 'Select region' and make a selection first!" }, texts);

			Volume source = Sample(40, 30, 3);
			Show(source, 0);
			Tool("rbtnSelectRegion");
			// The corners are given in cm and turned into window pixels. By the expected result,
			// the box spans voxels x 10 to 20 and y 5 to 15 inclusive, 11 each way, at the full
			// depth of 3.
			Ui.Drag(PicMain, Window(1.05, 0.55), Window(2.05, 1.55));
			Ui.Answer(Ui.Slot(3));
			Menu("Volume", "Cut region");
			Volume cut = main.volumeData[3].volume;
			Assert.Equal(new[] { 11, 11, 3 }, Size(cut));
			Assert.Equal(source.getVoxel(10, 5, 2), cut.getVoxel(0, 0, 2));
			Assert.Equal(source.getVoxel(20, 15, 0), cut.getVoxel(10, 10, 0));
		}

		[Fact]
		public void HistogramEqualizationOfALargeVolumeMapsItsHalvesTo128And255()
		{
			var volume = new Volume();
			// The voxel count, 256 × 256 × 160 = 10,485,760, times 255 does not fit in an int. The
			// lower half is level 10 and the upper half level 20. The half at 10 is expected to
			// map to 128 and the top level to 255.
			volume.reset(256, 256, 160);
			for (int i = 0; i < volume.voxel.Length; i++)
				volume.voxel[i] = (byte) (i < volume.voxel.Length / 2 ? 10 : 20);
			Show(volume, 0);
			Menu("Volume", "Histogram equalization");
			byte[] voxel = main.volumeData[0].volume.voxel;
			Assert.Equal(128, voxel[0]);
			Assert.Equal(255, voxel[voxel.Length - 1]);
		}

		[Fact]
		public void MedianSliceIsReportedAndShown()
		{
			var volume = new Volume();
			volume.reset(4, 4, 5);
			// Layer z is filled with levels[z], so the middle of the five layers, index 2, holds
			// 20.
			byte[] levels = { 0, 10, 20, 30, 100 };
			for (int z = 0; z < 5; z++)
				for (int i = 0; i < 16; i++)
					volume.setVoxel(i % 4, i / 4, z, levels[z]);
			Show(volume, 0);
			var texts = new List<string>();
			Ui.Answer(Ui.Message(texts));
			Menu("Volume", "Get median slice");
			Assert.Equal(new[] { "The median slice has the index 2." }, texts);
			// The menu also moves the slice bar to that index, so the main slice shows layer 2's
			// level of 20.
			Assert.Equal(2, SliceBar.Value);
			Assert.Equal(20, MainSlice.getPixel(0, 0));
		}

		[Fact]
		public void SettingsSetVoxelSizesInMmAndTheDescription()
		{
			Show(Sample(6, 5, 4), 0);
			Volume volume = main.volumeData[0].volume;
			volume.voxelDepth_cm = 0.5;
			decimal shown = 0;
			Ui.Answer(f =>
			{
				// The dialog shows the depth in mm: 0.5 cm appears as 5.
				shown = Ui.Control<NumericUpDown>(f, "txtVoxelDepth").Value;
				// Entering 1 mm is stored as 0.1 cm.
				Ui.Control<NumericUpDown>(f, "txtVoxelDepth").Value = 1;
				Ui.Control<TextBox>(f, "txtDescription").Text = "Head";
				Ui.Press("btnOK")(f);
			});
			Menu("Volume", "Settings");
			Assert.Equal(5m, shown);
			Assert.Equal(0.1, volume.voxelDepth_cm, 9);
			Assert.Equal("#0: Head", BasisList.Items[0]);
			// In the YZ plane the slice's columns run along z, so its pixel width is the voxel
			// depth; this checks that the new depth reaches the view.
			Ui.Control<RadioButton>(main, "rbtnPlaneYZ").Checked = true;
			Assert.Equal(0.1, MainSlice.pixelWidth_cm, 9);

			Ui.Answer(f =>
			{
				Ui.Control<NumericUpDown>(f, "txtVoxelDepth").Value = 3;
				// Cancel throws away the 3 mm entered, so the depth stays 0.1 cm.
				Ui.Press("btnCancel")(f);
			});
			Menu("Volume", "Settings");
			Assert.Equal(0.1, volume.voxelDepth_cm, 9);
		}
	}
}
