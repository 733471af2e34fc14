// The stock and serial jobs: warehouse stock by category, item search with
// balance per warehouse, the serial dashboard and serial edit, the serial movement list and the
// reports of ReportForm, each driven from TasksPage against rows seeded on the stand-in server.
using System;
using System.Collections.Generic;
using System.Linq;
using lanreTor.Models;
using lanreTor.Views;
using Xunit;

namespace lanreTor.Tests
{
    public class StockTests : AppTestBase
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this constructor clears the
        /// static item and category caches before every fact and theory; without it, lists filled
        /// by one test's login would leak into the next.
        /// </summary>
        public StockTests()
        {
            // The app's caches start empty, as in a fresh process.
            clsCommon.ItemList = new List<VisMobileItem>();
            clsCommon.CategoryList = new List<VisMobileItemCategory>();
        }

        /// <summary>
        /// Logs in online as a user whose store (tblUsers.PropStock) is wid and sale-order property
        /// saleOrderProp, landing on TasksPage.
        /// </summary>
        TasksPage LoginWithStock(int wid, long opt5 = 2, int saleOrderProp = 0)
        {
            // The order matters: the app and an activated device come first, then the server user,
            // then its store and sale-order property, all before Login, so the login reads the
            // updated row.
            StartApp();
            StoreActivatedDevice();
            // The default opt5 of 2 is bit 1, the right that opens TasksPage; tests pass wider
            // masks such as SerialPriceRights.
            AddServerUser(7, "seller", "pass7", opt5);
            // This must follow AddServerUser, because it updates the row with UID 7 and would
            // change nothing before that row exists.
            Sql("UPDATE tblUsers SET PropStock = @p0, PropSaleOrderID = @p1 WHERE UID = 7", wid, saleOrderProp);
            Login("seller", "pass7");
            // Assert.IsType both fails the test if login landed on another page and returns the
            // page typed as TasksPage.
            return Assert.IsType<TasksPage>(host.CurrentPage);
        }

        /// <summary>
        /// A sale item (tblMats, class 1, unit 1) priced at price4 for all branches.
        /// </summary>
        void AddItem(int mid, string code, string name, int catId, double price4 = 0)
        {
            // Code and Midno share @p1, and ANa and ENa share @p2, so the item has one name in
            // both languages; unit 1 and class 1 are the rows AddStoresAndUnit inserts, which is
            // why tests call it first.
            Sql("INSERT INTO tblMats (MID, Code, Midno, ANa, ENa, CATID, UID, IsMat, CLAID) VALUES (@p0, @p1, @p1, @p2, @p2, @p3, 1, 1, 1)", mid, code, name, catId);
            // The price row uses BranchId 0; price4 defaults to 0 when a test does not care about
            // prices.
            Sql("INSERT INTO tblMatPrices (MID, BranchId, Price4) VALUES (@p0, 0, @p1)", mid, price4);
        }

        /// <summary>
        /// Stores of branch 1 (Main and Van, by default numbered 1 and 2), unit 1 and item class 1.
        /// </summary>
        void AddStoresAndUnit(params int[] wids)
        {
            // With no arguments the stores are 1 and 2.
            wids = wids.Length > 0 ? wids : new[] { 1, 2 };
            for (int i = 0; i < wids.Length; i++)
                Sql("INSERT INTO tblStocks (Wid, ANa, ENa, IsStock, BranchID) VALUES (@p0, @p1, @p1, 1, 1)", wids[i], i == 0 ? "Main" : i == 1 ? "Van" : "Store" + wids[i]);
            Sql("INSERT INTO tblUnits (UID, ANa, ENa) VALUES (1, 'Pc', 'Pc')");
            Sql("INSERT INTO tblMatClass (CLAID) VALUES (1)");
        }

        /// <summary>
        /// Quantities stay positive and the direction comes from IType: the tests use 20 for a
        /// purchase in and 22 for a sale out, so 10 in and 3 out leave a balance of 7.
        /// </summary>
        void AddMove(int mid, int wid, int itype, double quant)
        {
            // Ch, DRNoteID, IIgnore and MKind are all written as 0 for every movement.
            Sql("INSERT INTO tblMatMoves (MID, WID, IType, Quant, Ch, DRNoteID, IIgnore, MKind) VALUES (@p0, @p1, @p2, @p3, 0, 0, 0, 0)", mid, wid, itype, quant);
        }

