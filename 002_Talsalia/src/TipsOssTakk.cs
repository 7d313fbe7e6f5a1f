/*
 * Shows a thank-you page, built in the constructor, with logo images on top, a framed thanks
 * message with a tappable share image, and an OK button at the bottom. Tapping the share image
 * opens the platform share sheet through Xamarin.Essentials with a prefilled text, link, title and
 * subject. OK closes the page with PopModalAsync, so the page is expected to be shown modally. The
 * hardware back button is consumed, which leaves OK as the only way off the page.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Settings;

namespace Talsalia
{
    public class TipsOssTakk : ContentPage
    {
        public TipsOssTakk()
        {
            Title = i18n.Tekst("THANKS");
            BackgroundImageSource = Globals.BACKGROUND_IMG;

            StackLayout stackLayout = new StackLayout();
            StackLayout stackTopp = new StackLayout();
            // Declared without a value and assigned later, before its children are added and
            // before it becomes the frame content.
            StackLayout stacklabeller;
            StackLayout botstack = new StackLayout();

            // The frame's Content is set only once stacklabeller has been filled, further down.
            Frame frame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                BorderColor = Globals.BorderFrameFarge
            };
            Label topptext = new Label
            {
                Text = i18n.Tekst("THANKS"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Globals.TekstFarge
            };


            Label labelToppTitle = new Label()
            {
                Text = i18n.Tekst("CHECKPOINT_RECEIVED") + "\n\n",
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Globals.TekstFarge
            };

            Image succImage = new Image
            {
                Source = "success_ips.png",
            };

            Image translogoImage = new Image
            {
                Source = Globals.SettBilde(Globals.RessursSti() + "translogo2.png"),
            };

            Image fbImage = new Image
            {
                Source = "facebook_share_button.png",
            };

            // This text is a fixed Norwegian string rather than an i18n.Tekst lookup, so it stays
            // the same in every app language.
            Label labelInstruksjon = new Label()
            {
                Text = "Del appen på facebook slik at vi blir enda flere som kan varsle!",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Globals.TekstFarge
            };


            Button okbtn = new Button()
            {
                Text = i18n.Tekst("OK"),
                BackgroundColor = Globals.ButtonBackgroundColor,
                TextColor = Globals.ButtonTextColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor

            };
            okbtn.Clicked += FerdigKnapp_Clicked;

            // Image has no click event, so a tap recognizer makes the share image respond to taps.
            var scGr = new TapGestureRecognizer();
            scGr.Tapped += Tgr_Tapped;
            fbImage.GestureRecognizers.Add(scGr);

            Image textLogoImage = new Image
            {
                Source = i18n.Tekst("TEXT_LOGO_PATH"),
            };

            ///
            // Legger på sideelementer
            ///
            stackTopp = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 40),
            };

            stackTopp.Children.Add(textLogoImage);
            stackTopp.Children.Add(translogoImage);
            stackTopp.Children.Add(succImage);
            



            // CenterAndExpand keeps the framed message vertically centered between the header and
            // the OK button.
            stacklabeller = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            stacklabeller.Children.Add(topptext);
            stacklabeller.Children.Add(fbImage);
            stacklabeller.Children.Add(labelInstruksjon);
            

            frame.Content = stacklabeller;

            // EndAndExpand pins the OK button to the bottom of the page.
            botstack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            botstack.Children.Add(okbtn);

            

            stackLayout = new StackLayout()
            {
                Padding = new Thickness(20, 30),
            };


            stackLayout.Children.Add(stackTopp);
            stackLayout.Children.Add(frame);
            stackLayout.Children.Add(botstack);
            



            Content = stackLayout;
        }


        /// <summary>
        /// Share.RequestAsync opens the system share dialog; the user picks the target app, and Uri
        /// is passed separately from Text.
        /// </summary>
        public async void Tgr_Tapped(object sender, System.EventArgs e)
        {

            await Share.RequestAsync(new ShareTextRequest
            {   
                
                Text = "Vil du unngå bøter? Last ned TRAFIKKVARSEL.EXAMPLE appen nå og bli med over 300.000 andre nordmenn å varsle hverandre om kontroller for å bli sikrere sjåfører og holde fartsgrensene!",
                Uri = "http://trafikkvarsel.example/app",
                Title = "Trafikkvarsel.example - Norges største kontrollvarslingsapp!",
                Subject = "Trafikkvarsel.example - Norges største kontrollvarslingsapp!"
                
                
            });
        }



        void FerdigKnapp_Clicked(object sender, System.EventArgs e)
        {
            // Not awaited, so the handler returns at once while the modal closes; it only works if
            // this page was pushed with PushModalAsync.
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the Android back button logs a debug
        /// line and leaves the page open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            PKDebugger.ConsoleOutput("Vi har backfire button");
            return true;

        }


    }
}
