/*
 * Drives the device registration screen. The user enters a company, a device name and a country,
 * and GetDeviceCommand runs RegisterData while a busy flag is shown. RegisterData validates the
 * fields and asks the main service for this device's record. If that record is active, the
 * registration is reloaded and stored as JSON through the web print service; otherwise
 * AddNewDevice submits a new inactive request. GetDeviceInfoFromServer fills the form from a
 * stored record. MyDeviceId must be set before either path runs, since every service lookup is
 * keyed on it.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using lanreTor.Views;
using lanreTor.Models;
using System;
using lanreTor.Services;
using Newtonsoft.Json;

namespace lanreTor.ViewModels
{
    public class DevicePageModel : BaseViewModel
    {
        private IMainService appService;

        public INavigation Navigation { get; set; }

        private bool _devIsActive = false;
        private bool _LogIndecator = false;
        private VisLookup _countryListSelected;

        private string _myCompany { get; set; }
        public string MyCompany { get => _myCompany; set { _myCompany = value; OnPropertyChanged("MyCompany"); } }
        public string _userName { get; set; }
        public string UserName { get => _userName; set { _userName = value; OnPropertyChanged("UserName"); } }
        public bool DevIsActive { get => _devIsActive; set { _devIsActive = value; OnPropertyChanged("DevIsActive"); } }
        public bool LogIndecator { get => _LogIndecator; set { _LogIndecator = value; OnPropertyChanged("LogIndecator"); } }
        /// <summary>
        /// Notifies only when the reference changes. GetDeviceInfoFromServer sets it to the country
        /// matching the stored record.
        /// </summary>
        public VisLookup CountryListSelected { get { return _countryListSelected; } set { if (_countryListSelected != value) { SetProperty(ref _countryListSelected, value); } } }
        /// <summary>
        /// The country that validation and AddNewDevice read. It is separate from
        /// CountryListSelected and raises no notification.
        /// </summary>
        public VisLookup CountrySelected { get; set; }
        public string MyDeviceId { get; set; }

        public Command GetDeviceCommand { get; }

        /// <summary>
        /// Starts the form empty, with no country chosen and the device shown as inactive.
        /// </summary>
        public DevicePageModel(INavigation navigation)
        {
            appService = DependencyService.Get<IMainService>();
            GetDeviceCommand = new Command(GetDeviceCommandClicked);

            Navigation = navigation;
            LogIndecator = false;
            DevIsActive = false;
            MyCompany = "";
            UserName = "";
            CountryListSelected = null;

        }

        /// <summary>
        /// Shows the busy indicator for the whole registration, and the finally block clears it
        /// even when RegisterData throws. A two-millisecond delay is awaited before the
        /// registration starts.
        /// </summary>
        private async void GetDeviceCommandClicked(object obj)
        {
            try
            {

                LogIndecator = true;
                await Task.Delay(2);
                await RegisterData();
            }
            catch (Exception)
            {

            }
            finally
            {
                LogIndecator = false;
            }

        }

        /// <summary>
        /// Returns true only when the server already holds an active record for this device. Each
        /// missing field shows a warning and returns false. A new request sent through AddNewDevice
        /// also leaves the result false here. Any exception shows a generic failure alert and
        /// returns false.
        /// </summary>
        public async Task<bool> RegisterData()
        {
            bool result = false;
            try
            {
                if (string.IsNullOrEmpty(MyCompany))
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "Company not selected ?", "Ok");
                    return false;
                }
                if (string.IsNullOrEmpty(UserName))
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "Device name not selected ?", "Ok");
                    return false;
                }

                if (CountrySelected == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "Country not selected ?", "Ok");
                    return false;
                }

                // An Id of 0 or below counts as no country chosen.
                if (CountrySelected.Id <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "Country not selected ?", "Ok");
                    return false;
                }

                VisVersionInfo Info0 = await appService.GetDeviceInfoAsync(MyDeviceId);

                if (Info0 != null)
                {
                    // An inactive record is handled like a missing one, and a new request is sent.
                    if (Info0.MyActive == 1)
                    {
                        await appService.ReLoadDeviceIsRegisterAsync(Info0);
                      
                        var jsonDev = JsonConvert.SerializeObject(Info0);
                        // Serializes the active record and stores it as settings through the
                        // platform web print service.
                        await DependencyService.Get<IWebPrintService>().SetVisSettingsData(jsonDev);
                        result = (Info0.MyActive == 1) ? true : false;
                        if (result)
                        {
                            await Application.Current.MainPage.DisplayAlert("Register", "Registration completed successfully.", "Ok");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Register", "Registration request completed successfully.", "Ok");
                        }
                    }
                    else
                    {
                        await AddNewDevice();
                    }
                }
                else
                {
                    await AddNewDevice();
                }
                return result;
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Registration failed. Please try again.", "Ok");
                return false;
            }
        }
        /// <summary>
        /// Sends a new registration request: a record with MyActive 0, a fresh GUID, an expiry one
        /// year from now and the form values. It then re-reads the device record; if that record is
        /// already active, the registration is reloaded and stored as RegisterData does. Returns
        /// true if the add succeeded or the re-read record is active, and false otherwise.
        /// </summary>
        private async Task<bool> AddNewDevice()
        {
            bool result = false;
            try
            {

                if (string.IsNullOrEmpty(MyCompany))
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "Company not selected ?", "Ok");
                    return false;
                }
                if (string.IsNullOrEmpty(UserName))
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "Device name not selected ?", "Ok");
                    return false;
                }

                // CountrySelected is read without a null check, so this relies on the caller
                // having checked it, as RegisterData does.
                if (CountrySelected.Id <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Warning", "Country not selected ?", "Ok");
                    return false;
                }

                var Info = new VisVersionInfo();
                // The record is keyed by MyDeviceId, stored in MyName, and later lookups use the
                // same id.
                Info.MyName = MyDeviceId;
                Info.MyActive = 0;
                Info.MyDate = DateTime.Now;
                Info.MyDate = DateTime.Now;

                Info.GetGuid = Guid.NewGuid();
                Info.ExpDate = DateTime.Now.AddYears(1);

                Info.Company = MyCompany;
                Info.DevName = UserName;
                Info.CountryName = CountrySelected.Text;

                result = await appService.AddDeviceInfo(Info);

                // The alert reflects only whether the add call succeeded, before the record is
                // re-read.
                if (result)
                    await Application.Current.MainPage.DisplayAlert("Register", "Registration request completed successfully.", "Ok");
                else
                    await Application.Current.MainPage.DisplayAlert("Error", "Registration request failed.", "Ok");

                VisVersionInfo Info0 = await appService.GetDeviceInfoAsync(MyDeviceId);
                if (Info0 != null)
                {
                    if (Info0.MyActive == 1)
                    {
                        await appService.ReLoadDeviceIsRegisterAsync(Info0);
                        result = (Info0.MyActive == 1) ? true : false;
                        var jsonDev = JsonConvert.SerializeObject(Info0);
                        await DependencyService.Get<IWebPrintService>().SetVisSettingsData(jsonDev);

                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                // Masks server and credential text in the error message before it is shown.
                msg = msg.Replace(@"203.0.113.10,1803", @"Server 3")
                    .Replace(@"<db-user>", "User")
                    .Replace(@"<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", msg, "Ok");
                return false;

            }
        }

        /// <summary>
        /// Fills the form from any stored record for this device, active or not, and sets
        /// DevIsActive from MyActive. Because the method is async void, errors surface only through
        /// the alert.
        /// </summary>
        public async void GetDeviceInfoFromServer()
        {
            try
            {
                VisVersionInfo Info = await appService.GetAnyDeviceInfoAsync(MyDeviceId);
                if (Info != null)
                {

                    MyCompany = Info.Company;
                    UserName = Info.DevName;

                    CountryListSelected = GetCountry(Info.CountryName);
                    DevIsActive = (Info.MyActive == 1) ? true : false;

                    await appService.ReLoadDeviceIsRegisterAsync(Info);
                }
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Could not load device information.", "Ok");
            }

        }
        /// <summary>
        /// Searches clsCommon.CountryList by display text, and the last match wins. With no match,
        /// the result is a new empty VisLookup rather than null.
        /// </summary>
        private VisLookup GetCountry(string countryName)
        {
            VisLookup _vis = new VisLookup();

            foreach (var item in clsCommon.CountryList)
            {
                if (item.Text == countryName)
                {
                    _vis = item;
                }
            }
            return _vis;

        }



    }

}
