// The voucher, visit, ledger and daily jobs: a receipt and a payment
// voucher saved from VoucherPage / PaymentPage and a customer visit from VisitPage, reached from
// TasksPage and checked in the rows they write on the stand-in server (or the local database when
// offline); the current customer's statement on LedgerPage and the POS session's totals on DailyPage.
using System;
using System.Collections.Generic;
using System.Linq;
using FormsHost;
using lanreTor.Models;
using lanreTor.ServicesDB;
using lanreTor.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace lanreTor.Tests
{
    public class VoucherTests : AppTestBase
    {
        const int ReceiptProp = 5, PaymentProp = 6, Box = 100, CustAid = 200, SuppAid = 300;

        /// <summary>
        /// The server rows the voucher pages read: the receipt (type 7) and payment (type 8)
        /// voucher properties, the main currency, the cash box, a customer and a supplier.
        /// </summary>
        void SeedVoucherSetup()
        {
            Sql("INSERT INTO tblCList (CID, ANa, ENa, Price, IsMain) VALUES (1, 'USD', 'USD', 1, 1)");
            Sql("INSERT INTO tblPropEntry (ZPRID, prid, Ana, Ena, Book, Tp, CID, AIDbox, BranchID) VALUES (@p0, @p0, 'R', 'Receipt', 'A', 7, 1, @p1, 1)", ReceiptProp, Box);
            Sql("INSERT INTO tblPropEntry (ZPRID, prid, Ana, Ena, Book, Tp, CID, AIDbox, BranchID) VALUES (@p0, @p0, 'P', 'Payment', 'B', 8, 1, @p1, 1)", PaymentProp, Box);
            Sql("INSERT INTO tblCustSupp (AID, MID, MType, ANa, ENa, MNo) VALUES (@p0, 1, 1, 'Ali Trading', 'Ali Trading', 'C1')", CustAid);
            Sql("INSERT INTO tblCustSupp (AID, MID, MType, ANa, ENa, MNo) VALUES (@p0, 2, 2, 'Paper Supplier', 'Paper Supplier', 'S1')", SuppAid);
            Sql("INSERT INTO tblAccounts (AID, ANa, ENa, Ano) VALUES (@p0, 'Ali Trading', 'Ali Trading', '2101')", CustAid);
            Sql("INSERT INTO tblAccounts (AID, ANa, ENa, Ano) VALUES (@p0, 'Paper Supplier', 'Paper Supplier', '3101')", SuppAid);
            Sql("INSERT INTO tblAccounts (AID, ANa, ENa, Ano) VALUES (@p0, 'Cash box', 'Cash box', '1101')", Box);
        }

        /// <summary>
        /// Logs in a server user whose receipt and payment voucher types are the seeded ones
        /// (tblUsers.PropReceiveID / PropPaymentID; no device default chosen in Settings);
        /// onlyOnline is the user's PropWork (1: every document goes to the server).
        /// </summary>
        TasksPage LoginVoucherUser(int onlyOnline = 1)
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(7, "seller", "pass7", 2);
            Sql("UPDATE tblUsers SET PropWork = @p0, PropReceiveID = @p1, PropPaymentID = @p2 WHERE UID = 7", onlyOnline, ReceiptProp, PaymentProp);
            SeedVoucherSetup();
            Login("seller", "pass7");
            return Assert.IsType<TasksPage>(host.CurrentPage);
        }

        /// <summary>
        /// Saves a receipt voucher for the customer on VoucherPage, which makes it the current
        /// customer, and goes back to the menu (the navigation bar's back arrow).
        /// </summary>
        void SaveReceipt(string customer, string amount)
        {
            host.Execute("tap btnReceive");
            host.Execute("pick MyCustomerList " + customer);
            host.Execute("type MyAmount " + amount);
            host.Execute("tap voucherBtn1");
            host.Execute("arrow");
            Assert.IsType<TasksPage>(host.CurrentPage);
        }

        /// <summary>
        /// The line of a seeded sale invoice: 6 reams of paper at 50.
        /// </summary>
        void SeedInvoiceLine(int iid)
        {
            Sql("INSERT INTO tblUnits (UID, ANa, ENa) VALUES (1, 'Ream', 'Ream')");
            Sql("INSERT INTO tblMats (MID, ANa, ENa, Code, UID, IsMat) VALUES (5, 'Paper', 'Paper', 'P5', 1, 1)");
            Sql("INSERT INTO tblMatMoves (IID, IType, MID, UID, Quant, Price, WID, Ord) VALUES (@p0, 22, 5, 1, 6, 50, 1, 1)", iid);
        }

        [Fact]
        public void ReceiptVoucherIsSavedOnTheServer()
        {
            LoginVoucherUser();
            host.Execute("tap btnReceive");
            Assert.IsType<VoucherPage>(host.CurrentPage);
            host.Execute("pick MyCustomerList Ali Trading");
            host.Execute("type MyAmount 150");
            host.Execute("tap voucherBtn1");

            var pay = Rows("SELECT PID, Total, PType, PropID, AID181, FUserID, Pnum FROM tblTakePayment");
            Assert.Single(pay.Rows);
            Assert.Equal(150.0, Convert.ToDouble(pay.Rows[0]["Total"]));
            Assert.Equal(7, Convert.ToInt32(pay.Rows[0]["PType"]));
            Assert.Equal(ReceiptProp, Convert.ToInt32(pay.Rows[0]["PropID"]));
            Assert.Equal(7, Convert.ToInt32(pay.Rows[0]["FUserID"]));
            var det = Rows("SELECT EID, AIDDebt, AIDCredit, Total, Etype FROM tblEntryDetails");
            Assert.Single(det.Rows);
            Assert.Equal(Convert.ToInt32(pay.Rows[0]["PID"]), Convert.ToInt32(det.Rows[0]["EID"]));
            Assert.Equal(CustAid, Convert.ToInt32(det.Rows[0]["AIDDebt"]));
            Assert.Equal(Box, Convert.ToInt32(det.Rows[0]["AIDCredit"]));
            Assert.Equal(150.0, Convert.ToDouble(det.Rows[0]["Total"]));
            // The receipt logs a visit to the customer (state 4) naming the receipt number.
            var visit = Rows("SELECT Aid, State, Note FROM tblDelegateVisits");
            Assert.Single(visit.Rows);
            Assert.Equal(CustAid, Convert.ToInt32(visit.Rows[0]["Aid"]));
            Assert.Equal(4, Convert.ToInt32(visit.Rows[0]["State"]));
            Assert.Contains(Convert.ToString(pay.Rows[0]["Pnum"]), Convert.ToString(visit.Rows[0]["Note"]));
            // The page is ready for the next receipt, numbered after the first.
            host.Execute("pick MyCustomerList Ali Trading");
            host.Execute("type MyAmount 40");
            host.Execute("tap voucherBtn1");
            Assert.Equal(new[] { "1", "2" }, Rows("SELECT Pnum FROM tblTakePayment WHERE PropID = @p0 ORDER BY PID", ReceiptProp).Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToString(r["Pnum"])));
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT COUNT(*) FROM tblEntryDetails")));
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));
        }

        [Fact]
        public void PaymentVoucherIsSavedOnTheServer()
        {
            LoginVoucherUser();
            host.Execute("tap btnPayment");
            Assert.IsType<PaymentPage>(host.CurrentPage);
            host.Execute("pick MyCustomerList Paper Supplier");
            host.Execute("type MyAmount 80");
            host.Execute("tap voucherBtn1");
            // The page is ready for the next payment, numbered after the first.
            host.Execute("pick MyCustomerList Paper Supplier");
            host.Execute("type MyAmount 20");
            host.Execute("tap voucherBtn1");
            Assert.Equal(new[] { "1", "2" }, Rows("SELECT Pnum FROM tblTakePayment ORDER BY PID").Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToString(r["Pnum"])));

            var pay = Rows("SELECT PID, Total, PType, PropID, Book FROM tblTakePayment WHERE Total = 80");
            Assert.Single(pay.Rows);
            Assert.Equal(80.0, Convert.ToDouble(pay.Rows[0]["Total"]));
            Assert.Equal(8, Convert.ToInt32(pay.Rows[0]["PType"]));
            Assert.Equal(PaymentProp, Convert.ToInt32(pay.Rows[0]["PropID"]));
            // The payee is credited, the cash box debited.
            var det = Rows("SELECT EID, AIDDebt, AIDCredit, Total, EDtype FROM tblEntryDetails WHERE EID = @p0", pay.Rows[0]["PID"]);
            Assert.Single(det.Rows);
            Assert.Equal(Convert.ToInt32(pay.Rows[0]["PID"]), Convert.ToInt32(det.Rows[0]["EID"]));
            Assert.Equal(SuppAid, Convert.ToInt32(det.Rows[0]["AIDCredit"]));
            Assert.Equal(Box, Convert.ToInt32(det.Rows[0]["AIDDebt"]));
            Assert.Equal(2, Convert.ToInt32(det.Rows[0]["EDtype"]));
            Assert.Empty(Rows("SELECT Vid FROM tblDelegateVisits").Rows);
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));
            // A payee found by the search, then the search cleared: the picker shows no payee.
            host.Execute("type CustomerCode pap");
            host.Execute("type CustomerCode ");
            host.Execute("type MyAmount 5");
            host.Execute("tap voucherBtn1");
            Assert.Equal("Error saving: Customer not selected ?", host.Alerts.Last());
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT COUNT(*) FROM tblTakePayment")));
        }

        [Fact]
        public void VisitIsSavedWithTypeAndLocation()
        {
            new HostSettings { DeviceSerial = Serial, Printers = new List<string> { "InnerPrinter" }, Latitude = 31.5, Longitude = 35.25 }.Save();
            LoginVoucherUser();
            host.Execute("tap btnVisit");
            Assert.IsType<VisitPage>(host.CurrentPage);
            host.Execute("pick MyCustomerList Ali Trading");
            host.Execute("pick myVisitOptions Delivery Visit");
            host.Execute("type MyNote left the catalogue");
            host.Execute("tap voucherBtn1");

            var visit = Rows("SELECT Aid, Did, State, vType, Location, Note, Number, VDate FROM tblDelegateVisits");
            Assert.Single(visit.Rows);
            Assert.Equal(CustAid, Convert.ToInt32(visit.Rows[0]["Aid"]));
            Assert.Equal(7, Convert.ToInt32(visit.Rows[0]["Did"]));
            Assert.Equal(1, Convert.ToInt32(visit.Rows[0]["State"]));
            Assert.Equal(2, Convert.ToInt32(visit.Rows[0]["vType"]));
            Assert.Equal("35.25~31.5", Convert.ToString(visit.Rows[0]["Location"]));
            Assert.Equal("left the catalogue", Convert.ToString(visit.Rows[0]["Note"]));
            Assert.Equal("1", Convert.ToString(visit.Rows[0]["Number"]));
            Assert.Equal(DateTime.Today, Convert.ToDateTime(visit.Rows[0]["VDate"]).Date);
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));
        }

        [Fact]
        public void LedgerShowsTheCurrentCustomersStatement()
        {
            LoginVoucherUser();
            // The server's posted ledger lines of the customer: an opening debit before the
            // month, a sale and a receipt within it; and the account's posted totals.
            Sql("INSERT INTO tblTeacher (AID, Tdate, Ttype, Total, Ltotal, Mtotal, Mtype, Mnum, MNo, TDoc) VALUES (@p0, @p1, 1, 400, 400, 400, 22, 1, '1', 'Opening')", CustAid, DateTime.Today.AddMonths(-2));
            Sql("INSERT INTO tblTeacher (AID, Tdate, Ttype, Total, Ltotal, Mtotal, Mtype, Mnum, MNo, TDoc) VALUES (@p0, @p1, 1, 250, 250, 250, 22, 2, '12', 'Sale invoice 12')", CustAid, DateTime.Today.AddDays(-5));
            Sql("INSERT INTO tblTeacher (AID, Tdate, Ttype, Total, Ltotal, Mtotal, Mtype, Mnum, MNo, TDoc) VALUES (@p0, @p1, 2, 100, 100, 100, 7, 3, '4', 'Receipt 4')", CustAid, DateTime.Today.AddDays(-3));
            Sql("UPDATE tblAccounts SET LDebt = 650, LCredit = 100 WHERE AID = @p0", CustAid);
            SaveReceipt("Ali Trading", "150");
            Assert.Equal(CustAid, clsCommon.CurrentCustomerInfo.Id);

            host.Execute("tap btnLedger");
            Assert.IsType<LedgerPage>(host.CurrentPage);
            host.Execute("tap Refresh");
            var screen = host.Screen;
            // Posted balance (credit - debit), the unposted receipt, and their sum.
            Assert.Contains("label CustPostedVal: -550.00", screen);
            Assert.Contains("label CustUnpostedVal: 150.00", screen);
            Assert.Contains("label CustBalanceVal: -400.00", screen);
            // The month's statement: opening balance, the two movements with the running
            // balance, and the closing totals.
            Assert.Contains("list lstUserItems: 4 rows", screen);
            Assert.Contains("[0] 400.00 | 400.00 | Last balance", screen);
            Assert.Matches(@"\[1\] 650\.00 \| 250\.00 \| [^|]+ \| Sale invoice 12 \| 12", screen);
            Assert.Matches(@"\[2\] 550\.00 \| 100\.00 \| [^|]+ \| Receipt 4 \| 4", screen);
            Assert.Contains("[3] 550.00 | 650.00 | 100.00 | Balance", screen);
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));
        }

        [Fact]
        public void DailyShowsTheSessionTotals()
        {
            // The user's open POS session (read at login) and, in it, a sale invoice; a receipt of
            // an earlier session stays out of the totals.
            Sql("INSERT INTO tblPOSsession (ANa, Uid, IsOpen, sDate) VALUES ('old', 7, 0, @p0)", DateTime.Today.AddDays(-1));
            Sql("INSERT INTO tblPOSsession (ANa, Uid, IsOpen, sDate) VALUES ('Morning', 7, 1, @p0)", DateTime.Today);
            LoginVoucherUser();
            Assert.Equal(2, clsModule.GetSessionId);
            Sql("INSERT INTO tblAccounts (AID, ANa, ENa) VALUES (400, 'Sales', 'Sales')");
            Sql("INSERT INTO tblSaleInvoice (INum, IDate, IType, AIDdebt, AIDcredit, LTotal, Dis, TaxTotal, SessionID, FUserID, PropID, GUID) VALUES ('12', @p0, 22, @p1, 400, 300, 20, 45, 2, 7, 1, @p2)", DateTime.Today, CustAid, Guid.NewGuid().ToString());
            SeedInvoiceLine(Convert.ToInt32(Sql("SELECT IID FROM tblSaleInvoice")));
            Sql("INSERT INTO tblTakePayment (Pnum, Pdate, PType, Ltotal, Total, SessionID, FUserID, PropID) VALUES ('9', @p0, 7, 999, 999, 1, 7, @p1)", DateTime.Today, ReceiptProp);
            Sql("INSERT INTO tblEntryDetails (EID, Etype, AIDDebt, AIDCredit, Total, Ltotal) VALUES (1, 7, @p0, @p1, 999, 999)", CustAid, Box);
            SaveReceipt("Ali Trading", "150");

            host.Execute("tap btnDaily");
            Assert.IsType<DailyPage>(host.CurrentPage);
            host.Execute("tap Refresh");
            host.Execute("tap Total");
            var screen = host.Screen;
            // The sale net of discount plus tax, the receipt and its visit of this session.
            Assert.Contains("label totSale: 325.00", screen);
            Assert.Contains("label cntSale: 1", screen);
            Assert.Contains("label totReceive: 150.00", screen);
            Assert.Contains("label cntReceive: 1", screen);
            Assert.Contains("label cntVisit: 1", screen);
            Assert.Contains("label CustUnpostedVal: Morning", screen);
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));

            // The tapped sale is reprinted (default settings: the plain print) and counted.
            host.Execute("tap Reports");
            host.Execute("pick ItemsListView Sale invoice 12");
            host.Execute("tap Print");
            Assert.Matches(@"Paper\s+Ream\s+6\s+50\.0\s+300\.0", Printed());
            Assert.Contains("Ali Trading", Printed());
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT PrintCnt FROM tblSaleInvoice")));
        }

        [Fact]
        public void ReceiptIsRefusedWithoutCustomerOrAmount()
        {
            LoginVoucherUser();
            host.Execute("tap btnReceive");
            host.Execute("type MyAmount 150");
            host.Execute("tap voucherBtn1");
            Assert.Contains("Error saving: Customer not selected ?", host.Alerts);

            host.Execute("pick MyCustomerList Ali Trading");
            host.Execute("type MyAmount 0");
            host.Execute("tap voucherBtn1");
            Assert.Contains("Error saving: Amount not currect?", host.Alerts);
            Assert.Empty(Rows("SELECT PID FROM tblTakePayment").Rows);
            Assert.Empty(Rows("SELECT Vid FROM tblDelegateVisits").Rows);
        }

        [Fact]
        public void OfflineVouchersAreKeptOnTheDevice()
        {
            // An online login stores the login the offline login checks; Settings > Load keeps
            // the voucher types, customers, accounts and currencies on the device.
            LoginVoucherUser(onlyOnline: 0);
            LoadSettingsAndLoginOffline();
            Assert.False(clsModule.UserLoginOnline);

            host.Execute("tap btnReceive");
            host.Execute("pick MyCustomerList Ali Trading");
            host.Execute("type MyAmount 75");
            host.Execute("tap voucherBtn1");
            host.Execute("arrow");
            host.Execute("tap btnPayment");
            host.Execute("pick MyCustomerList Paper Supplier");
            host.Execute("type MyAmount 30");
            host.Execute("tap voucherBtn1");
            host.Execute("arrow");

            var local = DependencyService.Get<IDatabase>();
            var kept = local.GetAllVouchersAsync(7).GetAwaiter().GetResult();
            Assert.Single(kept);
            Assert.Equal(75.0, kept[0].GetTotal);
            Assert.Equal(ReceiptProp, kept[0].GetPropID);
            Assert.Single(kept[0].Details);
            Assert.Equal(CustAid, kept[0].Details[0].GetAIDdebt);
            var paid = Assert.Single(local.GetAllVouchersAsync(8).GetAwaiter().GetResult());
            Assert.Equal(PaymentProp, paid.GetPropID);
            Assert.Equal(SuppAid, Assert.Single(paid.Details).GetAIDcredit);
            Assert.Empty(Rows("SELECT PID FROM tblTakePayment").Rows);
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));
            // Both are listed on ReportsPage with their account.
            host.Execute("tap btnReports");
            Assert.Contains("Ali Trading", host.Execute("tap Receive"));
            Assert.Contains("Paper Supplier", host.Execute("tap Payments"));
        }
        [Fact]
        public void ReceiptIsPrintedAfterSaveAndReprinted()
        {
            LoginVoucherUser();
            // Device option bit 4: print after save.
            Preferences.Set("SLSSettingsOptions", 16);
            host.Execute("tap btnReceive");
            host.Execute("pick MyCustomerList Ali Trading");
            host.Execute("type MyAmount 150");
            host.Execute("answer No");
            host.Execute("tap voucherBtn1");

            var printed = string.Join("\n", host.Transcript.Where(l => l.StartsWith("[print InnerPrinter]")));
            Assert.Contains("Amount= 150.00", printed);
            // English labels where the machine has no language (the host gives the app English).
            Assert.Contains("Receipt", printed);
            Assert.Contains("Received from Mr.", printed);
            Assert.Contains("Ali Trading", printed);
            Assert.Contains("Do you want to print a second copy?", string.Join("\n", host.Alerts));
            // One copy printed, counted on the voucher; the Print button reprints and counts again.
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT PrintCnt FROM tblTakePayment")));
            int before = host.Transcript.Count;
            host.Execute("tap voucherBtn2");
            var reprinted = string.Join("\n", host.Transcript.Skip(before).Where(l => l.StartsWith("[print InnerPrinter]")));
            Assert.Contains("Amount= 150.00", reprinted);
            Assert.Matches(@"(?m): " + Sql("SELECT Pnum FROM tblTakePayment") + @"\s*$", reprinted);
            Assert.Contains("Ali Trading", reprinted);
            Assert.Equal(2, Convert.ToInt32(Sql("SELECT PrintCnt FROM tblTakePayment")));
        }
        [Fact]
        public void LedgerReprintsTheTappedReceipt()
        {
            LoginVoucherUser();
            SaveReceipt("Ali Trading", "150");
            // The server has posted the receipt to the customer's ledger (movement type 7, the
            // voucher's id).
            Sql("INSERT INTO tblTeacher (AID, Tdate, Ttype, Total, Ltotal, Mtotal, Mtype, Mnum, MNo, TDoc) VALUES (@p0, @p1, 2, 150, 150, 150, 7, @p2, '1', 'Receipt 1')",
                CustAid, DateTime.Today, Convert.ToInt32(Sql("SELECT PID FROM tblTakePayment")));
            host.Execute("tap btnLedger");
            host.Execute("tap Refresh");
            host.Execute("pick lstUserItems Receipt 1");
            int before = host.Transcript.Count;
            host.Execute("tap Print");

            var printed = string.Join("\n", host.Transcript.Skip(before).Where(l => l.StartsWith("[print InnerPrinter]")));
            Assert.Contains("150.00", printed);
            Assert.Contains("Ali Trading", printed);

            // A posted sale invoice (movement type 22) is reprinted the same way (default
            // settings: the plain print) and counted.
            Sql("INSERT INTO tblSaleInvoice (INum, IDate, IType, AIDdebt, AIDcredit, LTotal, Dis, TaxTotal, GUID) VALUES ('12', @p0, 22, @p1, 400, 300, 0, 0, @p2)", DateTime.Today, CustAid, Guid.NewGuid().ToString());
            var iid = Convert.ToInt32(Sql("SELECT IID FROM tblSaleInvoice"));
            SeedInvoiceLine(iid);
            Sql("INSERT INTO tblTeacher (AID, Tdate, Ttype, Total, Ltotal, Mtotal, Mtype, Mnum, MNo, TDoc) VALUES (@p0, @p1, 1, 300, 300, 300, 22, @p2, '12', 'Sale invoice 12')", CustAid, DateTime.Today, iid);
            host.Execute("tap Refresh");
            host.Execute("pick lstUserItems Sale invoice 12");
            host.Execute("tap Print");
            Assert.Matches(@"Paper\s+Ream\s+6\s+50\.0\s+300\.0", Printed());
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT PrintCnt FROM tblSaleInvoice")));
        }
    }
}
