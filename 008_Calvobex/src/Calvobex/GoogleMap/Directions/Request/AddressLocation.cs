namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    ///     Geocoded address
    /// </summary>
    public class AddressLocation : ILocation
    {
        /// <summary>
        ///     <para>Text Address</para>
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        ///     Class constructor
        /// </summary>
        /// <param name="address">
        ///     <para>Text Address</para>
        /// </param>
        public AddressLocation(string address)
        {
            this.Address = address;
        }
    }
}

/// <summary>
///     Provides a type converter to convert <see cref="Calvobex.GoogleMap.Directions.Request.AddressLocation" />
///     objects to and from various other representations.
/// </summary>
internal class AddressLocationFormatter
{
    /// <summary>
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.AddressLocation" />to string
    /// </summary>
    /// <param name="item">
    ///     <see cref="Calvobex.GoogleMap.Directions.Request.AddressLocation" /> to convert
    /// </param>
    /// <returns>
    ///     A string
    ///     if successful.  Returns an empty string if source is null
    /// </returns>
    internal static string FormatAddressLocation(Calvobex.GoogleMap.Directions.Request.AddressLocation item)
    {
        return item != null ? TokenHelper.FormatString(item.Address) : string.Empty;
    }
}
