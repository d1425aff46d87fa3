/*
 * Sends directions requests and mirrors auto-display settings through a DispatchWrapper
 * controller, then raises an event when a response arrives. Until the controller's Dispatch is
 * initialized, the two properties only read and write local fields. After that, reads refresh the
 * fields from the controller. The action methods call EnsureInitialized before forwarding, so
 * calling any of them can start initialization.
 */
using System;
using Calvobex.GoogleMap.Directions.Request;
using Calvobex.GoogleMap.Directions.Results;

namespace Calvobex.GoogleMap.Directions
{
    public class DirectionsService
    {
        public event System.EventHandler<DirectionsServiceCompletedEventArgs> DirectionsServiceCompleted;
        
        /// <summary>
        /// The single controller behind every read and write; the two fields below cache its values
        /// while its Dispatch is not initialized.
        /// </summary>
        private readonly DispatchWrapper controllerAttribute;
        private bool autoDisplayRoute;
        private Int32 autoDisplayedRouteCount;
        
        internal DirectionsService(DispatchWrapper controller)
        {
            this.controllerAttribute = controller;
            this.autoDisplayRoute = true;
            this.autoDisplayedRouteCount = 0;
        }

        /// <summary>
        /// Returns without parsing when nothing is subscribed. Otherwise it parses the response
        /// JSON, casts the raw int status to DirectionsStatusOption and raises
        /// DirectionsServiceCompleted with this service as sender.
        /// </summary>
        internal void RaiseCompleted(int status, String responseJsonData)
        {
            System.EventHandler<DirectionsServiceCompletedEventArgs> handler = this.DirectionsServiceCompleted;
            if (handler == null) return;
            DirectionsResult result = DirectionsResultParser.ParseResult(0, responseJsonData);
            DirectionsServiceCompletedEventArgs args = new DirectionsServiceCompletedEventArgs((DirectionsStatusOption)status, result);
            this.DirectionsServiceCompleted(this, args);
        }
        
        /// <summary>
        /// A value set before initialization stays local and is returned unchanged until the
        /// dispatch is initialized. From then on, every get overwrites the field with ReadFlag and
        /// every set is written through with WriteFlag.
        /// </summary>
        public bool AutoDisplayRouteEnable { get
        {
            if (this.controllerAttribute.Dispatch.IsInitialized) 
            { this.autoDisplayRoute = this.controllerAttribute.ReadFlag(); }
            return (this.autoDisplayRoute);
        } set
        {
            this.autoDisplayRoute = value;
            if (this.controllerAttribute.Dispatch.IsInitialized) 
            { this.controllerAttribute.WriteFlag(this.autoDisplayRoute); }
        } }
        
        /// <summary>
        /// Starts at 0 and is refreshed from ReadCount on each get once the dispatch is
        /// initialized.
        /// </summary>
        public Int32 AutoDisplayedRouteCount { get
        {
            if (this.controllerAttribute.Dispatch.IsInitialized) { this.autoDisplayedRouteCount = this.controllerAttribute.ReadCount(); }
            return (this.autoDisplayedRouteCount);
        } }
        
        public void RemoveAllAutoDisplayedRoutes()
        {
            this.controllerAttribute.Dispatch.EnsureInitialized();
            this.controllerAttribute.Reset();
        }

        /// <summary>
        /// The index is forwarded as is through WriteCount after initialization, with no range
        /// check here.
        /// </summary>
        public void RemoveAutoDisplayedRoute(int index)
        {
            this.controllerAttribute.Dispatch.EnsureInitialized();
            this.controllerAttribute.WriteCount(index);
        }

        public void BeginDirectionsService(DirectionsRequest directionsRequest)
        {
            this.controllerAttribute.Dispatch.EnsureInitialized();
            this.controllerAttribute.SendDirectionsRequest(directionsRequest);
        }
    }
}
