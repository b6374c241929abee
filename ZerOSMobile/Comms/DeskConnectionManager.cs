/*
 * Runs one client session with a console (the desk) over an ISocket: opening the socket, the
 * connect handshake, sleep and resume reconnects, ping replies, and turning incoming packets into
 * objects passed to GFXCommand. View input arrives through OnViewCommand and leaves through Send
 * methods, each of which builds a payload for SendPacket. Socket callbacks reach handlers that
 * ReapplySocketEventHandlers(false) adds, and ProcessIncoming parses packets on the main thread.
 * mStatus is shared by the 100 ms timer, those handlers and the parser, and it decides timeouts,
 * automatic restarts and whether graphics are drawn. The call order is
 * OpenSocketConnectionWithDesk, then StartDeskConnection after OnSocketConnected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZerOSMobile.Interface;
using ZerOSMobile.Items;

namespace ZerOSMobile
{
    namespace Comms
    {
        /// <summary>
        /// Keeps one socket for its whole lifetime, and switching desks reuses it through
        /// OpenSocketConnectionWithDesk. Within this class, only ResolutionScaleFactor is announced
        /// through PropertyChanged.
        /// </summary>
        public class DeskConnectionManager : INotifyPropertyChanged
        {
            #region Events
            /// <summary>
            /// Raised from ProcessIncoming when the console answers with a Connected response. The
            /// status is already Connected at that point, so graphics packets are drawn from then
            /// on.
            /// </summary>
            public event ConnectionDelegates.OnDeskConnected OnDeskConnected;
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raised when the console rejects the password. By then the desk's PasswordRequired is
            /// set to true and the status is Disconnected.
            /// </summary>
            public event ConnectionDelegates.OnPasswordIncorrect OnPasswordIncorrect;
            /// <summary>
            /// Carries a text reason for each failure path here except a rejected password: a
            /// failed socket connect, a socket error, a handshake timeout, a Connect_Failed
            /// response and an exception in SendPacket.
            /// </summary>
            public event ConnectionDelegates.OnSocketError OnSocketError;
            public event ConnectionDelegates.OnDisconnectedEvent OnSocketDisconnected;
            /// <summary>
            /// Raised when the socket connects outside a sleep reconnect. StartDeskConnection needs
            /// this connection in place, so this is the point at which to call it.
            /// </summary>
            public event ConnectionDelegates.OnDeskConnected OnSocketConnected;
            #endregion

            /// <summary>
            /// The value ResolutionScaleFactor returns. It equals the requested factor, multiplied
            /// by the clamp ratio whenever ScaleDimensionsIfNotHighResSupported shrinks the size.
            /// </summary>
            private float mResolutionFactor;
            // The factor last set from outside: the page's device units to the unscaled size.
            private float mRequestedResolutionFactor;
            /// <summary>
            /// Platform socket taken from DependencyService. Its events reach this class only after
            /// ReapplySocketEventHandlers(false) has run.
            /// </summary>
            private ISocket mSocket;
            /// <summary>
            /// Desk of the current or last session. It is null until OpenSocketConnectionWithDesk
            /// runs, and most handshake steps dereference it.
            /// </summary>
            private Desk mCurrentDesk;
            /// <summary>
            /// Counter echoed in ping replies. StartDeskConnection resets it to 0, so the first
            /// reply of each session carries 1.
            /// </summary>
            private uint mPingCount;
            /// <summary>
            /// Countdown in ticks of the 100 ms timer; the two waiting states set it to 10, about
            /// one second. It is unsigned, so it wraps instead of going negative, and the `&lt;= 0`
            /// checks fire only when it is exactly 0.
            /// </summary>
            private uint mTimeout;
            /// <summary>
            /// Size actually sent to the desk, after clamping. It is reloaded with the unscaled
            /// size before each scaling step.
            /// </summary>
            private uint mInitialDeviceIndependentWidth;
            private uint mInitialDeviceIndependentHeight;
            /// <summary>
            /// Session state read by the timer, the socket handlers and the packet parser.
            /// </summary>
            private iRSiteDataManager_Status mStatus;
            /// <summary>
            /// Latest unscaled size from StartDeskConnection or SendDisplayResized. It is kept so
            /// that a reconnect after sleep can restart the handshake with it.
            /// </summary>
            private uint mWidthInPixels;
            private uint mHeightInPixels;

            /// <summary>
            /// Bound by the view to send input and requests. Its parameter must be a
            /// ViewToModelMessageBase whose MessageType matches its actual subclass, because each
            /// case casts to that subclass.
            /// </summary>
            public ICommand OnViewCommand { get; set; }
            /// <summary>
            /// Set by the view to receive every parsed incoming item. While it is null, graphics
            /// and data items are discarded, but GFX acks and ping replies still go out.
            /// </summary>
            public ICommand GFXCommand { get; set; }

            /// <summary>
            /// Setting this overwrites both the shown and the requested factor, so any earlier
            /// clamp is lost until the next scaling step recomputes it from the new value.
            /// </summary>
            public float ResolutionScaleFactor {
                get { return mResolutionFactor; }
                set { mResolutionFactor = mRequestedResolutionFactor = value; OnPropertyChanged("ResolutionScaleFactor"); }
            }

            /// <summary>
            /// Read-only here; only OpenSocketConnectionWithDesk changes it.
            /// </summary>
            public Desk CurrentDesk
            {
                get { return mCurrentDesk; }
            }

            /// <summary>
            /// Passing false adds this class's four handlers to the socket, and passing true
            /// removes them. Calls should alternate: a second false subscribes the handlers again,
            /// and each socket event then runs them twice.
            /// </summary>
            public void ReapplySocketEventHandlers(bool sleep)
            {
                if (sleep)
                {
                    mSocket.OnConnected -= MSocket_OnConnected;
                    mSocket.OnIncomingData -= MSocket_OnIncomingData;
                    mSocket.OnSocketDisconnected -= MSocket_OnSocketDisconnected;
                    mSocket.OnSocketError -= MSocket_OnSocketError;
                }
                else
                {
                    mSocket.OnConnected += MSocket_OnConnected;
                    mSocket.OnIncomingData += MSocket_OnIncomingData;
                    mSocket.OnSocketDisconnected += MSocket_OnSocketDisconnected;
                    mSocket.OnSocketError += MSocket_OnSocketError;
                }
            }

            /// <summary>
            /// Takes the socket from DependencyService, wires OnViewCommand and starts a repeating
            /// 100 ms timer. It does not subscribe to socket events.
            /// </summary>
            public DeskConnectionManager()
            {
                mSocket = DependencyService.Get<ISocket>();

                // Dispatches on MessageType. The four channel/group highlight and remote-dim
                // messages share one sender and differ only in the cookie passed. Message types
                // not listed do nothing.
                OnViewCommand = new Command(id =>
                {
                    switch (((ViewToModelMessageBase)id).MessageType)
                    {
                        case ViewToModelMessageBase.BaseMessageType.MultiTouchMessage:
                            {
                                MultiTouchOccurance item = (MultiTouchOccurance)id;
                                if (item != null)
                                {
                                    SendMultiTouch(item.Finger, item.X, item.Y, item.TouchType);
                                }
                            }
                            break;
                        case ViewToModelMessageBase.BaseMessageType.MissingBitmap:
                            {
                                MissingMessage item = (MissingMessage)id;
                                if (item != null)
                                {
                                    SendMissingImage(item.ID);
                                }
                            }
                            break;
                        case ViewToModelMessageBase.BaseMessageType.MissingFont:
                            {
                                MissingMessage item = (MissingMessage)id;
                                if (item != null)
                                {
                                    SendMissingFont(item.ID);
                                }
                            }
                            break;
                        case ViewToModelMessageBase.BaseMessageType.Channel_RemDim:
                            SendHighlightRemDim((ChannelGroupRemDimHighlightCommand)id, Protocol.NETWORKREMOTE_REMDIMCHANNELS);
                            break;
                        case ViewToModelMessageBase.BaseMessageType.Channel_Highlight:
                            SendHighlightRemDim((ChannelGroupRemDimHighlightCommand)id, Protocol.NETWORKREMOTE_HIGHLIGHTCHANNELS);
                            break;
                        case ViewToModelMessageBase.BaseMessageType.Group_RemDim:
                            SendHighlightRemDim((ChannelGroupRemDimHighlightCommand)id, Protocol.NETWORKREMOTE_REMDIMGROUPS);
                            break;
                        case ViewToModelMessageBase.BaseMessageType.Group_Highlight:
                            SendHighlightRemDim((ChannelGroupRemDimHighlightCommand)id, Protocol.NETWORKREMOTE_HIGHLIGHTGROUPS);
                            break;
                        case ViewToModelMessageBase.BaseMessageType.Request_GroupChannelData:
                            SendRequestChannelAndGroupDataMessage();
                            break;
                        default:
                            break;
                    }
                });

                // Returning true keeps this timer running for the life of the app, and each
                // instance of the class starts its own.
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), () =>
                {
                    ProcessTimer();
                    return true;
                });
            }

            /// <summary>
            /// Runs on every tick, but only while the socket reports connected, so a countdown
            /// pauses while the socket is down. The decrement comes before the check: from 10, the
            /// tenth tick brings it to 0 and fires.
            /// </summary>
            public void ProcessTimer()
            {
                if (mSocket != null && mSocket.IsConnected())
                {
                    mTimeout--;
                    switch (mStatus)
                    {
                        // A handshake timeout marks the session Disconnected and reports it, but
                        // leaves the socket open.
                        case iRSiteDataManager_Status.iRSiteDataManager_Status_Connecting:
                            //did our connection attempt timeout?
                            if (mTimeout <= 0)
                            {
                                mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
                                if (OnSocketError != null)
                                {
                                    OnSocketError("Connection timed out");
                                }
                            }
                            break;
                        // A caps timeout does not send another caps request.
                        // InitiateDeskConnection goes on to the connect message using whatever
                        // Capability the desk already holds, so a desk without the high-res bit
                        // gets the clamped size.
                        case iRSiteDataManager_Status.iRSiteDataManager_Status_RequestingCaps:
                            //did our connection attempt timeout?
                            //if so resend the caps request.
                            if (mTimeout <= 0)
                            {
                                InitiateDeskConnection();
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Raises PropertyChanged synchronously on the calling thread. Nothing happens when
            /// there are no subscribers.
            /// </summary>
            public void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this,
                                    new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// This is async void, so callers regain control at the first await and can neither
            /// wait for the connect nor see its exceptions. An open socket is aborted and given 500
            /// ms to close before the new connect. The result comes back through
            /// MSocket_OnConnected, and the status is not changed here.
            /// </summary>
            public async void OpenSocketConnectionWithDesk(Desk desk)
            {
                //if we have an open connection, close it.
                if (mSocket.IsConnected())
                {
                    mSocket.Abort();
                    await Task.Delay(500);
                }

                mCurrentDesk = desk;
                mSocket.Connect(mCurrentDesk.IP, (int)mCurrentDesk.ListenPort);
            }

            /// <summary>
            /// Only a Connected session is closed and marked. A session still in its handshake
            /// keeps its status, so HandleOnResume will not reconnect it.
            /// </summary>
            public void HandleOnSleep()
            {
                if (mStatus == iRSiteDataManager_Status.iRSiteDataManager_Status_Connected)
                {
                    mSocket.Abort();
                    mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_DisconnectedAfterSleep;
                }
            }

            /// <summary>
            /// Resumes only a session that HandleOnSleep closed. Setting ReconnectAttempt first is
            /// what makes MSocket_OnConnected restart the handshake by itself instead of raising
            /// OnSocketConnected.
            /// </summary>
            public void HandleOnResume()
            {
                if (mStatus == iRSiteDataManager_Status.iRSiteDataManager_Status_DisconnectedAfterSleep)
                {
                    mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_ReconnectAttempt;
                    ReopenConnection();
                }
            }

            /// <summary>
            /// With no current desk it returns at once, and the status stays ReconnectAttempt. The
            /// connect runs 500 ms later, against whichever desk is current at that moment.
            /// </summary>
            public async void ReopenConnection()
            {
                //we need to open a connection after a delay to allow the network to switch over.
                if (mCurrentDesk == null)
                { return; }

                await WaitAndExecute(500, () =>
                {
                    mSocket.Connect(mCurrentDesk.IP, (int)mCurrentDesk.ListenPort);
                });
            }

            /// <summary>
            /// Call this to start attempting to connect to the console. A socket connection must be made first.
            /// </summary>
            public void StartDeskConnection( uint widthInPixels, uint heightInPixels)
            { 
                // A new session restarts ping numbering.
                mPingCount = 0;
                // Both pairs get the unscaled size: the pixel pair is kept for later reconnects,
                // and the device-independent pair is the input to the clamp.
                mWidthInPixels = mInitialDeviceIndependentWidth = widthInPixels;
                mHeightInPixels = mInitialDeviceIndependentHeight = heightInPixels;

                //if this is a manually added desk, we do not know if the console will support high-res bitmap resources.
                //therefore we need to get the desk caps before continuing to connect.
                if (mCurrentDesk.ManuallyAdded)
                {
                    // The caps reply in ProcessIncoming sets Capability and Name, then continues
                    // with InitiateDeskConnection. If no reply arrives within about one second,
                    // the timer continues the same way.
                    mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_RequestingCaps;
                    mTimeout = 10;
                    SendDeskCapsRequest();
                    return;
                }

                // Desks that were not added by hand use the Capability they already hold, so the
                // connect message goes out at once.
                InitiateDeskConnection();
            }

            /// <summary>
            /// Clamps the longer side of the size sent to the desk to 499 when capability bit 0 is
            /// clear, and keeps the aspect ratio. It rewrites the mInitialDeviceIndependent fields
            /// in place, so callers must load them with unscaled sizes first. When scaling happens,
            /// ResolutionScaleFactor becomes the factor last set from outside times the clamp ratio,
            /// so it maps the page's device units onto the size sent, and scaling the same sizes
            /// again on a reconnect gives the same factor; otherwise it keeps its previous value.
            /// </summary>
            private void ScaleDimensionsIfNotHighResSupported()
            {
                //medium resolution bitmap support
                if ((mCurrentDesk.Capability & (uint)Protocol.DeskCapabilityFlags.NETWORKREMOTE_DESKCAPABILITYFLAGS_SUPPORTSHIRES) == 0)
                {
                    // Example, with the capability bit clear: 1024 x 768 has width as the longer
                    // side, so the ratio is 499/1024 ≈ 0.4873. The size sent is 499 x 374 (374.25
                    // truncated), and a requested factor of 2 becomes about 0.975.
                    float maxAllowedDI = 499.0f;
                    // Because the test is >=, a side of exactly 499 still enters the block with a
                    // ratio of 1, which resets the factor to the requested value. A size of 498 x
                    // 300 skips the block.
                    if (mInitialDeviceIndependentWidth >= maxAllowedDI ||
                        mInitialDeviceIndependentHeight >= maxAllowedDI)
                    {
                        float aspectConversion = 1.0f;
                        // Ties go to the else branch: 600 x 600 becomes 499 x 499 through the
                        // height ratio.
                        if (mInitialDeviceIndependentWidth > mInitialDeviceIndependentHeight)
                        {
                            aspectConversion = maxAllowedDI / mInitialDeviceIndependentWidth;
                            // The uint casts truncate, so the shorter side is rounded down.
                            mInitialDeviceIndependentWidth = (uint)maxAllowedDI;
                            mInitialDeviceIndependentHeight = (uint)(aspectConversion * mInitialDeviceIndependentHeight);
                        }
                        else
                        {
                            aspectConversion = maxAllowedDI / mInitialDeviceIndependentHeight;
                            mInitialDeviceIndependentHeight = (uint)maxAllowedDI;
                            mInitialDeviceIndependentWidth = (uint)(aspectConversion * mInitialDeviceIndependentWidth);
                        }
                        mResolutionFactor = mRequestedResolutionFactor * aspectConversion;
                        OnPropertyChanged("ResolutionScaleFactor");
                    }
                }
            }

            /// <summary>
            /// This is async void: the caller continues at once, and the status, timeout and
            /// connect message follow about 200 ms later. The direct path and both caps paths
            /// (reply or timeout) end here, and this is the only place the connect message is sent
            /// from.
            /// </summary>
            private async void InitiateDeskConnection()
            {
                //we have to wait a small amount of time in order for the async close operation to complete.
                //otherwise we could set our state var to disconnected when its finishing process and throw away the showstream frame data we receive after connecting.
                await Task.Delay(200);

                ScaleDimensionsIfNotHighResSupported();

                // The status changes only after the delay, so until then the timer still sees the
                // earlier state.
                mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_Connecting;
                //do a connection timeout.
                mTimeout = 10;
                // Both dpi fields are sent as 0. The console's answer comes back as a
                // ConsoleResponse packet, which ProcessIncoming handles.
                SendConnectDisplayMessage(mCurrentDesk.Password, mInitialDeviceIndependentWidth, mInitialDeviceIndependentHeight, 0, 0);
            }

            /// <summary>
            /// Call this to disconnect from the console, or cancel trying to reconnect.
            /// Use this instead of _socket
            /// </summary>
            public async void Abort()
            {
                //we set the status here rather than in the code so that we dont recconect because we get a disconnected response before waking up.
                mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;

                if (mSocket == null)
                { return; }
                // This is async void, so callers return at the await, and the 200 ms delay holds
                // back nothing after it.
                mSocket.Abort();
                await Task.Delay(200);
            }

            /// <summary>
            /// A success while the status is ReconnectAttempt restarts the handshake with the
            /// stored pixel size; ReopenConnection has already checked mCurrentDesk. Any other
            /// success is handed to the listener. A failure marks the session Disconnected and
            /// reports it.
            /// </summary>
            private void MSocket_OnConnected(bool success)
            {
                if (success)
                {
                    if (mStatus == iRSiteDataManager_Status.iRSiteDataManager_Status_ReconnectAttempt)
                    {
                        StartDeskConnection(mWidthInPixels, mHeightInPixels);
                    }
                    else
                    {
                        if (OnSocketConnected != null)
                        {
                            OnSocketConnected(mCurrentDesk);
                        }
                    }

                }
                else
                {
                    mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
                    if (OnSocketError != null)
                    {
                        OnSocketError("Connection Failed");
                    }
                }
            }

            private void MSocket_OnIncomingData(PacketManager pm)
            {
                ProcessIncoming(pm);
            }

            /// <summary>
            /// A disconnect leaves the status as it is. The status changes instead through Abort,
            /// HandleOnSleep, socket errors and console responses.
            /// </summary>
            private void MSocket_OnSocketDisconnected()
            {
            }

            /// <summary>
            /// Every socket error ends the session state, including one during a reconnect attempt,
            /// so no automatic reconnect follows it.
            /// </summary>
            private void MSocket_OnSocketError(string error)
            {
                mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
                if (OnSocketError != null)
                {
                    OnSocketError(error);
                }
            }

            /// <summary>
            /// Waits, then runs the action. An exception from the action is stored in the returned
            /// task and is rethrown in the method that awaits it.
            /// </summary>
            private async Task WaitAndExecute(int milisec, Action actionToExecute)
            {
                await Task.Delay(milisec);
                actionToExecute();
            }

            /// <summary>
            /// Session states. Only Connected lets graphics packets through; DisconnectedAfterSleep
            /// and ReconnectAttempt drive the resume path; Connecting and RequestingCaps are the
            /// two states with a timeout.
            /// </summary>
            enum iRSiteDataManager_Status
            {
                iRSiteDataManager_Status_Disconnected,
                iRSiteDataManager_Status_DisconnectedAfterSleep, //did we abort connection because the app went to sleep?
                iRSiteDataManager_Status_Connecting,
                iRSiteDataManager_Status_Connected,
                iRSiteDataManager_Status_RequestingCaps, //we are attempting to connect and or known if the console supports high resolution images. this is only for manually added desks
                iRSiteDataManager_Status_ReconnectAttempt,
            }

            #region Receive Methods
            /// <summary>
            /// Called from the socket's data event. Parsing is posted to the main thread, so this
            /// method returns before any packet is handled. The loop drains every complete packet
            /// the PacketManager holds and dispatches each by its type string; types not listed are
            /// skipped.
            /// </summary>
            protected void ProcessIncoming(PacketManager packetManager)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Packet nextPacket = null;
                    while (packetManager.GetNextPacket(out nextPacket))
                    {
                        switch (nextPacket.TypeString)
                        {
                            // The result code is a big-endian uint32 at byte 20 of the raw packet.
                            // Codes other than the three below are ignored and leave the status as
                            // it was.
                            case Protocol.ConsoleResponse:
                                {
                                    //get connection status
                                    Protocol.ConsoleResponseCode connectCode = (Protocol.ConsoleResponseCode)PacketManager.NetworkToHostOrderUInt32(nextPacket.RawData, 20);
                                    switch (connectCode)
                                    {
                                        case Protocol.ConsoleResponseCode.Connected:
                                            {
                                                // Connected must be set before OnDeskConnected
                                                // fires, so that graphics packets in this batch and
                                                // later ones are drawn.
                                                mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_Connected;
                                                //if this is a phone and we are a remote, request channel and group data
                                                if (Device.Idiom == Xamarin.Forms.TargetIdiom.Phone && ((App)Xamarin.Forms.Application.Current).IsRemote && (mCurrentDesk.Capability & (uint)Protocol.DeskCapabilityFlags.NETWORKREMOTE_DESKCAPABILITYFLAGS_SUPPORTSWATCHINTERFACE) != 0)
                                                {
                                                    // Channel and group data is requested only on a
                                                    // phone running as a remote, against a desk whose
                                                    // Capability has the watch interface bit set. The
                                                    // replies come back as CHANNELS and GROUPS packets.
                                                    SendRequestChannelAndGroupDataMessage();
                                                }
                                                if (OnDeskConnected != null)
                                                {
                                                    OnDeskConnected(mCurrentDesk);
                                                }
                                            }
                                            break;
                                        case Protocol.ConsoleResponseCode.Connect_Failed:
                                            {
                                                mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
                                                if (OnSocketError != null)
                                                {
                                                    OnSocketError("Connection Failed");
                                                }
                                            }
                                            break;
                                        case Protocol.ConsoleResponseCode.Password_Invalid:
                                            {
                                                // PasswordRequired stays set on the Desk object
                                                // after this failure.
                                                mCurrentDesk.PasswordRequired = true;
                                                mStatus = iRSiteDataManager_Status.iRSiteDataManager_Status_Disconnected;
                                                if (OnPasswordIncorrect != null)
                                                {
                                                    OnPasswordIncorrect(mCurrentDesk);
                                                }
                                            }
                                            break;
                                    }
                                }
                                break;
                            // The bool tells the receiver whether the packet holds channels (true)
                            // or groups (false).
                            case Protocol.NETWORKREMOTE_CHANNELS:
                                {
                                    if (GFXCommand != null)
                                    {
                                        GFXCommand.Execute(new ChannelsAndGroupsData(true, nextPacket));
                                    }
                                }
                                break;
                            case Protocol.NETWORKREMOTE_GROUPS:
                                {
                                    if (GFXCommand != null)
                                    {
                                        GFXCommand.Execute(new ChannelsAndGroupsData(false, nextPacket));
                                    }
                                }
                                break;
                            // Replies of the four highlight and remote-dim types share one
                            // handler, and the type string is passed along to tell them apart.
                            case Protocol.NETWORKREMOTE_REMDIMCHANNELS:
                            case Protocol.NETWORKREMOTE_HIGHLIGHTCHANNELS:
                            case Protocol.NETWORKREMOTE_REMDIMGROUPS:
                            case Protocol.NETWORKREMOTE_HIGHLIGHTGROUPS:
                                {
                                    if (GFXCommand != null)
                                    {
                                        GFXCommand.Execute(new SelectedChannelsGroups(nextPacket, nextPacket.TypeString));
                                    }
                                }
                                break;
                            // Answer to the caps request: Capability is a big-endian uint32 at
                            // byte 18, and the name starts at byte 22.
                            case Protocol.NETWORKREMOTE_REQUESTDESKINFORESPONSE_MESSAGETYPE:
                                {
                                    mCurrentDesk.Capability = PacketManager.NetworkToHostOrderUInt32(nextPacket.RawData, 18);
                                    //get our name
                                    string name = "";
                                    //now get the name
                                    for (int i = 22; i < nextPacket.RawData.Length; ++i)
                                    {
                                        // Each byte becomes one char in U+0000 to U+00FF, so a
                                        // name with multi-byte UTF-8 characters comes out as
                                        // separate characters. The name ends at the first zero
                                        // byte or at the end of the packet, and a zero at byte 22
                                        // gives an empty name.
                                        char c = (char)nextPacket.RawData[i];
                                        if (c != 0)
                                        {
                                            name = name + c;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    mCurrentDesk.Name = name;
                                    // This runs whatever the current status is.
                                    InitiateDeskConnection();
                                }
                                break;
                            case Protocol.NETWORKREMOTE_DISPLAYPING_MESSAGETYPE:
                                // Pre-increment: the first ping of a session is answered with 1,
                                // the second with 2.
                                SendPingResponse(++mPingCount);
                                break;
                            // Image and font uploads are passed on in any status, unlike GFX
                            // packets.
                            case Protocol.NETWORKREMOTE_UPLOADIMAGEBMP_MESSAGETYPE:
                                {
                                    if (GFXCommand != null)
                                    {
                                        GFXCommand.Execute(new GFXUploadImageBitmap(nextPacket));
                                    }
                                }
                                break;
                            case Protocol.NETWORKREMOTE_UPLOADIMAGE_MESSAGETYPE:
                                {
                                    if (GFXCommand != null)
                                    {
                                        GFXCommand.Execute(new GFXUploadImage(nextPacket));
                                    }
                                }
                                break;
                            case Protocol.NETWORKREMOTE_CREATEIMAGE_MESSAGETYPE:
                                {
                                    //send createImage packet, the Type will determine whether the image is downsampled.
                                    if (GFXCommand != null)
                                    {
                                        GFXCommand.Execute(new GFXImageCreateType(nextPacket));
                                    }
                                }
                                break;
                            case Protocol.FontUploadType:
                                {
                                    if (GFXCommand != null)
                                    {
                                        GFXCommand.Execute(new GFXFontUpload(nextPacket));
                                    }
                                }
                                break;
                            case Protocol.GFXType:
                                {
                                    // GFX packets are dropped unless the status is Connected, and
                                    // a dropped packet gets no completion ack.
                                    if (mStatus == iRSiteDataManager_Status.iRSiteDataManager_Status_Connected)
                                    {
                                        Packet_GFX nextGfxPacket = new Packet_GFX(nextPacket.RawData);
                                        //we have to immediately send packet completed
                                        SendPacketComplete(nextGfxPacket.PacketID);
                                        // Drawing follows the ack and runs on the main thread, one
                                        // operation at a time.
                                        ProcessGFXPacket(nextGfxPacket);
                                    }
                                }
                                break;
                        }
                    }
                });
            }

            /// <summary>
            /// Pass in a Packet_GFX that we allocated. It can contain many GFX ops
            /// </summary>
            /// <param name="gfxPacket"></param>
            private void ProcessGFXPacket(Packet_GFX gfxPacket)
            {
                int gfxCommand = gfxPacket.RawData[25];
                // CurrentOperation gives the op code at the current position, and any value of 0
                // or below ends the loop. All offsets below are relative to CurrentOperationIndex,
                // with fields starting at +2, and multi-byte values are read big-endian.
                while ((gfxCommand = gfxPacket.CurrentOperation()) > 0)
                {
                    switch ((Protocol.GFXPacketType)gfxCommand)
                    {
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_STARTPAINT://start paint
                            if (GFXCommand != null)
                            {
                                GFXCommand.Execute(new GFXStartPaint());
                            }
                            break;
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_ENDPAINT://finish paint
                            {
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXEndPaint());
                                }
                            }
                            break;
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_FILLRECTANGLE://fill rectangle
                            {
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXFillRectangle(PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 2),//left
                                                                 PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 4),//top
                                                                 PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 6),//width
                                                                 PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 8),//height
                                                                 gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 10]));//pIndex
                                }
                            }
                            break;
                        // Same layout as the palette fill, except that three colour bytes at +10,
                        // +11 and +12 take the place of the index.
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_FILLRECTANGLERGB://fill rectangle rgb
                            {
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXFillRectangleRGB(PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 2),//left
                                                                 PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 4),//top
                                                                 PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 6),//width
                                                                 PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 8),//height
                                                                 gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 10],
                                                                 gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 11],
                                                                 gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 12]));
                                }
                            }
                            break;
                        // The ID and both source offsets are uint32 values at +2, +14 and +18.
                        // Position and size are uint16 values from +6 to +12.
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_OUTPUTBITMAPBYID://output bitmap
                            {
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXOutputBitmapByID(
                                         PacketManager.NetworkToHostOrderUInt32(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 2),//id
                                         PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 6),//x
                                         PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 8),//y
                                         PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 10),//width
                                         PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 12),//height
                                         PacketManager.NetworkToHostOrderUInt32(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 14),//srcleft
                                         PacketManager.NetworkToHostOrderUInt32(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 18)));//srctop
                                }
                            }
                            break;
                        // Position and size are read as uint16 and cast to short, so 0xFFFF
                        // arrives as -1 and any value from 0x8000 up is negative. The four
                        // trailing uint16 values from +14 to +20 are passed unsigned.
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_OUTPUTSCALEDBITMAPBYID://output scaled bitmap
                            {
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXOutputScaledBitmapByID(
                                         PacketManager.NetworkToHostOrderUInt32(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 2),//id
                                         (short)PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 6),//x
                                         (short)PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 8),//y
                                         (short)PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 10),//width
                                         (short)PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 12),//height
                                         PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 14),
                                         PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 16),
                                         PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 18),
                                         PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 20)));
                                }
                            }
                            break;
                        // The fixed fields end at +15 (two bytes at +2 and +3, then six uint16
                        // values from +4), so the text starts at +16. Each byte up to the zero
                        // terminator becomes one char. The operation must contain that terminator,
                        // because the read has no other stop.
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_OUTPUTTEXT://output text with built in font
                            {
                                string currentString = "";
                                byte nextCharacter;
                                int characterIndex = 0;
                                bool continueLoop = true;
                                while (continueLoop)
                                {
                                    nextCharacter = gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 4 + 12 + characterIndex++];
                                    if (nextCharacter == 0)
                                    {
                                        continueLoop = false;
                                    }
                                    else
                                    {
                                        currentString = currentString + (char)nextCharacter;
                                    }
                                }
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXOutputTextBuiltInFont(gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 2],
                                        gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 3],
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 4),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 6),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 8),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 10),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 12),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 14),
                                        currentString));
                                }
                            }
                            break;
                        // Here the font ID is a uint32 at +2 and a byte at +6, which moves the six
                        // uint16 fields to +7 through +18, so the text starts at +19. The same
                        // zero-terminated, one-byte-per-char reading applies.
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_OUTPUTTEXTBYFONTID://output text
                            {
                                string currentString = "";
                                byte nextCharacter;
                                int characterIndex = 0;
                                bool continueLoop = true;
                                while (continueLoop)
                                {
                                    nextCharacter = gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 4 + 15 + characterIndex++];
                                    if (nextCharacter == 0)
                                    {
                                        continueLoop = false;
                                    }
                                    else
                                    {
                                        currentString = currentString + (char)nextCharacter;
                                    }
                                }
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXOutputText(PacketManager.NetworkToHostOrderUInt32(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 2),
                                        gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 6],
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 7),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 9),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 11),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 13),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 15),
                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 17),
                                        currentString));
                                }
                            }
                            break;
                        // Palette entry: the index and three colour bytes sit at +2 to +5.
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_SETPALETTEENTRY://set palette entry
                            {
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXSetPaletteEntry(gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 2],//index
                                                                gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 3],//r
                                                                gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 4],//g
                                                                gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 5]));//b
                                }
                            }
                            break;
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_SETPIXEL://set pixel
                            {
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXSetPixel(PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 2),//x
                                                             PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 4),//y
                                                             gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 6]));//pindex
                                }
                            }
                            break;
                        case Protocol.GFXPacketType.F2SPFGFX_OPERATION_DRAWLINE://draw line
                            {
                                if (GFXCommand != null)
                                {
                                    GFXCommand.Execute(new GFXDrawLine(PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 2),//startx
                                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 4),//starty
                                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 6),//endx
                                                        PacketManager.NetworkToHostOrderUInt16(gfxPacket.RawData, gfxPacket.CurrentOperationIndex + 8),//endy
                                                        gfxPacket.RawData[gfxPacket.CurrentOperationIndex + 10]));//pindex
                                }
                            }
                            break;
                    }
                    // Advancing happens every time, so an unrecognised op code draws nothing and
                    // the loop moves on.
                    gfxPacket.AdvanceToNextOperation();
                }
            }
            #endregion

            #region Send
            /// <summary>
            /// The payload is just the zero placeholder. The replies arrive as CHANNELS and GROUPS
            /// packets, which are routed to GFXCommand.
            /// </summary>
            public void SendRequestChannelAndGroupDataMessage()
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                SendPacket(msg, Protocol.RequestChannelGroupData);
            }

            /// <summary>
            /// After the placeholder, the payload holds the touch type byte, the finger number,
            /// then x and y as big-endian uint32 values. It is sent whenever the socket is
            /// connected, whatever the session status.
            /// </summary>
            public void SendMultiTouch(ushort finger, uint xPos, uint yPos, byte type)
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                msg.Add(type);
                msg.AddRange(PacketManager.HostToNetworkOrder(finger));
                msg.AddRange(PacketManager.HostToNetworkOrder(xPos));
                msg.AddRange(PacketManager.HostToNetworkOrder(yPos));
                SendPacket(msg, Protocol.DisplayMultiTouch);
            }

            /// <summary>
            /// The size is always remembered for reconnects but is sent only while Connected. The
            /// unscaled size is reloaded before clamping, so each resize is clamped from scratch.
            /// Example, without high-res support: 1920 x 1080 becomes 499 x 280 (280.69 truncated)
            /// in a payload of 4 + 4 + 4 = 12 bytes.
            /// </summary>
            public void SendDisplayResized(uint widthInPixels, uint heightInPixels)
            {
                mWidthInPixels = widthInPixels;
                mHeightInPixels = heightInPixels;

                if (mStatus != iRSiteDataManager_Status.iRSiteDataManager_Status_Connected)
                { return; }

                mInitialDeviceIndependentWidth = widthInPixels;
                mInitialDeviceIndependentHeight = heightInPixels;

                ScaleDimensionsIfNotHighResSupported();

                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                msg.AddRange(PacketManager.HostToNetworkOrder(mInitialDeviceIndependentWidth));
                msg.AddRange(PacketManager.HostToNetworkOrder(mInitialDeviceIndependentHeight));
                SendPacket(msg, Protocol.DisplayResized);
            }

            /// <summary>
            /// The reply is parsed in ProcessIncoming under the desk-info response type.
            /// </summary>
            private void SendDeskCapsRequest()
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                if (mSocket != null)
                {
                    SendPacket(msg, Protocol.RequestDeskInfo);
                }
            }

            /// <summary>
            /// Acknowledges a GFX packet by its one-byte ID.
            /// </summary>
            private void SendPacketComplete(byte PacketID)
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                msg.Add(PacketID);
                if (mSocket != null)
                {
                    SendPacket(msg, Protocol.GFXCompleteType);
                }
            }

            /// <summary>
            /// The payload is the placeholder followed by the count, so SendPacket writes a length
            /// of 8 + 16 = 24.
            /// </summary>
            private void SendPingResponse(uint pingCount)
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                msg.AddRange(PacketManager.HostToNetworkOrder(pingCount));
                if (mSocket != null)
                {
                    SendPacket(msg, Protocol.NETWORKREMOTE_DISPLAYPING_MESSAGETYPE);
                }
            }

            /// <summary>
            /// The payload is the placeholder followed by the font ID as a big-endian uint32.
            /// </summary>
            private void SendMissingFont(uint id)
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                msg.AddRange(PacketManager.HostToNetworkOrder(id));
                if (mSocket != null)
                {
                    SendPacket(msg, Protocol.NETWORKREMOTE_MISSINGFONT_MESSAGETYPE);
                }
            }

            /// <summary>
            /// Same layout as SendMissingFont, but sent under the missing-image type.
            /// </summary>
            private void SendMissingImage(uint id)
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                msg.AddRange(PacketManager.HostToNetworkOrder(id));
                if (mSocket != null)
                {
                    SendPacket(msg, Protocol.NETWORKREMOTE_MISSINGIMAGE_MESSAGETYPE);
                }
            }

            /// <summary>
            /// Unlike the other senders, this payload has no zero placeholder: it opens with the
            /// item count, followed by one big-endian uint32 per ID. Example: IDs 3 and 9 give 12
            /// bytes, with the count 2 first. The cookie picks highlight or remote-dim, and
            /// channels or groups.
            /// </summary>
            private void SendHighlightRemDim(ChannelGroupRemDimHighlightCommand item, string cookie)
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)item.Items.Count));//number of items
                foreach (uint srId in item.Items)
                {
                    msg.AddRange(PacketManager.HostToNetworkOrder(srId));
                }
                SendPacket(msg, cookie);
            }

            /// <summary>
            /// The payload is the placeholder, width, height and flags, then the password as UTF-8
            /// with a zero terminator, then the x and y dpi. The password must not be null:
            /// Encoding.GetBytes throws on null, and this call is outside SendPacket's try.
            /// </summary>
            private void SendConnectDisplayMessage(string password, uint width, uint height, uint xdpi, uint ydpi)
            {
                List<byte> msg = new List<byte>();
                msg.AddRange(PacketManager.HostToNetworkOrder((uint)0));//initialize the packet length, we fix it later.
                msg.AddRange(PacketManager.HostToNetworkOrder(width));
                msg.AddRange(PacketManager.HostToNetworkOrder(height));
                // The remote flag and the monitor flag are exclusive, and the low three bits are
                // added in either case.
                uint flags = 0;
                if (((App)Xamarin.Forms.Application.Current).IsRemote)
                {
                    flags = (uint)Protocol.ConnectDisplayFlags.NETWORKREMOTE_CONNECTDISPLAY_FLAGS_ISRIGGERSREMOTE;//remote
                }
                else
                {
                    flags = (uint)Protocol.ConnectDisplayFlags.NETWORKREMOTE_CONNECTDISPLAY_FLAGS_ISREMOTEMONITOR;//show stream
                }
                flags = flags | 7u;//send images, split packets, high/low res images

                msg.AddRange(PacketManager.HostToNetworkOrder(flags));
                msg.AddRange(System.Text.Encoding.UTF8.GetBytes(password));
                msg.Add(0);//terminate the string
                msg.AddRange(PacketManager.HostToNetworkOrder(xdpi));
                msg.AddRange(PacketManager.HostToNetworkOrder(ydpi));
                SendPacket(msg, Protocol.ConnectDisplay);
            }
            /// <summary>
            /// Builds the frame: the protocol cookie, the version, a uint32 length equal to the
            /// payload size plus 16, the message cookie, then the payload. If the socket is absent
            /// or not connected, the frame is silently dropped. An exception while building or
            /// sending is reported through OnSocketError as "SendPacket Failed".
            /// </summary>
            private void SendPacket(List<byte> MessagePayload, string MessageCookie)
            {
                try
                {
                    List<byte> theRawMessage = new List<byte>();
                    theRawMessage.AddRange(System.Text.Encoding.UTF8.GetBytes(Protocol.CookieType));
                    theRawMessage.AddRange(PacketManager.HostToNetworkOrder(Protocol.PROTOCOL_VERSION));
                    theRawMessage.AddRange(PacketManager.HostToNetworkOrder((uint)(MessagePayload.Count + 16)));
                    theRawMessage.AddRange(System.Text.Encoding.UTF8.GetBytes(MessageCookie));
                    theRawMessage.AddRange(MessagePayload.ToArray());
                    if (mSocket != null && mSocket.IsConnected())
                    {
                        mSocket.SendBytes(theRawMessage.ToArray());
                    }
                }
                catch (Exception)
                {
                    if (OnSocketError != null)
                    {
                        OnSocketError("SendPacket Failed");
                    }
                }
            }
            #endregion
        }
    }
}
