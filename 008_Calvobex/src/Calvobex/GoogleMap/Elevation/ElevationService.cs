/*
 * Starts elevation requests through a parent sender and reports results by raising
 * ElevationServiceCompleted. The Begin methods return nothing; results arrive only when
 * RaiseCompleted is called with a status code and result text.
 */
using System;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Elevation
{
    /// <summary>
    /// Requests elevations from the map page and reports the results.
    /// </summary>
    public class ElevationService
    {
        private readonly ElevationRequestSender parent;

        public event EventHandler<ElevationServiceCompletedEventArgs> ElevationServiceCompleted;

        internal ElevationService(ElevationRequestSender parent)
        {
            this.parent = parent;
        }

        internal void RaiseCompleted(int status, string resultCollectionDataText)
        {
            // The handler is copied first, so an unsubscribe on another thread between the null
            // check and the call can't turn it null. With no subscribers, the result text is never
            // parsed.
            EventHandler<ElevationServiceCompletedEventArgs> eventHandler = this.ElevationServiceCompleted;
            if (eventHandler == null)
                return;
            List<ElevationResult> results = ElevationResultParser.ParseResults(0, resultCollectionDataText);
            eventHandler(this, new ElevationServiceCompletedEventArgs((ElevationStatusOption)status, results));
        }

        public void BeginLocationElevation(LocationElevationRequest request)
        {
            // Initialization runs before every request, so the client is ready before the parent
            // sends anything.
            this.parent.Client.EnsureInitialized();
            this.parent.RequestLocationElevation(request);
        }

        public void BeginPathElevation(PathElevationRequest request)
        {
            this.parent.Client.EnsureInitialized();
            this.parent.RequestPathElevation(request);
        }
    }
}
