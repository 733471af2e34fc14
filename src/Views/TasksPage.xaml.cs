/*
 * Code-behind for a main menu page. On construction it colours the navigation bar by online login
 * state and starts filling the shared lookup lists held in clsCommon. It also copies the Bluetooth
 * device list, stores login-derived values in Preferences, and shows or hides each menu button
 * from bits of loginInfo.Opt5. Button handlers show a loading dialog, disable their button,
 * resolve a property id from Preferences against a property list loaded through
 * clsCommon.appService, and push the matching page only when that id is found. The "U"-prefixed
 * Preferences keys written in the constructor are the ones the handlers read first, with
 * un-prefixed keys as the fallback.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Threading.Tasks;
using System.Collections.Generic;
using lanreTor.Services;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TasksPage : ContentPage
    {
        /// <summary>
        /// Set by each handler that resolves a property id; each one resets it to 0 before
        /// resolving, so no value carries over from an earlier tap.
        /// </summary>
        int PropId;
        /// <summary>
        /// Assigned only in the constructor; stays null when no implementation is registered with
        /// DependencyService, in which case the device list is left untouched.
        /// </summary>
        private readonly IBlueToothService _blueToothService;

        public ObservableCollection<CardItem> Items { get; set; }
        public ICommand CardTappedCommand { get; set; }

        public TasksPage()
        {
            InitializeComponent();
   
            // The service lives in a static field, so it is resolved once and reused by later page
            // instances; LoadAllLists below depends on it being set first.
            if (clsCommon.appService == null)
            {
                clsCommon.appService = DependencyService.Get<IMainService>();
            }

            // Casts MainPage to NavigationPage outside any try block, so if MainPage is another
            // page type the constructor throws InvalidCastException.
            if(clsModule.UserLoginOnline)
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.MediumSeaGreen;
            else
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.DodgerBlue;

            // LoadAllLists is async void, so the constructor carries on without waiting; the
            // shared lists may still be loading when the page shows and a button is tapped.
            LoadAllLists();

            try
            {

                _blueToothService = DependencyService.Get<IBlueToothService>();
                if (_blueToothService != null)
                {
                    // The shared DeviceList is cleared and refilled only when a non-null list
                    // comes back; a null result leaves the previous devices in place.
                    var Frms = _blueToothService.GetDeviceList();
                    if (Frms != null)
                    {
                        clsCommon.DeviceList.Clear();
                        foreach (var Frm in Frms)
                        {
                            clsCommon.DeviceList.Add(Frm);
                        }
                    }

                }
            }
            catch (Exception)
            {

            }

            try
            {
                // Values are stored as strings through clsDbase.ToString and read back by the
                // handlers through clsDbase.ToInt32. Nothing is written when loginInfo is null, so
                // earlier stored values remain.
                if (clsCommon.loginInfo != null)
                {
                    Preferences.Set("USalePropId", clsDbase.ToString(clsCommon.loginInfo.SalePropId));
                    Preferences.Set("UReturnSalePropId", clsDbase.ToString(clsCommon.loginInfo.RetSalePropId));
                    Preferences.Set("UOrderPropId", clsDbase.ToString(clsCommon.loginInfo.OrderSalePropId));
                    Preferences.Set("UOrderBuyPropId", clsDbase.ToString(clsCommon.loginInfo.OrderBuyPropId));
                    Preferences.Set("UReceivePropId", clsDbase.ToString(clsCommon.loginInfo.ReceivePropId));
                    Preferences.Set("UPaymentPropId", clsDbase.ToString(clsCommon.loginInfo.PaymentPropId));
                    Preferences.Set("UOpt2PropId", clsDbase.ToString(clsCommon.loginInfo.Opt2));
                    Preferences.Set("UIsMainPropId", clsDbase.ToString(clsCommon.loginInfo.IsMain));
                    Preferences.Set("UOpt1PropId", clsDbase.ToString(clsCommon.loginInfo.Opt1));
                    Preferences.Set("UBranchPropId", clsDbase.ToString(clsCommon.loginInfo.BranchID));
                    Preferences.Set("UWorkPropId", clsDbase.ToString(clsCommon.loginInfo.UserWorkOnline));

                    // The branch name is looked up in the language selected by IsArabic and cached
                    // for other pages under "visBranchName".
                    string BranchName = clsDbase.GetBranchNameFromID(clsCommon.loginInfo.BranchID, clsCommon.IsArabic);
                    Preferences.Set("visBranchName", BranchName);
                    Preferences.Set("SLSCompanyName", clsCommon.loginInfo.MyCompany);
                    Preferences.Set("SLSVATNumber", clsCommon.loginInfo.MyVatNumber);
                    Preferences.Set("SLSAddress", clsCommon.loginInfo.MyAddress);

                }
            }
            catch (Exception)
            {

            }

            try
            {
                // Each button is visible unless its own bit in Opt5 is set, bit n being tested
                // through Math.Pow(2, n) converted to long. For example, Opt5 = 36 (32 + 4) sets
                // bits 2 and 5, hiding btnSearchItem and btnSale and leaving the rest visible. If
                // loginInfo is null the first line throws, the catch swallows it, and every button
                // keeps its XAML visibility.
                btnSearchItem.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 2))));
                btnSearchAccount.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 3))));
                btnVisit.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 4))));
                btnSale.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 5))));
                btnSaleRet.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 6))));
                btnReceive.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 7))));
                btnPayment.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 8))));
                btnSaleOrder.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 9))));
                btnTransfer.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 10))));
                btnRequist.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 11))));
                btnStock.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 12))));
                btnReportFrm.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 13))));
                btnLedger.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 14))));
                btnDaily.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 15))));
                btnSettings.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 16))));
                btnReports.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 17))));
                btnPurchase.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 18))));
                btnPurchaseOrder.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 19))));
                btnSerialList.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 20))));
                btnSerialReport.IsVisible = !Convert.ToBoolean((clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 21))));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Each shared list is fetched only when it is null or empty, so later page instances reuse
        /// the cached static lists, and display names are then set from IsArabic. Any exception
        /// stops all remaining steps silently, including the branch filtering at the end.
        /// </summary>
        private async void LoadAllLists()
        {
            try
            {
            if (clsCommon.BranchsPermissionList == null || clsCommon.BranchsPermissionList.Count == 0)
            {
                clsCommon.BranchsPermissionList = await clsCommon.appService.LoadBranchPermissionList();
            }
            if (clsCommon.CategoryList == null || clsCommon.CategoryList.Count == 0)
            {
                clsCommon.CategoryList = await clsCommon.appService.GetItemCategories();
            }

            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await clsCommon.appService.LoadItemsList(0);
            }
            // FullName is reassigned even for cached lists, so a language change shows up the next
            // time this page is constructed.
            if (clsCommon.ItemList?.Count > 0)
            {
                foreach (var I in clsCommon.ItemList)
                {
                    I.FullName = clsCommon.IsArabic ? I.NameOther : I.NameEnglish;
                }
            }

            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
            {
                clsCommon.AccountsList = await clsCommon.appService.LoadAccountsList();
            }
            if (clsCommon.AccountsList?.Count > 0)
            {
                foreach (var A in clsCommon.AccountsList)
                {
                    A.FullName = clsCommon.IsArabic ? A.ANa : A.ENa;
                }
            }

            if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
            {
                clsCommon.CustomerList = await clsCommon.appService.LoadCustomersList();
            }
            if (clsCommon.CustomerList?.Count > 0)
            {
                foreach (var K in clsCommon.CustomerList)
                {
                    K.FullName = clsCommon.IsArabic ? K.NameOther : K.NameEnglish;
                }
            }

            if (clsCommon.AccountDefList == null || clsCommon.AccountDefList.Count == 0)
            {
                clsCommon.AccountDefList = await clsCommon.appService.LoadAccountDefList();
            }
            // With ?.Count == 0 the condition is false when the list is null, so these two lists
            // are loaded only when an existing list is empty, never when it is null.
            if (clsCommon.UsersAccountsList?.Count == 0)
            {
                clsCommon.UsersAccountsList = await clsCommon.appService.LoadAllUserAccountsList();
            }
            if (clsCommon.UsersPermissionList?.Count == 0)
            {
                clsCommon.UsersPermissionList = await clsCommon.appService.LoadAllUserPermissionList();
            }
            if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
            {
                clsCommon.CurrencyList = await clsCommon.appService.LoadCurrencyList();
            }
            if (clsCommon.CurrencyList?.Count > 0)
            {
                foreach (var C in clsCommon.CurrencyList)
                {
                    C.FullName = clsCommon.IsArabic ? C.ANa : C.ENa;
                }
            }
            // Unlike the other checks this reads Count directly, so a null ItemUnitsList throws
            // here. The outer catch then skips unit names, the second item pass and the branch
            // filtering.
            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await clsCommon.appService.LoadItemUnitsList();
            }
            if (clsCommon.ItemUnitsList?.Count > 0)
            {
                foreach (var U in clsCommon.ItemUnitsList)
                {
                    U.FullName = clsCommon.IsArabic ? U.uANa : U.uENa;
                }
            }
            // Second pass over the items; besides FullName it sets UFullName from the unit names,
            // in the same language choice.
            if (clsCommon.ItemList?.Count > 0)
            {
                foreach (var I in clsCommon.ItemList)
                {
                    I.FullName = clsCommon.IsArabic ? I.NameOther : I.NameEnglish;
                    I.UFullName = clsCommon.IsArabic ? I.UnitNameOther : I.UnitNameEnglish;
                }
            }

            // For the current branch, permission rows with Kind 0 give category ids in Tp, and
            // each such category and all its items are removed from the shared lists. For example,
            // rows with Tp 3 and 7 remove categories 3 and 7 and every item whose CategoryId is 3
            // or 7. Because the lists are static and reloaded only when empty, the removal
            // persists for other pages.
            if (clsModule.GetBranchId > 0)
            {
                List<VisBranchPerm> Perm = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
                if (Perm != null)
                {
                    foreach (var dtl in Perm)
                    {
                        var Cat = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                        if (Cat != null)
                        {
                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                            clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                        }
                    }
                }
            }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the user cannot leave this page
        /// with it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        void ShowIsBusy(int tp)
        {

        }

        private async void OpenInvoiceForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                // The button stays disabled until the finally block, so a second tap cannot start
                // another navigation while this one is awaiting.
                btnSale.IsEnabled = false;

                PropId = 0;
                int Tst = 0;
                try
                {
                    // The user-specific key written in the constructor takes priority. If it is 0
                    // or its conversion throws, Tst stays 0 and the "SalePropId" key is used
                    // instead.
                    Tst = clsDbase.ToInt32(Preferences.Get("USalePropId", "0"));
                }
                catch (Exception)
                { }

                if (Tst == 0)
                    Tst = clsDbase.ToInt32(Preferences.Get("SalePropId", "0"));

                PropId = clsDbase.ToInt32(Tst);

                // The invoice property list is reloaded on every tap. PropId survives only if some
                // entry's ZPRID equals it: a stored 12 with entries 5 and 12 stays 12, but with
                // only 5 it becomes 0 and the error alert shows.
                clsCommon.InvoicePropertyList = await clsCommon.appService.LoadAllInvoiceProperty();
                if (clsCommon.InvoicePropertyList.Count > 0)
                {
                    var tstProp = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == PropId).FirstOrDefault();
                    PropId = tstProp != null ? tstProp.ZPRID : 0;
                }
                else
                {
                    PropId = 0;
                }
                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Sale invoice property not defined ?", "Ok");
                    return;
                }

                await Navigation.PushAsync(new SaleTabsForm());

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }
            finally
            {
                // Runs on every path, including the early return after the alert, so the dialog is
                // always hidden and the button re-enabled.
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnSale.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pushes the login page directly, without a loading dialog or disabling any button.
        /// </summary>
        private async void OpenLoginForm(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LoginPage());
        }

        private async void OpenSettingsForm(object sender, EventArgs e)
        {

            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);

                btnSettings.IsEnabled = false;

                // The settings page opens only when both WorkOnLine() and UserLoginOnline are
                // true; otherwise the handler ends without any message.
                if (clsCommon.WorkOnLine() && clsModule.UserLoginOnline)
                {
                    await Navigation.PushAsync(new SettingsPage());
                }

                ShowIsBusy(0);
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                return;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnSettings.IsEnabled = true;
            }
        }


        private async void OpenPurchaseForm(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// After the 400 ms wait it waits a further 1000 ms before pushing ReportsPage, so a tap
        /// takes at least 1.4 seconds to navigate.
        /// </summary>
        private async void OpenReportsForm(object sender, EventArgs e)
        {

            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);

                btnReports.IsEnabled = false;
                ShowIsBusy(1);
                await Task.Delay(1000);

                await Navigation.PushAsync(new ReportsPage());


                ShowIsBusy(0);
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                return;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnReports.IsEnabled = true;
            }

        }

        /// <summary>
        /// Each stage has its own try block and reports a failure with a distinct alert title
        /// before returning. The outer finally still hides the dialog and re-enables btnReceive on
        /// every path.
        /// </summary>
        private async void OpenVoucherForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);

                btnReceive.IsEnabled = false;

                PropId = 0;
                int Tst = 0;
                try
                {
                    // Reads the user-specific receive id first; "ReceivePropId" is consulted only
                    // when this yields 0.
                    Tst = clsDbase.ToInt32(Preferences.Get("UReceivePropId", "0"));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error1", ex.Message, "Ok");
                    return;
                }

                try
                {
                    if (Tst == 0)
                        Tst = clsDbase.ToInt32(Preferences.Get("ReceivePropId", "0"));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error2", ex.Message, "Ok");
                    return;
                }
                try
                {
                    PropId = clsDbase.ToInt32(Tst);

                    // Unlike the invoice handlers, the voucher property list is loaded only while
                    // empty, so it is cached across taps. A null list throws on Count and surfaces
                    // as the "Error3" alert.
                    if (clsCommon.VoucherPropertyList.Count == 0)
                        clsCommon.VoucherPropertyList = await clsCommon.appService.LoadAllVoucherProperty();

                    if (clsCommon.VoucherPropertyList.Count > 0)
                    {
                        // Matching uses GetZPRID. As with invoices, an id missing from the list
                        // turns PropId into 0 and leads to the alert below.
                        var tstProp = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == PropId).FirstOrDefault();
                        PropId = tstProp != null ? tstProp.GetZPRID : 0;
                    }
                    else
                    {
                        PropId = 0;
                    }
                }
                catch(Exception ex)
                {
                    await DisplayAlert("Error3", ex.Message, "Ok");
                    return;
                }

                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Receive property not defined ?", "Ok");
                    return;
                }

                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Receive property not defined ?", "Ok");
                    return;
                }
                try
                {
                    // A failed push shows "Error5" without hiding the dialog here; the finally
                    // block hides it afterwards.
                    await Navigation.PushAsync(new VoucherPage());
                }
                catch (Exception ex)
                {
                    ShowIsBusy(0);
                    await DisplayAlert("Error5", ex.Message, "Ok");
                    return;
                }

                UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                await DisplayAlert("Error4", ex.Message, "Ok");
                return;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnReceive.IsEnabled = true;
            }
        }

          /// <summary>
          /// Follows the sale flow but reads "UReturnSalePropId" with "ReturnSalePropId" as
          /// fallback, and opens POSReturnPage.
          /// </summary>
          private async void OpenRetInvoiceForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);

                btnSaleRet.IsEnabled = false;

                PropId = 0;
                int Tst = 0;
                try
                {
                    Tst = clsDbase.ToInt32(Preferences.Get("UReturnSalePropId", "0"));
                }
                catch (Exception)
                { }

                if (Tst == 0)
                    Tst = clsDbase.ToInt32(Preferences.Get("ReturnSalePropId", "0"));

                PropId = clsDbase.ToInt32(Tst);

                // Reloads the invoice property list on every tap and replaces the shared
                // clsCommon.InvoicePropertyList that the sale handler also assigns.
                clsCommon.InvoicePropertyList = await clsCommon.appService.LoadAllInvoiceProperty();
                if (clsCommon.InvoicePropertyList.Count > 0)
                {
                    var tstProp = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == PropId).FirstOrDefault();
                    PropId = tstProp != null ? tstProp.ZPRID : 0;
                }
                else
                {
                    PropId = 0;
                }
                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Return sale invoice property not defined ?", "Ok");
                    return;
                }

                await Navigation.PushAsync(new POSReturnPage());

                UserDialogs.Instance.HideLoading();

            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.HideLoading();
                return;
            }
            finally
            {
                // Runs after the early return and after the catch as well, so btnSaleRet is
                // re-enabled whatever happened above.
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnSaleRet.IsEnabled = true;
            }
        }

    }

}
