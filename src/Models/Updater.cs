namespace MusicApp.Models
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// Downloads the update ini, compares program_version with Configuration.AppVersion, and
    /// downloads the program package into AppDataDirPath.
    /// </summary>
    public class Updater
    {
        private string _UpdateFolderPath;

        private double _DefDownloadSize;
        private string _DefUpdateURL; // Hold the url where to download the definition update file from
        private string _DefDownloadUpdateFileName;

        private double _AppDownloadSize;
        private string _AppUpdateURL; // Hold the url where to download the program update file from        
        private string _AppDownloadUpdateFileName; // String containing update file name

        //// Hold mark for multiple occurances of force update
        public bool ForceUpdate = false;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressHandler;

        public event EventHandler<AsyncCompletedEventArgs> AsyncCompletedEventArgsHandler;

        //// Hold update hash info
        private string _UpdateHash;

        Configuration config = Configuration.GetInstance;

        //// Default Constructor
        public Updater()
        {
            this._UpdateFolderPath = AppInfo.AppDataDirPath;
        }

        //// Silent Update Constructor
        public Updater(bool SilentUpdate) : this()
        {
            this.ForceUpdate = SilentUpdate;
        }

        //// Main method to check for update, main program or defination
        //// This Method will gather update information if available
        public async Task<UpdateInfo> CheckForUpdate()
        {
            // Returns an UpdateInfo with all flags false when the ini was not downloaded or could
            // not be read. Returns null only if something here throws.
            try
            {
                UpdateInfo updateInfo = new UpdateInfo();
                string url = AppInfo.AppIniFileURL;
                string updateINIPath = AppInfo.AppUpdateINIPath;

                HttpCommunication http = new HttpCommunication();
                bool downloaded = await http.Download(url, updateINIPath, false);

                if (downloaded)
                {
                    // Read update details
                    this.ReadUpdateDetails(updateINIPath, ref updateInfo);
                }

                return updateInfo;
            }
            catch (Exception)
            {
            }

            return null;
        }

        //// Reads the update details from the downloaded ini file
        //// and marks whether a newer program version is available
        private void ReadUpdateDetails(string updateINIPath, ref UpdateInfo updateInfo)
        {
            try
            {
                INIParser updateIni = new INIParser(updateINIPath);
                string updateSection = "application";

                // Get update info for application 
                string appVersion = updateIni.ReadValue(updateSection, "program_version");
                this._UpdateHash = updateIni.ReadValue(updateSection, "program_hash");
                this._AppDownloadUpdateFileName = AppInfo.AppzipName;
                // The size is parsed as Int32 and stored as a double. A non-numeric value throws,
                // which skips program_url, force_update and the version comparison, so
                // HasAppUpdateAvailable stays false.
                this._AppDownloadSize = Convert.ToInt32(updateIni.ReadValue(updateSection, "program_size"));
                this._AppUpdateURL = updateIni.ReadValue(updateSection, "program_url");
                // Expects an integer string. "0" gives false and any other number gives true; text
                // such as "true" throws.
                this.ForceUpdate = Convert.ToBoolean(Convert.ToInt16(updateIni.ReadValue(updateSection, "force_update")));

                Version appVer = null;
                // On a parse failure appVer stays null and no update is flagged. Versions compare
                // part by part, so 1.2.10 is newer than 1.2.9.
                Version.TryParse(appVersion, out appVer);

                if (appVer != null && config.AppVersion != null && appVer > config.AppVersion)
                    updateInfo.HasAppUpdateAvailable = true;


            }
            catch (Exception)
            {
            }
        }


        //// This will download the update file
        //// Either definition or program update is decided
        //// Using the argument and file is download in the local system
        //// Returns true if the download succeeded, otherwise false
        //// Downloading is being done asynchronously
        public async Task<bool> DownloadAppUpdate(bool updateDefinitons = false)
        {
            bool res = false;

            try
            {
                using (HttpCommunication http = new HttpCommunication())
                {
                    // Progress is forwarded only for non-forced downloads. The completion event
                    // below is always forwarded.
                    if (!ForceUpdate)
                    {
                        http.WebClientDownloadProgressHandler += this.Http_DownloadProgressChanged;
                    }

                    http.AsyncCompletedEventArgsHandler += this.Http_AsyncCompletedEventArgsHandler;

                    string downloadSource = this._AppUpdateURL;
                    string downloadFileName = this._AppDownloadUpdateFileName;

                    if (updateDefinitons)
                    {
                        downloadSource = this._DefUpdateURL;
                        downloadFileName = this._DefDownloadUpdateFileName;
                        // This runs after the progress subscription is decided. It changes the
                        // flag passed to Download and stays cleared for later calls on this
                        // instance.
                        this.ForceUpdate = false;
                    }

                    // The target path is joined with a backslash, so _UpdateFolderPath should not
                    // end with one.
                    res = await http.Download(downloadSource, this._UpdateFolderPath + @"\" + downloadFileName, ForceUpdate);

                    if (!res)
                    {
                        res = false;
                    }
                    else
                    {
                        res = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return res;
        }

        /// <summary>
        /// Re-raised with this Updater as sender, so subscribers never see the HttpCommunication
        /// instance.
        /// </summary>
        private void Http_AsyncCompletedEventArgsHandler(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                this.AsyncCompletedEventArgsHandler?.Invoke(this, e);
            }
            catch (Exception)
            {
            }
        }

        //// Event Hanlder for event raise from http
        private void Http_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                this.DownloadProgressHandler?.Invoke(this, e);
            }
            catch (Exception)
            {
            }
        }


        //// Inner class as container for update information
        public class UpdateInfo
        {
            //// Hold app update availability status
            public bool HasAppUpdateAvailable { get; set; }

            //// Hold defination update availability status
            public bool HasDefUpdateAvailable { get; set; }
        }
    }
}
