/*
 * Evaluates a piecewise cubic Catmull-Rom curve through the control points held by the Spline2D
 * base. Public queries check the inherited controlPointsChanged flag and call calcParams, which
 * fills the A, B, C and D coefficient lists before any evaluation reads them. getPoint spreads t
 * evenly over segments regardless of their length, while toLineStrip2D resamples by arc length.
 */
using System;
using System.Collections;

namespace Image3D_2
{	/// <summary>
	/// Spline with C1 continuity, which means that the velocity is also continuous.
	/// It is not however C2 continuous; there are not tangent "kinks" at the points.
	/// The spline is completely local. Altering one control point only locally affects the spline.
	/// </summary>
	public class CatmullRomSpline2D : Spline2D
	{	private ArrayList A = new ArrayList();
		/// <summary>
		/// With A, these lists hold one coefficient point per control point, giving A*u^3 + B*u^2 +
		/// C*u + D for the segment starting at that index; the last entry stays zero.
		/// </summary>
		private ArrayList B = new ArrayList();
		private ArrayList C = new ArrayList();
		private ArrayList D = new ArrayList();

		public CatmullRomSpline2D()
		{
		}
		public override Point2D getPoint( double t )
		{	if(controlPointsChanged)
				calcParams();
			if(controlPoints.Count < 2)
				return new Point2D(0,0);
			
			if(t<0) t=0;
			if(t>1) t=1;

			int segments = controlPoints.Count - 1;
			// Each segment gets an equal share of t: with 5 points there are 4 segments, and t =
			// 0.6 gives segment 2 with u = (0.6 - 0.5) / 0.25 = 0.4.
			int segment = (int)(t * segments);
			if(segment<0) segment=0;
			if(segment>=segments) segment=segments-1;		// last is at 1.0 otherwise

			double segT0 = 1.0 / segments;
			double u = (t - segment*segT0) / segT0;
			return getPoint(segment, u);
		}
		private Point2D getPoint(int segment, double u)
		{	if(controlPointsChanged)
				calcParams();
			
			// With fewer than two points this range is empty, so the origin is returned.
			if(segment<0 || segment>controlPoints.Count-2)
				return new Point2D(0,0);
			
			if(u<0) u=0;
			if(u>1) u=1;

			double u2 = u*u;		// for optimization
			double u3 = u*u2;

			Point2D P = new Point2D();
			P.x = ((Point2D)A[segment]).x*u3 + ((Point2D)B[segment]).x*u2 + ((Point2D)C[segment]).x*u + ((Point2D)D[segment]).x;
			P.y = ((Point2D)A[segment]).y*u3 + ((Point2D)B[segment]).y*u2 + ((Point2D)C[segment]).y*u + ((Point2D)D[segment]).y;

			return P;
		}
        /// <summary>
        /// Each sample calls getNonuniformParam, which samples the curve 256 times, so strip points
        /// are evenly spaced by length rather than by t.
        /// </summary>
        public LineStrip2D toLineStrip2D(int numStripPoints)
        {
            LineStrip2D line = new LineStrip2D();

            if (numStripPoints < 2)
            {
                numStripPoints = 2;
            }
            for (int i = 0; i < numStripPoints; i++)
            {
                double uniformParam = (double)i / (numStripPoints - 1.0);

                double nonUniformParam = getNonuniformParam(uniformParam);

                line.addControlPoint(getPoint(nonUniformParam));
            }
            return line;
        }
		public override double getNonuniformControlPointParam(int i)
		{	if(controlPoints.Count < 2)
				return 0;
			if(controlPointsChanged)
				calcParams();

			if(i<0) i=0;
			if(i>=controlPoints.Count)	i=controlPoints.Count-1;
			// Matches the even segment split in getPoint, so control point i is reached exactly at
			// t = i / (n - 1).
			return (double)i / (controlPoints.Count-1);
		}
		private void calcParams()
		{	if(controlPoints.Count>=2)
			{	while(A.Count < controlPoints.Count)
					A.Add(new Point2D());
				while(B.Count < controlPoints.Count)
					B.Add(new Point2D());
				while(C.Count < controlPoints.Count)
					C.Add(new Point2D());
				while(D.Count < controlPoints.Count)
					D.Add(new Point2D());

				while(A.Count > controlPoints.Count)
					A.RemoveAt(A.Count - 1);
				while(B.Count > controlPoints.Count)
					B.RemoveAt(B.Count - 1);
				while(C.Count > controlPoints.Count)
					C.RemoveAt(C.Count - 1);
				while(D.Count > controlPoints.Count)
					D.RemoveAt(D.Count - 1);

				// CatmullRom calculations
				Point2D tmp0 = (Point2D)controlPoints[0];
				Point2D tmp3 = (Point2D)controlPoints[controlPoints.Count - 1];
				Point2D P0, P1, P2, P3;
				// The cubic passes through P1 at u = 0 (D = P1) and P2 at u = 1 (A + B + C + D
				// sums to P2), with end tangents (P2 - P0) / 2 and (P3 - P1) / 2 shared by
				// neighbouring segments.
				for(int i=0; i<controlPoints.Count-1; i++)
				{	if(i == 0)
						P0 = tmp0;
					else
						P0 = (Point2D)controlPoints[i-1];
					P1 = (Point2D)controlPoints[i];
					P2 = (Point2D)controlPoints[i+1];
					if(i == controlPoints.Count-2)
						P3 = tmp3;
					else
						P3 = (Point2D)controlPoints[i+2];
					((Point2D)A[i]).x = ( -P0.x + 3*P1.x - 3*P2.x + P3.x )* 0.5;
					((Point2D)A[i]).y = ( -P0.y + 3*P1.y - 3*P2.y + P3.y )* 0.5;
					((Point2D)B[i]).x = ( 2*P0.x - 5*P1.x + 4*P2.x - P3.x )* 0.5;
					((Point2D)B[i]).y = ( 2*P0.y - 5*P1.y + 4*P2.y - P3.y )* 0.5;
					((Point2D)C[i]).x = ( -P0.x + P2.x )* 0.5;
					((Point2D)C[i]).y = ( -P0.y + P2.y )* 0.5;
					((Point2D)D[i]).x = ( P1.x * 2 )* 0.5;
					((Point2D)D[i]).y = ( P1.y * 2 )* 0.5;
				}
				controlPointsChanged = false;
			}
		}
	}
}
