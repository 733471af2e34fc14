// The order jobs: sale order, internal requisition and stock transfer, driven from
// TasksPage on the text screen against a fresh stand-in server catalog.
using System;
using System.Data;
using System.Linq;
using lanreTor.Models;
using lanreTor.Views;
using Xunit;
using Xunit.Abstractions;

namespace lanreTor.Tests
{
    public class OrderTests : AppTestBase
    {
        readonly ITestOutputHelper output;

        public OrderTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>
        /// What the order screens read: a currency, a warehouse, an item with its unit, class and
        /// price, a customer, and the sale-order property (type 37).
        /// </summary>
        void SeedOrderData()
        {
            Sql("INSERT INTO tblCList (CID, ANa, ENa, Code, Price, IsMain) VALUES (1, 'Riyal', 'Riyal', 'SAR', 1, 1)");
            Sql("INSERT INTO tblStocks (Wid, ANa, ENa, BranchID, UserID) VALUES (1, 'Main', 'Main', 1, 0)");
            Sql("INSERT INTO tblUnits (UID, ANa, ENa) VALUES (1, 'Piece', 'Piece')");
            Sql("INSERT INTO tblMatClass (CLAID) VALUES (1)");
            Sql("INSERT INTO tblMats (MID, ANa, ENa, Code, CATID, CLAID, UID, IsMat) VALUES (10, 'Tea', 'Tea', 'A100', 1, 1, 1, 1)");
            Sql("INSERT INTO tblMatPrices (MID, BranchId, Price4) VALUES (10, 0, 5)");
            Sql("INSERT INTO tblCustSupp (AID, MID, ANa, ENa, Code, MType, BranchID) VALUES (100, 100, 'Client', 'Client', 'C1', 1, 0)");
            Sql("INSERT INTO tblPropOrders (prid, zprid, Ana, Ena, Tp, Book, CID, WID, BranchID) VALUES (1, 5, 'Sale order', 'Sale order', 37, 'SO', 1, 1, 1)");
        }

        TasksPage LoginWithOrders()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(7, "seller", "pass7", 2);
            Sql("UPDATE tblUsers SET PropSaleOrderID = 1 WHERE UID = 7");
            SeedOrderData();
            Login("seller", "pass7");
            return Assert.IsType<TasksPage>(host.CurrentPage);
        }

        public override void Dispose()
        {
            if (host != null)
                foreach (var l in host.Transcript) output.WriteLine(l);
            base.Dispose();
        }

        string OrderNumberShown() => host.Loop.Invoke(() => ((Xamarin.Forms.Entry)host.CurrentPage.FindByName("MyNumber")).Text);

        /// <summary>
        /// Adds the item Tea through the item panel: code typed into the search, first unit,
        /// the quantity, then the panel's Save.
        /// </summary>
        void AddTea(int qty)
        {
            host.Execute("tap posBTN2");
            host.Execute("type ItemCode Tea");
            host.Execute("pick lstItemsUnits 0");
            host.Execute("type ItemQty " + qty);
            host.Execute("tap Save");
        }

        [Fact]
        public void SaleOrderIsSavedOnTheServer()
        {
            LoginWithOrders();
            host.Execute("tap btnSaleOrder");
            Assert.IsType<POSOrderPage>(host.CurrentPage);
            host.Execute("pick MyCustomerList Client");
            host.Execute("tap posBTN7");
            Assert.Contains("Error saving:: there are no details ?", host.Alerts);
            AddTea(2);
            // Print (default settings: the plain print) goes to the printer with the order's line.
            host.Execute("tap posBTN8");
            Assert.Contains("Client", Printed());
            Assert.Matches(@"Tea\s+Piece\s+2\s+5\.0\s+10\.0", Printed());
            host.Execute("tap posBTN7");
            Assert.Single(host.Alerts, a => a.StartsWith("Error"));

            var order = Assert.Single(Rows("SELECT OID, GUID, OType, AID, PropID, FUserID, IsInternal, TUserID, Total, AgentName FROM tblOrders").Rows.Cast<DataRow>());
            Assert.Equal(37, Convert.ToInt32(order["OType"]));
            Assert.Equal(100, Convert.ToInt32(order["AID"]));
            Assert.Equal(1, Convert.ToInt32(order["PropID"]));
            Assert.Equal(7, Convert.ToInt32(order["FUserID"]));
            Assert.Equal(0, Convert.ToInt32(order["IsInternal"]));
            Assert.Equal(10.0, Convert.ToDouble(order["Total"]));
            Assert.Equal("Client", order["AgentName"]);
            var line = Assert.Single(Rows("SELECT MID, Quant1, Price, WID, OGUID FROM tblOrderTaf WHERE OID = @p0", order["OID"]).Rows.Cast<DataRow>());
            Assert.Equal(10, Convert.ToInt32(line["MID"]));
            Assert.Equal(2.0, Convert.ToDouble(line["Quant1"]));
            Assert.Equal(5.0, Convert.ToDouble(line["Price"]));
            Assert.Equal(1, Convert.ToInt32(line["WID"]));
            Assert.Equal(order["GUID"].ToString(), line["OGUID"].ToString());
            // The page is ready for the next order.
            Assert.Equal("2", OrderNumberShown());
        }

