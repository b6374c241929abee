// Stand-in for the Android system's side of starting the app: the program that launches the
// activity marked MainLauncher on the main thread's loop. Ctrl-C or SIGTERM is the user leaving the
// app: the activity pauses and stops, and the program ends.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Android.OS;

namespace Android.App
{
    public static class Launcher
    {
        private static Activity mActivity;

        public static void Main()
        {
            using (var leaving = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; leaving.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; leaving.Set(); }))
            {
                Start();
                leaving.Wait();
                Leave();
            }
        }

        /// <summary>
        /// Creates, starts and resumes a new instance of the MainLauncher activity. The app's
        /// personal folder is made first, as Android makes it when the app is installed.
        /// </summary>
        public static void Start()
        {
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            Type type = typeof(Launcher).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Looper.MainLooper.Send(_ =>
            {
                mActivity = (Activity)Activator.CreateInstance(type);
                Application.Context = mActivity;
                mActivity.Launch();
            }, null);
        }

        public static void Leave()
        {
            Looper.MainLooper.Send(_ => mActivity.Leave(), null);
        }

        public static void Return()
        {
            Looper.MainLooper.Send(_ => mActivity.Return(), null);
        }
    }
}
