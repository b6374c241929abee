// Stand-in for Android.Views (Mono.Android) on a machine without Android. A view that the Forms
// platform stand-in has put on the screen redraws on Invalidate into the screen bitmap, which is
// saved as screen.png in the folder the app runs in.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Views
{
    public class View
    {
        public const string ScreenFile = "screen.png";
        private static Bitmap mScreen;

        private int mLeft = -1, mTop = -1, mRight = -1, mBottom = -1;

        /// <summary>
        /// Set while the view is on the page at the front of the screen.
        /// </summary>
        internal bool mAttached;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != mLeft || t != mTop || r != mRight || b != mBottom;
            mLeft = l;
            mTop = t;
            mRight = r;
            mBottom = b;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        public virtual void Draw(Canvas canvas)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public void Invalidate()
        {
            if (!mAttached)
            {
                return;
            }
            if (mScreen == null)
            {
                mScreen = Bitmap.CreateBitmap(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels, Bitmap.Config.Argb8888);
            }
            using (var canvas = new Canvas(mScreen))
            {
                canvas.mCanvas.Translate(mLeft, mTop);
                Draw(canvas);
            }
            mScreen.SavePng(ScreenFile);
        }
    }

    /// <summary>
    /// Android's own values; the pointer index sits in bits 8 to 15.
    /// </summary>
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6,
        Pointer2Down = 261,
        Pointer2Up = 262,
        Pointer3Down = 517,
        Pointer3Up = 518
    }

    /// <summary>
    /// One pointer, as MotionEvent.Obtain makes it.
    /// </summary>
    public class MotionEvent
    {
        private MotionEventActions mAction;
        private float mX, mY;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { mAction = action, mX = x, mY = y };
        }

        public MotionEventActions ActionMasked => (MotionEventActions)((int)mAction & 0xFF);

        public int ActionIndex => ((int)mAction & 0xFF00) >> 8;

        public int PointerCount => 1;

        public int GetPointerId(int pointerIndex)
        {
            return pointerIndex;
        }

        public float GetX(int pointerIndex)
        {
            return mX;
        }

        public float GetY(int pointerIndex)
        {
            return mY;
        }
    }
}
