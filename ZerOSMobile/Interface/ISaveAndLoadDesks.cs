/*
 * Saves the desk list and loads it back as an ObservableCollection of Desk items.
 */
using System.Collections.ObjectModel;
using ZerOSMobile.Comms;
using ZerOSMobile.Items;

namespace ZerOSMobile.Interface
{
    public interface ISaveAndLoadDesks
    {
        void Save(ObservableCollection<Desk> list);

        ObservableCollection<Desk> Load();
    }
}
