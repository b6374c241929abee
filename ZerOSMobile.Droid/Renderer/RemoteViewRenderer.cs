/*
 * Connects the shared RemoteView element to its Android view. When an element is attached, the
 * renderer creates a RemoteView_Android and subscribes to property changes so that a new
 * resolution scale reaches the native view. It also installs a command on the element that takes a
 * decoded graphics packet and dispatches it to the matching drawing, font or image method.
 * Detaching or disposing unsubscribes, clears the command and frees the native view's bitmaps, in
 * that order.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using ZerOSMobile.Droid.Renderer;
using ZerOSMobile.Views;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using ZerOSMobile.Items;
using System.ComponentModel;
using Xamarin.Essentials;

[assembly: ExportRenderer(typeof(RemoteView), typeof(RemoteViewRenderer))]

namespace ZerOSMobile.Droid.Renderer
{
    public class RemoteViewRenderer : ViewRenderer<RemoteView, RemoteView_Android>
    {
        /// <summary>
        /// mView is the native view; mRemoteView is the element it serves, whose event and command
        /// this renderer holds.
        /// </summary>
        RemoteView_Android mView;
        RemoteView mRemoteView;
        public RemoteViewRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// Expects an element to have been attached, because mRemoteView is dereferenced without a
        /// check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            mRemoteView.PropertyChanged -= MRemoteView_PropertyChanged;
            // Clearing GFXCommand stops further packets from reaching a view whose bitmaps are
            // about to be released.
            mRemoteView.GFXCommand = null;
            mView?.CleanUp();
            mView = null;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RemoteView> e)
        {
            base.OnElementChanged(e);
            // Mirrors Dispose: the old element loses its handler and command, and the native
            // view's bitmaps, fonts and palette are released.
            if (e.OldElement != null)
            {
                mRemoteView.PropertyChanged -= MRemoteView_PropertyChanged;
                mRemoteView.GFXCommand = null;
                mView?.CleanUp();
                mView = null;
            }
            // A reused renderer gets a new native view for its new element.
            if (mView == null && e.NewElement != null)
            {
                mRemoteView = e.NewElement;
                mView = new RemoteView_Android(Context, mRemoteView);
                SetNativeControl(mView);
            }
            if (e.NewElement != null)
            {
                mRemoteView.PropertyChanged += MRemoteView_PropertyChanged;
                // The command parameter is a GFXBase. Drawing packets carry the graphics cookie
                // type and are dispatched by GFXType; all other packets are dispatched by cookie
                // type. Types missing from both switches are ignored. Each cast relies on the type
                // field matching the packet's class; a mismatch throws InvalidCastException.
                mRemoteView.GFXCommand = new Command(delegate (object id)
                {
                    GFXBase gfxBase = (GFXBase)id;
                    if (gfxBase.CookieType == ZerOSMobile.Comms.Protocol.GFXType)
                    {
                        switch (gfxBase.GFXType)
                        {
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_FILLRECTANGLE:
                                mView.FillRectangle((GFXFillRectangle)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_FILLRECTANGLERGB:
                                mView.FillRectangle((GFXFillRectangleRGB)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_DRAWLINE:
                                mView.DrawLine((GFXDrawLine)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_SETPIXEL:
                                mView.SetPixel((GFXSetPixel)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_OUTPUTTEXT:
                                mView.OutputText((GFXOutputTextBuiltInFont)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_OUTPUTTEXTBYFONTID:
                                mView.OutputTextByFontID((GFXOutputText)id);
                                break;
                            // The other operations draw only into the back buffer; end-paint
                            // invalidates the view so that the screen shows the result.
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_ENDPAINT:
                                mView.GFXEndPaint();
                                break;
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_OUTPUTBITMAPBYID:
                                mView.OutputBitmapByID((GFXOutputBitmapByID)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_OUTPUTSCALEDBITMAPBYID:
                                mView.OutputBitmapByID((GFXOutputScaledBitmapByID)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.GFXPacketType.F2SPFGFX_OPERATION_SETPALETTEENTRY:
                                mView.SetPaletteEntry((GFXSetPaletteEntry)id);
                                break;
                        }//Switch
                    }
                    else
                    {
                        switch (gfxBase.CookieType)
                        {
                            // Uploads only store fonts or images under their ID; later output
                            // packets look them up there.
                            case ZerOSMobile.Comms.Protocol.FontUploadType:
                                mView.UploadFont((GFXFontUpload)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.NETWORKREMOTE_UPLOADIMAGEBMP_MESSAGETYPE:
                                mView.UploadImageBitmap((GFXUploadImageBitmap)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.NETWORKREMOTE_UPLOADIMAGE_MESSAGETYPE:
                                mView.UploadImageBitmap((GFXUploadImage)id);
                                break;
                            case ZerOSMobile.Comms.Protocol.NETWORKREMOTE_CREATEIMAGE_MESSAGETYPE:
                                mView.CreateImageType((GFXImageCreateType)id);
                                break;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Only a resolution scale change is forwarded; setting it on the native view rebuilds the
        /// back buffer, which clears it.
        /// </summary>
        void MRemoteView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var remoteView = (RemoteView)sender;
            if (e.PropertyName == RemoteView.ResolutionScaleFactorProperty.PropertyName && mView != null)
            {
                mView.ResolutionScaleFactor = remoteView.ResolutionScaleFactor;
            }
        }
    }
}
