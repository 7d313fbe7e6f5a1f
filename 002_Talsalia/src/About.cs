/*
 * Builds the app's information page in Xamarin.Forms: a logo header, a framed block with version,
 * contact and privacy text, and a pair of logout and delete-account buttons at the bottom. The
 * constructor creates the controls, groups them into three stacks and places those inside a padded
 * outer stack that becomes the page Content. Both account actions ask for confirmation first.
 * Logout clears the stored phone number, password and saved-login flag in Globals locally.
 * Deletion asks the server through ServerKommunikasjon and clears the same values, plus the
 * premium flag, only when the decrypted reply is "OK"; both paths then pop back to the root page.
 */
using System;
using Xamarin.Forms;
using System.Net;
using System.Collections.Generic;
using Acr.UserDialogs;

namespace Talsalia
{
    public class About : ContentPage
    {
        /// <summary>
        /// The constructor replaces this and stackTopp with new instances, so these initial values
        /// are never shown.
        /// </summary>
        StackLayout stackLayout = new StackLayout();
        StackLayout stackTopp = new StackLayout();
        /// <summary>
        /// Field initializers run before the constructor body, so labelVersjon below already sees
        /// the version read from Globals here.
        /// </summary>
        string vers = Globals.VERSION_NUMBER;

        public About()
        {
            Image logo = new Image
            {
                Source = "translogo2.png",
            };

            // The source comes from a translation key, so each language can point at its own logo
            // image file.
            Image textLogoImage = new Image
            {
                Source = i18n.Tekst("TEXT_LOGO_PATH"),
            };

            BackgroundImageSource = Globals.BACKGROUND_IMG;

            Title = i18n.Tekst("ABOUT");

            #region Brukerelementer

            Label labelUser = new Label
            {
                Text = i18n.Tekst("APP_TITLE"),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large,
                typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Globals.TekstFarge
            };


            ///
            // Knapper
            ///
            Button logoutBtn = new Button
            {
                Text = i18n.Tekst("LOGOUT"),
                BackgroundColor = Globals.ButtonBackgroundColor,
                TextColor = Globals.ButtonTextColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };
            // Logout only asks for confirmation and clears local state in Logout_btn_Clicked; it
            // never contacts the server.
            logoutBtn.Clicked += Logout_btn_Clicked;

            Button btnDelAcc = new Button
            {
                Text = i18n.Tekst("DELETE_ACCOUNT"),
                BackgroundColor = Color.Red,
                TextColor = Globals.ButtonTextColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Color.Red
            };
            // The same handler is also attached to btnADel further down, so both buttons run the
            // same confirm-then-delete flow.
            btnDelAcc.Clicked += DeleteAccount_Clicked;

            Label testServLabel = new Label
            {
                Text = "Server: " + Globals.appUrl,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small,
                typeof(Label)),
                TextColor = Color.Red,
                BackgroundColor = Color.Black
            };


            Label labelVersjon = new Label
            {
                Text = "Vers: " + vers,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small,
                typeof(Label)),
                TextColor = Globals.TekstFarge
            };

            Label hjemmesidelabel = new Label
            {
                Text = i18n.Tekst("WWW_URL"),
                TextColor = Globals.LinkTekstFarge,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };


            // This label becomes tappable only through the gesture recognizer attached at the end
            // of the constructor.
            Label privacyLabel = new Label
            {
                Text = i18n.Tekst("WWW_PRIVACY_URL"),
                TextColor = Globals.LinkTekstFarge,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Italic,
            };


            Label wherelabel = new Label
            {
                Text = i18n.Tekst("PRIVACY"),
                TextColor = Globals.TekstFarge,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };


            Label emaillabel = new Label
            {
                Text = i18n.Tekst("EMAIL") + ": support@trafikkvarsel.example",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge,
                VerticalOptions = LayoutOptions.EndAndExpand
            };


