/*
 * Second step of password reset: the user enters the change code from the SMS and a new password
 * twice, and the server is asked to set it. The submit handler checks that all three fields hold
 * text and that both passwords match. It then stores the password in sendt_passord and calls
 * ServerKommunikasjon.EndrePassord with retEndrePassord as the callback. On PASSORD_ENDRING_OK the
 * callback writes the phone number and that password into Globals and logs in with them and the
 * numeric country code. TabControllerUI is pushed when Login raises HvisLoginGodkjent. Other known
 * replies show an alert, and any exception while reading or decrypting shows the connection alert.
 */
using System;
using System.Net;
using Xamarin.Forms;
using Acr.UserDialogs;
using Talsalia.UI;
using Talsalia.UI.Elements;

namespace Talsalia
{
    public class GlemtPassordUI_Step2 : ContentPage
    {
        /// <summary>
        /// The phone number comes from the constructor. sendt_passord holds the password as it was
        /// at the last submit, and the callback reads it later.
        /// </summary>
        private string _telefon_nr, sendt_passord;
        /// <summary>
        /// The country code is already an int, so it is handed to EndrePassord and GoLogin without
        /// any parsing.
        /// </summary>
        private int _retnr;
        /// <summary>
        /// These two entries are fields, while the repeat entry is a local captured by the submit
        /// lambda.
        /// </summary>
        private Entry endrings_kode_field, pass_field_1;

        public GlemtPassordUI_Step2(string tel_nr, int retnr)
        {
            endrings_kode_field = new Entry() { Placeholder = i18n.Tekst("CHANGE_CODE_FROM_SMS"), Keyboard = Keyboard.Numeric, BackgroundColor = Globals.EntryBakgrunnsFarge, TextColor = Globals.TekstFarge };
            pass_field_1 = new Entry() { Placeholder = i18n.Tekst("NEW_PASSWORD"), IsPassword = true, BackgroundColor = Globals.EntryBakgrunnsFarge, TextColor = Globals.TekstFarge };
            BackgroundImageSource = Globals.BACKGROUND_IMG;
            _telefon_nr = tel_nr;
            _retnr = retnr;
            Button submit_knapp = new Button
            {
                Text = i18n.Tekst("CHANGE_PASSWORD"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };
            Entry pass_field_2 = new Entry() { Placeholder = i18n.Tekst("REPEAT_NEW_PASSWORD"), IsPassword = true, BackgroundColor = Globals.EntryBakgrunnsFarge, TextColor = Globals.TekstFarge };
            Title = i18n.Tekst("CHANGE_PASSWORD");

            // The three entries go in column 1, at rows 0, 1 and 2.
            Grid wrap_4_comp = new Grid
            {
                Padding = new Thickness(0, 0),
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                    },
                ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                    }
            };
            wrap_4_comp.Children.Add(endrings_kode_field, 1, 0);
            wrap_4_comp.Children.Add(pass_field_1, 1, 1);
            wrap_4_comp.Children.Add(pass_field_2, 1, 2);
            // Empty fields are checked before the passwords are compared, so a match is only
            // tested when all three hold text.
            submit_knapp.Clicked += (sender, e) =>
            {
                // A field that is empty, or cleared after typing, is caught here.
                if (string.IsNullOrEmpty(pass_field_1.Text) || string.IsNullOrEmpty(pass_field_2.Text) || string.IsNullOrEmpty(endrings_kode_field.Text))
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("EMPTY_FIELDS"));
                }
                else
                {
                    // An ordinal, case-sensitive comparison, so "Abc" and "abc" count as different
                    // and are rejected.
                    if (pass_field_1.Text != pass_field_2.Text)
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("PASSWORDS_DOES_NOT_MATCH"));
                    }
                    else
                    {
                        ServerKommunikasjon server_comm = new ServerKommunikasjon();
                        // The assignment inside the argument list stores the password before the
                        // call is made. Each submit overwrites it, so a reply is always read
                        // together with the most recent password sent.
                        server_comm.EndrePassord(retEndrePassord, tel_nr, sendt_passord = pass_field_1.Text, endrings_kode_field.Text, retnr);
                    }
                }
            };
            StackLayout mainStackLayout = new StackLayout
            {
                Padding = new Thickness(20, 30),
            };

            StackLayout topBilde = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start
            };
            topBilde.Children.Add(Images.FontLogo);
            topBilde.Children.Add(Images.MainLogoImage);

            StackLayout registreringWrap = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            registreringWrap.Children.Add(wrap_4_comp);

            StackLayout bottomKnapper = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            bottomKnapper.Children.Add(submit_knapp);

            mainStackLayout.Children.Add(topBilde);
            mainStackLayout.Children.Add(registreringWrap);
            mainStackLayout.Children.Add(bottomKnapper);

            ScrollView scrollView = new ScrollView();
            scrollView.Content = mainStackLayout;
            Content = scrollView;

        }

        private async void retEndrePassord(object sender, DownloadStringCompletedEventArgs e)
        {
            // The indicator is hidden first, so it goes away on success, on failure and on
            // exceptions alike.
            LasteIndikator.SkjulIndikator();

            try
            {
                // e.Result throws if the download failed or was cancelled, and the catch turns
                // this into the connection alert.
                string success = Krypto.AES_decrypt(e.Result);
                if (success == "PASSORD_ENDRING_OK")
                {
                    // Globals is written only after the server confirms the change. A rejected
                    // reset leaves the earlier phone number and password untouched.
                    Globals.TelNummer = _telefon_nr;
                    // The password that was sent, not the field as it reads now.
                    Globals.Passord = sendt_passord;
                    Login login_obj = new Login();
                    Globals.BrukerLoginVerifisert = true;
                    // _retnr is passed as it is, so this login cannot fail on parsing the way a
                    // text country code could.
                    login_obj.GoLogin(Globals.TelNummer, Globals.Passord, _retnr);
                    login_obj.HvisLoginGodkjent += LoginUser_HvisLoginGodkjent;
                }
                else if (success == "FEIL_ENDRINGSKODE")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("CHANGE_CODE_IS_NOT_CORRECT"));
                }
                else if (success == "INVALID_NUMBER")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("PHONE_NUMBER_DOES_NOT_EXIST"));
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("CANNOT_CONNECT_TO_SERVER"));
            }
        }

        private async void LoginUser_HvisLoginGodkjent(object sender, EventArgs e)
        {
            try
            {
                // The tab view is pushed on top of this page after the Login reports approval.
                await Navigation.PushAsync(new TabControllerUI());
            }
            catch (Exception err)
            {
                // A fixed literal rather than an i18n key, followed by the exception's own
                // message.
                UserDialogs.Instance.Alert("Error ved visning av tab: " + err.Message);
            }
        }
    }
}
