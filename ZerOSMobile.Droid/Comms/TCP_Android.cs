/*
 * Connects to a desk over TCP, reads its bytes in a polling loop and writes commands to it,
 * reporting results through four events. Connect opens the socket with a one-second limit and then
 * calls Start without awaiting it, so reading goes on alongside the caller once the loop first
 * yields. Start feeds received bytes into a PacketManager and raises OnIncomingData. On any exit
 * it closes the client and streams, clears the fields and raises OnSocketDisconnected. Abort ends
 * the loop through the shared Canceller, and SendBytes writes through mWriteStream while the
 * connection is up.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZerOSMobile.Comms;
using ZerOSMobile.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(ZerOSMobile.Droid.Comms.TCP_Android))]

namespace ZerOSMobile.Droid.Comms
{
    public class TCP_Android : ISocket
    {

        /// <summary>
        /// Null when not connected; IsConnected, the read loop and Start's cleanup all test it, and
        /// Start's finally sets it back to null.
        /// </summary>
        private TcpClient mConnection = null;
        private NetworkStream mStream;
        /// <summary>
        /// Obtained from the same client as mStream; SendBytes writes through it while Start reads
        /// through mStream.
        /// </summary>
        private NetworkStream mWriteStream;

        /// <summary>
        /// Replaced with a new source each time Start runs; Abort cancels whichever one is current.
        /// </summary>
        protected CancellationTokenSource Canceller { get; set; } = null;

        public event ConnectionDelegates.OnConnectedEvent OnConnected;
        public event ConnectionDelegates.RecieveBytes OnIncomingData;
        public event ConnectionDelegates.OnDisconnectedEvent OnSocketDisconnected;
        public event ConnectionDelegates.OnSocketError OnSocketError;

        private class State
        {
            public TcpClient Client { get; set; }
            public bool Success { get; set; }
        }

        public void Abort()
        {
            // Null before the first connection, so Abort then does nothing. Cancellation is only
            // checked at the top of the read loop, so reading stops on its next pass and Start's
            // finally does the cleanup.
            if (Canceller != null)
            {
                Canceller.Cancel();
            }
        }

        public bool Connect(string ipAddress, int port)
        {

            try
            {
                mConnection = new TcpClient { NoDelay = true };

                State state = new State();
                {
                    state.Client = mConnection;
                    state.Success = true;
                }

                // Waits at most one second for the connect to finish; if it hasn't finished by
                // then, Connected is still false and the failure branch below runs.
                mConnection.BeginConnect(ipAddress, port, null, state)
                    .AsyncWaitHandle
                    .WaitOne(TimeSpan.FromSeconds(1));

                if (state.Success && mConnection.Connected)
                {
                    mStream = mConnection.GetStream();
                    mWriteStream = mConnection.GetStream();

                    // Not awaited: the loop runs synchronously until its first await, then Connect
                    // carries on and returns while reading continues in the background.
                    Start();

                    if (OnConnected != null)
                    {
                        OnConnected(true);
                    }

                    return true;
                }
                else
                {
                    // Clearing mConnection makes IsConnected false, so SendBytes does nothing
                    // until a later Connect succeeds.
                    mStream = null;
                    mConnection = null;

                    if (OnConnected != null)
                    {
                        OnConnected(false);
                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions from creating or connecting the client are reported as text and
                // Connect falls through to return false; OnConnected is not raised on this path.
                if (OnSocketError != null)
                {
                    OnSocketError(e.Message);
                }
            }

            return false;
        }

        private void CancellerCallback()
        {
            
        }

        private async Task Start()            
        {

            try
            {
                Canceller = new CancellationTokenSource();

                using (CancellationTokenRegistration registration = Canceller.Token.Register(() => CancellerCallback()))
                {
                    byte[] buffer = new byte[32000];
                    PacketManager pm = new PacketManager();

                    while (!Canceller.IsCancellationRequested && mConnection != null && mConnection.Connected)
                    {
                        if (mStream.DataAvailable)
                        {
							// Reads at most 32000 bytes of what is already buffered; DataAvailable
							// was checked first, so this call has data to return.
							int read = mStream.Read(buffer, 0, buffer.Count());

                            // A short read ends a burst: the bytes are copied and the listener is
                            // told. A full read only appends and waits for the next read. For
                            // 40000 bytes arriving at once, the first read returns 32000 and is
                            // appended silently, and the second returns 8000 and raises
                            // OnIncomingData.
                            if (read < buffer.Count())
                            {
                                // The copy trims to the bytes actually read, since the buffer is
                                // reused on the next pass.
                                byte[] temp = new byte[read];
                                Buffer.BlockCopy(buffer, 0, temp, 0, read);
                                pm.AddFromStream(temp);

                                if (OnIncomingData != null)
                                {
                                    OnIncomingData(pm);
                                }                                
                            }
                            else
                            {
                                pm.AddFromStream(buffer);
                            }                            
                        }
                        else if (mConnection.Client.Poll(0, SelectMode.SelectRead) && mConnection.Available == 0)
                        {
                            // Readable with nothing to read: the desk has closed the connection.
                            break;
                        }
                        else
                        {
                            // Nothing to read and the socket still open: yield briefly so the loop
                            // doesn't spin, which on the first pass also returns control to
                            // Connect.
                            await Task.Delay(1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (OnSocketError != null)
                {
                    OnSocketError(e.Message);
                }
            }
            finally
            {
                // Reached after cancellation, a remote close or an exception alike, so every exit
                // from the loop releases the socket and raises OnSocketDisconnected.
                lock (this)
                {
                    if (mConnection != null)
                    {
                        mConnection.Close();
                    }

                    if (mStream != null)
                    {
                        mStream.Close();
                    }

                    if (mWriteStream != null)
                    {
                        mWriteStream.Close();                        
                    }
                }

                mWriteStream = null;
                mStream = null;
                mConnection = null;

                if (OnSocketDisconnected != null)
                {
                    OnSocketDisconnected();
                }
            }
            
        }

        public bool IsConnected()
        {
            return mConnection != null && mConnection.Connected;
        }

        /// <summary>
        /// async void, so callers can't await or catch it; failures, including writes on a closed
        /// stream, are reported through OnSocketError instead. When not connected the bytes are
        /// dropped without any event.
        /// </summary>
        public async void SendBytes(byte[] Bytes)
        {
            try
            {
                if (IsConnected())
                {
                    if (mWriteStream.CanWrite)
                    {
                        await mWriteStream.WriteAsync(Bytes, 0, Bytes.Length);
                        mWriteStream.Flush();                        
                    }
                    else
                    {
                        if (OnSocketError != null)
                        {
                            OnSocketError("iLightSocket.SendBytes() - CanWrite == false!");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (OnSocketError != null)
                {
                    OnSocketError(e.Message);
                }
            }
        }
    }
}