        /// <summary>
        /// A serial of item mid bought into store wid (tblMatSerial) with its purchase movement
        /// (tblMatMovesSerial, and the purchase line's SerialJSON in tblMatMoves).
        /// </summary>
        void AddSerial(int mid, string serial, int wid, double saleVal, double expense, int iid2 = 0)
        {
            // IID 1 ties the serial to the purchase line below; a nonzero iid2, as SN-SOLD's 9,
            // keeps the serial off the dashboard in the test that follows.
            Sql("INSERT INTO tblMatSerial (Mid, Serial, Wid, SaleVal, Expense, IID, IID2) VALUES (@p0, @p1, @p2, @p3, @p4, 1, @p5)", mid, serial, wid, saleVal, expense, iid2);
            // The serial's own movement is a purchase (IType 20) carrying the same sale value and
            // expense as the serial row.
            Sql("INSERT INTO tblMatMovesSerial (Mid, Serial, WID, SaleVal, Expense, IType, IID) VALUES (@p0, @p1, @p2, @p3, @p4, 20, 1)", mid, serial, wid, saleVal, expense);
            // Note holds the serial so a test can find this purchase line again; for SN-100, 500
            // and 300 the JSON is [{"Serial":"SN-100","SaleVal":500,"Expense":300}].
            Sql("INSERT INTO tblMatMoves (MID, WID, IType, Quant, Ch, IID, Note, SerialJSON) VALUES (@p0, @p1, 20, 1, 0, 1, @p2, @p3)",
                mid, wid, serial, "[{\"Serial\":\"" + serial + "\",\"SaleVal\":" + saleVal + ",\"Expense\":" + expense + "}]");
        }

        /// <summary>Opt5: TasksPage (bit 1), serial cost/price rows shown (22), serial edits allowed (23).</summary>
        const long SerialPriceRights = 2 | (1L << 22) | (1L << 23);

        /// <summary>
        /// A movement of a serial (tblMatMovesSerial) of document type itype on a day.
        /// </summary>
        void AddSerialMove(int mid, string serial, int wid, int itype, double price, DateTime date)
        {
            // Each serial movement is one piece (Quant 1) with IsDelete 0, priced by Price.
            Sql("INSERT INTO tblMatMovesSerial (Mid, Serial, WID, IType, Quant, Price, Date, IsDelete) VALUES (@p0, @p1, @p2, @p3, 1, @p4, @p5, 0)", mid, serial, wid, itype, price, date);
        }

        #region jobs

        [Fact]
        public void StockShowsTheStoreBalancesOfTheServer()
        {
            // Only Bolt in store 1 nets movements: 10 bought less 3 sold gives 7, while Nut's 99
            // in store 2 must not count for a user of store 1.
            AddStoresAndUnit();
            AddItem(11, "STK-A", "Bolt", 1);
            AddItem(12, "STK-B", "Nut", 1);
            AddMove(11, 1, 20, 10);   // purchase in
            AddMove(11, 1, 22, 3);    // sale out
            AddMove(12, 1, 20, 5);
            AddMove(12, 2, 20, 99);   // another store
            LoginWithStock(1);

            host.Execute("tap btnStock");
            Assert.IsType<StockPage>(host.CurrentPage);
            // Opening StockPage shows nothing by itself; the first toolbar button loads the rows.
            var screen = host.Execute("tap toolbar#1");

            Assert.Contains("STK-A | STK-A | Bolt | 7", screen);
            Assert.Contains("STK-B | STK-B | Nut | 5", screen);
            Assert.DoesNotContain("99", screen);
        }

        [Fact]
        public void SearchItemShowsPriceAndBalancePerStore()
        {
            // Drill's balance per store: Main has 8 in, Van has 6 in less 2 out, giving 4.
            AddStoresAndUnit();
            AddItem(21, "SRC-1", "Drill", 1, 1234.5);
            AddItem(22, "SRC-2", "Saw", 1, 9);
            AddMove(21, 1, 20, 8);
            AddMove(21, 2, 20, 6);
            AddMove(21, 2, 22, 2);
            AddMove(22, 1, 20, 50);
            LoginWithStock(1);

            host.Execute("tap btnSearchItem");
            Assert.IsType<SearchItemPage>(host.CurrentPage);
            // Typing the code in lower case still finds SRC-1, so the lookup ignores case; the
            // list then shows only Drill's stores, not Saw's 50 in Main.
            var screen = host.Execute("type ItemCodeTxt src-1");

            Assert.Contains("label ItemName: Drill", screen);
            // The price 1234.5 is shown with a thousands separator and three decimals.
            Assert.Contains("label ItemSalePrice: 1,234.500", screen);
            Assert.Contains("8 | Main", screen);
            Assert.Contains("4 | Van", screen);
            Assert.DoesNotContain("50 | Main", screen);
        }

