/*
 * Forwards place search and place details requests to the map page through a shared
 * RequestDispatcher, and turns the replies back into .NET events. Each Begin method first makes
 * sure the dispatcher's bridge is initialized, then sends the request and returns at once without
 * a result. Results reach callers only when RaisePlaceSearchCompleted or
 * RaisePlaceDetailsCompleted is invoked with a status code and the reply text. PlaceServiceResults
 * then turns these into event arguments.
 */
using System;
using Calvobex.GoogleMap.Places.Search;
using Calvobex.GoogleMap.Places.Search.NearbySearch;
using Calvobex.GoogleMap.Places.Search.TextSearch;

namespace Calvobex.GoogleMap.Places
{
    /// <summary>
    /// Sends place searches and place details requests to the map page and reports the results.
    /// </summary>
    public class PlacesService
    {
        /// <summary>
        /// Set by the internal constructor. Every Begin method goes through its Bridge and Send, so
        /// it must not be null.
        /// </summary>
        private readonly RequestDispatcher parent;

        public event EventHandler<PlaceSearchServiceCompletedEventArgs> PlaceSearchServiceCompleted;

        public event EventHandler<PlaceDetailsServiceCompletedEventArgs> PlaceDetailsServiceCompleted;

        internal PlacesService(RequestDispatcher parent)
        {
            this.parent = parent;
        }

        internal void RaisePlaceSearchCompleted(int status, string resultCollectionDataText)
        {
            // Copying the delegate to a local means that a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException. With no
            // subscribers, the reply text is not parsed at all.
            EventHandler<PlaceSearchServiceCompletedEventArgs> eventHandler = this.PlaceSearchServiceCompleted;
            if (eventHandler == null)
                return;
            eventHandler(this, PlaceServiceResults.BuildSearchCompletedArgs(status, resultCollectionDataText));
        }

        internal void RaisePlaceDetailsCompleted(int status, string resultDataText)
        {
            EventHandler<PlaceDetailsServiceCompletedEventArgs> eventHandler = this.PlaceDetailsServiceCompleted;
            if (eventHandler == null)
                return;
            eventHandler(this, PlaceServiceResults.BuildDetailsCompletedArgs(status, resultDataText));
        }

        public void BeginNearbySearch(NearbySearchBoundsRequest request)
        {
            this.parent.Bridge.EnsureInitialized();
            this.parent.Send(request);
        }

        public void BeginNearbySearch(NearbySearchLocationRadiusRequest request)
        {
            this.parent.Bridge.EnsureInitialized();
            this.parent.Send(request);
        }

        public void BeginTextSearch(TextSearchBoundsRequest request)
        {
            this.parent.Bridge.EnsureInitialized();
            this.parent.Send(request);
        }

        public void BeginTextSearch(TextSearchLocationRadiusRequest request)
        {
            this.parent.Bridge.EnsureInitialized();
            this.parent.Send(request);
        }

        public void BeginPlaceDetails(PlaceDetailsRequest request)
        {
            this.parent.Bridge.EnsureInitialized();
            this.parent.Send(request);
        }
    }
}
