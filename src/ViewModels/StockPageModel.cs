/*
 * View model for a stock page. It exposes bindable flags that switch between two report sections
 * and show an invoice print area, plus a selected item category, a grid of material moves and a
 * barcode string; each raises a change notification when set. The constructor resolves the main
 * service and database through DependencyService and records whether the UI culture is Arabic.
 * LoadAllLists fills the shared clsCommon.ItemList cache and sets each item's display name for the
 * current language.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lanreTor.Models;
using lanreTor.Services;
using lanreTor.Services.Interfaces;
using System.Globalization;
using lanreTor.ServicesDB;
using Acr.UserDialogs;
using static lanreTor.clsCommon;

namespace lanreTor.ViewModels
{
    public class StockPageModel : BaseViewModel
    {
        protected IDatabase database;
        private string lang = "en";

        public bool IsArab { get; set; }
        IMainService appService;

        private bool _reportVisible1 = false;
        /// <summary>
        /// Both report flags notify bindings by a literal property name, so renaming a property
        /// also means changing its string.
        /// </summary>
        public bool reportVisible1 { get => _reportVisible1; set { _reportVisible1 = value; OnPropertyChanged("reportVisible1"); } }

        private bool _reportVisible2 = false;
        public bool reportVisible2 { get => _reportVisible2; set { _reportVisible2 = value; OnPropertyChanged("reportVisible2"); } }

        private bool _invoicePrintAreaVisible = false;
        public bool InvoicePrintAreaVisible
        { get { return _invoicePrintAreaVisible; } set { _invoicePrintAreaVisible = value; OnPropertyChanged("InvoicePrintAreaVisible"); } }

       
        private LanreTorItemCategory _lstItemsCatPOSData;
        public LanreTorItemCategory lstItemsCatPOSData
        {
            get => _lstItemsCatPOSData;
            set
            {
                // Assigning the same category instance again is ignored before SetProperty runs.
                if (_lstItemsCatPOSData != value)
                {
                    SetProperty(ref _lstItemsCatPOSData, value);

                }
            }
        }

        private ObservableCollection<VisMatMoves> _userGridList;
        public ObservableCollection<VisMatMoves> UserGridList
        {
            get { return _userGridList; }
            set
            {
                _userGridList = value;
                OnPropertyChanged("UserGridList");
            }
        }
        private String _qrBarcode;
        public String QrBarcode
        {
            get { return _qrBarcode; }
            set
            {
                _qrBarcode = value;
                OnPropertyChanged("QrBarcode");
            }
        }
        public StockPageModel()
        {
            appService = DependencyService.Get<IMainService>();
            database = DependencyService.Get<IDatabase>();
            lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // Only the two-letter code "ar" counts as Arabic; any other culture leaves IsArab
            // false.
            IsArab = (lang == "ar") ? true : false;

            // A failure inside this block is reported in a dialog on the current main page instead
            // of leaving the constructor; the DisplayAlert task is not awaited.
            try
            {
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                IsArab = (lang == "ar") ? true : false;

                appService = DependencyService.Get<IMainService>();
            }
            catch (Exception ec)
            {
                Application.Current.MainPage.DisplayAlert("Error", ec.Message, "Ok");
            }

        }
      
        /// <summary>
        /// Shows exactly one report section: part 2 selects the second, and any other value, such
        /// as 0 or 1, selects the first. The visible flag is cleared before the other one is set.
        /// </summary>
        internal void ShowReportPart(int part)
        {
            if (part == 2)
            {
                reportVisible1 = false;
                reportVisible2 = true;
            }
            else
            {
                reportVisible2 = false;
                reportVisible1 = true;
            }
        }
        /// <summary>
        /// Fetches the shared item list only when it is null or empty, so a non-empty list is
        /// reused across pages. The call is async void, so callers cannot await it; its
        /// exceptions are caught here.
        /// </summary>
        async void LoadAllLists()
        {
            try
            {
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }
            // The Count check assumes the load returned a list; a null result throws here and is
            // caught at the end of this method.
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (var itm in clsCommon.ItemList)
                {
                    // clsCommon.IsArabic, not this view model's IsArab, chooses the name; with
                    // IsArabic true, for example, an item displays NameOther.
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                }
            }
            }
            catch (Exception)
            {
            }
        }
    }
}
