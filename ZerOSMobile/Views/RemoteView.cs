/*
 * Declares a Xamarin.Forms view that carries three bindable properties, two commands and a
 * resolution scale factor, with no drawing or input handling of its own here. Each CLR property
 * wraps GetValue and SetValue on its BindableProperty, so values from XAML, styles or bindings all
 * go through the same storage.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ZerOSMobile.Views
{
    public class RemoteView : View
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(propertyName: "Command",
                returnType: typeof(Command),
                declaringType: typeof(RemoteView),
                defaultValue: default(Command),
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// TwoWay means a command assigned on the view itself is written back to the bound source,
        /// unlike Command, which only flows from source to view.
        /// </summary>
        public static readonly BindableProperty GFXCommandProperty =
            BindableProperty.Create(propertyName: "GFXCommand",
                returnType: typeof(Command),
                declaringType: typeof(RemoteView),
                defaultValue: default(Command),
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Defaults to 1.0f, so an unbound view reports an unscaled factor.
        /// </summary>
        public static readonly BindableProperty ResolutionScaleFactorProperty =
            BindableProperty.Create(propertyName: "ResolutionScaleFactor",
                returnType: typeof(float),
                declaringType: typeof(RemoteView),
                defaultValue: 1.0f,
                defaultBindingMode: BindingMode.OneWay);


        public System.Windows.Input.ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public System.Windows.Input.ICommand GFXCommand
        {
            get { return (ICommand)GetValue(GFXCommandProperty); }
            set { SetValue(GFXCommandProperty, value); }
        }

        public float ResolutionScaleFactor
        {
            get { return (float)GetValue(ResolutionScaleFactorProperty); }
            set { SetValue(ResolutionScaleFactorProperty, value); }
        }
    }
}
