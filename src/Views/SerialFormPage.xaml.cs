/*
 * Shows one serial-numbered item in an editable form. It saves changed price, cost, blocked and
 * hidden values through clsDbase, or starts a new order for the item. The constructor stores the
 * item, reads the logged-in user's rights from clsCommon.loginInfo, and sets which controls are
 * enabled or visible. OnAppearing binds the item to ItemFrame and clears three change flags. The
 * checkbox and text handlers only set those flags, and OnSaveClicked reads them to choose which
 * groups of SQL updates to run before closing the page. OnOrderClicked checks rights and the
 * blocked state taken at construction, then OpenOrderForm works out an order property id and
 * pushes POSOrderPage with the item as its single line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.ViewModels;
using lanreTor.Models;
using Xamarin.Essentials;
using System.Text.Json;


namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerialFormPage : ContentPage
    {

        /// <summary>
        /// Set once in the constructor from clsCommon.loginInfo.IsMain. Any value above zero counts
        /// as admin, so 1 and 3 both give true while 0 gives false.
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Copy of the item's IsBlocked taken in the constructor. Neither the reserved checkbox nor
        /// a save updates it, so OnOrderClicked judges by the state the page opened with.
        /// </summary>
        public int MyIsBlocked { get; set; }

        /// <summary>
        /// The item the page edits. The constructor makes it the same object as GetItem, which
        /// ReadData binds to ItemFrame, so OnSaveClicked and OpenOrderForm read whatever values the
        /// bound item holds at that moment.
        /// </summary>
        private visMatSerialListForm _selectedItem;

        /// <summary>
        /// Change flags, set by the event handlers and cleared in OnAppearing and after a
        /// successful save. Each one selects its own group of updates in OnSaveClicked, so a group
        /// whose flag is false writes nothing.
        /// </summary>
        private bool ChangePrz;
        private bool ChangeBlocked;
        private bool ChangeStoped;

        private bool _canChangeBlock;
        /// <summary>
        /// Starts false and is set true only for an admin in the constructor. The setter raises
        /// PropertyChanged so bindings to this page property see the change.
        /// chkChangeBlock.IsEnabled is copied from it just once.
        /// </summary>
        public bool CanChangeBlock
        {
            get => _canChangeBlock;
            set
            {
                _canChangeBlock = value;
                OnPropertyChanged(nameof(CanChangeBlock));
            }
        }
        /// <summary>
        /// The item that ReadData binds. The instance created here is replaced in the constructor
        /// before any use.
        /// </summary>
        private visMatSerialListForm GetItem = new visMatSerialListForm();
        
        /// <summary>
        /// Needs a non-null item, because item.IsBlocked is read directly and a null argument would
        /// throw here.
        /// </summary>
        public SerialFormPage(visMatSerialListForm item)
        {
            InitializeComponent();

            GetItem = item;

            // The page gets a new SerialFormViewModel, but ItemFrame is given the item itself in
            // ReadData, so the frame's bindings resolve against the item rather than the view
            // model.
            BindingContext = new SerialFormViewModel();

            _selectedItem = item;

            MyIsBlocked = item.IsBlocked;

            IsAdmin = (clsCommon.loginInfo.IsMain > 0);

            if (IsAdmin)
            {
                // Non-admins keep the default false, so the block checkbox stays disabled for
                // them.
                CanChangeBlock = true;
            }

            // Copied once, so later changes to CanChangeBlock do not reach the checkbox through
            // this line.
            chkChangeBlock.IsEnabled = CanChangeBlock;

            // Tests bit 22 of Opt5. Math.Pow(2, 22) is 4194304, so with Opt5 = 4194305 the AND
            // gives 4194304, which is non-zero and converts to true. With Opt5 = 1 the AND gives 0
            // and false.
            bool ks = Convert.ToBoolean(clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 22)));
            if (ks)
            {
                // One bit shows or hides both AllowChangePrz controls together.
                AllowChangePrz1.IsVisible = true;
                AllowChangePrz2.IsVisible = true;
            }
            else
            {
                AllowChangePrz1.IsVisible = false;
                AllowChangePrz2.IsVisible = false;
            }

            ItemFrame.Focus();
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from a pushed page such as
        /// POSOrderPage. The item is rebound then, and any pending change flags are discarded.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReadData(GetItem);
            // The flags are cleared after ReadData rather than before. Any change handlers that
            // fire while the bound values fill the controls therefore leave them false.
            ChangeBlocked = false;
            ChangePrz = false;
            ChangeStoped = false;
            ItemFrame.Focus();
        }

        /// <summary>
        /// Makes the item ItemFrame's binding context. A null item leaves whatever context the
        /// frame already had.
        /// </summary>
        private void ReadData(visMatSerialListForm item)
        {
            try
            {
                if (item != null)
                {
                    ItemFrame.BindingContext = item;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Started without await by OnOrderClicked, so its failures are handled only by its own
        /// catch, which closes the loading dialog.
        /// </summary>
        private async void OpenOrderForm()
        {
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Please wait...");
                // Waits 400 ms after showing the loading dialog before the work starts.
                await System.Threading.Tasks.Task.Delay(400);
                int PropId = 0;

                int nyPropId = 0;

                try
                {
                    // UOrderPropId is read first and defaults to "0" when absent. If the
                    // conversion throws, nyPropId stays 0 and the fallback below runs.
                    nyPropId = clsDbase.ToInt32(Preferences.Get("UOrderPropId", "0"));
                }
                catch (Exception ex)
                {
                }

                // A zero here, whether from a missing key or a stored zero, falls back to
                // OrderPropId, which also defaults to "0".
                if (nyPropId == 0)
                {
                    nyPropId = clsDbase.ToInt32(Preferences.Get("OrderPropId", "0"));
                }

                PropId = clsDbase.ToInt32(nyPropId);

                // The list lives in clsCommon and is shared. It is loaded only while empty; once
                // it holds entries it is reused without reloading.
                if (clsCommon.OrderPropertyList.Count == 0)
                {
                    clsCommon.OrderPropertyList = await clsCommon.appService.LoadAllOrderPropList(37);
                }

                if (clsCommon.OrderPropertyList.Count > 0)
                {
                    // Maps the stored id to the entry's GetZprid. Example: UOrderPropId "0",
                    // OrderPropId "5" and an entry with GetId 5 and GetZprid 12 give PropId 12.
                    // With no entry whose GetId is 5, PropId stays 5.
                    VisOrdPropertyInfo Hp = clsCommon.OrderPropertyList.Where(p => p.GetId == PropId).FirstOrDefault();

                    if (Hp != null)
                    {
                        PropId = Hp.GetZprid;
                    }
                }
                else
                {
                    // With no properties loaded the id is forced to 0, so the error alert shows
                    // even when a preference held a value.
                    PropId = 0;
                }

                // The dialog is hidden before the alert. The return still passes through finally,
                // which hides it again.
                if (PropId == 0)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    await DisplayAlert("Error", "Order property not defined ?", "Ok");
                    return;
                }

                // A negative PropId matches neither branch, so nothing is pushed and the dialog is
                // simply hidden.
                if (PropId > 0)
                {
                    List<clsMatSerial> Items = new List<clsMatSerial>();

                    clsMatSerial sss = new clsMatSerial();
                    sss.MID = _selectedItem.Mid;
                    sss.Serial = _selectedItem.Serial;
                    sss.SaleVal = clsDbase.ToDouble(_selectedItem.Price);
                    sss.Expense = _selectedItem.Cost;
                    sss.ColorID = _selectedItem.ColorId;
                    sss.SizeID = _selectedItem.SizeId;
                    sss.GetXCenter = _selectedItem.XCenter;

                    sss.Selected = true;
                    sss.SerialJSON = _selectedItem.Serial;
                    sss.GetXCenter = _selectedItem.JsonXCenter;
                    sss.Quant = 1;
                    sss.Price = clsDbase.ToDouble(_selectedItem.Price);

                    Items.Add(sss);


                    // The order page receives null, the one-item list and the value 2. The loading
                    // dialog is hidden only after the push returns.
                    await Navigation.PushAsync(new POSOrderPage(null, Items, 2));
                }



                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            finally
            {
                // Runs on every path, including the early return for a zero property id.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }


        /// <summary>
        /// Saves only the groups whose flag is set, in the order hidden, then blocked, then price.
        /// Each statement goes through its own clsDbase.SaveAnyDataTable call. An exception stops
        /// the remaining statements, shows ex.Message and keeps the page open with its flags still
        /// set.
        /// </summary>
        private async void OnSaveClicked(object sender, EventArgs e)
        {
            double Expense = 0;
            double SaleVal = 0;
            string cmd = "";
            int Id = 0;
            int Oid = 0;
            int IsBlocked = 0;
            int IsHide = 0;

            string Serial = "";

            System.Data.DataTable dt = new System.Data.DataTable();
            int VID = 0;
            string JsonText = "";

            try
            {
                // Bit 23 of Opt5 (8388608) must be set. Otherwise the method returns silently,
                // with no dialog and the flags unchanged.
                bool ks = Convert.ToBoolean(clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 23)));
                if (!ks)
                {
                    return;
                }

                // Declining returns before the loading dialog is shown and leaves the flags as
                // they are.
                bool answer = await DisplayAlert("Confirmation", "Do you want to save?", "Yes", "No");

                if (!answer)
                {
                    return;
                }

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Please wait...");
                await System.Threading.Tasks.Task.Delay(400);
                // This is the same object ItemFrame is bound to, so the values copied below are
                // those on the form at save time.
                if (_selectedItem != null)
                {
                    Id = _selectedItem.Id;
                    Expense = _selectedItem.Cost;
                    SaleVal = clsDbase.ToDouble(_selectedItem.Price);

                    Serial = _selectedItem.Serial;
                    Oid = _selectedItem.Oid;
                    Boolean ss = _selectedItem.IsStop;

                    IsBlocked = _selectedItem.IsBlocked;
                    IsHide = _selectedItem.IsHide;

                    // IsHide is written only for a positive Id; zero or negative Ids skip the
                    // update.
                    if (ChangeStoped)
                    {
                        if (Id > 0 && ks)
                        {
                            cmd = string.Format("UPDATE tblMatMovesSerial SET [IsHide]={0} WHERE Id = {1}",
                                                     IsHide,
                                                     Id);
                            clsDbase.SaveAnyDataTable(cmd);
                        }
                    }

                    if (ChangeBlocked)
                    {
                        // The serial row receives the item's current IsBlocked value, whichever
                        // way it was toggled.
                        if (Id > 0 )
                        {
                            cmd = string.Format("UPDATE tblMatMovesSerial SET [IsBlocked]={0} WHERE Id = {1}",
                                                   IsBlocked,
                                                   Id);
                            clsDbase.SaveAnyDataTable(cmd);
                        }

                        // When the item is tied to an order, that order gets IsBlocked = 0. Every
                        // tblMatSerial row linked to it gets Blocked = 0 and its link set to 0,
                        // whatever IsBlocked value was written just above.
                        if (Oid > 0)
                        {
                            cmd = string.Format("UPDATE tblOrders SET [IsBlocked] = 0 WHERE OID = {0}",
                                                     Oid);
                            clsDbase.SaveAnyDataTable(cmd);


                            // OType 37 selects the OSaleID link column; any other OType selects
                            // OBuyID.
                            if (_selectedItem.OType == 37)
                            {
                                cmd = string.Format("UPDATE tblMatSerial SET [Blocked] = 0, [OSaleID]= 0 WHERE OSaleID = {0}",
                                                         Oid);
                            }
                            else
                            {
                                cmd = string.Format("UPDATE tblMatSerial SET [Blocked] = 0, [OBuyID]= 0 WHERE OBuyID = {0}",
                                                         Oid);
                            }
                            clsDbase.SaveAnyDataTable(cmd);
                        }

                    }


                    // Price and cost are first written to both serial tables. They are then copied
                    // into the SerialJSON text of tblMatMoves rows of IType 20, 21, 42, 22, 23 and
                    // 43, and of tblOrderTaf. Each lookup matches the serial in SerialRow or Note.
                    // SaleVal and Expense are saved together, so editing only one still rewrites
                    // both.
                    if (ChangePrz)
                    {
                        // InvariantCulture keeps a dot as the decimal separator, so SaleVal 12.5
                        // is written as 12.5 rather than 12,5 under a comma culture. Matching by
                        // Id or by Serial means every row with the same serial gets the same
                        // values.
                        cmd = string.Format(System.Globalization.CultureInfo.InvariantCulture, "UPDATE tblMatMovesSerial SET SaleVal={0}, Expense ={1} WHERE Id={2} OR Serial='{3}'",
                                                 SaleVal, Expense, Id, SqlText(Serial));
                        clsDbase.SaveAnyDataTable(cmd);

                        cmd = string.Format(System.Globalization.CultureInfo.InvariantCulture, "UPDATE tblMatSerial SET SaleVal={0}, Expense ={1} WHERE Serial='{2}'",
                                                 SaleVal, Expense, SqlText(Serial));
                        clsDbase.SaveAnyDataTable(cmd);

                        // SqlText doubles each single quote, so a serial A'1 becomes A''1 and
                        // stays inside the quoted literal.
                        cmd = "SELECT Vid, SerialJSON FROM tblMatMoves WHERE IType=20 AND (SerialRow ='" + SqlText(Serial) + "' OR Note ='" + SqlText(Serial) + "')";

                        dt = clsDbase.GetAnyDataTable(cmd);

                        // Only the first returned row is rewritten; if several moves match, later
                        // rows keep their old JSON. The inner Count check always holds once this
                        // one has.
                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            if (dt.Rows.Count >= 1)
                            {
                                VID = clsDbase.ToInt32(dt.Rows[0]["Vid"]);
                                JsonText = clsDbase.ToString(dt.Rows[0]["SerialJSON"]);
                            }

                            // Empty text and the exact text [] are skipped. Any other text must
                            // parse as a JSON array of clsMatSerial, or the exception ends the
                            // whole save in the outer catch.
                            if (JsonText != "" && JsonText != "[]")
                            {
                                List<clsMatSerial> SerialList = new List<clsMatSerial>();
                                // With IgnoreNullValues false, null properties are written out as
                                // null rather than dropped when the list is serialized again.
                                var options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                SerialList = JsonSerializer.Deserialize<List<clsMatSerial>>(JsonText, options);

                                if (SerialList != null)
                                {
                                    // The one-entry and many-entry branches give the same result:
                                    // every entry gets the new SaleVal and Expense, and the list
                                    // is written back to the row found by Vid. Example: two
                                    // entries with SaleVal 12.5 and Expense 8 both end with 12.5
                                    // and 8. A list with zero entries writes nothing.
                                    if (SerialList.Count == 1)
                                    {
                                        SerialList[0].SaleVal = SaleVal;
                                        SerialList[0].Expense = Expense;

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialList, options);
                                        // The JSON also goes through SqlText, because its text
                                        // sits inside a single-quoted literal.
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                  SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                    if (SerialList.Count > 1)
                                    {
                                        List<clsMatSerial> SerialListNew = new List<clsMatSerial>();

                                        foreach (var item in SerialList)
                                        {
                                            item.SaleVal = SaleVal;
                                            item.Expense = Expense;
                                            SerialListNew.Add(item);
                                        }

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialListNew, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                 SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                }
                            }
                        }

                        // The table is cleared before dt is replaced by the result of the next
                        // query.
                        if (dt != null)
                        {
                            dt.Clear();
                        }

                        // Same steps for IType 21. VID and JsonText are overwritten whenever a row
                        // is found, and the JSON step is skipped when none is found, so values
                        // from the IType 20 pass are never written to another row.
                        cmd = "SELECT Vid, SerialJSON FROM tblMatMoves WHERE IType=21 AND (SerialRow ='" + SqlText(Serial) + "' OR Note ='" + SqlText(Serial) + "')";

                        dt = clsDbase.GetAnyDataTable(cmd);

                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            if (dt.Rows.Count >= 1)
                            {
                                VID = clsDbase.ToInt32(dt.Rows[0]["Vid"]);
                                JsonText = clsDbase.ToString(dt.Rows[0]["SerialJSON"]);
                            }

                            if (JsonText != "" && JsonText != "[]")
                            {
                                List<clsMatSerial> SerialList1 = new List<clsMatSerial>();
                                var options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                SerialList1 = JsonSerializer.Deserialize<List<clsMatSerial>>(JsonText, options);

                                if (SerialList1 != null)
                                {
                                    if (SerialList1.Count == 1)
                                    {
                                        SerialList1[0].SaleVal = SaleVal;
                                        SerialList1[0].Expense = Expense;

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialList1, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                  SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                    if (SerialList1.Count > 1)
                                    {
                                        List<clsMatSerial> SerialListNew = new List<clsMatSerial>();

                                        foreach (var item in SerialList1)
                                        {
                                            item.SaleVal = SaleVal;
                                            item.Expense = Expense;
                                            SerialListNew.Add(item);
                                        }

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialListNew, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                 SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                }
                            }
                        }

                        if (dt != null)
                        {
                            dt.Clear();
                        }

                        // Same steps for IType 42.
                        cmd = "SELECT Vid, SerialJSON FROM tblMatMoves WHERE IType=42 AND (SerialRow ='" + SqlText(Serial) + "' OR Note ='" + SqlText(Serial) + "')";

                        dt = clsDbase.GetAnyDataTable(cmd);

                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            if (dt.Rows.Count >= 1)
                            {
                                VID = clsDbase.ToInt32(dt.Rows[0]["Vid"]);
                                JsonText = clsDbase.ToString(dt.Rows[0]["SerialJSON"]);
                            }

                            if (JsonText != "" && JsonText != "[]")
                            {
                                List<clsMatSerial> SerialList3 = new List<clsMatSerial>();
                                var options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                SerialList3 = JsonSerializer.Deserialize<List<clsMatSerial>>(JsonText, options);

                                if (SerialList3 != null)
                                {
                                    if (SerialList3.Count == 1)
                                    {
                                        SerialList3[0].SaleVal = SaleVal;
                                        SerialList3[0].Expense = Expense;

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialList3, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                  SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                    if (SerialList3.Count > 1)
                                    {
                                        List<clsMatSerial> SerialListNew = new List<clsMatSerial>();

                                        foreach (var item in SerialList3)
                                        {
                                            item.SaleVal = SaleVal;
                                            item.Expense = Expense;
                                            SerialListNew.Add(item);
                                        }

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialListNew, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                 SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                }
                            }
                        }

                        if (dt != null)
                        {
                            dt.Clear();
                        }

                        // Same steps for IType 22.
                        cmd = "SELECT Vid, SerialJSON FROM tblMatMoves WHERE IType=22 AND (SerialRow ='" + SqlText(Serial) + "' OR Note ='" + SqlText(Serial) + "')";

                        dt = clsDbase.GetAnyDataTable(cmd);

                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            if (dt.Rows.Count >= 1)
                            {
                                VID = clsDbase.ToInt32(dt.Rows[0]["Vid"]);
                                JsonText = clsDbase.ToString(dt.Rows[0]["SerialJSON"]);
                            }

                            if (JsonText != "" && JsonText != "[]")
                            {
                                List<clsMatSerial> SerialList2 = new List<clsMatSerial>();
                                var options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                SerialList2 = JsonSerializer.Deserialize<List<clsMatSerial>>(JsonText, options);

                                if (SerialList2 != null)
                                {
                                    if (SerialList2.Count == 1)
                                    {
                                        SerialList2[0].SaleVal = SaleVal;
                                        SerialList2[0].Expense = Expense;

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialList2, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                  SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                    if (SerialList2.Count > 1)
                                    {
                                        List<clsMatSerial> SerialListNew = new List<clsMatSerial>();

                                        foreach (var item in SerialList2)
                                        {
                                            item.SaleVal = SaleVal;
                                            item.Expense = Expense;
                                            SerialListNew.Add(item);
                                        }

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialListNew, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                 SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                }
                            }
                        }

                        if (dt != null)
                        {
                            dt.Clear();
                        }

                        // Same steps for IType 23.
                        cmd = "SELECT Vid, SerialJSON FROM tblMatMoves WHERE IType=23 AND (SerialRow ='" + SqlText(Serial) + "' OR Note ='" + SqlText(Serial) + "')";

                        dt = clsDbase.GetAnyDataTable(cmd);

                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            if (dt.Rows.Count >= 1)
                            {
                                VID = clsDbase.ToInt32(dt.Rows[0]["Vid"]);
                                JsonText = clsDbase.ToString(dt.Rows[0]["SerialJSON"]);
                            }

                            if (JsonText != "" && JsonText != "[]")
                            {
                                List<clsMatSerial> SerialList23 = new List<clsMatSerial>();
                                var options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                SerialList23 = JsonSerializer.Deserialize<List<clsMatSerial>>(JsonText, options);

                                if (SerialList23 != null)
                                {
                                    if (SerialList23.Count == 1)
                                    {
                                        SerialList23[0].SaleVal = SaleVal;
                                        SerialList23[0].Expense = Expense;

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialList23, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                  SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                    if (SerialList23.Count > 1)
                                    {
                                        List<clsMatSerial> SerialListNew = new List<clsMatSerial>();

                                        foreach (var item in SerialList23)
                                        {
                                            item.SaleVal = SaleVal;
                                            item.Expense = Expense;
                                            SerialListNew.Add(item);
                                        }

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialListNew, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                 SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                }
                            }
                        }

                        if (dt != null)
                        {
                            dt.Clear();
                        }

                        // Same steps for IType 43.
                        cmd = "SELECT Vid, SerialJSON FROM tblMatMoves WHERE IType=43 AND (SerialRow ='" + SqlText(Serial) + "' OR Note ='" + SqlText(Serial) + "')";

                        dt = clsDbase.GetAnyDataTable(cmd);

                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            if (dt.Rows.Count >= 1)
                            {
                                VID = clsDbase.ToInt32(dt.Rows[0]["Vid"]);
                                JsonText = clsDbase.ToString(dt.Rows[0]["SerialJSON"]);
                            }

                            if (JsonText != "" && JsonText != "[]")
                            {
                                List<clsMatSerial> SerialList43 = new List<clsMatSerial>();
                                var options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                SerialList43 = JsonSerializer.Deserialize<List<clsMatSerial>>(JsonText, options);

                                if (SerialList43 != null)
                                {
                                    if (SerialList43.Count == 1)
                                    {
                                        SerialList43[0].SaleVal = SaleVal;
                                        SerialList43[0].Expense = Expense;

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialList43, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                  SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                    if (SerialList43.Count > 1)
                                    {
                                        List<clsMatSerial> SerialListNew = new List<clsMatSerial>();

                                        foreach (var item in SerialList43)
                                        {
                                            item.SaleVal = SaleVal;
                                            item.Expense = Expense;
                                            SerialListNew.Add(item);
                                        }

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialListNew, options);
                                        cmd = string.Format("UPDATE tblMatMoves SET SerialJSON='{0}' WHERE Vid={1}",
                                                                 SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                }
                            }
                        }

                        if (dt != null)
                        {
                            dt.Clear();
                        }

                        // Order lines in tblOrderTaf are handled the same way but keyed by OTID,
                        // which is held in VID for the update below.
                        cmd = "SELECT OTID, SerialJSON FROM tblOrderTaf WHERE (SerialRow ='" + SqlText(Serial) + "' OR Note ='" + SqlText(Serial) + "')";

                        dt = clsDbase.GetAnyDataTable(cmd);

                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            if (dt.Rows.Count >= 1)
                            {
                                VID = clsDbase.ToInt32(dt.Rows[0]["OTID"]);
                                JsonText = clsDbase.ToString(dt.Rows[0]["SerialJSON"]);
                            }

                            if (JsonText != "" && JsonText != "[]")
                            {
                                List<clsMatSerial> SerialListOrd = new List<clsMatSerial>();
                                var options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                SerialListOrd = JsonSerializer.Deserialize<List<clsMatSerial>>(JsonText, options);

                                if (SerialListOrd != null)
                                {
                                    if (SerialListOrd.Count == 1)
                                    {
                                        SerialListOrd[0].SaleVal = SaleVal;
                                        SerialListOrd[0].Expense = Expense;

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialListOrd, options);
                                        cmd = string.Format("UPDATE tblOrderTaf SET SerialJSON='{0}' WHERE OTID={1}",
                                                                  SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                    if (SerialListOrd.Count > 1)
                                    {
                                        List<clsMatSerial> SerialListNew = new List<clsMatSerial>();

                                        foreach (var item in SerialListOrd)
                                        {
                                            item.SaleVal = SaleVal;
                                            item.Expense = Expense;
                                            SerialListNew.Add(item);
                                        }

                                        options = new JsonSerializerOptions() { IgnoreNullValues = false };

                                        JsonText = JsonSerializer.Serialize(SerialListNew, options);
                                        cmd = string.Format("UPDATE tblOrderTaf SET SerialJSON='{0}' WHERE OTID={1}",
                                                                 SqlText(JsonText), VID);
                                        clsDbase.SaveAnyDataTable(cmd);
                                    }

                                }
                            }
                        }

                        if (dt != null)
                        {
                            dt.Clear();
                        }
                    }


                }

                // Reached only after every selected group has run without an exception, so a
                // failed save keeps its flags for a retry.
                ChangeBlocked = false;
                ChangePrz = false;
                ChangeStoped = false;


                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                // Closes the page only on success; the catch below leaves it open.
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                // Any failure, including a JSON parse error or a failed statement, is shown only
                // as its message.
                await DisplayAlert("Info", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Marks the blocked group for the next save. It does not change MyIsBlocked, so
        /// OnOrderClicked still uses the opening value.
        /// </summary>
        private void OnReservedCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            ChangeBlocked = true;
        }

        /// <summary>
        /// Marks the price group. OnSaveClicked then writes cost and price together from the bound
        /// item.
        /// </summary>
        private void OnCostTextChanged(object sender, TextChangedEventArgs e)
        {
            ChangePrz = true;
        }

        /// <summary>
        /// Same flag as the cost handler, so either edit rewrites both values.
        /// </summary>
        private void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            ChangePrz = true;
        }

        /// <summary>
        /// Needs bit 23 of Opt5, a selected item and MyIsBlocked equal to 0. A value of 1 returns
        /// early, and any other value reaches the end without opening the form.
        /// </summary>
        private void OnOrderClicked(object sender, EventArgs e)
        {

            try
            {
                bool ks = Convert.ToBoolean(clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 23)));
                if (!ks)
                {
                    return;
                }


                if (_selectedItem == null)
                    return;

                if (MyIsBlocked == 1)
                    return;

                int Id = _selectedItem.Id;
                double Expense = _selectedItem.Cost;
                double SaleVal = clsDbase.ToDouble(_selectedItem.Price);

                string Serial = _selectedItem.Serial;
                int Oid = _selectedItem.Oid;

                if (MyIsBlocked == 0)
                {
                    // Not awaited. OpenOrderForm runs on after its first await, and this handler's
                    // catch does not see its exceptions.
                    OpenOrderForm();
                }


            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Marks the hidden group; OnSaveClicked then writes the item's IsHide value for a positive
        /// Id.
        /// </summary>
        private void OnStopCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            ChangeStoped = true;
        }

        /// <summary>
        /// Returns "" for null and otherwise doubles every single quote, so A'B becomes A''B. The
        /// result can then sit between the single quotes of the SQL strings built above.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
