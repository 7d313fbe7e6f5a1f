/*
 * Builds a page where the user picks Norway, Sweden or their own map areas, each shown as a 110 by
 * 110 icon with a translated caption. Everything is created in the constructor: texts come from
 * LangRes.i18n, and colours, opacity and the background image come from Globals. Tapping an icon
 * pushes the next page onto the navigation stack. The Norway icon passes 0 to FylkeVarslingListeUI
 * and the Sweden icon passes 1, while the own-areas icon opens the map list instead. The finished
 * layout sits in a ScrollView so the stacked icons stay reachable on short screens.
 */
using System;
using Xamarin.Forms;

namespace Talsalia.UI
{
    public class LandVelgerUI : ContentPage
    {
        public LandVelgerUI()
        {
            // Sets the text of the back button on pages pushed on top of this one, so returning
            // here shows the translated BACK text instead of this page's title.
            NavigationPage.SetBackButtonTitle(this, LangRes.i18n.Tekst("BACK"));
            Title = LangRes.i18n.Tekst("CHOOSE_COUNTRY");


            Label landChoseLabel = new Label
            {
                TextColor = Globals.TekstFarge,
                Text = LangRes.i18n.Tekst("CHOOSE_COUNTRY_OR_AREA"),
                HorizontalOptions = LayoutOptions.Center
            };

            Label landTekstNO = new Label
            {
                TextColor = Globals.TekstFarge,
                Text = LangRes.i18n.Tekst("NORWAY"),
                HorizontalOptions = LayoutOptions.Center
            };
            Label landTekstSE = new Label
            {
                TextColor = Globals.TekstFarge,
                Text = LangRes.i18n.Tekst("SWEDEN"),
                HorizontalOptions = LayoutOptions.Center
            };
            Label landTekstOwnNotif = new Label
            {
                TextColor = Globals.TekstFarge,
                Text = LangRes.i18n.Tekst("OWN_AREAS"),
                HorizontalOptions = LayoutOptions.Center
            };


            // Each image gets an explicit 110 by 110 request so all three icons show at the same
            // size whatever the pixel size of their files.
            Image landnorge_image = new Image
            {
                Source = "nor_icon.png",   
                HeightRequest = 110,
                WidthRequest = 110,            
            };

            Image landsverige_image = new Image 
            {
                Source = "swe_icon.png",   
                HeightRequest = 110,
                WidthRequest = 110,  
            };

            Image eget_kart_image = new Image
            {
                Source = "custom_map_icon.png",
                HeightRequest = 110,
                WidthRequest = 110,
            };

            // Images raise no click event of their own, so taps are caught with a
            // TapGestureRecognizer. Each handler awaits PushAsync, which needs this page to be
            // hosted inside a NavigationPage.
            TapGestureRecognizer landnorge_tap = new TapGestureRecognizer();
            landnorge_tap.Tapped += async (sender, e) =>
            {         
                // The integer selects the country for the list page: this handler passes 0 for
                // Norway and the Sweden handler below passes 1, so these values must match what
                // FylkeVarslingListeUI expects.
                await Navigation.PushAsync(new FylkeVarslingListeUI(0));

            };
            landnorge_image.GestureRecognizers.Add(landnorge_tap);


            TapGestureRecognizer landsverige_tap = new TapGestureRecognizer();
            landsverige_tap.Tapped += async (sender, e) =>
            {
                await Navigation.PushAsync(new FylkeVarslingListeUI(1));

            };
            landsverige_image.GestureRecognizers.Add(landsverige_tap);

            TapGestureRecognizer landendinn_tap = new TapGestureRecognizer();
            landendinn_tap.Tapped += async (sender, e) =>
            {             
                // The own-areas icon skips the country list and goes straight to the user's map
                // list in the KartEditor namespace.
                await Navigation.PushAsync(new KartEditor.MineKart_ListeUI());

            };
            eget_kart_image.GestureRecognizers.Add(landendinn_tap);


            BackgroundImageSource = Globals.BACKGROUND_IMG;

            
        StackLayout landTekstRow = new StackLayout
            {
                Children =
                {
                    landChoseLabel,
                }
            };

            Frame topframe = new Frame
            {
                BackgroundColor = Globals.BakgrunnsFarge,
                CornerRadius = 10,
                HasShadow = false,
                Content = landTekstRow,
            };

        Grid land_button_grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                ColumnSpacing = 30,

            };

            StackLayout row1_col = new StackLayout
            {
                Children =
                {
                    landnorge_image,
                    landTekstNO
                }
            };
            StackLayout row2_col = new StackLayout
            {
                Children =
                {
                    landsverige_image,
                    landTekstSE
                }
            };
            StackLayout row3_col = new StackLayout
            {
                Children =
                {
                    eget_kart_image,
                    landTekstOwnNotif
                }
            };
            land_button_grid.Children.Add(row1_col, 0, 0);
            land_button_grid.Children.Add(row2_col, 1, 0);
            land_button_grid.Children.Add(row3_col, 2, 0);


      

            // Each caption sits above its icon, and the black 100 by 2 BoxViews act as dividers
            // between the three choices.
            StackLayout button_stack = new StackLayout
            {
                Children =
                {
                    landTekstNO,
                    landnorge_image,
                    new BoxView { Color = Color.Black, WidthRequest = 100, HeightRequest = 2 },
                    landTekstSE,
                    landsverige_image,
                    new BoxView { Color = Color.Black, WidthRequest = 100, HeightRequest = 2 },
                    landTekstOwnNotif,
                    eget_kart_image
                }
            };

            Frame frame2 = new Frame
            {
                BackgroundColor = Globals.BakgrunnsFarge,
                CornerRadius = 10,
                HasShadow = false,
                Content = button_stack
            };

            StackLayout content = new StackLayout
            {
                Children =
                {
                    frame2,
                },
                Spacing = 5
            };

            // The opacity is set on the whole stack, so both frames and every icon and caption
            // inside them are drawn with it over the background image.
            StackLayout mainStack = new StackLayout
            {
                Children = {
                topframe,
                content
            },
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(20, 20),
            Opacity = Globals.BackroundOpacity
            };

           

            ScrollView scrollView = new ScrollView
            {
                Content = mainStack
            };

            Content = scrollView;
        }
    }
}
