/*
 * Backs the About page: sets the page title and exposes a command that opens a fixed web page in
 * the system browser.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace lanreTor.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "About";
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://aka.ms/xamarin-quickstart"));
        }

        public ICommand OpenWebCommand { get; }
    }
}
