// Stand-in for the Acr.UserDialogs package: the loading indicator, alerts and success/error notes
// are written to the host's text screen (UserDialogs.Screen, by default the console).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        IProgressDialog Loading(string title = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        void ShowSuccess(string message);
        void ShowError(string message);
    }

    public static class UserDialogs
    {
        /// <summary>
        /// Where the dialogs are shown; the host sets its text screen here.
        /// </summary>
        public static TextWriter Screen { get; set; } = Console.Out;

        /// <summary>
        /// The loading text shown now, or null; the host shows it with the page.
        /// </summary>
        public static string LoadingText { get; set; }

        public static IUserDialogs Instance { get; set; } = new TextUserDialogs();

        internal static void Write(string line)
        {
            Screen?.WriteLine(line);
        }
    }

    /// <summary>
    /// The dialogs as lines on the text screen.
    /// </summary>
    class TextUserDialogs : IUserDialogs
    {
        public void ShowLoading(string title = null)
        {
            UserDialogs.LoadingText = title ?? "";
            UserDialogs.Write("[loading] " + title);
        }

        public void HideLoading()
        {
            if (UserDialogs.LoadingText == null)
                return;
            UserDialogs.LoadingText = null;
            UserDialogs.Write("[loading done]");
        }

        public IProgressDialog Loading(string title = null)
        {
            ShowLoading(title);
            return new ProgressDialog(this);
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            UserDialogs.Write("[alert] " + (string.IsNullOrEmpty(title) ? "" : title + ": ") + message + (string.IsNullOrEmpty(okText) ? "" : " [" + okText + "]"));
            return Task.CompletedTask;
        }

        public void ShowSuccess(string message)
        {
            UserDialogs.Write("[success] " + message);
        }

        public void ShowError(string message)
        {
            UserDialogs.Write("[error] " + message);
        }

        class ProgressDialog : IProgressDialog
        {
            readonly TextUserDialogs owner;

            public ProgressDialog(TextUserDialogs owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                owner.HideLoading();
            }
        }
    }
}
