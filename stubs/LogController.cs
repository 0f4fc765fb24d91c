// Stand-in for WeldeMex.PSCommonLib's LogController (the shared PS library is not available here): hands on to NLog.
using NLog;

namespace WeldeMex.PSCommonLib.Log
{
  public enum MessageType
  {
    ERROR,
    INFORMATION,
    EMERGENCY
  }

  public static class LogController
  {
    public static void LogFileLog(string source, string message, MessageType messageType)
    {
      var level = messageType == MessageType.INFORMATION ? LogLevel.Info : messageType == MessageType.ERROR ? LogLevel.Error : LogLevel.Fatal;
      LogManager.GetLogger(source).Log(level, message);
    }
  }
}
