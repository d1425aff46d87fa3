/*
 * Carries the outcome of one autocomplete lookup, a position, formatted address and query status,
 * from the service to its AutoCompleteEnd subscribers.
 */
namespace Calvobex.GoogleMap.AutoComplete
{
    using GeoData;
    using Places;
    using System;

    public class AutoCompleteEndEventArgs : EventArgs
    {
        #region Props

        public LatLng Location { get; set; }

        public string FormattedAddress { get; set; }

        public PlacesQueryStatusOption Status { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Values are stored as given, with no checks.
        /// </summary>
        public AutoCompleteEndEventArgs(LatLng location, string formattedAddress, PlacesQueryStatusOption status)
        {
            Location = location;
            Status = status;
            FormattedAddress = formattedAddress;
        }

        #endregion
    }
}
