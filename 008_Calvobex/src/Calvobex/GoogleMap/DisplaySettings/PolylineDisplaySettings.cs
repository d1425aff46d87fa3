/*
 * Holds a polyline's stroke color, opacity, weight and line style, with setters that replace
 * out-of-range opacity and weight with a fixed fallback. The constructor sets every member through
 * those setters. CopyFrom transfers another instance's values and rebuilds its style. Equals and
 * GetHashCode work over the same four members.
 */
using Calvobex.GoogleMap.Styles;
using System;
using System.Drawing;

namespace Calvobex.GoogleMap.DisplaySettings
{
	/// <summary>
	/// Object that keeps track of the display settings for a polyline. Settings that can updated are the stroke color, stroke opacity and stroke thickness.
	/// </summary>
	public class PolylineDisplaySettings : DisplaySettings.IDisplaySettings
	{
		private double strokeOpacity;
		private int strokeWeight;
		private Color strokeColor;
		private IStyle style;

		/// <summary>
		/// Gets or sets the color of the polyline stroke
		/// </summary>
		public Color StrokeColor
		{
			get
			{
				return strokeColor;
			}
			set
			{
				strokeColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the stroke's opacity; a value outside the allowed range resets it to the default
		/// </summary>
		public double StrokeOpacity
		{
			get
			{
				return strokeOpacity;
			}
			set
			{
				// Out-of-range input is not clamped to the nearest bound. Anything below
				// GetDouble(1) or above GetDouble(6) becomes GetDouble(6), which is both the upper
				// bound and the constructor's default.
				if(value<ResourceTable.GetDouble(1) || value>ResourceTable.GetDouble(6))
					strokeOpacity=ResourceTable.GetDouble(6);
				else
					strokeOpacity=value;
			}
		}

		/// <summary>
		/// Gets or sets the thickness of the stroke in pixels; a value outside the allowed range resets it to the default
		/// </summary>
		public int StrokeWeight
		{
			get
			{
				return strokeWeight;
			}
			set
			{
				// Weights outside GetInt(1) to GetInt(25), both ends inclusive, become GetInt(6),
				// the same value the constructor uses, rather than the nearest bound.
				if(value<ResourceTable.GetInt(1) || value>ResourceTable.GetInt(25))
					strokeWeight=ResourceTable.GetInt(6);
				else
					strokeWeight=value;
			}
		}

		/// <summary>
		/// Gets or sets the style of a linestring
		/// </summary>
		public IStyle Style
		{
			get
			{
				return style;
			}
			set
			{
				style=value;
			}
		}

		/// <summary>
		/// Constructs a polyline's default display settings
		/// </summary>
		public PolylineDisplaySettings()
		{
			StrokeColor=Color.Red;
			StrokeOpacity=ResourceTable.GetDouble(6);
			StrokeWeight=ResourceTable.GetInt(6);
			Style=new LineDashStyle(DashStyleOption.Solid);
		}

		/// <summary>
		/// Initializes the class' values based on the given values
		/// </summary>
		/// <param name="obj">A reference to another DisplaySettings class, whose settings will be copied</param>
		public void CopyFrom(object obj)
		{
			// Anything that is not a PolylineDisplaySettings, including null, leaves this instance
			// untouched.
			PolylineDisplaySettings polyline=obj as PolylineDisplaySettings;
			if(polyline==null) return;

			// Values go through the setters, so the copied opacity and weight pass the range
			// checks again.
			StrokeColor=polyline.StrokeColor;
			StrokeWeight=polyline.StrokeWeight;
			StrokeOpacity=polyline.StrokeOpacity;

			// A new style is built from the source's Option instead of sharing its Style object. A
			// dash style is handled first and returns early. A style of any other type, or null,
			// keeps this instance's current Style.
			LineDashStyle style=polyline.Style as LineDashStyle;
			LineArrowStyle arrow=polyline.Style as LineArrowStyle;
			if(style!=null)
			{
				Style=new LineDashStyle(style.Option);
				return;
			}

			if(arrow!=null)
				Style=new LineArrowStyle(arrow.Option);
		}

		/// <summary>
		/// Whether to objects are equal
		/// </summary>
		/// <param name="obj">The object to compare to</param>
		/// <returns>True if the objects are the same</returns>
		public override bool Equals(object obj)
		{
			PolylineDisplaySettings polyline=obj as PolylineDisplaySettings;
			if(polyline==null) return false;

			if(this.StrokeColor.Equals(polyline.StrokeColor)==false)
			{
				return false;
			}
			if(this.StrokeWeight!=polyline.StrokeWeight)
			{
				return false;
			}
			// Opacities are compared exactly, so values that differ only by floating-point
			// rounding count as unequal.
			if(this.StrokeOpacity!=polyline.StrokeOpacity)
			{
				return false;
			}
			return this.Style.Equals(polyline.Style);
		}

		/// <summary>
		/// An integer based on contents of the object
		/// </summary>
		/// <returns>An integer based on contents of the object</returns>
		public override int GetHashCode()
		{
			// XOR combines the same members that Equals compares, so two instances Equals reports
			// equal hash alike as long as Style's hash agrees with its own Equals.
			return StrokeColor.GetHashCode()^
				StrokeOpacity.GetHashCode()^
				StrokeWeight.GetHashCode()^
				Style.GetHashCode();
		}
	}
}
