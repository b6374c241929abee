/*
 * Lists the desks in the app's shared desk collection and runs the connection flow to one of them.
 * Picking a desk either pushes a password page or asks the shared connection manager to open a
 * socket. The manager's events then push a desk view when the socket connects, or pop back to this
 * page with an alert on a socket error or a wrong password. Manually added desks go into the same
 * collection, get a Delete context action and can be removed. Each time this page reappears, the
 * selection is cleared and any connection in progress is aborted.
 */
namespace ZerOSMobile
{
    using System;
    using Comms;
    using static Comms.Protocol;
    using Items;
    using Xamarin.Forms;
    
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Holds the desk view pushed on the most recent socket connection; each connection
        /// replaces it with a new page.
        /// </summary>
        private Page_DeskView mDeskView;
        
        public MainPage()
        {
            this.InitializeComponent();

            if (((App)Application.Current).IsRemote)
                this.Title = "ZerOS Remote";
            else
                this.Title = "ZerOS Monitor";

    ((App)Application.Current).DeskConnectionMgr.OnDeskConnected += DeskConnectionMgr_OnDeskConnected;
            ((App)Xamarin.Forms.Application.Current).DeskConnectionMgr.OnPasswordIncorrect += DeskConnectionMgr_OnPasswordIncorrect;
            ((App)Xamarin.Forms.Application.Current).DeskConnectionMgr.OnSocketError += DeskConnectionMgr_OnSocketError;
            ((App)Xamarin.Forms.Application.Current).DeskConnectionMgr.OnSocketDisconnected += DeskConnectionMgr_OnSocketDisconnected;
            ((App)Xamarin.Forms.Application.Current).DeskConnectionMgr.OnSocketConnected += DeskConnectionMgr_OnSocketConnected;

            // The list binds directly to the shared collection, so manual adds and deletes show up
            // without a refresh.
            DeskList.ItemsSource =
                ((App)Xamarin.Forms.Application.Current).DeskCollection;
		}

        private async void DeskConnectionMgr_OnSocketConnected(Desk desk)
        {
            mDeskView = new Page_DeskView(desk);
            await Navigation.PushAsync(mDeskView);
        }

        private async void DeskConnectionMgr_OnSocketError(string error)
        {
            // Clearing the selection lets the same desk be picked again on the next attempt. It
            // also re-enters OnDeskSelected, which returns early on null.
            DeskList.SelectedItem = null;
            await Navigation.PopToRootAsync();
            await DisplayAlert("Warning", "Desk Connection Failed", "OK");
        }
        
        private async void DeskConnectionMgr_OnSocketDisconnected()
        {

        }

        private async void DeskConnectionMgr_OnPasswordIncorrect(Desk desk)
        {
            await Navigation.PopToRootAsync();
            await DisplayAlert("Warning", "Password Incorrect", "OK");
        }

        void OnDeskSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null elsewhere raises this handler again, and the null check
            // makes that a no-op.
            if (DeskList.SelectedItem == null)
                return;
            HandleDeskSelected((Desk)DeskList.SelectedItem);
        }

        void HandleDeskSelected(Desk desk)
        {
            if (desk.PasswordRequired)
            {
                var PasswordPage = new Page_Password(desk);
                PasswordPage.AttemptNewConnectionOnOK = true;
                // The password page handles the connection from here, and its outcome arrives
                // through the manager events subscribed in the constructor.
                Navigation.PushAsync(PasswordPage);
            }
            else
                ((App)Xamarin.Forms.Application.Current).DeskConnectionMgr.OpenSocketConnectionWithDesk(desk);
        }
        
        private async void OnManualAddClicked(object sender, EventArgs e)
        {
            var ManualAddPage = new Page_ManualAdd();
            ManualAddPage.OnManuallyAddDesk += P_OnManuallyAddDesk;

                        await Navigation.PushAsync(ManualAddPage);
        }

        void P_OnManuallyAddDesk(string ip, string name)
        {
            // A desk already known at this IP is reused, so no duplicate is added. In that case
            // the typed name is ignored, and the existing entry is connected to.
            Desk d = ((App)Xamarin.Forms.Application.Current).FindMatchingIP(ip);
            if (d == null)
            {
                d = new Desk();
                d.Name = name;
                d.IP = ip;
                // Manual desks use the protocol's default port and start with an unknown tracking
                // backup status.
                d.ListenPort = (uint)PORT;
                d.TheTrackingBackupStatus = TrackingBackupStatus.Unknown;
                d.ManuallyAdded = true;
                ((App)Xamarin.Forms.Application.Current).DeskCollection.Add(d);
            }

            HandleDeskSelected(d);
        }

        void OnAboutClicked(object sender, EventArgs e)
        {
            var AboutPage = new Page_About();
            Navigation.PushAsync(AboutPage);
        }

        private void DeskConnectionMgr_OnDeskConnected(Desk desk)
        {
                        
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Coming back to this page from a desk view or a password page drops any open or
            // pending connection, so the next selection starts fresh.
            DeskList.SelectedItem = null;
            ((App)Xamarin.Forms.Application.Current).DeskConnectionMgr.Abort();
        }
            
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            var desk = (viewCell.BindingContext as Desk) ;

            // Clearing first stops a rebound cell from keeping a Delete action from its previous
            // desk or gaining a second one.
            viewCell.ContextActions.Clear();
            if (desk != null && desk.ManuallyAdded)
            {
                var deleteAction = new MenuItem() { Text = "Delete", IsDestructive = true, CommandParameter = desk};
                deleteAction.Clicked += Delete_Clicked;
                viewCell.ContextActions.Add(deleteAction);
            }
        }

        void Delete_Clicked(object sender, EventArgs e)
        {
            Desk desk = (Desk)((MenuItem)sender).CommandParameter;
            // Only manually added desks can be removed; discovered desks stay in the collection.
            if (desk.ManuallyAdded)
                ((App)Xamarin.Forms.Application.Current).DeskCollection.Remove(desk);
        }
    }
}
