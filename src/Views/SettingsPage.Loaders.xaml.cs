// SettingsPage.Loaders: the page's fields, constructor and the loaders its handlers call (invoice
// export, master-data downloads into the local database, pending-document counts).
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lanreTor.Services;
using lanreTor.ViewModels;
using lanreTor.ServicesDB;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        SettingsPageModel _viewModel;
        protected IDatabase database;
        IVisDatabase visdatabase;
        IMainService appService;
        string lang = "en";

        public SettingsPage()
        {
            InitializeComponent();
            try
            {
                database = DependencyService.Get<IDatabase>();
                visdatabase = new VisDatabase();
                appService = DependencyService.Get<IMainService>();
                BindingContext = _viewModel = new SettingsPageModel();

                lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Runs the invoice export of type tp off the calling thread, as the voucher and order
        /// exports do; the flag is true only when no invoice of type tp is left stored.
        /// </summary>
        private async Task<bool> ExportInvoices(int tp)
        {
            bool ok = false;

            await Task.Run(async () =>
            {
                await SendInvoicesToServer(tp);
                ok = (await database.GetAllInvoicesAsync(tp)).Count == 0;

                return ok;
            });
            return ok;
        }

        /// <summary>
        /// Downloads the items and their units and replaces the local copies.
        /// </summary>
        private async Task LoadItems()
        {
            var items = await appService.LoadItemsList();
            clsCommon.ItemList = items;
            await database.ReloadAllItemsAsync(items.ToList());
            await database.ReloadAllItemUnitsAsync(await appService.LoadItemUnitsList());
        }

        /// <summary>
        /// Downloads the customers and the accounts and replaces the local copies used when
        /// working offline.
        /// </summary>
        private async Task LoadCustomers()
        {
            await database.ReloadAllCusomerAsync(await appService.LoadCustomersList());
            await database.ReloadAccountsAsync(await appService.LoadAccountsList());
        }

        /// <summary>
        /// Downloads the working tables the documents need offline: document types, currencies
        /// and the user's accounts and permissions.
        /// </summary>
        private async Task LoadTools()
        {
            await database.ReloadAllInvoicePropertiesAsync(await appService.LoadAllInvoiceProperty());
            await database.ReloadAllEntryPropertiesAsync(await appService.LoadAllVoucherProperty());
            await database.ReloadAllOrderPropertiesAsync(await appService.LoadAllOrdersProperty());
            await database.ReLoadAllOrderPropListAsync(await appService.LoadAllOrderPropList(0));
            await database.ReloadAllCurrenciesAsync(await appService.LoadCurrencyList());
            await database.ReloadAllUsersAccountsAsync(await appService.LoadAllUserAccountsList());
            await database.ReloadAllUsersPermissionAsync(await appService.LoadAllUserPermissionList());
        }

        /// <summary>
        /// Downloads the print templates (report header/footer layouts).
        /// </summary>
        private async Task LoadReports()
        {
            await database.ReloadAllReportsListAsync(await appService.LoadAllReportsList());
        }

        private async Task LoadTransactionsCount()
        {
            await _viewModel.LoadTransactionsCount();
        }
    }
}
