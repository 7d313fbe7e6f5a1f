/*
 * Builds the tabbed main screen with three child pages: KontrollerUI, DriveModeUI and
 * SivilbilerFylkeListeUI. It adds two toolbar icons that push LandVelgerUI and VerktoyUI. It
 * recolors the app's root navigation bar and picks the tab bar color from Globals.NattModus
 * whenever the page appears.
 */
using System;

using Xamarin.Forms;

namespace Talsalia.UI
{
	public class TabControllerUI : TabbedPage
	{
		public TabControllerUI ()
		{
			NavigationPage.SetBackButtonTitle (this, i18n.Tekst ("BACK"));
			this.ToolbarItems.Add (new ToolbarItem ("", ((FileImageSource)Globals.SettBilde(Globals.RessursSti()+"bell.png")), async () => {
				await Navigation.PushAsync (new LandVelgerUI ());
			}, ToolbarItemOrder.Primary));
			this.ToolbarItems.Add (new ToolbarItem ("", ((FileImageSource)Globals.SettBilde(Globals.RessursSti()+"settings2.png")), async () => {
				await Navigation.PushAsync (new VerktoyUI ());
			}, ToolbarItemOrder.Primary));


			//For å endre fargene på nav-barene:
			NavigationPage b = (Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.NavigationPage);
			// The colors are set on Application.Current.MainPage, taken as a NavigationPage, so
			// they change the bar for the whole stack, not just this page.
			b.BarBackgroundColor = Globals.NavigasjonBarBakgrunnsfarge;
			b.BarTextColor = Globals.NavigasjonBarTekstFarge;
			this.Title = i18n.Tekst ("APP_TITLE_CAPITAL_LETTERS");
			// Hiding the back button, together with OnBackButtonPressed returning true, keeps the
			// user on the tabs.
			NavigationPage.SetHasBackButton (this, false);
			var left = new KontrollerUI ();

			this.Children.Add (left);
			this.Children.Add (new DriveModeUI ());

			this.Children.Add (new SivilbilerFylkeListeUI ());

		}
		/// <summary>
		/// Uses grey RGB 82,82,82 when NattModus is on and transparent otherwise, checked on each
		/// appearance so a changed flag shows on return.
		/// </summary>
		protected override async void OnAppearing(){
			//Pick see color of the navigation bar
			if(Globals.NattModus)
				this.BarBackgroundColor = Xamarin.Forms.Color.FromRgb (82, 82, 82);
			else
				this.BarBackgroundColor = Xamarin.Forms.Color.Transparent;
			base.OnAppearing ();
		}
		protected override bool OnBackButtonPressed (){
			return true;
		}
	}
}
