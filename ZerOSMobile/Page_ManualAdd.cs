/*
 * A Xamarin.Forms page for entering a name and a dotted four-part address, one number per box.
 * Each box accepts only digits and is capped at 255, and pressing Completed moves focus to the
 * next box. After every edit the four boxes are joined and checked against the app's existing
 * manual entries. The connect button shows only when all boxes are filled and no match exists.
 * Clicking it returns to the root page and raises OnManuallyAddDesk with the address and name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZerOSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_ManualAdd : ContentPage
    {
        /// <summary>
        /// Receives the joined address and the name. With no subscriber, the connect click does
        /// nothing, not even navigate back.
        /// </summary>
        public event Comms.ConnectionDelegates.ManuallyAddDesk OnManuallyAddDesk;

        public Page_ManualAdd()
        {
            InitializeComponent();
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            const string allowedChars = @"1234567890";

            // An emptied box leaves the address incomplete.
            if (e.NewTextValue == null || e.NewTextValue.Length == 0)
            {
                ConnectButton.IsVisible = false;
                return;
            }

            bool badChars = false;
            foreach (char c in e.NewTextValue)
            {
                if(!IsCharAllowed(c, allowedChars))
                {
                    badChars = true;
                    break;
                }
            }

            // A non-digit reverts the box to its old text and moves focus on, so typing '.' in
            // Entry1 to Entry3 jumps to the next box. Entry4 just keeps its old text.
            if (badChars)
            {
                ((Entry)sender).Text = e.OldTextValue;

                //Move to next entry.
                if(sender == Entry1)
                {
                    Entry2.Focus();
                }
                else if(sender == Entry2)
                {
                    Entry3.Focus();
                }
                else if (sender == Entry3)
                {
                    Entry4.Focus();
                }

                return;
            }

            try
            {
                // Only digits reach here, so Parse fails only on overflow, such as "2147483648",
                // which reverts to the old text. "300" becomes "255".
                int num = Int32.Parse(e.NewTextValue);
                if(num > 255)
                {
                    ((Entry)sender).Text = "255";
                }
            }
            catch (Exception)
            {
                ((Entry)sender).Text = e.OldTextValue;
            }

            string ip;
            // Rechecks all four boxes on every edit, so the button appears only once the last
            // empty box is filled.
            ConnectButton.IsVisible = ValidIPEntered(out ip);
        }

        private bool ValidIPEntered(out string IP)
        {
            IP = "";
            if (String.IsNullOrEmpty(Entry1.Text) || String.IsNullOrEmpty(Entry2.Text) || String.IsNullOrEmpty(Entry3.Text) || String.IsNullOrEmpty(Entry4.Text))
            {
                return false;
            }

            IP = Entry1.Text + '.' + Entry2.Text + '.' + Entry3.Text + '.' + Entry4.Text;

            // A duplicate of an existing manual entry keeps the button hidden.
            return ((App)App.Current).FindMatchingManualIP(IP) == null;
        }

        private bool IsCharAllowed(char newChar, string allowedChars)
        {
            return allowedChars.IndexOfAny(new char[] { newChar }) != -1;
        }

        //Move focus onto next box.
        private void Entry_Completed(object sender, EventArgs e)
        {
            // Entry4 has no successor, so completing it leaves focus where it is.
            if (sender == NameEntry)
            {
                Entry1.Focus();
            }
            else if (sender == Entry1)
            {
                Entry2.Focus();
            }
            else if (sender == Entry2)
            {
                Entry3.Focus();
            }
            else if (sender == Entry3)
            {
                Entry4.Focus();
            }
        }

        private void OnConnectClicked(object sender, EventArgs e)
        {
            if (OnManuallyAddDesk != null)
            {
                // Not awaited, so the event below fires while the pop is still in progress.
                Navigation.PopToRootAsync();

                string ip;
                if(ValidIPEntered(out ip))
                {
                    // A null name is sent as an empty string.
                    OnManuallyAddDesk(ip, NameEntry.Text != null ? NameEntry.Text : "");
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Move to start of IP entries.
            Entry1.Focus();
        }
    }
}
