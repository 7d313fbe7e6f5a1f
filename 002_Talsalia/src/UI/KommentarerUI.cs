/*
 * Shows a page listing comments for one checkpoint id. Loading, refreshing, posting and
 * notification setup go through `Kommentarer`, each passing the stored `kontroll_id`. The
 * `ListView` is bound to the shared `KommentarerData.kommentarLista`, so entries placed there
 * appear on the page. The write button opens `SetNickUI` when no nickname is set; otherwise it
 * opens a prompt whose callback refreshes the GPS position and posts the text.
 */
using System;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

using Talsalia;

using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Media;


namespace Talsalia.UI
{
    public class KommentarerUI : ContentPage
    {
        /// <summary>
        /// A static field, so each new page instance replaces the one shared reference.
        /// </summary>
        public static ListView KommentarLista;
        /// <summary>
        /// The checkpoint whose comments are fetched, posted to and subscribed to.
        /// </summary>
        private int kontroll_id;
        public Button skrivKommentarBtn;


        /// <summary>
        /// Rejects a null text, and text under 3 characters, with an alert. For example, "Al" is
        /// refused and "Ali" is passed to `SetNick`.
        /// </summary>
        private async void nickChangeAction(PromptResult obj)
        {
            if (obj.Text == null)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_CANNOT_BE_BLANK"));
                return;
            }

            if (obj.Text.Length < 3)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_MUST_BE_LONGER"));
            }
            else
            {

                Kommentarer kommentarer = new Kommentarer();
                kommentarer.SetNick(obj.Text);

                return;

            }
            return;
        }

        /// <summary>
        /// Cancel does nothing. For example, "abcd" (4 characters) is dropped and "abcde" is
        /// posted.
        /// </summary>
        private async void msgOkAction(PromptResult obj)
        {
            // Only comments longer than 4 characters are posted, and only when the user sent them,
            // so shorter text is dropped without a message. Coordinates are refreshed before
            // posting.
            if (obj.Ok && obj.Text.Length > 4)
            {
                // The position update is awaited with `true` before the post, then the loading
                // indicator is hidden.
                await GPS_Systemet.oppdaterKordinater(true);

                LasteIndikator.SkjulIndikator();

                Kommentarer kommentarer = new Kommentarer();
                kommentarer.PostKommentar(obj.Text, kontroll_id);


            }
        }

        /// <summary>
        /// Pull-to-refresh reloads with `false` as the second argument, while the first load in the
        /// constructor passes `true`.
        /// </summary>
        private void KommentarLista_Refreshing(object sender, EventArgs e)
        {
            Kommentarer kommentarer = new Kommentarer();
            kommentarer.HentKommentarer(kontroll_id, false);
        }

        /// <summary>
        /// An empty `Kallenavn` opens the nickname page modally and returns. The comment prompt is
        /// shown only on a later tap, once a nickname exists.
        /// </summary>
        private async void SkrivKommentarBtn_Clicked(object sender, EventArgs e)
        {

            if (Globals.Kallenavn == "")
            {
                await Navigation.PushModalAsync(new SetNickUI());
                return;
            }

            // Sending calls `msgOkAction` with the prompt result. Cancel also reaches it, with
            // `Ok` false.
            PromptConfig promptconfig = new PromptConfig()
            {
                OkText = i18n.Tekst("SEND"),
                CancelText = i18n.Tekst("CANCEL"),
                Title = i18n.Tekst("ENTER_COMMENT"),
                InputType = InputType.Name,
                Placeholder = i18n.Tekst("ENTER_COMMENT"),
                OnAction = msgOkAction
            };

            UserDialogs.Instance.Prompt(promptconfig);
        }

        /// <summary>
        /// The fetch is started before the `ListView` is created. Because the list is bound to the
        /// shared collection, whatever `HentKommentarer` puts there is still shown.
        /// </summary>
        public KommentarerUI(int _kontroll_id)
        {
            skrivKommentarBtn = new Button()
            {
                Text = i18n.Tekst("WRITE_COMMENT"),
                TextColor = Globals.ButtonTextColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor,
                BackgroundColor = Globals.ButtonBackgroundColor
            };

            kontroll_id = _kontroll_id;


            skrivKommentarBtn.Clicked += SkrivKommentarBtn_Clicked;

            BackgroundImageSource = Globals.BACKGROUND_IMG;
            Kommentarer kommentar = new Kommentarer();
            kommentar.HentKommentarer(_kontroll_id, true);

        

            Title = i18n.Tekst("COMMENTS");

            // Pull-to-refresh fires `Refreshing`, which calls `KommentarLista_Refreshing`. Uneven
            // rows let comments of different lengths size themselves.
            KommentarLista = new ListView
            {
                IsPullToRefreshEnabled = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true
            };

            KommentarLista.Refreshing += KommentarLista_Refreshing;
            KommentarLista.BackgroundColor = Color.Transparent;
            KommentarLista.Opacity = Globals.BackroundOpacity;

            KommentarLista.HasUnevenRows = true;

            // Each row is created from the `KommentarListe_ViewCell` type.
            KommentarLista.ItemTemplate = new DataTemplate(typeof(KommentarListe_ViewCell));

            KommentarLista.ItemsSource = KommentarerData.kommentarLista;


            var stack = new StackLayout
            {
                BackgroundColor = Globals.BakgrunnsFarge,
                Opacity = Globals.BackroundOpacity,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    KommentarLista
                }
            };
           




            Frame frame = new Frame
            {

                CornerRadius = 10,
                Opacity = Globals.BackroundOpacity,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = stack
            };

            // `EndAndExpand` pushes the write button to the bottom of the page.
            var bottomStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    skrivKommentarBtn
                }
            };



            var mainStack = new StackLayout
            {
                Padding = new Thickness(10, 30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    frame,
                    bottomStack

                }
            };


            Content = mainStack;

            KommentarLista.ItemSelected += (sender, e) =>
            {

                var item = e.SelectedItem;
            };

            // The bell toolbar item asks `Kommentarer.SettVarsling` to set up notifications for
            // this checkpoint.
            ToolbarItems.Add(new ToolbarItem("", "bell_on.png", async () =>
            {

                Kommentarer _kommentarer = new Kommentarer();
                _kommentarer.SettVarsling(kontroll_id);




            }, ToolbarItemOrder.Primary, 0));
        }
    }


}
