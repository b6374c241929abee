/*
 * Asks for a desk password in one of two modes, chosen by AttemptNewConnectionOnOK. In the first,
 * the entry is stored on a desk and a connection to that desk is opened. In the second, the entry
 * is checked against the current desk's password before the page is left. The OK button and the
 * editor's Completed event both lead to ProcessCompletion.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZerOSMobile.Comms.Protocol;
using ZerOSMobile.Items;

namespace ZerOSMobile
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_Password : ContentPage
	{

		private Boolean mAttemptNewConnectionOnOK;
		public Boolean AttemptNewConnectionOnOK
		{
			get {
				return mAttemptNewConnectionOnOK;
			}
			// The back button is offered only in connection mode.
			set {
				mAttemptNewConnectionOnOK = value;
				Xamarin.Forms.NavigationPage.SetHasBackButton (this, mAttemptNewConnectionOnOK);
			}
		}

		private Desk mDesk;



		public Page_Password (Desk desk)
		{
			InitializeComponent ();
			mDesk = desk;

			// Clearing the editor before the visibility test hides OK until something is typed,
			// matching PasswordChanged.
			mPasswordEdit.Text = "";
			mOKButton.IsVisible = mPasswordEdit.Text.Length > 0;

			AttemptNewConnectionOnOK = false;
		}


		void OnOKPressed (object sender, EventArgs e)
		{
			ProcessCompletion ();
		}

		async void ProcessCompletion ()
		{
			if (this.AttemptNewConnectionOnOK)
			{
				// The password is stored on the desk before the connection call, so it is already
				// in place when the connection is opened.
				mDesk.Password = mPasswordEdit.Text;
				(Xamarin.Forms.Application.Current as App).DeskConnectionMgr.OpenSocketConnectionWithDesk (mDesk);
				Navigation.RemovePage (this);
			} else {

				// Check if supplied password is correct!

				if ((Xamarin.Forms.Application.Current as App).DeskConnectionMgr.CurrentDesk.Password == mPasswordEdit.Text) {
					// pop back
					await Navigation.PopAsync ();
				} else {
					// A wrong password leaves the page open, with the entry unchanged, for another
					// try.
					await DisplayAlert ("Warning", "Password Incorrect", "OK");
				}
			}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			mPasswordEdit.Focus ();
		}

		void PasswordChanged (object sender, TextChangedEventArgs e)
		{
			mOKButton.IsVisible = mPasswordEdit.Text.Length > 0;
		}

		void OnPasswordCompleted (object sender, EventArgs e)
		{
			ProcessCompletion ();
		}
}

}
