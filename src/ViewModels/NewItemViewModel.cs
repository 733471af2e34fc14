/*
 * Backs a form for entering an item's text and description: the Save command is enabled only while
 * both are non-blank, and both commands return to the previous Shell page.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
    public class NewItemViewModel : BaseViewModel
    {
        private string text;
        private string description;

        public NewItemViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Any property change re-evaluates ValidateSave, so Save's enabled state follows each
            // edit; e.g. Text "a" with Description "   " keeps it disabled.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
        }

        private bool ValidateSave()
        {
            return !String.IsNullOrWhiteSpace(text)
                && !String.IsNullOrWhiteSpace(description);
        }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public Command SaveCommand { get;  }

        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Navigates back the same way as OnCancel.
        /// </summary>
        private async void OnSave()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }
    }
}
