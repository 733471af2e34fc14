/*
 * Loads the stored SQL Server connection settings from Preferences into bindable properties. It
 * lets the user test a connection with the on-screen values, and on save writes the same values
 * back to the same keys before popping the page. Integrated security is stored as the text "1" or
 * "0", not as a bool. The busy flag is raised only around the connection test.
 */
using System;
using System.Threading.Tasks;
using lanreTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// Backs the server settings page: the SQL Server name, database, SQL login and integrated
    /// security, a test of the connection and the save to the Preferences keys every data call
    /// reads (visServerName, visServerDataName, visSqlName, visSqlPassword, visIntSecurity).
    /// </summary>
    public class ServerPageModel : BaseViewModel
    {
        #region  Objects

        /// <summary>
        /// Resolved once in the constructor and used only by the connection test.
        /// </summary>
        private IMainService appService;

        /// <summary>
        /// Supplied by the page, and Save calls PopAsync on it, so it has to be the navigation the
        /// page was pushed onto.
        /// </summary>
        public INavigation Navigation { get; set; }

        #endregion

        #region  variables

        private string _serverName;
        private string _serverDataName;
        private string _sqlName;
        private string _sqlPassword;
        private bool _myIntSecurity;
        /// <summary>
        /// True only while the connection call is awaited; both the success path and the error path
        /// set it back to false.
        /// </summary>
        private bool _LogIndecator;
        private double b_font_Size;

        public string ServerName { get => _serverName; set { _serverName = value; OnPropertyChanged("ServerName"); } }
        public string ServerDataName { get => _serverDataName; set { _serverDataName = value; OnPropertyChanged("ServerDataName"); } }
        public string SqlName { get => _sqlName; set { _sqlName = value; OnPropertyChanged("SqlName"); } }
        public string SqlPassword { get => _sqlPassword; set { _sqlPassword = value; OnPropertyChanged("SqlPassword"); } }
        public bool MyIntSecurity { get => _myIntSecurity; set { _myIntSecurity = value; OnPropertyChanged("MyIntSecurity"); } }
        public bool LogIndecator { get => _LogIndecator; set { _LogIndecator = value; OnPropertyChanged("LogIndecator"); } }
        /// <summary>
        /// Set once in the constructor from the page width and never recomputed.
        /// </summary>
        public double _font_Size { get => b_font_Size; set { b_font_Size = value; OnPropertyChanged("_font_Size"); } }

        #endregion

        #region Commands

        public Command TestConnCommand { get; }
        public Command SaveCommand { get; }

        #endregion

        /// <summary>
        /// Shows the stored settings; nothing is written until Save.
        /// </summary>
        public ServerPageModel(INavigation navigation)
        {
            appService = DependencyService.Get<IMainService>();
            Navigation = navigation;

            ServerName = Preferences.Get("visServerName", "");
            ServerDataName = Preferences.Get("visServerDataName", "");
            SqlName = Preferences.Get("visSqlName", "");
            SqlPassword = Preferences.Get("visSqlPassword", "");
            // Any stored value other than "1" reads as false, including the "0" default used when
            // the key was never written.
            MyIntSecurity = Preferences.Get("visIntSecurity", "0") == "1";
            // For example, a width of 480 gives 20, while a width of exactly 420 gives 16.
            _font_Size = clsCommon.Page_Width > 420 ? 20 : 16;

            TestConnCommand = new Command(OnTestConnClicked);
            SaveCommand = new Command(OnSaveClicked);
        }

        /// <summary>
        /// Opens a connection with the values on the screen (saved or not) and says whether it
        /// worked.
        /// </summary>
        private async void OnTestConnClicked()
        {
            try
            {
                LogIndecator = true;
                // Yields briefly after the flag is set, before the connection call starts.
                await Task.Delay(2);
                // Server, database, login and password are passed; the integrated security flag is
                // not part of this call.
                bool isConn = await appService.GetServerConnection(ServerName, ServerDataName, SqlName, SqlPassword);
                LogIndecator = false;
                if (isConn)
                {
                    await Application.Current.MainPage.DisplayAlert("Connection", clsCommon.IsArabic ? "تم الاتصال بالخادم" : "Connection succeeded", "Ok");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Connection", clsCommon.IsArabic ? "فشل الاتصال بالخادم" : "Connection failed", "Ok");
                }
            }
            catch (Exception ex)
            {
                // Without this reset, a thrown test would leave the busy flag on.
                LogIndecator = false;
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Stores the values in the Preferences keys and returns to the login page.
        /// </summary>
        private async void OnSaveClicked()
        {
            try
            {
                // If any Set throws, the keys after it stay unwritten, the page stays open and the
                // error is shown.
                Preferences.Set("visServerName", ServerName);
                Preferences.Set("visServerDataName", ServerDataName);
                Preferences.Set("visSqlName", SqlName);
                Preferences.Set("visSqlPassword", SqlPassword);
                // Written as text so it matches the "1" comparison in the constructor.
                Preferences.Set("visIntSecurity", MyIntSecurity ? "1" : "0");

                await Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }
        }
    }
}
