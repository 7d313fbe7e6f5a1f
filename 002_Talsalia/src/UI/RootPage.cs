/*
 * Builds the start screen, with two images at the top and login, new-account and contact buttons
 * stacked at the bottom. Each time the page appears, it clears Globals.ErInnloggetIApp and
 * downloads the server list. It then awaits GPS_Systemet.initGps and checks server health only if
 * the list download worked, storing the result in Globals.connected. Without a connection it opens
 * IngenInternettUI modally. With a connection and a stored, verified login, it pushes
 * LoginUI(true) on its own.
 */
using System;
using Plugin.Settings;
using Xamarin.Forms;

namespace Talsalia.UI {
	public class RootPage : ContentPage {
		public StackLayout
			layout_stack;
		/// <summary>
		/// The three buttons use the same Globals styling and differ only in their i18n.Tekst key;
		/// their Clicked handlers are attached in the constructor.
		/// </summary>
		public Button
			login_btn,
			register_btn,
			contact_btn;
		public RootPage () {
			login_btn = new Button { Text = i18n.Tekst("LOGIN"), TextColor = Globals.ButtonTextColor, CornerRadius = Globals.ButtonBorderRadius, BorderWidth = Globals.ButtonBorderWidth, BorderColor = Globals.ButtonBorderColor, BackgroundColor = Globals.ButtonBackgroundColor};
			register_btn = new Button{Text=i18n.Tekst("NEW_ACCOUNT"),
				TextColor = Globals.ButtonTextColor,
				CornerRadius = Globals.ButtonBorderRadius,
				BorderWidth = Globals.ButtonBorderWidth,
				BorderColor = Globals.ButtonBorderColor,
				BackgroundColor = Globals.ButtonBackgroundColor
			};

			contact_btn = new Button{Text=i18n.Tekst("CONTACT"),
				TextColor = Globals.ButtonTextColor,
				CornerRadius = Globals.ButtonBorderRadius,
				BorderWidth = Globals.ButtonBorderWidth,
				BorderColor = Globals.ButtonBorderColor,
				BackgroundColor = Globals.ButtonBackgroundColor
			};
			this.BackgroundImageSource = Globals.BACKGROUND_IMG;
			NavigationPage.SetBackButtonTitle(this, i18n.Tekst("MAIN_PAGE"));
			this.BackgroundColor = Globals.BakgrunnsFarge;
			Image galbenix_icon = new Image{Source=Globals.SettBilde(Globals.RessursSti()+"translogo2.png")};
			Image galbenix_logo = new Image{Source=Globals.SettBilde(Globals.RessursSti()+"maintext_nor.png")};
			// Hands a mailto URI with a prefilled subject to Device.OpenUri, so the device's mail
			// handler composes the message.
			contact_btn.Clicked += delegate {
				Device.OpenUri(new Uri("mailto:support@kundeservice.example?subject=Kundeservice Support"));
			};
			this.Title = "Velkommen";
			login_btn.Clicked += login_btn_klikk;
			register_btn.Clicked += showRegisterFrm;
			// The inner stack's EndAndExpand pushes the three buttons to the bottom, below the
			// logo and icon.
			this.Content = new StackLayout {
				Padding = new Thickness(20, 30),
				Children = {
					galbenix_logo,
					galbenix_icon,
					new StackLayout {
						VerticalOptions = LayoutOptions.EndAndExpand,
						Children = {
							login_btn,
							register_btn,
							contact_btn
						}
					}
				}
			};
		}
		/// <summary>
		/// Runs on every appearance, not only at launch, so returning to this page repeats the
		/// download, the GPS start, the health check and any automatic navigation.
		/// </summary>
		protected override async void OnAppearing ()
		{
			Globals.ErInnloggetIApp = false;
			ServerKommunikasjon srvKomm = new ServerKommunikasjon();
			// Gates the health check below; any exception from the download leaves it false.
			bool _serverListeOK = false;
			LasteIndikator.VisIndikator ("Laster ned server lista");
			try{
				//Prøv å laste ned serverlista som bestemmer hvilket endepunktet som er her
				await srvKomm.LastNedServerLista (Globals.SRVLIST);
				PKDebugger.ConsoleOutput ("(***) Server lista blei lasta ned: Server is: " + Globals.appUrl);
				_serverListeOK = true;
			}catch(Exception error){
				PKDebugger.ConsoleOutput ("(EEE) Kunne ikke laste ned serverlista: " + Globals.appUrl + ". Error: " + error.Message);
				LasteIndikator.SkjulIndikator ();

				_serverListeOK = false;
			}
			// Reached after both the success path and the failure path, so the download indicator
			// is hidden either way.
			LasteIndikator.SkjulIndikator ();
			LasteIndikator.VisIndikator (i18n.Tekst ("WARMING_UP"));
			// GPS startup is awaited even when the server list failed.
			await GPS_Systemet.initGps();
			LasteIndikator.SkjulIndikator ();

			//Vent til server er klar

			if (_serverListeOK) {
				// Any exception from SjekkServerHealth is treated the same as a false result:
				// Globals.connected becomes false.
				LasteIndikator.VisIndikator ("Kobler til server...");
				try{
					Globals.connected = await srvKomm.SjekkServerHealth();

					LasteIndikator.SkjulIndikator ();
				}catch(Exception){
					LasteIndikator.SkjulIndikator ();
					Globals.connected = false;
				}
			}else{
				Globals.connected = false;
			}

			if(Globals.connected == false){
				//Gå til ingen internett-tilkobling siden!
				await Navigation.PushModalAsync (new IngenInternettUI (0));
			}else{
				// Automatic login needs all three: a non-empty TelNummer, a non-empty Passord and
				// BrukerLoginVerifisert; for example, TelNummer "" keeps the user on this page.
				if (!(Globals.TelNummer == "") && !(Globals.Passord == "") && Globals.BrukerLoginVerifisert) {
					Globals.app_started_up = true;
					await Navigation.PushAsync (new LoginUI (true));
				}
			}
		}
		private async void showRegisterFrm(object sender, EventArgs e){
			await Navigation.PushAsync(new RegisterUI());
		}

		private void clickDebugBtn(object sender, EventArgs e){

		}
		/// <summary>
		/// Returning true marks the back press as handled, so back does not leave the start page.
		/// </summary>
		protected override bool OnBackButtonPressed (){
			return true;
		}
		/// <summary>
		/// Passes false, while the automatic path in OnAppearing passes true.
		/// </summary>
		private async void login_btn_klikk(object sender, EventArgs e){
			await Navigation.PushAsync(new LoginUI(false));
		}
	}
}
