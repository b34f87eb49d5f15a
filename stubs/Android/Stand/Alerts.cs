// Stand-in plumbing, not an Android API: the alert dialogs Android would show for the app's
// DisplayAlert / DisplayPromptAsync / DisplayActionSheet, kept until the phone answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Stand
{
    public static class Alerts
    {
        static readonly List<OpenAlert> open = new List<OpenAlert>();
        // MessagingCenter keeps its subscribers weakly: this one must live as long as the app.
        static readonly object me = new object();

        /// <summary>Oldest first; answered ones are removed.</summary>
        public static IReadOnlyList<OpenAlert> Open
        {
            get { lock (open) return open.ToList(); }
        }

        /// <summary>Called by Forms.Init: a page's alert, prompt and action sheet messages become dialogs.</summary>
        internal static void Listen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(me, Page.AlertSignalName, (page, a) =>
                // An alert with only a cancel button ("OK") answers false whichever way it closes.
                Add(new OpenAlert(a.Title, a.Message, a.Accept, a.Cancel, false, null, (ok, text) => a.SetResult(ok && a.Accept != null))));
            MessagingCenter.Subscribe<Page, PromptArguments>(me, Page.PromptSignalName, (page, a) =>
                Add(new OpenAlert(a.Title, a.Message, a.Accept, a.Cancel, true, null, (ok, text) => a.SetResult(ok ? text ?? a.InitialValue ?? "" : null))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(me, Page.ActionSheetSignalName, (page, a) =>
            {
                var buttons = (a.Destruction == null ? a.Buttons : new[] { a.Destruction }.Concat(a.Buttons)).ToArray();
                Add(new OpenAlert(a.Title, null, null, a.Cancel, false, buttons, (ok, text) => a.SetResult(ok ? text : a.Cancel)));
            });
        }

        static void Add(OpenAlert alert)
        {
            lock (open) open.Add(alert);
        }

        internal static void Remove(OpenAlert alert)
        {
            lock (open) open.Remove(alert);
        }
    }

    public class OpenAlert
    {
        readonly Action<bool, string> answer;

        internal OpenAlert(string title, string message, string accept, string cancel, bool isPrompt, string[] buttons, Action<bool, string> answer)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            IsPrompt = isPrompt;
            Buttons = buttons;
            this.answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public bool IsPrompt { get; }

        /// <summary>An action sheet's buttons (its destruction button first); null for alerts and prompts.</summary>
        public string[] Buttons { get; }

        /// <summary>Taps the accept (true) or cancel (false) button; a prompt accepted keeps its initial text.</summary>
        public void Answer(bool accept) => Close(accept, null);

        /// <summary>A prompt's typed text, confirmed (null = cancel), or the action sheet's button tapped.</summary>
        public void AnswerText(string text) => Close(text != null, text);

        void Close(bool accept, string text)
        {
            Alerts.Remove(this);
            // The app's awaiting code goes on on the main thread, as after a tap on Android.
            Phone.OnMain(() => answer(accept, text), later: true);
        }
    }
}
