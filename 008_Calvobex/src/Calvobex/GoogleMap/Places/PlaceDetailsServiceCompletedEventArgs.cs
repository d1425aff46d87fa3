/*
 * Carries the outcome of one place-details request to event handlers: a status option and a single
 * parsed place result. Both are set by the constructor and can be replaced later through public
 * setters.
 */
namespace Calvobex.GoogleMap.Places
{
    using System;

    public class PlaceDetailsServiceCompletedEventArgs : EventArgs
    {
        private Calvobex.GoogleMap.Places.Result.PlaceServiceStatusOption status;
        private Calvobex.GoogleMap.Places.Result.PlaceResult result;

        public Calvobex.GoogleMap.Places.Result.PlaceServiceStatusOption Status { get { return status; } set { status = value; } }
        public Calvobex.GoogleMap.Places.Result.PlaceResult Result { get { return result; } set { result = value; } }

        /// <summary>
        /// Both arguments pass through the property setters unchanged, and there is no null check
        /// on the result.
        /// </summary>
        public PlaceDetailsServiceCompletedEventArgs(Calvobex.GoogleMap.Places.Result.PlaceServiceStatusOption status, Calvobex.GoogleMap.Places.Result.PlaceResult result)
        {
            this.Status = status;
            this.Result = result;
        }
    }
}
