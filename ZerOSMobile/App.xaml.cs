/*
 * Keeps the app's list of lighting desks, whether found by UDP discovery broadcasts or entered by
 * hand, and ties comms to the app lifecycle. Discovery events add a desk or refresh the one with
 * the same IP. A 10-second timer drops discovered desks not heard from for over 60 seconds. Manual
 * desks are saved on sleep and loaded again on start. Connection and UDP handlers are detached on
 * sleep and reattached on start and resume.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZerOSMobile.Comms;
using ZerOSMobile.Items;

namespace ZerOSMobile
{
    public partial class App : Application
    {
        ZerOSMobile.Interface.IUDP mUDP;
        private ObservableCollection<Desk> mDeskCollection = new ObservableCollection<Desk>();
        private DeskConnectionManager mConnectionMgr;
        private ZerOSMobile.Interface.ISaveAndLoadDesks mSaveDesks;

        public ZerOSMobile.Interface.IUDP UDP { get { return mUDP; } }

        public ObservableCollection<Desk> DeskCollection
        {
            get { return mDeskCollection; }
        }

        public DeskConnectionManager DeskConnectionMgr
        {
            get { return mConnectionMgr; }
        }

        /// <summary>
        /// Constant false; nothing in this class changes it.
        /// </summary>
        public bool IsRemote { get {
            return false;
        } }

        public App()
        {
            InitializeComponent();

            mConnectionMgr = new DeskConnectionManager();

            MainPage = new NavigationPage(new MainPage())
            {
                BackgroundColor = Color.FromRgb(120, 120, 120),
                BarBackgroundColor = Color.FromRgb(120, 120, 120),
                BarTextColor = Color.White,
            };

            // DependencyService returns the platform's registered implementation, or null if none
            // is registered; the UDP calls below check for null.
            mUDP = DependencyService.Get<ZerOSMobile.Interface.IUDP>();
            mSaveDesks = DependencyService.Get<ZerOSMobile.Interface.ISaveAndLoadDesks>();

            // The TimeSpan arguments are days, hours, minutes and seconds, so the timer ticks
            // every 10 seconds.
            Device.StartTimer(new TimeSpan(0, 0, 0, 10), () =>
            {
                // This code is called on the main thread every 10 seconds.
                while (true)
                {
                    // The query is lazy and runs again on each pass, so desks are removed one at a
                    // time without changing the collection during enumeration. Example:
                    // LastTickCount 1000 and TickCount 62000 gives 62000 > 61000, so the desk is
                    // removed. Manual desks are never aged out.
                    var itemsToBeDeleted = mDeskCollection.Where(d => !d.ManuallyAdded && Environment.TickCount > (d.LastTickCount + 60000));
                    if (itemsToBeDeleted.Count() <= 0)
                    {
                        break;
                    }
                    mDeskCollection.Remove(itemsToBeDeleted.ElementAt(0));
                }

                return true;            // Keep the timer running
            });
        }

        /// <summary>
        /// Returns the first desk with this IP, manual or discovered.
        /// </summary>
        public ZerOSMobile.Items.Desk FindMatchingIP(string ip)
        {
            return mDeskCollection.Where(d => d.IP == ip).FirstOrDefault();
        }

        public ZerOSMobile.Items.Desk FindMatchingManualIP(string ip)
        {
            return mDeskCollection.Where(d => (d.IP == ip) && d.ManuallyAdded).FirstOrDefault();
        }

        /// <summary>
        /// Matches by IP only, so a broadcast from a manually added desk refreshes it instead of
        /// adding a duplicate. ManuallyAdded is left as it was, so such a desk stays manual and is
        /// kept by the timer.
        /// </summary>
        void MUDP_OnReceiveNewDesk(uint port, string ip, string name, bool passwordRequired, uint caps, string serialNumber, ZerOSMobile.Comms.Protocol.TrackingBackupStatus status)
        {
            var matchingDesk = FindMatchingIP(ip);

            if (matchingDesk == null)
            {
                mDeskCollection.Add(new Desk
                {
                    Name = name,
                    IP = ip,
                    TheTrackingBackupStatus = status,
                    PasswordRequired = passwordRequired,
                    Capability = caps,
                    ManuallyAdded = false,
                    ListenPort = port,
                    LastTickCount = Environment.TickCount,
                });
            }
            else
            {
                // Set the last detected time so that this one sticks around.
                matchingDesk.LastTickCount = Environment.TickCount;
                matchingDesk.PasswordRequired = passwordRequired;
                matchingDesk.TheTrackingBackupStatus = status;
                matchingDesk.Name = name;
                matchingDesk.Capability = caps;
                matchingDesk.ListenPort = port;
            }
        }

        /// <summary>
        /// True detaches the handler and disconnects; false attaches it and connects. Each false
        /// call adds one subscription, so calls must alternate or the handler runs more than once
        /// per broadcast.
        /// </summary>
        private void ReapplyUDPSocketEventHandlers(bool sleep)
        {
            if (mUDP == null)
                return;

            if (sleep)
            {
                mUDP.OnReceiveNewDesk -= MUDP_OnReceiveNewDesk;
                mUDP.Disconnect();
            }
            else
            {
                mUDP.OnReceiveNewDesk += MUDP_OnReceiveNewDesk;
                mUDP.Connect();
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            DeskConnectionMgr.ReapplySocketEventHandlers(false);      // App active
            ReapplyUDPSocketEventHandlers(false);

            // Loading is posted to the main thread, where changes to the collection are made. Any
            // exception from Load is swallowed, and the list keeps whatever it already held.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var deskList = mSaveDesks.Load();
                    foreach (var desk in deskList)
                    {
                        mDeskCollection.Add(desk);
                    }
                }
                catch (System.Exception)
                {
                }
            });
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps.  Important to disable comms to free up sockets fast
            DeskConnectionMgr.ReapplySocketEventHandlers(true);    // App sleeping
            ReapplyUDPSocketEventHandlers(true);

            // Runs after both socket handlers are detached.
            DeskConnectionMgr.HandleOnSleep();

            // Save "manually entered" desks to file for reloading later.
            var itemsToBeSaved = new ObservableCollection<Desk>();
            // Only manual desks are saved; discovered ones come back through broadcasts after
            // start.
            foreach(var desk in mDeskCollection)
            {
                if (desk.ManuallyAdded)
                {
                    itemsToBeSaved.Add(desk);
                }
            }
            mSaveDesks.Save(itemsToBeSaved);
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            DeskConnectionMgr.ReapplySocketEventHandlers(false);    // Resume
            ReapplyUDPSocketEventHandlers(false);

            DeskConnectionMgr.HandleOnResume();
        }
    }
}
