/*
 * Builds a grid of strings with one row per ELanguage value and one column per text slot, then
 * hands out single cells through thirteen internal getters. The static constructor fills a local
 * array cell by cell through Put, storing the result of StringDecryptor.DecryptString for each
 * text and key, and assigns it to table only after the last write. Every getter goes through
 * Lookup, which takes the row from the language's numeric value and sends the getter's fixed
 * column number through ResourceTable.GetInt. The runtime runs the static constructor once, before
 * the first getter call, so all reads see the finished grid.
 */
using System.Linq;
using Calvobex.GoogleMap.Languages;

/// <summary>
/// Every member is internal or private, so only code in the same assembly can read these strings,
/// and only through the getters.
/// </summary>
internal static class LanguageStrings
{
    /// <summary>
    /// Rows are indexed by language and columns by the mapped column number, and any cell the
    /// constructor never fills stays null. The field is readonly and written only at the end of the
    /// static constructor, so after type initialization it is only read.
    /// </summary>
    private static readonly object[,] table;

    /// <summary>
    /// The cast has no range check and accepts any ELanguage value, defined or not; a number
    /// outside the grid's first dimension makes the array access in Lookup throw
    /// IndexOutOfRangeException.
    /// </summary>
    private static int ToIndex(ELanguage language)
    {
        return (int)language;
    }

    /// <summary>
    /// The row comes straight from the enum value, whereas the column goes through
    /// ResourceTable.GetInt. The getters' numbers are therefore inputs to that mapping, not raw
    /// array indexes. The string cast returns null for an unfilled cell instead of throwing.
    /// </summary>
    private static string Lookup(ELanguage language, int column)
    {
        return (string)table[ToIndex(language), ResourceTable.GetInt(column)];
    }

    /// <summary>
    /// Each getter passes the same column number that the constructor passes to Put for that slot.
    /// This keeps getter and stored column in step; a getter whose number matched no Put call would
    /// return null for every language.
    /// </summary>
    internal static string GetStringForColumn0(ELanguage language)
    {
        return Lookup(language, 0);
    }

    internal static string GetStringForColumn1(ELanguage language)
    {
        return Lookup(language, 1);
    }

    /// <summary>
    /// Getters follow the same column order as the Put calls in each constructor group (0, 1, 3, 2,
    /// 6, 12, ...), not numeric order. Adding a slot means adding a getter here and one Put per row
    /// group below.
    /// </summary>
    internal static string GetStringForColumn3(ELanguage language)
    {
        return Lookup(language, 3);
    }

    internal static string GetStringForColumn2(ELanguage language)
    {
        return Lookup(language, 2);
    }

    internal static string GetStringForColumn6(ELanguage language)
    {
        return Lookup(language, 6);
    }

    internal static string GetStringForColumn12(ELanguage language)
    {
        return Lookup(language, 12);
    }

    internal static string GetStringForColumn18(ELanguage language)
    {
        return Lookup(language, 18);
    }

    internal static string GetStringForColumn14(ELanguage language)
    {
        return Lookup(language, 14);
    }

    internal static string GetStringForColumn19(ELanguage language)
    {
        return Lookup(language, 19);
    }

    internal static string GetStringForColumn31(ELanguage language)
    {
        return Lookup(language, 31);
    }

    internal static string GetStringForColumn20(ELanguage language)
    {
        return Lookup(language, 20);
    }

    internal static string GetStringForColumn34(ELanguage language)
    {
        return Lookup(language, 34);
    }

    internal static string GetStringForColumn17(ELanguage language)
    {
        return Lookup(language, 17);
    }

    /// <summary>
    /// Both row and column go through ResourceTable.GetInt here, whereas Lookup maps only the
    /// column. Each text is transformed once, during type initialization, so getters return the
    /// stored result without calling DecryptString again. An exception from DecryptString or an
    /// out-of-range index ends the static constructor.
    /// </summary>
    private static void Put(object[,] values, int row, int column, string text, int key)
    {
        values[ResourceTable.GetInt(row), ResourceTable.GetInt(column)] = StringDecryptor.DecryptString(text, key);
    }

