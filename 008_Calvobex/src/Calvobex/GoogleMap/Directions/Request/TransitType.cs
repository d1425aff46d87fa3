using System;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    ///     <para>
    ///         Specifies any restrictions you have on how and when you want to transit.
    ///         Only used if you have specified Travel Mode to Driving.
    ///     </para>
    /// </summary>
    public class TransitType
    {
        /// <summary>
        ///     <para>
        ///         Specifies a departure time at which to initiate travel.The time you want
        ///         to use for calculating time-based directions, either in the past or future,
        ///         specified in seconds since midnight, January 1, 1970 UTC.
        ///     </para>
        /// </summary>
        public System.DateTime DepartureTime { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies an arrival time at which directions should be calculated. Time
        ///         is specified in seconds since midnight, January 1, 1970 UTC. Note: Either
        ///         the <see cref="TransitType.DepartureTime" /> or the
        ///         Either the <see cref="TransitType.ArrivalTime" /> parameter may be
        ///         specified, but not both.
        ///     </para>
        /// </summary>
        public System.DateTime ArrivalTime { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies an array of transit modes. If a TransitMode is specified, the
        ///         Travel Mode parameter must be set to Transit. If not, the request will fail
        ///         with the status code OVER_QUERY_LIMIT.
        ///     </para>
        /// </summary>
        public System.Collections.Generic.List<Calvobex.GoogleMap.Directions.Request.TransitModeOption> ModeCollection { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies preferences for transit routes.
        ///     </para>
        ///     <para>
        ///         Using this parameter, you can skew which routes are returned when they
        ///         would otherwise be prioritized to prefer fewer transit changes or to
        ///         prefer to walk rather than transit.
        ///     </para>
        /// </summary>
        public Calvobex.GoogleMap.Directions.Request.TransitRoutePreferenceOption? RoutingPreference { get; set; }

        /// <summary>
        ///     Class Constructor
        /// </summary>
        public TransitType()
        {
            this.DepartureTime = DateHelpers.GetBaseDate();
            this.ArrivalTime = DateHelpers.GetBaseDate();
            this.ModeCollection = null;
            this.RoutingPreference = null;
        }
    }
}
