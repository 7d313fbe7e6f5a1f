/*
 * Builds a row template for items bound by property name. The row has an image on the left, a
 * middle column and a small tap image on the right. The middle column holds the name, the message,
 * distance and time, and the comment count with last-seen text. Several labels start with a fixed
 * colour and then bind their TextColor to an item property, so the item's colour values take over
 * once a binding context is set. The colour fields are chosen from Globals.NattModus when the cell
 * is constructed.
 */
using Xamarin.Forms;

namespace Talsalia.UIControllers
{
    public class KontrollListe_ViewCell : ViewCell
    {
        /// <summary>
        /// These public colour fields are filled in the constructor. In the code shown, only
        /// avstandColor is read, as the starting colour for the distance and time labels.
        /// </summary>
        public Color descColor;
        public Color nameColor;
        public Color avstandColor;
        public Color timeColor;

        public KontrollListe_ViewCell()
        {
            // Both branches make all four colours white, except timeColor, which is gray when
            // night mode is off.
            if (Globals.NattModus==true)
            {
                descColor = Color.White;
                nameColor = Color.White;
                avstandColor = Color.White;
                timeColor = Color.White;
            }
            else
            {
                descColor = Color.White;
                nameColor = Color.White;
                avstandColor = Color.White;
                timeColor = Color.Gray;
            }

            var TapImage = new Image
            {
                HeightRequest = 65, WidthRequest = 50, Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
            };
                TapImage.SetBinding(Image.SourceProperty, "ImageSource");

            var FilterNameText = new Label { FontAttributes = FontAttributes.Bold, FontFamily = "HelveticaNeue-Medium", TextColor = Globals.TekstFarge };
                FilterNameText.SetBinding(Label.TextProperty, "Name");

            // The message sits alone in the horizontal stack infoholder, which forms the second
            // line of the middle column under the name.
            var FilterMeldingText = new Label { FontSize = 18, TextColor = Globals.TekstFarge };
              FilterMeldingText.TextColor = Globals.TekstFarge;
              FilterMeldingText.SetBinding(Label.TextProperty, "Melding");

            var AvstandText = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = avstandColor};
            // stringFormat "{0}" turns the bound value into text, so a non-string Avstand value
            // displays without a converter.
            AvstandText.SetBinding(Label.TextProperty, "Avstand", stringFormat: "{0}");
            AvstandText.SetBinding(Label.TextColorProperty, "AvstandFarge");


            var AntallKommentarer = new Label { FontSize = 12, FontAttributes = FontAttributes.Italic, TextColor = Color.Teal};
            AntallKommentarer.SetBinding(Label.TextProperty, "AntallKommentarer", stringFormat: "{0}");



            // White is only the starting value: the SistSettFarge binding sets the colour, and
            // Synlig decides whether the label shows at all.
            var SistSettText = new Label { FontSize = 12, FontAttributes = FontAttributes.Italic, TextColor = Color.White, HorizontalOptions=LayoutOptions.EndAndExpand };
            SistSettText.SetBinding(Label.TextProperty, "SistSett", stringFormat: "{0}");
            SistSettText.SetBinding(Label.TextColorProperty, "SistSettFarge");
            SistSettText.SetBinding(Label.IsVisibleProperty, "Synlig");


            var TidspunktText = new Label { FontSize = 14, TextColor = avstandColor, HorizontalOptions=LayoutOptions.EndAndExpand,FontAttributes = FontAttributes.Bold};
            TidspunktText.SetBinding(Label.TextProperty, "Tidspunkt", stringFormat: "{0}");

            var layoutBottom1 = new StackLayout();
            layoutBottom1.Children.Add(TidspunktText);
            TidspunktText.SetBinding(Label.TextColorProperty, "TidspunktFarge");

            Grid nestedGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto},
                    }
            };


            var nestedGrid2 = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto},
                    },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto},
                    }
            };

            // Children.Add(view, left, top) takes the column first. These calls place the comment
            // count and last-seen label side by side in columns 0 and 1 of row 0, and the distance
            // and time calls below do the same.
            nestedGrid2.Children.Add(AntallKommentarer, 0, 0);
            nestedGrid2.Children.Add(SistSettText, 1, 0);
            
            nestedGrid.Children.Add(AvstandText, 0, 0);
            nestedGrid.Children.Add(TidspunktText, 1, 0);


            var infoholder = new StackLayout { Orientation = StackOrientation.Horizontal };
            infoholder.Children.Add(FilterMeldingText);

            // Left padding of 10 separates the text column from the image. FillAndExpand makes the
            // column take the width left over by the two images, which pushes the tap image to the
            // right edge.
            var list = new StackLayout{ Spacing = 0, Padding = new Thickness(10, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand };
                    list.Children.Add(FilterNameText);
                    list.Children.Add(infoholder);
                    list.Children.Add(nestedGrid);
                    list.Children.Add(nestedGrid2);


            var bildeTapp = new Image { Source = Globals.SettBilde(Globals.RessursSti()+"tap.png"), HorizontalOptions = LayoutOptions.End, HeightRequest = 12 };


            // Opacity 0.9 on the outer stack applies to the whole row, images and text included,
            // so the page background shows through slightly.
            var layout = new StackLayout { BackgroundColor=Globals.BakgrunnsFarge, Opacity=0.9, Spacing = 0, Padding = new Thickness(5, 5, 10, 5), Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            layout.Children.Add(TapImage);
            layout.Children.Add(list);
            layout.Children.Add(bildeTapp);


            View = layout;
        }
    }
}
