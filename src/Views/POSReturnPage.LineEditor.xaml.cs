/*
 * Event handlers for the return page that edit line discounts, step two view-model scores and load
 * the items of a chosen sale invoice. A typed discount amount becomes a percentage of the invoice
 * total and is applied to every grid line. The plus and minus buttons move PrzScore or DisScore by
 * 0.1, clamped to their sliders' bounds. Picking an invoice resets the grid and the shared
 * clsCommon lists, then fills the item list from that invoice.
 */
namespace lanreTor.Views
{

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using lanreTor.Services;
using lanreTor.ViewModels;
using lanreTor.Models;

public partial class POSReturnPage : ContentPage
{
    #region "Events"

    private void OnDiscountTextChanged(object sender, TextChangedEventArgs e)
    {
        var entry = (Entry)sender;
        try
        {
            double score = 0;
            double discount = 0;
            discount = clsCommon. ToDouble(MyDiscount.Text);
            if (_viewModel.invTotal > 0 && discount>0)
            {
                // Equals discount * 100 / invTotal, for example 100 / (200 / 20) = 10 percent.
                // Both guards avoid division by zero, and otherwise score stays 0, which sets
                // every line's GetDis2 to 0.
                score = 100 / (_viewModel.invTotal / discount);
            }
            foreach (VisMatMoves m in _viewModel.UserGridList)
            {
                m.GetDis2 = score;
            }
            // The raw amount is stored after the per-line percentages so that UpdateItemsSummary
            // runs on both values.
            _viewModel.ItemsDiscount = lanreTor.clsDbase. ToDouble(entry.Text);
            _viewModel. UpdateItemsSummary();
        }
        catch 
        {
            // Any failure is swallowed, and lines already given the new percentage keep it.
            return;
        }
    }

    private void OnDecrementClicked(object sender, EventArgs e)
    {

        // Clamps rather than skipping, for example 0.05 with a minimum of 0 becomes 0, not -0.05.
        if ((_viewModel.PrzScore - 0.1) >= PrzSlider.Minimum)
        {
            _viewModel.PrzScore -= 0.1;
        }
        else
        {
            _viewModel.PrzScore = PrzSlider.Minimum;
        }
    }
    private void OnIncrementClicked(object sender, EventArgs e)
    {

        if ((_viewModel.PrzScore  + 0.1) <= PrzSlider.Maximum)
        {
            _viewModel.PrzScore += 0.1;
        }
        else
        {
            _viewModel.PrzScore = PrzSlider.Maximum;
        }
    }
    private void OnPrzValChanged(object sender, TextChangedEventArgs e)
    {
        
    }

    private void OnDisDecrementClicked(object sender, EventArgs e)
    {

        if ((_viewModel.DisScore - 0.1) >= DisSlider.Minimum)
        {
            _viewModel.DisScore -= 0.1;
        }
        else
        {
            _viewModel.DisScore = DisSlider.Minimum;
        }
    }
    private void OnDisIncrementClicked(object sender, EventArgs e)
    {

        if ((_viewModel.DisScore + 0.1) <= DisSlider.Maximum)
        {
            _viewModel.DisScore += 0.1;
        }
        else
        {
            _viewModel.DisScore = DisSlider.Maximum;
        }
    }
    private void OnDisValChanged(object sender, TextChangedEventArgs e)
    {

    }

    private void PrzVal_Focused(object sender, FocusEventArgs e)
    {
        // Queued on the main thread so that the whole text, or nothing when it is null, is
        // selected after focus handling.
        this.Dispatcher.BeginInvokeOnMainThread(() =>
        {
            labelPrzVal.CursorPosition = 0;
            labelPrzVal.SelectionLength = (labelPrzVal.Text != null) ? labelPrzVal.Text.Length : 0;
        });
    }
    private void DisVal_Focused(object sender, FocusEventArgs e)
    {
        this.Dispatcher.BeginInvokeOnMainThread(() =>
        {
            labelDisVal.CursorPosition = 0;
            labelDisVal.SelectionLength = (labelDisVal.Text != null) ? labelDisVal.Text.Length : 0;
        });
    }
    private async void OnInvoiceChanged(object sender, System.EventArgs e)
    {
        // -1 means nothing is selected.
        if (MyInvoicesList.SelectedIndex == -1)
        {
            return;
        }
        _viewModel.InvoiceListSelected = (VisLookup)MyInvoicesList.SelectedItem;

        if (_viewModel.InvoiceListSelected != null && _viewModel.InvoiceListSelected.Id > 0)
        {
            // The grid and the static lists are cleared before loading, so items from the previous
            // invoice do not remain.
            _viewModel.UserGridList = new ObservableCollection<VisMatMoves>();
            clsCommon.AccItemPricesList = new List<clsItemPriceList>();
            clsCommon.ItemList = new List<lanreTor.Models.VisMobileItem>();
            clsCommon.ItemList = await appService.LoadItemsFromSaleInvoice(_viewModel.InvoiceListSelected.Id);
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (VisMobileItem m in clsCommon.ItemList)
                {
                    // The display name follows the language setting.
                    m.FullName = (clsCommon.IsArabic) ? m.NameOther : m.NameEnglish;
                }
                // When the invoice has no items, the list view keeps its previous source.
                lstItemsPOS.ItemsSource = clsCommon.ItemList;
            }
        }
        return;
    }

    #endregion


}
}
