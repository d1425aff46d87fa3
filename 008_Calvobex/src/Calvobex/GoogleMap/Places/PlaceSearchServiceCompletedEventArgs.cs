/*
 * Carries the outcome of one place-search request to event handlers: a status option and a list of
 * parsed place results. Both are set by the constructor and can be replaced through public
 * setters.
 */
namespace Calvobex.GoogleMap.Places
{
    using System;
    using System.Collections.Generic;

    public class PlaceSearchServiceCompletedEventArgs : EventArgs
    {
        private Calvobex.GoogleMap.Places.Result.PlaceServiceStatusOption status;
        private List<Calvobex.GoogleMap.Places.Result.PlaceResult> results;

        public Calvobex.GoogleMap.Places.Result.PlaceServiceStatusOption Status {  get { return status; } set { status = value; } }
        public List<Calvobex.GoogleMap.Places.Result.PlaceResult> Results { get { return results; } set { results = value; } }

        /// <summary>
        /// Only the list reference is stored, so later changes the caller makes to that list show
        /// through Results. A null list stays null.
        /// </summary>
        public PlaceSearchServiceCompletedEventArgs(Calvobex.GoogleMap.Places.Result.PlaceServiceStatusOption status, List<Calvobex.GoogleMap.Places.Result.PlaceResult> results)
        {
            this.Status = status;
            this.Results = results;
        }
    }
}
