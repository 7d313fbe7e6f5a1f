// Stand-in for Rg.Plugins.Popup (not served by NuGet here): popup pages and the popup stack, which
// the phone's host shows on top of the app's pages. There is no animation to run, so each
// animation hook is called once, in the order the real stack calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    public interface IPopupAnimation { }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool AndroidTalkbackAccessibilityWorkaround { get; set; }
        public IPopupAnimation Animation { get; set; }

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        internal void AppearingAnimationBegin() => OnAppearingAnimationBegin();
        internal Task AppearingAnimationEnd() => OnAppearingAnimationEndAsync();
        internal Task DisappearingAnimationBegin() => OnDisappearingAnimationBeginAsync();

        /// <summary>A tap outside the popup's content; closes it when the page says so.</summary>
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                await Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        event EventHandler<PopupPage> Pushed;
        event EventHandler<PopupPage> Popped;
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();
        public IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToList(); } }
        public event EventHandler<PopupPage> Pushed;
        public event EventHandler<PopupPage> Popped;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (stack) stack.Add(page);
            page.AppearingAnimationBegin();
            Pushed?.Invoke(this, page);
            await page.AppearingAnimationEnd();
        }

        /// <summary>
        /// With an empty stack this does nothing, whereas Rg.Plugins.Popup throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Task PopAsync(bool animate = true) => PopupStack.LastOrDefault() is PopupPage top ? RemovePageAsync(top, animate) : Task.CompletedTask;

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack.Reverse())
                await RemovePageAsync(page, animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            // A page that is not on the stack is ignored quietly, whereas Rg.Plugins.Popup throws
            // InvalidOperationException. The animate argument is never read.
            lock (stack)
                if (!stack.Remove(page))
                    return;
            await page.DisappearingAnimationBegin();
            Popped?.Invoke(this, page);
        }
    }
}
