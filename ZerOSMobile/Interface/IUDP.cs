/*
 * Discovery contract implemented by UDP: Connect and Disconnect start and stop discovery, and each
 * announced desk arrives through OnReceiveNewDesk.
 */
using ZerOSMobile.Comms;

namespace ZerOSMobile.Interface
{
    public interface IUDP
    {
        void Disconnect();
        void Connect();
        bool IsConnected();
        event ConnectionDelegates.ReceiveNewDesk OnReceiveNewDesk;
    }
}
