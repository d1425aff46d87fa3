using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.Events;
using Point = System.Windows.Point;
#region Namespaces

#endregion

namespace Calvobex.GoogleMap.DataLayers.Wpf
{
	/// <summary>
	/// Represents the class for arguments for the DataFeatureClick event.
	/// </summary>
	public class DataFeatureMouseClickRoutedEventArgs : System.Windows.RoutedEventArgs
	{
		private DataFeature _DataFeature;

		/// <summary>
		/// Get or Set the DataFeature.
		/// </summary>
		public DataFeature DataFeature
		{
			get
			{
				return _DataFeature;
			}

			set
			{
				_DataFeature = value;
			}
		}

		private int _DataFeatureIndex;

		/// <summary>
		/// Get or Set the DataFeatureIndex.
		/// </summary>
		public int DataFeatureIndex
		{
			get
			{
				return _DataFeatureIndex;
			}

			set
			{
				_DataFeatureIndex = value;
			}
		}

		private Point _Position;

		/// <summary>
		/// Get or Set the Pixel X/Y Position on the screen.
		/// </summary>
		public Point Position
		{
			get
			{
				return _Position;
			}

			set
			{
				_Position = value;
			}
		}

		private GeoData.LatLng _Location;

		/// <summary>
		/// Get or Set the current Geographical Location.
		/// </summary>
		public GeoData.LatLng Location
		{
			get
			{
				return _Location;
			}

			set
			{
				_Location = value;
			}
		}

		private Calvobex.GoogleMap.Events.MouseButtonOption _Button;

		/// <summary>
		/// Get or Set the MouseButton.
		/// </summary>
		public Calvobex.GoogleMap.Events.MouseButtonOption Button
		{
			get
			{
				return _Button;
			}

			set
			{
				_Button = value;
			}
		}

		public DataFeatureMouseClickRoutedEventArgs(DataFeature dataFeature, int dataFeatureIndex, Point position, GeoData.LatLng location, Calvobex.GoogleMap.Events.MouseButtonOption button, System.Windows.RoutedEvent rEvt)
			: base(rEvt)
		{
			this.DataFeature = dataFeature;
			this.DataFeatureIndex = dataFeatureIndex;
			this.Position = position;
			this.Location = location;
			this.Button = button;
		}
	}
}
