/*
 * Shows one row of a list: a picture and a bold name taken from the row's item, then a fixed tap
 * icon at the right edge. The two bindings read the properties "ImageSource" and "Name", which
 * FylkeVarslingerEnum provides when FylkeVarslingListeUI uses this cell as its item template.
 */
using Xamarin.Forms;

namespace Talsalia
{
    public class FylkeVarslingCelle : ViewCell
    {

      public FylkeVarslingCelle()
      {

            this.Tapped += (sender, e) =>
            {
            };

            Image TapImage = new Image
            {
                HeightRequest = 40,
                WidthRequest = 30,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

          // The path is resolved against the cell's BindingContext, which is the list item. A
          // missing property leaves the image empty and raises no error.
          TapImage.SetBinding(Image.SourceProperty, "ImageSource");

          Label TapLabel = new Label
          {
              VerticalOptions = LayoutOptions.CenterAndExpand,
              TextColor = Globals.TekstFarge,
              FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
              FontAttributes = FontAttributes.Bold
          };
          TapLabel.SetBinding(Label.TextProperty, "Name");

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

          // A plain string source is a file name that each platform resolves from its own bundled
          // resources.
          Image Tap = new Image
          {
              Source = "tap.png",
              HorizontalOptions = LayoutOptions.End,
              HeightRequest = 20
          };

          StackLayout TapWrapLayout = new StackLayout()
          {

              Spacing = 0,
              HorizontalOptions = LayoutOptions.FillAndExpand,
              Children = { TapLabel, TapGrid }
          };

          // The row runs horizontally: the item picture, then the text column, which expands to
          // fill the middle, then the tap icon pushed to the end.
          StackLayout stackLayout = new StackLayout
          {
              Padding = new Thickness(10, 5, 10, 5),
              Spacing = 0,
              Orientation = StackOrientation.Horizontal,
              HorizontalOptions = LayoutOptions.FillAndExpand,
              Children = { TapImage, TapWrapLayout, Tap }
          };
           View = stackLayout;
        }
    }
}
