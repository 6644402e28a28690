// Stand-in for the third-party PreciseLocale plug-in (not its code): only GetRegion, which GPCTools
// calls. It answers the region of this machine's locale: the current culture's region, else the part
// of LANG between '_' and '.' or '@' (en_GB.UTF-8 gives GB), else null. Left out: the plug-in's
// other locale queries and its native iOS and Android parts.
using System;
using System.Globalization;

public class PreciseLocale
{
    public static string GetRegion()
    {
        string culture = CultureInfo.CurrentCulture.Name;
        if (culture.Contains("-"))
        {
            return new RegionInfo(culture).Name;
        }
        string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
        int start = lang.IndexOf('_') + 1;
        if (start <= 0)
        {
            return null;
        }
        int end = lang.IndexOfAny(new[] { '.', '@' }, start);
        return end < 0 ? lang.Substring(start) : lang.Substring(start, end - start);
    }
}
