// Stand-in for the phone's screen: it shows the top page as text, each visible element numbered,
// and carries out a user's taps and typing on them as the renderers would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Plugin.Badge.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TalsaliaHost
{
    public class Screen
    {
        public readonly List<(string Text, object Target)> Items = new List<(string, object)>();
        public string Title { get; private set; }

        /// <summary>The pages shown, outermost first: a popup, else the top modal page or the main page, then their current pages.</summary>
        public static List<Page> Chain(bool popups = true)
        {
            var chain = new List<Page>();
            Page page = popups ? PopupNavigation.Instance.PopupStack.LastOrDefault() : null;
            page ??= Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application.Current?.MainPage;
            while (page != null)
            {
                chain.Add(page);
                page = page is NavigationPage nav ? nav.CurrentPage : page is TabbedPage tabs ? tabs.CurrentPage : null;
            }
            return chain;
        }

        public static Page TopPage(bool popups = true) => Chain(popups).LastOrDefault();

        public static Screen Capture()
        {
            var screen = new Screen();
            var chain = Chain();
            var top = chain.LastOrDefault();
            screen.Title = top?.Title ?? "";
            foreach (var page in chain)
            {
                if (page is TabbedPage tabs)
                    foreach (var tab in tabs.Children)
                    {
                        string badge = TabBadge.GetBadgeText(tab);
                        screen.Add("tab: " + tab.Title + (string.IsNullOrEmpty(badge) ? "" : " (" + badge + ")") + (tab == tabs.CurrentPage ? " *" : ""), tab);
                    }
                if (!(page is NavigationPage))
                    foreach (var item in page.ToolbarItems)
                        screen.Add("toolbar [" + (string.IsNullOrEmpty(item.Text) ? item.IconImageSource?.ToString().Replace("File: ", "") : item.Text) + "]", item);
            }
            if (top is ContentPage content)
                screen.Visit(content.Content);
            return screen;
        }

        void Add(string text, object target) => Items.Add((text, target));

        static string Texts(Element element) => string.Join(" | ", element.LogicalChildren.Count == 0 && element is Label l ? new[] { LabelText(l) } :
            Descendants(element).OfType<Label>().Where(x => x.IsVisible).Select(LabelText).Where(t => !string.IsNullOrWhiteSpace(t)));

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }

        /// <summary>The pictures a row shows (its icon, a tick), after its texts.</summary>
        static string Images(Element element) => string.Concat(Descendants(element).OfType<Image>().Where(i => i.IsVisible && i.Source != null).Select(i => " [" + Source(i.Source) + "]"));

        static string LabelText(Label label) => (label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text)?.Replace("\r", "").Replace("\n", " ");

        void Visit(View view)
        {
            if (view == null || !view.IsVisible)
                return;
            if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                string texts = Texts(view);
                Add("[" + (view is Image image ? Source(image.Source) : texts) + "]", view);
                return;
            }
            switch (view)
            {
                case Label label:
                    if (!string.IsNullOrWhiteSpace(LabelText(label))) Add(LabelText(label), label);
                    break;
                case Button button:
                    Add("[" + button.Text + "]", button);
                    break;
                case ImageButton imageButton:
                    Add("[" + Source(imageButton.Source) + "]", imageButton);
                    break;
                case Image image:
                    Add("image: " + Source(image.Source), image);
                    break;
                case Entry entry:
                    Add("entry" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")") + ": " +
                        (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text), entry);
                    break;
                case Editor editor:
                    Add("editor: " + editor.Text, editor);
                    break;
                case Switch toggle:
                    Add("switch: " + (toggle.IsToggled ? "on" : "off"), toggle);
                    break;
                case Picker picker:
                    Add("picker" + (string.IsNullOrEmpty(picker.Title) ? "" : " " + picker.Title) + ": " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "-") +
                        "  (" + string.Join(", ", picker.Items.Select((t, i) => i + " " + t)) + ")", picker);
                    break;
                case Slider slider:
                    Add("slider: " + Math.Round(slider.Value) + " (" + slider.Minimum + ".." + slider.Maximum + ")", slider);
                    break;
                case ProgressBar progress:
                    Add("progress: " + Math.Round(progress.Progress * 100) + "%", progress);
                    break;
                case Map map:
                    Add("map" + (map.VisibleRegion == null ? "" : " at " + Pos(map.VisibleRegion.Center)) +
                        (map.MapElements.Count > 0 ? ", " + string.Join(", ", map.MapElements.OfType<Polygon>().Select(p => "area of " + p.Geopath.Count + " points")) : ""), map);
                    foreach (var pin in map.Pins.ToList())
                        Add("pin: " + pin.Label + (string.IsNullOrEmpty(pin.Address) ? "" : " - " + pin.Address) + " at " + Pos(pin.Position), pin);
                    break;
                case ListView list:
                    if (list.IsPullToRefreshEnabled)
                        Add("list (pull to refresh)" + (list.IsRefreshing ? " refreshing" : ""), list);
                    var cells = list.TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                        Cell(cells[i], list);
                    break;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                            Add("== " + section.Title, section);
                        foreach (var cell in section)
                            Cell(cell, table);
                    }
                    break;
                case ContentView contentView:
                    Visit(contentView.Content);
                    break;
                case ScrollView scroll:
                    Visit(scroll.Content);
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children.ToList())
                        Visit(child);
                    break;
                case Layout other:
                    foreach (var child in other.Children.OfType<View>().ToList())
                        Visit(child);
                    break;
            }
        }

        void Cell(Cell cell, View owner)
        {
            // A disabled ViewCell row is left off the screen here; on Android a disabled row is
            // still drawn and only refuses taps. Disabled cells of the other kinds are still
            // listed.
            if (!cell.IsEnabled && cell is ViewCell) return;
            switch (cell)
            {
                case SwitchCell switchCell:
                    Add(switchCell.Text + ": " + (switchCell.On ? "on" : "off"), cell);
                    break;
                case EntryCell entryCell:
                    Add(entryCell.Label + ": " + entryCell.Text, cell);
                    break;
                case TextCell textCell:
                    Add("row: " + textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " - " + textCell.Detail), cell);
                    break;
                case ViewCell viewCell when viewCell.View != null && viewCell.View.IsVisible:
                    Add("row: " + Texts(viewCell.View) + Images(viewCell.View), cell);
                    break;
            }
            Owners[cell] = owner;
        }

        readonly Dictionary<Cell, View> Owners = new Dictionary<Cell, View>();

        static string Source(ImageSource source) => source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : "image";

        static string Pos(Position p) => p.Latitude.ToString("0.#####", CultureInfo.InvariantCulture) + " " + p.Longitude.ToString("0.#####", CultureInfo.InvariantCulture);

        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine("=== " + Title + " ===");
            for (int i = 0; i < Items.Count; i++)
                text.AppendLine((i + 1).ToString().PadLeft(3) + ". " + Items[i].Text);
            return text.ToString();
        }

        static readonly MethodInfo cellTapped = typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>Carries out one user command on element n (1-based) of this screen; false when it does not apply.</summary>
        public bool Do(string verb, int n, string argument)
        {
            if (n < 1 || n > Items.Count)
                return false;
            object target = Items[n - 1].Target;
            switch (verb, target)
            {
                // Buttons, image buttons, gesture views, switches, entries and editors take taps
                // and text here even when IsEnabled is false, which Android's controls refuse.
                case ("tap", Button button): button.SendClicked(); return true;
                case ("tap", ImageButton imageButton): imageButton.SendClicked(); return true;
                case ("tap", ToolbarItem toolbar): ((IMenuItemController)toolbar).Activate(); return true;
                case ("tap", Page tab): ((TabbedPage)tab.Parent).CurrentPage = tab; return true;
                case ("tab", Page tab): ((TabbedPage)tab.Parent).CurrentPage = tab; return true;
                case ("tap", Pin pin): pin.SendMarkerClick(); return true;
                case ("tap", SwitchCell switchCell): switchCell.On = !switchCell.On; return true;
                case ("toggle", SwitchCell switchCell): switchCell.On = !switchCell.On; return true;
                case ("tap", Cell cell):
                    if (Owners[cell] is ListView list)
                        list.NotifyRowTapped(list.TemplatedItems.IndexOf(cell), cell);
                    else
                        cellTapped.Invoke(cell, null);
                    return true;
                // Every TapGestureRecognizer fires once, whatever its NumberOfTapsRequired, so a
                // double-tap recognizer fires on a single tap here, unlike on Android.
                case ("tap", View view) when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return true;
                case ("toggle", Switch toggle): toggle.IsToggled = !toggle.IsToggled; return true;
                // The whole text is set in one step, so TextChanged fires once rather than once
                // per key, and Completed is never raised as the keyboard's done key would raise
                // it.
                case ("type", Entry entry): entry.Text = argument; return true;
                case ("type", EntryCell entryCell): entryCell.Text = argument; return true;
                case ("type", Editor editor): editor.Text = argument; return true;
                case ("pick", Picker picker): picker.SelectedIndex = int.Parse(argument); return true;
                case ("set", Slider slider): slider.Value = double.Parse(argument, CultureInfo.InvariantCulture); return true;
                case ("refresh", ListView refreshed): refreshed.BeginRefresh(); return true;
            }
            return false;
        }
    }
}
