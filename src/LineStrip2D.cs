/*
 * Joins control points with straight segments parameterised by arc length. calcParams runs lazily
 * when the inherited controlPointsChanged flag is set and stores in pos each point's cumulative
 * distance divided by the total, so getPoint can map t linearly inside the matching segment.
 */
using System;
using System.Collections;

namespace Image3D_2
{	/// <summary>
	/// Used to construct links between points by simple straight line segments.
	/// The resulting spline is only C0 continuous.
	/// </summary>
	public class LineStrip2D : Spline2D
	{	private ArrayList pos = new ArrayList();

		public LineStrip2D()
		{
		}
		public override Point2D getPoint( double t )
		{	if(controlPointsChanged)
				calcParams();
			if(controlPoints.Count < 1)
				return new Point2D(0,0);
			if(controlPoints.Count == 1)
				return (Point2D)controlPoints[0];

			if(t<0) t=0;
			if(t>1) t=1;
			double val1, val2=0;
			int i, mainIndex = -1;
			// The loop does not stop at a match, so at a shared end point the later segment wins.
			// Example: points (0,0), (3,0), (3,4) give pos 0, 3/7, 1, and t = 0.5 yields segment
			// 1, val2 = 0.125, point (3, 0.5).
			for(i=0; i<controlPoints.Count-1; i++)
			{	if(t>=(double)pos[i]-1e-06 && t<=(double)pos[i+1]+1e-06)
				{	mainIndex = i;
					val1 = (double)pos[i+1] - (double)pos[i];
					if(val1 < 1e-06)
						val1 = 1e-06;
					val2 = (t-(double)pos[i]) / (val1);
				}
			}

			if(mainIndex == -1)
				return new Point2D(0,0);

			Point2D P = new Point2D();
			P.x = ((Point2D)controlPoints[mainIndex]).x + val2*(((Point2D)controlPoints[mainIndex+1]).x - ((Point2D)controlPoints[mainIndex]).x);
			P.y = ((Point2D)controlPoints[mainIndex]).y + val2*(((Point2D)controlPoints[mainIndex+1]).y - ((Point2D)controlPoints[mainIndex]).y);
			return P;
		}
		public override double getNonuniformControlPointParam(int i)
		{	if(controlPoints.Count < 2)
				return 0;
			if(controlPointsChanged)
				calcParams();
			if(i<0) i=0;
			if(i>=controlPoints.Count)	i=controlPoints.Count-1;
			return (double)pos[i];
		}
		private void calcParams()
		{	while(pos.Count < controlPoints.Count)
				pos.Add(0.0);
			while(pos.Count > controlPoints.Count)
				pos.RemoveAt(pos.Count - 1);

			if(pos.Count < 2)
				return;

			int i;
			double val1, val2;
			for(i=1; i<controlPoints.Count; i++)
			{	val1 = ((Point2D)controlPoints[i]).x - ((Point2D)controlPoints[i-1]).x;
				val2 = ((Point2D)controlPoints[i]).y - ((Point2D)controlPoints[i-1]).y;
				pos[i] = (double)pos[i-1] + Math.Sqrt(val1*val1 + val2*val2);
			}
			val1 = (double)pos[pos.Count-1];
			// With zero total length the floor avoids dividing by zero and every pos stays 0.
			if(val1 < 1e-06)
				val1 = 1e-06;
			for(i=1; i<controlPoints.Count; i++)
				pos[i] = (double)pos[i] / val1;
			controlPointsChanged = false;
		}
	}
}
