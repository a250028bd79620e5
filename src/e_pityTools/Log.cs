using System;
using System.IO;

namespace e_pityTools
{
   /// <summary>
   /// The program's log: each message is appended, with the time, to e_pityTools.log beside the program.
   /// </summary>
   public static class Log
   {
      private static readonly object _lock = new object();

      public static void LogMsg(string msg)
      {
         string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "e_pityTools.log");
         lock (_lock)
            File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
      }
   }
}
