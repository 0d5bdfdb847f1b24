using System;

namespace Image3D_2
{	/// <summary>
	/// Strictly 2D point used for spline control points.
	/// </summary>
	public class Point2D
	{	public double x;
		public double y;

		public Point2D()
		{	x = 0;
			y = 0;
		}
		public Point2D(Point2D P)
		{	x = P.x;
			y = P.y;
		}
		public Point2D( double X, double Y )
		{	x = X;
			y = Y;
		}
		public Point2D copy()
		{	return new Point2D( x, y );
		}
		public void setCoord(double X, double Y)
		{	x = X;
			y = Y;
		}
        /// <summary>
        /// normalizes the vector. Normalized vector should have unit length afterwards.
        /// </summary>
		public Point2D normalize()
		{	double m = Math.Sqrt( x * x + y * y );
			// A zero vector is left unchanged instead of dividing by zero.
			if( m != 0 )
			{	x /= m;
				y /= m;
			}
			// The point itself is modified; the returned object is a separate copy of the new
			// value.
			return new Point2D( x, y );
		}
		/// <summary>
		/// Rotates a quarter turn in place, for example (1, 0) becomes (0, -1), and returns a copy.
		/// </summary>
		public Point2D turnRight()
		{	double oldx = x;
			x = y;
			y = -oldx;
			return new Point2D( x, y );
		}
		/// <summary>
		/// Rotates a quarter turn the other way in place, for example (1, 0) becomes (0, 1), and
		/// returns a copy.
		/// </summary>
		public Point2D turnLeft()
		{	double oldx = x;
			x = -y;
			y = oldx;
			return new Point2D( x, y );
		}
		/// <summary>
		/// Rotates in place; a turn of pi/2 maps (1, 0) to (0, 1).
		/// </summary>
		public void turn( double angle )
		{	// angle is in radians
			// it is clockwise if y is down and x is right

			double sinA = Math.Sin( angle );
			double cosA = Math.Cos( angle );
			double newx = x * cosA - y * sinA;
			double newy = y * cosA + x * sinA;
			x = newx;
			y = newy;
		}

        public static double scalarProduct( Point2D P, Point2D Q )
		{	return ( P.x * Q.x + P.y * Q.y );
		}
		public double magnitude()
		{	return Math.Sqrt( x * x + y * y );
		}
		public double squareMagnitude()
		{	return ( x * x + y * y );
		}
		public static Point2D operator + ( Point2D P, Point2D Q )
		{	return new Point2D( P.x + Q.x, P.y + Q.y );
		}
		public static Point2D operator - ( Point2D P, Point2D Q )
		{	return new Point2D( P.x - Q.x, P.y - Q.y );
		}
		public static Point2D operator * ( Point2D P, double d )
		{	return new Point2D( P.x * d, P.y * d );
		}
		public static Point2D operator / ( Point2D P, double d )
		{	return new Point2D( P.x / d, P.y / d );
		}
		public static Point2D operator - ( Point2D P )
		{	return new Point2D( -P.x, -P.y );
		}
	}
}
