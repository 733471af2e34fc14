/*
 * Runs the settings page's data buttons: it sends locally stored invoices, orders and receive and
 * payment vouchers to the server, deletes them from the local store, reloads items, customers,
 * tools and reports, applies picker sizes to the view model and switches between three button
 * panels. The voucher and order send handlers check clsModule.UserLoginOnline, raise
 * _viewModel.LogIndecator, run an Export helper that calls the matching Send...ToServer inside
 * Task.Run and then reads back what is still stored, refresh the counts through
 * LoadTransactionsCount, and show a success message only when nothing of that type is left. Each
 * Send method copies one record at a time to visdatabase and removes it from database only when
 * the add returns a value above zero, so a record that fails stays stored for the next try. Alerts
 * raised inside the Send methods go through Device.InvokeOnMainThreadAsync. The lang field picks
 * Arabic or English text for the handlers' own messages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using System.Linq;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;

using lanreTor.Services;
using lanreTor.ViewModels;
using lanreTor.ServicesDB;

using Newtonsoft.Json;


namespace lanreTor.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Sends every stored invoice of type tp to the server, one at a time. An invoice whose
        /// Details list is empty is read again by its GUID before sending, and it is skipped if the
        /// reloaded copy also has no lines. An invoice is deleted locally only after
        /// visdatabase.AddInvoiceAsync returns a value above zero. Any exception ends the loop, so
        /// invoices after the failing one wait for the next call.
        /// </summary>
        public async Task SendInvoicesToServer(int tp)
        {
            try
            {
                // Without a connection the method warns and returns before reading the local
                // store, so every invoice stays in place.
                if (!clsCommon.WorkOnLine())
                {
                    // The alert is marshalled to the main thread because the Send methods in this
                    // class can run inside Task.Run, as the voucher and order Export helpers do.
                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warrning", "Internet Conenction is Required!", "OK"));
                    return;
                }

                List<VisInvoiceInfo> offLine = await database.GetAllInvoicesAsync(tp);

                if (offLine.Count > 0)
                {
                    foreach (VisInvoiceInfo inv in offLine)
                    {
                        int iid = inv.GetIID;
                        // The GUID is kept so the full record can be fetched from the local store
                        // when the listed copy carries no details.
                        Guid ginv = inv.GetGUID;

                        if (inv.Details.Count > 0)
                        {
                            // A result above zero counts as success; zero or a negative value
                            // leaves the invoice stored, so it is picked up again by the next
                            // send.
                            int invN = await visdatabase.AddInvoiceAsync(inv);
                            if (invN > 0 && inv != null)
                            {
                                await database.DeleteInvoiceAsync(inv);
                            }

                        }
                        else
                        {
                            // For example, a listed invoice with Details.Count of 0 is sent only
                            // if this reload by GUID returns one with at least one line.
                            VisInvoiceInfo ent = await database.GetInvoiceGuidAsync(ginv);

                            if (ent.Details.Count > 0)
                            {
                                int invN = await visdatabase.AddInvoiceAsync(ent);
                                // Each invoice sent through this branch waits 100 ms after the add
                                // and 100 ms after the delete, about 200 ms in all.
                                await Task.Delay(100);
                                if (invN > 0 && ent != null)
                                {
                                    await database.DeleteInvoiceAsync(ent);
                                    await Task.Delay(100);
                                }
                            }
                        }

                    }
                }
                else
                {

                    // An empty store is reported as a warning, not as a success.
                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warrning", "There is no transactions to saved ?", "OK"));

                }

            }
            catch (Exception ex)
            {
                // The exception is shown here and not rethrown, so callers never see it and carry
                // on as if the send had finished.
                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warning", "Error Sending invoices to the Server , " + ex.Message, "OK"));
            }
        }

        /// <summary>
        /// Sends invoices of type 23. Nothing is exported unless the user is logged in online. The
        /// busy indicator stays on for both the export and the count refresh, and it is turned off
        /// before any message is shown.
        /// </summary>
        private async void OnSendRetSaleCommand(object sender, EventArgs e)
        {
            try
            {
                if (!clsModule.UserLoginOnline)
                {
                    string m1 = (lang == "ar") ? "يجب تسجيل دخول لتصدير البيانات." : "Please connect to server to send the data ?";
                    await DisplayAlert("Ok", m1, "Ok");
                    return;
                }
                _viewModel.LogIndecator = true;
                bool sent = await ExportInvoices(23);
                // The counts are reloaded whether or not everything was sent, so records that did
                // go through before a failure drop out of the totals.
                await LoadTransactionsCount();

                _viewModel.LogIndecator = false;
                // The success message is shown only when no sale return is left on the device.
                if (!sent)
                {
                    return;
                }
                string m2 = (lang == "ar") ? "تم نسخ الفواتير بنجاح." : "All Invoices has been sent to the Server."; 
                await DisplayAlert("Ok", m2 , "Ok");
            }
            catch (Exception ex)
            {
                // The indicator is reset here as well, because an exception skips the reset in the
                // try block.
                _viewModel.LogIndecator = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }


        /// <summary>
        /// Follows the same steps as the sale-return button, for receive vouchers through
        /// ExportReceiveVouchers.
        /// </summary>
        private async void OnSendReceiveCommand(object sender, EventArgs e)
        {
            try
            {
                if (!clsModule.UserLoginOnline)
                {

                    string m1 = (lang == "ar") ? "يجب تسجيل دخول لتصدير البيانات." : "Please connect to server to send the data ?";
                    await DisplayAlert("Ok", m1, "Ok");
                    return;
                }

                _viewModel.LogIndecator = true;
                bool sent = await ExportReceiveVouchers();
                await LoadTransactionsCount();
                _viewModel.LogIndecator = false;

                // False means at least one type 7 voucher is still stored, for example after a
                // lost connection or an add that returned zero. The handler then ends silently,
                // apart from any alert the sender raised.
                if (!sent)
                {
                    return;
                }

                string m2 = (lang == "ar") ? "تم نسخ سندات القبض بنجاح." : "All receive voucher has been sent to the Server.";
                await DisplayAlert("Ok", m2, "Ok");

            }
            catch (Exception ex)
            {
                _viewModel.LogIndecator = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Runs the receive-voucher export off the calling thread. The returned flag is true only
        /// when no receive vouchers remain stored after the send.
        /// </summary>
        private async Task<bool> ExportReceiveVouchers()
        {
            // ok is captured by the lambda and written inside Task.Run. The lambda's own return
            // value is not read, so the method returns the captured variable after the await.
            bool ok = false;

            await Task.Run(async () =>
            {
                await SendReceiveVouchersToServer();
                // The store is read again after the send instead of counting successes, so any
                // voucher that was skipped or failed in the loop makes the result false.
                ok = (await database.GetAllVouchersAsync(7)).Count == 0;

                return ok;
            });
            return ok;
        }

        /// <summary>
        /// Follows the same pattern as SendInvoicesToServer for type 7 vouchers. An entry with no
        /// details is reloaded by its GUID first, and a voucher is removed locally only when
        /// AddVoucherAsync returns above zero.
        /// </summary>
        public async Task SendReceiveVouchersToServer()
        {
            try
            {
                // When offline nothing is sent, so ExportReceiveVouchers finds the vouchers still
                // stored and the success message is withheld.
                if (!clsCommon.WorkOnLine())
                {
                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warrning", "Internet Conenction is Required!", "OK"));
                    return;
                }

                List<VisTakePaymentInfo> offLine = await database.GetAllVouchersAsync(7);
                if (offLine.Count > 0)
                {
                    foreach (VisTakePaymentInfo enty in offLine)
                    {

                        Guid ginv = enty.GetGUID;
                        if (enty.Details.Count > 0)
                        {
                            int invN = await visdatabase.AddVoucherAsync(enty);
                            // Every voucher sent and deleted costs two 100 ms pauses; ten vouchers
                            // add about two seconds to the export.
                            await Task.Delay(100);
                            if (invN > 0 && enty != null)
                            {
                                await database.DeleteVoucherAsync(enty);
                                await Task.Delay(100);
                            }
                        }
                        else
                        {
                            VisTakePaymentInfo ent = await database.GetVoucherGuidAsync(ginv);

                            if (ent.Details.Count > 0)
                            {
                                int invN = await visdatabase.AddVoucherAsync(ent);
                                await Task.Delay(100);
                                if (invN > 0 && ent != null)
                                {
                                    await database.DeleteVoucherAsync(ent);
                                    await Task.Delay(100);
                                }
                            }
                        }
                    }
                }

                else
                {
                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warrning", "There is no transactions to saved ?", "OK"));
                }
            }
            catch (Exception ex)
            {
                // Send errors are reported here and not rethrown, so OnSendReceiveCommand's own
                // catch handles only failures outside this method.
                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Error", ex.Message, "Ok"));
            }
        }

        /// <summary>
        /// The payment version of the receive button, using ExportPaymentVouchers and type 8.
        /// </summary>
        private async void OnSendPaymentCommand(object sender, EventArgs e)
        {
            try
            {
                if (!clsModule.UserLoginOnline)
                {
                    string m1 = (lang == "ar") ? "يجب تسجيل دخول لتصدير البيانات." : "Please connect to server to send the data ?";
                    await DisplayAlert("Ok", m1, "Ok");
                    return;
                }

                _viewModel.LogIndecator = true;
                bool sent = await ExportPaymentVouchers();
                await LoadTransactionsCount();
                _viewModel.LogIndecator = false;

                if (!sent)
                {
                    return;
                }

                string m2 = (lang == "ar") ? "تم نسخ سندات الصرف بنجاح." : "All payment voucher has been sent to the Server.";
                await DisplayAlert("Ok", m2, "Ok");

            }
            catch (Exception ex)
            {
                _viewModel.LogIndecator = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Runs the payment-voucher export off the calling thread. The returned flag is true only
        /// when no payment vouchers remain stored after the send.
        /// </summary>
        private async Task<bool> ExportPaymentVouchers()
        {
            bool ok = false;

            await Task.Run(async () =>
            {
                await SendPaymentVouchersToServer();
                ok = (await database.GetAllVouchersAsync(8)).Count == 0;

                return ok;
            });
            return ok;
        }

        /// <summary>
        /// Sends stored type 8 vouchers with the same add-then-delete rule. Unlike the receive
        /// sender, it does not reload an entry whose Details list is empty. Such an entry stays in
        /// the store, and ExportPaymentVouchers returns false while it remains.
        /// </summary>
        public async Task SendPaymentVouchersToServer()
        {
            try
            {
                if (!clsCommon.WorkOnLine())
                {
                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warrning", "Internet Conenction is Required!", "OK"));
                    return;
                }

                List<VisTakePaymentInfo> offLine = await database.GetAllVouchersAsync(8);
                if (offLine.Count > 0)
                {
                    foreach (VisTakePaymentInfo enty in offLine)
                    {

                        Guid ginv = enty.GetGUID;
                        if (enty.Details.Count > 0)
                        {
                            int invN = await visdatabase.AddVoucherAsync(enty);
                            await Task.Delay(100);
                            if (invN > 0 && enty != null)
                            {
                                await database.DeleteVoucherAsync(enty);
                                await Task.Delay(100);
                            }
                        }

                    }
                }
                else
                {

                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warrning", "There is no transactions to saved ?", "OK"));

                }

            }
            catch (Exception ex)
            {
                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Error", ex.Message, "Ok"));
            }
        }


        /// <summary>
        /// Sends orders of type 37. OnSendOrder2Command runs the same steps with type 36.
        /// </summary>
        private async void OnSendOrderCommand(object sender, EventArgs e)
        {
            try
            {
                if (!clsModule.UserLoginOnline)
                {
                    string m1 = (lang == "ar") ? "يجب تسجيل دخول لتصدير البيانات." : "Please connect to server to send the data ?";
                    await DisplayAlert("Ok", m1, "Ok");
                    return;
                }

                _viewModel.LogIndecator = true;
                bool sent = await ExportOrders(37);
                await LoadTransactionsCount();

                _viewModel.LogIndecator = false;

                if (!sent)
                {
                    return;
                }

                string m2 = (lang == "ar") ? "تم نسخ الطلبيات بنجاح." : "All Orders has been sent to the Server.";
                await DisplayAlert("Ok", m2, "Ok");
            }
            catch (Exception ex)
            {
                _viewModel.LogIndecator = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Differs from OnSendOrderCommand only in the type passed to ExportOrders and to its
        /// recount.
        /// </summary>
        private async void OnSendOrder2Command(object sender, EventArgs e)
        {
            try
            {
                if (!clsModule.UserLoginOnline)
                {
                    string m1 = (lang == "ar") ? "يجب تسجيل دخول لتصدير البيانات." : "Please connect to server to send the data ?";
                    await DisplayAlert("Ok", m1, "Ok");
                    return;
                }

                _viewModel.LogIndecator = true;
                bool sent = await ExportOrders(36);
                await LoadTransactionsCount();
                _viewModel.LogIndecator = false;

                if (!sent)
                {
                    return;
                }

                string m2 = (lang == "ar") ? "تم نسخ الطلبيات بنجاح." : "All Orders has been sent to the Server.";
                await DisplayAlert("Ok", m2, "Ok");

            }
            catch (Exception ex)
            {
                _viewModel.LogIndecator = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }


        /// <summary>
        /// Runs the order export off the calling thread for the given type. The flag is true only
        /// when no orders of that type remain stored after the send.
        /// </summary>
        private async Task<bool> ExportOrders(int tp)
        {
            bool ok = false;

            await Task.Run(async () =>
            {
                await SendOrdersToServer(tp);
                ok = (await database.GetAllOrdersAsync(tp)).Count == 0;

                return ok;
            });
            return ok;
        }


        /// <summary>
        /// Sends stored orders of type tp with the same add-then-delete rule as the invoice sender.
        /// Unlike the other senders, it shows no alert when no orders of that type are stored. An
        /// empty send therefore ends with the caller's success message, because the recount finds
        /// zero orders.
        /// </summary>
        public async Task SendOrdersToServer(int tp)
        {
            try
            {
                if (!clsCommon.WorkOnLine())
                {
                    await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warrning", "Internet Conenction is Required!", "OK"));
                    return;
                }

                List<VisOrdersInfo> offLine = await database.GetAllOrdersAsync(tp);
                if (offLine.Count > 0)
                {

                    foreach (VisOrdersInfo inv in offLine)
                    {
                        int iid = inv.GetOID;
                        Guid ginv = inv.GetGUID;

                        if (inv.Details.Count > 0)
                        {
                            // This branch has no pauses, while the GUID-reload branch below waits
                            // 100 ms after the add and after the delete.
                            int invN = await visdatabase.AddOrderAsync(inv);
                            if (invN > 0 && inv != null)
                            {
                                await database.DeleteOrderAsync(inv);
                            }

                        }
                        else
                        {
                            VisOrdersInfo ent = await database.GetOrderGuidAsync(ginv);

                            if (ent.Details.Count > 0)
                            {
                                int invN = await visdatabase.AddOrderAsync(ent);
                                await Task.Delay(100);
                                if (invN > 0 && ent != null)
                                {
                                    await database.DeleteOrderAsync(ent);
                                    await Task.Delay(100);
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // The exception does not reach ExportOrders, which still recounts what is left and
                // returns false if any order remains.
                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Warning", "Error Sending invoices to the Server , " + ex.Message, "OK"));
            }
        }

        /// <summary>
        /// Deletes all local sale invoices (type 22) without sending them first.
        /// </summary>
        private async void OnDelSaleCommand(object sender, EventArgs e)
        {
            try
            {
                // The helper's flag is not read, so the success message appears unless a delete
                // throws.
                await DeleteSaleInvoices();
                string m2 = (lang == "ar") ? "تم حذف فواتير المبيع بنجاح." : "All sale invoices has been deleted.";
                await DisplayAlert("Ok", m2, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Reads every type 22 invoice and deletes them one by one on a worker thread. ok is set to
        /// true before the loop, so the flag does not depend on the deletes. An exception inside
        /// comes back through the awaited Task.Run to the handler's catch.
        /// </summary>
        private async Task<bool> DeleteSaleInvoices()
        {
            bool ok = false;

            await Task.Run(async () =>
            {
                ok = true;
                foreach (VisInvoiceInfo inv in await database.GetAllInvoicesAsync(22)) await database.DeleteInvoiceAsync(inv);

                return ok;
            });
            return ok;

        }

        /// <summary>
        /// Clears orders through DeleteOrders without sending them first.
        /// </summary>
        private async void OnDelOrderCommand(object sender, EventArgs e)
        {
            try
            {
                await DeleteOrders();
                string m2 = (lang == "ar") ? "تم حذف الطلبيات بنجاح." : "All orders has been deleted.";
                await DisplayAlert("Ok", m2, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        private async Task<bool> DeleteOrders()
        {
            bool ok = false;

            await Task.Run(async () =>
            {
                ok = true;
                // No type is passed here, unlike the send path, which filters orders by 37 or 36.
                await database.DeleteAllOrderAsync();

                return ok;
            });
            return ok;

        } 
        
        /// <summary>
        /// Calls Delete2Orders, whose body matches DeleteOrders, so both order delete buttons make
        /// the same DeleteAllOrderAsync call.
        /// </summary>
        private async void OnDelOrder2Command(object sender, EventArgs e)
        {
            try
            {
                await Delete2Orders();
                string m2 = (lang == "ar") ? "تم حذف الطلبيات بنجاح." : "All orders has been deleted.";
                await DisplayAlert("Ok", m2, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        private async Task<bool> Delete2Orders()
        {
            bool ok = false;

            await Task.Run(async () =>
            {
                ok = true;
                await database.DeleteAllOrderAsync();

                return ok;
            });
            return ok;

        }

        /// <summary>
        /// Deletes every stored type 23 invoice through DeleteSaleReturnInvoices without sending
        /// them.
        /// </summary>
        private async void OnDelRetSaleCommand(object sender, EventArgs e)
        {
            try
            {
                await DeleteSaleReturnInvoices();
                string m2 = (lang == "ar") ? "تم حذف فواتير مرتجع المبيع بنجاح." : "All sale return invoices has been deleted.";
                await DisplayAlert("Ok", m2, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        private async Task<bool> DeleteSaleReturnInvoices()
        {
            bool ok = false;

            await Task.Run(async () =>
            {
                ok = true;
                // The same delete loop as DeleteSaleInvoices, with type 23 in place of 22.
                foreach (VisInvoiceInfo inv in await database.GetAllInvoicesAsync(23)) await database.DeleteInvoiceAsync(inv);

                return ok;
            });
            return ok;

        }

        /// <summary>
        /// Deletes all local receive vouchers (type 7). The payment button passes type 8 to the same
        /// call.
        /// </summary>
        private async void OnDelReceiveCommand(object sender, EventArgs e)
        {
            try
            {
                await DeleteAllVouchers(7);
                string m2 = (lang == "ar") ? "تم حذف سندات القبض بنجاح." : "All receive voucher has been deleted.";
                await DisplayAlert("Ok", m2, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Deletes each voucher stored for tp, one at a time, on a worker thread. With none stored,
        /// the loop does nothing and true is still returned.
        /// </summary>
        private async Task<bool> DeleteAllVouchers(int tp)
        {
            bool ok = false;

            await Task.Run(async () =>
            {
                ok = true;
                foreach (VisTakePaymentInfo entry in await database.GetAllVouchersAsync(tp)) await database.DeleteVoucherAsync(entry);

                return ok;
            });
            return ok;

        }

        /// <summary>
        /// Uses the same DeleteAllVouchers as the receive button, with the payment type 8.
        /// </summary>
        private async void OnDelPaymentCommand(object sender, EventArgs e)
        {
            try
            {
                await DeleteAllVouchers(8);
                string m2 = (lang == "ar") ? "تم حذف سندات الدفع بنجاح." : "All payment vouchers has been deleted.";
                await DisplayAlert("Ok", m2, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Uses two separate try blocks. The first fetches categories from appService and reloads
        /// categories and items into the local store, and any failure there is ignored. The second
        /// block therefore always runs, loading items with LoadItems and reporting success or the
        /// error.
        /// </summary>
        private async void OnLoadItemListCommand(object sender, EventArgs e)
        {
            try
            {
                _viewModel.LogIndecator = true;
                clsCommon.CategoryList = await appService.GetItemCategories();
                await database.ReloadAllItemCategoriesAsync(clsCommon.CategoryList.ToList());
                // Only categories are fetched in this handler, so the items saved are whatever
                // clsCommon.ItemList already holds.
                await database.ReloadAllItemsAsync(clsCommon.ItemList.ToList());
            }
            catch (Exception)
            {
            }
            try
            {
                await LoadItems();
                _viewModel.LogIndecator = false;
                string m1 = (lang == "ar") ? "تم تحميل المواد بنجاح." : "Load items successfully.";
                await DisplayAlert("Ok", m1, "Ok");
            }
            catch (Exception ex)
            {
                _viewModel.LogIndecator = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Loads customers while the busy indicator is shown, then confirms in the chosen language.
        /// </summary>
        private async void OnLoadCustomerListCommand(object sender, EventArgs e)
        {
            try
            {
                _viewModel.LogIndecator = true;
                await LoadCustomers();
                _viewModel.LogIndecator = false;
                string m1 = (lang == "ar") ? "تم تحميل الزبائن بنجاح." : "Load customers successfully.";
                await DisplayAlert("Ok", m1, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        private void OnpickerFontSizeChange(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when no entry is selected, and the current size is then kept
            // unchanged.
            if (pickerFontSize.SelectedIndex == -1)
            {
                return;
            }

            double v = clsCommon.ToDouble((object)pickerFontSize.SelectedItem);

            _viewModel.FontSize = v;
        }

        private void OnpickerHeaderTabletSizeChange(object sender, EventArgs e)
        {
            if (pickerHeaderTabletSize.SelectedIndex == -1)
            {
                return;
            }

            double v = clsCommon.ToDouble((object)pickerHeaderTabletSize.SelectedItem);

            _viewModel.HeaderTabletSize = v;
        }

        /// <summary>
        /// Uses the same guard and conversion as the other size pickers, writing DetailTabletSize.
        /// </summary>
        private void OnpickerDetailTabletSizeChange(object sender, EventArgs e)
        {
            if (pickerDetailTabletSize.SelectedIndex == -1)
            {
                return;
            }

            double v = clsCommon.ToDouble((object)pickerDetailTabletSize.SelectedItem);

            _viewModel.DetailTabletSize = v;
        }

        /// <summary>
        /// Uses the same guard and conversion as the other size pickers, writing LblStyleSize.
        /// </summary>
        private void OnpickerLblStyleSizeChange(object sender, EventArgs e)
        {
            if (pickerLblStyleSize.SelectedIndex == -1)
            {
                return;
            }

            double v = clsCommon.ToDouble((object)pickerLblStyleSize.SelectedItem);

            _viewModel.LblStyleSize = v;
        }

        private async void OnLoadToolsListCommand(object sender, EventArgs e)
        {
            try
            {
                _viewModel.LogIndecator = true;
                // The 2 ms await yields once after the indicator is raised, before LoadTools
                // starts.
                await Task.Delay(2);
                await LoadTools();
                _viewModel.LogIndecator = false;
                string m1 = (lang == "ar") ? "تم تحميل البيانات بنجاح." : "Load data successfully.";
                await DisplayAlert("Ok", m1, "Ok");
            }
            catch (Exception ex)
            {
                _viewModel.LogIndecator = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Follows the same indicator and message pattern as the tools button, calling LoadReports.
        /// </summary>
        private async void OnLoadReportsWebListCommand(object sender, EventArgs e)
        {
            try
            {
                _viewModel.LogIndecator = true;
                await LoadReports();
                _viewModel.LogIndecator = false;
                string m1 = (lang == "ar") ? "تم تحميل البيانات بنجاح." : "Load data successfully.";
                await DisplayAlert("Ok", m1, "Ok");
            }
            catch (Exception ex)
            {
                _viewModel.LogIndecator = false;
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Stores the selected property's Zprid as text in _viewModel.ReceiveProp. An entry whose
        /// GetId is zero or less is ignored, so the previous value stays.
        /// </summary>
        private void OnReceivePropCommand(object sender, EventArgs e)
        {
            try
            {

                if (ReceivePropList.SelectedIndex == -1)
                {
                    return;
                }

                // The cast expects VisEntPropertyInfo items; an item of another type throws
                // InvalidCastException, which the catch shows as an alert.
                VisEntPropertyInfo ent = (VisEntPropertyInfo)ReceivePropList.SelectedItem;
                if (ent.GetId > 0)
                {
                    _viewModel.ReceiveProp = ent.GetZprid.ToString();
                }
            }
            catch (Exception ex)
            {
                // DisplayAlert is not awaited because this handler is synchronous, so the alert is
                // started and the method returns at once.
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The payment version of OnReceivePropCommand, writing PaymentProp from PaymentPropList
        /// with the same GetId guard.
        /// </summary>
        private void OnPaymentPropCommand(object sender, EventArgs e)
        {
            try
            {

                if (PaymentPropList.SelectedIndex == -1)
                {
                    return;
                }

                VisEntPropertyInfo ent = (VisEntPropertyInfo)PaymentPropList.SelectedItem;
                if (ent.GetId > 0)
                {
                    _viewModel.PaymentProp = ent.GetZprid.ToString();
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Keeps exactly one of the three panels visible. Any part other than 2 or 3, for example 0
        /// or 4, falls to the default and shows panel 1.
        /// </summary>
        private void ShowCommandPart(int part)
        {
            switch (part)
            {
                case 1:
                    onCommand1.IsVisible = true;
                    onCommand2.IsVisible = false;
                    onCommand3.IsVisible = false;
                    break;
                case 2:
                    onCommand1.IsVisible = false;
                    onCommand2.IsVisible = true;
                    onCommand3.IsVisible = false;
                    break;
                case 3:
                    onCommand1.IsVisible = false;
                    onCommand2.IsVisible = false;
                    onCommand3.IsVisible = true;
                    break;
                default:
                    onCommand1.IsVisible = true;
                    onCommand2.IsVisible = false;
                    onCommand3.IsVisible = false;
                    break;
            }
        }

        private void OnButton1Clicked(object sender, EventArgs args)
        {
            ShowCommandPart(1);
        }

        private void OnButton2Clicked(object sender, EventArgs args)
        {
            // The count refresh is not awaited, so panel 2 is shown while the counts are still
            // loading.
            LoadTransactionsCount();
            ShowCommandPart(2);
        }

        private void OnButton3Clicked(object sender, EventArgs args)
        {
            ShowCommandPart(3);
        }
    }
}
