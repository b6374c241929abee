using System;
using System.Collections.Generic;
using System.Linq;
using ZerOSMobile.Comms;
using Xunit;
using static ZerOSMobile.Tests.FakeDesk;

namespace ZerOSMobile.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: framing, announcements, the handshake's branches and its
    /// failures.
    /// </summary>
    public class RuleTests : AppTests
    {
        public RuleTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void PacketManager_FramesPacketsAcrossSplitReads()
        {
            byte[] ping = Packet("DPng", U32(0), U32(5));
            byte[] response = Packet("CRsp", U32(0), U32(1));
            var manager = new PacketManager();

            manager.AddFromStream(ping.Take(10).ToArray());
            Assert.False(manager.GetNextPacket(out _));
            manager.AddFromStream(ping.Skip(10).Take(10).ToArray());
            Assert.False(manager.GetNextPacket(out _));
            manager.AddFromStream(ping.Skip(20).Concat(response).Concat(response.Take(3)).ToArray());

            Assert.True(manager.GetNextPacket(out Packet first));
            Assert.Equal(ping, first.RawData);
            Assert.True(manager.GetNextPacket(out Packet second));
            Assert.Equal("CRsp", second.TypeString);
            Assert.Equal(1u, PacketManager.NetworkToHostOrderUInt32(second.RawData, 20));
            Assert.False(manager.GetNextPacket(out _));

            var zeroSize = new PacketManager();
            zeroSize.AddFromStream(new byte[16]);
            Assert.False(zeroSize.GetNextPacket(out _));
        }

        [Fact]
        public void NewDeskFound_DropsShortAnnouncementsAndDefaultsMissingFields()
        {
            var found = new List<(uint Port, string Name, bool Password, uint Caps, Protocol.TrackingBackupStatus Status)>();
            var udp = new UDP();
            udp.OnReceiveNewDesk += (port, ip, name, password, caps, serial, status) => found.Add((port, name, password, caps, status));

            udp.NewDeskFound(new byte[18], "127.0.0.1");
            udp.NewDeskFound(null, "127.0.0.1");
            Assert.Empty(found);

            udp.NewDeskFound(new byte[16].Concat(new byte[] { 2 }).Concat(U16(9000)).Concat(new byte[] { (byte)'D', 0 }).ToArray(), "127.0.0.1");
            udp.NewDeskFound(new byte[16].Concat(new byte[] { 1 }).Concat(U16(8811)).Concat(new byte[] { (byte)'E', 0, 0, 0 }).Concat(U32(7)).ToArray(), "127.0.0.1");
            Assert.Equal(new[]
            {
                (9000u, "D", false, 0u, Protocol.TrackingBackupStatus.Unknown),
                (8811u, "E", true, 7u, Protocol.TrackingBackupStatus.Unknown),
            }, found);
        }

        [Fact]
        public void ManuallyAddedDesk_AsksForCapsFirstAndConnectsWithoutThemAfterATimeout()
        {
            using (var answering = new FakeDesk("127.0.11.1") { Caps = 0 })
            using (var silent = new FakeDesk("127.0.11.2") { AnswersCaps = false })
            {
                foreach (FakeDesk desk in new[] { answering, silent })
                {
                    var added = new Items.Desk { IP = desk.IP, ListenPort = 8811, ManuallyAdded = true, Capability = 1 };
                    OnMain(() => App.DeskCollection.Add(added));
                    Connecting(() => Choose(desk.IP));
                    desk.Next("DIRq");
                    byte[] conn = desk.Next("Conn");
                    // The caps from DIRs hold no high-resolution bit; without DIRs the desk's own stay.
                    Assert.Equal(desk == answering ? new uint[] { 280, 499 } : new uint[] { 650, 1155 }, new[] { At(conn, 20), At(conn, 24) });
                    Assert.Equal(desk == answering ? "Desk On Loopback" : "", DeskAt(desk.IP).Name);
                    OnMain(() => Navigation.PopToRootAsync());
                    OnMain(() => App.DeskCollection.Remove(added));
                }
            }
        }

        [Fact]
        public void RefusedPassword_MarksTheDeskSoTheNextChoiceAsksForOne()
        {
            using (var desk = new FakeDesk("127.0.12.1") { Password = "secret" })
            {
                desk.Announce("Open Looking Desk");
                Choose(desk.IP);
                Assert.Equal("", ConnectPassword(desk.Next("Conn")));
                WaitFor(() => mFixture.Alerts.Contains("Password Incorrect") && Front == MainPage);
                Assert.True(DeskAt(desk.IP).PasswordRequired);

                Choose(desk.IP);
                WaitFor(() => Front is Page_Password);
            }
        }

        [Fact]
        public void ConnectFailures_RefusedOrUnansweredGiveTheAlertAndTheList()
        {
            using (var silent = new FakeDesk("127.0.13.1") { AnswersConnect = false })
            {
                silent.Announce("Silent Desk");
                Choose(silent.IP);
                silent.Next("Conn");
                WaitFor(() => Front is Page_DeskView);
                WaitFor(() => mFixture.Alerts.Contains("Desk Connection Failed") && Front == MainPage);
                silent.Next("closed");
            }

            mFixture.Alerts.Clear();
            OnMain(() => App.DeskCollection.Add(new Items.Desk { IP = "127.0.13.2", ListenPort = 8811, ManuallyAdded = true }));
            Choose("127.0.13.2");
            WaitFor(() => mFixture.Alerts.Contains("Desk Connection Failed") && Front == MainPage);
            OnMain(() => App.DeskCollection.Remove(DeskAt("127.0.13.2")));
        }
    }
}
