/*
 * Shows the notification areas for a country, taken from the static collection in
 * FylkeVarslingerData. The constructor first binds the list to that collection and then calls
 * VarslingStederBehandler.HentFylkesData(country). Items that AddItem adds afterwards therefore
 * reach the view through the collection's change notifications. Selecting an item with a nonzero
 * FylkeID opens KommuneVarslingListeUI for that id and name. The collection is static, so every
 * page instance shows the same items, and ClearAllU empties it for all of them.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Talsalia
{
    public class FylkeVarslingListeUI : ContentPage
    {

        /// <summary>
        /// The field is public, so other code can reach the list. HasUnevenRows lets each cell take
        /// the height of its own content.
        /// </summary>
        public Xamarin.Forms.ListView FylkeVarslingLista = new ListView { IsPullToRefreshEnabled = false, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, HasUnevenRows = true };

        public FylkeVarslingListeUI(int country)
        {
            Title = i18n.Tekst("NOTIFICATION_AREAS");
            NavigationPage.SetBackButtonTitle(this, i18n.Tekst("COUNTIES"));

            BackgroundColor = Globals.BakgrunnsFarge;

            BackgroundImageSource = Globals.BACKGROUND_IMG;

            FylkeVarslingLista.BackgroundColor = Globals.BakgrunnsFarge;

            FylkeVarslingLista.ItemTemplate = new DataTemplate(typeof(FylkeVarslingCelle));
            // The view holds this same shared instance, so later Add and Clear calls update it in
            // place without reassigning the source.
            FylkeVarslingLista.ItemsSource = FylkeVarslingerData.theList;


            FylkeVarslingLista.ItemSelected += async (sender, e) =>
            {
                // Setting SelectedItem to null below raises ItemSelected again with a null item.
                // This return ends that second call.
                if (e.SelectedItem == null) return;

                // The cast holds because the source collection only holds FylkeVarslingerEnum
                // items.
                var tapp = (FylkeVarslingerEnum)e.SelectedItem;
                // An item with FylkeID 0 only has its selection cleared and opens nothing.
                if (tapp.FylkeID != 0)
                {
                    //NAV TIL KOMMUNER

                    ((ListView)sender).SelectedItem = null;

                    var FV2Liste = new KommuneVarslingListeUI(tapp.FylkeID, tapp.Name);
                    await Navigation.PushAsync(FV2Liste);
                }
                else
                {
                    ((ListView)sender).SelectedItem = null;
                }
            };



            StackLayout FyWraperLag = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            FyWraperLag.Children.Add(FylkeVarslingLista);

            Frame newsFrame = new Frame
            {
                CornerRadius = 10,
                BackgroundColor = Globals.BakgrunnsFarge,
                HasShadow = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = FyWraperLag
            };

            StackLayout FylkerVarslingWraperLag = new StackLayout { Children = { newsFrame }, Padding = new Thickness(20, 20), Opacity = Globals.BackroundOpacity };

            this.Content = FylkerVarslingWraperLag;

            VarslingStederBehandler.HentFylkesData(country);
        }
    }

    /// <summary>
    /// The three property names match the binding paths used in FylkeVarslingCelle.
    /// </summary>
    public class FylkeVarslingerEnum
    {

        public ImageSource ImageSource { get; set; }
        public string Name { get; set; }
        public int FylkeID { get; set; }
    }

    public static class FylkeVarslingerData
    {
        public static ObservableCollection<FylkeVarslingerEnum> theList = new ObservableCollection<FylkeVarslingerEnum>();

        public static void AddItem(string img, string Name, int kontroller_id)
        {
            FylkeVarslingerEnum item = new FylkeVarslingerEnum();

            item.Name = Name;
            PKDebugger.ConsoleOutput("(***) Fylke bilde er: " + img);
            // The string is converted implicitly: an absolute non-file URI becomes a remote image
            // source, and any other string is treated as a file name.
            item.ImageSource = img;
            item.FylkeID = kontroller_id;

            theList.Add(item);
        }

       
        public static void ClearAllU()
        {
            theList.Clear();
        }
        
        public static int GetKontrollID(int index)
        {
            return 0;
        }
    }




}
