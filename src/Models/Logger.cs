/*
 * Appends a line of the form time | title | message to AppInfo.AppLogFile, opening the file on
 * each call and ignoring any error. The hh pattern is a 12-hour clock without AM or PM.
 */
using System;
using System.IO;

namespace MusicApp.Models
{
    class Logger
    {
        public static void Log(string title, string msg)
        {
            try
            {
                string log = DateTime.Now.ToString("hh:mm:ss") + " | " + title + " | " + msg;
                using (StreamWriter _StreamWriter = new StreamWriter(AppInfo.AppLogFile, true))
                {
                    _StreamWriter.WriteLine(log);
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
