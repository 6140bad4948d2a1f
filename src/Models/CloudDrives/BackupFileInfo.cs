/*
 * Holds a backup's timestamp and size as longs, plus the list of songs it covers.
 */
using System.Collections.Generic;

namespace MusicApp.Models.CloudDrives
{
    public class BackupFileInfo
    {
        public long BackupDT {
            get; set;
        }

        public long BackupSize { get; set; }

        public List<string> Songs { get; set; }
   
    }
}
