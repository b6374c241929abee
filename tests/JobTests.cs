/*
 * Drives the shared app through each job a user does, playing desks with FakeDesk on separate
 * loopback addresses and acting only through the main thread via OnMain. Each test checks what the
 * desk receives with Next, in send order, and what the app shows through its pages, list rows and
 * the remote view's back buffer. Private fields of the remote view are read by reflection. The app
 * outlives every test, so any test that adds desks to DeskCollection removes them again before it
 * ends.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Android.Views;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZerOSMobile.Droid.Renderer;
using ZerOSMobile.Interface;
using ZerOSMobile.Items;
using ZerOSMobile.Views;
using Xunit;
using static ZerOSMobile.Tests.FakeDesk;

namespace ZerOSMobile.Tests
{
    /// <summary>
    /// One test a job, each as a user meets it on the phone.
    /// </summary>
    public class JobTests : AppTests
    {
        public JobTests(AppFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Looks up the row by the desk's index in DeskCollection, so it relies on the list's cells
        /// following the collection's order; returns the row's label texts top to bottom.
        /// </summary>
        private static string[] RowTexts(Desk desk)
        {
            return OnMain(() =>
            {
                var cell = (ViewCell)DeskList.TemplatedItems[App.DeskCollection.IndexOf(desk)];
                return ((StackLayout)cell.View).Children.Cast<Label>().Select(l => l.Text).ToArray();
            });
        }

        /// <summary>
        /// Only valid while the desk view is in front, since it looks up mRemoteView on the front
        /// page.
        /// </summary>
        private static RemoteView_Android RemoteScreen()
        {
            return OnMain(() => (RemoteView_Android)Platform.GetRenderer(Front.FindByName<RemoteView>("mRemoteView")).View);
        }

        private static object Field(object target, string name)
        {
            // GetField gives null for an unknown name, so a renamed field fails here with
            // NullReferenceException.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// The view's back buffer as unpremultiplied ARGB, one int a pixel.
        /// </summary>
        private static (int Width, int[] Pixels) BackBuffer(RemoteView_Android view)
        {
            return OnMain(() =>
            {
                // Read on the main thread, where the view draws into this bitmap.
                var bitmap = (Android.Graphics.Bitmap)Field(view, "mBackBufferBitmap");
                int[] pixels = new int[bitmap.Width * bitmap.Height];
                bitmap.GetPixels(pixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);
                return (bitmap.Width, pixels);
            });
        }

        private static void Tap(MenuItem item)
        {
            // Activate runs the item's handlers just as a tap on it does.
            OnMain(() => ((IMenuItemController)item).Activate());
        }

        [Fact]
        public void Discovery_ListsRefreshesAndExpiresAnnouncedDesks()
        {
            using (var stale = new FakeDesk("127.0.1.1"))
            using (var fresh = new FakeDesk("127.0.1.2"))
            {
                // Password byte 1 shows as "Password Req." and status 2 as a Backup desk.
                stale.Announce("Stage Left", passwordCaps: 1, status: 2);
                WaitFor(() => DeskAt(stale.IP) != null);
                Assert.Equal(new[] { "Stage Left - 127.0.1.1", "Password Req.", "Tracking Backup Status: Backup" }, RowTexts(DeskAt(stale.IP)));

                // A second announcement from the same address updates the existing row instead of
                // adding one.
                stale.Announce("Stage Right", status: 1);
                WaitFor(() => DeskAt(stale.IP).Name == "Stage Right");
                Assert.Equal(new[] { "Stage Right - 127.0.1.1", "", "Tracking Backup Status: Master" }, RowTexts(DeskAt(stale.IP)));

                // A minute without an announcement, then the next expiry pass; the desk heard just
                // now and a manually added one stay.
                fresh.Announce("Front Of House");
                WaitFor(() => DeskAt(fresh.IP) != null);
                OnMain(() => App.DeskCollection.Add(new Desk { IP = "127.0.1.3", ManuallyAdded = true }));
                // Sets the last heard time 61 seconds back, past the one-minute limit; the
                // 12-second wait leaves room for the next expiry pass.
                OnMain(() => { DeskAt(stale.IP).LastTickCount = Environment.TickCount - 61000; });
                WaitFor(() => DeskAt(stale.IP) == null, 12000);
                Assert.NotNull(DeskAt(fresh.IP));
                Assert.NotNull(DeskAt("127.0.1.3"));
                // Removed by hand, since expiry keeps manually added desks.
                OnMain(() => App.DeskCollection.Remove(DeskAt("127.0.1.3")));
            }
        }

        [Fact]
        public void AddByIP_TakesDigitsOnlyClampsPartsAndConnectsOnPort8811()
        {
            using (var desk = new FakeDesk("127.0.2.1"))
            {
                // The first toolbar item opens the manual add page.
                Tap(MainPage.ToolbarItems[0]);
                WaitFor(() => Front is Page_ManualAdd);
                Page page = OnMain(() => Front);
                // Captures the variable page, so after page is reassigned below, Box looks on the
                // new page.
                Entry Box(int n) => page.FindByName<Entry>("Entry" + n);
                bool Shown() => page.FindByName<Button>("ConnectButton").IsVisible;

                bool movedOn = false;
                // Typing a dot in box 1 is dropped, and focus moves on to box 2, which this
                // handler records.
                OnMain(() => Box(2).FocusChangeRequested += (s, e) => movedOn = e.Focus);
                OnMain(() => { Box(1).Text = "127"; Box(1).Text = "127."; });
                Assert.Equal("127", OnMain(() => Box(1).Text));
                Assert.True(movedOn);

                // 300 is clamped to 255; box 4 is still empty, so Connect stays hidden.
                OnMain(() => { Box(2).Text = "300"; Box(3).Text = "2"; });
                Assert.Equal("255", OnMain(() => Box(2).Text));
                Assert.False(OnMain(Shown));
                // An emptied box leaves the address incomplete.
                OnMain(() => { Box(2).Text = ""; Box(4).Text = "1"; });
                Assert.False(OnMain(Shown));
                OnMain(() => { Box(2).Text = "0"; Box(4).Text = "1"; });
                Assert.True(OnMain(Shown));

                // The click adds a manually added desk on port 8811 and connects, so by the time
                // it returns the desk is already in the list.
                OnMain(() => ((IButtonController)page.FindByName<Button>("ConnectButton")).SendClicked());
                Desk added = DeskAt(desk.IP);
                Assert.True(added.ManuallyAdded);
                Assert.Equal(8811u, added.ListenPort);
                // Next throws on timeout, so these confirm DIRq came before Conn.
                desk.Next("DIRq");
                desk.Next("Conn");
                WaitFor(() => Front is Page_DeskView);

                // The same address again: Connect stays hidden.
                OnMain(() => Navigation.PopToRootAsync());
                Tap(MainPage.ToolbarItems[0]);
                WaitFor(() => Front is Page_ManualAdd);
                page = OnMain(() => Front);
                OnMain(() => { Box(1).Text = "127"; Box(2).Text = "0"; Box(3).Text = "2"; Box(4).Text = "1"; });
                Assert.False(OnMain(Shown));
                OnMain(() => App.DeskCollection.Remove(added));
            }
        }

        [Fact]
        public void Delete_IsOfferedOnManuallyAddedDesksOnly()
        {
            using (var discovered = new FakeDesk("127.0.3.1"))
            {
                discovered.Announce("Balcony");
                WaitFor(() => DeskAt(discovered.IP) != null);
                var manual = new Desk { IP = "127.0.3.2", ManuallyAdded = true };
                OnMain(() => App.DeskCollection.Add(manual));

                Cell Row(Desk d) => OnMain(() => DeskList.TemplatedItems[App.DeskCollection.IndexOf(d)]);
                // The discovered desk has no context actions; Single makes sure the manual one has
                // exactly one.
                Assert.Empty(OnMain(() => Row(DeskAt(discovered.IP)).ContextActions));
                MenuItem delete = OnMain(() => Row(manual).ContextActions.Single());
                Assert.Equal("Delete", delete.Text);

                // Deleting removes only that desk, at once.
                Tap(delete);
                Assert.Null(DeskAt(manual.IP));
                Assert.NotNull(DeskAt(discovered.IP));
            }
        }

        [Fact]
        public void Connect_HandshakesAndDrawsTheDeskScreen()
        {
            using (var desk = new FakeDesk("127.0.4.1") { Caps = 1 })
            {
                byte[] conn = Connect(desk, "Main Desk");
                // With Caps 1 the Conn fields at 20, 24 and 28 are 650, 1155 and 23; with Caps 0
                // the next tests see 280 and 499.
                Assert.Equal(new uint[] { 650, 1155, 23 }, new[] { At(conn, 20), At(conn, 24), At(conn, 28) });
                Assert.Equal("", ConnectPassword(conn));
                RemoteView_Android view = RemoteScreen();

                byte[] png;
                using (var yellow = new SKBitmap(4, 4))
                {
                    yellow.Erase(SKColors.Yellow);
                    png = SKImage.FromBitmap(yellow).Encode(SKEncodedImageFormat.Png, 100).ToArray();
                }
                // ImgU images are built off the main thread, here the same one twice at once; the next
                // upload waits until the view holds it.
                byte[] magenta = Enumerable.Repeat(new byte[] { 255, 0, 255 }, 100 * 100).SelectMany(p => p).ToArray();
                byte[] upload = Packet("ImgU", U32(0), U32(6), U32((uint)magenta.Length), U32(100), U32(100), U32(0), magenta);
                // Both copies go out in one write, so the app gets two ImgU packets in one read.
                desk.Write(upload.Concat(upload).ToArray());
                // The dictionary is keyed by uint, so the id is written 6u to match.
                WaitFor(() => ((IDictionary)Field(view, "mBitmapDict")).Contains(6u));
                desk.Send("BmpU", U32(0), U32(5), U32((uint)png.Length), U32(0), png);
                desk.Send("ImgC", U32(0), U32(8), U32(0), U32(16), U32(16), U32(0));
                // Bytes that decode to no image leave id 99 missing.
                desk.Send("BmpU", U32(0), U32(99), U32(4), U32(0), new byte[] { 1, 2, 3, 4 });
                // 3 + 256 + 256 + 512 + 1 = 1028 bytes, so the size sent with it is 16 + 24 + 1028
                // = 1068.
                byte[] font = new byte[3 + 256 + 256 + 512 + 1];
                font[0] = 2; font[1] = 2; font[2] = 2;
                font[3 + 'A'] = 2; font[3 + 256 + 'A'] = 1; font[font.Length - 1] = 0xF0;
                desk.Send("FntU", U32(0), U32(3), U32(16 + 24 + (uint)font.Length), U32(0), U32(0xF0DE4CEF), U32(1), font);

                // Packet id 7; each operation that draws is checked by a pixel below. The
                // references to image 99 and font 77, never uploaded, are reported back to the
                // desk.
                desk.SendGfx(7,
                    (1, new byte[] { 1, 255, 0, 0 }),
                    (1, new byte[] { 2, 0, 0, 255 }),
                    (2, new byte[0]),
                    (18, U16(10).Concat(U16(10)).Concat(U16(19)).Concat(U16(19)).Concat(new byte[] { 1 }).ToArray()),
                    (23, U16(30).Concat(U16(10)).Concat(U16(39)).Concat(U16(19)).Concat(new byte[] { 0, 255, 0 }).ToArray()),
                    (17, U16(50).Concat(U16(10)).Concat(U16(59)).Concat(U16(10)).Concat(new byte[] { 2 }).ToArray()),
                    (16, U16(70).Concat(U16(10)).Concat(new byte[] { 1 }).ToArray()),
                    (19, new byte[] { 0, 2 }.Concat(U16(0)).Concat(U16(0)).Concat(U16(650)).Concat(U16(1155)).Concat(U16(100)).Concat(U16(60)).Concat(new byte[] { (byte)'W', (byte)'W', 0 }).ToArray()),
                    (22, U32(5).Concat(U16(0)).Concat(U16(0)).Concat(U16(100)).Concat(U16(100)).Concat(U32(4)).Concat(U32(4)).ToArray()),
                    (25, U32(6).Concat(U16(200)).Concat(U16(100)).Concat(U16(10)).Concat(U16(10)).Concat(U16(200)).Concat(U16(100)).Concat(U16(10)).Concat(U16(10)).ToArray()),
                    (22, U32(8).Concat(U16(0)).Concat(U16(0)).Concat(U16(300)).Concat(U16(100)).Concat(U32(16)).Concat(U32(16)).ToArray()),
                    (24, U32(3).Concat(new byte[] { 2 }).Concat(U16(400)).Concat(U16(100)).Concat(U16(420)).Concat(U16(120)).Concat(U16(400)).Concat(U16(100)).Concat(new byte[] { (byte)'A', 0 }).ToArray()),
                    (22, U32(99).Concat(new byte[16]).ToArray()),
                    (24, U32(77).Concat(new byte[] { 2 }).Concat(new byte[12]).Concat(new byte[] { (byte)'A', 0 }).ToArray()),
                    (3, new byte[0]));
                // The DGCp reply carries the DGfx packet id at byte 20.
                Assert.Equal(7, desk.Next("DGCp")[20]);
                // ImgM and FntM carry the missing id at byte 20.
                Assert.Equal(99u, At(desk.Next("ImgM"), 20));
                Assert.Equal(77u, At(desk.Next("FntM"), 20));
                desk.Send("DPng", U32(0), U32(41));
                Assert.Equal(1u, At(desk.Next("DPng"), 20));

                // The back buffer is 650 wide, the width sent in Conn.
                var (width, pixels) = BackBuffer(view);
                Assert.Equal(650, width);
                uint Pixel(int x, int y) => (uint)pixels[y * width + x];
                Assert.Equal(0xFFFF0000, Pixel(15, 15));
                Assert.Equal(0xFF00FF00, Pixel(35, 15));
                Assert.Equal(0xFF0000FF, Pixel(55, 10));
                Assert.Equal(0xFFFF0000, Pixel(70, 10));
                // The text is checked over a whole area, so any blue pixel in it passes.
                Assert.Contains(Enumerable.Range(100, 20).SelectMany(x => Enumerable.Range(48, 12).Select(y => Pixel(x, y))), p => p == 0xFF0000FF);
                Assert.Equal(0xFFFFFF00, Pixel(101, 101));
                Assert.Equal(0xFFFF00FF, Pixel(205, 105));
                Assert.Equal(0xFFFF0000, Pixel(300, 100));
                Assert.Equal(0xFF0000FF, Pixel(401, 101));
                // Nothing was drawn here, so it keeps the black background.
                Assert.Equal(0xFF000000, Pixel(600, 600));
                // The drawn screen is also written to ScreenFile, which the touch test decodes.
                Assert.True(File.Exists(Android.Views.View.ScreenFile));

                // The desk closes the connection: the app's socket goes down.
                ISocket socket = DependencyService.Get<ISocket>();
                desk.Dispose();
                WaitFor(() => !socket.IsConnected());
            }
        }

        [Fact]
        public void Password_IsAskedForSentInConnAndAWrongOneIsRefused()
        {
            using (var desk = new FakeDesk("127.0.5.1") { Password = "secret" })
            {
                desk.Announce("Locked Desk", passwordCaps: 1);
                Choose(desk.IP);
                WaitFor(() => Front is Page_Password);
                Page page = OnMain(() => Front);
                void Enter(string password) => OnMain(() =>
                {
                    page.FindByName<Entry>("mPasswordEdit").Text = password;
                    ((IButtonController)page.FindByName<Button>("mOKButton")).SendClicked();
                });

                // The wrong password is still sent in Conn; the desk answers PasswordInvalid, and
                // the app alerts and goes back to the main page.
                Enter("guess");
                Assert.Equal("guess", ConnectPassword(desk.Next("Conn")));
                WaitFor(() => mFixture.Alerts.Contains("Password Incorrect") && Front == MainPage);

                Choose(desk.IP);
                WaitFor(() => Front is Page_Password);
                page = OnMain(() => Front);
                Enter("secret");
                Assert.Equal("secret", ConnectPassword(desk.Next("Conn")));
                WaitFor(() => Front is Page_DeskView);
                // The base constructor cleared Alerts, so the first refusal is the only one.
                Assert.Single(mFixture.Alerts);
            }
        }

        [Fact]
        public void TouchAndSize_SendScaledTouchesAndResizesToTheLowResolutionLimit()
        {
            using (var desk = new FakeDesk("127.0.6.1") { Caps = 0 })
            {
                byte[] conn = Connect(desk, "Low Res Desk");
                // With Caps 0 the size in Conn is 280 by 499.
                Assert.Equal(new uint[] { 280, 499 }, new[] { At(conn, 20), At(conn, 24) });
                RemoteView_Android view = RemoteScreen();

                // The desk's screen red, its bottom-right quarter green: that quarter fills the phone's.
                desk.SendGfx(9,
                    (23, U16(0).Concat(U16(0)).Concat(U16(279)).Concat(U16(498)).Concat(new byte[] { 255, 0, 0 }).ToArray()),
                    (23, U16(140).Concat(U16(250)).Concat(U16(279)).Concat(U16(498)).Concat(new byte[] { 0, 255, 0 }).ToArray()),
                    (3, new byte[0]));
                Assert.Equal(9, desk.Next("DGCp")[20]);
                using (SKBitmap screen = OnMain(() => SKBitmap.Decode(Android.Views.View.ScreenFile)))
                {
                    // The asserted points fit a 720 by 1280 screen: 340, 620 maps to about 132,
                    // 241 (red) and 380, 660 to about 147, 257 (green).
                    Assert.Equal(SKColors.Red, screen.GetPixel(340, 620));
                    Assert.Equal(SKColors.Lime, screen.GetPixel(380, 660));
                    Assert.Equal(SKColors.Lime, screen.GetPixel(719, 1279));
                }

                // Down then Up at one point: 360 × 280 / 720 = 140 and 640 × 499 / 1280 = 249.5,
                // sent as 249.
                OnMain(() => view.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 360, 640, 0)));
                OnMain(() => view.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 360, 640, 0)));
                foreach (MultiTouchType type in new[] { MultiTouchType.MultiTouchTouchDown, MultiTouchType.MultiTouchTouchUpCompleted })
                {
                    // Each DMtc carries the touch type at byte 20, the 16-bit touch index at 21
                    // and the coordinates at 23 and 27.
                    byte[] touch = desk.Next("DMtc");
                    Assert.Equal((byte)type, touch[20]);
                    Assert.Equal(0, BitConverter.ToUInt16(touch, 21));
                    Assert.Equal(new uint[] { 140, 249 }, new[] { At(touch, 23), At(touch, 27) });
                }

                // Turned to landscape: the page is laid out anew at the turned size.
                OnMain(() => Front.Layout(new Rectangle(0, 0, 640, 360)));
                byte[] resize = desk.Next("DRSz");
                // The resize swaps the earlier size: 499 by 280.
                Assert.Equal(new uint[] { 499, 280 }, new[] { At(resize, 20), At(resize, 24) });
            }
        }

        [Fact]
        public void SleepAndResume_ReleaseSocketsSaveDesksAndReconnect()
        {
            using (var desk = new FakeDesk("127.0.7.1") { Caps = 1 })
            {
                Tap(MainPage.ToolbarItems[0]);
                WaitFor(() => Front is Page_ManualAdd);
                Connecting(() => OnMain(() =>
                {
                    for (int n = 1; n <= 4; n++)
                    {
                        Front.FindByName<Entry>("Entry" + n).Text = desk.IP.Split('.')[n - 1];
                    }
                    Front.FindByName<Entry>("NameEntry").Text = "Tour Desk";
                    ((IButtonController)Front.FindByName<Button>("ConnectButton")).SendClicked();
                }));

                // Leaving releases the socket, so the desk's read loop records "closed".
                Launcher.Leave();
                desk.Next("closed");
                // Binding the discovery port works only if the app let it go; disposing at once
                // frees it again for the return.
                using (new UdpClient(8810))
                {
                }
                // Saved in the personal folder, which the fixture set to a temporary folder.
                string list = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "desk_list4.xml");
                Assert.Contains("<IP>127.0.7.1</IP>", File.ReadAllText(list));

                // The reconnect is seen through before leaving again, so no handshake is left
                // half done.
                Connecting(() => Launcher.Return());
                desk.Next("DIRq");
                byte[] conn = desk.Next("Conn");
                Assert.Equal(new uint[] { 650, 1155 }, new[] { At(conn, 20), At(conn, 24) });
                // One connection before sleeping, one after resuming.
                Assert.Equal(2, desk.Connections);

                Launcher.Leave();
                Launcher.Start();
                Desk saved = DeskAt(desk.IP);
                // The saved name is the one from DIRs, not the "Tour Desk" typed in.
                Assert.Equal("Desk On Loopback", saved.Name);
                Assert.True(saved.ManuallyAdded);

                // A saved list that cannot be read: the app starts all the same, without it.
                Launcher.Leave();
                File.Delete(list);
                // A folder in the file's place makes reading the list fail; it is removed
                // afterwards so later starts read normally.
                Directory.CreateDirectory(list);
                Launcher.Start();
                Assert.Null(DeskAt(desk.IP));
                Directory.Delete(list);
            }
        }

        [Fact]
        public void About_ShowsTheVersionLineAndTheLicence()
        {
            // The second toolbar item opens About.
            Tap(MainPage.ToolbarItems[1]);
            WaitFor(() => Front is Page_About);
            // Labels without Text are read as their formatted spans joined.
            string[] lines = OnMain(() => Front.FindByName<StackLayout>("ContentStack").Children.Cast<Label>()
                                               .Select(l => l.Text ?? string.Concat(l.FormattedText.Spans.Select(s => s.Text))).ToArray());
            Assert.Equal("ZerOS Monitor, Version: 4.2.7.14", lines[0]);
            Assert.Contains(lines, l => l.Contains("END-USER LICENSE AGREEMENT"));
        }

        [Fact]
        public void ChannelsAndGroups_SelectionsGoToTheDeskAndItsListsComeBack()
        {
            using (var desk = new FakeDesk("127.0.9.1") { Caps = 1 })
            {
                Connect(desk, "Channel Desk");
                ICommand view = OnMain(() => App.DeskConnectionMgr.OnViewCommand);
                var sent = new[]
                {
                    (ViewToModelMessageBase.BaseMessageType.Channel_Highlight, "WHLC"),
                    (ViewToModelMessageBase.BaseMessageType.Channel_RemDim, "WRDC"),
                    (ViewToModelMessageBase.BaseMessageType.Group_Highlight, "WHLG"),
                    (ViewToModelMessageBase.BaseMessageType.Group_RemDim, "WRDG"),
                };
                foreach (var (type, cookie) in sent)
                {
                    OnMain(() => view.Execute(new ChannelGroupRemDimHighlightCommand(new System.Collections.Generic.List<uint> { 4, 9 }, type)));
                    byte[] packet = desk.Next(cookie);
                    // Each selection goes out as its own packet type, with count 2 at byte 16 and
                    // then 4 and 9.
                    Assert.Equal(new uint[] { 2, 4, 9 }, new[] { At(packet, 16), At(packet, 20), At(packet, 24) });
                }
                OnMain(() => view.Execute(new ViewToModelMessageBase { MessageType = ViewToModelMessageBase.BaseMessageType.Request_GroupChannelData }));
                desk.Next("WSAC");

                var received = new System.Collections.Generic.List<GFXBase>();
                // Swapping in this command makes every item the app builds from desk packets land
                // in the list.
                OnMain(() => { App.DeskConnectionMgr.GFXCommand = new Command(item => received.Add((GFXBase)item)); });
                // Two items of 12 bytes after the list header; names at offsets from byte 16.
                byte[] list = U32(2).Concat(U32(12)).Concat(U32(0))
                              .Concat(U32(1)).Concat(U32(36)).Concat(new byte[] { 2, 0, 0, 0 })
                              .Concat(U32(2)).Concat(U32(40)).Concat(new byte[] { 1, 0, 0, 0 })
                              .Concat(new byte[] { (byte)'V', (byte)'o', 0, 0, (byte)'G', (byte)'t', 0 }).ToArray();
                desk.Send("Wchn", list);
                // Count 1 and channel 2, read back as Items { 2 }.
                desk.Send("WHLC", U32(1), U32(2));
                WaitFor(() => received.Count == 2);

                var channels = (ChannelsAndGroupsData)received[0];
                Assert.Equal("Wchn", channels.CookieType);
                // Parsed here on the test thread; the asserts show number, name and flags.
                channels.CreateFromPacket();
                Assert.Equal(new[] { (1u, "Vo", (byte)2), (2u, "Gt", (byte)1) }, channels.Data.Select(d => (d.Number, d.Name, d.Flags)).ToArray());
                var selected = (SelectedChannelsGroups)received[1];
                Assert.Equal("WHLC", selected.CookieType);
                Assert.Equal(new uint[] { 2 }, selected.Items);
            }
        }
    }
}
