/*
 * Shows the comment rules and a nickname entry inside a scrolling page. The confirm button checks
 * the length and characters of the nickname locally, then sends it through Kommentarer.SetNick.
 * The page closes only when the server's response message is "OK". Both the cancel path and the
 * success path call PopModalAsync, so the page is expected to be presented modally.
 */
using System;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using Acr.UserDialogs;

namespace Talsalia.UI
{
    public class SetNickUI : ContentPage
    {
        /// <summary>
        /// MaxLength caps typed input at 10 characters. The same field is read later by
        /// FerdigKnapp_Clicked.
        /// </summary>
        public Entry nickNameEntry = new Entry
        {
            Placeholder = i18n.Tekst("NICK_YOU_CHOOSE_WILL_BE_PUBLIC"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            MaxLength = 10,
            BackgroundColor = Globals.EntryBakgrunnsFarge,
            TextColor = Globals.TekstFarge
        };
        public SetNickUI()
        {
            Title = i18n.Tekst("REGISTER_NICKNAME");
            BackgroundImageSource = Globals.BACKGROUND_IMG;

            #region Rules-notice top
            Label noticeLabel = new Label
            {
                Text = "\n" + i18n.Tekst("COMMENT_RULES") + ":",
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Globals.TekstFarge,
                FontAttributes = FontAttributes.Bold
            };
            // The ?? fallback keeps Text non-null if the lookup returns null.
            Label noticeLabel2 = new Label
            {
                Text = i18n.Tekst("COMMENT_RULE_INFO") ?? "",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic,
                TextColor = Globals.TekstFarge
            };
            #endregion

            StackLayout buttonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Label chooseNickLabel = new Label
            {
                Text = i18n.Tekst("CHOOSE_NICKNAME") + ":",
                HorizontalTextAlignment = TextAlignment.Center
            };

            Image rulesImg = new Image
            {
                Source = Globals.SettBilde(Globals.RessursSti() + "chat_rules.png"),
            };

            Button ferdigBtn = new Button()
            {
                Text = i18n.Tekst("I_KNOW_THE_RULES"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Globals.ButtonBackgroundColor,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };

            Button cancelBtn = new Button()
            {
                Text = i18n.Tekst("CANCEL"),
                TextColor = Globals.ButtonTextColor,
                BackgroundColor = Color.Red,
                BorderRadius = Globals.ButtonBorderRadius,
                BorderWidth = Globals.ButtonBorderWidth,
                BorderColor = Globals.ButtonBorderColor
            };
            cancelBtn.Clicked += CancelKnapp_Clicked;

            Label l1 = new Label
            {
                Text = "1. " + i18n.Tekst("COMMENT_RULE_1"),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Globals.TekstFarge
            };
            Label l2 = new Label
            {
                Text = "2. " + i18n.Tekst("COMMENT_RULE_2"),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Globals.TekstFarge
            };
            Label l3 = new Label
            {
                Text = "3. " + i18n.Tekst("COMMENT_RULE_3"),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                TextColor = Globals.TekstFarge
            };

            StackLayout imgSL = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 40),
            };
            imgSL.Children.Add(rulesImg);


            StackLayout rulesLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            rulesLayout.Children.Add(noticeLabel);
            rulesLayout.Children.Add(noticeLabel2);
            rulesLayout.Children.Add(l1);
            rulesLayout.Children.Add(l2);
            rulesLayout.Children.Add(l3);

            // Gives the rules block a rounded, slightly transparent panel that matches the
            // nickname panel below it.
            Frame rulesFrame = new Frame
            {
                CornerRadius = 10,
                Opacity = .9,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                BorderColor = Globals.BorderFrameFarge,
                Content = rulesLayout,
            };

            StackLayout nickSL = new StackLayout();
            nickSL.Children.Add(chooseNickLabel);
            nickSL.Children.Add(nickNameEntry);

            Frame nickFrame = new Frame
            {
                CornerRadius = 10,
                Opacity = .9,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge,
                BorderColor = Globals.BorderFrameFarge,
                Content = nickSL
            };

            // EndAndExpand pushes the two buttons to the bottom of the stacked content.
            StackLayout bnapperSL = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            bnapperSL.Children.Add(ferdigBtn);
            bnapperSL.Children.Add(cancelBtn);

            StackLayout controlSL = new StackLayout
            {
                Padding = new Thickness(20, 30),                
            };
            
            controlSL.Children.Add(imgSL);
            controlSL.Children.Add(rulesFrame);
            controlSL.Children.Add(nickFrame);
            controlSL.Children.Add(bnapperSL);            

            // Wrapping everything in a ScrollView keeps the buttons reachable when the content is
            // taller than the screen.
            var tmpScrollView = new ScrollView
            {
                Content = controlSL
            };
            Content = tmpScrollView;
            ferdigBtn.Clicked += FerdigKnapp_Clicked;
        }

        /// <summary>
        /// Checks run in order: null, empty or fewer than 2 characters is too short; more than 12
        /// is too long; then only ASCII letters and digits are allowed. For example, "ab12" is
        /// sent, while "a b" or "æøå" fail the pattern because of the space or non-ASCII letters.
        /// </summary>
        private void FerdigKnapp_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(nickNameEntry.Text) || nickNameEntry.Text.Length < 2)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_TOO_SHORT"));
                return;
            }
            if (nickNameEntry.Text.Length > 12)
            {
                UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_TOO_LONG"));
                return;
            }

            // The anchors make the pattern cover the whole text. Its * would accept an empty
            // string, but the earlier check has already rejected that case.
            Regex r = new Regex("^[a-zA-Z0-9]*$");
            if (r.IsMatch(nickNameEntry.Text))
            {
                // Each tap creates a new Kommentarer instance and subscribes before calling
                // SetNick, so the response is not missed.
                Kommentarer k = new Kommentarer();
                k.OnNickSetResponse += SetNick_OnServerResponse;
                k.SetNick(nickNameEntry.Text);
            }
            else
            {
                UserDialogs.Instance.Alert(i18n.Tekst("NICKNAME_USE_ALPHABETIC_ONLY"));
            }
        }

        /// <summary>
        /// PopModalAsync is not awaited, so the handler returns before the page has finished
        /// closing.
        /// </summary>
        private void CancelKnapp_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Any message other than exactly "OK" leaves the page open and shows nothing to the user.
        /// </summary>
        private void SetNick_OnServerResponse(object sender, Kommentarer.UserNicknameSetArgs e)
        {
            if (e.Message == "OK")
            {
                Navigation.PopModalAsync();
            }
        }
    }
}
