/*
 * Shows one county's municipalities as a list where each tap subscribes to or unsubscribes from
 * notifications. The page binds its ListView to the shared static collection in
 * KommuneVarslingerData, then asks VarslingStederBehandler to load data for the given county id,
 * so rows appear as that collection fills. A tap branches on the row: the select-all and
 * remove-all rows act on their own id, and other rows toggle by their Paameldt flag. Non-premium
 * users may only act on the whole county or buy premium. Globals.gKommuneTappet is set to the item
 * being acted on before each subscribe or unsubscribe call.
 */
using System;
using Xamarin.Forms;


namespace Talsalia
{
    public class KommuneVarslingListeUI : ContentPage
    {
        ListView KommuneVarslingLista = new ListView
        {
            IsPullToRefreshEnabled = false,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HasUnevenRows = true
        };

        public KommuneVarslingListeUI(int fylkeId, String title)
        {
            BackgroundColor = Globals.BakgrunnsFarge;
            BackgroundImageSource = Globals.BACKGROUND_IMG;
            KommuneVarslingLista.BackgroundColor = Globals.BakgrunnsFarge;
            Title = title;

            // Passing a type lets the ListView construct a new KommuneVarslingCelle for each row,
            // each bound to one KommuneVarslingerEnum.
            KommuneVarslingLista.ItemTemplate = new DataTemplate(typeof(KommuneVarslingCelle));
            KommuneVarslingLista.ItemsSource = KommuneVarslingerData.theList;
            KommuneVarslingLista.ItemSelected += async (sender, e) =>
            {
                // Clearing SelectedItem at the end of this handler raises ItemSelected again with
                // null, and this check stops that second call. Clearing it also lets the same row
                // be tapped twice in a row.
                if (e.SelectedItem == null) return;

                var x = (KommuneVarslingerEnum)e.SelectedItem;

                // Special rows are recognised by comparing Name with localized text, so those rows
                // must be built with exactly the same i18n strings.
                if (x.Name == i18n.Tekst("SELECT_ALL"))
                {
                    Globals.gKommuneTappet = x;
                    VarslingStederBehandler.PaameldKommune(x.KommuneID);
                }
                else if (x.Name == i18n.Tekst("REMOVE_ALL"))
                {
                    Globals.gKommuneTappet = x;
                    VarslingStederBehandler.AvmeldKommune  (x.KommuneID);
                }
                else if (x.Paameldt == 1)
                {
                    if (Globals.premium == false)
                    {
                        // DisplayAlert returns true for the accept button (the remove-all text)
                        // and false for the second button. False opens the premium purchase page,
                        // and true unsubscribes the whole county.
                        bool answer = await DisplayAlert(i18n.Tekst("NO_PREMIUM"), i18n.Tekst("CANNOT_DESELECT_CITY"), i18n.Tekst("REMOVE_ALL"), i18n.Tekst("BUY_PREM_FULL"));
                        if (answer == false)
                        {
                            await Navigation.PushAsync(new KjopPremiumUI());
                        }
                        else
                        {
                            // This records the county item that AddItem registered with fylke set,
                            // and the call uses the page's fylkeId rather than the tapped row's
                            // id.
                            Globals.gKommuneTappet = Globals.gCurrentFylke;
                            VarslingStederBehandler.AvmeldKommune(fylkeId);
                        }
                    }
                    else
                    {
                        Globals.gKommuneTappet = x;
                        VarslingStederBehandler.AvmeldKommune(x.KommuneID);
                    }
                }
                else
                {
                    if (Globals.premium == false)
                    {
                        // The dialog works as above: accept subscribes the whole county, and the
                        // other button opens the premium purchase page.
                        bool answer = await DisplayAlert(i18n.Tekst("NO_PREMIUM"), i18n.Tekst("CANNOT_SELECT_CITY"), i18n.Tekst("SELECT_ALL"), i18n.Tekst("BUY_PREM_FULL"));
                        if (answer == false)
                        {
                            await Navigation.PushAsync(new KjopPremiumUI());
                        }
                        else
                        {
                            Globals.gKommuneTappet = Globals.gCurrentFylke;
                            VarslingStederBehandler.PaameldKommune(fylkeId);
                        }
                    }
                    else
                    {
                        Globals.gKommuneTappet = x;
                        VarslingStederBehandler.PaameldKommune(x.KommuneID);
                    }
                }

                ((ListView)sender).SelectedItem = null;
            };

            var layoutList = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
                layoutList.Children.Add(KommuneVarslingLista);


            var layoutRel = new RelativeLayout();
                layoutRel.Children.Add(layoutList,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
                );

                Frame standardFrame=new Frame { CornerRadius = 10, HasShadow = false,VerticalOptions=LayoutOptions.FillAndExpand, BackgroundColor = Globals.BakgrunnsFarge };
                standardFrame.Content = layoutList;

            var layout = new StackLayout { Padding = new Thickness(20, 20), Opacity = Globals.BackroundOpacity };
            layout.Children.Add(standardFrame);
            Content = layout;

            // Loading starts last, after ItemsSource is attached, so items added to the collection
            // show up through its change notifications.
            VarslingStederBehandler.HentKommunesData(fylkeId);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