        [Fact]
        public void SerialDashboardListsSerialsAndSavesANewPrice()
        {
            // Stores 5, 6 and 7 get the names Main, Van and Store7.
            AddStoresAndUnit(5, 6, 7);
            AddItem(31, "SER-1", "Handset", 1, 500);
            AddSerial(31, "SN-100", 5, 500, 300);
            AddSerial(31, "SN-SOLD", 5, 500, 300, iid2: 9);
            AddSerial(31, "SN-VAN", 7, 500, 300);
            // SN-100 is black, XL and reserved by a sale order of a customer.
            Sql("INSERT INTO tblMatColorSize (ZID, ANa, ENa, Tp) VALUES (3, 'Black', 'Black', 1), (4, 'XL', 'XL', 2)");
            // OSaleID = 1 below expects this order, the only row of tblOrders, to carry id 1; its
            // agent name and phone are what the serial form later shows.
            Sql("INSERT INTO tblOrders (OType, AID, AgentName, Phone, IsBlocked) VALUES (37, 0, 'Client', '0555123', 1)");
            Sql("UPDATE tblMatSerial SET ColorID = 3, SizeID = 4, Blocked = 1, OSaleID = 1 WHERE Serial = 'SN-100'");
            // SN-200 and SN-201 are free, for sale orders (property 1, type 37) from the dashboard (Opt5 bit 25).
            AddSerial(31, "SN-200", 5, 500, 300);
            AddSerial(31, "SN-201", 5, 500, 300);
            // The currency CID 1 is the one the sale-order property below refers to.
            Sql("INSERT INTO tblCList (CID, ANa, ENa, Code, Price, IsMain) VALUES (1, 'Riyal', 'Riyal', 'SAR', 1, 1)");
            // prid 1 matches saleOrderProp 1 given to the user, with order type 37 and store 5.
            Sql("INSERT INTO tblPropOrders (prid, zprid, Ana, Ena, Tp, Book, CID, WID, BranchID) VALUES (1, 5, 'Sale order', 'Sale order', 37, 'SO', 1, 5, 1)");
            // Bit 25 (33554432) is added to the serial rights for ordering from the dashboard.
            LoginWithStock(5, SerialPriceRights | (1L << 25), saleOrderProp: 1);

            host.Execute("tap btnSerialList");
            Assert.IsType<SerialDashboardPage>(host.CurrentPage);
            // The third toolbar button loads the serial list of the selected store.
            var screen = host.Execute("tap toolbar#3");
            Assert.Contains("SN-100", screen);
            Assert.DoesNotContain("SN-SOLD", screen);
            Assert.DoesNotContain("SN-VAN", screen);   // the first store (5) is selected

            host.Execute("tap SN-100");
            // A serial row must be selected before the first toolbar button opens its edit form.
            screen = host.Execute("tap toolbar#1");
            Assert.IsType<SerialFormPage>(host.CurrentPage);
            foreach (var shown in new[] { "Handset", "Black", "XL", "Client", "0555123" })
                Assert.Contains(": " + shown, screen);
            // The second entry holds the sale price, as the saved SaleVal of 650 shows.
            host.Execute("type entry#2 650");
            host.Execute("tap Save");

            // No answer is scripted here and the save still goes through, so the host accepts the
            // confirmation.
            Assert.Contains(host.Alerts, a => a.Contains("Do you want to save?"));
            Assert.IsType<SerialDashboardPage>(host.CurrentPage);
            // The new price is written in three places: the serial row, its movement row and the
            // SerialJSON of its purchase line; SN-SOLD keeps 500, so only the selected serial
            // changes.
            Assert.Equal(650d, Convert.ToDouble(Sql("SELECT SaleVal FROM tblMatSerial WHERE Serial = 'SN-100'")));
            Assert.Equal(650d, Convert.ToDouble(Sql("SELECT SaleVal FROM tblMatMovesSerial WHERE Serial = 'SN-100'")));
            Assert.Contains("\"SaleVal\":650", (string)Sql("SELECT SerialJSON FROM tblMatMoves WHERE Note = 'SN-100'"));
            Assert.Equal(500d, Convert.ToDouble(Sql("SELECT SaleVal FROM tblMatSerial WHERE Serial = 'SN-SOLD'")));

            // Each free serial ordered from the dashboard is reserved by its order, dated today.
            foreach (var serial in new[] { "SN-200", "SN-201" })
            {
                // Each round reloads the list, selects the serial, opens the order page with the
                // second toolbar button and saves with posBTN7, which returns to the dashboard.
                host.Execute("tap toolbar#3");
                host.Execute("tap " + serial);
                host.Execute("tap toolbar#2");
                Assert.IsType<POSOrderPage>(host.CurrentPage);
                host.Execute("tap posBTN7");
                Assert.IsType<SerialDashboardPage>(host.CurrentPage);
            }
            // Exactly the two ordered serials get a type 37 movement, read sorted by serial.
            var moves = Rows("SELECT Serial, Date FROM tblMatMovesSerial WHERE IType = 37 ORDER BY Serial").Rows.Cast<System.Data.DataRow>();
            Assert.Equal(new[] { "SN-200", "SN-201" }, moves.Select(r => (string)r["Serial"]));
            Assert.All(moves, r => Assert.Equal(DateTime.Today, Convert.ToDateTime(r["Date"]).Date));
        }

