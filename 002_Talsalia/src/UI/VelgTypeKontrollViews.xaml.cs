/*
 * Shows a popup from which the user picks a checkpoint category for the form passed to the
 * constructor. The constructor fills the header and every button caption with localized text and
 * wires each button to its own click handler. Each handler writes the localized category name into
 * the form's picker text and a fixed integer code into the form's selected type, then pops every
 * open popup. The back button is swallowed, while the close button and a background tap leave the
 * form's selection unchanged and only close the popups.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Talsalia.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VelgTypeKontrollViews : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Target form shared by all handlers; it is set once in the constructor and is not
        /// null-checked, so it must be non-null before any button is clicked.
        /// </summary>
        private TipsKontrollUI_KontrollSkjema _skjeamet;
        /// <summary>
        /// Returning true marks the back press as handled, so back does not dismiss this popup; the
        /// user must pick a category, tap close or tap the background.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Pops every open popup, not just this one. Callers that do not await it continue before
        /// the pop finishes and do not observe its exceptions.
        /// </summary>
        private async Task CloseAllPopup()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
        }

        public VelgTypeKontrollViews(TipsKontrollUI_KontrollSkjema skjemaet)
        {
            // Must run first: the named XAML elements used below are only created by this call.
            InitializeComponent();
            _skjeamet = skjemaet;
            
            FrameContainer.BackgroundColor = Globals.BakgrunnsFarge;
            velgKategoriTxt.TextColor = Globals.TekstFarge;
            velgKategoriTxt.TextColor = Globals.TekstFarge;

            // Button captions and picker labels use the same i18n keys, so the picker normally
            // shows the clicked button's caption.
            velgKategoriTxt.Text = i18n.Tekst("CHOOSE_CHECKPOINT_CATEGORY") + ": ";
            this.tekniskBtn.Text = i18n.Tekst("Teknisk");
            this.tekniskBtn.Clicked += TekniskBtn_Clicked;

            this.fartskontrollBtn.Text = i18n.Tekst("Fartskontroll");
            this.fartskontrollBtn.Clicked += FartskontrollBtn_Clicked;

            this.tollgrenseBtn.Text = i18n.Tekst("Toll/grense");
            this.tollgrenseBtn.Clicked += TollgrenseBtn_Clicked;

            this.politibaatBtn.Text = i18n.Tekst("Politibåten");
            this.politibaatBtn.Clicked += PolitibaatBtn_Clicked;

            this.mopedkontrollBtn.Text = i18n.Tekst("Mopedkontroll");
            this.mopedkontrollBtn.Clicked += MopedkontrollBtn_Clicked;

            this.sivilpolitiBtn.Text = i18n.Tekst("Sivilpoliti");
            this.sivilpolitiBtn.Clicked += SivilpolitiBtn_Clicked;

            this.ukjentBtn.Text = i18n.Tekst("Ukjent");
            this.ukjentBtn.Clicked += UkjentBtn_Clicked;

            this.observasjonBtn.Text = i18n.Tekst("Observasjon");
            this.observasjonBtn.Clicked += ObservasjonBtn_Clicked;

            this.trafikkinfoBtn.Text = i18n.Tekst("Trafikk info");
            this.trafikkinfoBtn.Clicked += TrafikkinfoBtn_Clicked;

            this.vektkontrollBtn.Text = i18n.Tekst("Vektkontroll");
            this.vektkontrollBtn.Clicked += VektkontrollBtn_Clicked;

            this.beltemobilBtn.Text = i18n.Tekst("Belte/mobil");
            this.beltemobilBtn.Clicked += BeltemobilBtn_Clicked;
        }

        /// <summary>
        /// Every category handler follows this order: label, then numeric code, then close. For
        /// example, tapping Belte/mobil leaves the picker reading the "Belte/mobil" text and the
        /// selected type at 2; the codes are written as they stand and are not derived from the
        /// button.
        /// </summary>
        private void BeltemobilBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Belte/mobil");
            _skjeamet.valgt_kontroll_type = 2;
            CloseAllPopup();
        }

        private void VektkontrollBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Vektkontroll");
            _skjeamet.valgt_kontroll_type = 7;
            CloseAllPopup();
        }

        private void TrafikkinfoBtn_Clicked(object sender, EventArgs e)
        {
            // This label uses the key "Trafikkmelding" rather than the button's "Trafikk info", so
            // the picker text here can differ from the caption that was tapped.
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Trafikkmelding");
            _skjeamet.valgt_kontroll_type = 4;
            CloseAllPopup();
        }

        private void ObservasjonBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Observasjon");
            _skjeamet.valgt_kontroll_type = 5;
            CloseAllPopup();
        }

        private void UkjentBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Ukjent");
            _skjeamet.valgt_kontroll_type = 8;
            CloseAllPopup();
        }

        private void SivilpolitiBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Sivilpoliti");
            _skjeamet.valgt_kontroll_type = 10;
            CloseAllPopup();
        }

        private void MopedkontrollBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Mopedkontroll");
            _skjeamet.valgt_kontroll_type = 11;
            CloseAllPopup();
        }

        private void PolitibaatBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Politibåten");
            _skjeamet.valgt_kontroll_type = 12;
            CloseAllPopup();
        }

        private void TollgrenseBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Toll/grense");
            _skjeamet.valgt_kontroll_type = 6;
            CloseAllPopup();
        }

        private void TekniskBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Teknisk");
            _skjeamet.valgt_kontroll_type = 3;
            CloseAllPopup();
        }

        private void FartskontrollBtn_Clicked(object sender, EventArgs e)
        {
            _skjeamet.kontroll_type_picker.Text = i18n.Tekst("Fartskontroll");
            _skjeamet.valgt_kontroll_type = 1;
            CloseAllPopup();
        }
        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
        }

        protected override async Task OnDisappearingAnimationBeginAsync()
        {
        }


        private async void OnLogin(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// The close is awaited, so Focus runs once the popups are gone.
        /// </summary>
        private async void OnCloseButtonTapped(object sender, EventArgs e)
        {
            await CloseAllPopup();
            // Returns focus to the form's message field, so the user can keep typing after
            // dismissing without a choice.
            _skjeamet.kontroll_melding.Focus();
        }

        /// <summary>
        /// Returning false keeps the library from closing the page itself; CloseAllPopup does the
        /// closing instead and also removes any other popups on the stack. The selection stays as
        /// it was.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // Not awaited, so false is returned before the popups are gone.
            CloseAllPopup();
            return false;
        }
    }
}
