namespace MusicApp.Models.APIModels.LicenseResposeModel
{
    /// <summary>
    /// Licence data as returned by the service. The dates are strings, so callers parse them
    /// themselves.
    /// </summary>
    public class LicenseResposeModel
    {
        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        /// <value>
        /// The license key.
        /// </value>
        public string License_Key { get; set; }
        /// <summary>
        /// Gets or sets the type of the license.
        /// </summary>
        /// <value>
        /// The type of the license.
        /// </value>
        public int License_Type { get; set; }
        /// <summary>
        /// Gets or sets the license status.
        /// </summary>
        /// <value>
        /// The license status.
        /// </value>
        public int License_Status { get; set; }
        /// <summary>
        /// Gets or sets the trial period.
        /// </summary>
        /// <value>
        /// The trial period.
        /// </value>
        public int Trial_Period { get; set; }
        /// <summary>
        /// Gets or sets the activation date.
        /// </summary>
        /// <value>
        /// The activation date.
        /// </value>
        public string Activation_Date { get; set; }
        /// <summary>
        /// Gets or sets the created date.
        /// </summary>
        /// <value>
        /// The created date.
        /// </value>
        public string Created_Date { get; set; }
        /// <summary>
        /// A string, unlike Trial_Period. Parse it before doing any arithmetic or comparison.
        /// </summary>
        public string Remaining_Days { get; set; }
    }
}
