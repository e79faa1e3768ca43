/*
 * String extensions for invariant-culture formatting and parsing, plus a compact duration
 * formatter. Because parsing ignores the current culture, "1.5".ToFloat() returns 1.5 on any
 * locale.
 */
namespace SelviTor.Utility
{
  using System;
  using System.Globalization;
  using UnityEngine;

  public static class Str
  {
    public static string Format ( this string format , params object [] parms )
    {
      return String.Format ( CultureInfo.InvariantCulture , format , parms );
    }

    public static string Form ( this string format , params object [] parms )
    {
      // Form is another name for Format and gives the same result.
      return format . Format ( parms );
    }

    /// <summary>
    /// True for null as for "", like the ids' IsEmpty for a text read from the data.
    /// </summary>
    public static bool IsEmpty ( this string s )
    {
      return String.IsNullOrEmpty ( s );
    }

    public static int ToInt ( this string s )
    {
      try
      {
        return Int32.Parse ( s , CultureInfo.InvariantCulture );
      }
      catch ( FormatException e )
      {
        // Only FormatException is wrapped, with the bad text added, so "abc" yields a message
        // ending in s='abc'. OverflowException and ArgumentNullException pass through unchanged.
        throw new FormatException ( "{0} s='{1}'" . Format ( e.Message , s ) );
      }
    }

    public static long ToLong ( this string s )
    {
      try
      {
        return Int64.Parse ( s , CultureInfo.InvariantCulture );
      }
      catch ( FormatException e )
      {
        throw new FormatException ( "{0} s='{1}'" . Format ( e.Message , s ) );
      }
    }

    public static float ToFloat ( this string s )
    {
      try
      {
        return Single.Parse ( s , CultureInfo.InvariantCulture );
      }
      catch ( FormatException e )
      {
        throw new FormatException ( "{0} s='{1}'" . Format ( e.Message , s ) );
      }
    }

    public static bool ToBool ( this string s )
    {
      try
      {
        // Boolean.Parse accepts "true" or "false" in any letter case, with surrounding whitespace.
        return Boolean.Parse ( s );
      }
      catch ( FormatException e )
      {
        throw new FormatException ( "{0} s='{1}'" . Format ( e.Message , s ) );
      }
    }
    public static string FormatToTime ( this int inputSeconds )
    {

      int secondsInAMin = 60;
      int secondsInHour = 60 * secondsInAMin;
      int secondsInDay = 24 * secondsInHour;
      
      int days = Mathf.FloorToInt ( inputSeconds / secondsInDay );
      int hourleft = inputSeconds % secondsInDay;
      
      int hours = Mathf.FloorToInt ( hourleft / secondsInHour );
      int minuteleft = hourleft % secondsInHour;
      
      int minutes = Mathf.FloorToInt ( minuteleft / secondsInAMin );

      // Any input under 60, including negative values, gives " < 1m".
      if (inputSeconds < 60)
      {
          return " < 1m";
      }

      // Days, when present, are shown alone. Otherwise hours and minutes are shown, and minutes
      // appear even when zero. Examples: 90000 gives " 1d", 3725 gives " 1h 2m", and 3600 gives "
      // 1h 0m".
      return "{0}{1}{2}" . Format(
          days > 0 ? " {0}d" . Format(days) : string.Empty,
          days <= 0 && hours > 0 ? " {0}h" . Format(hours) : string.Empty,
          days <= 0 && (hours > 0 || minutes > 0) ? " {0}m" . Format(minutes) : string.Empty);
    }
  }
}
