/*
 * Shows a list of car records held in the static SivilbilerVisFylkeData.sivilbilUIList, and opens
 * a full-screen image page for a tapped row. AddItem turns raw string fields into a row model. The
 * page binds its list to the shared collection, so rows added before or after the page is built
 * both show. With a nonzero id, the constructor also calls HentSivilbilerIFylke on a new
 * SivilbilerData; with id 0, the page shows only what the caller already put in the list.
 */
using System;
using Xamarin.Forms;
using Talsalia.Sivilbiler;
using System.Collections.ObjectModel;

namespace Talsalia.UI
{
    public class SivilbilerVisFylkeListeUI : ContentPage
    {
        /// <summary>
        /// The field is static, so it always refers to the list of the most recently built page;
        /// each constructor replaces it.
        /// </summary>
        public static ListView SivilbilerVisFylkeLista;


        public SivilbilerVisFylkeListeUI(int fylke_id, string tittel)
        {
            BackgroundImageSource = Globals.BACKGROUND_IMG;
            SivilbilerData SivilbilerManager = new SivilbilerData();


            this.BackgroundColor = Globals.BakgrunnsFarge;
            SivilbilerVisFylkeLista = null;
            SivilbilerVisFylkeLista = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,

                BackgroundColor = Globals.BakgrunnsFarge
            };


            Title = tittel;

            SivilbilerVisFylkeLista.HasUnevenRows = true;

            SivilbilerVisFylkeLista.ItemTemplate = new DataTemplate(typeof(SivilbilerVisFylkeListeCell));
            SivilbilerVisFylkeLista.ItemsSource = SivilbilerVisFylkeData.sivilbilUIList;


            // This follows the same pattern as the region list: a null item comes from clearing
            // the selection and is ignored, and clearing the selection lets the same row be tapped
            // again.
            SivilbilerVisFylkeLista.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;

                SivilbilerVisFylkeEnum s = (SivilbilerVisFylkeEnum)e.SelectedItem;
                int id = s.BilID;
                (sender as ListView).SelectedItem = null;

                // FullBilde is null for records added with the full image "NONE", and it is passed
                // on as is, together with RegNR.
                await Navigation.PushAsync(new VisFullscreenUI(s.FullBilde, s.RegNR, false));
            };

            StackLayout sLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            sLayout.Children.Add(SivilbilerVisFylkeLista);

            Frame listFrame = new Frame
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
                Opacity=Globals.BackroundOpacity
            };

            totalLayout.Children.Add(listFrame);

            this.Content = totalLayout;



            // SokHovedUI passes 0 after filling the list itself, so no region fetch runs for a
            // search result.
            if (fylke_id != 0)
            {
                SivilbilerManager.HentSivilbilerIFylke(fylke_id);
            }

        }

        public event EventHandler SidenErLastet;

        public void sidenErLastet()
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a NullReferenceException.
            EventHandler handler = this.SidenErLastet;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void kontrollerFerdigCB(object sender, System.EventArgs e)
        {
        }
    }

    public class SivilbilerVisFylkeEnum
    {
        public ImageSource ImageSource { get; set; }
        public string RegNR { get; set; }
        public string Beskrivelse { get; set; }
        public string Modell { get; set; }
        public int BilID { get; set; }
        public string HK { get; set; }
        public Uri FullBilde { get; set; }
    }
    public static class SivilbilerVisFylkeData
    {
        public static ObservableCollection<SivilbilerVisFylkeEnum> sivilbilUIList = new ObservableCollection<SivilbilerVisFylkeEnum>();
        public static void AddItem(string img, string modell, string regnr, string bil_id, string hestekrefter, string trafikkstasjon, string aarsnr, string full_bilde)
        {
            var t = new SivilbilerVisFylkeEnum();
            t.Modell = modell;
            t.RegNR = regnr;
            // img must be an absolute URI even when it is not an image, because it is parsed
            // before the extension check. A string that does not parse throws UriFormatException.
            Uri uri = new Uri(img);
            Uri full_bilde_uri = full_bilde == "NONE" ? null : new Uri(full_bilde);
            // The extensions are matched anywhere in the string, so "a.jpg?v=2" counts as an
            // image. Anything else shows the bundled no_image.png.
            if (img.Contains(".png") || img.Contains(".jpg") || img.Contains(".jpeg"))
            {
                PKDebugger.ConsoleOutput("img LENGTH er: " + img.Length.ToString() + " og string er: " + img);
                t.ImageSource = ImageSource.FromUri(uri);
            }
            else
            {
                PKDebugger.ConsoleOutput("Denne trenger NO_IMAGE");
                // The string converts implicitly to a file ImageSource.
                t.ImageSource = "no_image.png";
            }

            // Labels follow the parameters as passed: trafikkstasjon "X" and aarsnr "Y" give
            // "Farge: X, modell: Y".
            t.Beskrivelse = "Farge: " + trafikkstasjon + ", modell: " + aarsnr;
            // For example, "150" becomes "150HK", with no space.
            t.HK = hestekrefter + "HK";
            if (full_bilde == "NONE")
            {
                t.FullBilde = null;
            }
            else
            {
                t.FullBilde = full_bilde_uri;
            }
            sivilbilUIList.Add(t);
        }
        public static void ClearAllU()
        {
            sivilbilUIList.Clear();
        }

        public static int GetKontrollID(int index)
        {
            return 0;
        }
    }
}
