/*
 * Exposes the app's version as three settable strings: public, private and AppVersion.
 */
namespace ZerOSMobile.Interface
{
    public interface IAppVersionProvider
    {
        string AppVersionPublicVersion { get; set; }
        string AppVersionPrivateVersion { get; set; }
        string AppVersion { get; set; }
    }
}