        [Fact]
        public void SerialReportListsTheMovementsOfTheTickedTypes()
        {
            AddStoresAndUnit(5, 6, 7);
            AddItem(41, "SER-4", "Tablet", 1);
            var day = DateTime.Today;
            // SN-400 has a purchase at 100 and a sale at 180; unticking chkPrz20 must drop the
            // purchase line, so 100.00 disappears while 180.00 remains.
            AddSerialMove(41, "SN-400", 5, 20, 100, day);
            AddSerialMove(41, "SN-400", 5, 22, 180, day);
            AddSerialMove(41, "SN-401", 5, 22, 190, day);
            // SN-402 is two months old and falls outside the report's starting date range; SN-407
            // sits in store 7.
            AddSerialMove(41, "SN-402", 5, 22, 170, day.AddMonths(-2));
            AddSerialMove(41, "SN-407", 7, 22, 160, day);
            AddSerialMove(41, "SN-403", 5, 37, 150, day);   // reserved by a sale order
            Sql("UPDATE tblMatMovesSerial SET IsBlocked = 1 WHERE Serial = 'SN-403'");
            LoginWithStock(5);

            host.Execute("tap btnSerialReport");
            Assert.IsType<SerialListPage>(host.CurrentPage);
            host.Execute("tap ☰");
            host.Execute("check chkPrz20 off");
            var screen = host.Execute("tap Refresh");

            Assert.Contains("SN-400", screen);
            Assert.Contains("SN-401", screen);
            Assert.Contains("Tablet", screen);
            Assert.Contains("180.00", screen);
            Assert.DoesNotContain("100.00", screen);
            Assert.DoesNotContain("SN-402", screen);
            Assert.DoesNotContain("SN-407", screen);   // the first store (5) is selected

            host.Execute("tap ☰");
            // Picking entry 1 of TypeList turns the report to reserved movements, so only the
            // blocked SN-403 is listed.
            host.Execute("pick TypeList 1");
            screen = host.Execute("tap Refresh");
            Assert.Contains("SN-403", screen);
            Assert.DoesNotContain("SN-400", screen);
            Assert.DoesNotContain("SN-401", screen);
        }

