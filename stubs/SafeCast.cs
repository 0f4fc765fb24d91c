// Stand-in for WeldeMex.PSCommonLib's SafeCast (the shared PS library is not available here).
using System;
using System.Globalization;

namespace WeldeMex.PSCommonLib.Lib
{
  public static class SafeCast
  {
    public static T GetDBValue<T>(object value, T defaultValue)
    {
      if (value == null || value == DBNull.Value)
      {
        return defaultValue;
      }
      if (value is T typed)
      {
        return typed;
      }
      try
      {
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
      }
      catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
      {
        return defaultValue;
      }
    }

    public static T GetValue<T>(string value, T defaultValue)
    {
      return GetDBValue(value, defaultValue);
    }
  }
}
