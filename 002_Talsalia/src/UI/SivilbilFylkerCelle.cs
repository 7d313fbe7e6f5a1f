/*
 * A list cell that shows an image bound to ImageSource, a bold name bound to RegNR, and a tap.png
 * marker on the right; the row's data reaches it only through these bindings on the cell's
 * BindingContext.
 */
using Xamarin.Forms;

namespace Talsalia.UI
{
	public class SivilbilFylkerCelle : ViewCell
	{
		public Label nameLabel;
		/// <summary>
		/// The Tapped handler returns at once, so the cell reacts to no tap itself.
		/// </summary>
		public SivilbilFylkerCelle()
		{
			Tapped += (sender, e) =>
			{
				return;
			};

			var cb = new Image
			{
				HeightRequest = 40,
				WidthRequest = 30,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			cb.SetBinding(Image.SourceProperty, "ImageSource");

			nameLabel = new Label
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Globals.TekstFarge,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold
			};
			nameLabel.SetBinding(Label.TextProperty, "RegNR");

			var regionView = new Grid
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				RowDefinitions = {
					new RowDefinition {Height = GridLength.Auto},
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Auto },
				}
			};
			var innhold = new StackLayout
			{
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { nameLabel, regionView }
			};
			var img_denomination = new Image
			{
				Source = Globals.SettBilde(Globals.RessursSti() + "tap.png"),
				HorizontalOptions = LayoutOptions.End,
				HeightRequest = 20,
			};
			var gridLayout = new StackLayout
			{
				Padding = new Thickness(10, 5, 10, 5),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { cb, innhold, img_denomination, }
			};

			View = gridLayout;
		}

		/// <summary>
		/// Reapplies Globals.TekstFarge each time the cell appears, so a colour changed after
		/// construction still reaches the label.
		/// </summary>
		protected override void OnAppearing()
		{
			nameLabel.TextColor = Globals.TekstFarge;
			base.OnAppearing();
		}
	}

}
