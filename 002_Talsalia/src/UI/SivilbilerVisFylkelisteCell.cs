/*
 * A list cell with a 65-unit bound image and three text lines: RegNR in bold, Beskrivelse in grey,
 * and Modell beside HK in small grey text. All text and the image come from bindings, so the
 * BindingContext must expose those property names, and a missing name leaves its view empty.
 */
using Xamarin.Forms;

namespace Talsalia.UI
{
	public class SivilbilerVisFylkeListeCell : ViewCell
	{
		public SivilbilerVisFylkeListeCell()
		{
			// The Tapped handler returns at once, so the cell reacts to no tap itself.
			Tapped += (sender, e) =>
			{
				return;
			};

			var cb = new Image
			{
				HeightRequest = 65,
				WidthRequest = 65,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			cb.SetBinding(Image.SourceProperty, "ImageSource");

			var nameLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontFamily = "HelveticaNeue-Medium",
				FontSize = 18,
				TextColor = Globals.TekstFarge
			};
			nameLabel.SetBinding(Label.TextProperty, "RegNR");
			var beskrivelse = new Label
			{
				FontSize = 14,
				TextColor = Color.FromHex("#666666")
			};
			beskrivelse.SetBinding(Label.TextProperty, "Beskrivelse");
			var Modelname = new Label
			{
				FontSize = 10,
				TextColor = Color.Gray
			};
			// The "{0}" format shows the bound value as its plain string form.
			Modelname.SetBinding(Label.TextProperty, new Binding("Modell", stringFormat: "{0}"));
			var Hkname = new Label
			{
				FontSize = 10,
				TextColor = Color.Gray,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			Hkname.SetBinding(Label.TextProperty, new Binding("HK", stringFormat: "{0}"));

			var thirdLineView = new Grid
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				RowDefinitions = {
					new RowDefinition {Height = GridLength.Auto},
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Auto },
				}
			};
			// Modell goes in column 0 and HK in column 1. The grid declares only one column, so it
			// adds the second one itself.
			thirdLineView.Children.Add(Modelname, 0, 0);
			thirdLineView.Children.Add(Hkname, 1, 0);

			var regionView = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = {
					beskrivelse
				}
			};

			var innhold = new StackLayout
			{
				Padding = new Thickness(10, 0, 0, 0),
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { nameLabel, regionView, thirdLineView }
			};

			var img_denomination = new Image
			{
				Source = Globals.SettBilde(Globals.RessursSti() + "tap.png"),
				HorizontalOptions = LayoutOptions.End,
				HeightRequest = 12,
			};

			var gridLayout = new StackLayout
			{
				Padding = new Thickness(10, 5, 10, 5),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { cb, innhold, }
			};

			View = gridLayout;
		}
	}
}
