/*
 * Appends one timestamped line per call to the application log file, formatted as "dd-MM-yy
 * HH:mm:ss | title | message"; any failure is dropped so logging never stops the caller.
 */
using System;
using System.IO;

namespace MusicApp.Models
{
    class LogWriter
    {
        public static void Log(string title, string msg)
        {
            try
            {
                msg = DateTime.Now.ToString("dd-MM-yy HH:mm:ss") + " | " + title + " | " + msg;
                Write(msg);
            }
            catch (Exception) { }
        }

        private static void Write(string msg)
        {
            try
            {
                // The file is opened in append mode and closed after each line.
                using (StreamWriter w = File.AppendText(AppInfo.AppLogFile))
                {
                    w.WriteLine(msg);
                }
            }
            catch (Exception) { }
        }
    }
}
