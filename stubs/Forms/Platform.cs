// Stand-in for Xamarin.Forms.Platform.Android (the Forms Android platform) on a machine without
// Android: Forms.Init, the activity that loads the app, renderers, and the screen. The screen is one
// phone display: the page at the front is laid out at the display's size, views on it with a
// registered renderer get one, and alerts and page titles are printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Forms Android platform closely enough to show one page at a time. Init installs
    /// the device services and registers the renderers, and LoadApplication hands the main page to
    /// Platform.SetPage. Show runs again after each navigation request: it disposes the renderers
    /// of removed pages and creates renderers for those descendants of the front page that have a
    /// registered one. It then lays the front page out in device-independent units and the
    /// renderers' views in pixels.
    /// </summary>
    public static class Forms
    {
        /// <summary>
        /// The activity and bundle go unused here; the screen takes its context from the activity
        /// that calls LoadApplication.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => Control;

        public void SetElement(VisualElement element)
        {
            TView oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application mApplication;
        private bool mPaused;

        protected void LoadApplication(Application application)
        {
            mApplication = application;
            Platform.SetPage(this, application.MainPage);
            application.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            mPaused = true;
            mApplication.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (mPaused)
            {
                mPaused = false;
                mApplication.SendResume();
            }
        }
    }

    public static class Platform
    {
        private static readonly object mAlertSubscriber = new object();
        private static readonly List<(Page Page, IVisualElementRenderer Renderer)> mRenderers = new List<(Page, IVisualElementRenderer)>();
        private static Context mContext;
        private static Page mRoot;
        private static Page mFront;

        static Platform()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(mAlertSubscriber, Page.AlertSignalName, (page, alert) =>
            {
                // Forms on Android shows a dialog and waits for the user's choice; here every
                // alert is only printed and is answered at once with false, the cancel choice.
                Console.WriteLine(alert.Title + ": " + alert.Message);
                alert.SetResult(false);
            });
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return mRenderers.FirstOrDefault(r => r.Renderer.Element == element).Renderer;
        }

        internal static void SetPage(Context context, Page root)
        {
            mContext = context;
            mRoot = root;
            mFront = null;
            if (root is INavigationPageController navigation)
            {
                // The stack has changed, or is about to, when these come: the screen follows once
                // the navigation's own turn on the main thread is done.
                EventHandler<NavigationRequestedEventArgs> changed = (s, e) => Device.BeginInvokeOnMainThread(Show);
                navigation.PushRequested += changed;
                navigation.PopRequested += changed;
                navigation.PopToRootRequested += changed;
                navigation.RemovePageRequested += changed;
            }
            Show();
        }

        private static void Show()
        {
            var navigation = mRoot as NavigationPage;
            List<Page> pages = navigation == null ? new List<Page> { mRoot } : ((INavigationPageController)navigation).Pages.ToList();
            foreach (var entry in mRenderers.Where(r => !pages.Contains(r.Page)).ToList())
            {
                entry.Renderer.View.mAttached = false;
                entry.Renderer.Dispose();
                mRenderers.Remove(entry);
            }

            Page front = navigation == null ? mRoot : navigation.CurrentPage;
            if (front == mFront)
            {
                return;
            }
            if (mFront != null)
            {
                foreach (var entry in mRenderers.Where(r => r.Page == mFront))
                {
                    entry.Renderer.View.mAttached = false;
                }
                mFront.SendDisappearing();
            }
            mFront = front;
            front.IsPlatformEnabled = true;
            Console.WriteLine(front.Title);

            foreach (VisualElement element in Descendants(front).OfType<VisualElement>())
            {
                Type rendererType = Registrar.Registered.GetHandlerType(element.GetType());
                if (rendererType != null && GetRenderer(element) == null)
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, mContext);
                    renderer.SetElement(element);
                    mRenderers.Add((front, renderer));
                }
            }
            front.SendAppearing();

            var metrics = mContext.Resources.DisplayMetrics;
            front.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
            foreach (var entry in mRenderers.Where(r => r.Page == front))
            {
                Rectangle bounds = entry.Renderer.Element.Bounds;
                for (var parent = entry.Renderer.Element.Parent as VisualElement; parent != null && parent != front; parent = parent.Parent as VisualElement)
                {
                    bounds = bounds.Offset(parent.X, parent.Y);
                }
                entry.Renderer.View.mAttached = true;
                entry.Renderer.View.Layout((int)(bounds.Left * metrics.Density), (int)(bounds.Top * metrics.Density),
                                           (int)(bounds.Right * metrics.Density), (int)(bounds.Bottom * metrics.Density));
            }
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (Element descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// What Forms asks of the device: the main thread, its timers, and Android's named font sizes.
    /// Views are measured as having no size of their own.
    /// </summary>
    internal class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// The Android platform reports Light or Dark from the device's UI mode; this stub always
        /// reports Unspecified.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            Looper.MainLooper.Post(_ => action(), null);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Looper.MainLooper.StartTimer(interval, callback);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 18;
                case NamedSize.Large:
                    return 22;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        /// <summary>
        /// From here to the end, each member throws NotSupportedException, where the Android
        /// platform supplies a ticker, hashes, HTTP streams, isolated storage, opening a URI and
        /// quitting.
        /// </summary>
        public Ticker CreateTicker()
        {
            throw new NotSupportedException();
        }

        public string GetHash(string input)
        {
            throw new NotSupportedException();
        }

        public string GetMD5Hash(string input)
        {
            throw new NotSupportedException();
        }

        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            throw new NotSupportedException();
        }

        public void QuitApplication()
        {
            throw new NotSupportedException();
        }
    }
}
