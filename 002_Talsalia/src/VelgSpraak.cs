/*
 * Shows the language choice page: a logo, a prompt in three languages and three tappable images
 * for Norwegian, Swedish and English. Tapping an image stores that language's text file name in
 * Globals.Language and then pushes a new Talsalia.UI.RootPage, so the language is set before that
 * page is built. On Android, building the page also shows an alert about location data collection.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Forms;


namespace Talsalia
{
    public class VelgSpraak : ContentPage
    {
        Image font_logo;
        public Image englishImage;
        public Image norskImage;
        public Image svenskaImage;
        public Label pickLang;
        public VelgSpraak()
        {
            // The logo is the Norwegian image no matter which language is picked later.
            font_logo = new Image() { Source = Globals.SettBilde(Globals.RessursSti()+"maintext_nor.png") };

            this.englishImage = new Image() { Source =Globals.SettBilde( Globals.RessursSti()+"english.png"), HeightRequest = 100 };
            this.norskImage = new Image() { Source = Globals.SettBilde(Globals.RessursSti()+"norsk.png"), HeightRequest = 100 };
            this.svenskaImage = new Image() { Source = Globals.SettBilde(Globals.RessursSti() + "svenska.png"), HeightRequest = 100 };
            // The prompt is written in all three languages at once because no language has been
            // chosen yet when the page shows.
            this.pickLang = new Label()
            {
                Text = "Velg språk" + "\r\n" +
                                    "Välj språk" + "\r\n" +
                                    "Select language",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Globals.TekstFarge,
            };

            BackgroundColor = Globals.BakgrunnsFarge;

            BackgroundImageSource =Globals.BACKGROUND_IMG ;

            ScrollView scroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions=LayoutOptions.FillAndExpand,
            };

            // The frame gives the prompt a rounded, slightly see-through box over the background
            // image.
            Frame pickLangFrame = new Frame
            {
                CornerRadius = 10,
                Opacity = 0.9,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                Content = new StackLayout
                {
                    Spacing = 10,
                    Children = {
                        this.pickLang
                    }
                }
            };

            // Device.RuntimePlatform is compared as a string. The alert appears each time this
            // page is built on Android, and not on other platforms.
            if (Device.RuntimePlatform== "Android") {
                    UserDialogs.Instance.Alert("Talsalia collects location data to enable giving you checkpoint notifications based on where you are even when the app is closed or not in use.");
            }

            Title = "Select language";

            // The logo sits at the top, with the prompt and images centred in the remaining
            // height. The order of children here sets the on-screen order: Norwegian, Swedish,
            // English.
            StackLayout noInternettLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 30),//generell


                Children = {
                    new StackLayout
                    {
                        VerticalOptions=LayoutOptions.Start,
                        Children=
                        {
                            font_logo,
                        }



                    },

                     new StackLayout
                     {
                         HorizontalOptions = LayoutOptions.Center,
                         VerticalOptions = LayoutOptions.CenterAndExpand,
                         Spacing=5,

                         Children =
                        {
                            pickLangFrame,
                            norskImage,
                            svenskaImage,
                            englishImage,
                        }
                    },
                    
               }
            };

            scroll.Content = noInternettLayout;

            Content = scroll;

            // Each image gets its own recognizer, so a tap maps to exactly one language.
            TapGestureRecognizer tapToTalk_norks = new TapGestureRecognizer();
            tapToTalk_norks.Tapped += Tap_norks_Tapped;

            TapGestureRecognizer tapToTalk_svensk = new TapGestureRecognizer();
            tapToTalk_svensk.Tapped += Tap_svensk_Tapped;

            TapGestureRecognizer tapToTalk_engelsk = new TapGestureRecognizer();
            tapToTalk_engelsk.Tapped += Tap_engelsk_Tapped;

            norskImage.GestureRecognizers.Add(tapToTalk_norks);
            svenskaImage.GestureRecognizers.Add(tapToTalk_svensk);
            englishImage.GestureRecognizers.Add(tapToTalk_engelsk);
            
        }

        /// <summary>
        /// Only forwards to the base; nothing specific to this page runs on appearing.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }


        /// <summary>
        /// The language is set before RootPage is constructed, so that page sees the new value;
        /// every tap pushes another RootPage onto the stack.
        /// </summary>
        private async void Tap_norks_Tapped(object sender, EventArgs e)
        {
            Globals.Language = "norsk.txt";


            await Navigation.PushAsync(new Talsalia.UI.RootPage());
        }

        /// <summary>
        /// Same flow as the Norwegian tap, with the English file name.
        /// </summary>
        private async void Tap_engelsk_Tapped(object sender, EventArgs e)
        {
            Globals.Language = "english.txt";

            await Navigation.PushAsync(new Talsalia.UI.RootPage());
        }
        /// <summary>
        /// Same flow as the Norwegian tap, with the Swedish file name.
        /// </summary>
        private async void Tap_svensk_Tapped(object sender, EventArgs e)
        {
            Globals.Language = "svenska.txt";

            await Navigation.PushAsync(new Talsalia.UI.RootPage());

        }

      
    }
}
