/*
 * Loads items for the return page from appService, either by category or by search text, into the
 * shared clsCommon lists, labels them in the current language and binds them to itemListGrid. It
 * also copies a selected invoice row into the edit fields and keeps the save button from starting
 * a second save. Both loaders rebuild clsCommon.ItemList and clsCommon.Items on every call, so
 * whichever ran last decides what the grid shows. Row editing reads _viewModel.MyItemSelected and
 * holds IsReadTabChanged true while it fills the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Models;
using lanreTor.Services;
using Acr.UserDialogs;
using lanreTor.ViewModels;

using Image = Xamarin.Forms.Image;
using Color = Xamarin.Forms.Color;
using System.Net.Http;
using System.Text.Json;
using Xamarin.Essentials;

namespace lanreTor.Views
{
    public partial class POSReturnPage : ContentPage
    {
        private void ItemPrice_Focused(object sender, FocusEventArgs e)
        {
            // The selection is queued on the main thread instead of being set inline, so it is
            // applied after this focus event has returned.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ItemPrice.CursorPosition = 0;
                // Selecting the whole text lets typing replace the price: "12.5" selects 4
                // characters, and a null Text gives a zero-length selection.
                ItemPrice.SelectionLength = ItemPrice.Text != null ? ItemPrice.Text.Length : 0;
            });
        }

        private void btnAddItem2(object sender, EventArgs e)
        {
            // Rebinds the grid to the item list as it was last loaded, without fetching again,
            // before switching to part 5.
            itemListGrid.ItemsSource = clsCommon.ItemList;

            ShowInvoicePart(5);
        }
        private void lstUserItems_Refreshing(object sender, EventArgs e)
        {
            RefreshItemListGrid();
        }

        private void OnCustomerChanged(object sender, EventArgs e)
        {
            // An index of -1 means no customer is picked, so the view model keeps the customer it
            // already had.
            if (MyCustomerList.SelectedIndex == -1)
            {
                return;
            }

            _viewModel.CustomerSelected = (VisMobileCustomer)MyCustomerList.SelectedItem;
        }
        private void OnCategoryChanged(object sender, EventArgs e)
        {
            // With no categories loaded there is no first category to fall back on, so the item
            // list is left as it is.
            if (clsCommon.CategoryList == null || !clsCommon.CategoryList.Any())
            {
                return;
            }

            // Starting from a new category means that when nothing is picked, that object's
            // default Id is passed on. The first category is used only when the picker returns a
            // null item.
            VisMobileItemCategory optionSelected = new VisMobileItemCategory();

            if (MyCategoryList.SelectedIndex != -1)
            {
                optionSelected = (VisMobileItemCategory)MyCategoryList.SelectedItem;
            }

            if (optionSelected == null)
            {
                optionSelected = clsCommon.CategoryList[0];
            }

            if (optionSelected == null)
            {
                return;
            }

            if (optionSelected != null)
            {
                FullItemsFromCat(optionSelected.Id);

            }
        }
        /// <summary>
        /// A category of 0 loads all items through LoadItemsList(0), and any other id loads that
        /// category only. Each loaded item gets FullName and UFullName in the current language. A
        /// copy then goes into clsCommon.Items with the English and other fields swapped when
        /// IsArabic is set: NameEnglish A and NameOther B become NameEnglish B and NameOther A, so
        /// NameEnglish holds the display name.
        /// </summary>
        private async void FullItemsFromCat(int cat)
        {
            try
            {
                // Items is emptied before the await, so a failed load leaves the grid bound to an
                // empty or partly filled list through the finally block.
                clsCommon.Items = new List<VisMobileItem>();
                VisMobileItem app = new VisMobileItem();

                if (cat != 0)
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromCategory(cat);

                }
                else
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var item3 in clsCommon.ItemList)
                    {
                        item3.FullName = clsCommon.IsArabic ? item3.NameOther : item3.NameEnglish;
                        item3.UFullName = clsCommon.IsArabic ? item3.UnitNameOther : item3.UnitNameEnglish;
                    }

                }
                if (clsCommon.ItemList != null)
                {
                    foreach (var item2 in clsCommon.ItemList)
                    {
                        app = new VisMobileItem
                        {
                            Id = item2.Id,
                            NameEnglish = clsCommon.IsArabic ? item2.NameOther : item2.NameEnglish,
                            NameOther = clsCommon.IsArabic ? item2.NameEnglish : item2.NameOther,
                            Image = item2.Image,
                            Price = item2.Price,
                            UnitNameEnglish = clsCommon.IsArabic ? item2.UnitNameOther : item2.UnitNameEnglish,
                            UnitNameOther = clsCommon.IsArabic ? item2.UnitNameEnglish : item2.UnitNameOther,
                            CategoryId = item2.CategoryId
                        };
                        clsCommon.Items.Add(app);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs whether loading succeeded or threw, binding the grid to whatever Items
                // holds at that moment.
                itemListGrid.ItemsSource = clsCommon.Items;
            }

        }
        private void EditUserItem(object sender, EventArgs e)
        {
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Non-empty search text is sent to LoadItemsListFromSearch, and empty text reloads every
        /// item. The results are reshaped the same way as in category loading before the branch
        /// filter is applied.
        /// </summary>
        private async void GetSearchResult()
        {
            // The grid is unbound first, so it shows nothing while the search is awaited.
            itemListGrid.ItemsSource = null;
            var value = itemListSearch2.Text;

            if (!string.IsNullOrEmpty(value))
            {
                value.ToLower();
            }
            try
            {
                clsCommon.Items = new List<VisMobileItem>();
                VisMobileItem app = new VisMobileItem();

                if (!string.IsNullOrEmpty(value))
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromSearch(value);
                }
                else
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var item3 in clsCommon.ItemList)
                    {
                        item3.FullName = clsCommon.IsArabic ? item3.NameOther : item3.NameEnglish;
                        item3.UFullName = clsCommon.IsArabic ? item3.UnitNameOther : item3.UnitNameEnglish;
                    }

                }
                if (clsCommon.ItemList != null)
                {
                    foreach (var item2 in clsCommon.ItemList)
                    {
                        app = new VisMobileItem
                        {
                            Id = item2.Id,
                            NameEnglish = clsCommon.IsArabic ? item2.NameOther : item2.NameEnglish,
                            NameOther = clsCommon.IsArabic ? item2.NameEnglish : item2.NameOther,
                            Image = item2.Image,
                            Price = item2.Price,
                            UnitNameEnglish = clsCommon.IsArabic ? item2.UnitNameOther : item2.UnitNameEnglish,
                            UnitNameOther = clsCommon.IsArabic ? item2.UnitNameEnglish : item2.UnitNameOther,
                            CategoryId = item2.CategoryId
                        };
                        clsCommon.Items.Add(app);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }

                // Branch permissions of Kind 0 for the current branch name categories to hide;
                // those categories and their items are dropped from the shared lists, including
                // the grid's copies in clsCommon.Items.
                if (clsModule.GetBranchId > 0)
                {
                    List<VisBranchPerm> roleSubLst = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();

                    foreach (VisBranchPerm dtl in roleSubLst)
                    {
                        clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                        clsCommon.Items.RemoveAll(a => a.CategoryId == dtl.Tp);
                        VisMobileItemCategory cat = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();

                        if (cat != null)
                        {
                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                        }
                    }
                    // Setting null here makes the finally assignment of the same list object a
                    // real change, so the grid rebinds to the filtered contents.
                    itemListGrid.ItemsSource = null;
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                itemListGrid.ItemsSource = clsCommon.Items;
            }
        }
        private void SearchButton_Clicked(object sender, EventArgs e)
        {
            GetSearchResult();
        }
        private void editRow(object sender, EventArgs e)
        {
            // With no row selected there is nothing to load into the edit fields.
            if (_viewModel.MyItemSelected == null)
            {
                return;
            }
            // Raised while the fields are filled in code and lowered again at the end of the
            // method.
            IsReadTabChanged = true;
            SetItemSelected(_viewModel.MyItemSelected.GetMID);

            ItemQty.Text = (_viewModel.MyItemSelected.GetQuant).ToString();
            ItemPrice.Text = (_viewModel.MyItemSelected.GetLPrice).ToString();
            ItemTax.Text = (_viewModel.MyItemSelected.GetTaxRate).ToString();
            ItemRowDis.Text = (_viewModel.MyItemSelected.GetDis).ToString();

            // The sliders take the row's discount and GetPrice, while the price text shows
            // GetLPrice, so the two can hold different values.
            DisSlider.Value = _viewModel.MyItemSelected.GetDis;
            PrzSlider.Value = _viewModel.MyItemSelected.GetPrice;
            // Keeps the row's order number, which identifies the row now being edited.
            itemRowNumber = _viewModel.MyItemSelected.GetOrd;

            ItemCode.Text = "";

            // VisItemsP2 is always the opposite of VisItemsP1, so this call leaves the second
            // panel visible and the first hidden.
            _viewModel.VisItemsP1 = false;
            _viewModel.VisItemsP2 = !_viewModel.VisItemsP1;
            ShowInvoicePart(2);

            IsReadTabChanged = false;
        }

        private async void OnSaveCommand(object sender, EventArgs e)
        {
            // The flag rejects further taps while a save is awaited, and the button is disabled as
            // well.
            if (isSaving)
                return;

            isSaving = true;
            posBTN7.IsEnabled = false;

            try
            {
                await SaveInvoiceData();
            }
            catch (Exception ex)
            {
                // Shows the exception message instead of letting it escape this async void
                // handler.
                await DisplayAlert("Error", "Failed to save data: " + ex.Message, "OK");
            }
            finally
            {
                // Reset in finally, so saving becomes available again after either success or
                // failure.
                isSaving = false;
                posBTN7.IsEnabled = true;
            }
        }
    }
}
