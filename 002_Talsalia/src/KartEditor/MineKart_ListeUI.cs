using Xamarin.Forms;

namespace Talsalia.KartEditor
{
    /// <summary>
    /// The user's own map areas: the create-new row opens an empty editor; an area can be
    /// activated or deactivated, opened in the editor or deleted.
    /// </summary>
    public class MineKart_ListeUI : ContentPage
    {
        public MineKart_ListeUI()
        {
            Title = i18n.Tekst("OWN_AREAS");
            BackgroundColor = Globals.BakgrunnsFarge;
            BackgroundImageSource = Globals.BACKGROUND_IMG;

            ListView kartLista = new ListView
            {
                HasUnevenRows = true,
                BackgroundColor = Globals.BakgrunnsFarge,
                ItemTemplate = new DataTemplate(typeof(MineKart_ListeViewCell)),
                ItemsSource = MineKart_DataBehandler.theList
            };
            kartLista.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null) return;
                ((ListView)sender).SelectedItem = null;

                // The server replies change the tapped row through Globals.gKartTappet.
                var kart = (MineKart_EnumData)e.SelectedItem;
                Globals.gKartTappet = kart;
                if (kart.KommuneID == 0)
                {
                    await Navigation.PushAsync(new MineKart_Editor(0));
                    return;
                }

                string aktiver = kart.Paameldt == 1 ? i18n.Tekst("DEACTIVATE") : i18n.Tekst("ACTIVATE");
                string valg = await DisplayActionSheet(kart.Name, i18n.Tekst("CANCEL"), null, aktiver, i18n.Tekst("EDIT_AREA"), i18n.Tekst("DELETE_AREA"));
                if (valg == aktiver)
                {
                    if (kart.Paameldt == 1)
                        VarslingStederBehandler.DeaktiverKart(kart.KommuneID);
                    else
                        VarslingStederBehandler.AktiverKart(kart.KommuneID);
                }
                else if (valg == i18n.Tekst("EDIT_AREA"))
                {
                    await Navigation.PushAsync(new MineKart_Editor(kart.KommuneID));
                }
                else if (valg == i18n.Tekst("DELETE_AREA"))
                {
                    VarslingStederBehandler.SlettKart(kart.KommuneID);
                }
            };

            Content = new StackLayout
            {
                Padding = new Thickness(20, 20),
                Opacity = Globals.BackroundOpacity,
                Children = { new Frame { CornerRadius = 10, HasShadow = false, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Globals.BakgrunnsFarge, Content = kartLista } }
            };
        }

        /// <summary>
        /// Loads the list each time the page shows, so an area saved in the editor is there on
        /// the way back.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            VarslingStederBehandler.HentMineKart();
        }
    }
}
