/*
 * Builds a list row template that binds an item's ImageSource, Bredde, Name and Bilde properties.
 * The layout matches the municipality notification cell, except that the left icon starts 40 wide
 * instead of 30. The cell keeps no state of its own, and every value shown comes from the row's
 * binding context.
 */
using System.ComponentModel;
using Xamarin.Forms;


namespace Talsalia
{
    public class MineKart_ListeViewCell : ViewCell
    {

        public MineKart_ListeViewCell()
        {
            // The 40×40 request is a starting size: the Bredde binding replaces the width with the
            // item's value, while the height stays 40.
            var TapImage = new Image
            {
                HeightRequest = 40, WidthRequest = 40, Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
            };
                TapImage.SetBinding(Image.SourceProperty, "ImageSource");
                TapImage.SetBinding(VisualElement.WidthRequestProperty, "Bredde");

            var NameText = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, TextColor = Globals.TekstFarge
            };
                NameText.SetBinding(Label.TextProperty, "Name");

            // This grid has one auto-sized row and column and sits under the name label in the
            // middle column, which fills the space between the two images.
            Grid nestedGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    }
            };

            // The Bilde binding on the next line replaces this tap.png source once a binding
            // context is set, so the item chooses the right-hand image.
            var bildeTapp = new Image { Source = Globals.SettBilde(Globals.RessursSti()+"tap.png"), HorizontalOptions = LayoutOptions.End, HeightRequest = 20 };
            bildeTapp.SetBinding(Image.SourceProperty, "Bilde");

            var listeLayout = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children= {
                    NameText,
                    nestedGrid
                    }
            };

            var viewLayout = new StackLayout { Spacing = 0, Padding = new Thickness(10, 5, 10, 5), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, };
                viewLayout.Children.Add(TapImage);
                viewLayout.Children.Add(listeLayout);
                viewLayout.Children.Add(bildeTapp);

            View = viewLayout;
        }

        private void TapImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
