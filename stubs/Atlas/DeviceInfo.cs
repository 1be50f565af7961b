// Stands in for the atlas SDK's device information: the country is the machine's region.
using System.Globalization;

namespace atlas.OnlineLibsUtils
{
    public class DeviceInfo
    {
        public static string GetCountryCode()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }
    }
}
