/*
 * Holds a rectangle's stroke color, opacity and weight plus its fill color and opacity. The
 * opacity and weight setters swap out-of-range input for fixed fallbacks. The constructor and
 * CopyFrom both assign through those setters, so every stored value has passed the same checks.
 * Equals compares all five members, and GetHashCode XORs the same five, so instances that compare
 * equal hash equally.
 */
using System;
using System.Drawing;

namespace Calvobex.GoogleMap.DisplaySettings
{
	/// <summary>
	/// Object that keeps track of the display settings for a rectangle. Settings that can updated are the stroke color, stroke opacity and stroke thickness, as well as fill color and fill opacity.
	/// </summary>
	public class RectangleDisplaySettings : DisplaySettings.IDisplaySettings
	{
		private double strokeOpacity;
		private int strokeWeight;
		private double fillOpacity;
		private Color strokeColor;
		private Color fillColor;

		/// <summary>
		/// Gets or sets the color of the rectangle stroke
		/// </summary>
		public Color StrokeColor
		{
			get
			{
				return strokeColor;
			}
			set
			{
				strokeColor=value;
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
				// A stroke opacity below GetDouble(1) or above GetDouble(6) becomes GetDouble(6),
				// the upper bound itself, instead of the nearest bound.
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
				// A weight outside GetInt(1) to GetInt(25) inclusive becomes GetInt(6), matching
				// the constructor's default weight.
				if(value<ResourceTable.GetInt(1) || value>ResourceTable.GetInt(25))
					strokeWeight=ResourceTable.GetInt(6);
				else
					strokeWeight=value;
			}
		}

		/// <summary>
		/// Gets or sets the fill color of the rectangle
		/// </summary>
		public Color FillColor
		{
			get
			{
				return fillColor;
			}
			set
			{
				fillColor=value;
			}
		}

		/// <summary>
		/// Gets or sets the fills color's opacity; a value outside the allowed range resets it to the default
		/// </summary>
		public double FillOpacity
		{
			get
			{
				return fillOpacity;
			}
			set
			{
				// The accepted range is the same as for StrokeOpacity, GetDouble(1) to
				// GetDouble(6). An out-of-range fill opacity falls back to GetDouble(9), the
				// constructor's default fill opacity, not to GetDouble(6).
				if(value<ResourceTable.GetDouble(1) || value>ResourceTable.GetDouble(6))
					fillOpacity=ResourceTable.GetDouble(9);
				else
					fillOpacity=value;
			}
		}

		/// <summary>
		/// Constructs a rectangle's default display settings
		/// </summary>
		public RectangleDisplaySettings()
		{
			StrokeColor=Color.LightCyan;
			StrokeOpacity=ResourceTable.GetDouble(6);
			FillOpacity=ResourceTable.GetDouble(9);
			StrokeWeight=ResourceTable.GetInt(6);
			FillColor=Color.LightCyan;
		}

		/// <summary>
		/// Initializes the class' values based on the given values
		/// </summary>
		/// <param name="obj">A reference to another DisplaySettings class, whose settings will be copied</param>
		public void CopyFrom(object obj)
		{
			// A null argument or any other type is ignored, and all current values stay as they
			// were.
			RectangleDisplaySettings rect=obj as RectangleDisplaySettings;
			if(rect==null) return;

			// Copying through the setters reruns the range checks on the three numeric values; the
			// colors are taken as they are.
			StrokeColor=rect.StrokeColor;
			FillColor=rect.FillColor;
			StrokeWeight=rect.StrokeWeight;
			StrokeOpacity=rect.StrokeOpacity;
			FillOpacity=rect.FillOpacity;
		}

		/// <summary>
		/// Whether to objects are equal
		/// </summary>
		/// <param name="obj">The object to compare to</param>
		/// <returns>True if the objects are the same</returns>
		public override bool Equals(object obj)
		{
			RectangleDisplaySettings rect=obj as RectangleDisplaySettings;
			if(rect==null) return false;

			// Any single mismatch returns false at once. Opacities are compared as exact doubles,
			// so rounding differences make instances unequal.
			if(this.StrokeColor.Equals(rect.StrokeColor)==false || this.StrokeOpacity!=rect.StrokeOpacity)
			{
				return false;
			}
			if(this.StrokeWeight!=rect.StrokeWeight)
			{
				return false;
			}
			if(this.FillColor.Equals(rect.FillColor)==false)
			{
				return false;
			}
			return this.FillOpacity==rect.FillOpacity;
		}

		/// <summary>
		/// An integer based on contents of the object
		/// </summary>
		/// <returns>An integer based on contents of the object</returns>
		public override int GetHashCode()
		{
			return StrokeColor.GetHashCode()^
				StrokeOpacity.GetHashCode()^
				StrokeWeight.GetHashCode()^
				FillColor.GetHashCode()^
				FillOpacity.GetHashCode();
		}
	}
}
