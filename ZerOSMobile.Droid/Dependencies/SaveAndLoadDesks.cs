/*
 * Saves the desk list to an XML file in the app's personal folder and loads it back. A shared lock
 * keeps a save and a load from touching the file at once. Load returns an empty collection when
 * the file is missing or cannot be deserialized.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using static System.Environment;
using ZerOSMobile.Interface;
using ZerOSMobile.Items;

[assembly: Xamarin.Forms.Dependency(typeof(ZerOSMobile.Droid.Dependencies.SaveAndLoadDesks))]

namespace ZerOSMobile.Droid.Dependencies
{
    public class SaveAndLoadDesks : ISaveAndLoadDesks
    {
        static readonly string SAVED_DESKS_FILE = "desk_list4.xml";
        /// <summary>
        /// Static, so the lock holds across every instance.
        /// </summary>
        static object _locker = new object();

        string GetFilePath()
        {
            return Path.Combine(GetFolderPath(SpecialFolder.Personal), SAVED_DESKS_FILE);
        }
        public void Save(ObservableCollection<Desk> list)
        {
            lock (_locker) {
                XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Desk>));
                // FileMode.Create overwrites any existing file, so each save replaces the whole
                // list.
                using (StreamWriter stream = new StreamWriter(new FileStream(GetFilePath(), FileMode.Create))) {
                    serializer.Serialize(stream, list);
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation, so it is only reachable through an ISaveAndLoadDesks
        /// reference.
        /// </summary>
        ObservableCollection<Desk> ISaveAndLoadDesks.Load()
        {
            try {
                lock (_locker) {
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Desk>));
                    using (StreamReader stream = new StreamReader(new FileStream(GetFilePath(), FileMode.Open))) {
                        try {
                            return (ObservableCollection<Desk>)serializer.Deserialize(stream);
                        } catch (Exception ex) {
                            // A damaged or incompatible file is logged and treated like a missing
                            // one, falling through to the empty list.
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
            } catch (FileNotFoundException ex) {
                Console.WriteLine(ex.ToString());
            }
            return new ObservableCollection<Desk>();
        }
    }
}
