/*
 * Listens for UDP datagrams on port 8810 and hands each one, with the sender's address, to
 * NewDeskFound from the UDP base class. RunUDP loops on ReceiveAsync until Canceller is cancelled.
 * StopUDP cancels it and closes mUdpclient to end a receive that is still waiting.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZerOSMobile.Comms;
using ZerOSMobile.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(ZerOSMobile.Droid.Comms.UDP_Android))]

namespace ZerOSMobile.Droid.Comms
{
    public class UDP_Android : UDP
    {

        private UdpClient mUdpclient = null;

            protected CancellationTokenSource Canceller { get; set; } = null;

        protected override async Task RunUDP()
        {
            try
            {
                // Only an initial value; each datagram gets a fresh array sized to its length, so
                // 1500 does not cap what is received.
                byte[] received_bytes = new byte[1500];

                mUdpclient = new UdpClient(8810);

                Canceller = new CancellationTokenSource();

                using (CancellationTokenRegistration registration = Canceller.Token.Register(() => CancellerCallback()))
                {
                    while (!Canceller.IsCancellationRequested)
                    {
                        // The token is not passed here, so cancelling alone doesn't wake a waiting
                        // receive; StopUDP also closes the client for that.
                        UdpReceiveResult result = await mUdpclient.ReceiveAsync();

                        // A datagram that arrives after cancellation is dropped rather than
                        // reported.
                        if (Canceller.IsCancellationRequested)
                        {
                            break;
                        }

                        received_bytes = new byte[result.Buffer.Length];

                        result.Buffer.CopyTo(received_bytes, 0);

                        NewDeskFound(received_bytes, result.RemoteEndPoint.Address.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                // Releases the port on every exit so a later RunUDP can bind 8810 again; clearing
                // the field makes StopUDP skip its close afterwards.
                if (mUdpclient != null)
                {
                    mUdpclient.Close();
                    mUdpclient.Dispose();
                    mUdpclient = null;
                }
            }
        }

        private void CancellerCallback()
        {
            
        }

        /// <summary>
        /// Cancelling first means the loop's check after ReceiveAsync sees the request; closing
        /// then ends a receive still waiting for a datagram.
        /// </summary>
        protected override void StopUDP()
        {
            base.StopUDP();

            if (Canceller != null)
            {
                Canceller.Cancel();
            }

            if (mUdpclient != null)
            {
                mUdpclient.Close();
            }
        }
    }
}