        [Fact]
        public void ReportFormSerialReportListsTheTickedMovements()
        {
            AddStoresAndUnit();
            AddItem(45, "SER-5", "Router", 1);
            AddSerialMove(45, "SN-500", 1, 20, 120, DateTime.Today);
            AddSerialMove(45, "SN-500", 1, 22, 210, DateTime.Today);
            AddSerialMove(45, "SN-501", 1, 20, 130, DateTime.Today.AddMonths(-2));
            AddSerialMove(45, "SN-502", 1, 20, 140, DateTime.Today.AddMonths(-4));
            LoginWithStock(1);

            host.Execute("tap btnReportFrm");
            Assert.IsType<ReportForm>(host.CurrentPage);
            host.Execute("tap ☰");
            // Unticking MyCheckBox22 removes sales, so SN-500's 210.00 sale goes and its 120.00
            // purchase stays.
            host.Execute("check MyCheckBox22 off");
            // The range runs from three months back to today: SN-501 at two months is inside,
            // SN-502 at four months is outside.
            host.Execute("date fDate " + DateTime.Today.AddMonths(-3).ToString("yyyy-MM-dd"));
            host.Execute("date tDate " + DateTime.Today.ToString("yyyy-MM-dd"));
            var screen = host.Execute("tap Refresh");

            Assert.Contains("SN-500 | " + DateTime.Today.ToShortDateString(), screen);
            Assert.Contains("120.00", screen);
            Assert.DoesNotContain("210.00", screen);
            Assert.Contains("SN-501 | " + DateTime.Today.AddMonths(-2).ToShortDateString(), screen);
            Assert.DoesNotContain("SN-502", screen);
        }

        [Fact]
        public void CostCentreReportSumsTheItemQuantityPerCentreValue()
        {
            AddStoresAndUnit();
            AddItem(51, "XC-1", "Cable", 1);
            AddItem(52, "XC-2", "Plug", 1);
            // XId 1 and 2 below expect these two centres to be the first rows of tblXCenter.
            Sql("INSERT INTO tblXCenter (ANa, ENa) VALUES ('Colour', 'Colour')");
            Sql("INSERT INTO tblXCenterDetails (XId, Number, ANa, ENa) VALUES (1, '7', 'Red', 'Red')");
            Sql("INSERT INTO tblXCenterDetails (XId, Number, ANa, ENa) VALUES (1, '8', 'Blue', 'Blue')");
            Sql("INSERT INTO tblXCenter (ANa, ENa) VALUES ('Size', 'Size')");
            Sql("INSERT INTO tblXCenterDetails (XId, Number, ANa, ENa) VALUES (2, '9', 'Big', 'Big')");
            // Each JSON entry's Id is a detail's Number and Row its centre's position: red is
            // Colour 7, blue is Colour 8, and blueBig adds Size 9 in row 2.
            string red = "[{\"Id\":7,\"Row\":1,\"Type\":0,\"Text\":\"\"}]", blue = "[{\"Id\":8,\"Row\":1,\"Type\":0,\"Text\":\"\"}]";
            string blueBig = "[{\"Id\":8,\"Row\":1,\"Type\":0,\"Text\":\"\"},{\"Id\":9,\"Row\":2,\"Type\":0,\"Text\":\"\"}]";
            // Cable nets per combination: red 4 in less 1 out = 3, blue 2 in, blue with big 2 out
            // = -2; Plug's 9 red is another item.
            foreach (var (mid, itype, quant, xc) in new[] { (51, 20, 4.0, red), (51, 22, 1.0, red), (51, 20, 2.0, blue), (51, 22, 2.0, blueBig), (52, 20, 9.0, red) })
                Sql("INSERT INTO tblMatMoves (MID, WID, IType, Quant, Ch, IsDelete, Vdate, XCenter) VALUES (@p0, 1, @p1, @p2, 0, 0, @p3, @p4)", mid, itype, quant, DateTime.Today, xc);
            LoginWithStock(1);

            host.Execute("tap btnReportFrm");
            Assert.IsType<ReportForm>(host.CurrentPage);
            // The fourth toolbar button switches ReportForm to the cost-centre report before the
            // item is picked.
            host.Execute("tap toolbar#4");
            host.Execute("tap ☰");
            host.Execute("pick ItemNameList Cable");
            var screen = host.Execute("tap Refresh");

            Assert.Contains("3 | Colour : Red +", screen);
            Assert.Contains("| 2 | Colour : Blue +", screen);
            Assert.Contains("-2 | Colour : Blue + Size : Big +", screen);
            Assert.DoesNotContain("9 |", screen);

            // A value picked in the second centre picker, then another item: Refresh follows.
            host.Execute("tap ☰");
            // With Red picked in the second centre picker and Plug as the item, Refresh shows
            // Plug's 9 and no Blue combination.
            host.Execute("pick XCRHorizotal Red");
            host.Execute("pick ItemNameList Plug");
            screen = host.Execute("tap Refresh");
            Assert.Contains("9 | Colour : Red +", screen);
            Assert.DoesNotContain("Blue", screen);
        }

