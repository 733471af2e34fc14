/*
 * Tabbed page whose handlers open the dashboard and the item search page. Each shows a loading
 * dialog through a short fixed delay, then pushes the page onto the navigation stack. The
 * dashboard opens only when a session is selected; otherwise a warning alert appears. Exceptions
 * are swallowed, and the finally blocks hide the dialog on every path.
 */
using System;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class TabsTasks : TabbedPage
    {
        public TabsTasks()
        {
            InitializeComponent();

            // The service is resolved once and kept in a shared static, as TasksPage does, so the
            // pages opened from here reuse it.
            if (clsCommon.appService == null)
            {
                clsCommon.appService = DependencyService.Get<Services.IMainService>();
            }
        }

        #region Dashboard Overview
        async void OnDashboardClicked(object sender, EventArgs e)
        {
            try
            {
                // A session id of zero or below counts as no session selected.
                if (clsModule.GetSessionId > 0)
                {
                    UserDialogs.Instance.ShowLoading("Please wait...");
                    // The dialog stays visible for one second before the push starts.
                    await Task.Delay(1000);
                    await Navigation.PushAsync(new Dashboard());
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert("Warning", Res.AppResources.SessionNotSelected, "Ok");
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                // This runs whether the push succeeded, failed or was skipped for lack of a
                // session.
                UserDialogs.Instance.HideLoading();
            }
        }
        void btnSearchItem(object sender, EventArgs e)
        {

        }
        async void OpenSearchItemForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                await Navigation.PushAsync(new SearchItemPage());
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                // Exceptions from the push are dropped without telling the user.
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion
    }
}
