/*
 * Reads the installed package's version name and version code once, at construction, and exposes
 * them separately and joined as name, dot, code. The class is registered with the Xamarin.Forms
 * dependency service.
 */
using ZerOSMobile.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(ZerOSMobile.Droid.Dependencies.AppVersionProvider))]

namespace ZerOSMobile.Droid.Dependencies
{
    public class AppVersionProvider : IAppVersionProvider
    {
        public AppVersionProvider()
        {
            var context = Android.App.Application.Context;
            var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            AppVersionPublicVersion = info.VersionName;
            AppVersionPrivateVersion = info.VersionCode.ToString();
            // For version name 1.4 and version code 12, this gives 1.4.12.
            AppVersion = info.VersionName + "." + info.VersionCode.ToString();
        }

        public string AppVersionPublicVersion { get; set; }

        public string AppVersionPrivateVersion { get; set; }

        public string AppVersion { get; set; }
    }
}
