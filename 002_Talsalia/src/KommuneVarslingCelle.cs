/*
 * Builds the row template for the municipality notification list. Each cell binds to its item's
 * ImageSource, Bredde, Name and Bilde properties, so the values it shows come from the binding
 * context the ListView assigns to each row. The row is a horizontal stack with a left icon, a
 * middle text column and a right-aligned marker image, padded 10 left and right and 5 top and
 * bottom.
 */
using System.ComponentModel;
using Xamarin.Forms;


namespace Talsalia
{
    public class KommuneVarslingCelle : ViewCell
    {
        public KommuneVarslingCelle()
        {
            // The width request of 30 is only a starting value, because the Bredde binding below
            // replaces it with the item's value.
            var TapImage = new Image
            {
                HeightRequest = 40, WidthRequest = 30, Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
            };
                TapImage.SetBinding(Image.SourceProperty, "ImageSource");
                TapImage.SetBinding(VisualElement.WidthRequestProperty, "Bredde");

            Label NameText = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, TextColor = Globals.TekstFarge
            };
                NameText.SetBinding(Label.TextProperty, "Name");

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
            // tap.png is set first, and then the Bilde binding takes over the Source once a
            // binding context is present, so the item decides which marker appears, such as the
            // check image chosen when the item is built.
            Image bildeTapp = new Image { Source = Globals.SettBilde(Globals.RessursSti() + "tap.png"), HorizontalOptions = LayoutOptions.End, HeightRequest = 20 };
                bildeTapp.SetBinding(Image.SourceProperty, "Bilde");

            var listeLayout = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    NameText,
                    nestedGrid
                    }
            };

            var viewLayout = new StackLayout { Spacing = 0, Padding = new Thickness(10, 5, 10, 5), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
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
