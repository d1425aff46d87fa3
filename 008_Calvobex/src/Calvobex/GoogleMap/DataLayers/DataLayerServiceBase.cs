/*
 * Keeps the on or off state of the traffic, transit and bicycling map layers in local fields that
 * are synced with the map through _MapView. While the map client is initialized, each getter
 * reloads its field from the map and each setter pushes the new value to it. Before then, a setter
 * only stores the value, and a getter returns the last value stored, or false.
 */
namespace Calvobex.GoogleMap.DataLayers
{
	/// <summary>
	/// Base class of DataLayerService.
	/// </summary>
	public abstract class DataLayerServiceBase
	{
		/// <summary>
		/// Link to the map; every layer getter and setter first checks its Client.IsInitialized.
		/// </summary>
		private readonly BridgeSettings _MapView;

		bool _TrafficLayerEnable = false;

		/// <summary>
		/// Is Traffic Layer enable?
		/// </summary>
		public bool TrafficLayerEnable
		{
			get
			{
				if(_MapView.Client.IsInitialized)
					_TrafficLayerEnable = _MapView.GetTrafficLayerEnable();

				return _TrafficLayerEnable;
			}
			// The field is written first so the value is kept even when the map cannot take it
			// yet.
			set
			{
				_TrafficLayerEnable = value;

				if(_MapView.Client.IsInitialized)
					_MapView.SetTrafficLayerEnable(_TrafficLayerEnable);
			}
		}

		bool _TransitLayerEnable = false;

		/// <summary>
		/// Is Transit Layer enable?
		/// </summary>
		public bool TransitLayerEnable
		{
			get
			{
				if(_MapView.Client.IsInitialized)
					_TransitLayerEnable = _MapView.GetTransitLayerEnable();

				return _TransitLayerEnable;
			}
			set
			{
				_TransitLayerEnable = value;

				if(_MapView.Client.IsInitialized)
					_MapView.SetTransitLayerEnable(_TransitLayerEnable);
			}
		}

		bool _BicyclingLayerEnable = false;

		/// <summary>
		/// Is Bicycling Layer enable?
		/// </summary>
		public bool BicyclingLayerEnable
		{
			get
			{
				if(_MapView.Client.IsInitialized)
					_BicyclingLayerEnable = _MapView.GetBicyclingLayerEnable();

				return _BicyclingLayerEnable;
			}
			set
			{
				_BicyclingLayerEnable = value;

				if(_MapView.Client.IsInitialized)
					_MapView.SetBicyclingLayerEnable(value);
			}
		}

		internal DataLayerServiceBase(BridgeSettings mapView, DataLayer dataLayer)
		{
			_MapView = mapView;
		}
	}
}