        /// <summary>
        /// The sale order's checks before it is written: a customer picked from the list (a typed
        /// name is not enough), then a numeric order number (a wrong one is replaced by the next
        /// number of the book and nothing is saved).
        /// </summary>
        [Fact]
        public void SaleOrderNeedsACustomerAndANumericNumber()
        {
            LoginWithOrders();
            Sql("INSERT INTO tblOrders (GUID, ONum, OType, PropID, AID) VALUES (@p0, '5', 37, 1, 100)", Guid.NewGuid().ToString());
            host.Execute("tap btnSaleOrder");
            host.Execute("type CustomerText Walk-in");
            AddTea(1);
            host.Execute("tap Close");
            host.Execute("tap posBTN7");
            Assert.Contains("Error saving: Account not selected ?", host.Alerts);

            host.Execute("pick MyCustomerList Client");
            host.Execute("type MyNumber 12a");
            host.Execute("tap posBTN7");
            Assert.Contains("Error saving: Error Number format ?", host.Alerts);
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM tblOrders")));
            // The number is replaced by the next one of the book (an earlier order has 5).
            Assert.Equal("6", OrderNumberShown());
        }

        /// <summary>
        /// Offline (the login's Work Offline box) the sale order is kept in the local database
        /// for a later upload, not written to the server; the lists come from what Settings >
        /// Load stored on the device while online.
        /// </summary>
        [Fact]
        public void OfflineSaleOrderIsKeptOnTheDevice()
        {
            LoginWithOrders();
            LoadSettingsAndLoginOffline();
            host.Execute("tap btnSaleOrder");
            Assert.IsType<POSOrderPage>(host.CurrentPage);
            host.Execute("pick MyCustomerList Client");
            AddTea(1);
            host.Execute("tap posBTN7");

            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM tblOrders")));
            using (var local = new SQLite.SQLiteConnection(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "visDataP2.db")))
            {
                var order = Assert.Single(local.Table<VisOrdersInfo>().ToList());
                Assert.Equal(100, order.GetAID);
                var line = Assert.Single(local.Table<VisOrderTafInfo>().ToList());
                Assert.Equal(10, line.GetMID);
                Assert.Equal(order.GetGUID, line.GetGUID);
            }
            // Listed in ReportsPage; opened again (Edit) it shows its own number and line.
            host.Execute("arrow");
            host.Execute("tap btnReports");
            Assert.Contains("[0] 1 | ", host.Execute("tap Sales Order"));
            host.Execute("pick lstUserItems 0");
            host.Execute("tap Edit");
            Assert.IsType<POSOrderPage>(host.CurrentPage);
            Assert.Equal("1", OrderNumberShown());
            Assert.Contains("Tea", host.Execute("show"));
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));
        }

        [Fact]
        public void RequisitionIsSavedAsAnInternalOrderToTheWarehouseUser()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(7, "seller", "pass7", 2);
            Sql("UPDATE tblUsers SET PropRequist = 1 WHERE UID = 7");
            SeedOrderData();
            // The supplying warehouse: its account and the user who keeps it.
            Sql("INSERT INTO tblStocks (Wid, ANa, ENa, BranchID, IsStock, Aid, UserID) VALUES (2, 'Store', 'Store', 1, 1, 200, 8)");
            Login("seller", "pass7");
            host.Execute("tap btnRequist");
            Assert.IsType<POSRequistPage>(host.CurrentPage);
            host.Execute("pick MyCustomerList Store");
            host.Execute("tap posBTN7");
            Assert.Contains("Error saving:: there are no details ?", host.Alerts);
            AddTea(3);
            host.Execute("tap posBTN7");
            Assert.Single(host.Alerts, a => a.StartsWith("Error"));

            var order = Assert.Single(Rows("SELECT OID, OType, AID, IsInternal, FUserID, TUserID FROM tblOrders").Rows.Cast<DataRow>());
            Assert.Equal(37, Convert.ToInt32(order["OType"]));
            Assert.Equal(200, Convert.ToInt32(order["AID"]));
            Assert.Equal(1, Convert.ToInt32(order["IsInternal"]));
            Assert.Equal(7, Convert.ToInt32(order["FUserID"]));
            Assert.Equal(8, Convert.ToInt32(order["TUserID"]));
            var line = Assert.Single(Rows("SELECT MID, Quant1 FROM tblOrderTaf WHERE OID = @p0", order["OID"]).Rows.Cast<DataRow>());
            Assert.Equal(10, Convert.ToInt32(line["MID"]));
            Assert.Equal(3.0, Convert.ToDouble(line["Quant1"]));
        }

        /// <summary>
        /// The transfer screen's context: the sender (user 7, keeping warehouse 1) and the
        /// receiver (user 8, keeping warehouse 2), the return-sale property the menu checks and
        /// the transfer property (type 31).
        /// </summary>
        void StartAppForTransfer()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(7, "seller", "pass7", 2);
            AddServerUser(8, "keeper", "pass8", 2);
            Sql("UPDATE tblUsers SET PropStock = 1, PropSaleRetID = 3, PropTransID = 4 WHERE UID = 7");
            Sql("UPDATE tblUsers SET PropStock = 2, PropSaleRetID = 3, PropTransID = 4 WHERE UID = 8");
            SeedOrderData();
            Sql("INSERT INTO tblStocks (Wid, ANa, ENa, BranchID, IsStock, Aid, UserID) VALUES (2, 'Store', 'Store', 1, 1, 200, 8)");
            Sql("INSERT INTO tblPropInvoice (ZPRID, PRID, ANa, ENa, Tp, Book, CID, WID, BranchID) VALUES (3, 3, 'Return', 'Return', 2, 'RT', 1, 1, 1)");
            Sql("INSERT INTO tblPropInvoice (ZPRID, PRID, ANa, ENa, Tp, Book, CID, WID, BranchID) VALUES (4, 4, 'Transfer', 'Transfer', 31, 'TR', 1, 1, 1)");
        }

        void OpenTransfer(int uid, string name)
        {
            Login(name, "pass" + uid);
            Assert.IsType<TasksPage>(host.CurrentPage);
            host.Execute("tap btnTransfer");
            Assert.IsType<POSTransferPage>(host.CurrentPage);
        }

        [Fact]
        public void TransferIsSentToTheReceivingUser()
        {
            StartAppForTransfer();
            OpenTransfer(7, "seller");
            host.Execute("pick MyUsers2List keeper");
            host.Execute("tap posBTN2");
            host.Execute("type ItemCode Tea");
            host.Execute("pick lstItemsUnits 0");
            host.Execute("type ItemQty 4");
            host.Execute("tap btnAddNew");
            host.Execute("tap posBTN8");
            Assert.Matches(@"Tea\s+Piece\s+4\s+5\.0\s+20\.0", Printed());
            host.Execute("tap posBTN7");
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));

            var transfer = Assert.Single(Rows("SELECT RID, GUID, PropID, Book, FUserID, TUserID, Total, IsPending FROM tblMatTransfer").Rows.Cast<DataRow>());
            Assert.Equal(4, Convert.ToInt32(transfer["PropID"]));
            Assert.Equal("TR", transfer["Book"]);
            Assert.Equal(7, Convert.ToInt32(transfer["FUserID"]));
            Assert.Equal(8, Convert.ToInt32(transfer["TUserID"]));
            Assert.Equal(20.0, Convert.ToDouble(transfer["Total"]));
            // It waits for the receiving user until delivered.
            Assert.Equal(1, Convert.ToInt32(transfer["IsPending"]));
            var line = Assert.Single(Rows("SELECT MID, Quant, WIDin, WIDout, OGUID FROM tblMatTransferTaf WHERE RID = @p0", transfer["RID"]).Rows.Cast<DataRow>());
            Assert.Equal(10, Convert.ToInt32(line["MID"]));
            Assert.Equal(4.0, Convert.ToDouble(line["Quant"]));
            Assert.Equal(1, Convert.ToInt32(line["WIDin"]));
            Assert.Equal(2, Convert.ToInt32(line["WIDout"]));
            Assert.Equal(transfer["GUID"].ToString(), line["OGUID"].ToString());
            // The sending legs: out of the sender's warehouse (33) and into transit (32).
            var moves = Rows("SELECT IType, MID, WID, Quant FROM tblMatMoves WHERE IID = @p0 ORDER BY IType", transfer["RID"]).Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { 32, 33 }, moves.Select(m => Convert.ToInt32(m["IType"])));
            Assert.All(moves, m => Assert.Equal(4.0, Convert.ToDouble(m["Quant"])));
            Assert.Equal(1, Convert.ToInt32(moves[1]["WID"]));
            // The next transfer keeps its fetched number when Amount opens the payment part.
            host.Execute("tap posBTN10");
            Assert.Equal("2", OrderNumberShown());
        }

        /// <summary>
        /// A second unit with no conversion factor counts as factor 1, so its quantity moves.
        /// </summary>
        [Fact]
        public void TransferLineWithoutAFactorMovesItsQuantity()
        {
            StartAppForTransfer();
            Sql("INSERT INTO tblUnits (UID, ANa, ENa) VALUES (2, 'Box', 'Box')");
            Sql("UPDATE tblMats SET UID2 = 2, CU2 = NULL WHERE MID = 10");
            OpenTransfer(7, "seller");
            host.Execute("pick MyUsers2List keeper");
            host.Execute("tap posBTN2");
            host.Execute("type ItemCode Tea");
            host.Execute("pick lstItemsUnits Box");
            host.Execute("type ItemQty 3");
            host.Execute("tap btnAddNew");
            host.Execute("tap posBTN7");
            var moves = Rows("SELECT Quant FROM tblMatMoves").Rows.Cast<DataRow>().ToList();
            Assert.Equal(2, moves.Count);
            Assert.All(moves, m => Assert.Equal(3.0, Convert.ToDouble(m["Quant"])));
        }

        /// <summary>
        /// A transfer needs a receiving user other than the sender; nothing is written otherwise.
        /// </summary>
        [Fact]
        public void TransferNeedsAnotherReceivingUser()
        {
            StartAppForTransfer();
            OpenTransfer(7, "seller");
            host.Execute("tap posBTN7");
            Assert.Contains("Error saving:: To user not defined can't continue !", host.Alerts);
            host.Execute("pick MyUsers2List keeper");
            host.Execute("tap posBTN7");
            Assert.Contains("Error saving: Invalid details can't save!", host.Alerts);

            host.Execute("pick MyUsers2List seller");
            host.Execute("tap posBTN2");
            host.Execute("type ItemCode Tea");
            host.Execute("pick lstItemsUnits 0");
            host.Execute("tap btnAddNew");
            host.Execute("tap posBTN7");
            Assert.Contains("Error saving:: From and to user are same can't continue !", host.Alerts);
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM tblMatTransfer")));
        }

        /// <summary>
        /// The keeper takes delivery of a transfer (type option bit 28: a full delivery clears
        /// the pending flag) in two goes: Tea 4 of 4 and Sugar 2 of 6, then the last 4 of Sugar.
        /// </summary>
        [Fact]
        public void PendingTransferIsReceived()
        {
            StartAppForTransfer();
            Sql("UPDATE tblPropInvoice SET Opt1 = @p0 WHERE ZPRID = 4", 1 << 28);
            Sql("INSERT INTO tblMats (MID, ANa, ENa, Code, CATID, CLAID, UID, IsMat) VALUES (11, 'Sugar', 'Sugar', 'A101', 1, 1, 1, 1)");
            Sql("INSERT INTO tblMatPrices (MID, BranchId, Price4) VALUES (11, 0, 5)");
            // A transfer sent to the keeper (user 8) and not yet received.
            var guid = Guid.NewGuid();
            Sql("INSERT INTO tblMatTransfer (GUID, RNo, RDoc, RDate, Book, CID, PropID, FUserID, TUserID, IsPending, IsDelete, Total, Ltotal, Mtotal, MatCnt, MatTotal, BranchID1, BranchID2) " +
                "VALUES (@p0, '15', 'Transfer', @p1, 'TR', 1, 4, 7, 8, 1, 0, 50, 50, 50, 2, 10, 1, 1)", guid.ToString(), DateTime.Today);
            var rid = Convert.ToInt32(Sql("SELECT RID FROM tblMatTransfer WHERE GUID = @p0", guid.ToString()));
            foreach (var (mid, qty, ord) in new[] { (10, 4, 1), (11, 6, 2) })
                Sql("INSERT INTO tblMatTransferTaf (RID, OGUID, MID, Quant, Quant2, Price, LPrice, MPrice, Ord, WIDin, WIDout, UID, Unit, Cu, LnGuid) " +
                    "VALUES (@p0, @p1, @p2, @p3, 0, 5, 5, 5, @p4, 1, 2, 1, 1, 1, @p5)", rid, guid.ToString(), mid, qty, ord, Guid.NewGuid().ToString());
            OpenTransfer(8, "keeper");
            // The picker names the pending transfer by its number.
            Assert.Contains("{0:15}", host.Execute("show"));
            host.Execute("pick MyTransferList 0");
            // The delivered quantity of a line: taps on + for the selected row.
            Deliver(0, 4);
            Deliver(1, 2);
            host.Execute("tap posBTN7");
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));

            var transfer = Assert.Single(Rows("SELECT DState, TotDelivery, IsPending, TUserID FROM tblMatTransfer").Rows.Cast<DataRow>());
            Assert.Equal(1, Convert.ToInt32(transfer["DState"]));
            Assert.Equal(6.0, Convert.ToDouble(transfer["TotDelivery"]));
            Assert.Equal(1, Convert.ToInt32(transfer["IsPending"]));
            Assert.Equal(8, Convert.ToInt32(transfer["TUserID"]));
            Assert.Equal(new[] { 4.0, 2.0 }, Rows("SELECT Quant2 FROM tblMatTransferTaf WHERE RID = @p0 ORDER BY Ord", rid).Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["Quant2"])));

            // Still pending for the keeper: the rest of the Sugar.
            host.Execute("arrow");
            host.Execute("tap btnTransfer");
            Assert.Contains("{0:15}", host.Execute("show"));
            host.Execute("pick MyTransferList 0");
            Deliver(1, 4);
            host.Execute("tap posBTN7");
            Assert.DoesNotContain(host.Alerts, a => a.StartsWith("Error"));

            transfer = Assert.Single(Rows("SELECT DState, TotDelivery, IsPending FROM tblMatTransfer").Rows.Cast<DataRow>());
            // Fully delivered, and no longer pending.
            Assert.Equal(3, Convert.ToInt32(transfer["DState"]));
            Assert.Equal(10.0, Convert.ToDouble(transfer["TotDelivery"]));
            Assert.Equal(0, Convert.ToInt32(transfer["IsPending"]));
            // The delivery legs: out of transit (33) and into the receiver's warehouse (32).
            var moves = Rows("SELECT IType, WID, MID, Quant FROM tblMatMoves WHERE IID = @p0", rid).Rows.Cast<DataRow>().ToList();
            Assert.Contains(moves, m => Convert.ToInt32(m["IType"]) == 32 && Convert.ToInt32(m["WID"]) == 2 && Convert.ToInt32(m["MID"]) == 11 && Convert.ToDouble(m["Quant"]) == 6.0);
        }

        void Deliver(int row, int qty)
        {
            host.Execute("pick lstUserItems " + row);
            for (int i = 0; i < qty; i++)
                host.Execute("tap posBTN4");
        }
    }
}
