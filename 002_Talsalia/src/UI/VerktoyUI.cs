/*
 * Builds a settings page as a TableView of switch and navigation cells, then maps each control
 * back onto flags held in Globals. The constructor creates the cells and seeds the switches from
 * Globals. It then subscribes the handlers and adds sections to the root according to premium
 * status, user level and feature flags. Finally it wraps the table in a rounded, semi-transparent
 * frame. Toggle handlers write the new value into Globals, and the SMS and push handlers also call
 * Instillinger.LagreServerInstillinger. Tap handlers push other pages onto the navigation stack,
 * and VerktoyCeller is a hand-built row with an icon, a label and a tap arrow.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using Acr.UserDialogs;
using Talsalia.Systemer.Instillinger;
using Plugin.Settings;

namespace Talsalia.UI
{
	/// <summary>
	/// Settings page whose public switch cells let other code read or set their state after
	/// construction.
	/// </summary>
	public class VerktoyUI : ContentPage
	{
		public CustomSwitchCell smsOnOff;
		public CustomSwitchCell pushOnOff;
		public CustomSwitchCell flashBarOnNotification;
		public CustomSwitchCell sorterPushAvstand;
		public CustomSwitchCell skjermAlltidPaa;
		public CustomSwitchCell nattModus;
		public CustomSwitchCell nattModusAuto;
		ImageCell developerTab;

		public ImageCell mine_peng_cell;
		ImageCell vvtypev;
		TextCell vvarsling_norge;
		TextCell debug_button;
		TextCell velg_varslings_steder;
		ImageCell om_appen_cell;
		TextCell kart_instillinger_cell;
		/// <summary>
		/// Builds everything up front, so the section layout reflects Globals as they are when the
		/// page is created, not when it later appears.
		/// </summary>
		public VerktoyUI()
		{
			smsOnOff = new CustomSwitchCell { Text = i18n.Tekst("SMS_NOTIFICATION") };
			pushOnOff = new CustomSwitchCell { Text = i18n.Tekst("PUSH_NOTIFICATION") };
        flashBarOnNotification = new CustomSwitchCell { Text = i18n.Tekst("FLASH_BAR_ON_NOTIFICATION") };
			sorterPushAvstand = new CustomSwitchCell { Text = i18n.Tekst("ORDER_BY_DISTANCE") };
			skjermAlltidPaa = new CustomSwitchCell { Text = i18n.Tekst("NEVER_TURN_OFF_DISPLAY") };
			nattModus = new CustomSwitchCell { Text = i18n.Tekst("NIGHTMODE") };
			nattModusAuto = new CustomSwitchCell { Text = i18n.Tekst("NIGHTMODE_AUTO") };
			developerTab = new ImageCell { Text = "UTVIKLER SIDEN" };

			mine_peng_cell = new ImageCell { Text = i18n.Tekst("YOUR_POINTS") + ": " + Globals.DinePoeng, ImageSource = Globals.SettBilde(Globals.RessursSti() + "poeng.png"), TextColor = Globals.TekstFarge };
			vvtypev = new ImageCell { Text = i18n.Tekst("CHOOSE_NOTIFICATION_CATEGORIES"), TextColor = Globals.TekstFarge };
			vvarsling_norge = new TextCell { Text = i18n.Tekst("SELECT_NOT_NORWAY"), TextColor = Globals.TekstFarge};
			debug_button = new TextCell { Text = "DEBUG", TextColor = Globals.TekstFarge };
			velg_varslings_steder = new TextCell { Text = "Velg varslingsområder", TextColor = Globals.TekstFarge };
			om_appen_cell = new ImageCell { Text = i18n.Tekst("ABOUT_APP"), TextColor= Globals.TekstFarge };
			kart_instillinger_cell = new TextCell { Text = i18n.Tekst("MAP_MODE_SETTINGS"), TextColor = Globals.TekstFarge };

			VerktoyCeller vkcelle = new VerktoyCeller();

			// Sets the shared section title colour before any section reads it at its TextColor
			// assignments below.
			Globals.TabellTekstTittelFarge = Color.FromRgb(58, 154, 218);


			NavigationPage.SetBackButtonTitle(this, i18n.Tekst("TOOLS"));

			BackgroundImageSource = Globals.BACKGROUND_IMG;
			BackgroundColor = Globals.BakgrunnsFarge;
			Title = i18n.Tekst("TOOLS");
			// The tab icon is set only on iOS, and other platforms keep the default.
			if (Device.RuntimePlatform == "iOS")
			{
				IconImageSource = ImageSource.FromFile("verktoy.png");
			}

			smsOnOff.On = Globals.sms_varsling;
			pushOnOff.On = Globals.push_varsling;

			mine_peng_cell.Text = i18n.Tekst("YOUR_POINTS") + ": " + Globals.DinePoeng;

			// TableRoot starts empty, and sections are appended further down in the order they
			// should appear.
			var table = new TableView { VerticalOptions = LayoutOptions.FillAndExpand };
			TableRoot root = new TableRoot();
			table.Root = root;

			table.BackgroundColor = Globals.BakgrunnsFarge;

			// Each switch handler reads the cell's current On value and copies it into the
			// matching Globals flag.
			flashBarOnNotification.OnChanged += FlashBarOnNotification_OnChanged;
			smsOnOff.OnChanged += SmsOnOff_Tapped;
			pushOnOff.OnChanged += PushOnOff_Tapped;
			sorterPushAvstand.OnChanged += SorterPushAvstand_OnChanged;
			skjermAlltidPaa.OnChanged += SkjermAlltidPaa_OnChanged;
			nattModus.OnChanged += NattModus_OnChanged;
			nattModusAuto.OnChanged += NattModusAuto_OnChanged;

			vkcelle.Tapped += Vkcelle_Tapped;
			kart_instillinger_cell.Tapped += Kart_Instillinger_Cell_Tapped;
		om_appen_cell.Tapped += Om_appen_cell_Tapped;
			velg_varslings_steder.Tapped += Velg_varslings_steder_Tapped;

			// Seeds every switch from its stored flag so the page opens showing the saved state.
			smsOnOff.On = Globals.sms_varsling;
			pushOnOff.On = Globals.push_varsling;
			skjermAlltidPaa.On = Globals.SkjermAlltidPaa;
			nattModus.On = Globals.NattModus;
			nattModusAuto.On = Globals.NattModus_Auto;
			flashBarOnNotification.On = Globals.FlashBarOnNotification;

			vvtypev.Tapped += Vvtypev_Tapped;

			// General settings shown in this order: keep screen on, flash bar, night mode,
			// automatic night mode, push, SMS, then the map-mode link.
			var notifications = new TableSection( i18n.Tekst("GENERAL_SETTINGS") )
			{
				skjermAlltidPaa,
				flashBarOnNotification,
				nattModus,
				nattModusAuto,
				pushOnOff,
				smsOnOff,
				kart_instillinger_cell,
			};
			notifications.TextColor = Globals.TabellTekstTittelFarge;
			var filtre = new TableSection( i18n.Tekst("GENERAL_SETTINGS") );
			filtre.TextColor = Globals.TekstFarge;


			// Area selection row followed by the notification category row, each pushing its own
			// page when tapped.
			var notifikasjonsvalg = new TableSection( i18n.Tekst("SELECT_NOTIFICATION_AREAS") )
			{
				velg_varslings_steder,
				vvtypev
			};
			notifikasjonsvalg.TextColor = Globals.TabellTekstTittelFarge;

			ImageCell buy_prem_cell = new ImageCell { Text = i18n.Tekst("PREMIUM_SUBSCRIPTION"), Detail = i18n.Tekst("CLICK_FOR_MORE_DETAILS_PREM"), TextColor = Globals.TekstFarge, DetailColor = Globals.TekstFarge };
			buy_prem_cell.Tapped += Buy_prem_btn_Tapped;

			ImageCell open_admin_cell = new ImageCell { Text = "Administrator", TextColor = Globals.TekstFarge };
			open_admin_cell.Tapped += Open_admin_btn_Tapped;

			var premium = new TableSection("Premium")
			{
				buy_prem_cell
			};
			premium.TextColor = Globals.TabellTekstTittelFarge;

			var admin = new TableSection("Moderator / Admin")
			{
				open_admin_cell
			};
			admin.TextColor = Globals.TabellTekstTittelFarge;
			var profil = new TableSection( i18n.Tekst("YOUR_PROFILE") );
			profil.TextColor = Globals.TabellTekstTittelFarge;

			mine_peng_cell.Tapped += async (a, b) => {
			};
			debug_button.Tapped += Debug_button_Tapped;

			var annet = new TableSection( i18n.Tekst("ABOUT") )
			{
				om_appen_cell
			};
			annet.TextColor = Globals.TabellTekstTittelFarge;

			// The points row goes into the profile section only for non-premium users while the
			// points system is enabled.
			if (!Globals.premium && Globals.enablePointSystem)
			{
				profil.Add(mine_peng_cell);
			}
			// The premium offer is added first, so it sits at the top of the table for users who
			// are not premium.
			if (!Globals.premium)
			{
				root.Add(premium);
			}
			// Any user level above zero adds the developer row to the profile section.
			if (Globals.userlevel > 0)
			{
				profil.Add(developerTab);
			}

			// The profile section is added when any of these three flags is set, even if neither
			// conditional row above went into it.
			if (Globals.enablePointSystem || Globals.SapheActivated || Globals.VisRegnr)
			{
				root.Add(profil);
			}

			root.Add(notifikasjonsvalg);
			root.Add(notifications);
	
			// Moderator/admin section appears after general settings only for user level above
			// zero.
			if (Globals.userlevel > 0)
			{
				root.Add(admin);
			}
			root.Add(annet);


			var stLayout = new StackLayout();

			stLayout.Children.Add(table);

			// The table is nested in a StackLayout inside a frame with corner radius 10 and
			// opacity 0.9, padded by 20 on the outer layout.
			var frame = new Frame { CornerRadius = 10, Opacity = 0.9, HasShadow = false, BackgroundColor = Globals.BakgrunnsFarge, VerticalOptions = LayoutOptions.FillAndExpand, Content = stLayout };


			var sl = new StackLayout { Padding = new Thickness(20, 20), VerticalOptions = LayoutOptions.FillAndExpand, Children = 
			{
				frame 

			}};

			Content = sl;
		}

        /// <summary>
        /// Stores the flash-bar preference locally; unlike SMS and push, it does not call the
        /// server save.
        /// </summary>
        void FlashBarOnNotification_OnChanged(object sender, ToggledEventArgs e)
        {
            Globals.FlashBarOnNotification  = e.Value;
        }

        private void Debug_button_Tapped(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// Opens the page where notification areas are picked.
		/// </summary>
		private async void Velg_varslings_steder_Tapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new LandVelgerUI());
		}


		private async void Open_admin_btn_Tapped(object sender, EventArgs e)
		{
			Uri uri = new Uri("https://app-portal.example/minside/app_login.php?lang=no" + "&telefon=" + Uri.EscapeDataString("" + Globals.TelNummer) + "&passord=" + Uri.EscapeDataString("" + Globals.Passord));
			Xamarin.Forms.Device.OpenUri(uri);
		}
		private async void Buy_prem_btn_Tapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new KjopPremiumUI());
		}
		private async void Om_appen_cell_Tapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new About());
		}
		private async void Vvtypev_Tapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new TypeKontrollListeUI());
		}

		/// <summary>
		/// Mirrors the push switch into Globals and then sends settings to the server, so the flag
		/// must be updated before LagreServerInstillinger runs.
		/// </summary>
		private void PushOnOff_Tapped(object sender, EventArgs e)
		{
			if (pushOnOff.On == true)
			{
				Globals.push_varsling = true;
			}
			else
			{
				Globals.push_varsling = false;
			}
			Instillinger.LagreServerInstillinger();

		}
		/// <summary>
		/// Stores whether entries should be sorted by distance.
		/// </summary>
		private void SorterPushAvstand_OnChanged(object sender, ToggledEventArgs e)
		{
			if (sorterPushAvstand.On == true)
			{
				Globals.SorterKontrollerAvstand = true;
			} else {
				Globals.SorterKontrollerAvstand = false;
			}
		}


		/// <summary>
		/// Applies keep-screen-on through Xamarin.Essentials DeviceDisplay right away and remembers
		/// the choice in Globals.
		/// </summary>
		private void SkjermAlltidPaa_OnChanged(object sender, ToggledEventArgs e)
		{
			if (skjermAlltidPaa.On == true)
			{
				DeviceDisplay.KeepScreenOn = true;
				Globals.SkjermAlltidPaa = true;
			} else {
				DeviceDisplay.KeepScreenOn = false;
				Globals.SkjermAlltidPaa = false;
			}
		}


		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		private void NattModus_OnChanged(object sender, ToggledEventArgs e)
		{
			if ( nattModus.On == true)
			{
				Globals.NattModus = true;
			} else {
				Globals.NattModus = false;
			}
		}
		
		/// <summary>
		/// Turning automatic night mode on needs GPS updates and premium. If either is missing, the
		/// switch is forced back off and Globals.NattModus_Auto is left untouched, so only the
		/// success path sets it true.
		/// </summary>
		private async void NattModusAuto_OnChanged(object sender, ToggledEventArgs e)
		{
			if (nattModusAuto.On == true)
			{
				// GPS is checked before premium, so a non-premium user with GPS off sees only the
				// GPS message.
				if (GPS_Systemet.ErGPSOppdateringPaa())
				{
					if (Globals.premium)
					{
						Globals.NattModus_Auto = true;
					}else {
						// Resets the switch before awaiting the dialog so it already shows off
						// while the alert is open.
						nattModusAuto.On = false;
						// DisplayAlert returns true when the first button (buy premium) is chosen,
						// and that choice opens the purchase page.
						bool answer = await DisplayAlert(i18n.Tekst("NO_PREMIUM"), i18n.Tekst("YOU_NEED_PREMIUM_TO_ACTIVATE_AUTO_NM"), i18n.Tekst("BUY_PREM_FULL"), "Ok");
						if (answer == true)
						{
							await Navigation.PushAsync(new KjopPremiumUI());
						}
					}
				}else {
					// Shows the GPS requirement and reverts the switch.
					UserDialogs.Instance.Alert(i18n.Tekst("GPS_MUST_BE_ENABLED_TO_USE_AUTO_NIGHTMODE"));
					nattModusAuto.On = false;
				}
			} else {
				Globals.NattModus_Auto = false;
			}
		}

		/// <summary>
		/// Same pattern as push: copy the switch into Globals, then save settings to the server.
		/// </summary>
		private void SmsOnOff_Tapped(object sender, EventArgs e)
		{
			if (smsOnOff.On == true)
			{
				Globals.sms_varsling = true;
			}else {
				Globals.sms_varsling = false;
			}
			Instillinger.LagreServerInstillinger();
		}

		private async void Kart_Instillinger_Cell_Tapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new KartModusInstillinger());
		}

		/// <summary>
		/// Opens the county notification list with argument 0, and logs any exception thrown while
		/// pushing instead of letting it escape the async void handler.
		/// </summary>
		private async void Vkcelle_Tapped(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new FylkeVarslingListeUI(0));
			} catch (Exception asda)
			{
				PKDebugger.ConsoleOutput("(EEE) Vi har feil ved å vise fylkevarsling: " + asda.Message);
			}
		}
	}

	/// <summary>
	/// Custom table row laid out as icon, text column, then a right-aligned tap image.
	/// </summary>
	public class VerktoyCeller : ViewCell
	{
		public VerktoyCeller()
		{
			// Fixed 30 by 30 icon stretched with Aspect.Fill and centred in the row.
			var iconImage = new Xamarin.Forms.Image { HeightRequest = 30, WidthRequest = 30, Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Source = Globals.SettBilde(Globals.RessursSti() + "ikoner.notify.png") };
			var kategoriLabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand, FontFamily = "HelveticaNeue-Medium", FontSize = 18, Text = i18n.Tekst("SELECT_NOTIFICATION_AREAS"), TextColor = Globals.TekstFarge };

			// Grid with one auto-sized row and column placed under the label in the text column.
			Grid g = new Grid { HorizontalOptions = LayoutOptions.StartAndExpand };
			g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			StackLayout rightSide = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { kategoriLabel, g } };
			var tapImage = new Xamarin.Forms.Image { Source = "tap.png", HorizontalOptions = LayoutOptions.End, HeightRequest = 12 };

			// Horizontal stack with 10 points of side padding and 5 points top and bottom, where
			// the text column expands to push the tap image to the end.
			StackLayout mainStack = new StackLayout { Spacing = 0,
				Padding = new Thickness(10, 5, 10, 5),
				Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { iconImage,  rightSide, tapImage } };
			View = mainStack;
		}
	}
}
