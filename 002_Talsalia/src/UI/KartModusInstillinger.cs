/*
 * Shows a settings page for the map mode. Every switch and slider takes its starting value from a
 * matching `Globals` field. Its change handler writes each new value straight back to that field.
 * The three sliders round to whole kilometres and update a label beside them. When the page leaves
 * the screen, `ServerKommunikasjon.LagreSettings(null)` is called. A label tells the user that a
 * restart is needed for the changes to take effect.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

using Talsalia;

using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;

namespace Talsalia.UI
{
    public class KartModusInstillinger : ContentPage
    {
       /// <summary>
       /// The switch cells. Each one is tied by its own `OnChanged` handler to one `Globals` flag.
       /// `visKontrollFramme` is a plain `SwitchCell`; the others are `CustomSwitchCell`.
       /// </summary>
       public CustomSwitchCell visSpeedometer;
       public SwitchCell visKontrollFramme;
       public CustomSwitchCell visBotesatser;
       public CustomSwitchCell visFartsgrense;
       public CustomSwitchCell brukGamlePins;
       public CustomSwitchCell visSted;
       public CustomSwitchCell kartFolgEtter;

        /// <summary>
        /// `visningSlider` edits `Globals.Visningsradius` over 0 to 100. `checkpointAheadDistance`
        /// edits `MaxDistanceToCheckpointAhead` over 0 to 20. `VarslingSliderz` edits `gps_radius`
        /// over 0 to 100.
        /// </summary>
        public Slider visningSlider;
        public Slider checkpointAheadDistance;
        public Slider VarslingSliderz;
        /// <summary>
        /// These labels show the current slider values as "N km". The slider handlers rewrite them.
        /// </summary>
        public Label currentVisningRadius;
        public Label currentCPaheadDistance;

        /// <summary>
        /// The controls are built and filled from `Globals` first, then the layout is put together,
        /// and the event handlers are attached last. So putting in the starting values does not run
        /// any handler or write back to `Globals`.
        /// </summary>
        public KartModusInstillinger()
        {
            visSpeedometer = new CustomSwitchCell()
            {
                Text = i18n.Tekst("SHOW_SPEEDOMETER")
            };

            visKontrollFramme = new SwitchCell()
            {
                Text = i18n.Tekst("SHOW_CHECKPOINT_AHEAD")
            };

            visBotesatser = new CustomSwitchCell()
            {
                Text = i18n.Tekst("SHOW_TICKET_RATES")
            };

            visFartsgrense = new CustomSwitchCell()
            {
                Text = i18n.Tekst("SHOW_SPEEDLIMIT")
            };

            brukGamlePins = new CustomSwitchCell()
            {
                Text = i18n.Tekst("USE_OLD_PINS")
            };

            visSted = new CustomSwitchCell()
            {
                Text = i18n.Tekst("SHOW_LOCATION")
            };

            kartFolgEtter = new CustomSwitchCell()
            {
                Text = i18n.Tekst("MAP_FOLLOW")
            };

            // `Value` is set in the initializer, before `ValueChanged` is hooked up, so loading
            // the stored radius does not trigger the rounding handler.
            visningSlider = new Slider() { HorizontalOptions = LayoutOptions.FillAndExpand, Minimum = 0, Maximum = 100, Value = Convert.ToDouble(Globals.Visningsradius) };
            // This slider has a smaller range (0 to 20) than the other two.
            checkpointAheadDistance = new Slider() { HorizontalOptions = LayoutOptions.FillAndExpand, Minimum = 0, Maximum = 20, Value = Convert.ToDouble(Globals.MaxDistanceToCheckpointAhead) };
            // Drives the notification radius stored in `Globals.gps_radius`.
            VarslingSliderz = new Slider() { HorizontalOptions = LayoutOptions.FillAndExpand, Minimum = 0, Maximum = 100, Value = Convert.ToDouble(Globals.gps_radius) };

            // Starting text comes straight from the stored value. For example, `Visningsradius` 25
            // shows "25 km".
            currentVisningRadius = new Label()
            {
                Text = $"{Globals.Visningsradius} km",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Globals.TekstFarge,
            };

            currentCPaheadDistance = new Label()
            {
                Text = $"{Globals.MaxDistanceToCheckpointAhead} km",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge,
            };


            BackgroundColor = Globals.BakgrunnsFarge;
            BackgroundImageSource = Globals.BACKGROUND_IMG;
            // Copies the stored flags into the switches before their handlers are attached. Note
            // that `visSted` reflects `Globals.VisKomFylke`.
            visSpeedometer.On = Globals.VisSpeedometer;
            visFartsgrense.On = Globals.VisFartsgrense;
            visBotesatser.On = Globals.VisBotesatser;
            brukGamlePins.On = Globals.BrukGamlePins;
            visSted.On = Globals.VisKomFylke;
            kartFolgEtter.On = Globals.KartFolgEtter;
            visKontrollFramme.On = Globals.CheckpointAheadEnabled;

            Title = i18n.Tekst("MAP_MODE_SETTINGS");

            // The table holds the switch section. It becomes the first child of the scrolling
            // stack, above the slider blocks.
            TableView tableView = new TableView
            {
                BackgroundColor = Globals.BakgrunnsFarge
            };

            TableRoot root = new TableRoot();

            // Added last in the stack, below all the sliders.
            Label restart = new Label()
            {
                Text = i18n.Tekst("RESTART_TO_TAKE_EFFECT"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Globals.TekstFarge
            };

            tableView.Root = root;

            Label labelVarselR = new Label()
            {
                Text = i18n.Tekst("NOTIFICATION_RADIUS_IN_KM") + ":",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge,
            };

            Label cpAheadLabel = new Label()
            {
                Text = i18n.Tekst("CHECKPOINT_AHEAD_DISTANCE") + ":",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge,

            };

            Label wAheadLabel = new Label()
            {
                Text = i18n.Tekst("WHAT_IS_CP_AHEAD_DISTANCE") + ":",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge,
            };

            Label whatIsRadius = new Label()
            {
                Text = i18n.Tekst("WHAT_IS_NOTIFICATION_RADIUS"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge
            };

            // A local label, captured by the `VarslingSliderz` lambda, which updates its text.
            Label vRadiusRadius = new Label()
            {
                Text = $"{Globals.gps_radius} km",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge
            };

            Label currentMapVisualizationRadius = new Label()
            {
                Text = i18n.Tekst("MAP_CHECKPOINT_IN_RADIUS") + ":",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge,
            };

            Label whatIsMapRadius = new Label()
            {
                Text = i18n.Tekst("WHAT_IS_MAP_RADIUS"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Globals.TekstFarge
            };

            var scrollView = new ScrollView();

            var s = new StackLayout();

            // The order here is the on-screen order of the switches, with checkpoint-ahead first.
            var tableSection_Main = new TableSection()
            {
                visKontrollFramme,
                visSpeedometer,
                visBotesatser,
                visFartsgrense,
                visSted,
                brukGamlePins,
                kartFolgEtter,

            };

            tableSection_Main.TextColor = Color.FromRgb(58, 154, 218);
            tableSection_Main.Title = "General Settings";

            root.Add(tableSection_Main);

            
            s.Children.Add(tableView);

            // The map radius block: a heading, an explanation, the current value and the slider.
            // `slideLayout2` and `slideLayout3` follow the same pattern for the notification
            // radius and the checkpoint-ahead distance.
            var slideLayout = new StackLayout
            {
                BackgroundColor = Globals.BakgrunnsFarge,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Children =
                {
                    currentMapVisualizationRadius,
                    whatIsMapRadius,
                    currentVisningRadius,
                    visningSlider
                }
            };

            var slideLayout3 = new StackLayout
            {
                BackgroundColor = Globals.BakgrunnsFarge,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Children =
                        {
                        cpAheadLabel,
                        wAheadLabel,
                        currentCPaheadDistance,
                        checkpointAheadDistance
                }
            };

            var slideLayout2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    labelVarselR,
                    whatIsRadius,
                    vRadiusRadius,
                    VarslingSliderz,
                }
            };

            // Rounds to a whole number with `Math.Round`'s default to-even rule. For example, 12.6
            // stores 13 and shows "13 km", while 2.5 stores 2. The same rounding is repeated for
            // the label, so the stored value and the text agree.
            VarslingSliderz.ValueChanged += async (sender, e) =>
            {
                var newStep = Math.Round(e.NewValue);
                Globals.gps_radius = (int)newStep;
                vRadiusRadius.Text = Math.Round(e.NewValue).ToString() + " km";

            };

            // The other two sliders use the named handlers below, which follow the same
            // round-store-label steps.
            visningSlider.ValueChanged += VisningSlider_ValueChanged;
            checkpointAheadDistance.ValueChanged += CheckpointAheadDistance_ValueChanged;
  

            // The blocks appear in add order: map radius, then notification radius, then
            // checkpoint-ahead distance, then the restart notice.
            s.Children.Add(slideLayout);
            s.Children.Add(slideLayout2);
            s.Children.Add(slideLayout3);
            s.Children.Add(restart);
     

            // The frame wraps a scroll view so that the switches and all three slider blocks can
            // be scrolled when they are taller than the screen.
            Frame frame = new Frame
            { 
                CornerRadius = 10,
                Opacity = 0.9,
                HasShadow = false,
                BackgroundColor = Globals.BakgrunnsFarge
            };
            scrollView.Content = s;
            frame.Content = scrollView;


            var stack = new StackLayout();
            stack.Children.Add(frame);

            stack.Padding = new Thickness(20, 20);
            stack.VerticalOptions = LayoutOptions.FillAndExpand;
            Content = stack;
      

          
            visBotesatser.OnChanged += VisBotesatser_OnChanged;
            visSted.OnChanged += VisSted_OnChanged;
            visSpeedometer.OnChanged += VisSpeedometer_OnChanged;
            visFartsgrense.OnChanged += VisFartsgrense_OnChanged;
            kartFolgEtter.OnChanged += KartFolgEtter_OnChanged;
            brukGamlePins.OnChanged += BrukGamlePins_OnChanged;
            visKontrollFramme.OnChanged += VisKontrollFramme_OnChanged;
   
        }

        /// <summary>
        /// Mirrors the switch into `Globals.CheckpointAheadEnabled`. It reads the cell's `On`
        /// rather than `e.Value`.
        /// </summary>
        private void VisKontrollFramme_OnChanged(object sender, ToggledEventArgs e)
        {
            if (visKontrollFramme.On)
            {
                Globals.CheckpointAheadEnabled = true;
            }
            else
            {
                Globals.CheckpointAheadEnabled = false;
            }
        }

        /// <summary>
        /// Stores the rounded distance and updates its label. For example, 7.4 becomes 7 and shows
        /// "7 km".
        /// </summary>
        private void CheckpointAheadDistance_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var newStep = Math.Round(e.NewValue);
            Globals.MaxDistanceToCheckpointAhead = (int)newStep;
            currentCPaheadDistance.Text = Math.Round(e.NewValue).ToString() + " km";
        }

        /// <summary>
        /// Same steps for the map radius: 48.7 stores 49 into `Globals.Visningsradius`.
        /// </summary>
        private void VisningSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var newStep = Math.Round(e.NewValue);
            Globals.Visningsradius = (int)newStep;
            currentVisningRadius.Text = Math.Round(e.NewValue).ToString() + " km";
        }

        /// <summary>
        /// Runs each time the page leaves the screen. It hands off to `LagreSettings` with a null
        /// argument after the handlers have already updated `Globals` one by one.
        /// </summary>
        protected override async void OnDisappearing()
        {

            ServerKommunikasjon serverK = new ServerKommunikasjon();
            serverK.LagreSettings(null);
            return;
        }

        /// <summary>
        /// Sets `Globals.VisFartsgrense` and logs the new state through `PKDebugger`.
        /// </summary>
        private void VisFartsgrense_OnChanged(object sender, ToggledEventArgs e)
        {
            if (visFartsgrense.On)
            {
                Globals.VisFartsgrense = true;
                PKDebugger.ConsoleOutput("VisFartsgrense = TRUE");

            }
            else
            {
                Globals.VisFartsgrense = false;
                PKDebugger.ConsoleOutput("VisFartsgrense = FALSE");
            }
        }

        /// <summary>
        /// Sets `Globals.KartFolgEtter` to the switch state, without logging.
        /// </summary>
        private void KartFolgEtter_OnChanged(object sender, ToggledEventArgs e)
        {
            if (kartFolgEtter.On)
            {
                Globals.KartFolgEtter = true;

            }
            else
            {
                Globals.KartFolgEtter = false;

            }
        }

        /// <summary>
        /// Sets `Globals.BrukGamlePins` to the switch state.
        /// </summary>
        private void BrukGamlePins_OnChanged(object sender, ToggledEventArgs e)
        {
            if (brukGamlePins.On)
            {
                Globals.BrukGamlePins = true;
            }
            else
            {
                Globals.BrukGamlePins = false;
            }
        }

        /// <summary>
        /// Sets `Globals.VisBotesatser` and logs the change.
        /// </summary>
        private void VisBotesatser_OnChanged(object sender, ToggledEventArgs e)
        {
            if (visBotesatser.On)
            {
                Globals.VisBotesatser = true;
                PKDebugger.ConsoleOutput("VisBotesatser = TRUE");

            }
            else
            {
                Globals.VisBotesatser = false;
                PKDebugger.ConsoleOutput("VisBotesatser = FALSE");
            }
        }

        /// <summary>
        /// Sets `Globals.VisSpeedometer` and logs the change.
        /// </summary>
        private void VisSpeedometer_OnChanged(object sender, ToggledEventArgs e)
        {
            if (visSpeedometer.On)
            {
                Globals.VisSpeedometer = true;
                PKDebugger.ConsoleOutput("VisSpeedometer = TRUE");

            }
            else
            {
                Globals.VisSpeedometer = false;
                PKDebugger.ConsoleOutput("VisSpeedometer = FALSE");
            }
        }

        /// <summary>
        /// The `visSted` switch drives the `Globals.VisKomFylke` flag. The log text uses the name
        /// "Vissted".
        /// </summary>
        private void VisSted_OnChanged(object sender, ToggledEventArgs e)
        {
            if (visSted.On)
            {
                Globals.VisKomFylke = true;
                PKDebugger.ConsoleOutput("Vissted = TRUE");

            }
            else
            {
                Globals.VisKomFylke = false;
                PKDebugger.ConsoleOutput("Vissted = FALSE");
            }
        }
    }
}