    /// <summary>
    /// Runs once, on first access to any LanguageStrings member. Because it fills a local and
    /// assigns table last, no reader can see a half-filled grid. If any Put throws, the runtime
    /// reports a TypeInitializationException on that access and on every later one, so the getters
    /// stay unusable for the life of the application domain.
    /// </summary>
    static LanguageStrings()
    {
        // The grid has ResourceTable.GetInt(44) rows by ResourceTable.GetInt(15) columns. Every
        // mapped row and column used by Put, and every row and column read by Lookup, has to fall
        // inside these bounds, or the write or read throws IndexOutOfRangeException.
        object[,] values = new object[ResourceTable.GetInt(44), ResourceTable.GetInt(15)];
        // Each group of thirteen consecutive calls fills one row. It writes the same thirteen
        // column numbers the getters read, in the same order as the getters.
        Put(values, 0, 0, "\0", 59856);
        Put(values, 0, 1, "", 59351);
        Put(values, 0, 3, "", 58234);
        Put(values, 0, 2, "", 57973);
        Put(values, 0, 6, "", 62460);
        Put(values, 0, 12, "", 59785);
        Put(values, 0, 18, "", 62471);
        Put(values, 0, 14, "", 57838);
        Put(values, 0, 19, "", 57812);
        Put(values, 0, 31, "", 58334);
        Put(values, 0, 20, "", 63279);
        Put(values, 0, 34, "", 58364);
        Put(values, 0, 17, "", 59422);
        Put(values, 1, 0, "", 63704);
        Put(values, 1, 1, "", 58858);
        Put(values, 1, 3, "", 60309);
        Put(values, 1, 2, "", 60782);
        Put(values, 1, 6, "", 57538);
        Put(values, 1, 12, "", 59780);
        Put(values, 1, 18, "", 60849);
        Put(values, 1, 14, "", 63070);
        Put(values, 1, 19, "", 60963);
        Put(values, 1, 31, "", 61149);
        Put(values, 1, 20, "", 61378);
        Put(values, 1, 34, "", 61361);
        Put(values, 1, 17, "", 58282);
        // Row groups are not in numeric order (0, 1, 3, 2, ...). This does no harm because every
        // call passes a different row and column pair. A repeated pair would let the later call
        // overwrite the earlier cell.
        Put(values, 3, 0, "", 59179);
        Put(values, 3, 1, "", 62536);
        Put(values, 3, 3, "", 58790);
        Put(values, 3, 2, "", 63434);
        Put(values, 3, 6, "", 61149);
        Put(values, 3, 12, "", 62805);
        Put(values, 3, 18, "", 57979);
        Put(values, 3, 14, "", 60507);
        Put(values, 3, 19, "", 59540);
        Put(values, 3, 31, "", 60008);
        Put(values, 3, 20, "", 61378);
        Put(values, 3, 34, "", 61361);
        Put(values, 3, 17, "", 57514);
        Put(values, 2, 0, "", 62734);
        Put(values, 2, 1, "", 63537);
        Put(values, 2, 3, "", 60022);
        Put(values, 2, 2, "", 63062);
        Put(values, 2, 6, "", 59622);
        Put(values, 2, 12, "", 61499);
        Put(values, 2, 18, "", 61324);
        Put(values, 2, 14, "", 59676);
        Put(values, 2, 19, "", 62513);
        Put(values, 2, 31, "", 61588);
        Put(values, 2, 20, "", 62910);
        Put(values, 2, 34, "", 60651);
        Put(values, 2, 17, "", 61014);
        Put(values, 6, 0, "", 62244);
        Put(values, 6, 1, "", 59922);
        Put(values, 6, 3, "", 57852);
        Put(values, 6, 2, "", 61999);
        Put(values, 6, 6, "", 59659);
        Put(values, 6, 12, "", 61499);
        Put(values, 6, 18, "", 60557);
        Put(values, 6, 14, "", 59646);
        Put(values, 6, 19, "", 61406);
        Put(values, 6, 31, "", 58773);
        Put(values, 6, 20, "", 62910);
        Put(values, 6, 34, "", 61967);
        Put(values, 6, 17, "", 61360);
        // This group passes the same keys as the row 6 group for every column except 0. Changing a
        // key in one of these two groups does not change the other.
        Put(values, 12, 0, "", 63320);
        Put(values, 12, 1, "", 59922);
        Put(values, 12, 3, "", 57852);
        Put(values, 12, 2, "", 61999);
        Put(values, 12, 6, "", 59659);
        Put(values, 12, 12, "", 61499);
        Put(values, 12, 18, "", 60557);
        Put(values, 12, 14, "", 59646);
        Put(values, 12, 19, "", 61406);
        Put(values, 12, 31, "", 58773);
        Put(values, 12, 20, "", 62910);
        Put(values, 12, 34, "", 61967);
        Put(values, 12, 17, "", 61360);
        Put(values, 18, 0, "", 62035);
        Put(values, 18, 1, "", 59749);
        Put(values, 18, 3, "", 62100);
        Put(values, 18, 2, "", 61919);
        Put(values, 18, 6, "", 62952);
        Put(values, 18, 12, "", 62991);
        Put(values, 18, 18, "", 63258);
        Put(values, 18, 14, "", 58212);
        Put(values, 18, 19, "", 62580);
        Put(values, 18, 31, "", 59953);
        Put(values, 18, 20, "", 62910);
        Put(values, 18, 34, "", 63415);
        Put(values, 18, 17, "", 58912);
        Put(values, 14, 0, "", 60589);
        Put(values, 14, 1, "", 59921);
        Put(values, 14, 3, "", 62168);
        Put(values, 14, 2, "", 62832);
        Put(values, 14, 6, "", 59268);
        Put(values, 14, 12, "", 59420);
        Put(values, 14, 18, "", 62933);
        Put(values, 14, 14, "", 62898);
        Put(values, 14, 19, "", 59233);
        Put(values, 14, 31, "", 62254);
        Put(values, 14, 20, "", 62910);
        Put(values, 14, 34, "", 60423);
        Put(values, 14, 17, "", 62255);
        Put(values, 19, 0, "", 59592);
        Put(values, 19, 1, "", 57411);
        Put(values, 19, 3, "", 57924);
        Put(values, 19, 2, "", 61637);
        Put(values, 19, 6, "", 59272);
        Put(values, 19, 12, "", 61499);
        Put(values, 19, 18, "", 61324);
        Put(values, 19, 14, "", 62475);
        Put(values, 19, 19, "", 59875);
        Put(values, 19, 31, "", 57468);
        Put(values, 19, 20, "", 62910);
        Put(values, 19, 34, "", 58816);
        Put(values, 19, 17, "", 59691);
        Put(values, 31, 0, "", 60508);
        Put(values, 31, 1, "", 63256);
        Put(values, 31, 3, "", 60590);
        Put(values, 31, 2, "", 59785);
        Put(values, 31, 6, "", 63514);
        Put(values, 31, 12, "", 62615);
        Put(values, 31, 18, "", 59374);
        Put(values, 31, 14, "", 58756);
        Put(values, 31, 19, "", 62572);
        Put(values, 31, 31, "", 60307);
        Put(values, 31, 20, "", 59385);
        Put(values, 31, 34, "", 61825);
        Put(values, 31, 17, "", 58571);
        Put(values, 20, 0, "", 57614);
        Put(values, 20, 1, "", 60499);
        Put(values, 20, 3, "", 57607);
        Put(values, 20, 2, "", 60463);
        Put(values, 20, 6, "", 59830);
        Put(values, 20, 12, "", 60399);
        Put(values, 20, 18, "", 62054);
        Put(values, 20, 14, "", 59415);
        Put(values, 20, 19, "", 63297);
        Put(values, 20, 31, "", 58101);
        Put(values, 20, 20, "", 59286);
        Put(values, 20, 34, "", 57758);
        Put(values, 20, 17, "", 63636);
        Put(values, 34, 0, "", 58970);
        Put(values, 34, 1, "", 62969);
        Put(values, 34, 3, "", 63316);
        Put(values, 34, 2, "", 62097);
        Put(values, 34, 6, "", 58441);
        Put(values, 34, 12, "", 61807);
        Put(values, 34, 18, "", 58487);
        Put(values, 34, 14, "", 61895);
        Put(values, 34, 19, "", 57587);
        Put(values, 34, 31, "", 61084);
        Put(values, 34, 20, "", 57620);
        Put(values, 34, 34, "", 60133);
        Put(values, 34, 17, "", 62800);
        Put(values, 17, 0, "", 60602);
        Put(values, 17, 1, "", 61384);
        Put(values, 17, 3, "", 58109);
        Put(values, 17, 2, "", 58109);
        Put(values, 17, 6, "", 62328);
        Put(values, 17, 12, "", 58485);
        Put(values, 17, 18, "", 62610);
        Put(values, 17, 14, "", 58458);
        Put(values, 17, 19, "", 58905);
        Put(values, 17, 31, "", 58179);
        Put(values, 17, 20, "", 63160);
        Put(values, 17, 34, "", 58713);
        Put(values, 17, 17, "", 58816);
        // The constructor writes 25 row groups in all, 325 cells. An ELanguage value whose row is
        // never written here gets null from every getter rather than an exception, as long as its
        // number is inside the grid.
        Put(values, 15, 0, "", 58405);
        Put(values, 15, 1, "", 60832);
        Put(values, 15, 3, "", 62979);
        Put(values, 15, 2, "", 59392);
        Put(values, 15, 6, "", 58838);
        Put(values, 15, 12, "", 58021);
        Put(values, 15, 18, "", 59387);
        Put(values, 15, 14, "", 59846);
        Put(values, 15, 19, "", 61501);
        Put(values, 15, 31, "", 61780);
        Put(values, 15, 20, "", 60552);
        Put(values, 15, 34, "", 63512);
        Put(values, 15, 17, "", 59765);
        // Rows 35 to 40 follow one another here, but row 10 comes only after row 40 and row 23
        // comes last. A group's position says nothing about its row number, so search by row value
        // when editing a language.
        Put(values, 35, 0, "", 60568);
        Put(values, 35, 1, "", 62670);
        Put(values, 35, 3, "", 58583);
        Put(values, 35, 2, "", 59254);
        Put(values, 35, 6, "", 62475);
        Put(values, 35, 12, "", 63296);
        Put(values, 35, 18, "", 62401);
        Put(values, 35, 14, "", 59757);
        Put(values, 35, 19, "", 58965);
        Put(values, 35, 31, "", 62453);
        Put(values, 35, 20, "", 62278);
        Put(values, 35, 34, "", 59609);
        Put(values, 35, 17, "", 62463);
        Put(values, 36, 0, "", 60460);
        Put(values, 36, 1, "", 63269);
        Put(values, 36, 3, "", 60727);
        Put(values, 36, 2, "", 59034);
        Put(values, 36, 6, "", 60911);
        Put(values, 36, 12, "", 58416);
        Put(values, 36, 18, "", 63730);
        Put(values, 36, 14, "", 60567);
        Put(values, 36, 19, "", 59546);
        Put(values, 36, 31, "", 60345);
        Put(values, 36, 20, "", 62710);
        Put(values, 36, 34, "", 61328);
        Put(values, 36, 17, "", 59590);
        Put(values, 37, 0, "", 63533);
        Put(values, 37, 1, "", 60329);
        Put(values, 37, 3, "", 63454);
        Put(values, 37, 2, "", 58645);
        Put(values, 37, 6, "", 62399);
        Put(values, 37, 12, "", 58009);
        Put(values, 37, 18, "", 63285);
        Put(values, 37, 14, "", 61875);
        Put(values, 37, 19, "", 58514);
        Put(values, 37, 31, "", 59597);
        Put(values, 37, 20, "", 62910);
        Put(values, 37, 34, "", 59640);
        Put(values, 37, 17, "", 57598);
        Put(values, 38, 0, "", 61231);
        Put(values, 38, 1, "", 62760);
        Put(values, 38, 3, "", 60022);
        Put(values, 38, 2, "", 62579);
        Put(values, 38, 6, "", 60296);
        Put(values, 38, 12, "", 61499);
        Put(values, 38, 18, "", 61359);
        Put(values, 38, 14, "", 58441);
        Put(values, 38, 19, "", 58555);
        Put(values, 38, 31, "", 62909);
        Put(values, 38, 20, "", 62999);
        Put(values, 38, 34, "", 60651);
        Put(values, 38, 17, "", 58691);
        Put(values, 39, 0, "", 58403);
        Put(values, 39, 1, "", 59630);
        Put(values, 39, 3, "", 63224);
        Put(values, 39, 2, "", 60541);
        Put(values, 39, 6, "", 62226);
        Put(values, 39, 12, "", 58939);
        Put(values, 39, 18, "", 58731);
        Put(values, 39, 14, "", 61014);
        Put(values, 39, 19, "", 58041);
        Put(values, 39, 31, "", 63283);
        Put(values, 39, 20, "", 60552);
        Put(values, 39, 34, "", 61034);
        Put(values, 39, 17, "", 63530);
        Put(values, 40, 0, "", 62119);
        Put(values, 40, 1, "", 60975);
        Put(values, 40, 3, "", 58758);
        Put(values, 40, 2, "", 57805);
        Put(values, 40, 6, "", 58592);
        Put(values, 40, 12, "", 57867);
        Put(values, 40, 18, "", 59709);
        Put(values, 40, 14, "", 59590);
        Put(values, 40, 19, "", 61488);
        Put(values, 40, 31, "", 59455);
        Put(values, 40, 20, "", 60417);
        Put(values, 40, 34, "", 63393);
        Put(values, 40, 17, "", 63512);
        Put(values, 10, 0, "", 62659);
        Put(values, 10, 1, "", 61998);
        Put(values, 10, 3, "", 63113);
        Put(values, 10, 2, "", 58732);
        Put(values, 10, 6, "", 62624);
        Put(values, 10, 12, "", 60639);
        Put(values, 10, 18, "", 62933);
        Put(values, 10, 14, "", 61014);
        Put(values, 10, 19, "", 62088);
        Put(values, 10, 31, "", 57446);
        Put(values, 10, 20, "", 60066);
        Put(values, 10, 34, "", 57463);
        Put(values, 10, 17, "", 59994);
        Put(values, 41, 0, "", 60136);
        Put(values, 41, 1, "", 61465);
        Put(values, 41, 3, "", 60117);
        Put(values, 41, 2, "", 57963);
        Put(values, 41, 6, "", 61124);
        Put(values, 41, 12, "", 61499);
        Put(values, 41, 18, "", 62108);
        Put(values, 41, 14, "", 58578);
        Put(values, 41, 19, "", 57511);
        Put(values, 41, 31, "", 61588);
        Put(values, 41, 20, "", 61683);
        Put(values, 41, 34, "", 60308);
        Put(values, 41, 17, "", 62479);
        Put(values, 42, 0, "", 59604);
        Put(values, 42, 1, "", 59062);
        Put(values, 42, 3, "", 59863);
        Put(values, 42, 2, "", 60658);
        Put(values, 42, 6, "", 62708);
        Put(values, 42, 12, "", 61457);
        Put(values, 42, 18, "", 62239);
        Put(values, 42, 14, "", 58708);
        Put(values, 42, 19, "", 61089);
        Put(values, 42, 31, "", 57396);
        Put(values, 42, 20, "", 61600);
        Put(values, 42, 34, "", 61560);
        Put(values, 42, 17, "", 61279);
        Put(values, 43, 0, "", 60604);
        Put(values, 43, 1, "", 58862);
        Put(values, 43, 3, "", 60731);
        Put(values, 43, 2, "", 61028);
        Put(values, 43, 6, "", 62720);
        Put(values, 43, 12, "", 62475);
        Put(values, 43, 18, "", 59604);
        Put(values, 43, 14, "", 61193);
        Put(values, 43, 19, "", 57766);
        Put(values, 43, 31, "", 62027);
        Put(values, 43, 20, "", 58778);
        Put(values, 43, 34, "", 58262);
        Put(values, 43, 17, "", 61222);
        // This is the last row group; row 23 sits after rows 41 to 43. Any new language row must
        // be added before the assignment below, or its cells would not be in the published grid.
        Put(values, 23, 0, "", 57824);
        Put(values, 23, 1, "", 61081);
        Put(values, 23, 3, "", 57746);
        Put(values, 23, 2, "", 62284);
        Put(values, 23, 6, "", 61264);
        Put(values, 23, 12, "", 58568);
        Put(values, 23, 18, "", 58597);
        Put(values, 23, 14, "", 60901);
        Put(values, 23, 19, "", 59371);
        Put(values, 23, 31, "", 60175);
        Put(values, 23, 20, "", 61706);
        Put(values, 23, 34, "", 60219);
        Put(values, 23, 17, "", 60092);
        // The readonly field is set once, after all writes, and no member of this class writes the
        // array again. Lookup can therefore read it without locking.
        table = values;
    }
}
