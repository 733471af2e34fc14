// The sale jobs: a sale invoice saved from SaleTabsForm, a sale return
// against a saved invoice from POSReturnPage, and offline documents listed and opened by
// ReportsPage; driven from TasksPage against the stand-in server, plus the rules they rest on.
using System;
using System.Data;
using System.Linq;
using lanreTor.Models;
using lanreTor.Views;
using Xunit;

namespace lanreTor.Tests
{
    public class SaleTests : AppTestBase
    {
        /// <summary>
        /// Logs in online as a seller whose sale / sale-return properties are 22 / 23 (PropWork 1:
        /// works on the server only, which the return's invoice list needs), after seeding what a
        /// sale reads off the server: the sale property (warehouse 1, cash box 181, sales account
        /// 412, currency 1), the currency, a unit, the item Milk (MID 5) priced 2.5 and the
        /// customer Ahmad (account 300).
        /// </summary>
        TasksPage LoginSeller(int propWork = 1, double maxBalance = 0)
        {
            // A fresh app process starts with no current customer; clsCommon outlives the host.
            clsCommon.CurrentCustomerInfo = null;
            StartApp();
            StoreActivatedDevice();
            AddServerUser(7, "seller", "pass7", 2);
            Sql("UPDATE tblUsers SET PropSaleID = 22, PropSaleRetID = 23, PropWork = @p0 WHERE UID = 7", propWork);
            Sql("INSERT INTO tblPropInvoice (PRID, ZPRID, Ana, Ena, Book, Tp, IsInv, WID, AIDbox, AIDsale, CID) VALUES (1, 22, 'Sale', 'Sale', 'S', 22, 1, 1, 181, 412, 1)");
            Sql("INSERT INTO tblCList (CID, ANa, ENa, Price, IsMain) VALUES (1, 'Cur', 'Cur', 1, 1)");
            Sql("INSERT INTO tblUnits (UID, ANa, ENa) VALUES (1, 'Box', 'Box')");
            Sql("INSERT INTO tblMatClass (CLAID, Opt2) VALUES (1, 0)");
            Sql("INSERT INTO tblMats (MID, ANa, ENa, Code, UID, IsMat, CLAID) VALUES (5, 'Milk', 'Milk', 'M5', 1, 1, 1)");
            Sql("INSERT INTO tblMatPrices (MID, BranchId, Price4) VALUES (5, 0, 2.5)");
            Sql("INSERT INTO tblCustSupp (MID, AID, ANa, ENa, MType, BranchID) VALUES (3, 300, 'Ahmad', 'Ahmad', 1, 0)");
            Sql("UPDATE tblCustSupp SET MaxBalance = @p0 WHERE AID = 300", maxBalance);
            Sql("INSERT INTO tblAccounts (AID, ANa, ENa) VALUES (300, 'Ahmad', 'Ahmad')");
            Login("seller", "pass7");
            return Assert.IsType<TasksPage>(host.CurrentPage);
        }

        /// <summary>On SaleTabsForm: picks the customer and adds qty of Milk as a line.</summary>
        void AddMilk(string qty)
        {
            host.Execute("pick MyCustomerList Ahmad");
            host.Execute("tap Select Item");
            host.Execute("type ItemCode milk");
            host.Execute("type ItemQty " + qty);
            host.Execute("tap Save");
        }

        /// <summary>Opens the payment panel (Amount), chooses cash or credit and saves there.</summary>
        void PayAndSave(bool credit)
        {
            host.Execute("tap posBTN10");
            host.Execute("check InvOnCash " + (credit ? "off" : "on"));
            host.Execute("check InvOnCreate " + (credit ? "on" : "off"));
            host.Execute("tap Save");
        }

