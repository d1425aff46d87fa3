using System;
using System.Collections.Concurrent;
using System.Globalization;

internal static class RegionCultureChecker
{
    private static readonly ConcurrentDictionary<string, string> RegionCodes = new ConcurrentDictionary<string, string>();
    private static readonly ConcurrentDictionary<string, string> CultureCodes = new ConcurrentDictionary<string, string>();

    internal static bool IsRegionRestricted()
    {
        bool flag = ResourceTable.GetInt(0) != 0;
        try
        {
            string name = RegionInfo.CurrentRegion.Name.Trim();
            string str2 = CultureInfo.CurrentCulture.Name.Trim();
            if (RegionCodes.ContainsKey(name))
            {
                if (!CultureCodes.ContainsKey(str2))
                {
                    flag = ResourceTable.GetInt(1) != 0;
                }
            }
        }
        catch (Exception)
        {
            flag = ResourceTable.GetInt(0) != 0;
        }
        return flag;
    }
}
