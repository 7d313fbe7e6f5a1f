/*
 * Builds the login page: a phone-number entry with a country-code picker, a password entry, a
 * logo, and login and forgotten-password buttons, all prefilled from the values held in Globals.
 * Pressing login creates a Login object, subscribes this page to its three outcome events, and
 * calls GoLogin with the phone text, the password and the numeric country code. Each outcome
 * handler writes the entered phone number, password and country code back to Globals and pushes
 * the next page. The country code is always the selected picker item with its "+" removed, so the
 * picker needs a selected index before any button or handler reads it.
 */
using System;
using Xamarin.Forms;
using Acr.UserDialogs;
namespace Talsalia.UI
{
    public class LoginUI : ContentPage
    {
        public Button login_btn;
        public bool trigger_auth;
        public Button glemt_pass_btn;
        public Button register_btn;
        public Button contact_btn;
        public Entry login_field;
        public Entry pwd_field;
        Image font_logo;
        public Label pwd_label;
        public Label login_label;
        public Picker retnr_picker;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// When trigger_autologin is true, the constructor runs a login attempt itself, using the
        /// phone number and password it prefilled from Globals.
        /// </summary>
        public LoginUI(bool trigger_autologin)
        {
            login_btn = new Button
            {
                Text = i18n.Tekst("LOGIN"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor,
            };
            glemt_pass_btn = new Button
            {
                Text = i18n.Tekst("FORGOTTEN_PWD_QUESTION"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor,
            };
            register_btn = new Button
            {
                Text = i18n.Tekst("I_DONT_HAVE_A_ACCOUNT"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor,
            };
            contact_btn = new Button
            {
	            	Text = i18n.Tekst("CONTACT"),
	            	TextColor = Globals.ButtonTextColor,
	            	BackgroundColor = Globals.ButtonBackgroundColor,
	            	BorderRadius = Globals.ButtonBorderRadius,
	            	BorderWidth = Globals.ButtonBorderWidth,
	            	BorderColor = Globals.ButtonBorderColor,
            };
            // A numeric keyboard is used because the login name is a phone number; the country
            // code comes from the picker, not from this field.
            login_field = new Entry
            {
                Placeholder = i18n.Tekst("PHONE_NUMBER"), Keyboard = Keyboard.Numeric,
                BackgroundColor = Globals.EntryBakgrunnsFarge,
                TextColor = Globals.TekstFarge,
            };
            pwd_field = new Entry
            {
                Placeholder = i18n.Tekst("PASSWORD"),
                IsPassword = true,
                BackgroundColor = Globals.EntryBakgrunnsFarge,
                TextColor = Globals.TekstFarge,
            };
            font_logo = new Image
            {
                Source = i18n.Tekst("TEXT_LOGO_PATH"),
            };

            pwd_label = new Label
            {
                Text = i18n.Tekst("PASSWORD") + ":",
                TextColor = Globals.TekstFarge,
            };

            login_label = new Label
            {
                Text = i18n.Tekst("PHONE_NUMBER"),
                TextColor = Globals.TekstFarge,
            };

            retnr_picker = new Picker
            {
                HeightRequest = 20,
                TextColor = Globals.TekstFarge,
                BackgroundColor = Globals.EntryBakgrunnsFarge,
            };

            this.Title = i18n.Tekst("APP_TITLE_CAPITAL_LETTERS");
				this.BackgroundImageSource = Globals.BACKGROUND_IMG;

            var mainScrollView = new ScrollView();

            // This replaces the title set above, so the page shows the LOGIN text.
            this.Title = i18n.Tekst("LOGIN");

            contact_btn.Clicked += Contact_btn_Clicked;
            
            // Both rows and both columns are auto-sized, and only column 1 is filled below: the
            // code and phone row goes in row 0 and the password in row 1.
            var gridLayout = new Grid
            {
                Padding = new Thickness(0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    	new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Auto},
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                 }
            };
            // The items are dialling codes with a leading "+". Every reader strips the "+" before
            // use, so "+358" becomes "358".
            retnr_picker.Items.Add("+47");
				retnr_picker.Items.Add("+46");
				retnr_picker.Items.Add("+45");
				retnr_picker.Items.Add("+358");

				// This preselects the stored country code. If Globals.RetningsKode is "46", the
				// loop finds "+46" at index 1 and selects it. With no stored code, the first
				// entry, "+47", is selected.
				if (Globals.RetningsKode.Length > 0)
				{
					for (int i = 0; i < retnr_picker.Items.Count; i++)
					{
						string item = retnr_picker.Items[i];
						if (item.Replace("+", "") == Globals.RetningsKode)
						{
							retnr_picker.SelectedIndex = i;
						}
					}
				}
				else
				{
					retnr_picker.SelectedIndex = 0;
				}

				StackLayout innerstack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children = {
						retnr_picker,
						login_field
					}
				};

				gridLayout.Children.Add(innerstack, 1, 0);
				gridLayout.Children.Add(pwd_field, 1, 1);


				Image img_user = new Image
				{
					WidthRequest = 32,
					HeightRequest = 32,
					Source = Globals.SettBilde(Globals.RessursSti() + "login_user.png")
				};

				Image img_forgottenpwd = new Image
				{
					WidthRequest = 32,
					HeightRequest = 32,
					Source = Globals.SettBilde(Globals.RessursSti() + "glemt_passord.png")
				};


				Image img_pwd = new Image
				{
					Source = Globals.SettBilde(Globals.RessursSti() + "translogo2.png"),
				};

				// The saved phone number and password are prefilled, so both the user and the
				// autologin below start from them.
				login_field.Text = Globals.TelNummer;
				pwd_field.Text = Globals.Passord;

				// The upper group keeps the logo and the form centred, while the lower group uses
				// EndAndExpand to push the login and forgotten-password buttons to the bottom.
				var outerLayout = new StackLayout
				{
					Padding = new Thickness(20, 30),
					Children =
						{
							new StackLayout
							{
								VerticalOptions = LayoutOptions.Center,
								Children =
								{
									new StackLayout
									{
										VerticalOptions = LayoutOptions.Start,
										Children = {
											font_logo,
											img_pwd
										}
									}, gridLayout
								}
							},
							new StackLayout
							{
								VerticalOptions = LayoutOptions.EndAndExpand,
								Children =
								{
									login_btn,
									glemt_pass_btn
								}
							}
						}
				};

            mainScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            mainScrollView.Content = outerLayout;
            Content = mainScrollView;

            // Because this is a direct call, it does not depend on the Clicked subscription made
            // further down.
            if (trigger_autologin)
            {
                login_btn_klikk(null, null);
            }
            if (login_field.Text == "")
            {
                login_field.Focus();
            }
            if (login_field.Text == "")
            {
                login_field.Focus();
            }

            login_btn.Clicked += login_btn_klikk;

            // The stripped country code and the typed phone number are passed on, so the
            // forgotten-password page can start with them.
            glemt_pass_btn.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new GlemtPassordUI(retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", ""), login_field.Text));
            };
        }

        /// <summary>
        /// The alert shows Globals.appUrl as its message, with no title and the default button
        /// text.
        /// </summary>
        void Contact_btn_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.Alert(Globals.appUrl, null, null);
        }

