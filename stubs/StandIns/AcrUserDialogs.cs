// Stand-in for Acr.UserDialogs (not served by NuGet here): alerts, the loading overlay, action
// sheets and prompts go to the phone's screen (Phone), which the host shows and answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StandIns;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }
    public enum InputType { Default, Name, Number, Password, Email, Phone }

    public class ActionSheetOption
    {
        public string Text { get; set; }
        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public ActionSheetOption Cancel { get; set; }
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption { Text = text, Action = action });
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption { Text = text ?? "Cancel", Action = action };
            return this;
        }
    }

    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Text { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public string Placeholder { get; set; }
        public InputType InputType { get; set; }
        public Action<PromptResult> OnAction { get; set; }
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IDisposable ActionSheet(ActionSheetConfig config);
        IDisposable Prompt(PromptConfig config);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        class Nothing : IDisposable { public void Dispose() { } }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Phone.Report("alert: " + (title == null ? "" : title + ": ") + message);
            return new Nothing();
        }

        public void ShowLoading(string title = null, MaskType? maskType = null) => Phone.Loading = title ?? "";

        public void HideLoading() => Phone.Loading = null;

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            Phone.Ask(config.Title, null, config.Cancel?.Text, config.Options.Select(o => o.Text).ToArray()).ContinueWith(answer =>
            {
                var chosen = config.Options.FirstOrDefault(o => o.Text == answer.Result) ?? config.Cancel;
                chosen?.Action?.Invoke();
            }, TaskContinuationOptions.ExecuteSynchronously);
            return new Nothing();
        }

        public IDisposable Prompt(PromptConfig config)
        {
            PromptAsync(config).ContinueWith(answer => config.OnAction?.Invoke(answer.Result), TaskContinuationOptions.ExecuteSynchronously);
            return new Nothing();
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            // The cancel token and InputType are ignored, so cancelling the token does not close
            // the prompt, as it does in Acr.UserDialogs.
            string text = await Phone.Ask(config.Title, config.Message ?? config.Placeholder, config.CancelText);
            return new PromptResult { Ok = text != null, Text = text ?? "" };
        }
    }
}
