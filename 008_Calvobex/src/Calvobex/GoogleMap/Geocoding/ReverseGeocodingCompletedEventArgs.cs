/*
 * Event data for a finished reverse geocoding call, with the same shape as
 * GeocodingCompletedEventArgs: a status and the parsed result list, both settable after
 * construction. The list is held by reference, so one handler's changes are seen by later
 * handlers.
 */
using Calvobex.GoogleMap.Geocoding.Results;
using System;
using System.Collections.Generic;


namespace Calvobex.GoogleMap.Geocoding
{
    public class ReverseGeocodingCompletedEventArgs : EventArgs
    {
        private GeocoderStatusOption status;
        private List<GeocoderResult> resultCollection;

        public GeocoderStatusOption Status
        {
          get
          {
            return this.status;
          }
          set
          {
            this.status = value;
          }
        }

        public List<GeocoderResult> ResultCollection
        {
          get
          {
            return this.resultCollection;
          }
          set
          {
            this.resultCollection = value;
          }
        }

        public ReverseGeocodingCompletedEventArgs(GeocoderStatusOption status, List<GeocoderResult> resultCollection)
        {
          this.Status = status;
          this.ResultCollection = resultCollection;
        }
    }
}
