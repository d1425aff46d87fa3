/*
 * Builds the completed-event arguments for place search and place details. Each method hands the
 * raw response text to the result parser, then pairs the parsed output with the status code cast
 * to the status option type.
 */
using System.Collections.Generic;

using Calvobex.GoogleMap.Places.Result;

internal static class PlaceServiceResults
{
    internal static Calvobex.GoogleMap.Places.PlaceSearchServiceCompletedEventArgs BuildSearchCompletedArgs(int statusCode, string input)
    {
        int status = statusCode;

        List<PlaceResult> results = PlaceResultParser.ParsePlaceResults(ResourceTable.GetInt(0), input);

        // The enum cast does no range check, so a code with no named option passes through as its
        // bare number.
        return new Calvobex.GoogleMap.Places.PlaceSearchServiceCompletedEventArgs((PlaceServiceStatusOption)status, results);
    }

    internal static Calvobex.GoogleMap.Places.PlaceDetailsServiceCompletedEventArgs BuildDetailsCompletedArgs(int statusCode, string input)
    {
        int status = statusCode;

        // This follows the search path, except that it parses a single result rather than a list.
        PlaceResult result = PlaceResultParser.ParsePlaceResult(ResourceTable.GetInt(0), input);

        return new Calvobex.GoogleMap.Places.PlaceDetailsServiceCompletedEventArgs((PlaceServiceStatusOption)status, result);
    }
}