        [Fact]
        public void SaleInvoiceIsSavedOnTheServer()
        {
            LoginSeller();
            // Device option bit 4: print after save (the plain print, no format bit set).
            Xamarin.Essentials.Preferences.Set("SLSSettingsOptions", 16);
            host.Execute("tap btnSale");
            Assert.IsType<SaleTabsForm>(host.CurrentPage);
            // No line yet: refused by the page's own check, and the saving note is gone.
            host.Execute("pick MyCustomerList Ahmad");
            Assert.DoesNotContain("[loading]", host.Execute("tap posBTN7"));
            Assert.Equal("Error saving:: Details not available", host.Alerts.Last());
            // A cash sale to Ahmad (the first invoice otherwise starts on credit), then a credit one.
            AddMilk("3");
            host.Execute("answer No");
            PayAndSave(credit: false);
            AddMilk("2");
            host.Execute("answer No");
            PayAndSave(credit: true);

            var head = Rows("SELECT IID, IType, INum, PropID, HowBill, AIDdebt, AIDcredit, CSAid, Total FROM tblSaleInvoice ORDER BY IID").Rows.Cast<DataRow>().ToList();
            Assert.Equal(2, head.Count);
            var h = head[0];
            Assert.Equal(22, Convert.ToInt32(h["IType"]));
            Assert.Equal(22, Convert.ToInt32(h["PropID"]));
            Assert.Equal(1, Convert.ToInt32(h["HowBill"]));
            Assert.Equal(181, Convert.ToInt32(h["AIDdebt"]));
            Assert.Equal(412, Convert.ToInt32(h["AIDcredit"]));
            Assert.Equal(7.5, Convert.ToDouble(h["Total"]));
            Assert.Equal(2, Convert.ToInt32(head[1]["HowBill"]));
            Assert.Equal(300, Convert.ToInt32(head[1]["AIDdebt"]));
            var line = Rows("SELECT IID, MID, Quant, Price, WID FROM tblMatMoves WHERE IType = 22 ORDER BY IID").Rows.Cast<DataRow>().First();
            Assert.Equal(Convert.ToInt32(h["IID"]), Convert.ToInt32(line["IID"]));
            Assert.Equal(5, Convert.ToInt32(line["MID"]));
            Assert.Equal(3.0, Convert.ToDouble(line["Quant"]));
            Assert.Equal(2.5, Convert.ToDouble(line["Price"]));
            Assert.Equal(1, Convert.ToInt32(line["WID"]));
            // Each sale's visit names the customer's account.
            Assert.All(Rows("SELECT Aid FROM tblDelegateVisits").Rows.Cast<DataRow>(), v => Assert.Equal(300, Convert.ToInt32(v["Aid"])));
            Assert.Single(host.Alerts, a => a.StartsWith("Error saving"));   // the empty one
            // The saved invoice went to the printer, one copy counted once.
            var printed = Printed();
            Assert.Contains("Ahmad", printed);
            Assert.Matches(@"Milk\s+Box\s+3\s+2\.5\s+7\.5", printed);
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT PrintCnt FROM tblSaleInvoice")));
        }

        [Fact]
        public void SaleLineCarriesItsPickedSerialsAndCostCentre()
        {
            LoginSeller();
            Sql("INSERT INTO tblMatSerial (Mid, Serial, Wid, IID, IID2) VALUES (5, 'SN-1', 1, 1, 0), (5, 'SN-2', 1, 1, 0)");
            Sql("INSERT INTO tblXCenter (ANa, ENa, Type) VALUES ('Colour', 'Colour', 1)");
            Sql("INSERT INTO tblXCenterDetails (XId, Number, ANa, ENa) VALUES (1, '7', 'Red', 'Red')");
            Sql("INSERT INTO tblXCenter (ANa, ENa, Type) VALUES ('Service', 'Service', 2)");
            Sql("INSERT INTO tblXCenterDetails (XId, Number, ANa, ENa) VALUES (2, '12', 'Delivery', 'Delivery'), (2, '13', 'Pickup', 'Pickup')");
            host.Execute("tap btnSale");
            AddMilk("1");
            host.Execute("tap Close");
            // The line's Serial panel: both serials picked make its quantity 2.
            host.Execute("pick ItemsListView 0");
            host.Execute("tap Select Item");
            host.Execute("tap Serial");
            foreach (var serial in new[] { "SN-1", "SN-2" })
            {
                host.Execute("pick ItemsListView " + serial);
                host.Execute("tap +");
            }
            host.Execute("tap Save");
            // The line's Cost Center panel: Delivery ticked for Service, Red for Colour, and
            // Service again shows Delivery ticked.
            host.Execute("tap Select Item");
            host.Execute("tap Cost Center");
            host.Execute("pick ItemsListView Service");
            host.Execute("check check#1 on");
            host.Execute("pick ItemsListView Colour");
            host.Execute("check radio#1 on");
            host.Execute("pick ItemsListView Service");
            host.Execute("tap Save");
            host.Execute("tap posBTN7");

            var line = Assert.Single(Rows("SELECT IID, Quant, XCenter FROM tblMatMoves WHERE IType = 22").Rows.Cast<DataRow>());
            Assert.Equal(2.0, Convert.ToDouble(line["Quant"]));
            Assert.Contains("\"Id\":7", (string)line["XCenter"]);
            Assert.Contains("\"Id\":12", (string)line["XCenter"]);
            Assert.DoesNotContain("\"Id\":13", (string)line["XCenter"]);
            var serials = Rows("SELECT Serial FROM tblMatMovesSerial WHERE IType = 22 AND IID = @p0 ORDER BY Serial", line["IID"]).Rows.Cast<DataRow>();
            Assert.Equal(new[] { "SN-1", "SN-2" }, serials.Select(r => (string)r["Serial"]));
        }

