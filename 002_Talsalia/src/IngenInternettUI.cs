/*
 * Shows a page telling the user there is no network connection, with an image, a description and a
 * try-again button. The button pops the top modal page, so this page is meant to sit on the modal
 * stack. The hardware back button is swallowed, which makes that button the only way out. Building
 * the page also hides the loading indicator, so it does not stay visible behind this page.
 */
using System;
using Xamarin.Forms;


namespace Talsalia
{
    
    public class IngenInternettUI : ContentPage
    {
        /// <summary>
        /// Closing the modal returns to the page underneath; the pop is not awaited, so the handler
        /// returns before the animation finishes.
        /// </summary>
        private async void ProvIgjenKnappen_Clicked(Object sender, EventArgs e)
        {

            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the platform does not leave the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            PKDebugger.ConsoleOutput("Vi har backfire button");
            return true;
        }

        public IngenInternettUI(Int32 error_kode)
        {
            Title = "Talsalia.no";

            BackgroundImageSource = Globals.BACKGROUND_IMG;


            LasteIndikator.SkjulIndikator();






            // The path is the resource folder plus the file name, turned into an image source by
            // Globals.SettBilde.
            var imgFile = Globals.SettBilde(Globals.RessursSti() + "no_con.png");

            var ProvIgjenKnappen = new Button
            {
                Text = i18n.Tekst("TRY_AGAIN"),
                BackgroundColor = Globals.ButtonBackgroundColor,
                TextColor = Globals.ButtonTextColor,

                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor,
            };

            ProvIgjenKnappen.Clicked += ProvIgjenKnappen_Clicked;

            var InfoLabel = new Label
            {
                Text = i18n.Tekst("NO_CONNECTION_DESC"),
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = Globals.TekstFarge,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,

            };


            StackLayout no_internett_smallBox = new StackLayout
            {
                Padding = new Thickness(10,10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                   new Image
                   {
                       Source= imgFile,
                       
                   },
                   new Frame{ BorderColor=Globals.BorderFrameFarge,Opacity=0.9,CornerRadius=10,HasShadow=false,
                       BackgroundColor =Globals.BakgrunnsFarge,
                            
                   Content=new StackLayout
                          {  Children={
                               InfoLabel,
    
    
                            },
                                    
                          },
                   }
                    
                    
              },
            };

            // Only the image and the message box scroll, so the button stays outside the scroll
            // view at the bottom of the page.
            ScrollView content_scroll = new ScrollView();
            content_scroll.Content = no_internett_smallBox;



            // EndAndExpand on the button's stack makes it take the leftover height and pushes the
            // button to the bottom.
            StackLayout noInternettLayout = new StackLayout
            {
                Padding = new Thickness(20, 30),//generell

                Children = {
                    content_scroll,

                     new StackLayout
                     {
                         VerticalOptions=LayoutOptions.EndAndExpand,
                         Children=
                         {
                            ProvIgjenKnappen,
                         }
                     },


               }
            };



            Content = noInternettLayout;
        }
    }
}
