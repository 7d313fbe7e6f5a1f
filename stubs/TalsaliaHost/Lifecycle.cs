// Stand-in for the renderers' part in the page lifecycle: Xamarin.Forms leaves it to them to tell
// a page that it appears or disappears when it is pushed, popped, shown modally or selected as a
// tab. Container pages pass it on to their current page themselves.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace TalsaliaHost
{
    static class Lifecycle
    {
        static readonly HashSet<Page> watched = new HashSet<Page>();
        static Application app;

        public static void Attach(Application application)
        {
            app = application;
            app.PageAppearing += (s, page) => { Watch(page); if (page is ContentPage) Platform.Current.Print("~ " + page.Title); };
            app.ModalPushed += (s, e) => { Under(e.Modal)?.SendDisappearing(); e.Modal.SendAppearing(); };
            app.ModalPopped += (s, e) => { e.Modal.SendDisappearing(); Under(e.Modal).SendAppearing(); };
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(app.MainPage); };
        }

        public static void Show(Page page) => page?.SendAppearing();

        /// <summary>The page a modal page covers, or covered before it was popped.</summary>
        static Page Under(Page modal)
        {
            var stack = app.MainPage.Navigation.ModalStack;
            int i = stack.ToList().IndexOf(modal);
            if (i < 0) i = stack.Count;
            return i > 0 ? stack[i - 1] : app.MainPage;
        }

        static bool Visible(Page page) => Screen.Chain(false).Contains(page);

        static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        public static void Watch(Page page)
        {
            if (!watched.Add(page))
                return;
            // A renderer enables a page once it is shown; its alerts and action sheets wait till then.
            platformEnabled.SetValue(page, true);
            if (page is NavigationPage nav)
            {
                nav.Pushed += (s, e) => { if (Visible(nav)) { nav.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault()?.SendDisappearing(); e.Page.SendAppearing(); } };
                nav.Popped += (s, e) => { e.Page.SendDisappearing(); if (Visible(nav)) nav.CurrentPage.SendAppearing(); };
                nav.PoppedToRoot += (s, e) => { foreach (var p in ((PoppedToRootEventArgs)e).PoppedPages) p.SendDisappearing(); if (Visible(nav)) nav.CurrentPage.SendAppearing(); };
            }
            if (page is TabbedPage tabs)
            {
                Page current = tabs.CurrentPage;
                tabs.CurrentPageChanged += (s, e) =>
                {
                    current?.SendDisappearing();
                    current = tabs.CurrentPage;
                    if (Visible(tabs)) current?.SendAppearing();
                };
            }
        }
    }
}
