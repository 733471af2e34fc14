using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using lanreTor.Models;
using lanreTor.Services;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// Base of the app's view models: property change notification, the busy flag and the page
    /// title the pages bind to, and the item store registered in DependencyService.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region  Objects

        public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>>();

        #endregion

        #region  variables

        bool isBusy = false;
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        string title = string.Empty;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs from the old one;
        /// onChanged runs after the store and before the notification.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
