// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Util
// (Mono.Android) on a machine without Android: a context on one fixed phone display, and the
// package's name and version read from the AndroidManifest.xml that ships beside the app.
using System;
using System.IO;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context
    {
        public Resources Resources { get; } = new Resources();

        public PackageManager PackageManager { get; } = new PackageManager();

        public string PackageName => PackageManager.Manifest.Attribute("package").Value;
    }
}

namespace Android.Content.PM
{
    public class PackageInfo
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager
    {
        private static readonly XNamespace mAndroid = "http://schemas.android.com/apk/res/android";

        internal XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            XElement manifest = Manifest;
            return new PackageInfo
            {
                VersionName = manifest.Attribute(mAndroid + "versionName").Value,
                VersionCode = int.Parse(manifest.Attribute(mAndroid + "versionCode").Value),
            };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>
    /// The one phone display of this stand-in: 720 x 1280 pixels, 360 x 640 device-independent units.
    /// </summary>
    public class DisplayMetrics
    {
        public int WidthPixels => 720;
        public int HeightPixels => 1280;
        public float Density => 2.0f;
    }
}
