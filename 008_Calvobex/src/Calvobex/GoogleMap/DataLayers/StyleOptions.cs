namespace Calvobex.GoogleMap.DataLayers
{
	/// <summary>
	/// Options that control how data is styled (Point, Polygon, etc.)
	/// </summary>
	public class StyleOptions
	{
		private Calvobex.GoogleMap.DisplaySettings.Color _FillColor;

		/// <summary>
		/// Get or set the Fill Color. Default is Black.
		/// </summary>
		public Calvobex.GoogleMap.DisplaySettings.Color FillColor
		{
			get
			{
				return _FillColor;
			}

			set
			{
				_FillColor = value;
			}
		}

		private double _FillOpacity;

		/// <summary>
		/// Get or set the Fill Opacity.
		/// </summary>
		public double FillOpacity
		{
			get
			{
				return _FillOpacity;
			}

			set
			{
				_FillOpacity = value;
			}
		}

		private Calvobex.GoogleMap.DisplaySettings.Color _StrokeColor;

		/// <summary>
		/// Get or set the Stroke Color. Default is Black.
		/// </summary>
		public Calvobex.GoogleMap.DisplaySettings.Color StrokeColor
		{
			get
			{
				return _StrokeColor;
			}

			set
			{
				_StrokeColor = value;
			}
		}

		private double _StrokeOpacity;

		/// <summary>
		/// Get or set the Stroke Opacity.
		/// </summary>
		public double StrokeOpacity
		{
			get
			{
				return _StrokeOpacity;
			}

			set
			{
				_StrokeOpacity = value;
			}
		}

		private int _StrokeWeight;

		/// <summary>
		/// Get or set the width of the stroke pixels. (For a point it represents the size of the pin, for other shapes strokeWeight represents the line thickness in pixels.)
		/// </summary>
		public int StrokeWeight
		{
			get
			{
				return _StrokeWeight;
			}

			set
			{
				_StrokeWeight = value;
			}
		}

		public StyleOptions()
		{
			this.FillColor = Calvobex.GoogleMap.DisplaySettings.Color.Black;
			this.StrokeWeight = ResourceTable.GetInt(2);
			this.FillOpacity = ResourceTable.GetDouble(26);
			this.StrokeColor = Calvobex.GoogleMap.DisplaySettings.Color.Black;
			this.StrokeOpacity = ResourceTable.GetDouble(6);
		}
	}
}
