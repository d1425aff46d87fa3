/*
 * Geometry for designer canvas items: the combined bounds of many items, the distance from a point
 * to the line through two points, a test of whether a point lies between two points, and a
 * polyline figure built from a point list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CalroNia.Wpf.Designer.Items;

namespace CalroNia.Wpf.Designer
{
	static public class CanvasHelper
	{
		public static Rect GetBounds(this IEnumerable<ICanvasItem> objects)
		{
			// Each parallel partition starts from Rect.Empty and the partial results are unioned,
			// so an empty sequence gives Rect.Empty.
			return objects.AsParallel().Aggregate(
				() => Rect.Empty,
				(r, i) => Rect.Union(r, i.Bounds),
				Rect.Union,
				r => r);
		}

		// https://en.wikibooks.org/wiki/Algorithm_Implementation/Geometry/Distance_to_a_line
		public static double DistanceToLine(
			double x0,
			double y0,
			double x1,
			double y1,
			double x2,
			double y2)
		{
			double A = y2 - y1;
			double B = x2 - x1;
			double D = Math.Sqrt(A * A + B * B);
			// Distance from (x0,y0) to the infinite line through the other two points. E.g. (0,1)
			// to the line through (0,0) and (2,0): A=0, B=2, D=2, |-2|/2 = 1. Equal line points
			// make D zero, giving NaN or infinity.
			return Math.Abs(A * x0 - B * y0 + x2 * y1 - y2 * x1) / D;
		}

		// https://en.wikibooks.org/wiki/Algorithm_Implementation/Geometry/Distance_to_a_line
		public static double DistanceToLine(
			Point p0,
			Point p1,
			Point p2)
		{
			return DistanceToLine(p0.X, p0.Y, p1.X, p1.Y, p2.X, p2.Y);
		}

		// https://en.wikibooks.org/wiki/Algorithm_Implementation/Geometry/Distance_to_a_line
		public static bool IsBetweenPoints(double x0, double y0, double x1, double y1, double x2, double y2)
		{
			double a = x1 - x0;
			double b = x2 - x0;
			double c = x1 - x2;
			double d = y1 - y0;
			double e = y2 - y0;
			double f = y1 - y2;
			double g = c * c + f * f;
			double h = a * a + d * d;
			double i = b * b + e * e;
			// g, h and i are the squared lengths p1-p2, p0-p1 and p0-p2. For p0=(0,0), p1=(1,0),
			// p2=(3,0): g=4, h=1, i=9, and (4+1-9)*4 < 0 gives false; p0=(2,0) gives g=4, h=i=1
			// and passes both tests.
			if ((g + h - i) * g * h < 0)
				return false;
			if ((g + i - h) * g * i < 0)
				return false;
			return true;
		}

		// https://en.wikibooks.org/wiki/Algorithm_Implementation/Geometry/Distance_to_a_line
		public static bool IsBetweenPoints(Point p0, Point p1, Point p2)
		{
			return IsBetweenPoints(p0.X, p0.Y, p1.X, p1.Y, p2.X, p2.Y);
		}

		public static PathFigure GenerstePathFigure(IList<Point> points)
		{
			if (points.Count > 0)
			{
				var figure = new PathFigure
				{
					StartPoint = points[0],
					Segments = { new PolyLineSegment(points, true) }
				};
				return figure;
			}
			// An empty list gives a figure with no segments.
			return new PathFigure();
		}
	}
}
