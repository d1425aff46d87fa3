/*
 * Event payload holding the status and parsed result of one directions response; DirectionsService
 * builds one per completion. Both properties have public setters, so a handler can replace either
 * value.
 */
using System;
using Calvobex.GoogleMap.Directions.Results;

namespace Calvobex.GoogleMap.Directions
{
    public class DirectionsServiceCompletedEventArgs : EventArgs
    {
        private DirectionsStatusOption statusAttribute;
        private DirectionsResult resultAttribute;

        public DirectionsStatusOption Status
        {
            get { return (statusAttribute); }
            set { statusAttribute = value; }
        }

        public DirectionsResult Result
        {
            get { return (resultAttribute); }
            set { resultAttribute = value; }
        }

        public DirectionsServiceCompletedEventArgs (DirectionsStatusOption status, DirectionsResult result)
        {
            this.Status = status;
            this.Result = result;
        }
    }
}
