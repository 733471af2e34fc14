/*
 * Drives the item, unit, customer-search and receipt-printing parts of a sale page. Picking an
 * item in lstItemsPOS loads its units, applies a price specific to the current customer from
 * clsCommon.AccItemPricesList when one exists, and sets up the price and discount sliders within
 * the item's bounds. The update button then writes quantity, price and discount into the view
 * model's selected row and returns to the invoice grid. Customer prices are written onto the
 * shared item objects, and a restore closure kept in itemBasePrices puts the base values back when
 * the item is picked again or the page disappears. InvoiceToPrint_En sends a header, the view
 * model's item text, a footer and a QR code to the chosen printer one line at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;
using lanreTor.Services;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class SaleTabsForm : ContentPage
    {
        #region Item Section
        // Base price values of items that currently hold a customer-specific price.
        private readonly Dictionary<VisMobileItem, Action> itemBasePrices = new Dictionary<VisMobileItem, Action>();

        /// <summary>
        /// Every restore closure runs before the map is cleared, and base.OnDisappearing is called
        /// only after all items are back on their base values.
        /// </summary>
        protected override void OnDisappearing()
        {
            // The shared items get their base prices back when the page goes away.
            foreach (var restoreBase in itemBasePrices.Values)
                restoreBase();
            // Clearing after the loop means a later disappearance cannot run the same closure a
            // second time.
            itemBasePrices.Clear();
            base.OnDisappearing();
        }




        #endregion

        #region Item Units
        /// <summary>
        /// Cleans up the edit fields, then pushes the values into the view model's selected row. An
        /// empty or non-positive quantity becomes 1 and an empty or non-positive price becomes 0.
        /// Text that is not a number makes Convert.ToDecimal throw, and the catch shows that
        /// message in an alert.
        /// </summary>
        private void btnUpdateItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (lstItemsPOS.SelectedIndex == -1)
                {
                    DisplayAlert("Error", "Please select the item.", "Ok");
                    return;
                }

                if (string.IsNullOrEmpty(ItemQty.Text))
                {
                    ItemQty.Text = "1";
                }
                if (Convert.ToDecimal(ItemQty.Text) <= 0)
                {
                    ItemQty.Text = "1";
                }

                if (string.IsNullOrEmpty(ItemPrice.Text))
                {
                    ItemPrice.Text = "0";
                }
                if (Convert.ToDecimal(ItemPrice.Text) <= 0)
                {
                    ItemPrice.Text = "0";
                }

                // A discount of zero or less resets both the text field and the discount slider,
                // so the two stay in step.
                if (clsDbase.ToDouble(ItemRowDis.Text) <= 0)
                {
                    ItemRowDis.Text = "0";
                    DisSlider.Value = 0;
                }
                var qtyVal = clsCommon.ToDouble(ItemQty.Text);
                var prcVal = clsCommon.ToDouble(ItemPrice.Text);
                // The slider's label value replaces the typed price only when the slider is above
                // 0 and the label is positive and at most three times the typed price. Example:
                // typed 10 and label 25 gives 25, but label 35 keeps 10.
                if (PrzSlider.Value > 0)
                {
                    if (clsDbase.ToDouble(labelPrzVal.Text) <= (prcVal * 3))
                    {
                        if (clsDbase.ToDouble(labelPrzVal.Text) > 0)
                        {
                            prcVal = clsDbase.ToDouble(labelPrzVal.Text);
                        }
                    }
                }

                // The discount is taken from labelDisVal, which the discount slider drives, and
                // not from the ItemRowDis text field.
                var dscVal = clsCommon.ToDouble(labelDisVal.Text);
                var nteVal = MyNote.Text;


                // VisItemsP2 is always set to the opposite of VisItemsP1, so after an update the
                // second panel flag is true and the first is false.
                _viewModel.UpdateItemListRow(_viewModel.MyItemSelected, qtyVal, prcVal, dscVal);
                _viewModel.VisItemsP1 = false;
                _viewModel.VisItemsP2 = !_viewModel.VisItemsP1;
                ShowInvoicePart(1);
                _viewModel.SetSummaryInvoice();


                // ShowInvoicePart(1) is called again after the context is reassigned, so the
                // invoice grid is still the visible panel once the bindings refresh.
                BindingContext = _viewModel;
                ShowInvoicePart(1);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Only one panel is visible at a time. Any part of 1 or less, including 0 and negatives,
        /// shows only InvoiceGrid. The values 2 to 8 each show exactly one other panel, and any
        /// value above 8 hides them all.
        /// </summary>
        private void ShowInvoicePart(int part)
        {
            InvoiceGrid.IsVisible = ((part > 1) ? false : true);
            InvoiceRowData.IsVisible = ((part == 2) ? true : false);
            InvoiceRowPayment.IsVisible = ((part == 3) ? true : false);
            MyPrintArea.IsVisible = ((part == 4) ? true : false);
            ShowItemListView.IsVisible = ((part == 5) ? true : false);
            InvoiceSerial.IsVisible = ((part == 6) ? true : false);

            InvoiceXCenter.IsVisible = ((part == 7) ? true : false);
            InvoiceSerialXCenter.IsVisible = ((part == 8) ? true : false);
        }

        /// <summary>
        /// Resets the sliders, restores and then re-applies any customer price, and sets the price
        /// and discount ranges for the selected item. hasPrice becomes 1 once a customer price is
        /// applied, and that skips the slider-range setup further down. passedTryMaxOrMin becomes 1
        /// in the zero-discount branch, and after that any exception is swallowed without an alert.
        /// </summary>
        private void OnItemListSelectedCommand(object sender, EventArgs e)
        {
            int passedTryMaxOrMin = 0;
            int hasPrice = 0;
            try
            {
                try
                {

                    _viewModel.PrzScoreMin = 0;
                    _viewModel.PrzScore = 0;
                    _viewModel.PrzScoreMax = 0;

                }
                catch (Exception ex)
                {
                }

                // Each reset sits in its own empty catch, so a failing assignment cannot stop the
                // rest of the selection handling.
                try
                {
                    _viewModel.PrzScoreMin = 0;
                    _viewModel.PrzScore = 0;
                    _viewModel.PrzScoreMin = 0;
                    _viewModel.PrzScoreMax = 0;
                    labelPrzVal.Text = "0";
                    labelDisVal.Text = "0";
                    PrzSlider.Minimum = 0;
                    DisSlider.Minimum = 0;
                    PrzSlider.Maximum = 0;
                }
                catch (Exception ex)
                {
                }
                // With no selection the method stops here, leaving the sliders and labels cleared.
                if (lstItemsPOS.SelectedIndex == -1)
                {
                    return;
                }
                var _item = (VisMobileItem)lstItemsPOS.SelectedItem;
                // Base values are restored before the lookup below. Without this, the new closure
                // would capture the previous customer's price as if it were the base.
                if (itemBasePrices.TryGetValue(_item, out var restoreBase))
                {
                    restoreBase();
                    itemBasePrices.Remove(_item);
                }
                // LoadItemUnits is async void and is not awaited, so the unit list may still be
                // filling while this method carries on.
                LoadItemUnits(_item.Id);
                if (clsCommon.AccItemPricesList.Count > 0)
                {
                    // The match requires both the item's Id and the current customer's Id. If
                    // several price rows match, the first one wins.
                    clsItemPriceList myItemPrice = clsCommon.AccItemPricesList.Where(i => (i.Mid == _item.Id) && (i.Aid == clsCommon.CurrentCustomerInfo.Id)).FirstOrDefault();
                    if (myItemPrice != null)
                    {
                        // The five base values are captured before they are overwritten. The
                        // indexer assignment replaces any earlier entry for the same item.
                        var basePrice = _item.Price;
                        var basePrice4 = _item.Price4;
                        var baseDis = _item.GetSaleDis;
                        var baseDn = _item.PriceDn;
                        var baseUp = _item.PriceUp;
                        itemBasePrices[_item] = () =>
                        {
                            _item.Price = basePrice;
                            _item.Price4 = basePrice4;
                            _item.GetSaleDis = baseDis;
                            _item.PriceDn = baseDn;
                            _item.PriceUp = baseUp;
                        };
                        _item.Price = myItemPrice.Price;
                        _item.Price4 = myItemPrice.Price;
                        _item.GetSaleDis = myItemPrice.Discount;
                        _item.PriceDn = myItemPrice.PriceDn;
                        _item.PriceUp = myItemPrice.PriceUp;

                        hasPrice = 1;
                    }
                }

                // Price4 mirrors Price from here on, whether or not a customer price was applied.
                // A lower bound above the price is pulled down to it: Price 8 with PriceDn 10
                // gives PriceDn 8.
                _item.Price4 = _item.Price;
                if (_item.PriceDn > _item.Price)
                {
                    _item.PriceDn = _item.Price;
                }

                ItemPrice.Text = _item.Price.ToString();

                labelPrzVal.Text = _item.Price.ToString();

                try
                {
                    if ((_item.Price == _item.PriceUp) && (_item.Price == _item.PriceDn))
                    {
                        _viewModel.PrzScoreMax = _item.PriceUp;
                        _viewModel.PrzScore = _item.Price;
                        _viewModel.PrzScoreMin = _item.PriceDn;
                    }

                }
                catch (Exception)
                {
                }

                // The view model score always starts at the price. Each bound is copied only when
                // it is positive, and when both bounds are zero both become the price. Example:
                // Price 10, PriceUp 12, PriceDn 0 gives max 12, score 10 and min left at its reset
                // value of 0.
                _viewModel.PrzScore = _item.Price;

                try
                {
                    if (_item.PriceUp > 0)
                    {
                        _viewModel.PrzScoreMax = _item.PriceUp;
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    if (_item.PriceDn > 0)
                    {
                        _viewModel.PrzScoreMin = _item.PriceDn;
                    }

                }
                catch (Exception)
                {
                }

                try
                {
                    if ((_item.PriceUp == 0) && (_item.PriceDn == 0))
                    {
                        _viewModel.PrzScoreMax = _item.Price;
                        _viewModel.PrzScoreMin = _item.Price;

                    }
                }
                catch (Exception ex)
                {

                }

                // Widens the slider range when the current value falls outside it, so the value
                // and the range agree before the item's own bounds are applied.
                try
                {
                    if (PrzSlider.Maximum < PrzSlider.Value)
                    {
                        PrzSlider.Maximum = _item.PriceUp;
                    }
                    if (PrzSlider.Minimum > PrzSlider.Value)
                    {
                        PrzSlider.Minimum = PrzSlider.Value;
                    }

                }
                catch (Exception)
                {
                }

                try
                {
                    if (PrzSlider.Value < PrzSlider.Minimum)
                    {
                        PrzSlider.Maximum = _item.PriceUp;
                        PrzSlider.Value = _item.Price;
                        PrzSlider.Minimum = _item.PriceDn;

                    }
                }
                catch (Exception)
                {
                }

                // A positive upper bound becomes the slider maximum.
                try
                {
                    if (_item.PriceUp > 0)
                    {
                        _viewModel.PrzScoreMax = _item.PriceUp;
                        PrzSlider.Maximum = _item.PriceUp;

                        _viewModel.PrzScoreMax = _item.PriceUp;
                    }

                }
                catch (Exception)
                {
                }

                // The value is raised to PriceDn before Minimum is set, so it is already inside
                // the range when the new lower bound is applied.
                try
                {
                    if (_item.PriceDn > 0)
                    {
                        _viewModel.PrzScoreMin = _item.PriceDn;
                        if (_item.PriceDn > PrzSlider.Value)
                        {
                            PrzSlider.Value = _item.PriceDn;
                        }
                        PrzSlider.Minimum = _item.PriceDn;
                        _viewModel.PrzScoreMin = _item.PriceDn;

                    }

                }
                catch (Exception)
                {
                }

                ItemTax.Text = _item.Tax.ToString();
                // When the item's EditPriceOutputTransaction flag is set, the price field is
                // disabled and the price can only change through the slider or the unit price.
                ItemPrice.IsEnabled = !_item.EditPriceOutputTransaction;
                DisSlider.Minimum = 0;
                DisSlider.IsEnabled = true;
                // A zero item discount locks the discount slider at 0. passedTryMaxOrMin is set
                // before the resets, so an exception from here on produces no alert.
                if (_item.GetSaleDis == 0)
                {
                    try
                    {
                        DisSlider.IsEnabled = false;
                        passedTryMaxOrMin = 1;
                        ItemRowDis.Text = "0";
                        DisSlider.Value = 0;
                        DisSlider.Maximum = 0;

                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    DisSlider.IsEnabled = true;
                    // The value is set before and after Maximum because Xamarin.Forms clamps Value
                    // into the current range. Example: a discount of 5 gives a slider from 0 to 5
                    // that starts at 5, so the user can only lower it.
                    DisSlider.Value = (_item.GetSaleDis);
                    DisSlider.Maximum = (_item.GetSaleDis);
                    ItemRowDis.Text = _item.GetSaleDis.ToString();
                    DisSlider.Value = _item.GetSaleDis;
                }


                PrzSlider.IsEnabled = true;
                // Both bounds at zero means the price is fixed, so the slider is disabled at
                // Price4 and the label shows it with two decimals.
                if ((_item.PriceDn == 0) && (_item.PriceUp == 0))
                {
                    try
                    {
                        PrzSlider.IsEnabled = false;
                        PrzSlider.Value = _item.Price4;
                        labelPrzVal.Text = _item.Price4.ToString("n2");

                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Only items without a customer price get their range rebuilt here. An upper
                    // bound that is zero or not above the lower bound falls back to the price.
                    // Example: Price 10, PriceUp 0, PriceDn 5 gives a slider from 5 to 10 that
                    // starts at 10.
                    if (hasPrice == 0)
                    {
                        try
                        {
                            if ((_item.PriceUp <= 0) || (_item.PriceUp <= _item.PriceDn))
                            {
                                _item.PriceUp = _item.Price4;
                            }

                            PrzSlider.Maximum = _item.PriceUp;
                            _viewModel.PrzScoreMax = _item.PriceUp;

                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // A negative lower bound is raised to 0 before it becomes the slider
                            // minimum.
                            if (_item.PriceDn < 0)
                            {
                                _item.PriceDn = 0;
                            }
                            PrzSlider.Minimum = _item.PriceDn;
                            _viewModel.PrzScoreMin = _item.PriceDn;

                        }
                        catch (Exception)
                        {
                        }

                        // The value is assigned again after the range is set, so it is not left
                        // clamped by an earlier, narrower range.
                        PrzSlider.Value = _item.Price4;
                        PrzSlider.IsEnabled = true;
                        PrzSlider.Value = _item.Price4;
                        _viewModel.PrzScore = _item.Price4;
                        PrzSlider.Value = _item.Price4;
                        labelPrzVal.Text = _item.Price4.ToString("n2");
                    }
                }

                // The slider is also disabled when the price equals both bounds, leaving no room
                // to move, or when a positive price has no bounds at all.
                try
                {
                    if ((_item.Price == _item.PriceUp) && (_item.Price == _item.PriceDn))
                    {
                        PrzSlider.IsEnabled = false;
                    }

                }
                catch (Exception)
                {
                }

                try
                {
                    if ((_item.Price > 0) && (_item.PriceUp == 0) && (_item.PriceDn == 0))
                    {
                        PrzSlider.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    // If these checks throw, the price slider is left disabled.
                    PrzSlider.IsEnabled = false;
                }

                try
                {
                    // Uses the first image row whose Mid matches the item. A jpeg or png data-URI
                    // prefix is stripped so that only the base64 text is stored on the item and
                    // the view model. With no match, both are set to an empty string.
                    string itmImage = "";
                    if (clsCommon.ItemImagesList?.Count > 0)
                    {
                        itmImage = clsCommon.ItemImagesList.Where(i => i.Mid == _item.Id).Select(i => i.Image).FirstOrDefault();
                    }
                    if (!string.IsNullOrEmpty(itmImage))
                    {
                        if (itmImage.StartsWith("data:image/jpeg;base64,"))
                        {
                            itmImage = itmImage.Replace("data:image/jpeg;base64,", "");
                        }
                        if (itmImage.StartsWith("data:image/png;base64,"))
                        {
                            itmImage = itmImage.Replace("data:image/png;base64,", "");
                        }
                        _item.Image = itmImage;
                        _viewModel.InvImage = itmImage;
                    }
                    else
                    {
                        _item.Image = "";
                        _viewModel.InvImage = "";
                    }
                }
                catch (Exception ex)
                {
                }
                // The plus and minus controls and the value labels follow the final enabled state
                // of their sliders.
                labelPrzValAdd.IsEnabled = PrzSlider.IsEnabled;
                labelPrzVal.IsEnabled = PrzSlider.IsEnabled;
                labelPrzValDel.IsEnabled = PrzSlider.IsEnabled;


                labelDisValAdd.IsEnabled = DisSlider.IsEnabled;
                labelDisVal.IsEnabled = DisSlider.IsEnabled;
                labelDisValDel.IsEnabled = DisSlider.IsEnabled;
            }
            catch (Exception ex)
            {
                // The alert is suppressed once the zero-discount branch has run.
                if (passedTryMaxOrMin == 0)
                {
                    DisplayAlert("Error", ex.Message, "Ok");

                }

            }
        }

        /// <summary>
        /// Needs both an item and a unit selected. A positive unit price fills the price field; a
        /// zero or negative one falls back to the item's price. The unit's conversion factor, unit
        /// id and name are copied into the view model.
        /// </summary>
        private void OnUnitItemListSelectedCommand(object sender, EventArgs e)
        {
            try
            {


                if (lstItemsPOS.SelectedIndex == -1)
                {
                    return;
                }
                var _item = (VisMobileItem)lstItemsPOS.SelectedItem;

                if (lstItemsUnits.SelectedIndex == -1)
                {
                    return;
                }
                var _itemUnit = (VisMatUnits)lstItemsUnits.SelectedItem;
                if (_itemUnit.Prz > 0)
                {
                    ItemPrice.Text = _itemUnit.Prz.ToString();
                }
                else
                {
                    ItemPrice.Text = _item.Price.ToString();
                }
                ItemConversion.Text = _itemUnit.Cu.ToString();
                _viewModel.ConversionData = _itemUnit.Cu;
                _viewModel.UnitIdData = _itemUnit.Uid;
                _viewModel.ItemUnitData = _itemUnit.uANa;

            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");

            }
        }

        /// <summary>
        /// The full unit list is fetched from the service only while the shared cache is empty.
        /// After that, each call filters the cache by item Mid and sorts it by Ord. The first unit
        /// becomes the default unit data. If an item has no units, the view model keeps the
        /// previous unit values. Errors are swallowed without an alert.
        /// </summary>
        private async void LoadItemUnits(int Mid)
        {
            try
            {
                if (clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await clsCommon.appService.LoadItemUnitsList();
                }
                clsCommon.ItemUnitsTempList = clsCommon.ItemUnitsList.Where(u => u.Mid == Mid).OrderBy(x => x.Ord).ToList();
                lstItemsUnits.ItemsSource = clsCommon.ItemUnitsTempList;

                if (clsCommon.ItemUnitsTempList.Count > 0)
                {
                    _viewModel.lstItemUnitsPOSData = clsCommon.ItemUnitsTempList[0];
                    _viewModel.ConversionData = clsCommon.ItemUnitsTempList[0].Cu;
                    _viewModel.UnitIdData = clsCommon.ItemUnitsTempList[0].Uid;
                    _viewModel.ItemUnitData = clsCommon.ItemUnitsTempList[0].uANa;
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        #region Item List
        /// <summary>
        /// Empty text shows the full item list again. Text of two characters or fewer leaves the
        /// list unchanged. Matching is case-insensitive on either name, or an exact match on the
        /// item code, and the first matching row is selected.
        /// </summary>
        private void OnBarcodePressedCommand(object sender, EventArgs e)
        {
            var filtered = new List<VisMobileItem>();
            try
            {
                if (string.IsNullOrEmpty(ItemCode.Text))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }

                if (clsCommon.ItemList.Count == 0)
                {
                    return;
                }

                // The length check runs on the untrimmed text, so " ab " passes with length 4 and
                // then searches for "ab".
                if (ItemCode.Text.Length <= 2)
                {
                    return;
                }
                // Text made only of spaces trims to empty, and the else branch below then restores
                // the full list.
                var itmSearch = ItemCode.Text.Trim().ToLower();

                if (!string.IsNullOrEmpty(itmSearch))
                {
                    filtered = clsCommon.ItemList.Where(x => x.NameOther.ToLower().Contains(itmSearch) || x.NameEnglish.ToLower().Contains(itmSearch) || itmSearch == x.ItemCode?.ToLower()).ToList();
                    lstItemsPOS.ItemsSource = filtered;

                    for (var i = 0; i < filtered.Count; i++)
                    {
                        var nameEnglish = filtered[i].NameEnglish.ToLower();
                        // An empty NameOther falls back to the English name for this check, so the
                        // selected index is the first row that matches on either name or on the
                        // code.
                        var nameOther = string.IsNullOrEmpty(filtered[i].NameOther) ? nameEnglish : filtered[i].NameOther.ToLower();
                        if ((itmSearch == filtered[i].ItemCode?.ToLower()) || (nameEnglish.Contains(itmSearch)) || (nameOther.Contains(itmSearch)))
                        {
                            lstItemsPOS.SelectedIndex = i;
                            break;
                        }

                    }
                }
                else
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                }
            }

            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");

            }
        }

        /// <summary>
        /// Unlike the barcode handler, this search has no minimum length and uses the raw text as
        /// typed. Contains here is case-sensitive. Exceptions are swallowed, leaving the previous
        /// list in place.
        /// </summary>
        private void OnCommandSearchItems(object sender, EventArgs e)
        {
            try
            {
                var txtStr = ItemCode.Text;

                if (string.IsNullOrEmpty(txtStr))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                }
                else
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList.Where(x => (x.NameEnglish.Contains(txtStr) || x.NameOther.Contains(txtStr) || x.ItemCode.Contains(txtStr))).ToList();
                }
            }
            catch (Exception)
            {

            }

        }
        #endregion

        #region Customer Section
        /// <summary>
        /// Follows the item barcode handler, with the same three-character minimum and trimmed,
        /// lower-cased matching. Customers are matched on their two names only, not on a code, and
        /// the first matching customer is selected.
        /// </summary>
        private void OnBarcodePressedCommand2(object sender, EventArgs e)
        {
            var filtered = new List<VisMobileCustomer>();
            try
            {
                if (string.IsNullOrEmpty(CustomerCode.Text))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }


                if (CustomerCode.Text.Length <= 2)
                {
                    return;
                }
                var itmSearch = CustomerCode.Text.Trim().ToLower();

                if (!string.IsNullOrEmpty(itmSearch))
                {
                    filtered = clsCommon.CustomerList.Where(x => x.NameOther.ToLower().Contains(itmSearch) || x.NameEnglish.ToLower().Contains(itmSearch)).ToList();
                    MyCustomerList.ItemsSource = filtered;

                    for (var i = 0; i < filtered.Count; i++)
                    {
                        var nameOther = filtered[i].NameOther.ToLower();
                        // An empty English name falls back to the other name for the selection
                        // check.
                        var nameEnglish = string.IsNullOrEmpty(filtered[i].NameEnglish) ? nameOther : filtered[i].NameEnglish.ToLower();

                        if ((nameOther.Contains(itmSearch)) || (nameEnglish.Contains(itmSearch)))
                        {
                            MyCustomerList.SelectedIndex = i;
                            break;
                        }

                    }
                }
                else
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                }
            }

            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");

            }
        }

        /// <summary>
        /// Case-insensitive search across both names and the customer code, with no minimum length.
        /// Errors leave the list unchanged.
        /// </summary>
        private void OnCommandSearchCustomers(object sender, EventArgs e)
        {
            try
            {
                var txtStr = CustomerCode.Text;

                if (string.IsNullOrEmpty(txtStr))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                }
                else
                {
                    var _variable = txtStr.ToLower();
                    MyCustomerList.ItemsSource = clsCommon.CustomerList.Where(x => x.NameEnglish.ToLower().Contains(_variable) || x.NameOther.ToLower().Contains(_variable) || x.Code.ToLower().Contains(_variable)).ToList();
                }
            }
            catch (Exception)
            {

            }

        }
        #endregion

        #region printing blu
        /// <summary>
        /// Builds the payment-method text, the footer and the item body, resolves the printer, then
        /// sends the lines in Arabic or English layout through _blueToothService. Each call is
        /// awaited, so the lines print in the order shown. A QR code is printed last in both
        /// layouts.
        /// </summary>
        private async void InvoiceToPrint_En(
                       string CompanyName,
           string VATNumber,
           string MyAddress,
           string invNumber,
           string invAmount,
           string invTax,
           string invDiscount,
           string invRowDis, int pCnt
           )
        {
            try
            {
                // Cash is the default. Credit adds the customer's details, each on its own line,
                // and address parts are added only when they have text.
                var hBill = (clsCommon.IsArabic ? "نقدا" : "Cash") + System.Environment.NewLine;
                if (InvOnCash.IsChecked == true)
                {
                    hBill = (clsCommon.IsArabic ? "نقدا" : "Cash") + System.Environment.NewLine;
                }
                else if (InvOnCreate.IsChecked == true)
                {
                    hBill = (clsCommon.IsArabic ? "على الحساب" : "On credit") + System.Environment.NewLine;

                    if (_viewModel.CustomerSelected != null)
                    {
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.NameOther) ? _viewModel.CustomerSelected.NameEnglish + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber) ? _viewModel.CustomerSelected.TaxIdNumber + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.CityName) ? "City: " + _viewModel.CustomerSelected.CityName + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.DistrictName) ? " District: " + _viewModel.CustomerSelected.DistrictName + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.StreetName) ? "Street: " + _viewModel.CustomerSelected.StreetName + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.AddStreetNumber) ? " Add: " + _viewModel.CustomerSelected.AddStreetNumber + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.PostalCode) ? "POBox: " + _viewModel.CustomerSelected.PostalCode + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.BuildingNumber) ? " Build: " + _viewModel.CustomerSelected.BuildingNumber + System.Environment.NewLine : "");



                    }
                }
                else if (InvOnBank.IsChecked == true)
                {
                    hBill = (clsCommon.IsArabic ? "بنك" : "Bank") + System.Environment.NewLine;
                }

                // A failed preference read leaves the user name empty, and the user line is then
                // skipped.
                string usrName = "";
                try
                {
                    usrName = Preferences.Get("visUserName", "");
                }
                catch (Exception)
                {
                }

                // The footer set on the invoice takes priority over the saved footer preference.
                string pfooter = (string.IsNullOrEmpty(invPropFooter) ? Preferences.Get("SLSPageFooterText", "") : invPropFooter);

                var myText = "";


                // Row discounts and the invoice discount are added into one total before the items
                // are formatted. Example: "3" and "2" give 5.
                var _myInvDis = clsDbase.ToDouble(invRowDis) + clsDbase.ToDouble(invDiscount);
                myText = _viewModel.PrintItems(invAmount, invTax, _myInvDis, clsModule.Sty_Ar);

                // Printer choice order: the saved preference, defaulting to "InnerPrinter". If
                // that is empty, the first known device is used. If there is still nothing,
                // "InnerPrinter" is used.
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");

                if (string.IsNullOrEmpty(SelectedDevice) && clsCommon.DeviceList.Count > 0)
                {
                    SelectedDevice = clsCommon.DeviceList[0];
                }
                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }



                if (SelectedDevice == null)
                {
                    await DisplayAlert("Error", "Please select the printer, and try again.", "Ok");

                    return;
                }
                // A custom header replaces the company name, address and VAT lines. With no
                // customer, or a customer with an empty tax id, the simplified invoice title is
                // printed. A tax id longer than 12 characters prints the full tax invoice title. A
                // tax id of 1 to 12 characters prints no title line.
                if (lang == "ar")
                {
                    if (!string.IsNullOrEmpty(invPropHeader))
                    {
                        await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CompanyName)) await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 1);
                        if (!string.IsNullOrEmpty(MyAddress)) await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 1);

                        await _blueToothService.Print(SelectedDevice, "الرقم الضريبي: " + VATNumber, 1, 1, 1);
                    }
                    if (_viewModel.CustomerSelected != null)
                    {
                        if (string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber))
                        {
                            await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية مبسطة", 1, 1, 1);
                        }
                        else
                        {
                            if (_viewModel.CustomerSelected.TaxIdNumber.Length > 12)
                            {
                                await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية", 1, 1, 1);
                            }
                        }
                    }
                    else
                    {
                        await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية مبسطة", 1, 1, 1);
                    }


                    await _blueToothService.Print(SelectedDevice, "الرقم: " + invNumber + " / " + MyToken.Text, 2, 1, 1);

                    // The first eight characters of the picker's TimeSpan keep hours, minutes and
                    // seconds, as in "14:05:09".
                    var Time = MyTime.Time.ToString().Substring(0, 8);

                    var myDate = MyDate.Date.ToShortDateString() + " " + Time;
                    await _blueToothService.Print(SelectedDevice, "التاريخ: " + myDate, 2, 1, 1);
                    if (!string.IsNullOrEmpty(hBill))
                    {
                        await _blueToothService.Print(SelectedDevice, "الطريقة: " + hBill, 1, 1, 1);
                    }

                    if (!string.IsNullOrEmpty(usrName))
                    {
                        await _blueToothService.Print(SelectedDevice, "المستخدم: " + usrName, 1, 1, 1);
                    }
                    if (pCnt > 0)
                    {
                        await _blueToothService.Print(SelectedDevice, "نسخة: " + pCnt.ToString(), 1, 1, 1);
                    }
                    // The item body produced by PrintItems is sent as one block between the header
                    // lines and the footer.
                    await _blueToothService.Print(SelectedDevice, myText, 2, 0, 1);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 2, 1);
                    }
                    // The print timestamp comes from the device clock, separate from the invoice
                    // date and time taken from the pickers.
                    var pDateTime = DateTime.Now.ToString();
                    await _blueToothService.Print(SelectedDevice, "تاريخ الطباعة:" + pDateTime, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "الاصدار:" + AppInfo.VersionString, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 1);

                }
                else
                {
                    if (!string.IsNullOrEmpty(invPropHeader))
                    {
                        await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CompanyName)) await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 0);
                        if (!string.IsNullOrEmpty(MyAddress)) await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 0);

                        await _blueToothService.Print(SelectedDevice, "VAT Number: " + VATNumber, 1, 1, 0);
                    }
                    if (_viewModel.CustomerSelected != null)
                    {
                        if (string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber))
                        {
                            await _blueToothService.Print(SelectedDevice, "Simplified vat sale invoice", 1, 1, 0);
                        }
                        else
                        {
                            if (_viewModel.CustomerSelected.TaxIdNumber.Length > 12)
                            {
                                await _blueToothService.Print(SelectedDevice, "Tax sale invoice", 1, 1, 0);
                            }
                        }
                    }
                    else
                    {
                        await _blueToothService.Print(SelectedDevice, "Simplified vat sale invoice", 1, 1, 0);
                    }

                    // The English layout prints the same fields in the same order as the Arabic
                    // one, with English labels.
                    await _blueToothService.Print(SelectedDevice, "Number: " + invNumber + " / " + MyToken.Text, 0, 1, 0);
                    var Time = MyTime.Time.ToString().Substring(0, 8);
                    var myDate = MyDate.Date.ToShortDateString() + " " + Time;

                    await _blueToothService.Print(SelectedDevice, "Date: " + myDate, 0, 1, 0);
                    if (!string.IsNullOrEmpty(hBill))
                    {
                        await _blueToothService.Print(SelectedDevice, "Type: " + hBill, 2, 1, 1);
                    }
                    if (!string.IsNullOrEmpty(usrName))
                    {
                        await _blueToothService.Print(SelectedDevice, "User: " + usrName, 2, 1, 1);
                    }
                    if (pCnt > 0)
                    {
                        await _blueToothService.Print(SelectedDevice, "Copy: " + pCnt.ToString(), 1, 1, 1);
                    }
                    await _blueToothService.Print(SelectedDevice, myText, 0, 0, 0);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 0);
                    }
                    var pDateTime = DateTime.Now.ToString();
                    await _blueToothService.Print(SelectedDevice, "Printing date:" + pDateTime, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "Version:" + AppInfo.VersionString, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 0);

                }
                // The QR data uses the invoice date with the untrimmed picker time, together with
                // the amount and tax, and is sent after the text in both layouts.
                var PrintDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                var PrintQR = _viewModel.GetQRCodeString(PrintDate, invAmount, invTax);

                await _blueToothService.PrintQR_Sunmi(SelectedDevice, PrintQR);
                myText = myText + Environment.NewLine;


            }
            catch (Exception ex)
            {
                // Any failure, including one from a print call, is reported with the title
                // "Error,2".
                await DisplayAlert("Error,2", ex.Message, "Ok");
            }
        }
        #endregion

    }

}
