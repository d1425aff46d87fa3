/*
 * Rebuilds PlaceResult objects, and through the other parsers every nested object, from a layered
 * delimited text. ParsePlaceResults splits the outer list at its level and parses each item one
 * level deeper. ParsePlaceResult splits an item into exactly one part per ItemOption member and
 * maps each part by position to a PlaceResult property. Nested values go to their own parsers at
 * the next level again, so each depth of nesting is split with its own level.
 */
using System;
using System.Collections.Generic;

internal class PlaceResultParser
{
	#region Fields (1)

	/// <summary>
	/// SIZE is 24 here, one for each ItemOption member, the same as the number of PlaceResult
	/// properties.
	/// </summary>
	private static readonly int SIZE = Enum.GetValues(typeof(ItemOption)).Length;

	#endregion Fields

	#region Enums (1)

	/// <summary>
	/// This order is the text layout: a field's position in the split is its index here, so
	/// inserting, removing or reordering a member shifts every later field and changes the count
	/// every input must have.
	/// </summary>
	private enum ItemOption
	{
		AddressComponents,
		AdrAddress,
		Aspects,
		FormattedAddress,
		FormattedPhoneNumber,
		Geometry,
		HtmlAttributions,
		Icon,
		InternationalPhoneNumber,
		Name,
		OpeningHours,
		PermanentlyClosed,
		Photos,
		PlaceId,
		PlusCode,
		PriceLevel,
		Rating,
		Reviews,
		Types,
		Url,
		UserRatingsTotal,
		UtcOffset,
		Vicinity,
		Website
	}

	#endregion Enums

	#region Methods (2) 

	// Internal Methods (2) 

	/// <summary>
	/// Parse place result.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return <c><see cref="Calvobex.GoogleMap.Places.Result.PlaceResult" /></c> instance.</returns>
	internal static Calvobex.GoogleMap.Places.Result.PlaceResult ParsePlaceResult(int level, string value)
	{
		#region Check

		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		// A result with, say, 23 or 25 parts is rejected whole, since every later position would
		// map to the wrong property.
		if (parts == null ||
		    parts.Length != SIZE)
			return null;

		#endregion Check

		// Strings, flags and numbers are parsed in place with no level, while lists and nested
		// objects get level + 1. Traced from ParsePlaceResults at level 0, a result is split at 1,
		// its geometry at 2, and the location is handed to LatLngText.ParseLatLng at 3.
		return new Calvobex.GoogleMap.Places.Result.PlaceResult
		{
			AddressComponents = AddressComponentParser.ParseComponents(level + 1, parts[(Int32) ItemOption.AddressComponents]),
			AdrAddress = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.AdrAddress]),
			Aspects = PlaceAspectRatingParser.ParseAspectRatings(level + 1, parts[(Int32) ItemOption.Aspects]),
			FormattedAddress = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.FormattedAddress]),
			FormattedPhoneNumber = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.FormattedPhoneNumber]),
			Geometry = PlaceGeometryParser.ParseGeometry(level + 1, parts[(Int32) ItemOption.Geometry]),
			HtmlAttributions = TokenHelper.ParseStringList(level + 1, parts[(Int32) ItemOption.HtmlAttributions]),
			Icon = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.Icon]),
			InternationalPhoneNumber = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.InternationalPhoneNumber]),
			Name = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.Name]),
			OpeningHours = PlaceOpeningHoursParser.ParseOpeningHours(level + 1, parts[(Int32) ItemOption.OpeningHours]),
			PermanentlyClosed = TokenHelper.ParseNullableBool(parts[(Int32) ItemOption.PermanentlyClosed]),
			Photos = PhotoParser.ParsePhotos(level + 1, parts[(Int32) ItemOption.Photos]),
			PlaceId = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.PlaceId]),
			PlusCode = PlusCodeParser.ParsePlusCode(level + 1, parts[(Int32) ItemOption.PlusCode]),
			PriceLevel = PriceLevelConverter.ParsePriceLevel(parts[(Int32) ItemOption.PriceLevel]),
			Rating = TokenHelper.ParseNullableDouble(parts[(Int32) ItemOption.Rating]),
			Reviews = ReviewParser.ParseReviews(level + 1, parts[(Int32) ItemOption.Reviews]),
			Types = TokenHelper.ParseStringList(level + 1, parts[(Int32) ItemOption.Types]),
			Url = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.Url]),
			UserRatingsTotal = TokenHelper.ParseNullableInt(parts[(Int32) ItemOption.UserRatingsTotal]),
			UtcOffset = TokenHelper.ParseNullableInt(parts[(Int32) ItemOption.UtcOffset]),
			Vicinity = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.Vicinity]),
			Website = TokenHelper.NullIfSentinel(parts[(Int32) ItemOption.Website])
		};
	}

	/// <summary>
	/// Parse list of <see cref="Calvobex.GoogleMap.Places.Result.PlaceResult"/> instances.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="value">The value.</param>
	/// <returns>Return list of <c><see cref="Calvobex.GoogleMap.Places.Result.PlaceResult" /></c> instances.</returns>
	internal static List<Calvobex.GoogleMap.Places.Result.PlaceResult> ParsePlaceResults(int level, string value)
	{
		#region Check

		if (value.Equals("") == true)
			return null;

		#endregion Check

		String[] parts = TokenHelper.SplitByToken(level, value);

		#region Check

		// Null or zero parts give null rather than an empty list.
		if (parts == null ||
		    parts.Length == 0)
			return null;

		#endregion Check

		List<Calvobex.GoogleMap.Places.Result.PlaceResult> list = new List<Calvobex.GoogleMap.Places.Result.PlaceResult>();

		foreach (string subvalue in parts)
		{
			Calvobex.GoogleMap.Places.Result.PlaceResult result = ParsePlaceResult(level + 1, subvalue);

			#region Check

			// Bad items are skipped, so the list holds only the results that parsed, and it is
			// empty, not null, when none do.
			if (result == null)
				continue;

			#endregion Check

			list.Add(result);
		}

		return list;
	}

	#endregion Methods 
}
