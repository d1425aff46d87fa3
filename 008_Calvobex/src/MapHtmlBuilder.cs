/*
 * Builds one HTML/script string for a map view by joining, in a fixed order, byte-array resources
 * turned into text by EncryptedFile.DecryptToString and short fragments looked up by numeric id
 * through StringDecryptor.DecryptString. Values from IMapOptions, NetworkFlags, the proxy, the
 * language tables and, in debug mode, the cache entry and IP mode are placed between those pieces.
 * The static constructor fixes the order of the twenty middle script blocks once, and
 * BuildMapScript reads them on every call. Because every piece is appended in sequence, moving or
 * dropping one line changes the text the map page receives.
 */
using Calvobex.GoogleMap.Maps;
using Calvobex.GoogleMap.Properties;
using System;

internal static class MapHtmlBuilder
{
    /// <summary>
    /// Holds ByteArray13 through ByteArray32, in that order. BuildMapScript appends them in array
    /// order, so their position here is the order they appear in the output.
    /// </summary>
    private static readonly byte[][] ScriptBodyParts;

    /// <summary>
    /// Runs once, before the first use of the class, so each listed resource is read once and the
    /// same array references are reused by every later build.
    /// </summary>
    static MapHtmlBuilder()
    {
        ScriptBodyParts = new[]
        {
            Resources.ByteArray13,
            Resources.ByteArray14,
            Resources.ByteArray15,
            Resources.ByteArray16,
            Resources.ByteArray17,
            Resources.ByteArray18,
            Resources.ByteArray19,
            Resources.ByteArray20,
            Resources.ByteArray21,
            Resources.ByteArray22,
            Resources.ByteArray23,
            Resources.ByteArray24,
            Resources.ByteArray25,
            Resources.ByteArray26,
            Resources.ByteArray27,
            Resources.ByteArray28,
            Resources.ByteArray29,
            Resources.ByteArray30,
            Resources.ByteArray31,
            Resources.ByteArray32
        };
    }

    /// <summary>
    /// Assembles the whole string in one pass with no branches that return early. The map options,
    /// its DirectionsService and AutoCompleteService, and networkFlags are read directly, so none
    /// of them may be null. Language strings are chosen per column from map.MapLanguage and wrapped
    /// in fixed fragments.
    /// </summary>
    internal static string BuildMapScript(IMapOptions map, NetworkFlags networkFlags, bool IsDebugEnabled, string Proxy, CacheEntry cacheEntry, int GetIPAddressMode)
    {
        var htmlBodyStr = DecryptResource(Resources.ByteArray11);

        // A null or empty Proxy selects the else branch. That branch starts with a different
        // fragment and leaves the proxy out. Both branches close the language value with
        // Text(60093).
        if (!string.IsNullOrEmpty(Proxy))
        {
            htmlBodyStr = string.Concat(new[]
            {
                htmlBodyStr,
                Text(60260),
                Proxy,
                Text(62653),
                LanguageStrings.GetStringForColumn0(map.MapLanguage),
                Text(60093)
            });
        }
        else
        {
            htmlBodyStr = string.Concat(htmlBodyStr, Text(57989), LanguageStrings.GetStringForColumn0(map.MapLanguage), Text(60093));
        }

        htmlBodyStr += DecryptResource(Resources.ByteArray12);
        htmlBodyStr += Text(62907);
        // InvariantCulture keeps the decimal point a dot on every machine, so a latitude of 48.85
        // is written as "48.85" even under a culture that writes "48,85".
        htmlBodyStr += map.MapCenter.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture);
        htmlBodyStr += Text(58739);
        htmlBodyStr += map.MapCenter.Lng.ToString(System.Globalization.CultureInfo.InvariantCulture);
        htmlBodyStr += Text(58223);
        htmlBodyStr += Text(62358);
        htmlBodyStr += map.MapZoom.ToString();
        htmlBodyStr += Text(59533);

