/*
 * Shows a desk's remote view, bound to the app's desk connection manager, and keeps the remote
 * display size in step with the page size. On each size allocation the page is scaled so its short
 * side becomes 650, and that scale factor is stored on the manager. The first allocation starts
 * the desk connection and later ones send resize notices. On iOS the scale factor is reset to 1
 * when the page disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZerOSMobile.Items;

namespace ZerOSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_DeskView : ContentPage
    {
        private bool mDeskConnectionStarted = false;
        private Desk mDesk;
        private bool mLockScreenActive = false;

        public Page_DeskView(Desk d)
        {
            InitializeComponent();

            // The hide-UI button stays only on iOS tablets in remote mode; on other platforms the
            // title shows the mode instead.
            bool doShowHideUIBtn = false;
            if (Device.RuntimePlatform == Device.iOS)
            {
                doShowHideUIBtn = Device.Idiom == TargetIdiom.Tablet && ((App)Application.Current).IsRemote;
            }
            else
            {
                if (((App)Application.Current).IsRemote)
                    this.Title = "ZerOS Remote";
                else
                    this.Title = "ZerOS Monitor";
            }

            if (!doShowHideUIBtn)
                ToolbarItems.Remove(this.HideUIToolbar);

            this.mRemoteView.BindingContext = ((App)Application.Current).DeskConnectionMgr;

            mDesk = d;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Device.RuntimePlatform == Device.iOS)
                ((App)Application.Current).DeskConnectionMgr.ResolutionScaleFactor = 1.0f;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set when the hide-UI page was pushed, so the layout is refreshed on return.
            if (mLockScreenActive)
                ForceLayout();
            mLockScreenActive = false;
        }

        private void HandleSizeAllocated(double width, double height)
        {
            // make the maximum desktop resolution short side 650 pixels and scale to match
            double maxShortSide = 650;
            float scaleAdjust = 1.0f;
            // Example: 1300x800 gives ratio 800, height 650, scale 0.8125 and width 1056.25, sent
            // as 1056. A square page is left unscaled with factor 1.
            if (width > height)
            {
                double ratio = height;
                height = maxShortSide;
                scaleAdjust = (float)(height / ratio);
                width = width * scaleAdjust;
            }
            else if (height > width)
            {
                double ratio = width;
                width = maxShortSide;
                scaleAdjust = (float)(width / ratio);
                height = height * scaleAdjust;
            }
            ((App)Application.Current).DeskConnectionMgr.ResolutionScaleFactor = scaleAdjust;

            // Only the first allocation starts the connection; later calls report the new size
            // over it.
            if (!mDeskConnectionStarted)
            {
                mDeskConnectionStarted = true;
                ((App)Application.Current).DeskConnectionMgr.StartDeskConnection((uint)width, (uint)height);
            }
            else
            {
                ((App)Application.Current).DeskConnectionMgr.SendDisplayResized((uint)width, (uint)height);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            HandleSizeAllocated(width, height);
        }

        private void ToolbarItem_HideUI(object sender, EventArgs e)
        {
            var page = new Page_HideUI();
            Navigation.PushAsync(page);
            // Makes OnAppearing force a layout when this page is shown again.
            mLockScreenActive = true;
        }
    }
}
