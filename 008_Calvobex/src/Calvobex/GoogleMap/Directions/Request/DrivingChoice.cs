using System;

namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    ///     <para>
    ///         Specifies any restrictions you have on how and when you want to drive.
    ///         Only used if you have specified mode to driving.
    ///     </para>
    /// </summary>
    public class DrivingChoice
    {
        /// <summary>
        ///     <para>
        ///         Specifies a departure time at which to initiate travel.The time can be
        ///         specified in the future by setting the time value. The Transit and
        ///         Driving directions also allow you to specify a departure time in the
        ///         past.
        ///     </para>
        ///     <para>
        ///         Sets the departure time in <see cref="DateTime" /> or "now"
        ///     </para>
        ///     <para>
        ///         Note: If a value is not date in the past, the Transit and Driving
        ///         directions shall default to current time.
        ///     </para>
        /// </summary>
        public System.DateTime DepartureTime { get; set; }

        /// <summary>
        ///     <para>
        ///         Sets the TrafficModelOption value to use when calculating the duration.
        ///     </para>
        /// </summary>
        public Calvobex.GoogleMap.Directions.Request.TrafficModelOption? TrafficModel { get; set; }

        /// <summary>
        ///     Class Constructor
        /// </summary>
        public DrivingChoice()
        {
            this.DepartureTime = System.DateTime.Now;
            this.TrafficModel = null;
        }
    }
}

/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Request.DrivingChoice" />
///     object to and from various other representations.
/// </summary>
internal class DrivingChoiceFormatter
{
    /// <summary>
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.DrivingChoice" /> to string
    /// </summary>
    /// <param name="indexSpan">
    ///     Index of the first
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.DrivingChoice" />'s property
    /// </param>
    /// <param name="item">
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.DrivingChoice" /> to convert
    /// </param>
    /// <returns>
    ///     A string
    ///     <para>Returns an empty string if the source item is null</para>
    /// </returns>
    internal static string FormatDrivingChoice(int indexSpan
        , Calvobex.GoogleMap.Directions.Request.DrivingChoice item)
    {
        if (item is null)
            return string.Empty;

        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append(TimestampCodec.FormatTimestamp(indexSpan + 1, item.DepartureTime));
        stringBuilder.Append(TokenHelper.GetToken(indexSpan));
        stringBuilder.Append(TrafficModelFormatter.FormatTrafficModel(item.TrafficModel));
        return stringBuilder.ToString();
    }
}
