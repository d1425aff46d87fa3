/*
 * Turns a user-drawn map feature into display text: UpdateMeasures reads the geometry and builds a
 * total length or radius plus an area, and for lines and polygons one DrawSegment per pair of
 * neighbouring vertices with its length and the corner angle at its start. Name, Comments,
 * Dimensions and Segments raise PropertyChanged only when their value really changes, so bound
 * views refresh after each call to UpdateMeasures. Dimensions can only be set from inside, so it
 * changes only through UpdateMeasures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mapsui.Providers;
using iSiMAN5.App.Extensions;
using CalroNia.Wpf.Extensions;
using System.Runtime.CompilerServices;
using iSiMAN5.App.Controls.Map.Drawing;
using iSiMAN5.App.Controls.Map.Geometries;
using Mapsui.Geometries;

namespace iSiMAN5.App.Controls.Map.Features
{
    internal class DrawFeature : Feature, INotifyPropertyChanged
    {
        public const string ATTRIBUTE_NAME = "Name";
        public const string ATTRIBUTE_COMMENTS = "Comments";
        public const string ATTRIBUTE_DIMENSIONS = "Dimensions";
        /// <summary>
        /// These constants double as the property names passed to PropertyChanged, so they must
        /// stay equal to the property names for bindings to update.
        /// </summary>
        public const string ATTRIBUTE_IS_CIRCLE = "IsCircle";


        private string _name;
        private string _comments;
        private string _dimensions;
        private List<DrawSegment> _segments;

        public string Name
        {
            get => _name;
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // setting the same text again raises no event.
                if (string.Equals(_name, value))
                    return;

                _name = value;

                OnPropertyChanged(ATTRIBUTE_NAME);
            }
        }

        public string Comments
        {
            get => _comments;
            set
            {
                if (string.Equals(_comments, value))
                    return;

                _comments = value;

                OnPropertyChanged(ATTRIBUTE_COMMENTS);
            }
        }       

        public string Dimensions
        {
            get => _dimensions;
            private set
            {
                if (string.Equals(_dimensions, value))
                    return;

                _dimensions = value;

                OnPropertyChanged(ATTRIBUTE_DIMENSIONS);
            }
        }

        public bool IsPoint => Geometry is Point;
        public bool IsLine => Geometry is LineString;
        public bool IsPolygon => Geometry is Polygon;
        public bool IsCircle => Geometry is Circle;

        /// <summary>
        /// The check is by reference, and UpdateMeasures always builds a new list, so every
        /// recalculation of a line or polygon raises the change.
        /// </summary>
        public List<DrawSegment> Segments
        {
            get => _segments;
            set
            {
                if (Equals(Segments, value))
                    return;

                _segments = value;

                OnPropertyChanged(nameof(Segments));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Must be called again after the geometry changes; nothing here watches the geometry. For
        /// a point neither Dimensions nor Segments is touched, and for a circle Segments keeps its
        /// previous value.
        /// </summary>
        public void UpdateMeasures()
        {
            if (IsCircle)
            {
                var circle = (Circle)Geometry;

                // A circle of radius 0 gets no text at all rather than a zero distance and area.
                if (circle.Radius > 0)
                {
                    var s = circle.GetRealRadius().ToDistanceString();
                    s += "/" + circle.GetArea().ToAreaString();
                    Dimensions = s;
                }
                else
                    Dimensions = null;
            }
            else if (!IsPoint) // Line & Polygon
            {
                // With fewer than two vertices the loop below runs zero times, giving no segments
                // and a total length of 0.
                var points = Geometry.MainVertices();
                
                var segments = new List<DrawSegment>();

                double length = 0;
                for (int i = 0; i < points.Count - 1; i++)
                {
                    // Segment numbers start at 1; with five vertices the loop builds segments 1 to
                    // 4 for i = 0 to 3.
                    var segment = new DrawSegment() { Index = i + 1, Start = points[i], End = points[i + 1] };

                    double sl = segment.Start.GetDistance(segment.End);
                    segment.Dimensions = sl.ToDistanceString();

                    length += sl;

                    // The angle at a segment's start needs the vertex before it. The first segment
                    // of a line has none and shows length only. For a polygon the first segment
                    // borrows points[Count - 2]; for example, with five vertices it uses
                    // points[3]. More than three vertices are required for that.
                    Point pointBefore = null;
                    if (i > 0)
                        pointBefore = points[i - 1];
                    else if (IsPolygon && points.Count > 3)
                        pointBefore = points[points.Count - 2];

                    if (pointBefore != null)
                    {
                        double angle = pointBefore.GetAngle(segment.Start, segment.End);
                        // The angle is rounded to whole degrees, so the segment text reads as the
                        // distance, a slash, then for example 90°.
                        segment.Dimensions += "/" + Math.Round(angle, 0) + "°";
                    }
                    
                    segments.Add(segment);
                }

                // The total is the sum of the segment lengths; a polygon adds its area after a
                // slash.
                var s = length.ToDistanceString();
                if (IsPolygon)
                {
                    double area = ((Polygon)Geometry).GetArea();
                    s += "/" + area.ToAreaString();
                }
                Dimensions = s;

                Segments = segments;
            }
        }
    }
}
