using System;
using System.Collections;
using System.Globalization;

namespace Image3D_2
{	
	/// <summary>
	/// Many subclasses of this class can construct a smooth curve through 2D
	/// points, but have differences in the degree of continuity (derivatives).
	/// </summary>
	public abstract class Spline2D
	{	protected ArrayList controlPoints = new ArrayList();
		protected bool controlPointsChanged = true;
		private static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;
		private const int locationResolution = 256;

		protected Spline2D() {}
		public int numControlPoints
		{	get { return controlPoints.Count; }
		}
		public Point2D getControlPoint(int i)
		{	if(i < 0 || i >= controlPoints.Count)
				return null;
			// Returns a copy, so changing the result does not alter the curve.
			return new Point2D( (Point2D)controlPoints[i] );
		}
		public void setControlPoint( int i, Point2D P )
		{	if(i < 0 || i >= controlPoints.Count)
				return;
			((Point2D)controlPoints[i]).x = P.x;
			((Point2D)controlPoints[i]).y = P.y;
			// Every edit sets this flag so subclasses rebuild their cached coefficients before the
			// next evaluation.
			controlPointsChanged = true;
		}
		public void clear()
		{	controlPoints.Clear();
			controlPointsChanged = true;
		}
		public void addControlPoint( Point2D P )
		{	controlPoints.Add( new Point2D(P) );
			controlPointsChanged = true;
		}
		/// <summary>
		/// Returns false instead of throwing when the index is out of range; the flag is set only
		/// on success.
		/// </summary>
		public bool insertControlPoint( int i, Point2D P )
		{	try
			{	controlPoints.Insert(i, new Point2D(P) );
			}
			catch( Exception )
			{	return false;
			}
			controlPointsChanged = true;
			return true;
		}
		public bool remove(int i)
		{	try
			{	controlPoints.RemoveAt(i);
			}
			catch( Exception )
			{	return false;
			}
			controlPointsChanged = true;
			return true;
		}
		/// <summary>
		/// This method returns the spline parameter that is the closest to 
		/// a point P in 2D space. Not all splines are completely local, and
		/// thus you cannot be sure that the returned parameter is the one that
		/// corresponds to the closest point. If you need that, you must split
		/// your spline at the corresponding local points, provide local splines
		/// and seek the spline that contains the returned parameter.
		/// </summary>
		/// <param name="P"> a 2D reference point in space </param>
		/// <param name="distance"> the distance from the returned point to the specified point </param>
		/// <returns> 
		/// a point parameter that can be used with getPoint() to securely locate
		/// the point on the curve. 
		/// </returns>
		public double getNearestNonuniformCurveParam( Point2D P, out double distance )
		{	if(controlPoints.Count < 2)
			{	distance = 0;
				return 0;
			}

			int i;
			double val1, leftX, leftY, rightX, rightY, t1, t2, dist;
			Point2D chord = new Point2D();
			Point2D thisP;

			// Starting value larger than any expected distance, so the first sample always
			// replaces it.
			double minDist = 1000000000;
			int minPointID = -1;
			int minTriangleID = -1;
			double minTriangleT = 0;
			// First pass: the nearest of 256 evenly spaced parameter samples, where i / 255 runs
			// from 0 to 1.
			for(i=0; i<locationResolution; i++)
			{	dist = i / (locationResolution-1.0);
				thisP = getPoint( dist );
				val1 = Math.Sqrt( (P.x-thisP.x)*(P.x-thisP.x) + (P.y-thisP.y)*(P.y-thisP.y) );
				if(val1 < minDist)
				{	minDist = val1;
					minPointID = i;
				}
			}

			// Second pass walks each chord between neighbouring samples, beginning at the first
			// control point.
			leftX = ((Point2D)controlPoints[0]).x;
			leftY = ((Point2D)controlPoints[0]).y;
			for(i=0; i<locationResolution-1; i++)
			{	dist = (i+1) / (locationResolution-1.0);
				thisP = getPoint( dist );
				rightX = thisP.x;
				rightY = thisP.y;

				chord.x = rightX - leftX;
				chord.y = rightY - leftY;
				Point2D normal = new Point2D();
				normal.x = chord.y;
				normal.y = -chord.x;
				normal.normalize();

				// t1 is the projection of P onto the chord as a fraction of its length, where 0 is
				// the left end and 1 the right end.
				t1 = ( (P.x-leftX)*normal.y - (P.y-leftY)*normal.x );
				val1 = ( chord.x*normal.y - chord.y*normal.x );
				// A zero-length chord would divide by zero, so the divisor is clamped to 1e-07.
				if(Math.Abs(val1) < 1e-07)
					val1 = 1e-07;
				t1 = t1 / val1;

				if( t1>-1e-07 && t1<1.0000001 )
				{	t2 = ( (P.x-leftX)*chord.y - (P.y-leftY)*chord.x );
					val1 = ( normal.x*chord.y - normal.y*chord.x );
					if(Math.Abs(val1) < 1e-07)
						val1 = 1e-07;
					t2 = Math.Abs(t2 / val1);

					// t2 is the distance from P to the chord; the nearest qualifying chord wins.
					if(t2 < minDist)
					{	minDist = t2;
						minPointID = -1;
						minTriangleID = i;
						minTriangleT = t1;
					}
				}

				leftX = rightX;
				leftY = rightY;
			}

			distance = minDist;
			// A chord hit resets minPointID, so a chord match takes priority over the nearest
			// sample.
			if(minPointID != -1)
				return (minPointID) / (locationResolution-1.0);
			if(minTriangleID != -1)
				return (minTriangleID + minTriangleT) / (locationResolution-1.0);

			return 0;
		}
		/// <summary>
		/// Takes a path parameter t (0-1) and returns the corresponding non uniform curve
		/// parameter u (0-1) so that u varies linearly across the spline, when moving along it.
		/// </summary>
		public double getNonuniformParam( double t )
		{	Point2D[] pts = new Point2D[locationResolution];
			double[] u = new double[locationResolution];
			double[] length = new double[locationResolution];
			int i;

			// Builds a table of accumulated chord length at 256 evenly spaced parameters; this is
			// rebuilt on every call.
			for(i=0; i<locationResolution; i++)
			{	u[i] = i / (locationResolution-1.0);
				pts[i] = getPoint( u[i] );
				if(i==0)
					length[i] = 0;
				else
					length[i] = length[i-1] + (pts[i]-pts[i-1]).magnitude();
			}

			double fullLength = length[locationResolution-1];
			// Keeps a curve of zero length from dividing by zero.
			if(fullLength < 1e-06)
				fullLength = 1e-06;
			for(i=0; i<locationResolution; i++)
				// normalize the length to (0-1)
				length[i] /= fullLength;

			if(t<0) t=0;
			if(t>1) t=1;
			int mainIndex = -1;
			double dist = 0;
			// No break, so when t lies on a shared boundary the later segment is used.
			for(i=0; i<locationResolution-1; i++)
			{	if(t>=length[i] && t<=length[i+1])
				{	mainIndex = i;
					fullLength = length[i+1] - length[i];
					if(fullLength < 1e-06)
						fullLength = 1e-06;
					dist = (t-length[i]) / (fullLength);
				}
			}
			// Only reached for degenerate tables, for example when all lengths are zero, which
			// makes every normalised value 0.
			if(mainIndex == -1)
			{	// failed, so patch up with a crude approximation
				if(t<0.5)
				{	mainIndex = 0;
					dist = 0;
				}
				else
				{	mainIndex = locationResolution-2;
					dist = 1;
				}
			}
			// Interpolates linearly inside the matching table interval. For example, t halfway
			// through interval 3 gives 3.5 / 255.
			double tNonunif = u[mainIndex] + dist * (u[mainIndex+1] - u[mainIndex]);
			return tNonunif;
		}
		/// <summary>
		/// Takes a non uniform curve parameter u (0-1) and returns the corresponding path
		/// parameter t (0-1) so that the length along the spline is proportional to t.
		/// This is the "inverse" of getNonuniformParam()
		/// </summary>
		public double getUniformParam( double t )
		{	if(controlPoints.Count < 2)
				return 0;

			Point2D[] pts = new Point2D[locationResolution];
			double[] u = new double[locationResolution];
			double[] length = new double[locationResolution];
			int i;

			for(i=0; i<locationResolution; i++)
			{	u[i] = i / (locationResolution-1.0);
				pts[i] = getPoint( u[i] );
				if(i==0)
					length[i] = 0;
				else
					length[i] = length[i-1] + (pts[i]-pts[i-1]).magnitude();
			}

			double fullLength = length[locationResolution-1];
			if(fullLength < 1e-06)
				fullLength = 1e-06;
			for(i=0; i<locationResolution; i++)
				// normalize the length to (0-1)
				length[i] /= fullLength;

			if(t<0) t=0;
			if(t>1) t=1;
			int mainIndex = -1;
			double dist = 0;
			for(i=0; i<locationResolution-1; i++)
			{	if(t>=u[i] && t<=u[i+1])
				{	mainIndex = i;
					fullLength = u[i+1] - u[i];
					if(fullLength < 1e-06)
						fullLength = 1e-06;
					dist = (t-u[i]) / (fullLength);
				}
			}
			if(mainIndex == -1)
			{	// failed, so patch up with a crude approximation
				if(t<0.5)
				{	mainIndex = 0;
					dist = 0;
				}
				else
				{	mainIndex = locationResolution-2;
					dist = 1;
				}
			}
			double tUnif = length[mainIndex] + dist * (length[mainIndex+1] - length[mainIndex]);
			return tUnif;
		}
		/// <summary>
		/// Takes a path parameter t (0-1) and returns the corresponding point
		/// on the path.
		/// </summary>
		public abstract Point2D getPoint( double t );
		/// <summary>
		/// "Inverts" getPoint() by calculating the path parameter as a function of the
		/// control point index. If the index points to the first point, the result will
		/// be 0, and if it points to the last one, 1. The intermediate points are estimated.
		/// That is very useful if you want your animation to reach exact key positions.
		/// </summary>
		public abstract double getNonuniformControlPointParam( int i );
		/// <summary>
		/// Makes this spline a clone of the target spline. Both splines will be separate
		/// objects, and can later evolve as separate paths.
		/// </summary>
		public void copyTo( Spline2D target )
		{	target.clear();
			// addControlPoint copies each point, so the two splines share no Point2D objects.
			for( int i=0; i<controlPoints.Count; i++ )
				target.addControlPoint( (Point2D)controlPoints[i] );
		}
		/// <summary>
		/// Invariant culture keeps a dot as the decimal separator in every locale.
		/// </summary>
		public string ToString()
		{	string str = "";
			for(int i=0; i<controlPoints.Count; i++)
				str += "("+((Point2D)controlPoints[i]).x.ToString(numberFormat)
				+", "+((Point2D)controlPoints[i]).y.ToString(numberFormat)+")   ";
			return str;
		}
	}
}
