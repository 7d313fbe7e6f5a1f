using System;
using Xamarin.Forms;

namespace Talsalia.UI
{
    public partial class ButtonWithImage : ContentView
    {
        public ButtonWithImage()
        {
            InitializeComponent();

            // The label's {Binding Text} resolves against this control, so it follows its own Text
            // property, while the control itself keeps the binding context its page gives it.
            Content.BindingContext = this;
        }

        public static BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ButtonWithImage), "", propertyChanged: OnTextChanged);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static BindableProperty ImageSourceProperty
            = BindableProperty.Create("ImageSource", typeof(string), typeof(ButtonWithImage), "",
                propertyChanged: OnImagesourceChanged);

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
         }



        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ButtonWithImage btnno = (ButtonWithImage)bindable;
            // Values set through the Text setter, a binding or a style all arrive here; a null value
            // leaves the label empty.
            btnno.lblText.Text = newValue?.ToString();
        }
        private static void OnImagesourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ButtonWithImage btn = (ButtonWithImage)bindable;
            // The string converts implicitly to an ImageSource.
            btn.img.Source = newValue?.ToString();
        }
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Does nothing with no subscribers; the tap's sender is forwarded unchanged.
            if(Clicked!=null)
            Clicked(sender, e);
        }

        public event EventHandler Clicked;
    }
}
