/*
 * Backs a new-visit form. It holds the visit number, date, time, note, coordinates and selected
 * customer as bindable properties, along with font sizes read from stored preferences. The
 * constructor reads the culture and preferences, resolves the main service, then starts
 * OnNewVisit, which asks the service for the next visit number and resets the date, time and note.
 * OnNewVisitCommand and OnNewInvoiceCommandClicked both run that reset again. Error messages go to
 * a dialog after fixed substrings in them are replaced with generic labels.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lanreTor.Models;
using lanreTor.Services;
using lanreTor.Services.Interfaces;
using System.Windows.Input;
using System.Globalization;
using Xamarin.Essentials;

namespace lanreTor.ViewModels
{
    public class VisitViewModel : BaseViewModel
    {
        IMainService appService;

        private string _viNumber;
        public string ViNumber { get => _viNumber; set { _viNumber = value; OnPropertyChanged("ViNumber"); } }

        private DateTime _viDate;
        public DateTime ViDate
        { get => _viDate; set { _viDate = value; OnPropertyChanged("ViDate"); } }

        private string _viTime;
        public string ViTime { get => _viTime; set { _viTime = value; OnPropertyChanged("ViTime"); } }

        private string _viNote;
        public string ViNote { get => _viNote; set { _viNote = value; OnPropertyChanged("ViNote"); } }

        private double b_font_Size;
        public double Font_Size { get => b_font_Size; set { b_font_Size = value; OnPropertyChanged("Font_Size"); } }

        private double _lblStyleSize;
        public double LblStyleSize { get => _lblStyleSize; set { _lblStyleSize = value; OnPropertyChanged("LblStyleSize"); } }

        private double _viLongitude;
        public double ViLongitude { get => _viLongitude; set { _viLongitude = value; OnPropertyChanged("ViLongitude"); } }

        private double _viLatitude;
        public double ViLatitude { get => _viLatitude; set { _viLatitude = value; OnPropertyChanged("ViLatitude"); } }

        private VisAccounts _customerListSelected;
        public VisAccounts CustomerListSelected
        {
            get => _customerListSelected;
            set
            {
                if (_customerListSelected != value)
                {
                    SetProperty(ref _customerListSelected, value);

                }
            }
        }

        private Command onNewVisitCommand;

        public VisMobileCustomer CustomerSelected { get; set; }

        public bool IsArab { get; set; }
        private string lang = "en";

        public VisitViewModel()
        {
            try
            {
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                IsArab = (lang == "ar") ? true : false;

                appService = DependencyService.Get<IMainService>();

                var tmpFontSize = Preferences.Get("SLSFontSize", "16");
                Font_Size = clsCommon.ToDouble(tmpFontSize);
                var tmpStyleSize = Preferences.Get("SLSLblStyleSize", "16");
                LblStyleSize = clsCommon.ToDouble(tmpStyleSize);

                // OnNewVisit is async void, so the constructor returns before the visit number
                // arrives; ViNumber is filled in later through its change notification.
                OnNewVisit();
            }
            catch (Exception ec)
            {
                string zz = ec.Message;
                zz = zz.Replace(@"203.0.113.10,1803", "Server 3").Replace(@"<db-user>", "User").Replace(@"<db-password>", "Pass");

                Application.Current.MainPage.DisplayAlert("Error", zz, "Ok");
            }
        }
        /// <summary>
        /// The command is created on first read and cached in onNewVisitCommand, so every binding
        /// gets the same instance.
        /// </summary>
        public ICommand OnNewVisitCommand => onNewVisitCommand ?? (onNewVisitCommand = new Command(OnNewVisit));
        
        async void OnNewVisit()
        {
            try
            {
                // GetMaxNumVisit is called with the fixed argument "1". If it throws, control
                // jumps to the catch, and the date, time and note keep their previous values.
                ViNumber = (await appService.GetMaxNumVisit("1")).ToString();

                ViDate = DateTime.Now.Date;
                // The time is kept as a 24-hour HH:mm string, for example 14:05, apart from the
                // date-only ViDate.
                ViTime = DateTime.Now.ToString("HH:mm");
                ViNote = "";

                // With no current customer, the selection becomes a placeholder account with Aid 0
                // and English and Arabic names; when a customer exists, the current selection is
                // left as it is.
                if (clsCommon.CurrentCustomerInfo == null)
                {
                    CustomerListSelected = new VisAccounts { Aid = 0, ANo = "", ENa = "Not selected", ANa = "غير محدد" };
                }

            }
            catch (Exception ec)
            {
                string zz = ec.Message;
                zz = zz.Replace(@"203.0.113.10,1803", "Server 3").Replace(@"<db-user>", "User").Replace(@"<db-password>", "Pass");

                await Application.Current.MainPage.DisplayAlert("Error", zz, "Ok");
            }
        }
        /// <summary>
        /// Runs the same reset as the command, without awaiting it.
        /// </summary>
        public async void OnNewInvoiceCommandClicked()
        {
            OnNewVisit();

        }
    }
}
