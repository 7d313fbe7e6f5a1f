/*
 * Shows one image full screen, titled with the regnr text, with a spinner, a progress bar and a
 * label that show whether it is still loading. The constructor styles the page. It then either
 * starts an uncached download when the URL names a png or jpeg file, or shows a placeholder and an
 * upload button. The upload button lets the user take or pick a photo and hands it, together with
 * the regnr kept in _title, to an upload popup whose completion callback only logs.
 * DisplayImage_PropertyChanged watches the image control and switches between the loading and
 * finished states.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Talsalia.UI.Sivilbiler;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Talsalia.UI
{
    public partial class VisFullscreenUI : ContentPage
    {
        /// <summary>
        /// Grows by 0.1 for each property change seen while the image is loading; it is never
        /// reset.
        /// </summary>
        private double _progress;
        private string _title;
        private Uri _url;

        public VisFullscreenUI(Uri url, string regnr, bool upload = false)
        {
            InitializeComponent();

            // image event
            displayImage.PropertyChanged += DisplayImage_PropertyChanged;
            _title = regnr;
            _url = url;

            // Xaml ting...
            theFrame.BackgroundColor = Globals.BakgrunnsFarge;
            theFrame.BorderColor = Globals.BorderFrameFarge;
            regNrLabel.TextColor = Globals.TekstFarge;
            theFrame.Opacity = 0.9;
            bildelasteindikator.IsVisible = true;
            bildelasteindikator.IsEnabled = true;
            bildelasteindikator.IsRunning = true;
            bildelasteindikator.Color = Globals.TekstFarge;
            uploadnewImg.IsVisible = false;
            uploadnewImg.Clicked += UploadnewImg_Clicked;

            // The extension is matched anywhere in the URL text, so a query string after it still
            // counts; a path ending in .jpeg passes only through the third check, because it does
            // not contain .jpg.
            if (url.ToString().Contains(".png") || url.ToString().Contains(".jpg") || url.ToString().Contains(".jpeg")) // har url til bildet!
            {
                regNrLabel.Text = i18n.Tekst("LOADING_IMAGE");
                // With caching off, each opening of the page fetches the image again.
                displayImage.Source = new UriImageSource()
                {
                    Uri = url,
                    CachingEnabled = false
                };
            }
            else
            {
                PKDebugger.ConsoleOutput($"VI HAR INGEN BILDE URL!");
                // The upload option is offered only when there is no image to show.
                uploadnewImg.IsVisible = true;
                regNrLabel.Text = "Ingen bilde"; // trenger ikke oversettelse...
                displayImage.Source = "no_image.png";
            }

                BackgroundImageSource = Globals.BACKGROUND_IMG;
            Title = regnr;
        }

        private async void UploadnewImg_Clicked(object sender, EventArgs e)
        {
            // The choice comes back as the displayed text, so the branches compare it with the
            // same translated strings; cancel matches neither branch, and nothing happens.
            var action = await DisplayActionSheet(i18n.Tekst("TAKE_OR_SELECT_PHOTO"),
                i18n.Tekst("CANCEL"), null, i18n.Tekst("CHOOSE_FROM_LIBRARY"),
                i18n.Tekst("TAKE_PHOTO"));
            if (action == i18n.Tekst("TAKE_PHOTO"))
            {
                    // Camera access is requested every time; if it is refused, an alert is shown
                    // instead.
                    var cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                    if (cameraStatus == PermissionStatus.Granted) // hvis ja...
                    {
                        try
                        {
                            LasteIndikator.VisIndikator(i18n.Tekst("SAVING_IMAGE"));
                            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());
                            LasteIndikator.SkjulIndikator();
                            // Null means the user left the camera without taking a photo.
                            if (file == null) // har ikke valgt bilde...
                            {
                                LasteIndikator.SkjulIndikator();
                                UserDialogs.Instance.Alert(i18n.Tekst("NO_FILES_WERE_UPLOADED"), null, null);
                                return;
                            }
                            LasteIndikator.SkjulIndikator();
                            // The popup receives the photo, ferdigLastetOppBilde as its completion
                            // callback, the upload path and the regnr held in _title.
                            var fb = new FramskrittsbarSivil(file, ferdigLastetOppBilde, "/upload_sivilbil.php", _title);
                            await PopupNavigation.Instance.PushAsync(fb);
                            LasteIndikator.SkjulIndikator();
                        }
                        catch (Exception)
                        {

                            // A failure in capturing the photo, creating the popup or pushing it
                            // ends in the same alert.
                            LasteIndikator.SkjulIndikator();
                            UserDialogs.Instance.Alert(i18n.Tekst("COULD_NOT_UPLOAD_IMAGE"), null, null);

                        }


                    }
                    else // ikke tilgang til bildearkiv
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("NO_CAMERA_ACCESS"), null, null);
                        LasteIndikator.SkjulIndikator();
                    }
            }
            else if (action == i18n.Tekst("CHOOSE_FROM_LIBRARY"))
            {
                    // Same flow as the camera branch, but it asks for photo library access and
                    // uses a picked file.
                    var status = await Permissions.RequestAsync<Permissions.Photos>();
                    if (status == PermissionStatus.Granted) // hvis ja...
                    {
                        try
                        {
                            LasteIndikator.VisIndikator(i18n.Tekst("SAVING_IMAGE"));
                            var file = await CrossMedia.Current.PickPhotoAsync();
                            if (file == null) // har ikke valgt bilde...
                            {
                                LasteIndikator.SkjulIndikator();
                                UserDialogs.Instance.Alert(i18n.Tekst("NO_FILES_WERE_UPLOADED"), null, null);
                                return;
                            }
                            LasteIndikator.SkjulIndikator();
                            var fb = new FramskrittsbarSivil(file, ferdigLastetOppBilde, "/upload_sivilbil.php", _title);
                            await PopupNavigation.Instance.PushAsync(fb);
                            LasteIndikator.SkjulIndikator();
                        }
                        catch (Exception)
                        {

                            LasteIndikator.SkjulIndikator();
                            UserDialogs.Instance.Alert(i18n.Tekst("COULD_NOT_UPLOAD_IMAGE"), null, null);

                        }
                    }
                    else // ikke tilgang til bildearkiv
                    {
                        UserDialogs.Instance.Alert(i18n.Tekst("NO_LIBRARY_ACCESS"), null, null);
                        LasteIndikator.SkjulIndikator();
                    }
            }

        }

        private async void ferdigLastetOppBilde(object sender, UploadFileCompletedEventArgs e)
        {
            // Only logs; the displayed image is not reloaded after an upload.
            PKDebugger.ConsoleOutput("(***) Sivilbilde er ferdig lastet opp...");

        }

        /// <summary>
        /// Runs for every property change on the image, not just IsLoading, so the progress counts
        /// events rather than bytes.
        /// </summary>
        private void DisplayImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var image = (Image)sender;
            if (image.IsLoading)
            {
                // For example, ten change events while loading take the bar from 0 to 1.
                _progress += 0.1;
                PKDebugger.ConsoleOutput("[IMAGE] (***) Bilde laster.....");
                progressBaren.Progress = _progress;
                regNrLabel.Text = i18n.Tekst("LOADING_IMAGE");
                bildelasteindikator.IsVisible = true;
                bildelasteindikator.IsEnabled = true;
                bildelasteindikator.IsRunning = true;
                progressBaren.IsVisible = true;
            }
            else
            {
                // Once loading stops, the indicators are hidden and the label returns to the regnr
                // title.
                PKDebugger.ConsoleOutput("[IMAGE] (***) FERDIG LASTET BILDE !");
                bildelasteindikator.IsVisible = false;
                bildelasteindikator.IsEnabled = false;
                bildelasteindikator.IsRunning = false;
                regNrLabel.Text = _title;
                progressBaren.IsVisible = false;
            }
        }
    }
}
