/*
 * Drives a reports screen that shows summary totals and per-type transaction lists. The
 * constructor gets the database and main service from DependencyService, makes ReportsPageModel
 * the binding context, sets text direction from the current culture, caches the accounts list and
 * starts the total loaders. Those loaders, and the list loaders run by the buttons, query records
 * by numeric type code, push formatted totals, counts and sums into the view model, and ask it to
 * recompute its summaries. The accounts list in clsCommon supplies account names for rows. GetTp
 * remembers which list is shown so Edit can open the matching page for the tapped row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using lanreTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.ServicesDB;
using lanreTor.Services;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportsPage : ContentPage
    {
        /// <summary>
        /// View model that is the final BindingContext; every total, count and selected row goes
        /// through it.
        /// </summary>
        ReportsPageModel _viewModel;

        protected IDatabase database;
        IMainService appService;

        
        private int itemRowNumber;
        private double _pageWidth;
        /// <summary>
        /// Raises OnPropertyChanged so bindings to the page refresh when the constructor assigns a
        /// width.
        /// </summary>
        public double PageWidth
        {
            get => _pageWidth;
            set
            {
                _pageWidth = value;
                OnPropertyChanged(nameof(PageWidth));
            }
        }

        /// <summary>
        /// Type code of the list currently shown (7, 8, 22, 23 or 37), written by the list buttons
        /// and read by OnEditClicked; while it is still 0, Edit opens nothing.
        /// </summary>
        int GetTp;
        /// <summary>
        /// Two-letter culture code; "ar" switches the form to right-to-left and makes account names
        /// use their Arabic field.
        /// </summary>
        string lang = "en";

        double pFontSize = 18;
        double bFont_Size = 18;
        double _labelStyle = 16;

        public ReportsPage()
        {
            InitializeComponent();
            // The list rows use the cell built in ReportsPage.RowTemplate.
            lstUserItems.ItemTemplate = new DataTemplate(CreateReportCell);
            // Any exception during setup is swallowed, so the page still appears with whatever
            // state was set before the failure.
            try
            {

                appService = DependencyService.Get<IMainService>();

                database = DependencyService.Get<IDatabase>();
                BindingContext = new PrintPageViewModel();
                // This second assignment replaces the first, so bindings resolve against
                // ReportsPageModel.
                BindingContext = _viewModel = new ReportsPageModel();
                lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                visReportsForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                // Set before LoadAllLists because its naming loop reads IsArabic to pick ANa or
                // ENa.
                clsCommon.IsArabic = lang == "ar" ? true : false;
                LoadAllLists();
                pFontSize = clsCommon.Font_Size = 18;
                bFont_Size = clsCommon.Font_Size;
                // Publishes the size to application resources under the key bFont_Size for styles
                // that look it up there.
                App.Current.Resources["bFont_Size"] = bFont_Size;
                LoadAllLists();

                // Widths of 100 or less, including an unset 0, fall back to 360; for example, 0
                // gives 360 and 412 stays 412.
                if (clsCommon.Page_Width > 100d)
                {
                    PageWidth = clsCommon.Page_Width;
                }
                else
                {
                    PageWidth = 360d;
                }

                // Shrinks the grid's requested height by 160 units relative to the value it has at
                // this point.
                InvoiceGrid.HeightRequest = InvoiceGrid.HeightRequest - 160;

                // Green bar for an online login, blue otherwise; the cast requires MainPage to be
                // a NavigationPage, and any other page throws into the catch below.
                if (clsModule.UserLoginOnline == true)
                {
                    ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.MediumSeaGreen;
                }
                else
                {
                    ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.DodgerBlue;
                }

                // The loaders are async void and are not awaited, so the summary computed next
                // uses only the totals set so far; each loader calls GetSummeryTotal again after
                // its own queries.
                GetAllTotals();
                _viewModel.GetSummeryTotal();

            }
            catch (Exception ex)
            {

            }

        }
        void GetAllTotals()
        {
            GetInvoicesTotal();
            GetVouchersTotal();
        }
        /// <summary>
        /// Queries invoice types 20, 21, 22 and 23 one after another and sums GetTotal only for
        /// invoices whose GetHowBill is 1. For example, sales invoices of 150.5 and 49.5 with
        /// GetHowBill 1, plus one of 30 with another value, give TotSale "200.00" with
        /// culture-dependent separators. A null list leaves that total at 0, shown as "0.00".
        /// </summary>
        async void GetInvoicesTotal()
        {
            var tot1 = 0d;
            var tot2 = 0d;
            var tot3 = 0d;
            var tot4 = 0d;
            var tDis = 0d;
            // Purchase Total
            List<VisInvoiceInfo> invList = await database.GetAllInvoicesAsync(20);
            if (invList != null)
            {
                tot1 = invList.Where(i => i.GetHowBill == 1).Sum(i => i.GetTotal);
                tDis = invList.Where(i => i.GetHowBill == 1).Sum(i => i.GetTotDis);
                

            }
            _viewModel.TotPurchase = tot1.ToString("n2");

            // Return Purchase Total
            invList = await database.GetAllInvoicesAsync(21);
            if (invList != null)
            {
                tot4 = invList.Where(i => i.GetHowBill == 1).Sum(i => i.GetTotal);
                tDis = invList.Where(i => i.GetHowBill == 1).Sum(i => i.GetTotDis);
            }
            _viewModel.TotRetPurchase = tot4.ToString("n2");

            // Sales Total
            invList = await database.GetAllInvoicesAsync(22);
            if (invList != null)
            {
                tot2 = invList.Where(i => i.GetHowBill == 1).Sum(i => i.GetTotal);
                tDis = invList.Where(i => i.GetHowBill == 1).Sum(i => i.GetTotDis);
            }

            _viewModel.TotSale = tot2.ToString("n2");

            // Return Sales Total
            invList = await database.GetAllInvoicesAsync(23);
            if (invList != null)
            {
                tot3 = invList.Where(i => i.GetHowBill == 1).Sum(i => i.GetTotal);
                tDis = invList.Where(i => i.GetHowBill == 1).Sum(i => i.GetTotDis);
            }

            _viewModel.TotRetSale = tot3.ToString("n2");

            // Recomputed once all four invoice totals are assigned.
            _viewModel.GetSummeryTotal();

        }

        /// <summary>
        /// Voucher totals are net of discount and include every voucher, with no GetHowBill filter;
        /// receipts of 500 with discounts of 20 give TotReceive "480.00".
        /// </summary>
        async void GetVouchersTotal()
        {
            var tot1 = 0d;
            var tot2 = 0d;
            var dis1 = 0d;
            var dis2 = 0d;
            // Receipt Total
            var entrys = await database.GetAllVouchersAsync(7);
            if (entrys != null)
            {
                tot1 = entrys.Sum(i => i.GetTotal);
                dis1 = entrys.Sum(i => i.GetTotDis);
            }

            _viewModel.TotReceive = (tot1 - dis1).ToString("n2");

            // Payment Total
            entrys = await database.GetAllVouchersAsync(8);
            if (entrys != null)
            {
                tot2 = entrys.Sum(i => i.GetTotal);
                dis2 = entrys.Sum(i => i.GetTotDis);
            }

            _viewModel.TotPayment = (tot2 - dis2).ToString("n2");
            _viewModel.GetSummeryTotal();

        }

        /// <summary>
        /// Fetches accounts only when the shared cache is null or empty, then sets FullName on each
        /// account for the current language.
        /// </summary>
        async void LoadAllLists()
        {
            if (clsCommon.AccountsList == null  || !(clsCommon.AccountsList.Count > 0))
            {
                clsCommon.AccountsList = await appService.LoadAccountsList();
            }

            if (clsCommon.AccountsList.Count > 0)
            {
                foreach (VisAccounts acc in clsCommon.AccountsList)
                {
                    // Report rows copy FullName, so this choice decides which language their
                    // account names use.
                    acc.FullName = clsCommon.IsArabic ? acc.ANa : acc.ENa;
                }
            }

        }
        /// <summary>
        /// Like the other list buttons, this shows the list part, starts the loader for its type
        /// code and records the code in GetTp for Edit.
        /// </summary>
        void OnReciveClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
            LoadVouchersReportData(7);
            // The loader is not awaited, so these rows come from the shared cache; the loader
            // replaces them with its own results when its query completes.
            lstUserItems.ItemsSource = clsCommon.visReportData;
            lstUserItems.EndRefresh();
            GetTp = 7;
        }

        void OnPaymentsClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
            LoadVouchersReportData(8);
            lstUserItems.ItemsSource = clsCommon.visReportData;
            lstUserItems.EndRefresh();
            GetTp = 8;
        }

        void OnOrdersClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
            LoadOrderReportData(37);
            lstUserItems.ItemsSource = clsCommon.visReportData;
            lstUserItems.EndRefresh();
            GetTp = 37;

        }

        void OnRetSalesClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
            LoadInvoiceReportData(23);
            lstUserItems.ItemsSource = clsCommon.visReportData;
            lstUserItems.EndRefresh();
            GetTp = 23;
        }

        void OnSalesClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
            LoadInvoiceReportData(22);
            lstUserItems.ItemsSource = clsCommon.visReportData;
            lstUserItems.EndRefresh();
            GetTp = 22;
        }

        /// <summary>
        /// Builds one row per invoice of type tp, with no GetHowBill filter, unlike
        /// GetInvoicesTotal. It counts the rows and sums their amounts and taxes, then stores the
        /// rows in the view model, the shared cache and the list before recomputing the summary.
        /// </summary>
        async void LoadInvoiceReportData(int tp)
        {

            var results = new List<VisReportData>();
            var visRep = new VisReportData();

            var list = await database.GetAllInvoicesAsync(tp);

            var summary = 0d;
            var tax = 0d;
            var cnt = 0;
            // An empty result still runs the code below, so the list is cleared and count, sum and
            // tax become 0.
            if (list.Count > 0)
            {
                foreach (VisInvoiceInfo inv in list)
                {
                    visRep = new VisReportData();
                    visRep.Id = inv.GetIID;
                    visRep.GetNumber = inv.GetINum;
                    visRep.GetGUID = inv.GetGUID;
                    visRep.GetDate = inv.GetIDate.ToShortDateString();
                    // A failed account lookup leaves GetAccount unset, but the row is still added.
                    try
                    {
                        // The account shown is the invoice's debit account; the first account with
                        // a matching Aid wins.
                        var acc = clsCommon.AccountsList.Where(a => a.Aid == inv.GetDebt).FirstOrDefault();
                        if (acc != null)
                        {
                            visRep.GetAccount = acc.FullName;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    visRep.GetAmount = inv.GetTotal;
                    visRep.GetDis = inv.GetTotDis;
                    results.Add(visRep);
                    cnt += 1;
                    // The sum uses the gross total, not net of discount; invoices of 100, 50 and
                    // 25 give ItemsSummary 175.
                    summary += visRep.GetAmount;
                    tax += inv.GetTax;
                }
            }



            _viewModel.ItemsCount = cnt;
            _viewModel.ItemsSummary = summary;
            _viewModel.ItemsTax = tax;
            // Kept in the shared cache so later button clicks, which assign ItemsSource from it
            // straight away, show these rows.
            clsCommon.visReportData = results;
            lstUserItems.ItemsSource = results;
            lstUserItems.EndRefresh();
            _viewModel.SetSummaryInvoice();

        }

        /// <summary>
        /// Same flow as the invoice loader, but for vouchers of type tp; tax stays 0 for every
        /// voucher.
        /// </summary>
        async void LoadVouchersReportData(int tp)
        {

            var results = new List<VisReportData>();
            var visRep = new VisReportData();

            var list = await database.GetAllVouchersAsync(tp);

            var summary = 0d;
            var tax = 0d;
            var cnt = 0;
            if (list.Count > 0)
            {
                foreach (VisTakePaymentInfo inv in list)
                {
                    visRep = new VisReportData();
                    visRep.Id = inv.GetPID;
                    visRep.GetGUID = inv.GetGUID;
                    visRep.GetNumber = inv.GetPnum;
                    visRep.GetDate = inv.GetPDate.ToShortDateString();
                    try
                    {
                        // The account comes from the first detail line, using the credit account
                        // for payments (8) and the debit account otherwise. A voucher with no
                        // details throws here, and the catch leaves its account blank.
                        var acc = clsCommon.AccountsList.Where(a => a.Aid == (tp == 8 ? inv.Details[0].GetAIDcredit : inv.Details[0].GetAIDdebt)).FirstOrDefault();
                        if (acc != null)
                        {
                            visRep.GetAccount = acc.FullName;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    visRep.GetAmount = inv.GetTotal;
                    visRep.GetDis = inv.GetTotDis;
                    results.Add(visRep);
                    cnt += 1;
                    summary += visRep.GetAmount;
                    tax += 0;
                }
            }



            _viewModel.ItemsCount = cnt;
            _viewModel.ItemsSummary = summary;
            _viewModel.ItemsTax = tax;
            clsCommon.visReportData = results;
            lstUserItems.ItemsSource = results;
            lstUserItems.EndRefresh();
            _viewModel.SetSummaryInvoice();

        }

        /// <summary>
        /// Same flow for orders: the account comes from GetAID, the date from GetODate1 and the
        /// discount from GetDis, and tax stays 0.
        /// </summary>
        async void LoadOrderReportData(int tp)
        {

            var results = new List<VisReportData>();
            var visRep = new VisReportData();

            var list = await database.GetAllOrdersAsync(tp);

            var summary = 0d;
            var tax = 0d;
            var cnt = 0;
            if (list.Count > 0)
            {
                foreach (VisOrdersInfo inv in list)
                {
                    visRep = new VisReportData();
                    visRep.Id = inv.GetOID;
                    visRep.GetGUID = inv.GetGUID;
                    visRep.GetNumber = inv.GetONum;
                    visRep.GetDate = inv.GetODate1.ToShortDateString();
                    try
                    {
                        var acc = clsCommon.AccountsList.Where(a => a.Aid == inv.GetAID).FirstOrDefault();
                        if (acc != null)
                        {
                            visRep.GetAccount = acc.FullName;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    visRep.GetAmount = inv.GetTotal;
                    visRep.GetDis = inv.GetDis;
                    results.Add(visRep);
                    cnt += 1;
                    summary += visRep.GetAmount;
                    tax += 0;
                }
            }



            _viewModel.ItemsCount = cnt;
            _viewModel.ItemsSummary = summary;
            _viewModel.ItemsTax = tax;
            clsCommon.visReportData = results;
            lstUserItems.ItemsSource = results;
            lstUserItems.EndRefresh();
            _viewModel.SetSummaryInvoice();

        }

        private void OnOldBalanceChanged(object sender, TextChangedEventArgs e)
        {
            var value = e.NewTextValue;

            var bal = clsDbase.ToDouble(e.NewTextValue);
            _viewModel.GetOldBalance = bal;
            _viewModel.GetSummeryTotal();
        }

        void OldBalance_Focused(object sender, FocusEventArgs e)
        {
            // Queued on the main thread, then the whole text is selected so typing replaces the
            // previous balance.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                totOldBalance1.CursorPosition = 0;
                // Null text selects nothing instead of throwing.
                totOldBalance1.SelectionLength = totOldBalance1.Text == null ? 0 : totOldBalance1.Text.Length;

            });
        }

        /// <summary>
        /// Part 1 holds the totals; the list buttons switch to part 2.
        /// </summary>
        void OnTotalsClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(1);
        }

        /// <summary>
        /// Needs a selected row with a non-empty GUID. It then opens the editor that matches GetTp:
        /// sales, return sales or sales order. Voucher types 7 and 8 open nothing.
        /// </summary>
        async void OnEditClicked(object sender, EventArgs e)
        {
            if (_viewModel.MyTransSelected == null)
            {
                return;
            }
            var gu1 = _viewModel.MyTransSelected.GetGUID;
            if(gu1 == Guid.Empty)
            {
                return;
            }
            switch (GetTp)
            {
                case 7: // Vouchers - receive
                    break;
                case 8: // Vouchers - Payments
                    break;
                case 22: // Sales
                    await Navigation.PushAsync(new POSPage(gu1));
                    break;
                case 23: // Return Sales
                    await Navigation.PushAsync(new POSReturnPage(gu1));
                    break;
                case 37: // Sales Order
                    await Navigation.PushAsync(new POSOrderPage(gu1, null, 0));
                    break;
                default:
                    break;
            }
        }

        void OnPart2Clicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
        }

        /// <summary>
        /// Taps on anything other than a VisReportData clear the selection through the as cast,
        /// which makes Edit return early.
        /// </summary>
        void gridTransSelected(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item;
            _viewModel.MyTransSelected = item as VisReportData;
        }
    }
}
