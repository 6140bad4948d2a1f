using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;

namespace MusicApp.Models
{
    /// <summary>
    /// Downloads a file over HTTP(S) for the updater, reporting progress and completion through
    /// WebClient's events.
    /// </summary>
    public class HttpCommunication : IDisposable
    {
        private readonly WebClient _Client = new WebClient();
        private bool _Silent;

        public event EventHandler<DownloadProgressChangedEventArgs> WebClientDownloadProgressHandler;

        public event EventHandler<AsyncCompletedEventArgs> AsyncCompletedEventArgsHandler;

        public HttpCommunication()
        {
            _Client.DownloadProgressChanged += (s, e) => { if (!_Silent) WebClientDownloadProgressHandler?.Invoke(this, e); };
            _Client.DownloadFileCompleted += (s, e) => AsyncCompletedEventArgsHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Saves url to filePath; true when the whole file arrived. A silent download reports no
        /// progress.
        /// </summary>
        public async Task<bool> Download(string url, string filePath, bool silent)
        {
            try
            {
                _Silent = silent;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                await _Client.DownloadFileTaskAsync(new Uri(url), filePath);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void Dispose()
        {
            _Client.Dispose();
        }
    }
}
