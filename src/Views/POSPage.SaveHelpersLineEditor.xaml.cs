/*
 * Saves visit and invoice records through appService and handles the invoice page's editing
 * controls: the discount and quantity entries, the price and discount step buttons, and the list
 * buttons. visitSave_Clicked builds a visit from the device location, a new visit number, the
 * session and the current invoice, saves it through SaveVisitData and shows any failure in an
 * alert. The invoice save helpers turn service exceptions into a false or 0 result instead of
 * throwing. The step buttons move the view model's PrzScore and DisScore by 0.1 within the slider
 * limits, and the discount entry spreads one percentage over every line in UserGridList.
 */
using Acr.UserDialogs;
using System;
using System.Linq;
using System.Threading.Tasks;
using lanreTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using ZXing.Net.Mobile.Forms;
using lanreTor.Services;
using Xamarin.Essentials;

namespace lanreTor.Views
{
  /// <summary>
  /// Invoice page.
  /// </summary>
  public partial class POSPage
  {
        /// <summary>
        /// Records a visit tied to invoice invNum for account aid; a zero result from SaveVisitData
        /// is raised as an exception so that it and every other failure end in the same error
        /// alert, and the method itself does not pass errors on.
        /// </summary>
        private async Task visitSave_Clicked(String invNum, int aid)
        {
            var vis = new VisVisitDataInfo();
        
            try
            {

                (double latitude, double longitude) = await _blueToothService.GetLocationAsync();

                string newID = (await appService.GetMaxNumVisit("1")).ToString();
                vis.Number = newID;
                vis.Did = clsModule.GetUID;
                vis.Aid = aid;
                vis.BranchID = 0;
                // Longitude comes first, e.g. longitude 36.2 and latitude 33.5 are stored as
                // "36.2~33.5".
                vis.Location = longitude.ToString() + "~" + latitude.ToString();
                string s = clsCommon.IsArabic ? "زيارة تتضمن فاتورة مبيع رقم: " + invNum : "Visit includes sales invoice number: " + invNum;
                vis.Note = s;
                vis.State = 1;
                vis.VDate = MyDate.Date;
                vis.VTime = MyTime.Time.ToString();
                vis.GetSessionID = clsModule.GetSessionId;
                // Replaces the zero set above, so the saved branch is always the current invoice's
                // branch.
                vis.BranchID = _viewModel.invProp.BranchID;
                vis.DelegateID = clsModule.PropDelegateID;

                if (await SaveVisitData(vis) == 0)
                    throw new Exception("Visit was not saved.");
            }
            catch(Exception ex)
            {
                // Swaps certain server and credential text in the message for generic labels
                // before it is shown.
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3")
                    .Replace("<DB_USER>", "User")
                    .Replace("<DB_PASSWORD>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", message , "Ok");
            } 
        }

