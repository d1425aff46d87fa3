#region Namespaces
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Point = System.Windows.Point;
#endregion

namespace Calvobex.GoogleMap.DataLayers.Wpf
{
	/// <summary>
	/// Represents the methods that will handle the DataFeatureAdded event of the DataLayerService.
	/// </summary>
	public class DataFeatureRoutedEventArgs : System.Windows.RoutedEventArgs
	{
		private DataFeature _DataFeature;

		/// <summary>
		/// Get or Set the DataFeature argument.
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

		public DataFeatureRoutedEventArgs(DataFeature dataFeature, System.Windows.RoutedEvent rEvt)
			: base(rEvt)
		{
			this.DataFeature = dataFeature;
		}
	}
}
