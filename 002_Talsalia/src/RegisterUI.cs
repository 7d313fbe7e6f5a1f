/*
 * Builds a registration page with name, country code, phone number and two password fields, and
 * registers the user when the button is tapped. The click handler checks the input in a fixed
 * order, shows the message of the first check that fails, and stops there. Only when every check
 * passes does it hand the phone text, password, numeric country code, name and this page to
 * Systemer.RegBruker.Registrer.RegistrerBruker. Any exception in that handler, including a failed
 * number conversion, is shown as an alert with its message. The constructor also calls
 * GPS_Systemet.oppdaterKordinater(false) once.
 */
using System;
using Xamarin.Forms;
using Acr.UserDialogs;
using Talsalia.UI.Elements;

namespace Talsalia
{
    public class RegisterUI : ContentPage
    {

        public Button register_btn;
        public Entry login_field, pwd_field;
        public Label pwd_label;
        public Entry pwd_field_re,navn_field;
        public Label pwd_label_re, login_label;


        public Picker retnr_picker;

        

        
        public RegisterUI()
        {
            register_btn = new Button
            {
                Text = i18n.Tekst("REGISTER"),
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
                TextColor=Globals.TekstFarge,
                BackgroundColor=Globals.EntryBakgrunnsFarge,
            };

            pwd_field = new Entry()
            {
                Placeholder = i18n.Tekst("PASSWORD"),
                IsPassword = true,
                TextColor = Globals.TekstFarge,
                BackgroundColor = Globals.EntryBakgrunnsFarge,
            };

            pwd_label = new Label()
            {
                Text = i18n.Tekst("PASSWORD")+":",
                TextColor =Globals.TekstFarge,
            };

            pwd_field_re = new Entry() {
                Placeholder = i18n.Tekst("REPEAT_PWD"),
                IsPassword = true,
                BackgroundColor = Globals.EntryBakgrunnsFarge,
                TextColor = Globals.TekstFarge,
            };


            navn_field = new Entry()
            {
                Placeholder = i18n.Tekst("YOUR_NAME"),
                IsPassword = false,
                BackgroundColor = Globals.EntryBakgrunnsFarge,
                TextColor = Globals.TekstFarge,
            };



            pwd_label_re = new Label()
            {
                Text = i18n.Tekst("PASSWORD")+":",
                TextColor = Globals.TekstFarge,
            };


            login_label = new Label()
            {
                Text = i18n.Tekst("PHONE_NUMBER"),
                TextColor = Globals.TekstFarge,
            };

            retnr_picker = new Picker
            {
                BackgroundColor=Globals.EntryBakgrunnsFarge,
                TextColor = Globals.TekstFarge,

            };



            BackgroundImageSource = Globals.BACKGROUND_IMG;


            retnr_picker.Items.Add("+47");
            retnr_picker.Items.Add("+46");
            retnr_picker.Items.Add("+45");
            retnr_picker.Items.Add("+358");
            // Preselects +47, so the handler reads index 0 unless the user picks another code.
            retnr_picker.SelectedIndex = 0;



            // The picker and the phone field share one horizontal row, so the code sits left of
            // the number.
            StackLayout phone_stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,//generell
                Children =
                {
                    retnr_picker,
                    login_field,
                }
            };





            Grid login_grid = new Grid
            {
                Padding=new Thickness(0,0),
                HorizontalOptions=LayoutOptions.Center,

                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition{Height=GridLength.Auto},

                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },

                }

            };


            // Rows 0 to 3 hold the name, the phone row, the password and the repeat, all in column
            // 1; column 0 stays empty.
            login_grid.Children.Add(navn_field, 1, 0);
            login_grid.Children.Add(phone_stack, 1,1);
            login_grid.Children.Add(pwd_field, 1, 2);
            login_grid.Children.Add(pwd_field_re, 1, 3);


            StackLayout registration_layout = new StackLayout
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


                           
                        }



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
                            register_btn,
                        }
                    },




               }
            };





            // The whole layout sits in a scroll view, so the four inputs and the button can still
            // be reached when they do not fit the screen height.
            ScrollView se = new ScrollView();
            se.Content = registration_layout;
            Content = se;

            register_btn.Clicked += Register_btn_Clicked;

            GPS_Systemet.oppdaterKordinater(false);


        }

        /// <summary>
        /// Check order matters, because the first failing check shows its alert and no later check
        /// runs. For example, two equal three-character passwords pass the match check and stop at
        /// PASSWORD_TOO_SHORT. Two passwords left null are equal, so they stop at FILL_A_PASSWORD
        /// instead.
        /// </summary>
        private async void Register_btn_Clicked(object sender, EventArgs e)
        {
            try
            {

                String password = this.pwd_field.Text;
                String repeaded_pwd_field = this.pwd_field_re.Text;
                String navn = this.navn_field.Text;
                // Read before the checks so it is ready for the log line and the registration
                // call; "+45" becomes 45.
                int yadada = Convert.ToInt16(this.retnr_picker.Items[this.retnr_picker.SelectedIndex].Replace("+", ""));
                // Runs before the number conversion, so a space gets the NO_SPACE message instead
                // of a conversion error.
                if (login_field.Text != null && login_field.Text.Contains(" ")) {
                    await this.DisplayAlert(i18n.Tekst("ERROR"), i18n.Tekst("NO_SPACE"), "Ok");
                    return;
                }
                // This runs before the empty and length checks, so a null field gives 0 here and
                // is caught below, while letters or numbers beyond long range throw and are
                // reported through the catch as "Msg: ...". The number is sent as typed, so a
                // leading zero stays.
                Convert.ToInt64(this.login_field.Text);
                // Two null passwords count as equal here, so they pass on to the null check below.
                if (password != repeaded_pwd_field)
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("PASSWORDS_DOES_NOT_MATCH"));
                }
                else if (password == null)
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("FILL_A_PASSWORD"));
                }
                else if (password.Length < 4)
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("PASSWORD_TOO_SHORT"));
                }
                else if (this.login_field.Text == null)
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("FILL_IN_A_PHONE_NUMBER"));
                }
                else if (this.login_field.Text.Length < 7)
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("PHONE_NUMBER_TOO_SHORT"));
                }
                else if (navn == null)
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("ENTER_A_NAME"));
                }
                else if (navn.Length < 3)
                {
                    UserDialogs.Instance.Alert(i18n.Tekst("NAME_TOO_SHORT"));
                }
                else
                {
                    PKDebugger.ConsoleOutput("Ret nr er valgt: "+yadada.ToString());
                
                    Systemer.RegBruker.Registrer reg = new Systemer.RegBruker.Registrer();

                    // Passes the raw field texts and the page itself; nothing is trimmed before
                    // sending.
                    reg.RegistrerBruker(this.login_field.Text, this.pwd_field.Text, yadada, this.navn_field.Text,this);
                }
            }
            catch (Exception message)
            {
                // Shows the raw exception message after the prefix "Msg: ".
                UserDialogs.Instance.Alert("Msg: "+message.Message);
            }

        }





    }
}