        public async Task<int> SaveVisitData(VisVisitDataInfo vis)
        {
            try
            {
                // Any failure is passed on to the caller, which reports it to the user.
                return await appService.AddVisit(vis);

                
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the warehouse is checked: a WID of zero or less shows an alert and returns false.
        /// </summary>
        private Boolean CheckInvoiceInfo()
        {
            bool invOk = true;
            if (_viewModel.invProp.WID <= 0)
            {
                invOk = false;
                Application.Current.MainPage.DisplayAlert("Error saving:", (clsCommon.IsArabic ? "المستودع غير محدد ؟" : "Warehouse not selected ?"), "Ok");
                return invOk;
            }

            return invOk;  
        }

        /// <summary>
        /// Returns false both when the service reports failure and when it throws, so callers
        /// cannot tell the two apart.
        /// </summary>
        public async Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            try
            {
                   return   await appService.AddInvoice(inv); ;   
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Same pattern as SaveInvoiceData, with 0 standing for failure or an exception.
        /// </summary>
        public async Task<int> SaveInvoiceDataAsync(VisInvoiceInfo inv)
        {
            try
            {
                return await appService.AddInvoiceAsync(inv);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }


        #region Private methods

        /// <summary>
        /// Raises the inv list clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnInvListClicked(object sender, EventArgs e)
    {
        // The list area follows the grid height minus a fixed 190, e.g. a grid height of 600 gives
        // 410.
        InvItemsHi.HeightRequest = InvoiceGrid.HeightRequest -190;
    }

    /// <summary>
    /// Raises the new invoice command event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnNewInvoiceCommand(object sender, EventArgs e)
    {
        // Edit mode is cleared before the view model starts the new invoice and the field states
        // are refreshed.
        GetEdit = false;
        _viewModel.OnNewInvoiceCommandClicked();
            GetFieldState();
            SetHowBill();
        }

        /// <summary>
        /// Raises the press add items clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnPressAddItemsClicked(object sender, EventArgs e)
    {
            // Adding items is blocked while an invoice is being edited.
            if (GetEdit)
                return;

            _viewModel.OnAddItemListViewClicked();
        if (_viewModel.IsMultiSelected == true)
        {
                // Setting the source to null first makes the grid rebind even when
                // clsCommon.ItemList is the same collection as before.
                itemListGrid.ItemsSource = null;
                itemListGrid.ItemsSource = clsCommon.ItemList;

        }
    }
        private void OnDiscountTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry _entry = (Entry)sender;
            try
            {
                Double disPer = 0;
                Double dis = 0;
                dis = clsCommon.ToDouble(MyDiscount.Text);
                if (_viewModel.invTotal > 0 && dis > 0)
                {
                     // Turns the amount into a percentage of the total, e.g. a total of 200 and a
                     // discount of 10 give 100 / (200 / 10) = 5; with a zero total or a discount
                     // of zero or less it stays 0 and every line's GetDis2 is set to 0.
                     disPer = 100 / (_viewModel.invTotal / dis );
                }
                foreach(VisMatMoves x in _viewModel.UserGridList)
                {
                    x.GetDis2 = disPer;
                }

                _viewModel.ItemsDiscount = clsDbase.ToDouble(_entry.Text);
                _viewModel.UpdateItemsSummary();
            }
            catch (Exception)
            {
                // Any failure, including a sender that is not an Entry, leaves the discount
                // unchanged.
                return;
            }
        }
        private void OnBarcodePressedCommand2(object sender, TextChangedEventArgs e)
        { }
         #region Slider Controls
        private void ItemQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!(sender is Entry txt))
                    return;
                if (e == null)
                    return;
                if (e.NewTextValue == null)
                    return;

                // Keeps digits only, e.g. "12.5a" becomes "125".
                string filtered = new string(e.NewTextValue.Where(char.IsDigit).ToArray());
                // Writing Text raises this handler again, but the filtered text then matches, so
                // the loop stops after one pass.
                if (txt.Text != filtered)
                    txt.Text = filtered;

            }
            catch (Exception w)
            {

            }
        }

        private void OnDecrementClicked(object sender, EventArgs e)
        {
            // Steps down by 0.1 but never below the slider minimum, e.g. 0.05 with a minimum of 0
            // becomes 0 rather than -0.05.
            if ((_viewModel.PrzScore - 0.1) >= PrzSlider.Minimum)
                _viewModel.PrzScore -= 0.1;
            else
                _viewModel.PrzScore = PrzSlider.Minimum;
        }

        /// <summary>
        /// Steps up by 0.1, clamped to the slider maximum.
        /// </summary>
        private void OnIncrementClicked(object sender, EventArgs e)
        {
            if ((_viewModel.PrzScore + 0.1) <= PrzSlider.Maximum)
                _viewModel.PrzScore += 0.1;
            else
                _viewModel.PrzScore = PrzSlider.Maximum;
        }

        private void OnPrzValChanged(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// Same clamped 0.1 step as the price buttons, applied to DisScore and DisSlider.
        /// </summary>
        private void OnDisDecrementClicked(object sender, EventArgs e)
        {
            if ((_viewModel.DisScore - 0.1) >= DisSlider.Minimum)
                _viewModel.DisScore -= 0.1;
            else
                _viewModel.DisScore = DisSlider.Minimum;
        }

        private void OnDisIncrementClicked(object sender, EventArgs e)
        {
            if ((_viewModel.DisScore + 0.1) <= DisSlider.Maximum)
                _viewModel.DisScore += 0.1;
            else
                _viewModel.DisScore = DisSlider.Maximum;
        }

        private void OnDisValChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void PrzVal_Focused(object sender, FocusEventArgs e)
        {
            // Queues the selection to run after this focus handler returns, then selects the whole
            // text so typing replaces it; a null Text gives a selection length of 0.
            this.Dispatcher.BeginInvokeOnMainThread(new Action(() => {
                labelPrzVal.CursorPosition = 0;
                labelPrzVal.SelectionLength = labelPrzVal.Text != null ? labelPrzVal.Text.Length : 0;

            }));
        }
        private void DisVal_Focused(object sender, FocusEventArgs e)
        {
            // Same select-all behaviour as PrzVal_Focused, for the discount value entry.
            this.Dispatcher.BeginInvokeOnMainThread(new Action(() =>
            {
                labelDisVal.CursorPosition = 0;
                labelDisVal.SelectionLength = labelDisVal.Text != null ? labelDisVal.Text.Length : 0;
            }));
        }

#endregion
#endregion
    }
}
