/*
 * Converts a time to US Pacific time, using the IANA zone looked up once per process.
 */
using System;

namespace WeldeMex.AutoMatch.extensions
{
  public static class DateTimeExtensions
  {
    private static readonly TimeZoneInfo Pacific = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");

    public static DateTime ConvertToPST(this DateTime dateTime)
    {
      return TimeZoneInfo.ConvertTime(dateTime, Pacific);
    }
  }
}
