/*
 * Socket contract: Connect takes an address and port and reports success, SendBytes writes raw
 * bytes, and received data arrives through OnIncomingData as a PacketManager to pull packets from.
 */
using ZerOSMobile.Comms;

namespace ZerOSMobile.Interface
{
    public interface ISocket
    {
        void SendBytes(byte[] Bytes);
        bool Connect(string ipAddress, int port);
        bool IsConnected();

        void Abort();

        event ConnectionDelegates.OnDisconnectedEvent OnSocketDisconnected;
        event ConnectionDelegates.OnConnectedEvent OnConnected;
        event ConnectionDelegates.RecieveBytes OnIncomingData;
        event ConnectionDelegates.OnSocketError OnSocketError;
    }
}
