/*
 * Lists the notification categories and turns a subscription on or off when a row is tapped. The
 * ListView is bound to the static ObservableCollection in TypeKontrollerData, so rows appear as
 * AddItem adds them and disappear after ClearAllU, with no direct call back into this page. Users
 * without premium get a prompt that can lead to KjopPremiumUI instead of a toggle. For premium
 * users, a tap records the row in Globals.gTypeKontrollTappet and passes its ID to
 * KontrollKategorier_Behandler to subscribe or unsubscribe. The constructor ends by calling
 * KontrollKategorier_Behandler.HentTypeKontroller.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace Talsalia
{
    public class TypeKontrollListeUI : ContentPage
    {
        // Enhetslisten
        public TypeKontrollListeUI()
        {
            BackgroundColor = Globals.BakgrunnsFarge;
            BackgroundImageSource = Globals.BACKGROUND_IMG;

            Title = i18n.Tekst("NOTIFICATION_CATEGORIES");




            ListView listView = new ListView
            {
                IsPullToRefreshEnabled = false,          // <-- boolean property to enable/disable pull-to-refresh
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                BackgroundColor = Globals.BakgrunnsFarge
            };
            // Each row is created from TypeKontrollListe_ViewCell and bound to one
            // TypeKontrollEnum item.
            listView.ItemTemplate = new DataTemplate(typeof(TypeKontrollListe_ViewCell));


            // The collection is static, so every instance of this page shows and shares the same
            // list.
            listView.ItemsSource = TypeKontrollerData.theList;



            listView.ItemSelected += async (sender, e) =>
            {
                // Setting SelectedItem to null on the next line fires ItemSelected again with a
                // null item; this guard ends that second call, and clearing the selection lets the
                // same row be tapped again.
                if (e.SelectedItem == null) return;
                ((ListView)sender).SelectedItem = null;

                // sjekk premium

                if (!Globals.premium)
                {
                    // The "Ok" button returns true and closes the alert; only the buy-premium
                    // button returns false and opens the purchase page.
                    if (!await DisplayAlert(i18n.Tekst("NO_PREMIUM"), i18n.Tekst("CANNOT_SELECT_TYPE"), "Ok", i18n.Tekst("BUY_PREM_FULL"))) // "Kan ikke velge typer. Ikke Premium"
                    {
                        await Navigation.PushAsync(new KjopPremiumUI());
                    }

                    
                } else
                {

                    // Selected hentes fra listevisningen
                    if (e.SelectedItem == null) return;
                    // The cast holds because ItemsSource is the collection of TypeKontrollEnum
                    // items.
                    TypeKontrollEnum selectedKontrollType = (TypeKontrollEnum)e.SelectedItem;

                    // The current Paameldt state chooses the action: a subscribed row is
                    // unsubscribed, and any other row is subscribed.
                    if (selectedKontrollType.Paameldt)
                    {
                        Globals.gTypeKontrollTappet = selectedKontrollType;
                        KontrollKategorier_Behandler.AvmeldKontrollType(selectedKontrollType.TypeKontrollID);
                    }
                    else
                    {
                        Globals.gTypeKontrollTappet = selectedKontrollType;
                        KontrollKategorier_Behandler.PaameldKontrollType(selectedKontrollType.TypeKontrollID);
                    }
                }
            };


            StackLayout stackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Legge til listeview på den et lag opp
            stackLayout.Children.Add(listView);


            RelativeLayout relativeLayout = new RelativeLayout();
            relativeLayout.Children.Add(stackLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                })
            );



            Frame frame = new Frame
            {
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = stackLayout
            };


            // Opacity on this outer stack applies to the frame and the list together.
            StackLayout innholdStackLayout = new StackLayout()
            {
                Padding = new Thickness(20, 20, 20, 20),
                Opacity = Globals.BackroundOpacity
            };

            innholdStackLayout.Children.Add(frame);

            Content = innholdStackLayout;



            KontrollKategorier_Behandler.HentTypeKontroller();

        }
    }

    /// <summary>
    /// Holds the category list shared between the list page and the code that fills it through
    /// AddItem and ClearAllU.
    /// </summary>
    public static class TypeKontrollerData
    {
        public static System.Collections.ObjectModel.ObservableCollection<TypeKontrollEnum> theList = new System.Collections.ObjectModel.ObservableCollection<TypeKontrollEnum>();

        /// <summary>
        /// The paameldt string is compared case-sensitively: "YES" gives a checked image and "NO"
        /// an unchecked one; any other value, for example "yes" or null, sets no image, a width of
        /// 40 and Paameldt false.
        /// </summary>
        public static void AddItem(string img, string Name, int kontroller_id, string paameldt)
        {
            TypeKontrollEnum newItem = new TypeKontrollEnum();

            if (paameldt == "YES")
            {
                newItem.Paameldt = true;
                newItem.Bilde = Globals.SettBilde(Globals.RessursSti() + "checkon.png");
            } else if (paameldt == "NO")
            {
                newItem.Paameldt = false;
                newItem.Bilde = Globals.SettBilde(Globals.RessursSti() + "checkoff.png");
            }
            else
            {
                newItem.Bredde = 40;
                newItem.Paameldt = false;
            }

            // bruk tekst oversettelse for nøkkelordet
            newItem.Name = i18n.Tekst(Name);
            newItem.ImageSource = img;
            newItem.TypeKontrollID = kontroller_id;

            // Adding to the ObservableCollection raises CollectionChanged, which makes any bound
            // ListView show the new row.
            theList.Add(newItem);

        }


        public static void ClearAllU()
        {
            // Empties the shared list, which removes every row from any ListView bound to it.
            TypeKontrollerData.theList.Clear();
        }

        public static int GetKontrollID(int index)
        {
            return 0;
        }
    }

    
}
