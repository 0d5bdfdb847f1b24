/*
 * Tests Volume directly, without the window. Its Sample numbers the voxels 1, 2, 3 in array order,
 * so every voxel differs. The rotation tests cover the size swaps, the coordinate maps for -90°,
 * 90°, 180° and 0°, the larger bounds at 45°, turning a volume into itself, and an empty source.
 * The last test checks which layer the slices and projections show at positions near the far end
 * of each axis.
 */
using Image3D_2;
using Xunit;

namespace Image3D.Tests
{
	public class VolumeTests
	{
		static Volume Sample(int w, int h, int d)
		{
			var v = new Volume();
			v.reset(w, h, d);
			for (int i = 0; i < v.voxel.Length; i++)
				v.voxel[i] = (byte) (1 + i);
			return v;
		}

		[Fact]
		public void RotateZTurnsBackForNegativeAnglesAndKeepsTheVoxelsAtZero()
		{
			Volume source = Sample(6, 4, 3);
			var turned = new Volume();
			source.rotateZ(-90, turned);
			Assert.Equal(new[] { 4, 6, 3 }, new[] { turned.width, turned.height, turned.depth });
			for (int x = 0; x < 6; x++)
				for (int y = 0; y < 4; y++)
					Assert.Equal(source.getVoxel(x, y, 2), turned.getVoxel(y, 5 - x, 2));

			source.rotateZ(0, turned);
			Assert.Equal(source.voxel, turned.voxel);
		}

		[Fact]
		public void RotateXByNinetyShowsTheXYViewInTheXZView()
		{
			Volume source = Sample(3, 4, 2);
			var turned = new Volume();
			source.rotateX(90, turned);
			// Turning about X by 90° swaps height and depth, so 3×4×2 becomes 3×2×4. Layer z 1
			// ends up as row y 0, with the old y becoming the depth.
			Assert.Equal(new[] { 3, 2, 4 }, new[] { turned.width, turned.height, turned.depth });
			for (int x = 0; x < 3; x++)
				for (int y = 0; y < 4; y++)
					Assert.Equal(source.getVoxel(x, y, 1), turned.getVoxel(x, 0, y));
		}

		[Fact]
		public void RotateKeepsVoxelSizesAndGrowsToHoldTheTurnedVolume()
		{
			// 2 cm by 2 cm, with voxels of 0.1 cm by 0.2 cm
			var source = new Volume();
			source.reset(20, 10, 1, 0.1, 0.2, 0.3);
			for (int i = 0; i < source.voxel.Length; i++)
				source.voxel[i] = 100;
			var turned = new Volume();
			source.rotateZ(45, turned);
			// The turned 2 cm square spans 2√2 ≈ 2.83 cm each way: 28.3 voxels of 0.1 cm and 14.1
			// voxels of 0.2 cm, which the expected 29 and 15 round up.
			Assert.Equal(new[] { 29, 15, 1 }, new[] { turned.width, turned.height, turned.depth });
			Assert.Equal(new[] { 0.1, 0.2, 0.3 }, new[] { turned.voxelWidth_cm, turned.voxelHeight_cm, turned.voxelDepth_cm });
			// The centre (14, 7) lies inside the turned square. The corner (0, 0) lies outside it
			// and stays 0.
			Assert.Equal(100, turned.getVoxel(14, 7, 0));
			Assert.Equal(0, turned.getVoxel(0, 0, 0));
		}

		[Fact]
		public void RotateIntoItselfWorksAndAnEmptySourceChangesNothing()
		{
			Volume volume = Sample(6, 4, 3);
			Volume before = Sample(6, 4, 3);
			// Turning 180° about Y sends (x, y, z) to (5 - x, y, 2 - z), even though source and
			// target are the same object.
			volume.rotateY(180, volume);
			for (int x = 0; x < 6; x++)
				for (int z = 0; z < 3; z++)
					Assert.Equal(before.getVoxel(5 - x, 1, 2 - z), volume.getVoxel(x, 1, z));

			// An empty source leaves the target's size as it was.
			new Volume().rotateX(30, volume);
			Assert.Equal(new[] { 6, 4, 3 }, new[] { volume.width, volume.height, volume.depth });
		}

		[Fact]
		public void SlicesAndProjectionsInTheUpperHalfOfTheLastLayerShowThatLayer()
		{
			Volume volume = Sample(3, 4, 5);
			var slice = new Slice();
			// Each position falls in the upper half of the last layer on its axis: 0.47 gives z 4,
			// 0.27 gives x 2, and 0.37 gives y 3. The YZ slice uses z for columns and y for rows;
			// the XZ slice uses x for columns and z for rows.
			volume.getOrthogonalSliceXY(0.47, slice, 0);
			Assert.Equal(volume.getVoxel(1, 2, 4), slice.getPixel(1, 2));
			volume.getOrthogonalProjectionXY(0.47, slice, 0, true);
			Assert.Equal(volume.getVoxel(1, 2, 4), slice.getPixel(1, 2));
			volume.getOrthogonalSliceYZ(0.27, slice, 0);
			Assert.Equal(volume.getVoxel(2, 3, 1), slice.getPixel(1, 3));
			volume.getOrthogonalProjectionYZ(0.27, slice, 0, true);
			Assert.Equal(volume.getVoxel(2, 3, 1), slice.getPixel(1, 3));
			volume.getOrthogonalSliceXZ(0.37, slice, 0);
			Assert.Equal(volume.getVoxel(2, 3, 4), slice.getPixel(2, 4));
			volume.getOrthogonalProjectionXZ(0.37, slice, 0, true);
			Assert.Equal(volume.getVoxel(2, 3, 4), slice.getPixel(2, 4));
		}
	}
}
