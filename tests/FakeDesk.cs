/*
 * Plays a desk on a loopback address for the tests. Every TCP packet has a 16-byte header: the
 * four letters Z88R, a 32-bit 1, the total size including the header, and a four-letter type; the
 * payload follows. A background accept loop takes each connection and starts a read loop for it,
 * which answers DIRq and Conn and records each packet. The list of packets is also the one lock
 * and monitor for the whole class, so Next can wait on it while the read loops add to it. Announce
 * reaches the app by UDP from the desk's own address instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZerOSMobile.Tests
{
    /// <summary>
    /// Plays a desk on a loopback address: announces itself over UDP, accepts the app's TCP
    /// connection, answers DIRq with DIRs and Conn with CRsp, and records every packet the app sends.
    /// </summary>
    public sealed class FakeDesk : IDisposable
    {
        /// <summary>
        /// Status values for CRsp: Connected when the password in Conn equals Password,
        /// PasswordInvalid otherwise.
        /// </summary>
        public const uint Connected = 1, PasswordInvalid = 3;

        private readonly TcpListener mListener;
        /// <summary>
        /// Every packet in arrival order, plus one ("closed", empty) entry each time a read loop
        /// ends; it is also the lock guarding mTaken, mStream, Connections and every write.
        /// </summary>
        private readonly List<(string Type, byte[] Raw)> mReceived = new List<(string, byte[])>();
        /// <summary>
        /// Index just past the packet Next last returned; packets before it are never looked at
        /// again, whatever their type.
        /// </summary>
        private int mTaken;
        /// <summary>
        /// Stream of the latest accepted connection, so after a reconnect replies go to the new
        /// connection.
        /// </summary>
        private NetworkStream mStream;

        public string IP { get; }
        public uint Caps { get; set; }
        public string Password { get; set; } = "";
        public bool AnswersCaps { get; set; } = true;
        public bool AnswersConnect { get; set; } = true;
        /// <summary>
        /// Counts accepted connections, including reconnects.
        /// </summary>
        public int Connections { get; private set; }

        /// <summary>
        /// The listener is bound here, so each FakeDesk needs its own address; 8811 is the port the
        /// app connects on.
        /// </summary>
        public FakeDesk(string ip, int port = 8811)
        {
            IP = ip;
            mListener = new TcpListener(IPAddress.Parse(ip), port);
            mListener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            // Dispose stops the listener, which makes the pending accept throw; the catch ends the
            // loop quietly.
            try
            {
                while (true)
                {
                    TcpClient client = await mListener.AcceptTcpClientAsync();
                    lock (mReceived)
                    {
                        Connections++;
                        mStream = client.GetStream();
                    }
                    // One read loop per connection, so an old connection can still record "closed"
                    // after a newer one is accepted.
                    _ = Task.Run(() => ReadLoop(client.GetStream()));
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReadLoop(NetworkStream stream)
        {
            try
            {
                while (true)
                {
                    // Bytes 8 to 11 hold the whole packet length, header included, as Packet
                    // writes it; a DIRq with no payload has size 16, so 0 more bytes are read.
                    byte[] header = ReadExactly(stream, 16);
                    int size = BitConverter.ToInt32(header, 8);
                    byte[] raw = header.Concat(ReadExactly(stream, size - 16)).ToArray();
                    string type = Encoding.ASCII.GetString(raw, 12, 4);
                    // The reply goes out before the request is recorded, so once Next returns a
                    // request its answer has already been written.
                    if (type == "DIRq" && AnswersCaps)
                    {
                        // The name sent here is what the app keeps for the desk, even over a name
                        // typed in by hand.
                        Send("DIRs", new byte[2], U32(Caps), Encoding.ASCII.GetBytes("Desk On Loopback\0"));
                    }
                    else if (type == "Conn" && AnswersConnect)
                    {
                        Send("CRsp", U32(0), U32(ConnectPassword(raw) == Password ? Connected : PasswordInvalid));
                    }
                    lock (mReceived)
                    {
                        mReceived.Add((type, raw));
                        Monitor.PulseAll(mReceived);
                    }
                }
            }
            catch (Exception)
            {
                // Any read failure, such as the app closing its socket or Dispose closing the
                // stream, ends the loop with one "closed" entry, which tests await with
                // Next("closed").
                lock (mReceived)
                {
                    mReceived.Add(("closed", new byte[0]));
                    Monitor.PulseAll(mReceived);
                }
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            // Stream.ReadExactly throws EndOfStreamException if the connection ends before count
            // bytes arrive.
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        /// <summary>
        /// The zero-terminated password after placeholder, width, height and flags.
        /// </summary>
        public static string ConnectPassword(byte[] conn)
        {
            // The password starts at byte 32, after the header and four 32-bit fields at 16, 20,
            // 24 and 28, and runs to the first zero byte at or after 32.
            int end = Array.IndexOf(conn, (byte)0, 32);
            return Encoding.UTF8.GetString(conn, 32, end - 32);
        }

        public static uint At(byte[] raw, int offset)
        {
            // Reads in host byte order, the same order U32 and U16 write.
            return BitConverter.ToUInt32(raw, offset);
        }

        public static byte[] U32(uint value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] U16(int value)
        {
            return BitConverter.GetBytes((ushort)value);
        }

        public static byte[] Packet(string type, params byte[][] payload)
        {
            byte[] body = payload.SelectMany(p => p).ToArray();
            // Example: Packet("DPng", U32(0), U32(41)) has an 8-byte body, so its size field is
            // 24.
            return Encoding.ASCII.GetBytes("Z88R").Concat(U32(1)).Concat(U32((uint)(16 + body.Length)))
                   .Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        public void Send(string type, params byte[][] payload)
        {
            // Needs a connection accepted first, since mStream stays null until then.
            Write(Packet(type, payload));
        }

        /// <summary>
        /// Writes the bytes at once, so packets joined in them reach the app in one read.
        /// </summary>
        public void Write(byte[] bytes)
        {
            // Holding the packet lock keeps replies from the read loop and writes from the test
            // thread from interleaving inside a packet.
            lock (mReceived)
            {
                mStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// A DGfx packet: display 0, the packet id, then each operation as code, length, data.
        /// </summary>
        public void SendGfx(byte packetId, params (int Code, byte[] Data)[] operations)
        {
            // Each operation becomes code byte, length byte, data; an operation with no data, like
            // code 3, is just 3, 0. The length is kept in one byte.
            byte[] ops = operations.SelectMany(o => new[] { (byte)o.Code, (byte)o.Data.Length }.Concat(o.Data)).ToArray();
            Send("DGfx", U32(0), new[] { packetId }, U32((uint)ops.Length), ops);
        }

        /// <summary>
        /// Announces the desk to the app's discovery port from this desk's address.
        /// </summary>
        public void Announce(string name, byte passwordCaps = 0, int port = 8811, uint caps = 0, byte status = 1)
        {
            // Layout: 16 zero bytes, password byte, 16-bit port, zero-terminated name, two zero
            // bytes, 32-bit caps, status byte.
            byte[] message = new byte[16].Concat(new[] { passwordCaps }).Concat(U16(port)).Concat(Encoding.ASCII.GetBytes(name + "\0"))
                             .Concat(new byte[2]).Concat(U32(caps)).Concat(new[] { status }).ToArray();
            // Binding to the desk's address makes it the datagram's source, which the app shows as
            // the desk's IP.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(IP), 0)))
            {
                udp.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, 8810));
            }
        }

        /// <summary>
        /// The next packet of that type that no earlier call has taken; packets of other types
        /// before it are passed over.
        /// </summary>
        public byte[] Next(string type, int timeoutMs = 5000)
        {
            // The deadline is fixed once, so repeated wake-ups don't stretch the timeout.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (mReceived)
            {
                while (true)
                {
                    for (int i = mTaken; i < mReceived.Count; i++)
                    {
                        if (mReceived[i].Type == type)
                        {
                            mTaken = i + 1;
                            return mReceived[i].Raw;
                        }
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    // Monitor.Wait releases the lock so read loops can add packets, and returns
                    // false when the time runs out; the exception then lists the types received
                    // since mTaken.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(mReceived, left))
                    {
                        throw new TimeoutException("no " + type + " from the app; got " + string.Join(",", mReceived.Skip(mTaken).Select(r => r.Type)));
                    }
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener ends the accept loop; closing the stream ends its read loop
            // with "closed" and drops the app's socket.
            mListener.Stop();
            lock (mReceived)
            {
                mStream?.Close();
            }
        }
    }
}
