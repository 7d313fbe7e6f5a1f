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
            // property.
            BindingContext = this;
        }

        public static BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ButtonWithImage), "", propertyChanged: OnTextChanged);
        private string _text;
        public string Text
        {
            get { return _text; }
            set { _text = value; lblText.Text = value; }
        }

        public static BindableProperty ImageSourceProperty
            = BindableProperty.Create("ImageSource", typeof(string), typeof(ButtonWithImage), "",
                propertyChanged: OnImagesourceChanged);

        private string _imagesource;

        public string ImageSource
        {
            get => _imagesource;
            set { _imagesource = value; img.Source = value; }
         }



        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ButtonWithImage btnno = (ButtonWithImage)bindable;
            // Bound or styled values go through TextProperty and arrive here, not through the Text
            // setter; a null value leaves the label empty.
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