            Label copyrightText = new Label
            {
                Text = "TALSALIA",
                TextColor = Globals.TekstFarge,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            Label copyRightText2 = new Label
            {
                TextColor = Globals.TekstFarge,
                Text = "Copyright (c) 2012 - 2022 Galbenix SA",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
            };


            // Skriv en anmeldelse
            Button btnSkrivAnmeldelse = new Button
            {
                TextColor = Color.Blue,
                Text = i18n.Tekst("WRITE_A_REVIEW"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            };

            Button btnKontaktOssFacebook = new Button
            {
                TextColor = Color.Blue,
                Text = i18n.Tekst("CONTACT_US_ON_FB"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            btnKontaktOssFacebook.Clicked += ContactUs_Clicked;


            Image KryptoImage = new Image
            {
                WidthRequest = 32,
                HeightRequest = 32,
                Source = Globals.SettBilde(Globals.RessursSti() + "passord.png")
            };


            Button btnADel = new Button
            {
                Text = i18n.Tekst("DELETE_ACCOUNT"),
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Italic
            };
            btnADel.Clicked += DeleteAccount_Clicked;


            #endregion



            #region Stack generering
            stackTopp = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
            };

            // The order of the Children.Add calls below sets the top-to-bottom order of the info
            // lines inside the frame.
            var loginbuttons = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            // EndAndExpand pushes the logout and delete buttons to the bottom of the page, below
            // the framed block.
            var logoutStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,

            };

            stackTopp.Children.Add( textLogoImage);
            stackTopp.Children.Add(logo);

            loginbuttons.Children.Add(labelVersjon);
            loginbuttons.Children.Add(copyRightText2);
            loginbuttons.Children.Add(emaillabel);
            loginbuttons.Children.Add(wherelabel);
            loginbuttons.Children.Add(privacyLabel);

            logoutStack.Children.Add(logoutBtn);
            logoutStack.Children.Add(btnDelAcc);


            stackLayout = new StackLayout
            {
                Padding = new Thickness(20, 30),

            };

            // An Opacity of 0.9 lets the page background image show faintly through the info
            // block.
            Frame infoFrame = new Frame
            {
                CornerRadius = 5,
                BorderColor = Globals.BorderFrameFarge,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                Opacity = 0.9,
                Content = loginbuttons
            };

            // Adds the header, the framed info and the buttons in that order, so they stack from
            // top to bottom.
            stackLayout.Children.Add(stackTopp);
            stackLayout.Children.Add(infoFrame);
            stackLayout.Children.Add(logoutStack);
            

            Content = stackLayout;


            #endregion


            // Label has no click event, so a tap recognizer opens the privacy section in the
            // system browser through Device.OpenUri.
            var privacyTextGestRecog = new TapGestureRecognizer();
            privacyTextGestRecog.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri("http://trafikkvarsel.example/#privacy-sec"));
            };


            privacyLabel.GestureRecognizers.Add(privacyTextGestRecog);
        }



        /// <summary>
        /// DisplayAlert returns true only for the YES button; NO or dismissing the dialog leaves
        /// the account and all stored state unchanged.
        /// </summary>
        async void DeleteAccount_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(i18n.Tekst("DELETE_ACCOUNT"), i18n.Tekst("DELETE_ACC_INFO"), i18n.Tekst("YES"), i18n.Tekst("NO")))
            {
                ServerKommunikasjon s = new ServerKommunikasjon();
                // SlettMeg takes completeSlett as its completion handler, so the result of the
                // delete request arrives there and not in this method.
                s.SlettMeg(completeSlett);
            }
        }

        /// <summary>
        /// A failed or cancelled download never reads e.Result, which would throw, and leaves
        /// returnVerdi null so the error branch runs; so does a reply that cannot be decrypted.
        /// </summary>
        async void completeSlett(object sender, DownloadStringCompletedEventArgs e)
        {
            // Hides the loading indicator before branching, so it disappears on success and on
            // every error path alike.
            LasteIndikator.SkjulIndikator();
            String returnVerdi = null;
            try { returnVerdi = (e.Error == null && !e.Cancelled) ? Krypto.AES_decrypt(e.Result) : null; } catch (Exception) { }

            // Only the exact decrypted string "OK" counts as success; null, an empty string or any
            // other reply shows the generic error.
            if (returnVerdi == "OK") {
                // Clears the credentials, the premium flag and the saved-login flag so the next
                // start does not sign in with the deleted account.
                Globals.TelNummer = "";
                Globals.Passord = "";
                Globals.premium = false;
                Globals.LoggetInnLagret = false;
                DisplayAlert("Goodbye...", i18n.Tekst("ACCOUNT_HAS_BEEN_DELETED"), "Okey :-/");
                // Returns to the first page on the navigation stack once the account state has
                // been cleared.
                await Navigation.PopToRootAsync();
            } else
            {
                // Both title and OK text are passed as null, so the dialog shows only the
                // translated error message.
                UserDialogs.Instance.Alert(i18n.Tekst("SOMETHING_WRONG_HAPPEND"), null, null);
            }
        }

        /// <summary>
        /// Unlike deletion, logout leaves Globals.premium as it is and clears only the saved-login
        /// flag, the phone number and the password.
        /// </summary>
        async void Logout_btn_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(i18n.Tekst("LOGOUT"), i18n.Tekst("DO_YOU_WANT_TO_LOGOUT"), i18n.Tekst("YES"), i18n.Tekst("NO")))
            {
                Globals.LoggetInnLagret = false;
                Globals.TelNummer = "";
                Globals.Passord = "";
                await Navigation.PopToRootAsync();
            }
        }


        void ContactUs_Clicked(object sender, EventArgs e)
        {
            // Hands a messenger URI scheme to the operating system, which opens whichever
            // installed app handles that scheme.
            Device.OpenUri(new Uri("fb-messenger://trafikkvarsel/"));

        }


    }
}
