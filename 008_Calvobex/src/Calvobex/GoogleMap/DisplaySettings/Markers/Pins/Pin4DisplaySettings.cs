/*
 * Describes a pin marker that adds a post color to the base pin settings. A static constructor
 * precomputes one anchor point per marker size. Copying, equality, hashing and the settings string
 * all include the post color, so icons that differ only in post color are told apart. Draw paints
 * a gradient-filled circle with a border and a solid post rectangle below it, sized from the
 * marker size tables.
 */
using system = System;
using System.Drawing.Drawing2D;
using Calvobex.GoogleMap.DisplaySettings;

namespace Calvobex.GoogleMap.DisplaySettings.Markers.Pins {
	public class Pin4DisplaySettings : PinDisplaySettings {
		#region [Delegates/Events/Fields/Properties]
		private static system.Drawing.Point[] anchorPointsBySize;
		private Color postColor;

		public Color PostColor {
			get { return postColor; }
			set { postColor = value; }
		}

		/// <summary>
		/// The array is sized by the number of enum values and indexed by each value's integer, so
		/// the values must run from zero without gaps. Each anchor is half the radius on both axes,
		/// truncated: a radius of 21 gives 10.5, which becomes (10, 10).
		/// </summary>
		static Pin4DisplaySettings() {
			var values = system.Enum.GetValues(typeof(EMarkerSize));
			anchorPointsBySize = new system.Drawing.Point[values.Length];
			foreach (EMarkerSize es in values) {
				double v = MarkerMetrics.GetRadius(es) / 2.0;
				anchorPointsBySize[(int)es] = new system.Drawing.Point((int)v, (int)v);
			}
		}
		#endregion

		#region [Ctor/Dtor]
		public Pin4DisplaySettings() : base(StringDecryptor.DecryptString("", 63552), Color.Orange) {
			// Every new instance starts with a gray post; CopyFrom may replace it later.
			PostColor = Color.Gray;
		}
		#endregion

		#region [Methods]
		internal static system.Drawing.Point GetAnchorPoint(EMarkerSize a) {
			return anchorPointsBySize[(int)a];
		}

		/// <summary>
		/// Input that is null or not a Pin4DisplaySettings is ignored entirely: neither the base
		/// fields nor the post color are copied.
		/// </summary>
		public override void CopyFrom(object obj) {
			Pin4DisplaySettings other = obj as Pin4DisplaySettings;
			if (other == null) {
				return;
			}
			base.CopyFrom(obj);
			PostColor = other.PostColor;
		}

		public override bool Equals(object obj) {
			Pin4DisplaySettings other = obj as Pin4DisplaySettings;
			if (other == null) {
				return false;
			}
			if (base.Equals(obj) != true) {
				return false;
			}
			return PostColor.Equals(other.PostColor);
		}

		public override int GetHashCode() {
			return base.GetHashCode() ^ PostColor.GetHashCode();
		}

		/// <summary>
		/// The result is the base string followed by the post color's hex form, so two settings
		/// that differ only in post color give different strings.
		/// </summary>
		internal override string BuildSettingsString() {
			var sb = new system.Text.StringBuilder();
			sb.Append(base.BuildSettingsString());
			sb.Append(PostColor.ToHtmlHex());
			return sb.ToString();
		}

		/// <summary>
		/// The circle's top-left corner is at border/2, its diameter is width minus two borders,
		/// and the pen of width border is centred on the outline. The post is centred horizontally,
		/// starts at width - border and ends at the bottom edge, height. With width 20, height 34,
		/// border 2 and post width 4, the circle spans 1 to 17 (18 with the pen), and the post is x
		/// 8, y 18, 16 tall, ending at 34.
		/// </summary>
		internal override void Draw(system.Drawing.Graphics graphics) {
			double width = MarkerMetrics.GetRadius(Size);
			double height = MarkerMetrics.GetOffset(Size);
			double postWidth = PinOffsetTable.GetOffsetZ(Size);
			double border = PinOffsetTable.GetOffsetX(Size);
			double diameter = width - border * 2.0;

			using (var path = new GraphicsPath()) {
				path.AddEllipse((float)(border / 2.0), (float)(border / 2.0), (float)diameter, (float)diameter);
				using (var brush = new PathGradientBrush(path)) {
					// The gradient runs from white at the circle's centre to FillColor at its
					// edge.
					brush.CenterColor = Color.ConvertToDrawingColor(Color.White);
					brush.SurroundColors = new system.Drawing.Color[] { Color.ConvertToDrawingColor(FillColor) };
					graphics.FillPath(brush, path);
				}
				using (var pen = new system.Drawing.Pen(Color.ConvertToDrawingColor(BorderColor), (float)border)) {
					graphics.DrawPath(pen, path);
				}
			}
			using (var post = new system.Drawing.SolidBrush(Color.ConvertToDrawingColor(PostColor))) {
				graphics.FillRectangle(post, (float)(width / 2.0 - postWidth / 2.0), (float)(width - border), (float)postWidth, (float)(height - width + border));
			}
		}
		#endregion
	}
}
