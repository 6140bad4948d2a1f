namespace MusicApp.Models.Activation
{
    /// <summary>
    /// Where a licence was found, stored as Configuration.SubscriptionStatus. GetLicenseSettings reads
    /// SubscriptionStatus 1 back as registered, so a licence validated at sign-in survives a restart.
    /// </summary>
    public enum LicenscActivationSource
    {
        SWBD_Login = 1
    }
}
