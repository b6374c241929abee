using System;
using System.Linq;

using ZerOSMobile.Comms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZerOSMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_HideUI : ContentPage
	{
		public event ConnectionDelegates.LockScreenOK OnLockScreenOKPressed;

		public Page_HideUI()
		{
			InitializeComponent ();
		}

		private async void OnShowDeskUIClicked(object sender, EventArgs e)
		{
			App app = (App)Application.Current;

			if(app.DeskConnectionMgr.CurrentDesk.PasswordRequired)
			{
				// Need to prompt for password
				Page_Password pgPassword = new Page_Password(app.DeskConnectionMgr.CurrentDesk);
				// Push first and only then remove this page, so the password page takes this
				// page's place on the stack without the desk controls showing in between.
				await this.Navigation.PushAsync(pgPassword, true);

				// Remove the Hide UI page from the Nav stack
				this.Navigation.RemovePage(this);
			}
			else
			{
				// Just go back to the desk UI
				await this.Navigation.PopAsync(true);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing ();
		}
	}
}
