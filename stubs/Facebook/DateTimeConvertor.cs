// Stand-in for the Facebook C# SDK and the Graph API: the SDK's date helper.
using System;
using System.Globalization;

namespace Facebook
{
    public static class DateTimeConvertor
    {
        // UTC in ISO 8601, e.g. 2015-04-30T15:44:18Z (an Unspecified kind counts as local time).
        public static string ToIso8601FormattedDateTime(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }
    }
}
