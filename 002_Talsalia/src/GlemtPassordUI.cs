/*
 * Builds the first step of a password-change page, where the user picks a country code, enters a
 * phone number and taps a button to ask the server to send a change code. The constructor fills
 * the picker and the phone field from its two arguments. The button's handler passes the phone
 * text, the numeric country code and smsEndringskodeSendt as the completion callback to
 * ServerKommunikasjon.SendEndringskode. That callback decrypts the reply and, on success, pushes
 * GlemtPassordUI_Step2 with the same number and code. The picker and phone field are read again at
 * each step, so they are the state shared between the click and the reply.
 */
using System;
using Xamarin.Forms;
using System.Net;
using Acr.UserDialogs;
using Talsalia.UI.Elements;

namespace Talsalia
{
    public class GlemtPassordUI : ContentPage
    {
        /// <summary>
        /// Holds country codes as text with a leading plus; the handlers strip the plus and convert
        /// the rest to a number.
        /// </summary>
        public Picker retnr_picker;
        public Button glemt_pass_btn;
        public Entry login_field;
        /// <summary>
        /// retningskode is compared with the picker codes after their plus is removed, so it must
        /// come without one, as in "47"; inputted_tel prefills the phone field.
        /// </summary>
        public GlemtPassordUI(string retningskode,string inputted_tel)
        {
            retnr_picker = new Picker
            {
                BackgroundColor = Globals.EntryBakgrunnsFarge,
                TextColor = Globals.TekstFarge,
            };


            glemt_pass_btn = new Button
            {
                Text = i18n.Tekst("GET_EDITCODE"),
                BackgroundColor = Globals.ButtonBackgroundColor,
                TextColor = Globals.ButtonTextColor,

                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor,
            };


            login_field = new Entry()
            {
                Placeholder = i18n.Tekst("PHONE_NUMBER"),
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Globals.EntryBakgrunnsFarge,
                TextColor = Globals.TekstFarge,
            };

            BackgroundImageSource = Globals.BACKGROUND_IMG;




            // The order here sets the indexes the selection loop below finds: +47 is index 0 and
            // +358 is index 3.
            retnr_picker.Items.Add("+47");
            retnr_picker.Items.Add("+46");
            retnr_picker.Items.Add("+45");
            retnr_picker.Items.Add("+358");

            

            StackLayout phone_stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,//generell
                Children =
                {
                    retnr_picker,
                    login_field,
                }
            };
            // Selects the item whose digits equal retningskode, for example "46" matches "+46" at
            // index 1; with no match the picker keeps no selection.
            for (var i = 0; i < retnr_picker.Items.Count; i++)
            {
                String verdi = retnr_picker.Items[i];
                if (verdi.Replace("+", "") == retningskode)
                {
                    retnr_picker.SelectedIndex = i;
                }
            }
            login_field.Text = inputted_tel;

            Grid login_grid = new Grid
            {
                Padding=new Thickness(0,0),
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    
                    
               
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                }
            };

            Title = i18n.Tekst("EDIT_PASSWORD");

            // Only the cell at column 1, row 0 is filled; the other grid cells stay empty.
            login_grid.Children.Add(phone_stack, 1, 0);

            // Each tap sends a new request, and each reply is handled separately in
            // smsEndringskodeSendt.
            glemt_pass_btn.Clicked += async (sender, e) =>
            {
                ServerKommunikasjon send_password = new ServerKommunikasjon();
                // The selected code goes through Replace and Convert.ToInt16, so "+358" becomes
                // 358, which fits in a short.
                send_password.SendEndringskode(new DownloadStringCompletedEventHandler(smsEndringskodeSendt), login_field.Text, Convert.ToInt16(retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", "")));


            };

            StackLayout login_layout = new StackLayout
            {
                Padding = new Thickness(20, 30),//generell

                Children = {

                    new StackLayout
                    {
                        VerticalOptions=LayoutOptions.Start,
                        Children=
                        {
                            Images.FontLogo,
                            Images.MainLogoImage,
                        },
                    },

                    new StackLayout
                    {
                        VerticalOptions=LayoutOptions.Center,
                        Children=
                        {
                            login_grid,
                        }
                    },


                    new StackLayout
                    {
                        VerticalOptions=LayoutOptions.EndAndExpand,
                        Children=
                        {
                           glemt_pass_btn,
                        }
                    },

                }
            
            }
            ;

            Content = login_layout;
        }





        /// <summary>
        /// Completion callback for the change-code request. It turns the decrypted reply into an
        /// alert or into navigation; a reply other than the three known strings shows nothing.
        /// </summary>
        private async void smsEndringskodeSendt(object sender, DownloadStringCompletedEventArgs e)
        {
            // Hidden first so the indicator goes away on every outcome, including the catch path
            // below.
            LasteIndikator.SkjulIndikator();


            try
            {
                // e.Result throws when the download failed, and decryption can throw on a bad
                // reply; both land in the catch and are reported as a connection failure.
                string svar = Krypto.AES_decrypt(e.Result);
                PKDebugger.ConsoleOutput("sms endrings string: " + svar);
                if (svar == "INVALID_SYNTAX") //Hvis det er mellomrom i navn eller passord
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("NO_SPACE"));
                }
             
                else if (svar == "INVALID_NUMBER")
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("THIS_NUMBER_IS_NOT_REGISTERED"));
                }
                else if (svar == "KODE_SENDT")
                {
                    // The phone field and picker are read again when the reply arrives, so step 2
                    // gets whatever they hold at that moment, converted the same way as in the
                    // request.
                    await Navigation.PushAsync(new GlemtPassordUI_Step2(login_field.Text, Convert.ToInt16(retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", ""))));
                }
            }
            catch (Exception)
            {
                var toast = UserDialogs.Instance.Alert(i18n.Tekst("COULD_NOT_CONNECT_TO_SERVER"));
            }
        }


        async void sl(Object sender, EventArgs e)
        {
            ServerKommunikasjon send_password = new ServerKommunikasjon();
            send_password.SendEndringskode(new DownloadStringCompletedEventHandler(smsEndringskodeSendt), login_field.Text, Convert.ToInt16(retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", "")));

        }




    }
}
