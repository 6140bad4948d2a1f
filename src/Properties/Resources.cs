namespace MusicApp.Properties {
    
    
    /// <summary>
    /// Sounds embedded from the Resources folder.
    /// </summary>
    internal static class Resources {
        
        /// <summary>
        /// WAV played by the message boxes on success; each read gives a new stream.
        /// </summary>
        internal static global::System.IO.Stream SuccessSound {
            get {
                return typeof(Resources).Assembly.GetManifestResourceStream("MusicApp.Resources.SuccessSound.wav");
            }
        }
    }
}
