/*
 * Delegate signatures shared by the socket, UDP discovery and desk-connection code, so that events
 * on ISocket, IUDP and UDP all use the same shapes for connection, data, error and discovery
 * notifications.
 */
using System;
using ZerOSMobile.Items;

namespace ZerOSMobile.Comms
{
    /// <summary>
    /// A collection of connection delegates
    /// </summary>
    public static class ConnectionDelegates
    {
        public delegate void UDPLoopTerminated(Exception code);
        public delegate void OnDeskConnected(Desk desk);
        public delegate void OnPasswordIncorrect(Desk desk);
        public delegate void PasswordEntered(Desk desk, string enteredPassword);
        public delegate void OnConnectedEvent(bool success);
        public delegate void RecieveBytes(PacketManager pm);
        public delegate void OnDisconnectedEvent();
        public delegate void OnSocketError(string error);
        /// <summary>
        /// Raised by UDP.NewDeskFound, which always passes an empty serialNumber and sets
        /// passwordRequired only for the Required caps value.
        /// </summary>
        public delegate void ReceiveNewDesk(uint port, string ip, string name, bool passwordRequired, uint caps, string serialNumber, Protocol.TrackingBackupStatus status);
        public delegate void LockScreenOK();
        public delegate void ManuallyAddDesk(string ip, string name);
        public delegate void UDPAddressAlreadyInUse();
    }
}