        /// <summary>
        /// Each press creates a fresh Login and subscribes this page's handlers to it. The outcome
        /// arrives through those events, not as a return value.
        /// </summary>
        protected void login_btn_klikk(Object sender, EventArgs e)
        {
            Login GoLSys = new Login();

            GoLSys.HvisLoginGodkjent += LoginFraServerOK;
            GoLSys.IkkeAktivert += LoginSys_IkkeAktivert;
            GoLSys.TrengerAuthensering += LoginSys_TrengerAuthensering;

            try
            {

					// Convert.ToInt16 turns the stripped code into a number, so "+358" becomes
					// 358, which fits in a short.
					GoLSys.GoLogin(login_field.Text,
                 pwd_field.Text, Convert.ToInt16(retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", "")));

            }
            catch (System.Reflection.TargetInvocationException e2)
            {
                // Only TargetInvocationException is caught here, and the user sees its inner
                // exception's message; any other exception leaves this method.
                Acr.UserDialogs.UserDialogs.Instance.Alert("Kunne ikke koble til server #:,-(: " + e2.InnerException.Message);
            }
        }

        /// <summary>
        /// Runs on HvisLoginGodkjent. It saves the credentials and country code to Globals, so
        /// later starts can prefill them, runs the GPS check only when updates are on, and then
        /// opens the tab page.
        /// </summary>
        protected async void LoginFraServerOK(Object sender, EventArgs e)
        {
				Globals.TelNummer = login_field.Text;
				Globals.Passord = pwd_field.Text;
				Globals.RetningsKode = retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", "");

				if (GPS_Systemet.ErGPSOppdateringPaa())
				{
					GPS_Systemet.ErGPSOppdateringTilgjengelig();
				}
				await Navigation.PushAsync(new TabControllerUI());
        }

        /// <summary>
        /// Runs on IkkeAktivert. It saves the credentials but sets LoggetInnLagret to false, then
        /// opens the activation page with the event's Uid and the code digits.
        /// </summary>
        async void LoginSys_IkkeAktivert(object sender, AktiverBrukerArgs e)
        {
				Globals.TelNummer = login_field.Text;
				Globals.Passord = pwd_field.Text;
				Globals.LoggetInnLagret = false;
				Globals.RetningsKode = retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", "");

				await Navigation.PushAsync(new AktiveringsMeldingUI(e.Uid, retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", "")));
        }

        /// <summary>
        /// Works like the IkkeAktivert handler but opens AuthUI instead. It reads the code back
        /// from Globals, which the line above has just set.
        /// </summary>
        async void LoginSys_TrengerAuthensering(object sender, AuthenseringBrukerArgs e)
        {
				Globals.TelNummer = login_field.Text;
				Globals.Passord = pwd_field.Text;
				Globals.LoggetInnLagret = false;
				Globals.RetningsKode = retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", "");

				await Navigation.PushAsync(new AuthUI(e.Uid, Globals.RetningsKode));
        }

        /// <summary>
        /// Opens the forgotten-password page with the same arguments as the button handler in the
        /// constructor.
        /// </summary>
        async void abt(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GlemtPassordUI(retnr_picker.Items[retnr_picker.SelectedIndex].Replace("+", ""), login_field.Text));
        }



    }

}
