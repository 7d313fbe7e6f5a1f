/*
 * Shows one row of a control-type list. The row's item supplies the picture ("ImageSource"), the
 * picture width ("Bredde"), the bold name ("Name") and the image at the right end ("Bilde"). The
 * row runs horizontally: the picture, then an expanding text column, then the end image.
 */
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace Talsalia
{
    public class TypeKontrollListe_ViewCell : ViewCell
    {
        public TypeKontrollListe_ViewCell()
        {
            // The width of 40 only applies until the Bredde binding sets WidthRequest from the
            // item.
            Image TapImage = new Image
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            TapImage.SetBinding(Image.SourceProperty, "ImageSource");
            // Bredde must be a number convertible to double for WidthRequest. Other values leave
            // the size at its default.
            TapImage.SetBinding(VisualElement.WidthRequestProperty, "Bredde");


            Label KontrollTypeLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold
                
            };
            KontrollTypeLabel.SetBinding(Label.TextProperty, "Name");

            // The grid has one Auto row and one Auto column but no children, so it adds no visible
            // content under the label.
            Grid TapGrid = new Grid
            {

                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                                new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                                new ColumnDefinition { Width = GridLength.Auto },
                }
            };

            // The image starts with checkon.png from the resource folder, and the Bilde binding
            // set below replaces it with the item's own image.
            Image Tap = new Image
            {
                Source = Globals.SettBilde(Globals.RessursSti() + "checkon.png"),
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 20

            };

            Switch UI_Switch = new Switch { };
            UI_Switch.SetBinding(Switch.IsToggledProperty, "AvEllerPaa");
            // The binding lets each item choose its end image, for example a checked or unchecked
            // icon.
            Tap.SetBinding(Image.SourceProperty, "Bilde");

            StackLayout TapWrapLayout = new StackLayout()
            {
                                 
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { KontrollTypeLabel, TapGrid }
            };

            // The text column expands to fill the middle, which keeps the end image at the right
            // edge whatever the name's length.
            StackLayout stackLayout = new StackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Spacing=0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { TapImage,  TapWrapLayout, Tap}
            };
            View = stackLayout;
        }
        void TapImage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
    }

}
