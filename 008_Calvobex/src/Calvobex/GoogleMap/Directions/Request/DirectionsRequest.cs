using System;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    ///     https://developers.google.com/maps/documentation/directions/intro
    /// </summary>
    public class DirectionsRequest
    {
        /// <summary>
        ///     <para>the starting point for calculating directions</para>
        /// </summary>
        public Calvobex.GoogleMap.Directions.Request.ILocation Origin { get; set; }

        /// <summary>
        ///     <para>the ending point for calculating directions</para>
        /// </summary>
        public Calvobex.GoogleMap.Directions.Request.ILocation Destination { get; set; }

        /// <summary>
        ///     <para>The travel mode for how the directions should be computed</para>
        /// </summary>
        public Calvobex.GoogleMap.Directions.TravelModeOption TravelMode { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies an array of transit modes. If a TransitMode is specified, the
        ///         <see cref="DirectionsRequest.TravelMode" /> parameter must be set to
        ///         Transit. If not, the request will fail with the status code
        ///         <see cref="DirectionsResponse.OverDailyLimit" />.
        ///     </para>
        /// </summary>
        public Calvobex.GoogleMap.Directions.Request.TransitType TransitType { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies any restrictions you have on how and when you want to drive.
        ///         Only used if you have specified
        ///         <see cref="DirectionsRequest.TravelMode" /> to Driving.
        ///     </para>
        /// </summary>
        public Calvobex.GoogleMap.Directions.Request.DrivingChoice DrivingChoice { get; set; }

        /// <summary>
        ///     Unit used when displaying distance
        /// </summary>
        public Calvobex.GoogleMap.Maps.UnitSystemOption? UnitSystem { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies an array of intermediate locations to include along the route
        ///         between the origin and destination points as waypoints. Directions are
        ///         calculated showing the travel routes between each subsequent waypoint in
        ///         the array. Waypoints affect the route just as if you had entered a trip's
        ///         origin, destination, and departure time into Google Maps.
        ///     </para>
        ///     <para>
        ///         To bias the outcome of a route to pass through certain points, you can
        ///         also use waypoints. This means that the API attempts to identify a route
        ///         that also touches these points. To do this, you can prefix your address
        ///         with a "via:" or "stopover:" to prefer or indicate a stopover.
        ///     </para>
        ///     <para>
        ///         For example - a waypoint magenta "via:College Ave, Rochester, NY"
        ///         attempts to coax the driving route to reconnect with Main Street after it
        ///         crosses the river.
        ///     </para>
        /// </summary>
        public System.Collections.Generic.List<Calvobex.GoogleMap.Directions.Request.IWayPoint> WayPointCollection { get; set; }

        /// <summary>
        ///     <para>
        ///         By default, the Directions service calculates a directions route without
        ///         optimizing the order in which waypoints are specified. You can instruct the
        ///         Directions service to optimize the provided route by prepending
        ///         "optimize:true" to the first waypoint which will be reordered in the most
        ///         efficient order.
        ///     </para>
        ///     <para>
        ///         If you instruct the Directions service to optimize the order of waypoints,
        ///         you must pass true if you want the service to optimize your route.
        ///     </para>
        ///     <para>
        ///         Note: This option is available for near by location
        ///     </para>
        /// </summary>
        public bool? OptimizeWaypoints { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies whether the Directions service may provide more than one route
        ///         alternative in the response. If ture, specifying waypoints will disable
        ///         this behavior.
        ///     </para>
        /// </summary>
        public bool? ProvideRouteAlternatives { get; set; }

        /// <summary>
        ///     <para>
        ///         Indicates that the calculated route(s) should avoid highways. For
        ///         directions requests that do not use transit as the travel mode,
        ///         highways_enabled specifies that calculated route(s) should prefer or
        ///         avoid highways. If set to false, the API calculates route(s) that favor
        ///         highways. Otherwise, the API calculates route(s) that prefer to avoid
        ///         highways.
        ///     </para>
        /// </summary>
        public bool? AvoidHighways { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies whether the calculated route(s) should avoid toll roads/bridges
        ///         where possible. For directions requests that do not use transit as the
        ///         travel mode, tolls_enabled specifies that calculated route(s) should
        ///         prefer or avoid tolls. If true, the API calculates route(s) that avoid
        ///         tolls.
        ///     </para>
        /// </summary>
        public bool? AvoidTolls { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies whether the calculated route(s) should avoid ferries where
        ///         possible. Only supported for bike route requests. If set to false, the API
        ///         calculates route(s) that favor ferries. Otherwise, the API calculates
        ///         route(s) that prefer to avoid ferries.
        ///     </para>
        /// </summary>
        public bool? AvoidFerries { get; set; }

        /// <summary>
        ///     <para>
        ///         Specifies the Country code (ccTLD) used to bias results.
        ///     </para>
        ///     <para>
        ///         Used to format the geocoded results so that they're more relevant for the
        ///         country that the user is in. For example, a search for "Vicksburg" would
        ///         result in an address format of "Vicksburg", "MS" for the U.S. being biased,
        ///         for example, and "Vicksburg, Vicksburg" for Brazil being biased.
        ///     </para>
        ///     <para>
        ///         Can be used to distinguish between locations with very similar or identical
        ///         names, such as a "Toledo" region canyon.
        ///     </para>
        ///     <para>
        ///         Accepts a country code top-level domain (ccTLD) - a two-character value.
        ///     </para>
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        ///     Class constructor
        /// </summary>
        public DirectionsRequest()
        {
            this.Origin = null;
            this.Destination = null;
            this.WayPointCollection = null;
            this.TransitType = null;
            this.DrivingChoice = null;
            this.UnitSystem = null;
            this.TravelMode = Calvobex.GoogleMap.Directions.TravelModeOption.Driving;
            this.ProvideRouteAlternatives = null;
            this.OptimizeWaypoints = null;
            this.AvoidHighways = null;
            this.AvoidTolls = null;
            this.AvoidFerries = null;
            this.Region = null;
        }

        /// <summary>
        ///     Validates all properties to see if they conform to Google's standard.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        ///     Origin
        ///     <para>or</para>
        ///     Destination
        ///     <para>or</para>
        ///     <para>WayPoint's Location</para>
        ///     <para>
        ///         is not a <see cref="Calvobex.GoogleMap.Directions.Request.LatLngLocation" />
        ///         or
        ///         <see cref="Calvobex.GoogleMap.Directions.Request.AddressLocation" />.
        ///     </para>
        ///     <para>DrivingChoice DepartureTime</para>
        ///     <para>is a past time.</para>
        /// </exception>
        public void Validate()
        {
            Calvobex.GoogleMap.Directions.Request.LatLngLocation originLatLng = this.Origin as Calvobex.GoogleMap.Directions.Request.LatLngLocation;
            Calvobex.GoogleMap.Directions.Request.AddressLocation originAddress = this.Origin as Calvobex.GoogleMap.Directions.Request.AddressLocation;
            if (originLatLng is null)
            {
                if (originAddress is null)
                {
                    throw new System.ArgumentException(
                        Properties.Text.ErrorInvalidLocation);
                }
            }

            Calvobex.GoogleMap.Directions.Request.LatLngLocation destinationLatLng = this.Destination as Calvobex.GoogleMap.Directions.Request.LatLngLocation;
            Calvobex.GoogleMap.Directions.Request.AddressLocation destinationAddress = this.Destination as Calvobex.GoogleMap.Directions.Request.AddressLocation;
            if (destinationLatLng is null)
            {
                if (destinationAddress is null)
                {
                    throw new System.ArgumentException(
                        Properties.Text.ErrorInvalidLocation);
                }
            }

            if (this.WayPointCollection != null)
            {
                foreach (Calvobex.GoogleMap.Directions.Request.IWayPoint item in this.WayPointCollection)
                {
                    Calvobex.GoogleMap.Directions.Request.LatLngWayPoint latLngWayPoint = item as Calvobex.GoogleMap.Directions.Request.LatLngWayPoint;
                    Calvobex.GoogleMap.Directions.Request.AddressWayPoint addressWayPoint = item as Calvobex.GoogleMap.Directions.Request.AddressWayPoint;

                    if (latLngWayPoint is null)
                    {
                        if (addressWayPoint is null)
                        {
                            throw new System.ArgumentException(
                                Properties.Text.ErrorInvalidWayPoint);
                        }
                    }
                }
            }

            if (this.DrivingChoice != null)
            {
                System.TimeSpan time = this.DrivingChoice.DepartureTime - System.DateTime.Now;
                if (time.TotalSeconds < 0)
                {
                    throw new System.ArgumentException(
                        Properties.Text.ErrorDrivingChoiceDepartureTime);
                }
            }
        }
    }
}

/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Request.DirectionsRequest" />
///     object to and from various other representations.
/// </summary>
internal class DirectionsRequestFormatter
{
    /// <summary>
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.DirectionsRequest" /> to string
    /// </summary>
    /// <param name="indexSpan">
    ///     Index of the first
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.DirectionsRequest" />'s property
    /// </param>
    /// <param name="item">
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.DirectionsRequest" /> to convert
    /// </param>
    /// <returns>
    ///     A string
    ///     <para>Returns an empty string if the source item is null</para>
    /// </returns>
    internal static string FormatDirectionsRequest(int indexSpan
        , Calvobex.GoogleMap.Directions.Request.DirectionsRequest item)
    {
        if (item is null)
            return string.Empty;

        string word = TokenHelper.GetToken(indexSpan);
        int childSpan = indexSpan + 1;
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append(LocationFormatter.FormatLocation(childSpan, item.Origin));
        stringBuilder.Append(word);
        stringBuilder.Append(LocationFormatter.FormatLocation(childSpan, item.Destination));
        stringBuilder.Append(word);
        stringBuilder.Append(TravelModeFormatter.FormatTravelMode(item.TravelMode));
        stringBuilder.Append(word);
        stringBuilder.Append(TransitFormatter.FormatTransit(childSpan, item.TransitType));
        stringBuilder.Append(word);
        stringBuilder.Append(DrivingChoiceFormatter.FormatDrivingChoice(childSpan, item.DrivingChoice));
        stringBuilder.Append(word);
        stringBuilder.Append(UnitSystemHelper.FormatUnitSystem(item.UnitSystem));
        stringBuilder.Append(word);
        stringBuilder.Append(WayPointFormatter.FormatWayPoints(childSpan, item.WayPointCollection));
        stringBuilder.Append(word);
        stringBuilder.Append(TokenHelper.FormatNullableBool(item.OptimizeWaypoints));
        stringBuilder.Append(word);
        stringBuilder.Append(TokenHelper.FormatNullableBool(item.ProvideRouteAlternatives));
        stringBuilder.Append(word);
        stringBuilder.Append(TokenHelper.FormatNullableBool(item.AvoidHighways));
        stringBuilder.Append(word);
        stringBuilder.Append(TokenHelper.FormatNullableBool(item.AvoidTolls));
        stringBuilder.Append(word);
        stringBuilder.Append(TokenHelper.FormatNullableBool(item.AvoidFerries));
        stringBuilder.Append(word);
        stringBuilder.Append(TokenHelper.FormatString(item.Region));
        return stringBuilder.ToString();
    }
}
