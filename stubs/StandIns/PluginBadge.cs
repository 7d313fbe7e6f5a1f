// Stand-in for Xam.Plugin.Badge (not served by NuGet here): keeps a tab's badge text, which the
// phone's host shows beside the tab's title.
using Xamarin.Forms;

namespace Plugin.Badge.Abstractions
{
    public static class TabBadge
    {
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.CreateAttached("BadgeText", typeof(string), typeof(TabBadge), "");
        public static string GetBadgeText(BindableObject view) => (string)view.GetValue(BadgeTextProperty);
        public static void SetBadgeText(BindableObject view, string value) => view.SetValue(BadgeTextProperty, value);
    }
}
