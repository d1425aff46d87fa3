/*
 * Holds a circle as a polygon whose exterior ring is rebuilt each time Center or Radius is set. A
 * radius of zero gives a degenerate ring of the centre point twice. Radius and area are measured
 * from the centre to the ring's first vertex rather than taken from the stored Radius.
 */
using System;
using iSiMAN5.App.Extensions;
using Mapsui.Geometries;

namespace iSiMAN5.App.Controls.Map.Geometries
{
    public class Circle : Mapsui.Geometries.Polygon
    {
        private Point _center;
        private double _radius;

        public Circle()
        {
        }

        public Circle(Point center)
        {
            Center = center;
        }

        public Point Center
        {
            get => _center;
            set
            {
                _center = value;
                ConstructCircle();
            }
        }

        public double Radius
        {
            get => _radius;
            set
            {
                // Negative values are clamped to 0, e.g. -3 becomes 0.
                _radius = value < 0 ? 0 : value;
                ConstructCircle();
            }
        }

        public double GetRealRadius()
        {
            // Measured to the ring's first vertex, so the value depends on how the ring was built.
            return Center.GetDistance(ExteriorRing.StartPoint, CoordinateSystem.SPHERICAL_MERCATOR);            
        }

        public double GetArea()
        {
            var r = GetRealRadius();
            return Math.PI * Math.Pow(r, 2);
        }

        internal void ConstructCircle()
        {
            if (Radius > 0)
            {
                ExteriorRing = new LinearRing(Center.ToCircle(Radius, 5));
            }
            else
            {
                // With no radius the ring holds just the centre and a clone of it.
                ExteriorRing = new LinearRing(new[] { Center, Center.Clone() });
            }
        }
    }
}
