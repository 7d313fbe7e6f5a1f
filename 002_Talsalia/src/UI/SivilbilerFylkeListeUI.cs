/*
 * Shows a page whose list holds one plate-search row and one row per region, and opens a further
 * page for the row the user taps. The rows live in a static ObservableCollection in
 * SivilFylkeData. The constructor binds the list to that collection first, then clears and refills
 * it, and the binding picks up the new rows through collection change notices. A tapped row with
 * FylkeID 0 opens SokHovedUI, and any other row opens SivilbilerVisFylkeListeUI with that row's id
 * and name.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Talsalia.UI
{
    public class SivilbilerFylkeListeUI : ContentPage
    {
        /// <summary>
        /// This runs after the constructor, so mainFrame here is the Frame built in the constructor
        /// and shown on screen, not the one from the field initializer. The colours are set again
        /// each time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            mainFrame.BackgroundColor = Globals.BakgrunnsFarge;
            SivilbilerFylkeLista.BackgroundColor = Globals.BakgrunnsFarge;

            base.OnAppearing();
        }

        public ListView SivilbilerFylkeLista = new ListView
        {
            IsPullToRefreshEnabled = false,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HasUnevenRows = true,
            BackgroundColor = Globals.BakgrunnsFarge
        };

        /// <summary>
        /// The constructor replaces this Frame, so this initial instance never reaches the screen.
        /// </summary>
        public Frame mainFrame = new Frame();

        public SivilbilerFylkeListeUI()
        {
            Title = i18n.Tekst("UNMARKED_POLICE_CARS");
            NavigationPage.SetBackButtonTitle(this, i18n.Tekst("BACK"));
            // The icon is set only when running on iOS.
            if (Device.RuntimePlatform == "iOS")
            {
                IconImageSource = ImageSource.FromFile("car.png");
            }


            BackgroundImageSource = Globals.BACKGROUND_IMG;

            SivilbilerFylkeLista.ItemTemplate = new DataTemplate(typeof(SivilbilFylkerCelle));
            SivilbilerFylkeLista.ItemsSource = SivilFylkeData.theList;


            SivilbilerFylkeLista.ItemSelected += async (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with a null item, and this
                // return ignores that second call.
                if (e.SelectedItem == null)
                    return;

                var k = (SivilFylkeEnum)e.SelectedItem;

                // The selection is cleared before navigating, so the same row can be tapped again
                // on return; ItemSelected fires only when the selection changes. Id 0 is the
                // search row added first below. For example, the Oslo row has id 3 and opens
                // SivilbilerVisFylkeListeUI(3, "Oslo").
                if (k.FylkeID != 0)
                {
                    (sender as ListView).SelectedItem = null;

                    var test = new SivilbilerVisFylkeListeUI(k.FylkeID, k.RegNR);

                    await Navigation.PushAsync(test);
                }
                else
                {
                    (sender as ListView).SelectedItem = null;
                    await Navigation.PushAsync(new SokHovedUI());
                }
            };

            StackLayout sLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            sLayout.Children.Add(this.SivilbilerFylkeLista);

            this.mainFrame = new Frame
            {
                Content = sLayout,
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout totalLayout = new StackLayout
            {
                Padding = new Thickness(20, 20),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Opacity = Globals.BackroundOpacity
            };
            totalLayout.Children.Add(mainFrame);
            this.Content = totalLayout;


            // The static list is emptied first, so a later instance of this page shows each row once.
            SivilFylkeData.ClearAllU();
            // Rows appear in the order they are added. The search row uses id 0, which the tap
            // handler treats as the search entry, so no region may use 0.
            SivilFylkeData.AddItem("search_icon.png", i18n.Tekst("SEARCH_LICENSE_PLATE"), 0);
            SivilFylkeData.AddItem("viken.png", "Viken", 1);
            SivilFylkeData.AddItem("oslo.png", "Oslo", 3);
            SivilFylkeData.AddItem("innlandet.png", "Innlandet", 4);
            SivilFylkeData.AddItem("vestfold_og_telemark.png", "Vestfold og Telemark", 7);
            SivilFylkeData.AddItem("agder.png", "Agder", 9);
            SivilFylkeData.AddItem("rogaland.png", "Rogaland", 11);
            SivilFylkeData.AddItem("vestland.png", "Vestland", 12);
            SivilFylkeData.AddItem("more_og_romsdal.png", "Møre og Romsdal", 15);
            SivilFylkeData.AddItem("trondelag.png", "Trøndelag", 16);
            SivilFylkeData.AddItem("nordland.png", "Nordland", 18);
            SivilFylkeData.AddItem("troms_og_finnmark.png", "Troms og Finnmark", 19);

        }
    }

    /// <summary>
    /// Row model for this list: RegNR holds the displayed name, not a plate, and FylkeID holds the
    /// region id, which is 0 for the search row.
    /// </summary>
    public class SivilFylkeEnum
    {
        public ImageSource ImageSource { get; set; }
        public string RegNR { get; set; }
        public int FylkeID { get; set; }
    }
    public static class SivilFylkeData
    {
        /// <summary>
        /// Every instance of the page shares this collection, so any list bound to it shows each
        /// change made here.
        /// </summary>
        public static ObservableCollection<SivilFylkeEnum> theList = new ObservableCollection<SivilFylkeEnum>();
        public static void AddItem(string img, string Name, int kontroller_id)
        {
            var itemList = new SivilFylkeEnum();
            itemList.RegNR = Name;
          
            // The image path is the resource path with the file name appended, for example
            // RessursSti() followed by "oslo.png".
            itemList.ImageSource = Globals.SettBilde(Globals.RessursSti() + img);
            itemList.FylkeID = kontroller_id;

            theList.Add(itemList);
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
