/*
 * Builds a list row template that binds to Name, Melding, Avstand and Tidspunkt on each item's
 * binding context. The row stacks the name, the message and a one-row grid holding distance and
 * time, all inside padded outer stacks. Its colour fields are picked in the constructor from
 * Globals.NattModus: all white at night, and black or gray shades by day.
 */
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;

namespace Talsalia
{
    public class KommentarListe_ViewCell : ViewCell
    {
        /// <summary>
        /// These colours are fixed when the cell is built, so cells created before a night-mode
        /// switch keep the old values.
        /// </summary>
        public Color descColor;
        public Color nameColor;
        public Color avstandColor;
        public Color timeColor;

        public KommentarListe_ViewCell()
        {
            if (Talsalia.Globals.NattModus)
            {
                descColor = Color.White;
                nameColor = Color.White;
                avstandColor = Color.White;
                timeColor = Color.White;
            }
            else
            {
                descColor = Color.FromHex("#666");
                nameColor = Color.Black;
                avstandColor = Color.Gray;
                timeColor = Color.Gray;
            }
            
            // The name and message labels read Globals.TekstFarge once, at construction.
            var nameLabel = new Label
            {
                FontFamily = "HelveticaNeue-Medium",
                FontSize = 14,
                TextColor = Talsalia.Globals.TekstFarge
            };

            nameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Name");

            var descriptionLabel = new Label
            {
                FontSize = 14,
                TextColor = Talsalia.Globals.TekstFarge
            };

            descriptionLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Melding");
            
            var avstandLabel = new Label
            {
                FontSize = 10,
                FontAttributes = FontAttributes.Italic,
                TextColor = avstandColor
            };
            // The format "{0}" shows the bound value with its default string form.
            avstandLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("Avstand", stringFormat: "{0}"));

            var tidspunktLabel = new Label
            {
                FontSize = 10,
                TextColor = Color.Green,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            tidspunktLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("Tidspunkt", stringFormat: "{0}"));

            // The grid has a single row; the distance goes in column 0 and the time in column 1.
            var gridDistTid = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions = 
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            gridDistTid.Children.Add(avstandLabel, 0, 0);
            gridDistTid.Children.Add(tidspunktLabel, 1, 0);
            
            // The message label is wrapped in a horizontal stack of its own before it joins the
            // vertical layout.
            var forStackL = new StackLayout();
            forStackL.Orientation = StackOrientation.Horizontal;
            forStackL.Children.Add(descriptionLabel);
            var forStack = forStackL;




            // |--------------------|
            var stackLayoutStatic = new StackLayout()
            {
                Padding = new Thickness(10,0,0,0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    nameLabel,
                    forStack,
                    gridDistTid                   
                }
            };
            
            // |--------------------|
            var stackLayout2 = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    stackLayoutStatic
                }
            };

            // The outer stack, with its padding, becomes the cell's visible content.
            View = stackLayout2;
        }
    }
}
