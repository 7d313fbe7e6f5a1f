/*
 * Shows a scrollable information page: a title and a subtitle, then five rule texts, all looked up
 * with i18n.Tekst by key. These sit inside a semi-transparent frame over the background image. The
 * button at the bottom confirms the rules: its handler sets Globals.AcceptedCheckpointRulez, then
 * awaits a coordinate update from GPS_Systemet. Only after that update finishes does it push
 * TipsKontrollUI_KontrollSkjema, so the form opens once the coordinates have been refreshed.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace Talsalia.UI
{
	public class TipsKontrollUI_InfoPage : ContentPage
	{
		public TipsKontrollUI_InfoPage ()
		{
			this.Title = i18n.Tekst ("TIP_US");
			this.IconImageSource = ImageSource.FromFile ("pen.png");
			var Tips_tittel = new Label {
				Text = i18n.Tekst("TIP_US"),
				TextColor = Globals.TekstFarge_2,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				FontAttributes = FontAttributes.Bold
			};

			var Train_tittel = new Label {
				TextColor = Globals.TekstFarge_2,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = i18n.Tekst ("RULES_FOR_REGISTERING_CHECKPOINT"),
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label))
			};
			var punkt_1 = new Label {
				TextColor = Globals.TekstFarge_2,
				Text = i18n.Tekst ("CHECKPOINT_RULE_1"),
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label))
			};
			var punkt_2 = new Label {
				TextColor = Globals.TekstFarge_2,
				Text = i18n.Tekst ("CHECKPOINT_RULE_2"),
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label))
			};
			var punkt_3 = new Label {
				TextColor = Globals.TekstFarge_2,
				Text = i18n.Tekst ("CHECKPOINT_RULE_3"),
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label))
			};
			// Rules 4 and 5 are bold, while rules 1 to 3 are plain; all five use the small named
			// font size.
			var punkt_4 = new Label {
				TextColor = Globals.TekstFarge_2,
				FontAttributes = FontAttributes.Bold,
				Text = i18n.Tekst ("CHECKPOINT_RULE_4"),
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label))
			};
			var punkt_5 = new Label {
				TextColor = Globals.TekstFarge_2,
				FontAttributes = FontAttributes.Bold,
				Text = i18n.Tekst ("CHECKPOINT_RULE_5"),
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label))
			};
			// Opacity on this stack fades the labels along with the background color; the Frame
			// around it sets the same opacity.
			var toptip_label = new StackLayout {
				BackgroundColor = Globals.BakgrunnsFarge,
				Opacity = Globals.BackroundOpacity,
				Padding=new Thickness(10,10),
				Children={
					Tips_tittel,
					Train_tittel,
					punkt_1,
					punkt_2,
					punkt_3,
					punkt_4,
					punkt_5,
				}
			};
			var FRM_container = new Frame { CornerRadius = 10, Opacity = Globals.BackroundOpacity, HasShadow = false, BackgroundColor = Globals.BakgrunnsFarge, Content=toptip_label};
			var ctnt_panel = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions=LayoutOptions.FillAndExpand,
				Padding=new Thickness(10,10),
				Children={FRM_container}
			};

			var NesteSide = new Button {
				Text = i18n.Tekst("YES_I_UNDERSTAND"),
				TextColor = Globals.ButtonTextColor,
				BorderRadius = Globals.ButtonBorderRadius,
				BorderWidth = Globals.ButtonBorderWidth,
				BorderColor = Globals.ButtonBorderColor,
				BackgroundColor = Globals.ButtonBackgroundColor
			};

			
			// EndAndExpand puts the confirm button at the bottom of the outer stack, below the
			// rules panel.
			var btnPanel = new StackLayout {
				VerticalOptions = LayoutOptions.EndAndExpand,
				Children={ 
					NesteSide
				}
			};
			var big_contenter = new StackLayout {
				Padding=new Thickness(20,20),
				Children={ctnt_panel,btnPanel}
			};
			// The ScrollView lets the rule text and the button be reached when the content is
			// taller than the screen.
			var ct = new ScrollView ();
			ct.Content = big_contenter;
			this.Content = ct;
			this.BackgroundImageSource = Globals.BACKGROUND_IMG;
			NesteSide.Clicked += NesteSide_Clicked;
		}
		/// <summary>
		/// The flag is set before the GPS update is awaited, so it stays true even if the update
		/// never completes and the form is not pushed.
		/// </summary>
		private async void NesteSide_Clicked(object sender, EventArgs e){
			Globals.AcceptedCheckpointRulez = true;
			await GPS_Systemet.oppdaterKordinatermLoading();
			await Navigation.PushAsync(new TipsKontrollUI_KontrollSkjema() );

		}
	}
}
