/*
 * Button handlers for the tasks page, each opening another page on the navigation stack while a
 * loading overlay is shown and, in most handlers, a button is disabled. The payment, order,
 * requisition and return-sale handlers first resolve a property id into the shared PropId field.
 * They read stored preferences (requisition starts from clsModule.PropRequist), then check the id
 * against a property list held on clsCommon and fetched through clsCommon.appService. If the
 * result is 0, an alert is shown and no page opens. The remaining handlers push their page
 * directly, with two levels of catch reporting failures.
 */
using Acr.UserDialogs;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class TasksPage : ContentPage
    {
        /// <summary>
        /// Resolves the payment property into PropId and opens PaymentPage only when the stored id
        /// exists in the voucher property list.
        /// </summary>
        private async void OpenInfoForm(object sender, EventArgs e)
        {
            try
            {
                // Shows the overlay, then awaits 400 ms so control returns to the UI loop before
                // the button is disabled and the lookup starts.
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnPayment.IsEnabled = false;
                // PropId is a field shared by several handlers, so it is reset here and a value
                // left by an earlier click cannot survive a failed lookup.
                PropId = 0;
                int result = 0;
                // A conversion exception is swallowed and leaves result at 0, so a malformed
                // user-level value falls through to the general preference below.
                try
                {
                    result = clsDbase.ToInt32(Preferences.Get("UPaymentPropId", "0"));
                }
                catch (Exception) { }

                // Zero stands for "not set". A missing key yields the default "0", so for example
                // an unset UPaymentPropId with PaymentPropId "12" gives result 12.
                if (result == 0)
                {
                    result = clsDbase.ToInt32(Preferences.Get("PaymentPropId", "0"));
                }
                PropId = clsDbase.ToInt32(result);

                // The voucher list is cached on clsCommon and fetched only while it is empty. Once
                // filled, later clicks reuse it without reloading.
                if (clsCommon.VoucherPropertyList.Count == 0)
                {
                    clsCommon.VoucherPropertyList = await clsCommon.appService.LoadAllVoucherProperty();
                }

                if (clsCommon.VoucherPropertyList.Count > 0)
                {
                    // Matches on GetZPRID and keeps the id only if an entry has it. For example,
                    // stored 12 with an entry whose GetZPRID is 12 stays 12, while stored 99 with
                    // no such entry becomes 0.
                    var itemA = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == PropId).FirstOrDefault();
                    PropId = itemA != null ? itemA.GetZPRID : 0;
                }
                else
                {
                    PropId = 0;
                }

                // Returning from inside try still runs the finally block, so btnPayment is
                // re-enabled even on this path.
                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Payment property not defined ?", "Ok");
                    return;
                }

                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Payment property not defined ?", "Ok");
                    return;
                }

                await Navigation.PushAsync(new PaymentPage());
                ShowIsBusy(0);
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so HideLoading and
                // ShowIsBusy(0) may run a second time after the catch or return path already
                // called them.
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnPayment.IsEnabled = true;
            }

        }

        /// <summary>
        /// Resolves the order property and opens POSOrderPage. Unlike the payment handler, the
        /// stored id is a list Id that gets translated to a ZPRID.
        /// </summary>
        private async void OpenOrderForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnSaleOrder.IsEnabled = false;
                PropId = 0;
                int result = 0;
                try
                {
                    // The user-level key is read first and OrderPropId is the fallback when it is
                    // missing, zero or unparseable.
                    result = clsDbase.ToInt32(Preferences.Get("UOrderPropId", "0"));
                }
                catch (Exception) { }

                if (result == 0)
                {
                    result = clsDbase.ToInt32(Preferences.Get("OrderPropId", "0"));
                }
                PropId = clsDbase.ToInt32(result);

                if (clsCommon.OrderPropertyList.Count == 0)
                {
                    // The order property list is cached on clsCommon and shared with
                    // OpenRequistForm, so whichever handler runs first fills it for both. The
                    // value 37 is passed through unchanged.
                    clsCommon.OrderPropertyList = await clsCommon.appService.LoadAllOrderPropList(37);
                }

                if (clsCommon.OrderPropertyList.Count > 0)
                {
                    // Looks up by GetId and replaces PropId with that entry's GetZprid. For
                    // example, stored 5 with an entry Id 5 and Zprid 40 gives PropId 40. With no
                    // match, PropId keeps the stored value 5 rather than becoming 0.
                    var lst = clsCommon.OrderPropertyList.Where(p => p.GetId  == PropId).FirstOrDefault();
                    if (lst != null)
                    {
                        PropId = lst.GetZprid;
                    }
                }
                else
                {
                    PropId = 0;
                }

                // Zero here comes either from no preference being set or from an empty order list;
                // in both cases the page is not opened.
                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Order property not defined ?", "Ok");
                    return;
                }


                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Order property not defined ?", "Ok");
                    return;
                }
                await Navigation.PushAsync(new POSOrderPage());
                ShowIsBusy(0);
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnSaleOrder.IsEnabled = true;
            }


        }

        /// <summary>
        /// Opens VisitPage with no property lookup. The overlay is hidden before the push rather
        /// than after it.
        /// </summary>
        private async void OpenVisitForm(object sender, EventArgs e)
        {
            try
            {
               
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnVisit.IsEnabled = false;
                    UserDialogs.Instance.HideLoading();
                    // A navigation failure shows "Error5" with the exception text and returns. Any
                    // other failure reaches the outer catch and shows "Error4".
                    try
                    {
                        await Navigation.PushAsync(new VisitPage());
                    }
                    catch (Exception exp)
                    {
                        UserDialogs.Instance.HideLoading();
                        ShowIsBusy(0);
                        await DisplayAlert("Error5", exp.Message, "Ok");
                        return;
                    }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception exp)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                await DisplayAlert("Error4", exp.Message, "Ok");
            }
            finally
            {
                // Re-enables btnVisit on every path, including after the inner catch returns.
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnVisit.IsEnabled = true;
            }

        }

        /// <summary>
        /// Opens LedgerPage. The overlay is hidden only after the push completes, and navigation
        /// errors show "Error5" while other errors show "Error4".
        /// </summary>
        private async void OpenLedgerForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnLedger.IsEnabled = false;
                try
                {
                    await Navigation.PushAsync(new LedgerPage());
                    UserDialogs.Instance.HideLoading();
                }
                catch (Exception exp)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error5", exp.Message, "Ok");
                }
            }
            catch (Exception exp)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                await DisplayAlert("Error4", exp.Message, "Ok");
            }
            finally
            {
                // Re-enables btnLedger whether the push succeeded or one of the alerts was shown.
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnLedger.IsEnabled = true;
            }

        }

        /// <summary>
        /// Opens DailyPage using the same pattern as the ledger handler, disabling btnDaily around
        /// the push.
        /// </summary>
        private async void OpenDailyForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnDaily.IsEnabled = false;
                try
                {
                    await Navigation.PushAsync(new DailyPage());
                    UserDialogs.Instance.HideLoading();
                }
                catch (Exception exp)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error5", exp.Message, "Ok");
                }
            }
            catch (Exception exp)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                await DisplayAlert("Error4", exp.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnDaily.IsEnabled = true;
            }
        }

        private async void OpenBuyOrderForm(object sender, EventArgs e)
        {
        }

        void OnCustomerChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens StockPage after a 500 ms delay. No button is disabled before the push.
        /// </summary>
        private async void OpenStockForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(500);

                try
                {
                    await Navigation.PushAsync(new StockPage());
                    UserDialogs.Instance.HideLoading();
                }
                catch (Exception exp)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error5", exp.Message, "Ok");
                }
            }
            catch (Exception exp)
            {
                // This catch hides the overlay and alerts without calling ShowIsBusy(0); the
                // finally block below makes that call.
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("Error4", exp.Message, "Ok");
            }
            finally
            {
                // Besides clearing the overlay and busy state, sets btnDaily.IsEnabled to true.
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnDaily.IsEnabled = true;
            }
        }

        /// <summary>
        /// Resolves a requisition property and opens POSRequistPage, using the same Id-to-Zprid
        /// lookup in the shared order property list as OpenOrderForm.
        /// </summary>
        private async void OpenRequistForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnRequist.IsEnabled = false;
                PropId = 0;
                // clsModule.PropRequist takes precedence; the URequistPropId preference is
                // consulted only when that value is 0.
                int result = clsModule.PropRequist;
                try
                {
                    if(result==0)
                    result = clsDbase.ToInt32(Preferences.Get("URequistPropId", "0"));
                }
                catch (Exception) { }

                if (result == 0)
                {
                    result = clsDbase.ToInt32(Preferences.Get("URequistPropId", "0"));
                }
                PropId = clsDbase.ToInt32(result);

                // Reuses the cached order property list, fetching it with the same argument as the
                // order handler only when it is empty.
                if (clsCommon.OrderPropertyList.Count == 0)
                {
                    clsCommon.OrderPropertyList = await clsCommon.appService.LoadAllOrderPropList(37);
                }

                if (clsCommon.OrderPropertyList.Count > 0)
                {
                    // A matching GetId replaces PropId with GetZprid. Without a match the
                    // unconverted id is kept, so only an empty list or a zero id stops navigation.
                    var lst = clsCommon.OrderPropertyList.Where(p => p.GetId  == PropId).FirstOrDefault();
                    if (lst != null)
                    {
                        PropId = lst.GetZprid;
                    }
                }
                else
                {
                    PropId = 0;
                }

                // Shows the same message text as the order handler when no requisition property
                // resolves.
                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Order property not defined ?", "Ok");
                    return;
                }

                if (PropId == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    ShowIsBusy(0);
                    await DisplayAlert("Error", "Order property not defined ?", "Ok");
                    return;
                }
                await Navigation.PushAsync(new POSRequistPage());
                ShowIsBusy(0);
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnRequist.IsEnabled = true;
            }


        }

        /// <summary>
        /// Resolves the return-sale invoice property and opens POSTransferPage, disabling
        /// btnSaleRet meanwhile.
        /// </summary>
        private async void OpenTransferForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnSaleRet.IsEnabled = false;
                PropId = 0;
                int result = 0;
                try
                {
                    // Reads UReturnSalePropId first; a missing, zero or unparseable value falls
                    // back to ReturnSalePropId.
                    result = clsDbase.ToInt32(Preferences.Get("UReturnSalePropId", "0"));
                }
                catch (Exception) { }

                if (result == 0)
                {
                    result = clsDbase.ToInt32(Preferences.Get("ReturnSalePropId", "0"));
                }
                PropId = clsDbase.ToInt32(result);

                // Unlike the other lists, the invoice property list is fetched on every click,
                // replacing whatever clsCommon held before.
                clsCommon.InvoicePropertyList = await clsCommon.appService.LoadAllInvoiceProperty();

                if (clsCommon.InvoicePropertyList.Count > 0)
                {
                    // Matches on ZPRID and zeroes PropId when nothing matches. For example, stored
                    // 7 with no invoice property whose ZPRID is 7 leads to the alert below.
                    var itemA = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == PropId).FirstOrDefault();
                    PropId = itemA != null ? itemA.ZPRID : 0;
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

                await Navigation.PushAsync(new POSTransferPage());
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                ShowIsBusy(0);
                btnSaleRet.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens ReportForm with btnReportFrm disabled during the push. Errors are swallowed
        /// without an alert.
        /// </summary>
        private async void OpenReportForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnReportFrm.IsEnabled = false;
                await Navigation.PushAsync(new ReportForm());
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                btnReportFrm.IsEnabled = true;
            }

        }

        /// <summary>
        /// Opens Dashboard after a 1000 ms delay. No button is disabled, and the overlay is cleared
        /// only by the catch and finally blocks, so it stays up until the push finishes.
        /// </summary>
        async void OnDashboardClicked(object sender, System.EventArgs e)
        {

            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(1000);

                await Navigation.PushAsync(new Dashboard());
                
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }


        /// <summary>
        /// Opens SearchItemPage, disabling and then re-enabling btnReportFrm, the same button the
        /// report handler uses.
        /// </summary>
        private async void OpenSearchItemForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnReportFrm.IsEnabled = false;
                await Navigation.PushAsync(new SearchItemPage());
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                btnReportFrm.IsEnabled = true;
            }
        }

        private void OpenSearchAccountForm(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Opens SerialDashboardPage using the btnReportFrm disable and re-enable pattern; failures
        /// are swallowed after hiding the overlay.
        /// </summary>
        private async void OpenSerialListForm(object sender, EventArgs e)
        {
         try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnReportFrm.IsEnabled = false;
                await Navigation.PushAsync(new SerialDashboardPage ());
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                btnReportFrm.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens SerialListPage in the same way, with btnReportFrm disabled during the push and
        /// re-enabled in finally.
        /// </summary>
        private async void OpenSerialReportForm(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                btnReportFrm.IsEnabled = false;
                await Navigation.PushAsync(new SerialListPage());
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                btnReportFrm.IsEnabled = true;
            }
        }
    }
}
