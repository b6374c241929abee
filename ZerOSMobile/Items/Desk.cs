/*
 * Holds one desk entry as a serializable, bindable model: plain fields carry the name, IP, port,
 * capability value, password flag and tracking backup status, and read-only text properties build
 * display strings from them. The setters for Name, IP, PasswordRequired and
 * TheTrackingBackupStatus raise PropertyChanged for the derived text property rather than for
 * themselves, so bound views refresh the composed labels.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using static ZerOSMobile.Comms.Protocol;

namespace ZerOSMobile.Items
{
    public class Desk : INotifyPropertyChanged
    {
        private String mName = "";
        private String mIP = "";
        private bool mManuallyAdded = false;
        [XmlIgnore]
        private long mLastTickCount = 0;
        private uint mListenPort = 0;
        private uint mCapability = 0;
        private bool mPasswordRequired = false;
        private TrackingBackupStatus mTrackingBackupStatus = TrackingBackupStatus.Unknown;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one also sets Password to
        /// an empty string, so a new Desk never starts with a null Password.
        /// </summary>
        public Desk()
        {
            Password = "";
        }

        public String Password { get; set; }

        public bool ManuallyAdded
        {
            get { return this.mManuallyAdded; }
            set { this.mManuallyAdded = value; }
        }

        public long LastTickCount
        {
            get { return this.mLastTickCount; }
            set { this.mLastTickCount = value; }
        }

        public String Name
        {
            get { return this.mName; }
            // Only NameText is notified, not Name, because NameText joins Name and IP; a binding
            // to Name alone will not see this change.
            set { this.mName = value; this.OnPropertyChanged("NameText"); }
        }

        public uint ListenPort
        {
            get { return this.mListenPort; }
            set { this.mListenPort = value; }
        }

        [XmlIgnore]
        public String NameText
        {
            get
            {
                // For example, Name "A" with an empty IP gives "A - ".
                return Name + " - " + IP;
            }
        }

        public uint Capability
        {
            get { return this.mCapability; }
            set { this.mCapability = value; }
        }

        public String IP
        {
            get { return this.mIP; }
            set { this.mIP = value; this.OnPropertyChanged("NameText"); }
        }

        public String PasswordText
        {
            get
            {
                // Only the flag decides the label: false gives an empty string so nothing shows,
                // and true gives the fixed text.
                if (false == mPasswordRequired)
                    return "";
                else
                    return "Password Req.";
            }
        }

        public bool PasswordRequired
        {
            get { return this.mPasswordRequired; }
            set { this.mPasswordRequired = value; this.OnPropertyChanged("PasswordText"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(String propertyName)
        {
            // Checks for subscribers first, because invoking a null event delegate throws
            // NullReferenceException.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public TrackingBackupStatus TheTrackingBackupStatus
        {
            get { return this.mTrackingBackupStatus; }
            set { this.mTrackingBackupStatus = value; this.OnPropertyChanged("TrackingBackupStatusText"); }
        }

        [XmlIgnore]
        public String TrackingBackupStatusText
        {
            get
            {
                String theString = "";

                // A status outside the four listed cases leaves theString empty, so the result is
                // just "Tracking Backup Status: ".
                switch (TheTrackingBackupStatus)
                {
                    case TrackingBackupStatus.Backup:
                        theString = "Backup";
                        break;
                    case TrackingBackupStatus.Disabled:
                        theString = "Disabled";
                        break;
                    case TrackingBackupStatus.Master:
                        theString = "Master";
                        break;
                    case TrackingBackupStatus.Unknown:
                        theString = "Unknown";
                        break;
                }

                return "Tracking Backup Status: " + theString;
            }
        }
    }
}