        #endregion

        #region rules

        [Fact]
        public void StockOfAPickedCategoryOnly()
        {
            AddStoresAndUnit();
            Sql("INSERT INTO tblMatCategory (CATID, ANa, ENa, IsCat) VALUES (1, 'Tools', 'Tools', 1)");
            // An English screen names the category by its English name (ENa).
            Sql("INSERT INTO tblMatCategory (CATID, ANa, ENa, IsCat) VALUES (2, 'دهان', 'Paint', 1)");
            AddItem(61, "CAT-T", "Hammer", 1);
            AddItem(62, "CAT-P", "Primer", 2);
            AddMove(61, 1, 20, 3);
            AddMove(62, 1, 20, 4);
            LoginWithStock(1);

            host.Execute("tap btnStock");
            // On an English screen the category list is picked by ENa, so Paint selects category 2
            // and only Primer's 4 is listed.
            host.Execute("pick lstItemsCats Paint");
            var screen = host.Execute("tap toolbar#1");

            Assert.Contains("CAT-P | CAT-P | Primer | 4", screen);
            Assert.DoesNotContain("CAT-T", screen);
        }

        [Theory]
        [InlineData(2 | (1L << 22), null)]                   // no Opt5 bit 23: saving is refused unasked
        [InlineData(SerialPriceRights, "No")]                // bit 23, but the confirmation is declined
        public void SerialPriceIsNotSavedWithoutRightOrConfirmation(long opt5, string answer)
        {
            AddStoresAndUnit();
            AddItem(31, "SER-1", "Phone", 1, 500);
            AddSerial(31, "SN-100", 1, 500, 300);
            LoginWithStock(1, opt5);

            host.Execute("tap btnSerialList");
            host.Execute("tap SN-100");
            host.Execute("tap toolbar#1");
            host.Execute("type entry#2 650");
            // The answer is queued before Save so it replies to the confirmation that Save raises.
            if (answer != null)
                host.Execute("answer " + answer);
            host.Execute("tap Save");

            // The confirmation appears exactly when an answer was scripted, that is only with bit
            // 23; in both cases the form stays open and both stored prices keep 500.
            Assert.Equal(answer != null, host.Alerts.Any(a => a.Contains("Do you want to save?")));
            Assert.IsType<SerialFormPage>(host.CurrentPage);
            Assert.Equal(500d, Convert.ToDouble(Sql("SELECT SaleVal FROM tblMatSerial WHERE Serial = 'SN-100'")));
            Assert.Equal(500d, Convert.ToDouble(Sql("SELECT SaleVal FROM tblMatMovesSerial WHERE Serial = 'SN-100'")));
        }

        [Fact]
        public void SerialDashboardHidesHiddenSerialsAndFiltersReserved()
        {
            AddStoresAndUnit();
            AddItem(31, "SER-1", "Phone", 1, 500);
            AddSerial(31, "SN-RES", 1, 500, 300);
            AddSerial(31, "SN-FREE", 1, 500, 300);
            AddSerial(31, "SN-HID", 1, 500, 300);
            // Reserved and hidden marks are set on the movement rows, not on tblMatSerial.
            Sql("UPDATE tblMatMovesSerial SET IsBlocked = 1 WHERE Serial = 'SN-RES'");
            Sql("UPDATE tblMatMovesSerial SET IsHide = 1 WHERE Serial = 'SN-HID'");
            LoginWithStock(1);

            host.Execute("tap btnSerialList");
            // The default list shows reserved and free serials alike and leaves out the hidden
            // one.
            var screen = host.Execute("tap toolbar#3");
            Assert.Contains("SN-RES", screen);
            Assert.Contains("SN-FREE", screen);
            Assert.DoesNotContain("SN-HID", screen);

            host.Execute("tap ☰");
            // TypeList entry 1 keeps only reserved serials, so SN-FREE drops out while SN-RES
            // stays.
            host.Execute("pick TypeList 1");
            screen = host.Execute("tap toolbar#3");
            Assert.Contains("SN-RES", screen);
            Assert.DoesNotContain("SN-FREE", screen);
        }

        #endregion
    }
}
