/*
 * Base class for desk discovery: Connect and Disconnect defer to the virtual RunUDP and StopUDP,
 * which do nothing here. NewDeskFound parses one announcement message and raises OnReceiveNewDesk
 * with the decoded fields.
 */
using System;
using System.Threading.Tasks;
using ZerOSMobile.Comms;
using ZerOSMobile.Interface;

namespace ZerOSMobile.Comms
{
    public class UDP : IUDP
    {
        /// <summary>
        /// Only read by IsConnected; this class never assigns it, so it stays false unless a
        /// derived class sets it.
        /// </summary>
        protected bool mConnected;

        /// <summary>
        /// Call me when the UDP messages determine a new desk is on the network
        /// </summary>
        public event ConnectionDelegates.ReceiveNewDesk OnReceiveNewDesk;

        protected virtual void StopUDP()
        {

        }

        protected virtual Task RunUDP()
        {
            return null;
        }

        public void Connect()
        {
            // The returned Task is not awaited; the base version returns null.
            RunUDP();
        }

        public void Disconnect()
        {
            StopUDP();
        }

        public bool IsConnected()
        {
            return mConnected;
        }

        public void NewDeskFound(byte[] message, string ip)
        {
            // offset into message - skip Cookie and Version and Type
            int messageOffset = 16;

            string DeskName = "";
            // At least 19 bytes are needed: 16 header bytes, a password-caps byte and a 2-byte
            // port; shorter or null messages raise no event.
            if (message == null || message.Length < messageOffset + 3)
            {
                return;
            }
            byte PasswordCaps = message[messageOffset];
            ushort Port = PacketManager.NetworkToHostOrderUInt16(message, messageOffset + 1);
            messageOffset += 3;

            // Each name byte becomes one char, up to a zero byte or the end.
            while (messageOffset < message.Length && message[messageOffset] != 0)
            {
                DeskName += ((char)message[messageOffset++]);
            }
            // Skip the terminating NULL
            messageOffset++;

            // These two bytes are read but their value is discarded; the offset moves past them
            // either way.
            if (messageOffset + 1 < message.Length)
            {
                try
                {
                    PacketManager.NetworkToHostOrderUInt16(message, messageOffset);
                }
                catch (Exception)
                {
                }
            }

            messageOffset += 2;


            uint Caps = 0;
            // Caps stays 0 unless all four bytes exist; Status stays Unknown without its byte. A
            // 19-byte message gives an empty name, caps 0 and Unknown.
            if (messageOffset + 3 < message.Length)
            {
                Caps = PacketManager.NetworkToHostOrderUInt32(message, messageOffset);
            }

            messageOffset += 4;

            string SerialNumber = "";

            Protocol.TrackingBackupStatus Status = Protocol.TrackingBackupStatus.Unknown;
            if (messageOffset < message.Length)
            {
                Status = (Protocol.TrackingBackupStatus)message[messageOffset];
            }

            if (OnReceiveNewDesk != null)
            {
                // Paired (2) counts as not requiring a password; only Required (1) gives true.
                OnReceiveNewDesk(
                    Port,
                    ip,
                    DeskName,
                    PasswordCaps == (byte)Protocol.DeskPasswordCaps.Required,
                    Caps,
                    SerialNumber,
                    Status
                    );
            }
        }
    }
}
