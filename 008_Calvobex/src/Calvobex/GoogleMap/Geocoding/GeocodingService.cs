/*
 * Public entry point for geocoding. Each Begin method first makes sure the bridge holder is
 * initialized, then hands the request to the internal GeocodingRequestSender, which sends it on.
 * Results come back separately through the internal Raise methods, which parse the returned text
 * into GeocoderResult objects and publish them through the GeocodingCompleted or
 * ReverseGeocodingCompleted event. If no handler is subscribed at that moment, the result text is
 * dropped without being parsed, so callers should subscribe before starting a request.
 */
using Calvobex.GoogleMap.Geocoding.Requests;
using Calvobex.GoogleMap.Geocoding.Results;
using System;
using System.Collections.Generic;


namespace Calvobex.GoogleMap.Geocoding
{
    public class GeocodingService
    {
        private readonly GeocodingRequestSender parent;

        public event EventHandler<GeocodingCompletedEventArgs> GeocodingCompleted;

        public event EventHandler<ReverseGeocodingCompletedEventArgs> ReverseGeocodingCompleted;

        internal GeocodingService(GeocodingRequestSender parent)
        {
          this.parent = parent;
        }

        internal void RaiseGeocodingCompleted(int status, string resultCollectionDataText)
        {
          EventHandler<GeocodingCompletedEventArgs> eventHandler = this.GeocodingCompleted;

          if (eventHandler == null)
          {
            return;
          }

          List<GeocoderResult> resultCollection = GeocoderResultParser.ParseResults(0, resultCollectionDataText);
          // The int status is cast to GeocoderStatusOption without a range check, so an unknown
          // code gives an undefined enum value rather than an error.
          this.GeocodingCompleted(this, new GeocodingCompletedEventArgs((GeocoderStatusOption) status, resultCollection));
        }

        internal void RaiseReverseGeocodingCompleted(int status, string resultCollectionDataText)
        {
          EventHandler<ReverseGeocodingCompletedEventArgs> eventHandler = this.ReverseGeocodingCompleted;

          if (eventHandler == null)
          {
            return;
          }

          List<GeocoderResult> resultCollection = GeocoderResultParser.ParseResults(0, resultCollectionDataText);
          this.ReverseGeocodingCompleted(this, new ReverseGeocodingCompletedEventArgs((GeocoderStatusOption) status, resultCollection));
        }

        public void BeginGeocoding(GeocoderAddressRequest request)
        {
          this.parent.Holder.EnsureInitialized();
          this.parent.BeginGeocoding(request);
        }

        public void BeginReverseGeocoding(GeocoderLocationRequest request)
        {
          this.parent.Holder.EnsureInitialized();
          // Overload resolution on the request type picks the sender method for location requests,
          // and the place-id overload below picks its own sender method in the same way.
          this.parent.BeginGeocoding(request);
        }

        public void BeginReverseGeocoding(GeocoderPlaceIdRequest request)
        {
          this.parent.Holder.EnsureInitialized();
          this.parent.BeginGeocoding(request);
        }
    }
}
