/*
 * Builds the premium subscription page: a logo, a scrollable feature description in a
 * semi-transparent frame, and purchase buttons at the bottom. The buttons depend on the platform.
 * On Android the restore button is relabelled as the buy button and the separate buy button is
 * hidden, while other platforms show both. Either path calls IAP.KjopAbonnement. The terms link
 * reads a URL chosen per platform and kept in a field, while the privacy link opens a fixed
 * address. A redeem-code button appears only when Globals.LosInnKode is set, and it opens
 * RedeemCodeUI as a popup through Rg.Plugins.Popup.
 */
using Talsalia.Systemer.InAppKjop;
using Talsalia.UI;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace Talsalia
{
    public class KjopPremiumUI : ContentPage
    {
        /// <summary>
        /// Set near the end of the constructor to the terms URL for iOS or Android. It is read only
        /// when the terms label is tapped, so the value at tap time is the one used.
        /// </summary>
        string TouString;
        public KjopPremiumUI()
        {
            BackgroundColor = Globals.BakgrunnsFarge;
            BackgroundImageSource = Globals.BACKGROUND_IMG;

            Title = i18n.Tekst("PREMIUM_SUBSCRIPTION");

            
            // The separate buy button; its text and visibility are set in the platform block
            // below.
            Button btn_KjopAbonnement = new Button {
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };

            // On Android this button carries the buy text and is the only visible purchase button.
            // On other platforms it reads as restore. Either way its click handler starts the same
            // purchase call.
            Button RestoreKjop = new Button {
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor 
            };

            // The path is the platform resource folder from Globals.RessursSti() plus the file
            // name, passed through Globals.SettBilde.
            Image LogoImage = new Image
            {
                Source = Globals.SettBilde(Globals.RessursSti() + "prem_logo.png"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            Button IHaveCodeBtn = new Button
            {
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor,
                Text = i18n.Tekst("I_HAVE_CODE")
            };

            #region HVIS IOS VIS ANDRE TEKSTER
            // RuntimePlatform is compared against string literals, so any platform that is not
            // Android takes the else branch, iOS included.
            if (Device.RuntimePlatform == "Android")
            {
                // Two translated strings are combined, giving for example "Buy (price)" when the
                // keys translate to "Buy" and "price".
                RestoreKjop.Text = i18n.Tekst("BUY_PREM") + " (" + i18n.Tekst("BUY_PREM_AND_PRICE") + ")";
                btn_KjopAbonnement.IsVisible = false;
            }
            else
            {
                RestoreKjop.Text = i18n.Tekst("RESTORE_SUB");
                btn_KjopAbonnement.IsVisible = true;
                // iOS shows its price through a separate translation key.
                btn_KjopAbonnement.Text = i18n.Tekst("BUY_PREM") + " (" + i18n.Tekst("BUY_PREM_AND_PRICE_IOS") + ")";
            }
            #endregion


            Label mere_features_label = new Label()
            {
                TextColor = Globals.TekstFarge,
                Text = i18n.Tekst("GET_MORE_FEATURES"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold
            };



            // The trailing newline leaves a blank line under each block, because the stack adds no
            // spacing of its own between labels.
            Label txt1 = new Label { Text = i18n.Tekst("REMOVE_ADS") + "\n", FontAttributes = FontAttributes.Bold, TextColor = Globals.TekstFarge };
            Label txt2 = new Label { Text = i18n.Tekst("REMOVE_NOTIF") + ": ", FontAttributes = FontAttributes.Bold, TextColor = Globals.TekstFarge };
            Label txt3 = new Label { Text = i18n.Tekst("REMOVE_NOTIF_DESC") + "\n", FontAttributes = FontAttributes.Italic, TextColor = Globals.TekstFarge };

            Label txt5 = new Label { Text = i18n.Tekst("KARTEDITOR_PREM_TXT") + ":", FontAttributes = FontAttributes.Bold, TextColor = Globals.TekstFarge };
            Label txt6 = new Label { Text = i18n.Tekst("KARTEDITOR_PREM_DESC_TXT") + "\n", FontAttributes = FontAttributes.Italic, TextColor = Globals.TekstFarge };


            Label txt7 = new Label { Text = i18n.Tekst("KARTMODUS_PREM_TXT") + ":", FontAttributes = FontAttributes.Bold, TextColor = Globals.TekstFarge };
            Label txt8 = new Label { Text = i18n.Tekst("KARTMODUS_PREM_DESC_TXT") + "\n", FontAttributes = FontAttributes.Italic, TextColor = Globals.TekstFarge };

            // The leading line break sets the subscription-info heading apart from the feature
            // list above it.
            Label txt12 = new Label { Text = "\r\n" + i18n.Tekst("INFO_ABOUT_SUB") + ":", FontAttributes = FontAttributes.Bold, TextColor = Globals.TekstFarge };

            // The sentences are joined with ". " between them but not after the last one. Keys
            // translating to A, B and C give "A. B. C".
            Label LagetEnd = new Label
            {
                Text = 
                    i18n.Tekst("PREM_ACC_COST") + ". "
                    + i18n.Tekst("PAYMENT_CHARGED_ITUNES") + ". "
                    + i18n.Tekst("RENEW_WILL_HAPPEND_24_HRS") + ". "
                    + i18n.Tekst("YOU_MUST_MANUALLY_CANCEL") + ". "
                    + i18n.Tekst("HOWTO_TURN_OFF_AUTORENEW") + ". "
                    + i18n.Tekst("ITS_NOT_POSSIBLE_TO_CANCEL_ACTIVE_ACC") + ". "
                    + i18n.Tekst("ACCOUNT_WILL_BE_CHARGED"),
                FontAttributes = FontAttributes.Italic,
                TextColor = Globals.TekstFarge
            };

            Label VisPrivacyPolicy = new Label
            {
                Text = i18n.Tekst("WWW_PRIVACY_URL"),
                TextColor = Color.Blue,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            Label PrivacyLabel = new Label
            {
                Text = i18n.Tekst("PRIVACY"),
                TextColor=Globals.TekstFarge,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            Label TouL = new Label
            {
                Text = i18n.Tekst("WWW_TOU_URL"),
                TextColor = Color.Blue,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            Label TouLabel = new Label
            {
                Text = i18n.Tekst("TOU"),
                TextColor = Globals.TekstFarge,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            // This label and PrivacyLabel2 use fixed English text. They are the tappable links
            // placed in TouGrid below.
            Label TouLabel2 = new Label
            {
                Text = "Terms of Use",
                TextColor = Color.Blue,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            Label PrivacyLabel2 = new Label
            {
                Text = "Privacy Policy",
                TextColor = Color.Blue,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            StackLayout TouStack = new StackLayout();
            // The two Star columns split the width evenly. The terms link sits at the start of the
            // left column and the privacy link at the end of the right one.
            Grid TouGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            TouGrid.Children.Add(TouLabel2, 0, 0);
            TouGrid.Children.Add(PrivacyLabel2, 1, 0);

            // TouStack holds only the logo at the top of the page.
            TouStack.Children.Add(LogoImage);


            // The scroll view lets long feature text scroll while the buttons stay at the bottom
            // of the page.
            ScrollView featuresScrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The frame's Opacity of 0.8 also fades everything inside it, text included.
            Frame featureFrame = new Frame
            {
                BackgroundColor = Globals.BakgrunnsFarge,
                BorderColor = Globals.BorderFrameFarge,
                Opacity = 0.8,
                CornerRadius = 10,
                HasShadow = false
            };


            StackLayout txtStack = new StackLayout();

            // The link row and a thin black divider come first, above the feature descriptions.
            txtStack.Children.Add(TouGrid);               
            txtStack.Children.Add(new BoxView { Color = Color.Black, WidthRequest = 100, HeightRequest = 2});

            txtStack.Children.Add(txt1);
            txtStack.Children.Add(txt7);
            txtStack.Children.Add(txt8);

            txtStack.Children.Add(txt5);
            txtStack.Children.Add(txt6);
            txtStack.Children.Add(txt2);
            txtStack.Children.Add(txt3);

            // The auto-renewal terms are shown only on iOS.
            if (Device.RuntimePlatform == "iOS")
            {
                txtStack.Children.Add(txt12);
                txtStack.Children.Add(LagetEnd);
            }

            featuresScrollView.Content = txtStack;

            featureFrame.Content = featuresScrollView;


            // EndAndExpand pushes this layout, and so the buttons, to the bottom of the page.
            StackLayout buttonLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            // The button layout is placed here while still empty. Buttons added to the same
            // instance later still appear in it.
            StackLayout allContentLayout = new StackLayout
            {
                Children = { TouStack, featureFrame, buttonLayout },
                Padding = new Thickness(20,30),
                Spacing = 10
            };


            // On Android this button is still added but hidden, so it takes no space.
            buttonLayout.Children.Add(btn_KjopAbonnement);
            buttonLayout.Children.Add(RestoreKjop);
            if (Globals.LosInnKode)
            {
                buttonLayout.Children.Add(IHaveCodeBtn);
            }

            Content = allContentLayout;

            // Any platform other than these two leaves TouString unset.
            if (Device.RuntimePlatform == "iOS")
            {
                TouString = "https://www.apple.com/legal/internet-services/itunes/dev/stdeula/";
            }
            else if (Device.RuntimePlatform == "Android")
            {
                TouString = "http://www.app.example/#tou";
            }

            #region FLUEBEN
            TapGestureRecognizer TouTapGestureRecognizer = new TapGestureRecognizer();
            // OpenUri hands the address to the platform, which opens it outside the app.
            TouTapGestureRecognizer.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri(TouString));
            };
            TouLabel2.GestureRecognizers.Add(TouTapGestureRecognizer);

            TapGestureRecognizer PrivacyTapGestureRecognizer = new TapGestureRecognizer();
            PrivacyTapGestureRecognizer.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri("https://www.app.example/#privacy-sec"));
            };
            PrivacyLabel2.GestureRecognizers.Add(PrivacyTapGestureRecognizer);
            #endregion

            // The purchase call is awaited inside the handler, which returns to the UI loop while
            // the store flow runs.
            btn_KjopAbonnement.Clicked += async (sender, e) =>
            {
                await IAP.KjopAbonnement();
            };

            IHaveCodeBtn.Clicked += IHaveCodeBtn_Clicked;

            // The alert is awaited first, so the purchase flow starts only after the user
            // dismisses it.
            RestoreKjop.Clicked += async (a, b) => {
                await DisplayAlert("Info", i18n.Tekst("RESTORE_MSG_INFO"), "Ok!");
                IAP.KjopAbonnement();
            };

        }

        /// <summary>
        /// PushAsync is not awaited, so the handler returns as soon as the popup starts to open.
        /// </summary>
        private void IHaveCodeBtn_Clicked(object sender, EventArgs e)
        {
            var popUp = new RedeemCodeUI();

            PopupNavigation.Instance.PushAsync(popUp);
        }
    }
}