        var mapTypeIdOption = map.MapTypeId;
        string mapTypeText;
        switch (mapTypeIdOption)
        {
            case MapTypeIdOption.Roadmap:
                mapTypeText = Text(60274);
                break;
            case MapTypeIdOption.Satellite:
                mapTypeText = Text(60202);
                break;
            case MapTypeIdOption.Hybrid:
                mapTypeText = Text(59933);
                break;
            case MapTypeIdOption.Terrain:
                mapTypeText = Text(61513);
                break;
            // Any value not listed, OpenStreetMap included, gets the same fragment as Roadmap.
            // OpenStreetMap is handled separately by the next line after this text.
            default:
                mapTypeText = Text(60274);
                break;
        }
        htmlBodyStr += mapTypeText;

        // Each option below adds exactly one of two fragments, so the number and order of entries
        // stays the same whatever the settings are.
        htmlBodyStr += map.MapTypeId == MapTypeIdOption.OpenStreetMap ? Text(60036) : Text(62656);
        htmlBodyStr += map.Map45DegreeImageryEnable ? Text(60241) : Text(61447);
        htmlBodyStr += map.MapDoubleClickZoomEnable ? Text(63572) : Text(60694);
        htmlBodyStr += map.MapDraggable ? Text(59169) : Text(58835);
        htmlBodyStr += map.MapKeyboardShortcutsEnable ? Text(57407) : Text(57731);
        htmlBodyStr += map.MapTypeControlEnable ? Text(60066) : Text(61472);
        htmlBodyStr += map.MapOverviewControlEnable ? Text(61186) : Text(62503);
        htmlBodyStr += map.MapPanControlEnable ? Text(61045) : Text(60346);
        htmlBodyStr += map.MapRotateControlEnable ? Text(62528) : Text(62636);
        htmlBodyStr += map.MapScaleControlEnable ? Text(58798) : Text(62222);
        htmlBodyStr += map.MapScrollWheelEnable ? Text(59593) : Text(59027);
        htmlBodyStr += map.MapStreetViewControlEnable ? Text(60230) : Text(63403);
        htmlBodyStr += map.MapZoomControlEnable ? Text(62260) : Text(57397);
        htmlBodyStr += map.MapFullScreenControlEnable ? Text(63126) : Text(60890);
        htmlBodyStr += map.DirectionsService.AutoDisplayRouteEnable ? Text(61169) : Text(63010);
        htmlBodyStr += map.AutoCompleteService.FindAddressEnable ? Text(58447) : Text(59706);
        htmlBodyStr += map.AutoCompleteService.DrawFoundAddressEnable ? Text(60538) : Text(58993);
        htmlBodyStr += map.AutoCompleteService.FindRouteEnable ? Text(60689) : Text(63565);
        htmlBodyStr += map.AutoCompleteService.DrawFoundRouteEnable ? Text(60351) : Text(61389);
        // Network state is written after the map and service switches, in the order online,
        // internet, local access.
        htmlBodyStr += networkFlags.IsOnline ? Text(61050) : Text(61132);
        htmlBodyStr += networkFlags.HasInternet ? Text(57828) : Text(61152);
        htmlBodyStr += networkFlags.HasLocalAccess ? Text(62248) : Text(62293);

        htmlBodyStr += DecryptResource(Resources.ByteArray07);

        // Adds all twenty blocks in the order fixed by the static constructor.
        foreach (var byteArray in ScriptBodyParts)
        {
            htmlBodyStr += DecryptResource(byteArray);
        }

        htmlBodyStr += DecryptResource(Resources.ByteArray10);
        htmlBodyStr = string.Concat(htmlBodyStr, Text(60396), LanguageStrings.GetStringForColumn1(map.MapLanguage), Text(57432));
        htmlBodyStr += DecryptResource(Resources.ByteArray09);

        // The first debug block is placed between ByteArray09 and ByteArray03. Without debug,
        // those two blocks join directly.
        if (IsDebugEnabled)
        {
            htmlBodyStr += Text(58380);
            htmlBodyStr += Text(62089);
        }

