/*
 * Lets the user draw a map area by tapping points on a Xamarin.Forms map, then saves it to a
 * server as a text polygon. The constructor builds the map and a row with a clear button and a
 * save button. For an existing map (_kartid not 0), it asks srvKomm for the stored points, and
 * KartPolygons_Hentet draws them; otherwise it centres on the GPS position. Each tap adds a point
 * to mapPoly's Geopath and drops a pin, but for an existing map only after the clear button has
 * set rensk_pushed. Save turns Geopath into a closed POLYGON string and either creates a map under
 * a prompted name or updates the current one.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Acr.UserDialogs;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Talsalia.KartEditor
{
    public class MineKart_Editor : ContentPage
    {
        private ServerKommunikasjon srvKomm;
        private Map kartet;
        /// <summary>
        /// The polygon being edited; clearing replaces this instance, so handlers read the field
        /// each time instead of keeping a reference to the old object.
        /// </summary>
        private Polygon mapPoly;
        private List<Pin> polygonPins;

        /// <summary>
        /// Stays false until the clear button is pressed; for an existing map it gates
        /// Kartet_MapClicked, and nothing on this page sets it back to false.
        /// </summary>
        private bool rensk_pushed;

        /// <summary>
        /// 0 means a new map; any other value is the id of a stored map to load and later update.
        /// </summary>
        private int _kartid;

        public MineKart_Editor(int KartID)
        {
            srvKomm = new ServerKommunikasjon();
            kartet = new Map { IsShowingUser = false };
            mapPoly = new Polygon
            {
                StrokeColor = Color.FromHex("#1BA1E2"),
                FillColor = Color.FromHex("#881BA1E2"),
            };
            polygonPins = new List<Pin>();

            _kartid = KartID;

            BackgroundImageSource = Globals.BACKGROUND_IMG_W_TXT;
            

            Button lagreKnapp, renskAltKnapp;

            renskAltKnapp = new Button
            {
                BackgroundColor = Color.Orange,
                Text = i18n.Tekst("CLEAR"),
                BorderRadius = 0,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = false
            };

            renskAltKnapp.Clicked += RenskAltKnapp_Clicked;


            lagreKnapp = new Button
            {
                BackgroundColor = Color.Orange,
                Text = i18n.Tekst("SAVE"),
                BorderRadius = 0,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = false
            };
            lagreKnapp.Clicked += LagreKnapp_Clicked;


            this.Title = Talsalia.Globals.gKartTappet.Name;



            StackLayout buttonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 1,
                BackgroundColor = Talsalia.Globals.BakgrunnsFarge,
                Children = {
                    renskAltKnapp,
                    lagreKnapp
                }
            };

            // Rows are split 90:10 by star sizing, so the map takes nine tenths of the height and
            // the button row the rest.
            Grid pageLayout = new Grid
            {
                BackgroundColor = Color.FromRgb(43, 132, 211),
                RowSpacing = 0,
                Padding = new Thickness(0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition{ Height = new GridLength(90, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(10, GridUnitType.Star) }
                }
            };

            pageLayout.Children.Add(kartet, 0, 0); // kolonne (x), rad (y)
            pageLayout.Children.Add(buttonLayout, 0, 1); // kolonne (x), rad (y)


            StackLayout it = new StackLayout
            {
                BackgroundColor = Talsalia.Globals.BakgrunnsFarge,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    pageLayout
                }
            };

            Content = it;


            if (_kartid == 0)
            {
                // zoom til vanlig
                kartet.MoveToRegion(
                           MapSpan.FromCenterAndRadius(
                               new Position(GPS_Systemet.HentLatitude(),GPS_Systemet.HentLongitude()), 
                               Distance.FromKilometers(100)
                           )
                        );
            } else
            {
                // The points arrive later in KartPolygons_Hentet, which also moves the map; until
                // then the map keeps its default region.
                srvKomm.HentKartPolygons(KartPolygons_Hentet, _kartid);
            }



            kartet.MapClicked += Kartet_MapClicked;
            
        }

        private async void LagreKnapp_Clicked(object sender, EventArgs e)
        {
            // The count is of tapped points only, since the closing point is added to the string
            // further down, so three or fewer taps are rejected.
            if (mapPoly.Geopath.Count < 4)
            {
                UserDialogs.Instance.Alert("Error: " + i18n.Tekst("MAP_SIZE_TOO_SMALL"));
                return;
            }
            

            // Builds the text form point by point as latitude, a space, then longitude, with
            // points separated by commas. Double.ToString follows the current culture, so a
            // decimal comma is turned into a point: 59,91 and 10,75 become "59.91 10.75,".
            String sqlPolyString = "POLYGON((";
            foreach (Position p in mapPoly.Geopath)
            {
                sqlPolyString += p.Latitude.ToString().Replace(",",".") + " " + p.Longitude.ToString().Replace(",", ".") + ",";
            }
            // Repeats the first point to close the ring: taps A, B, C, D give
            // POLYGON((A,B,C,D,A)).
            sqlPolyString += mapPoly.Geopath[0].Latitude.ToString().Replace(",", ".") + " " + mapPoly.Geopath[0].Longitude.ToString().Replace(",", ".");
            sqlPolyString += "))";

            PKDebugger.ConsoleOutput(sqlPolyString);

            if (_kartid == 0)
            {
                var text = await UserDialogs.Instance.PromptAsync(new PromptConfig
                {
                    Title = i18n.Tekst("ENTER_A_MAP_NAME")
                });

                // A name must be longer than three characters; a shorter one leaves the page as it
                // is, with nothing saved and no message.
                if (text.Text != "" && text.Text.Length > 3)
                {
                    // The reply is decrypted, and only the token before the first '|' is compared.
                    // On success the page is popped before the alert. A reply matching neither
                    // token shows nothing, and a failed download or decryption ends in the catch.
                    srvKomm.LagrePolygon(sqlPolyString, text.Text, (object s, DownloadStringCompletedEventArgs args) =>
                    {
                        LasteIndikator.SkjulIndikator();

                        try
                        {
                            string json = Krypto.AES_decrypt(args.Result);

                            if (json.Split('|')[0] == "KART_OPPRETTET")
                            {
                                Navigation.PopAsync();
                                UserDialogs.Instance.Alert(i18n.Tekst("MAP_WAS_SAVED"));
                            }

                            else if (json.Split('|')[0] == "ERROR")
                            {
                                UserDialogs.Instance.Alert(i18n.Tekst("COULD_NOT_CREATE_MAP"));
                            }
                        }
                        catch (Exception)
                        {
                            PKDebugger.ConsoleOutput("(EEE) Kan ikke opprette kart...");
                            UserDialogs.Instance.Alert(i18n.Tekst("COULD_NOT_CREATE_MAP"));
                        }
                    });
                }
            } else
            {
                // Updates use the same reply check, with KART_OPPRETTET also counting as success
                // here.
                srvKomm.OppdaterPolygon(sqlPolyString, _kartid, (object s, DownloadStringCompletedEventArgs args) =>
                {
                    LasteIndikator.SkjulIndikator();

                    try
                    {
                        string json = Krypto.AES_decrypt(args.Result);

                        if (json.Split('|')[0] == "KART_OPPRETTET")
                        {
                            UserDialogs.Instance.Alert(Talsalia.Globals.gKartTappet.Name + " " + i18n.Tekst("WAS_UPDATED"));
                        }

                        else if (json.Split('|')[0] == "ERROR")
                        {
                            UserDialogs.Instance.Alert(i18n.Tekst("COULD_NOT_CREATE_MAP"));
                        }
                    }
                    catch (Exception) { UserDialogs.Instance.Alert(i18n.Tekst("COULD_NOT_CREATE_MAP")); }
                });
            }


        }

        private void RenskAltKnapp_Clicked(object sender, EventArgs e)
        {
            // Unlocks tapping for an existing map.
            rensk_pushed = true;

            // Takes the drawn polygon and every pin off the map, then starts an empty polygon with
            // the same colours; the new one is only added to the map on the next tap.
            kartet.MapElements.Remove(mapPoly);
            kartet.Pins.Clear();
            mapPoly = null;
            mapPoly = new Polygon
            {
                StrokeColor = Color.FromHex("#1BA1E2"),
                FillColor = Color.FromHex("#881BA1E2"),
            };

        }

        private void Kartet_MapClicked(object sender, MapClickedEventArgs e)
        {
            
                if (_kartid != 0 && !rensk_pushed)
                {
                    UserDialogs.Instance.Alert("Vennligst rensk kartet før du gjør endringer!");
                    return;
                }

                // LEGG TIL KORDINATER I POLYGON
                mapPoly.Geopath.Add(e.Position);

                // Tegn polygon på kartet
                kartet.MapElements.Remove(mapPoly);
                // Removing and re-adding the polygon makes the map draw it again with the new
                // point; before the first tap the polygon is not on the map yet, so the removal
                // finds nothing.
                kartet.MapElements.Add(mapPoly);

                kartet.Pins.Add(new Pin
                {
                    Position = e.Position,
                    Label = ""
                });
                
            
        }

        private void KartPolygons_Hentet(object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string json = Krypto.AES_decrypt(e.Result);

                PKDebugger.ConsoleOutput("*** KartData: " + e.Result);

                // The decrypted reply is read as comma-separated points, each written "latitude
                // longitude"; "59.9 10.7,60.0 10.8" gives two positions. Parsing uses
                // InvariantCulture, so the decimal separator must be a point.
                string[] koordinater = json.Split(',');

                foreach (string lat_long in koordinater)
                {
                    string[] pos = lat_long.Split(' ');

                    mapPoly.Geopath.Add(new Position(Convert.ToDouble(pos[0], System.Globalization.CultureInfo.InvariantCulture),
                                                     Convert.ToDouble(pos[1], System.Globalization.CultureInfo.InvariantCulture)));
                }

                // Reached only if every point parsed; on any error the catch skips adding the
                // polygon, but points read before the error stay in Geopath.
                kartet.MapElements.Add(mapPoly);

            }
            catch (Exception)
            {
                PKDebugger.ConsoleOutput("(EEE) Oooops, vi har litt problemer med å hente polygonen med ID: " + _kartid.ToString());
            }

            // With no points, the map keeps its current region.
            if (mapPoly.Geopath.Count == 0)
                return;

            // Centres on the middle point by index, not on the geometric centre; with 5 points
            // that is Geopath[2], shown with a 50 km radius.
            kartet.MoveToRegion(
                        MapSpan.FromCenterAndRadius(
                            new Position(mapPoly.Geopath[mapPoly.Geopath.Count / 2].Latitude, mapPoly.Geopath[mapPoly.Geopath.Count / 2].Longitude),
                            Distance.FromKilometers(50)
                        )
                    );
        }
    }
}
