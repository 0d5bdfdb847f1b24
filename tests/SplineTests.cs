/*
 * Checks that the nearest-point search on a two-point Catmull-Rom spline from (0, 0) to (10, 0)
 * finds the perpendicular foot at x 7.3, at distance 0.5, from points both above and below the
 * line.
 */
using Image3D_2;
using Xunit;

namespace Image3D.Tests
{
	public class SplineTests
	{
		[Fact]
		public void NearestCurveParamIsTheFootOfThePerpendicularOnEitherSide()
		{
			var spline = new CatmullRomSpline2D();
			spline.addControlPoint(new Point2D(0, 0));
			spline.addControlPoint(new Point2D(10, 0));
			foreach (double y in new[] { 0.5, -0.5 })
			{
				double distance;
				double param = spline.getNearestNonuniformCurveParam(new Point2D(7.3, y), out distance);
				Assert.Equal(7.3, spline.getPoint(param).x, 3);
				Assert.Equal(0.5, distance, 3);
			}
		}
	}
}