        htmlBodyStr += DecryptResource(Resources.ByteArray03);
        // Column 3 and, two lines below, column 2 are each wrapped in the same pair of fragments,
        // 59664 and 63294.
        htmlBodyStr = string.Concat(htmlBodyStr, Text(59664), LanguageStrings.GetStringForColumn3(map.MapLanguage), Text(63294));
        htmlBodyStr += DecryptResource(Resources.ByteArray02);
        htmlBodyStr = string.Concat(htmlBodyStr, Text(59664), LanguageStrings.GetStringForColumn2(map.MapLanguage), Text(63294));
        htmlBodyStr += DecryptResource(Resources.ByteArray06);
        htmlBodyStr = string.Concat(htmlBodyStr, Text(60045), LanguageStrings.GetStringForColumn6(map.MapLanguage), Text(62029));
        htmlBodyStr += DecryptResource(Resources.ByteArray05);
        htmlBodyStr = string.Concat(htmlBodyStr, Text(59201), LanguageStrings.GetStringForColumn12(map.MapLanguage), Text(60950));
        htmlBodyStr = string.Concat(htmlBodyStr, Text(60546), LanguageStrings.GetStringForColumn6(map.MapLanguage), Text(63479));
        htmlBodyStr += DecryptResource(Resources.ByteArray01);
        htmlBodyStr = string.Concat(htmlBodyStr, Text(59201), LanguageStrings.GetStringForColumn18(map.MapLanguage), Text(60950));
        htmlBodyStr = string.Concat(htmlBodyStr, Text(63089), LanguageStrings.GetStringForColumn6(map.MapLanguage), Text(63479));
        htmlBodyStr += DecryptResource(Resources.ByteArray04);
        htmlBodyStr = string.Concat(htmlBodyStr, Text(59201), LanguageStrings.GetStringForColumn14(map.MapLanguage), Text(60950));
        htmlBodyStr += Text(61056);
        htmlBodyStr += Text(62013);
        // These four language entries all end with Text(61927) and differ only in their opening
        // fragment.
        htmlBodyStr = string.Concat(htmlBodyStr, Text(60383), LanguageStrings.GetStringForColumn19(map.MapLanguage), Text(61927));
        htmlBodyStr = string.Concat(htmlBodyStr, Text(58765), LanguageStrings.GetStringForColumn31(map.MapLanguage), Text(61927));
        htmlBodyStr = string.Concat(htmlBodyStr, Text(59499), LanguageStrings.GetStringForColumn20(map.MapLanguage), Text(61927));
        htmlBodyStr = string.Concat(htmlBodyStr, Text(61307), LanguageStrings.GetStringForColumn34(map.MapLanguage), Text(61927));
        htmlBodyStr += Text(63273);
        htmlBodyStr = string.Concat(htmlBodyStr, Text(62176), LanguageStrings.GetStringForColumn17(map.MapLanguage), Text(63084));
        htmlBodyStr += DecryptResource(Resources.ByteArray08);

        // The second debug block adds the cache key and the IP mode after ByteArray08. Its closing
        // fragment depends on the mode: a mode of 2 or more appends Text(58939), and 0 or 1
        // appends Text(63032).
        if (IsDebugEnabled)
        {
            htmlBodyStr += Text(63412);
            htmlBodyStr += Text(63701);
            htmlBodyStr += CacheEntryExtensions.ToKey(cacheEntry);
            htmlBodyStr += Text(62391);
            htmlBodyStr += GetIPAddressMode.ToString();
            htmlBodyStr += GetIPAddressMode > 1 ? Text(58939) : Text(63032);
            htmlBodyStr += Text(62826);
        }

        // These two fragments are always the last text, with or without debug.
        htmlBodyStr += Text(61789);
        htmlBodyStr += Text(57757);

        return htmlBodyStr;
    }

    /// <summary>
    /// Requires a non-null array. It passes a fresh copy of the bytes, so anything the decryptor
    /// does to its input never reaches the arrays kept in ScriptBodyParts, which are reused on
    /// later builds.
    /// </summary>
    private static string DecryptResource(byte[] resource)
    {
        var byteBodyArray = new byte[resource.Length];
        Array.Copy(resource, byteBodyArray, byteBodyArray.Length);
        return EncryptedFile.DecryptToString(byteBodyArray);
    }

    /// <summary>
    /// The same id always yields the same fragment, so repeated ids such as 59664, 60950 and 61927
    /// reuse one piece of text.
    /// </summary>
    private static string Text(int id)
    {
        return StringDecryptor.DecryptString("", id);
    }
}
