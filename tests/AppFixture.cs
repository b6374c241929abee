using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZerOSMobile.Tests
{
    /// <summary>
    /// One app for every test, launched through MainActivity on the host stand-in with its personal
    /// folder in a temporary folder: the ports are fixed and the app's timers never stop.
    /// </summary>
    public sealed class AppFixture
    {
        public static readonly string Home = Directory.CreateTempSubdirectory().FullName;
        public readonly List<string> Alerts = new List<string>();

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Launcher.Start();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alerts.Add(alert.Message));
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    [Collection("App")]
    public abstract class AppTests
    {
        protected readonly AppFixture mFixture;

        protected AppTests(AppFixture fixture)
        {
            mFixture = fixture;
            OnMain(() => Navigation.PopToRootAsync());
            mFixture.Alerts.Clear();
        }

        protected static App App => (App)Xamarin.Forms.Application.Current;
        protected static NavigationPage Navigation => (NavigationPage)App.MainPage;
        protected static MainPage MainPage => (MainPage)Navigation.RootPage;
        protected static ListView DeskList => MainPage.FindByName<ListView>("DeskList");
        protected static Page Front => Navigation.CurrentPage;

        /// <summary>
        /// Runs on the app's main thread, as a tap would, and waits for it.
        /// </summary>
        protected static void OnMain(Action action)
        {
            Looper.MainLooper.Send(_ => action(), null);
        }

        protected static T OnMain<T>(Func<T> func)
        {
            T result = default(T);
            OnMain(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Waits until the condition, checked on the main thread, holds.
        /// </summary>
        protected static void WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!OnMain(condition))
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting");
                Thread.Sleep(20);
            }
        }

        protected static Items.Desk DeskAt(string ip)
        {
            return OnMain(() => App.DeskCollection.FirstOrDefault(d => d.IP == ip));
        }

        /// <summary>
        /// Chooses the desk in the list, as a tap on its row does.
        /// </summary>
        protected static void Choose(string ip)
        {
            WaitFor(() => DeskAt(ip) != null);
            OnMain(() => { DeskList.SelectedItem = DeskAt(ip); });
        }

        /// <summary>
        /// Waits, after the choice, until the desk view shows and the app holds the desk's answer
        /// to Conn.
        /// </summary>
        protected static void Connecting(Action choose)
        {
            bool connected = false;
            Comms.ConnectionDelegates.OnDeskConnected handler = desk => connected = true;
            OnMain(() => App.DeskConnectionMgr.OnDeskConnected += handler);
            choose();
            WaitFor(() => connected && Front is Page_DeskView);
            OnMain(() => App.DeskConnectionMgr.OnDeskConnected -= handler);
        }

        /// <summary>
        /// Connects to a discovered desk chosen from the list; returns the app's Conn.
        /// </summary>
        protected static byte[] Connect(FakeDesk desk, string name)
        {
            Connecting(() =>
            {
                desk.Announce(name, caps: desk.Caps);
                Choose(desk.IP);
            });
            return desk.Next("Conn");
        }
    }
}
