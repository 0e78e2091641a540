using System;

namespace NorsaVex.ImportExport.CompassDb
{
 /// <summary>
 /// Static class to help with timeconversion from unixticks to localtime for
 /// further information about unixticks see:
 /// http://en.wikipedia.org/wiki/Unix_time
 /// </summary>
 public class UnixTime
 {
    /// <summary>
    /// The timezero for the unix time stamps. This is the first of Jan 1970 at
    /// midnight UTC
    /// </summary>
    static readonly DateTime unixTimeZero=new DateTime(1970,01,01,0,0,0,DateTimeKind.Utc);

    /// <summary>
    /// Number of ticks per second.
    /// </summary>
    const long tickFactor=10000000;

    /// <summary>
    /// Server time offset between UTC time and local server time
    /// </summary>
    public static TimeSpan ServerTimeOffset = new TimeSpan(0);

    /// <summary>
    /// Daystring format
    /// </summary>
    public const string DayFormat="yyyy-MM-dd";
    
    /// <summary>
    /// Hourstring format
    /// </summary>
    public const string HourFormat = "HH:mm:ss";

    /// <summary>
    /// Hourstring format
    /// </summary>
    public const string HourMinFormat = "HH:mm";

    /// <summary>
    /// Timestamp format as known from compass
    /// </summary>
    public const string NormalFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// To be used when export data to a file
    /// </summary>
    public const string FullFormat = "yyyy-MM-dd HH:mm:ss.f";

    /// <summary>
    /// Enumeration of which kind of 2 lines diplaying of date and hour
    /// </summary>
    public enum KindOf2Line
    {   
	/// <summary>
	/// Hour first - then date
	/// </summary>
	HourFirst,

	/// <summary>
	/// Date first - then hour
	/// </summary>
	DateFirst
    }

    /// <summary>
    /// Translate a Unix time stamp into an ordinary datetime.
    /// </summary>
    /// <param name="time">The unix time stamp to convert</param>
    /// <returns>The converted time, of kind Utc.</returns>
    public static DateTime ToDateTime(double time) 
    {
	// Calculate a timespan from the unix time
	TimeSpan tmp = new TimeSpan(Convert.ToInt64(time * tickFactor));
	// Adding ServerTimeOffset turns server UTC into server local time; FromDateTime subtracts the
	// same offset, so the two round-trip.
	tmp = tmp.Add(ServerTimeOffset);
	// Add timespan to timezero
	return unixTimeZero .Add (tmp);
    }

    /// <summary>
    /// Convert a local time to a unix time stamp
    /// </summary>
    /// <param name="time">Local time stamp involved to convert</param>
    /// <returns>The value of the unix timestamp</returns>
    public static double FromDateTime(DateTime time) 
    {
	// Calc a timespan from timezero
	TimeSpan tmp = time.Subtract(unixTimeZero);
	// The offset must be removed before converting, mirroring ToDateTime.
	tmp = tmp.Subtract(ServerTimeOffset);
	// ... and return the number of seconds.
	return tmp.TotalMilliseconds/1000;
    }

    /// <summary>
    /// Converts a timestamp to a string with the overall format "yyy-MM-dd HH:mm:ss".
    /// </summary>
    /// <param name="dt">The timestamp to format</param>
    /// <param name="formatstring">The format string used when formationg the time format</param>
    /// <returns>A time string with the format</returns>
    public static string Format2String(DateTime dt, string formatstring)
    {
	// The invariant culture keeps the fixed format's calendar and separators under any culture.
	return dt.ToString(formatstring, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts a timestamp to a string with the overall format "yyy-MM-dd HH:mm:ss".
    /// </summary>
    /// <param name="dt">The timestamp to format</param>
    /// <returns>A time string with the format</returns>
    public static string Format2String(DateTime dt)
    {
	return Format2String(dt,NormalFormat);
    }

    /// <summary>
    /// Converts a timestamp to a string with the overall format "yyy-MM-dd HH:mm:ss".
    /// </summary>
    /// <param name="ticks">The timestamp to format</param>
    /// <returns>A time string with the format</returns>
    /// <param name="formatstring">The format string used when formationg the time format</param>
    public static string Format2String(double ticks, string formatstring)
    {
	return (Format2String(ToDateTime(ticks),formatstring));
    }

    /// <summary>
    /// Converts a timestamp to a string with the overall format "yyy-MM-dd HH:mm:ss".
    /// </summary>
    /// <param name="ticks">The timestamp to format</param>
    /// <returns>A time string with the format</returns>
    public static string Format2String(double ticks)
    {
	return Format2String(ToDateTime(ticks),NormalFormat);
    }

    /// <summary>
    /// Converts a datetime to a string with the overall format
    /// "yyyy-MM-dd\nHH:mm:ss" or "HH:mm:ss\nyyy-MM-dd"
    /// </summary>
    /// <param name="dt">given datetime</param>
    /// <param name="firstLineKind">Determines if it's a HourFirst or a DateFirst format</param>
    /// <returns>Hour and date in different lines</returns>
    public static string Format2LineString(DateTime dt, KindOf2Line firstLineKind)
    {
	// Any value other than HourFirst, including values outside the enum, gives date first.
	if (firstLineKind==KindOf2Line.HourFirst)
	    return 
		Format2String(dt, HourFormat) 
		+ "\n" +
		Format2String(dt, DayFormat);
	else
	    return 
		Format2String(dt, DayFormat)
		+ "\n" +
		Format2String(dt, HourFormat);
    }

    /// <summary>
    /// Converts a datetime to a string with the overall format
    /// "HH:mm:ss\nyyyy-MM-dd"
    /// </summary>
    /// <param name="dt">given datetime</param>
    /// <returns>Hour and date in different lines</returns>
    public static string Format2LineString(DateTime dt)
    {
	return Format2LineString(dt,KindOf2Line.HourFirst);
    }

    /// <summary>
    /// Converts a datetime to a string with the overall 
    /// format "yyyy-MM-dd\nHH:mm:ss" or "HH:mm:ss\nyyy-MM-dd"
    /// </summary>
    /// <param name="ticks">given ticks</param>
    /// <param name="firstLineKind">Determines if it's a HourFirst or a DateFirst format</param>
    /// <returns>Hour and date in different lines</returns>
    public static string Format2LineString(double ticks, KindOf2Line firstLineKind)
    {
	return Format2LineString(ToDateTime(ticks),firstLineKind);
    }

    /// <summary>
    /// Converts a datetime to a 2 line string with the overall format
    /// "HH:mm:ss\nyyyy-MM-dd"
    /// </summary>
    /// <param name="ticks">given ticks</param>
    /// <returns>Hour and date in different lines</returns>
    public static string Format2LineString(double ticks)
    {
	return Format2LineString(ToDateTime(ticks),KindOf2Line.HourFirst);
    }
     
    /// <summary>
    /// Constructor
    /// </summary>
    public UnixTime()
    {
    }

 }

}
