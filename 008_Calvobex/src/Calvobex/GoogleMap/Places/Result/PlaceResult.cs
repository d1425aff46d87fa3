using System.Collections.Generic;

using Calvobex.GoogleMap.Geocoding;

namespace Calvobex.GoogleMap.Places.Result
{
	/// <summary>
	/// Place result.
	/// </summary>
	public class PlaceResult
	{
		/// <summary>
		/// The address components for this place.
		/// </summary>
		public List<GeocoderAddressComponent> AddressComponents { get; set; }
		/// <summary>
		/// The address as microformat.
		/// </summary>
		public string AdrAddress { get; set; }
		/// <summary>
		/// The aspects.
		/// </summary>
		public List<PlaceAspectRating> Aspects { get; set; }
		/// <summary>
		/// The formatted address.
		/// </summary>
		public string FormattedAddress { get; set; }
		/// <summary>
		/// The formatted phone number.
		/// </summary>
		public string FormattedPhoneNumber { get; set; }
		/// <summary>
		/// The geometry.
		/// </summary>
		public PlaceGeometry Geometry { get; set; }
		/// <summary>
		/// The html attributions.
		/// </summary>
		public List<string> HtmlAttributions { get; set; }
		/// <summary>
		/// The icon.
		/// </summary>
		public string Icon { get; set; }
		/// <summary>
		/// The international phone number.
		/// </summary>
		public string InternationalPhoneNumber { get; set; }
		/// <summary>
		/// The name.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// The opening hours.
		/// </summary>
		public PlaceOpeningHours OpeningHours { get; set; }
		/// <summary>
		/// A value of true indicates that the place has permanently closed.
		/// </summary>
		public bool? PermanentlyClosed { get; set; }
		/// <summary>
		/// The photos.
		/// </summary>
		public List<PlacePhoto> Photos { get; set; }
		/// <summary>
		/// The place id.
		/// </summary>
		public string PlaceId { get; set; }
		/// <summary>
		/// The plus code.
		/// </summary>
		public PlacePlusCode PlusCode { get; set; }
		/// <summary>
		/// The price level.
		/// </summary>
		public PriceLevelOption? PriceLevel { get; set; }
		/// <summary>
		/// The rating.
		/// </summary>
		public double? Rating { get; set; }
		/// <summary>
		/// The reviews.
		/// </summary>
		public List<PlaceReview> Reviews { get; set; }
		/// <summary>
		/// An array of feature types describing the given result.
		/// </summary>
		public List<string> Types { get; set; }
		/// <summary>
		/// URL of the official Google page for this place.
		/// </summary>
		public string Url { get; set; }
		/// <summary>
		/// The total number of reviews, with or without text.
		/// </summary>
		public int? UserRatingsTotal { get; set; }
		/// <summary>
		/// The number of minutes this place’s current timezone is offset from UTC.
		/// </summary>
		public int? UtcOffset { get; set; }
		/// <summary>
		/// The vicinity.
		/// </summary>
		public string Vicinity { get; set; }
		/// <summary>
		/// The website.
		/// </summary>
		public string Website { get; set; }
	}
}