        [Fact]
        public void SaleReturnAgainstASavedInvoice()
        {
            LoginSeller();
            Sql("INSERT INTO tblPropInvoice (PRID, ZPRID, Ana, Ena, Book, Tp, IsInv, WID, AIDbox, AIDsale, CID) VALUES (2, 23, 'Return', 'Return', 'R', 23, 1, 1, 181, 415, 1)");
            Sql("INSERT INTO tblSaleInvoice (IType, INum, Book, IDate, PropID, AIDdebt, AIDcredit, Total, LTotal) VALUES (22, '1', 'S', @p0, 22, 300, 412, 7.5, 7.5)", DateTime.Today);
            var sale = Convert.ToInt32(Sql("SELECT MAX(IID) FROM tblSaleInvoice"));
            Sql("INSERT INTO tblMatMoves (IID, IType, MID, UID, Quant, Price, WID, Quant_Ret) VALUES (@p0, 22, 5, 1, 3, 2.5, 1, 0)", sale);

            host.Execute("tap btnSaleRet");
            Assert.IsType<POSReturnPage>(host.CurrentPage);
            host.Execute("pick MyCustomerList Ahmad");
            // Without its source invoice the return is refused.
            host.Execute("tap Item");
            host.Execute("pick itemListGrid Milk");
            host.Execute("tap Save");
            host.Execute("tap posBTN7");
            Assert.Contains(host.Alerts, a => a.Contains("Srouce invoice not selected ?"));
            host.Execute("tap Close");
            host.Execute("pick MyInvoicesList 1 ::");
            host.Execute("tap Item");
            host.Execute("pick itemListGrid Milk");
            host.Execute("tap Save");
            host.Execute("tap Close");
            // 4 of the 3 sold is refused; 1 is saved.
            host.Execute("pick lstUserItems 0");
            for (int i = 0; i < 3; i++) host.Execute("tap +");
            host.Execute("tap posBTN7");
            Assert.Contains(host.Alerts, a => a.Contains("Returned quantity is greater than the original ! Line[1]"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblSaleInvoice WHERE IType = 23")));
            for (int i = 0; i < 3; i++) host.Execute("tap -");
            Xamarin.Essentials.Preferences.Set("SLSSettingsOptions", 16);
            host.Execute("answer No");
            host.Execute("tap posBTN7");

            var ret = Assert.Single(Rows("SELECT IID, PropID, RetInv_ID, AIDcredit, Total FROM tblSaleInvoice WHERE IType = 23").Rows.Cast<DataRow>());
            Assert.Equal(23, Convert.ToInt32(ret["PropID"]));
            Assert.Equal(sale, Convert.ToInt32(ret["RetInv_ID"]));
            Assert.Equal(300, Convert.ToInt32(ret["AIDcredit"]));
            Assert.Equal(2.5, Convert.ToDouble(ret["Total"]));
            var line = Assert.Single(Rows("SELECT IID, MID, Quant FROM tblMatMoves WHERE IType = 23").Rows.Cast<DataRow>());
            Assert.Equal(Convert.ToInt32(ret["IID"]), Convert.ToInt32(line["IID"]));
            Assert.Equal(1.0, Convert.ToDouble(line["Quant"]));
            Assert.Equal(1.0, Convert.ToDouble(Sql("SELECT Quant_Ret FROM tblMatMoves WHERE IID = @p0 AND IType = 22", sale)));
            // Printed after the save (bit 4), counted once.
            Assert.Matches(@"Milk\s+Box\s+1\s+2\.5\s+2\.5", Printed());
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT PrintCnt FROM tblSaleInvoice WHERE IType = 23")));
        }

        [Fact]
        public void ReportsPageListsAndOpensAnOfflineInvoice()
        {
            // Logged in once online (which stores the login) and Settings > Load kept the
            // items, customers and document types on the device; then again offline.
            LoginSeller(propWork: 0);
            // Bread (MID 6, 1.25) and the customer Sami (account 301), for the sale made in POSPage.
            Sql("INSERT INTO tblMats (MID, ANa, ENa, Code, UID, IsMat, CLAID) VALUES (6, 'Bread', 'Bread', 'B6', 1, 1, 1)");
            Sql("INSERT INTO tblMatPrices (MID, BranchId, Price4) VALUES (6, 0, 1.25)");
            Sql("INSERT INTO tblCustSupp (MID, AID, ANa, ENa, MType, BranchID) VALUES (4, 301, 'Sami', 'Sami', 1, 0)");
            Sql("INSERT INTO tblAccounts (AID, ANa, ENa) VALUES (301, 'Sami', 'Sami')");
            LoadSettingsAndLoginOffline();
            Assert.Equal(1, clsModule.GetIsOffline);
            host.Execute("tap btnSale");
            Assert.IsType<SaleTabsForm>(host.CurrentPage);
            AddMilk("3");
            host.Execute("tap posBTN7");
            host.Execute("arrow");
            var local = Xamarin.Forms.DependencyService.Get<lanreTor.ServicesDB.IDatabase>();
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblSaleInvoice")));

            host.Execute("tap btnReports");
            Assert.IsType<ReportsPage>(host.CurrentPage);
            var screen = host.Execute("tap Sales");
            Assert.Contains("[0] 1 | ", screen);
            Assert.Contains("| 7.5 |", screen);
            host.Execute("pick lstUserItems 0");
            host.Execute("tap Edit");
            var page = Assert.IsType<POSPage>(host.CurrentPage);
            Assert.Equal("1", host.Loop.Invoke(() => ((Xamarin.Forms.Entry)page.FindByName("MyNumber")).Text));
            Assert.Equal(7.5, Convert.ToDouble(host.Loop.Invoke(() => ((Xamarin.Forms.Entry)page.FindByName("MyAmount")).Text)));
            Assert.Contains("Milk", host.Execute("show"));
            // New leaves the edit: Bread picked in the item list is Sami's line, Amount opens the
            // payment panel and its Save stores sale 2 once, with no error.
            host.Execute("tap toolbar#1");
            host.Execute("pick MyCustomerList Sami");
            host.Execute("tap Item");
            host.Execute("pick itemListGrid Bread");
            host.Execute("tap Save");
            host.Execute("tap Close");
            Assert.Contains("check InvOnCash", host.Execute("tap Amount"));
            host.Execute("tap Save");
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error saving"));
            Assert.Contains("lstUserItems: 0 rows", host.Execute("show"));

            // A sale return stored offline opens in POSReturnPage (back by the bar's arrow).
            var retGuid = Guid.NewGuid();
            Assert.Equal(1, local.AddInvoiceAsync(new VisInvoiceInfo { GetGUID = retGuid, GetIType = 23, GetINum = "4", GetIDate = DateTime.Today, GetC_Time = "11:00", GetHowBill = 1, GetTotal = 2.5, GetCredit = 300, GetPropID = 23,
                Details = new System.Collections.Generic.List<VisMatMoves> { new VisMatMoves { GetGUID = retGuid, GetMID = 5, GetQuant = 1, GetPrice = 2.5, GetUID = 1, GetCu = 1, GetUnit = 1 } } }).GetAwaiter().GetResult());
            host.Execute("arrow");
            Assert.Matches(@"\[1\] 2 \| [^|]+\| 0 \| 1\.25 \|", host.Execute("tap Sales"));
            Assert.Contains("[0] 4 | ", host.Execute("tap Sales Return"));
            host.Execute("pick lstUserItems 0");
            host.Execute("tap Edit");
            var retPage = Assert.IsType<POSReturnPage>(host.CurrentPage);
            Assert.Equal("4", host.Loop.Invoke(() => ((Xamarin.Forms.Entry)retPage.FindByName("MyNumber")).Text));

            // A sale whose line names a unit missing from the unit list still opens with its line.
            var saleGuid = Guid.NewGuid();
            Assert.Equal(1, local.AddInvoiceAsync(new VisInvoiceInfo { GetGUID = saleGuid, GetIType = 22, GetINum = "5", GetIDate = DateTime.Today, GetC_Time = "12:00", GetHowBill = 1, GetTotal = 5, GetCredit = 300, GetPropID = 22,
                Details = new System.Collections.Generic.List<VisMatMoves> { new VisMatMoves { GetGUID = saleGuid, GetMID = 5, GetQuant = 2, GetPrice = 2.5, GetUID = 9, GetCu = 1, GetUnit = 1 } } }).GetAwaiter().GetResult());
            host.Execute("arrow");
            var sales = host.Execute("tap Sales");
            host.Execute("pick lstUserItems " + System.Text.RegularExpressions.Regex.Match(sales, @"\[(\d+)\] 5 \| ").Groups[1].Value);
            host.Execute("tap Edit");
            Assert.IsType<POSPage>(host.CurrentPage);
            Assert.Contains("Milk", host.Execute("show"));
        }

        [Fact]
        public void SaleNeedsItsPropertyItemsAndCustomer()
        {
            LoginSeller();
            // Without the user's sale property the menu does not open the invoice.
            Sql("UPDATE tblPropInvoice SET ZPRID = 99 WHERE ZPRID = 22");
            host.Execute("tap btnSale");
            Assert.Contains(host.Alerts, a => a.Contains("Sale invoice property not defined ?"));
            Assert.IsType<TasksPage>(host.CurrentPage);
            Sql("UPDATE tblPropInvoice SET ZPRID = 22 WHERE ZPRID = 99");
            host.Execute("tap btnSale");
            Assert.IsType<SaleTabsForm>(host.CurrentPage);
            // A credit sale (the default) without a customer.
            host.Execute("tap Select Item");
            host.Execute("type ItemCode milk");
            host.Execute("type ItemQty 3");
            host.Execute("tap Save");
            host.Execute("tap posBTN7");
            Assert.Contains(host.Alerts, a => a.Contains("Account not selected ?"));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblSaleInvoice")));
            // Cash needs no customer: saved once, with no error, and the screen is reset.
            host.Alerts.Clear();
            PayAndSave(credit: false);
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error saving"));
            Assert.Contains("ItemsListView: 0 rows", host.Execute("show"));
            host.Execute("tap posBTN7");
            var sale = Assert.Single(Rows("SELECT AIDdebt, CSAID FROM tblSaleInvoice").Rows.Cast<DataRow>());
            Assert.Equal(181, Convert.ToInt32(sale["AIDdebt"]));
            Assert.Equal(0, Convert.ToInt32(sale["CSAID"]));
        }

        [Fact]
        public void CreditLimitRefusesASaleOverTheCustomersRemainingCredit()
        {
            // Credit 10: after a first sale of 7.5 (unposted) 2.5 remains.
            LoginSeller(maxBalance: 10);
            host.Execute("tap btnSale");
            AddMilk("3");
            host.Execute("tap posBTN7");
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblSaleInvoice")));
            AddMilk("3");
            host.Execute("tap posBTN7");
            Assert.Contains(host.Alerts, a => a.Contains("Exceeding the debt limit ?"));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblSaleInvoice")));
        }

        [Fact]
        public void CreditLimitAddsToACustomerInCredit()
        {
            // In credit by 20 with a limit of 10: after a first sale of 7.5, 22.5 remains.
            LoginSeller(maxBalance: 10);
            Sql("UPDATE tblAccounts SET LCredit = 20, LDebt = 0 WHERE AID = 300");
            host.Execute("tap btnSale");
            AddMilk("3");
            host.Execute("tap posBTN7");
            AddMilk("3");
            host.Execute("tap posBTN7");
            Assert.DoesNotContain(host.Alerts, a => a.Contains("Exceeding the debt limit ?"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblSaleInvoice")));
        }
    }
}
