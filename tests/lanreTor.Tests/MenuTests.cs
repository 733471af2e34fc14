// The menu jobs: the server settings and device registration reached from LoginPage's toolbar, the
// main menu's tiles (TasksPage) and the pages it opens that are not documents (settings upload,
// dashboard, re-login), driven on the text screen against a fresh stand-in server.
using System;
using System.Linq;
using lanreTor.ServicesDB;
using lanreTor.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace lanreTor.Tests
{
    /// <summary>
    /// Each test gets a fresh data folder and server catalog from AppTestBase, so rows and
    /// preferences set here reach no other test. The static fields of clsModule and clsCommon,
    /// however, outlive a test in this process, which is why some of them are reset by hand.
    /// </summary>
    public class MenuTests : AppTestBase
    {
        /// <summary>
        /// FreshProcess, run by every StartApp, clears GetSessionId again but never touches
        /// GetIsOffline. That field is therefore reset only here, once per test.
        /// </summary>
        public MenuTests()
        {
            // The app's static state as a freshly started process has it (an earlier test's
            // offline login or POS session stays in these fields).
            clsModule.GetIsOffline = 0;
            clsModule.GetSessionId = 0;
        }

        [Fact]
        public void ServerSettingsAreTestedAndSaved()
        {
            // Old values are stored before the app starts, so the checks after Save prove the page
            // wrote new values rather than keeping what AppTestBase's constructor set.
            Preferences.Set("visServerName", "old-server");
            Preferences.Set("visServerDataName", "oldData");
            Preferences.Set("visSqlName", "old");
            Preferences.Set("visSqlPassword", "old");
            StartApp();
            host.Execute("tap toolbar#1");
            Assert.IsType<ServerPage>(host.CurrentPage);
            // The type command carries no text here, and the test expects Test to report a failed
            // connection for that server name.
            host.Execute("type loginText1");
            host.Execute("tap Test");
            Assert.Contains("Connection: Connection failed", host.Alerts);
            // Only the catalog is left without text this time. Counting the failure alerts, rather
            // than using Contains, proves this second Test failed too; the first alert is still in
            // host.Alerts and would satisfy Contains alone.
            host.Execute("type loginText1 localhost");
            host.Execute("type loginText3");
            host.Execute("tap Test");
            Assert.Equal(2, host.Alerts.Count(a => a == "Connection: Connection failed"));
            host.Execute("type loginText1 localhost");
            host.Execute("type loginText3 " + Catalog);
            host.Execute("type loginText4 sa");
            host.Execute("type loginText2 stand-in");
            host.Execute("tap Test");
            Assert.Contains("Connection: Connection succeeded", host.Alerts);
            // Save returns to LoginPage and stores each field under its preference key.
            // visIntSecurity is expected to be "0" even though nothing typed here set it.
            host.Execute("tap Save");
            Assert.IsType<LoginPage>(host.CurrentPage);
            Assert.Equal("localhost", Preferences.Get("visServerName", ""));
            Assert.Equal(Catalog, Preferences.Get("visServerDataName", ""));
            Assert.Equal("sa", Preferences.Get("visSqlName", ""));
            Assert.Equal("stand-in", Preferences.Get("visSqlPassword", ""));
            Assert.Equal("0", Preferences.Get("visIntSecurity", ""));
        }

        [Fact]
        public void DeviceRegistrationRequestDoesNotMakeTheDeviceUsable()
        {
            // The cloud toolbar is enabled only for a device with a local record: one whose
            // registration has expired (stored by the test's own call, as DevicePageModel stores it).
            StartApp();
            // The record needs the services the started app registers, so the app is started once
            // before storing it. It is then started again so that LoginPage is built with the
            // expired record already present.
            StoreDevice(DateTime.Now.AddDays(-1));
            AddServerUser(7, "seller", "pass7", 2);
            StartApp();
            host.Execute("tap toolbar#2");
            Assert.IsType<DevicePage>(host.CurrentPage);
            // Comparing the list's count with its count of distinct texts checks that no country
            // name repeats, so the pick by text below matches one entry.
            Assert.Equal(clsCommon.CountryList.Count, clsCommon.CountryList.Select(c => c.Text).Distinct().Count());
            host.Execute("type entry#1 Test company");
            host.Execute("type entry#2 Counter 1");
            host.Execute("pick MyCountryList Jordan");
            host.Execute("tap Register");
            Assert.Contains("Register: Registration request completed successfully.", host.Alerts);
            var rows = Rows("SELECT MyName, MyActive, Company, DevName, CountryName FROM tblMobileDevices");
            Assert.Equal(1, rows.Rows.Count);
            Assert.Equal(Serial, rows.Rows[0]["MyName"]);
            Assert.Equal(0L, Convert.ToInt64(rows.Rows[0]["MyActive"]));
            Assert.Equal("Jordan", rows.Rows[0]["CountryName"]);

            // The request leaves the device refused until the server activates it.
            StartApp();
            // With only the expired local record, the login is refused with a warning and stays on
            // LoginPage.
            Login("seller", "pass7");
            Assert.Contains("Warning: Registration has expired ?", host.Alerts);
            Assert.IsType<LoginPage>(host.CurrentPage);

            // Once the server has activated the request, registering again stores it and the
            // login is let through.
            Sql("UPDATE tblMobileDevices SET MyActive = 1");
            // No restart happens here: toolbar#2 is tapped on the LoginPage left by the refused
            // login, and Register now finds the row the server has activated.
            host.Execute("tap toolbar#2");
            host.Execute("tap Register");
            Assert.Contains("Register: Registration completed successfully.", host.Alerts);
            StartApp();
            Login("seller", "pass7");
            Assert.IsType<TasksPage>(host.CurrentPage);
        }

        [Fact]
        public void MenuTilesFollowOpt5()
        {
            // Opt5 bit 1 opens TasksPage; bit 5 hides the sale tile, bit 16 the settings tile.
            var page = LoginOnline(opt5: 2 | (1 << 5) | (1 << 16));
            // The page's controls are read through host.Loop.Invoke, so they are read on the UI
            // loop's thread. Send rethrows an assertion failure from there on this thread. The
            // Opt5 value is 2 | 32 | 65536 = 65570.
            host.Loop.Invoke(() =>
            {
                Assert.False(page.FindByName<Button>("btnSale").IsVisible);
                Assert.False(page.FindByName<Button>("btnSettings").IsVisible);
                Assert.True(page.FindByName<Button>("btnSaleRet").IsVisible);
                Assert.True(page.FindByName<Button>("btnReceive").IsVisible);
            });
        }

        [Fact]
        public void SaleWithoutItsPropertyStaysOnTheMenu()
        {
            LoginOnline();
            // With no sale invoice property set up on the server, tapping the sale tile raises an
            // error alert and the menu stays open.
            host.Execute("tap btnSale");
            Assert.Contains("Error: Sale invoice property not defined ?", host.Alerts);
            Assert.IsType<TasksPage>(host.CurrentPage);
        }

        [Fact]
        public void SettingsSendsOfflineReceiptsToTheServer()
        {
            // StoreOfflineReceipt calls DependencyService, so the app is started before the
            // receipt is stored. The login comes after, on the same running app.
            StartApp();
            var voucher = StoreOfflineReceipt();
            AddServerUser(7, "seller", "pass7", 2);
            StoreActivatedDevice();
            Login("seller", "pass7");
            host.Execute("tap btnSettings");
            Assert.IsType<SettingsPage>(host.CurrentPage);
            host.Execute("tap Send Receive Vouchers");
            // The voucher is found on the server by its GUID. Its 125.5 total and its one entry
            // line must arrive, and afterwards no type 7 voucher may remain on the device.
            var rows = Rows("SELECT Total, pType FROM tblTakePayment WHERE GUID = @p0", voucher.GetGUID);
            Assert.Equal(1, rows.Rows.Count);
            Assert.Equal(125.5, Convert.ToDouble(rows.Rows[0]["Total"]));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblEntryDetails WHERE GUID_ENT = @p0", voucher.GetGUID)));
            Assert.Empty(LocalReceipts());
        }

        [Fact]
        public void SettingsDeletesTheReceiveVouchersOnly()
        {
            StartApp();
            StoreOfflineReceipt();
            // A type 8 voucher is stored beside the type 7 receipt. Delete Receive Vouchers must
            // remove the receipt and leave this one, as the last assertion checks.
            var payment = new VisTakePaymentInfo { GetTp = 8, GetTotal = 30, GetCValue = 1, GetCID = 1, GetPnum = "1", GetBook = "B", GetPDate = DateTime.Today, Details = new System.Collections.Generic.List<VisEntryDetailsInfo>() };
            Assert.Equal(1, DependencyService.Get<IDatabase>().AddVoucherAsync(payment).GetAwaiter().GetResult());
            AddServerUser(7, "seller", "pass7", 2);
            StoreActivatedDevice();
            Login("seller", "pass7");
            host.Execute("tap btnSettings");
            host.Execute("tap Delete");
            host.Execute("tap Delete Receive Vouchers");
            Assert.Empty(LocalReceipts());
            Assert.Single(DependencyService.Get<IDatabase>().GetAllVouchersAsync(8).GetAwaiter().GetResult());
        }

        [Fact]
        public void SettingsKeepsAReceiptTheServerRefused()
        {
            StartApp();
            var voucher = StoreOfflineReceipt();
            // The server already holds a voucher with this GUID: it refuses a second copy.
            Sql("INSERT INTO tblTakePayment (GUID, Total, pType, IsDelete) VALUES (@p0, 1, 7, 0)", voucher.GetGUID);
            AddServerUser(7, "seller", "pass7", 2);
            StoreActivatedDevice();
            Login("seller", "pass7");
            host.Execute("tap btnSettings");
            host.Execute("tap Send Receive Vouchers");
            // The row inserted above shares the receipt's GUID, so the send is refused. The
            // receipt stays on the device, and the server keeps only the test's own row.
            Assert.Contains("Error: The transaction is exist ?", host.Alerts);
            Assert.Single(LocalReceipts());
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblTakePayment")));
        }

        [Fact]
        public void SettingsSendsTheOrdersTheServerDoesNotHold()
        {
            StartApp();
            // The orders below use CID 1, so a matching tblCList row is added first.
            Sql("INSERT INTO tblCList (CID, ANa, ENa, Price, IsMain) VALUES (1, 'Cur', 'Cur', 1, 1)");
            var local = DependencyService.Get<IDatabase>();
            // ToList runs the Select at once, so both orders (type 37, numbers "1" and "2", one
            // detail line each carrying the order's GUID) are stored locally before the server row
            // for the first order is inserted.
            var orders = new[] { "1", "2" }.Select(num =>
            {
                var order = new VisOrdersInfo { GetOtype = 37, GetONum = num, GetBook = "SO", GetCID = 1, GetCValue = 1, GetODate1 = DateTime.Today, GetODate2 = DateTime.Today };
                order.Details = new System.Collections.Generic.List<VisOrderTafInfo> { new VisOrderTafInfo { GetGUID = order.GetGUID, GetMID = 10, GetQuant1 = 2, GetPrice = 5 } };
                Assert.Equal(1, local.AddOrderAsync(order).GetAwaiter().GetResult());
                return order;
            }).ToList();
            // The server already holds the first order.
            Sql("INSERT INTO tblOrders (GUID, ONum, OType, IsDelete) VALUES (@p0, '1', 37, 0)", orders[0].GetGUID);
            AddServerUser(7, "seller", "pass7", 2);
            StoreActivatedDevice();
            Login("seller", "pass7");
            host.Execute("tap btnSettings");
            host.Execute("tap Send Sales Orders");
            // The first order is refused with the duplicate alert and the second is sent. Only the
            // refused order remains in the local list of type 37 orders.
            Assert.Contains("Error saving: The transaction is exist ?", host.Alerts);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM tblOrders WHERE GUID = @p0", orders[1].GetGUID)));
            Assert.Equal(orders[0].GetGUID, Assert.Single(local.GetAllOrdersAsync(37).GetAwaiter().GetResult()).GetGUID);
        }

        [Fact]
        public void SettingsChoosesTheDeviceVoucherTypesByName()
        {
            LoginOnline();
            // Each row's zprid differs from its prid. Expecting "5" and "6" shows that picking a
            // row by its Ena text stores zprid: Receipt gives 5, Payment gives 6.
            Sql("INSERT INTO tblPropDelivery (prid, zprid, Ana, Ena, Tp) VALUES (1, 5, 'R', 'Receipt', 7)");
            Sql("INSERT INTO tblPropDelivery (prid, zprid, Ana, Ena, Tp) VALUES (2, 6, 'P', 'Payment', 8)");
            host.Execute("tap btnSettings");
            host.Execute("tap Load");
            host.Execute("pick ReceivePropList Receipt");
            host.Execute("pick PaymentPropList Payment");
            Assert.Equal("5", Preferences.Get("ReceivePropId", "0"));
            Assert.Equal("6", Preferences.Get("PaymentPropId", "0"));
        }

        [Fact]
        public void SettingsNeedAnOnlineLogin()
        {
            // The online login stores the login row the offline login reads.
            LoginOnline();
            // A restart with Work Offline checked gives an offline login built on the row the
            // online login stored. Tapping Settings must then leave the menu where it is.
            StartApp();
            host.Execute("check check#1 on");
            Login("seller", "pass7");
            Assert.IsType<TasksPage>(host.CurrentPage);
            host.Execute("tap btnSettings");
            Assert.IsType<TasksPage>(host.CurrentPage);
        }

        [Fact]
        public void DashboardShowsTheSessionCounts()
        {
            StartApp();
            // One open session for UID 7 is added and its SID is read back as the largest one.
            // Payments of 40 and 60 belong to it and 99 goes to SID + 1, so the dashboard must
            // show a total of 100.00 and a count of 2.
            Sql("INSERT INTO tblPOSsession (ANa, sDate, Uid, IsOpen) VALUES ('Morning', @p0, 7, 1)", DateTime.Today);
            int sid = Convert.ToInt32(Sql("SELECT MAX(SID) FROM tblPOSsession"));
            Sql("INSERT INTO tblTakePayment (GUID, Total, pType, IsDelete, SessionID) VALUES (@p0, 40, 7, 0, @p1)", Guid.NewGuid(), sid);
            Sql("INSERT INTO tblTakePayment (GUID, Total, pType, IsDelete, SessionID) VALUES (@p0, 60, 7, 0, @p1)", Guid.NewGuid(), sid);
            Sql("INSERT INTO tblTakePayment (GUID, Total, pType, IsDelete, SessionID) VALUES (@p0, 99, 7, 0, @p1)", Guid.NewGuid(), sid + 1);
            AddServerUser(7, "seller", "pass7", 2);
            StoreActivatedDevice();
            Login("seller", "pass7");
            host.Execute("tap Dashboard");
            Assert.IsType<Dashboard>(host.CurrentPage);
            var screen = host.Execute("show");
            Assert.Contains("label ReceiveTot: Total: 100.00", screen);
            Assert.Contains("label ReceiveCnt: Count: 2", screen);

            // A server that can't be read is reported, not shown as an empty session.
            Preferences.Set("visServerDataName", "");
            // With the catalog name emptied, Refresh has to fail, and the test expects an alert
            // starting with "Error:".
            host.Execute("tap Refresh");
            Assert.Contains(host.Alerts, a => a.StartsWith("Error:"));
        }

        [Fact]
        public void TabsDashboardNeedsAPosSession()
        {
            // Opt5 bit 1 clear opens the tabbed menu; the user has no open POS session.
            StartApp();
            StoreActivatedDevice();
            AddServerUser(8, "tabs", "pass8", 0);
            Login("tabs", "pass8");
            // The Dashboard tab's button (the text "Dashboard" names the tab itself).
            host.Execute("tap button#1");
            Assert.Contains("Warning: Session not selected", host.Alerts);
            // CurrentPage need not be the tabbed page itself, so the page chain is searched for it
            // on the UI loop.
            Assert.IsType<TabsTasks>(host.Loop.Invoke(() => host.PageChain().OfType<TabbedPage>().FirstOrDefault()));
            Assert.IsNotType<Dashboard>(host.CurrentPage);
        }

        [Fact]
        public void LoginTileReturnsToLogin()
        {
            // The Login tile on the menu leads back to LoginPage.
            LoginOnline();
            host.Execute("tap Login");
            Assert.IsType<LoginPage>(host.CurrentPage);
        }

        /// <summary>
        /// Stores a device record the same way StoreActivatedDevice does, but with a chosen expiry
        /// and a registration date a year in the past.
        /// </summary>
        void StoreDevice(DateTime expires)
        {
            var info = new VisVersionInfo
            {
                MyName = Serial,
                MyActive = 1,
                MyDate = DateTime.Now.AddYears(-1),
                ExpDate = expires,
                GetGuid = Guid.NewGuid(),
                Company = "Test company",
                DevName = "Test device",
                CountryName = "Test"
            };
            DependencyService.Get<Services.IMainService>().ReLoadDeviceIsRegisterAsync(info).GetAwaiter().GetResult();
            DependencyService.Get<IWebPrintService>().SetVisSettingsData(JsonConvert.SerializeObject(info)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A receipt voucher (type 7) as the offline save stores it in the local database.
        /// </summary>
        VisTakePaymentInfo StoreOfflineReceipt()
        {
            // A receipt of type 7 totalling 125.5 for currency 1. Its single entry line carries
            // the voucher's GUID, the same total, and debit account 1 against credit account 2.
            var voucher = new VisTakePaymentInfo { GetTp = 7, GetTotal = 125.5, GetCValue = 1, GetCID = 1, GetPnum = "1", GetBook = "A", GetPDate = DateTime.Today };
            voucher.Details = new System.Collections.Generic.List<VisEntryDetailsInfo>
            {
                new VisEntryDetailsInfo { GetGUID = voucher.GetGUID, GetTotal = 125.5, GetAIDdebt = 1, GetAIDcredit = 2, GetCID = 1 }
            };
            // AddVoucherAsync must report 1 for the voucher to count as stored.
            Assert.Equal(1, DependencyService.Get<IDatabase>().AddVoucherAsync(voucher).GetAwaiter().GetResult());
            return voucher;
        }

        /// <summary>
        /// Only vouchers of type 7 are read here, so the type 8 voucher in
        /// SettingsDeletesTheReceiveVouchersOnly is not counted.
        /// </summary>
        System.Collections.Generic.List<VisTakePaymentInfo> LocalReceipts() =>
            DependencyService.Get<IDatabase>().GetAllVouchersAsync(7).GetAwaiter().GetResult();
    }
}
