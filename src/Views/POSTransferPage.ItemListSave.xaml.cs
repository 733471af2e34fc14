/*
 * Code-behind for a stock transfer page between two users' warehouses. It renders the current
 * transfer lines as an HTML invoice with an optional QR image, and drives printing by stashing and
 * restoring the page toolbar. It loads and filters the item picker by category or search text,
 * moves a selected line into the editor and validates and saves or updates the transfer. The page
 * state it relies on includes the grid `_viewModel.UserGridList`, the shared lists on `clsCommon`,
 * the `rptOpt` and `PropOpt` bit flags and `ShowInvoicePart`, which switches the visible panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using lanreTor.ViewModels;
using lanreTor.Services;
using System.Text.Json;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ZXing;
using ZXing.QrCode;
using lanreTor.Models;
namespace lanreTor.Views
{
    public partial class POSTransferPage : ContentPage
    {
		/// <summary>
		/// Builds the HTML table of transfer lines from `_viewModel.UserGridList`. Column
		/// visibility comes from bits of `rptOpt`; a `rptOpt` of zero or less keeps the defaults of
		/// name, quantity and total only.
		/// </summary>
		private string GetReportDetails()
		{
			string RepDtl = "";

			string strAlign = clsCommon.IsArabic ? "text-align:right;" : "text-align:left;";
			string strWay = clsCommon.IsArabic ? "dir='rtl'" : "dir='ltr'";


			bool viscode = false;
			bool visname = true;
			bool visqty = true;
			bool visuname = false;
			bool visprice = false;
			bool vistotal = true;
			bool topborderless = false;
			long rptOpt = this.rptOpt;
			// Bits 1–6 select code, name, qty, unit, price and total, and bit 16 sets
			// `topborderless`. For example, rptOpt = 70 (2 + 4 + 64) shows code, name and total
			// and hides the rest.
			if (this.rptOpt > 0)
			{
				if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 1)))))
				{
					viscode = true;
				}
				else
				{
					viscode = false;
				}
				if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 2)))))
				{
					visname = true;
				}
				else
				{
					visname = false;
				}

				if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 3)))))
				{
					visqty = true;
				}
				else
				{
					visqty = false;
				}
				if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 4)))))
				{
					visuname = true;
				}
				else
				{
					visuname = false;
				}
				if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 5)))))
				{
					visprice = true;
				}
				else
				{
					visprice = false;
				}
				if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 6)))))
				{
					vistotal = true;
				}
				else
				{
					vistotal = false;
				}
				if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 16)))))
				{
					topborderless = true;
				}
				else
				{
					topborderless = false;
				}
			}
			// `colsTitle` is split on '~' and indices 1 to 6 are read, so a non-empty value needs
			// at least six separators. Index 0 is ignored. Each empty slot falls back to a
			// built-in title in the current language.
			if (string.IsNullOrEmpty(colsTitle))
			{
				colsTitle = "~~~~~~";
			}
			string[] arrTitles = (colsTitle.Split('~'));
			string codetitle = arrTitles[1].Length > 0 ? arrTitles[1].Trim() : clsCommon.IsArabic ? "رمز" : "CODE";
			string namtitle = arrTitles[2].Length > 0 ? arrTitles[2].Trim() : clsCommon.IsArabic ? "الصنف" : "DESCRIPTION";
			string qtytitle = arrTitles[3].Length > 0 ? arrTitles[3].Trim() : clsCommon.IsArabic ? "كمية" : "QTY";
			string untitle = arrTitles[4].Length > 0 ? arrTitles[4].Trim() : clsCommon.IsArabic ? "وحدة" : "UNIT";
			string pritle = arrTitles[5].Length > 0 ? arrTitles[5].Trim() : clsCommon.IsArabic ? "سعر" : "PRICE";
			string totitle = arrTitles[6].Length > 0 ? arrTitles[6].Trim() : clsCommon.IsArabic ? "اجمالي" : "TOTAL";

			string visborder;
			// With bit 16 set, header and cells get a 1px border and the surrounding `<hr>` lines
			// are left out. Without it, the borders are 0px and the table is framed by `<hr>`
			// above and below.
			if (topborderless)
			{
				visborder = "border:1px solid black;";
			}
			else
			{
				visborder = "border:0px solid black;";
			}
			if (!topborderless)
            {
				RepDtl = RepDtl + "<hr>";
			}
			// `strWay` sets the table direction and `strAlign` the cell alignment, so Arabic
			// output reads right to left.
			RepDtl = RepDtl + "<table style='width:100%; ' " + strWay + ">" + Environment.NewLine;
			RepDtl = RepDtl + "<tr style='width:100%; " + visborder + " background: WhiteSmoke;'>" + Environment.NewLine;
			#region line header

			if (viscode)
			{
				RepDtl = RepDtl + "<th style='width:10%;" + visborder + strAlign + "'>" + codetitle + "</th>" + Environment.NewLine;
			}
			if (visname)
			{
				RepDtl = RepDtl + "<th style='width:50%;" + visborder + strAlign + "'>" + namtitle + "</th>" + Environment.NewLine;
			}
			if (visqty)
			{
				RepDtl = RepDtl + "<th style='width:10%;" + visborder + strAlign + "'>" + qtytitle + "</th>" + Environment.NewLine;
			}
			if (visuname)
			{
				RepDtl = RepDtl + "<th style='width:10%;" + visborder + strAlign + "'>" + untitle + "</th>" + Environment.NewLine;
			}
			if (visprice)
			{
				RepDtl = RepDtl + "<th style='width:10%;" + visborder + strAlign + "'>" + pritle + "</th>" + Environment.NewLine;
			}
			if (vistotal)
			{
				RepDtl = RepDtl + "<th style='width:10%;" + visborder + strAlign + "'>" + totitle + "</th>" + Environment.NewLine;
			}
			#endregion
			RepDtl = RepDtl + "</tr>" + Environment.NewLine;

			// Each grid line becomes one row, with cells in the same order and under the same
			// flags as the header, so columns stay aligned.
			for (int i = 0; i < this._viewModel.UserGridList.Count; i++)
			{
				RepDtl = RepDtl + "<tr style='width:100%; " + visborder + "'>" + Environment.NewLine;
				#region line 1 detail
				if (viscode)
				{
					RepDtl = RepDtl + "<td style='width:10%; " + visborder + strAlign + "'>" + this._viewModel.UserGridList[i].GetCode + "</td>" + Environment.NewLine;
				}
				if (visname)
				{
					RepDtl = RepDtl + "<td style='width:50%; " + visborder + strAlign + "'>" + this._viewModel.UserGridList[i].GetItemName + "</td>" + Environment.NewLine;
				}
				if (visqty)
				{
					RepDtl = RepDtl + "<td style='width:10%; " + visborder + strAlign + "'>" + this._viewModel.UserGridList[i].GetQuant.ToString() + "</td>" + Environment.NewLine;
				}
				if (visuname)
				{
					RepDtl = RepDtl + "<td style='width:10%; " + visborder + strAlign + "'>" + this._viewModel.UserGridList[i].GetUnitName + "</td>" + Environment.NewLine;
				}
				if (visprice)
				{
					RepDtl = RepDtl + "<td style='width:10%; " + visborder + strAlign + "'>" + this._viewModel.UserGridList[i].GetPrice.ToString() + "</td>" + Environment.NewLine;
				}
				// The total is computed here as quantity × price rather than read from the line;
				// for example, 3 × 2.5 gives 7.5.
				if (vistotal)
				{
					RepDtl = RepDtl + "<td style='width:10%; " + visborder + strAlign + "'>" + (this._viewModel.UserGridList[i].GetQuant * this._viewModel.UserGridList[i].GetPrice).ToString() + "</td>" + Environment.NewLine;
				}
				#endregion
				RepDtl = RepDtl + "</tr>" + Environment.NewLine;
			}
			RepDtl = RepDtl + "</table>" + Environment.NewLine;
			if (!topborderless)
            {
				RepDtl = RepDtl + "<hr>";
			}
			return RepDtl;
		}
		/// <summary>
		/// Assembles the full invoice page in a fixed order: report header, page header, line
		/// table, page footer, optional QR image, separator and report footer. The shown image
		/// comes from `qrArray`, while the QR text built from date, amount and tax is stored on
		/// `prnQRCode` and `_viewModel.QrBarcode`.
		/// </summary>
		async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
		{
			VisMobileCustomer cusData = new VisMobileCustomer();
			string base64String = "";
			// The date and time pickers are joined into one string, and the view model formats it
			// before it goes into the QR payload.
			string frmDate = _viewModel.GetDateString(this.MyDate.Date.ToShortDateString() + " " + this.MyTime.Time.ToString());
			string qr = _viewModel.GetQRCodeString(frmDate, MyAmount.Text, MyTax.Text);
			prnQRCode.BarcodeValue = qr;
			var bytes = prnQRCode.Source;
			bool chkCompanyName = false;
			bool chkprnStatus = false;
			bool chkPrnQrcode = false;
			bool AddHeaderLine = false;
		
			// Bit 12 of `rptOpt` enables the company name in the report header and bit 13 the
			// status in the report footer. `chkPrnQrcode` ends up following bit 15, because that
			// test runs last and overwrites the value set from bit 7.
			long rptOpt = this.rptOpt;
			if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 7)))))
			{
				chkPrnQrcode = true;
			}
			else
			{
				chkPrnQrcode = false;
			}
			if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 12)))))
			{
				chkCompanyName = true;
			}
			else
			{
				chkCompanyName = false;
			}
			if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 13)))))
			{
				chkprnStatus = true;
			}
			else
			{
				chkprnStatus = false;
			}
			if (Convert.ToBoolean(rptOpt & (Convert.ToInt64(Math.Pow(2, 15)))))
			{
				chkPrnQrcode = true;
			}
			else
			{
				chkPrnQrcode = false;
			}

			#region click button
			// The PNG bytes are embedded as a data URI, so the WebView needs no file or network
			// access to show the QR image.
			base64String = Convert.ToBase64String(qrArray);
			base64String = "data:image/png;base64," + base64String;
			_viewModel.QrBarcode = qr;
			HtmlWebViewSource htmlSource = new HtmlWebViewSource();
			htmlSource.Html = "<html>" + Environment.NewLine;
			htmlSource.Html += "<div class='container' style='width:100%'>" + Environment.NewLine;
			htmlSource.Html += GetReportHeader(chkCompanyName);
			htmlSource.Html += GetPageHeader();
			htmlSource.Html += GetReportDetails();
			htmlSource.Html += GetPageFooter();
			if (chkPrnQrcode)
			{
				htmlSource.Html = htmlSource.Html + "<div style='text-align:center'; height: 320px;>" + Environment.NewLine;
				htmlSource.Html += "<img src=' " + base64String + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + Environment.NewLine;
				htmlSource.Html = htmlSource.Html + "</div>" + Environment.NewLine;
			}
			// `AddHeaderLine` stays false here, so a separator always comes before the report
			// footer.
			if (!AddHeaderLine)
			{
				htmlSource.Html = htmlSource.Html + "<hr>";
			}
			htmlSource.Html = htmlSource.Html + GetReportFooter(chkprnStatus);
			htmlSource.Html = htmlSource.Html + "</div>" + Environment.NewLine;
			htmlSource.Html += "</html>";
			return htmlSource;
			#endregion
		}
		/// <summary>
		/// Switches the page into a print layout and starts printing. Toolbar items are copied into
		/// `invToolBar` before the form toolbar is cleared; otherwise they would be lost and could
		/// not be restored afterwards.
		/// </summary>
		async void DoPrintArea()
		{
			ShowInvoicePart(4);
			invMainLayout.BackgroundColor = Color.White;
			BackgroundImageSource = null;
			invToolBar.Clear();
			foreach (var ToolbarItem in visTransferForm.ToolbarItems)
			{
				invToolBar.Add(ToolbarItem);
			}

			visTransferForm.ToolbarItems.Clear();
			// `IsPrinting` is reset before the await, so the value returned by
			// `appService.Print()` is the only result recorded for this run.
			IsPrinting = 0;
			IsPrinting = await appService.Print();
		}
		/// <summary>
		/// Runs when the print status text changes. A value of 1 brings back the normal background,
		/// returns the stashed toolbar items and shows panel 3, undoing `DoPrintArea`. Any other
		/// numeric value leaves the print layout as it is.
		/// </summary>
		private void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
		{
			if (Convert.ToInt32(prnStatus.Text) == 1)
			{
                invMainLayout.BackgroundColor = Color.DarkSlateGray;
				BackgroundImageSource = "background.jpg";
				foreach (var ToolbarItem in invToolBar)
				{
					this.visTransferForm.ToolbarItems.Add(ToolbarItem);
				}
				ShowInvoicePart(3);
			}
		}
		/// <summary>
		/// Binds the picker grid to the shared item list before showing panel 5, so the panel opens
		/// with the current data.
		/// </summary>
		private void OnShowItemListViewCommand(object sender, EventArgs e)
		{
			itemListGrid.ItemsSource = clsCommon.ItemList;
			ShowInvoicePart(5);
		}
		private void OnCloseItemListView(object sender, EventArgs e)
		{
			ShowInvoicePart(1);
		}

		/// <summary>
		/// Only taps on `VisMatMoves` rows set a selection; any other item type becomes null
		/// through the `as` cast and clears it.
		/// </summary>
		void gridItemSelected(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
		{
			var Item = e.Item as VisMatMoves;
			_viewModel.MyItemSelected = Item;
		}

		/// <summary>
		/// Rebinding and calling `EndRefresh` together stops the pull-to-refresh spinner once the
		/// grid shows the current lines.
		/// </summary>
		public void RefreshItemListGrid()
		{
			lstUserItems.ItemsSource = _viewModel.UserGridList;
			lstUserItems.EndRefresh();
		}
		/// <summary>
		/// The selection is queued on the main thread so it is applied after the focus handling
		/// finishes. It selects the whole text, so typing replaces the old quantity; null text
		/// gives a selection length of 0.
		/// </summary>
		private void ItemQty_Focused(object sender, FocusEventArgs e)
		{
			this.Dispatcher.BeginInvokeOnMainThread(() => {

				this.ItemQty.CursorPosition = 0;
				this.ItemQty.SelectionLength = this.ItemQty.Text !=null ? this.ItemQty.Text.Length : 0;

			});
		}
		private void ItemPrice_Focused(object sender, FocusEventArgs e)
		{
			this.Dispatcher.BeginInvokeOnMainThread(() => {

				this.ItemPrice.CursorPosition = 0;
				this.ItemPrice.SelectionLength = this.ItemPrice.Text !=null ? this.ItemPrice.Text.Length : 0;

			});
		}
		private void btnAddItem2(object sender, EventArgs e)
		{
			itemListGrid.ItemsSource = clsCommon.ItemList;
			ShowInvoicePart(5);
		}
		private void lstUserItems_Refreshing(object sender, EventArgs e)
		{
			RefreshItemListGrid();
		}

		private void OnCustomerChanged(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Picks a category and reloads items for it, doing nothing when no categories are loaded.
		/// With nothing selected, a new default category object is passed on instead of the first
		/// list entry; the first entry is used only when the selected item itself is null.
		/// </summary>
		private void OnCategoryChanged(object sender, EventArgs e)
		{
			if (clsCommon.CategoryList == null ||
				!clsCommon.CategoryList.Any())
			{
				return;
			}

			VisMobileItemCategory curCategory = new VisMobileItemCategory();
			if (MyCategoryList.SelectedIndex != -1)
			{
				curCategory = (VisMobileItemCategory)MyCategoryList.SelectedItem;
			}
			if (curCategory == null)
			{
				curCategory = clsCommon.CategoryList[0];
			}
			if (curCategory == null)
			{
				return;
			}
			if (curCategory != null)
				FullItemsFromCat(curCategory.Id);
		}
		/// <summary>
		/// Reloads the shared item list for one category, or all items when `cat` is 0, and builds
		/// display copies in `clsCommon.Items`. `Items` is reset first, and the `finally` always
		/// binds the grid to it, so a failed load shows an empty grid. The exception message is
		/// kept in a local and not shown.
		/// </summary>
		async private void FullItemsFromCat(int cat)
		{
			try
			{
				clsCommon.Items = new List<VisMobileItem>();
				VisMobileItem temp = new VisMobileItem();
				if (cat != 0)
				{
					clsCommon.ItemList = await appService.LoadItemsListFromCategory(cat);
				}
				else
				{
					clsCommon.ItemList = await appService.LoadItemsList(0);
				}
				if (clsCommon.ItemList != null && clsCommon.ItemList.Any())
				{
					foreach (VisMobileItem item in clsCommon.ItemList)
					{
						item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
						item.UFullName = clsCommon.IsArabic ? item.UnitNameOther : item.UnitNameEnglish;
					}
				}
				// The copies swap English and other-language fields when Arabic is active, so
				// `NameEnglish` on the copy holds the name in the display language.
				if (clsCommon.ItemList != null)
				{
					foreach (VisMobileItem item in clsCommon.ItemList)
					{
						temp = new VisMobileItem
						{
							Id = item.Id,
							NameEnglish = clsCommon.IsArabic ? item.NameOther : item.NameEnglish,
							NameOther = clsCommon.IsArabic ? item.NameEnglish : item.NameOther,
							Image = item.Image,
							Price = item.Price,
							UnitNameEnglish = clsCommon.IsArabic ? item.UnitNameOther : item.UnitNameEnglish,
							UnitNameOther = clsCommon.IsArabic ? item.NameEnglish : item.UnitNameOther,
							CategoryId = item.CategoryId
						};
						clsCommon.Items.Add(temp);
					}
					itemListGrid.ItemsSource = clsCommon.Items;
				}
			}
			catch (Exception ex)
			{
				var error = ex.Message;
			}
			finally
			{
				itemListGrid.ItemsSource = clsCommon.Items;
			}

		}
		private void EditUserItem(System.Object sender, System.EventArgs e)
		{
		}
		private void Button_Clicked(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Like `FullItemsFromCat`, but the list comes from the search box; an empty box loads all
		/// items.
		/// </summary>
		async void GetSearchResult()
		{
			itemListGrid.ItemsSource = null;

			string search = itemListSearch2.Text;
			if (!string.IsNullOrEmpty(search))
			{
				search.ToLower();
			}

			try
			{
				clsCommon.Items = new List<VisMobileItem>();
				VisMobileItem temp = new VisMobileItem();
				if (!string.IsNullOrEmpty(search))
				{
					clsCommon.ItemList = await appService.LoadItemsListFromSearch(search);
				}
				else
				{
					clsCommon.ItemList = await appService.LoadItemsList(0);
				}
				if (clsCommon.ItemList != null && clsCommon.ItemList.Any())
				{
					foreach (VisMobileItem item in clsCommon.ItemList)
					{
						item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
						item.UFullName = clsCommon.IsArabic ? item.UnitNameOther : item.UnitNameEnglish;
					}
				}
				if (clsCommon.ItemList != null)
				{
					foreach (VisMobileItem item in clsCommon.ItemList)
					{
						temp = new VisMobileItem
						{
							Id = item.Id,
							NameEnglish = clsCommon.IsArabic ? item.NameOther : item.NameEnglish,
							NameOther = clsCommon.IsArabic ? item.NameEnglish : item.NameOther,
							Image = item.Image,
							Price = item.Price,
							UnitNameEnglish = clsCommon.IsArabic ? item.UnitNameOther : item.UnitNameEnglish,
							UnitNameOther = clsCommon.IsArabic ? item.NameEnglish : item.UnitNameOther,
							CategoryId = item.CategoryId
						};
						clsCommon.Items.Add(temp);
					}
					itemListGrid.ItemsSource = clsCommon.Items;
				}
				//filter what we see by branch and category items 
				if (clsModule.GetBranchId > 0)
				{
					var branchCatsPerm = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
					foreach (VisBranchPerm dtl in branchCatsPerm)
					{
						clsCommon.Items.RemoveAll(a => a.CategoryId == dtl.Tp);
						VisMobileItemCategory catFilter = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
						if (catFilter != null)
						{
							clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
							clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
						}
					}
					// `Items` is a plain list that raises no change events, so the source is
					// cleared here and set again in `finally` to make the grid show the filtered
					// result.
					itemListGrid.ItemsSource = null;
				}
			}
			catch (Exception ex)
			{
				var error = ex.Message;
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

		/// <summary>
		/// Copies the selected line into the editor fields, sliders and `itemRowNumber`, then shows
		/// the edit panel. Nothing happens when no line is selected.
		/// </summary>
		private void editRow(object sender, EventArgs e)
		{
			if (_viewModel.MyItemSelected == null)
            {
				return;
            }
			SetItemSelected(_viewModel.MyItemSelected.GetMID);
			ItemQty.Text = _viewModel.MyItemSelected.GetQuant.ToString();
			ItemPrice.Text = _viewModel.MyItemSelected.GetLPrice.ToString();
			ItemTax.Text = _viewModel.MyItemSelected.GetTaxRate.ToString();
			ItemRowDis.Text = _viewModel.MyItemSelected.GetDis.ToString();
			DisSlider.Value = _viewModel.MyItemSelected.GetDis;
			PrzSlider.Value = _viewModel.MyItemSelected.GetPrice;
			itemRowNumber = _viewModel.MyItemSelected.GetOrd;
			ItemCode.Text = "";
			_viewModel.VisItemsP1 = false;
			_viewModel.VisItemsP2 = !_viewModel.VisItemsP1;
			ShowInvoicePart(2);

		}
		/// <summary>
		/// `isSaving` together with the disabled button prevents a second save from starting while
		/// one is still running. The `finally` block always re-enables both, even after an error
		/// alert.
		/// </summary>
		async void OnSaveCommand(object sender, EventArgs e)
		{
			if (isSaving) return;
			isSaving = true;
			posBTN7.IsEnabled = false;

			try
			{
				await SaveInvoiceData();
			}
			catch (Exception ex)
			{
                await DisplayAlert("Error", $"Failed to save data: {ex.Message}", "OK");
            }
			finally
			{
				isSaving = false;
				posBTN7.IsEnabled = true;
			}
		}
        /// <summary>
        /// Validates the two users, resolves the from and to warehouses, checks every line, works
        /// out the delivery state, then updates an existing transfer or saves a new one. Early
        /// returns inside the `try` still pass through the `finally`, so the loading dialog is
        /// always hidden.
        /// </summary>
        private async Task SaveInvoiceData()
		{
			try
			{
				VisMatMoves invRow = new VisMatMoves();
				int[] itemsIndex = new int[7];
				VisLookupUser UserFromSelected;
				VisLookupUser UserToSelected;
				string notifyMsg = "";
				int fStock = 0;
				int tStock = 0;
				clsMatTransferInfo info = new clsMatTransferInfo();

				bool deliveryIncomplete = false;
				bool deliveryComplete = false;
				bool chkRd = false;
				bool chkInternal = false;
				bool chkBlocked = false;
				bool chkStop=false;
				UserFromSelected = ((VisLookupUser)MyUsers1List.SelectedItem);
				UserToSelected = ((VisLookupUser)MyUsers2List.SelectedItem);
				if (UserFromSelected == null)
				{
					if (clsModule.Sty_Ar)
					{
						notifyMsg = "المستخدم من غير محدد لا يمكن المتابعة !";
					}
					else
					{
						notifyMsg = "From user not defined can't continue !";
					}
					await Application.Current.MainPage.DisplayAlert("Error saving:", notifyMsg, "Ok");
					return;
				}
				if (UserToSelected == null)
				{
					if (clsModule.Sty_Ar)
					{
						notifyMsg = "المستخدم الى غير محدد لا يمكن المتابعة !";
					}
					else
					{
						notifyMsg = "To user not defined can't continue !";
					}
					await Application.Current.MainPage.DisplayAlert("Error saving:", notifyMsg, "Ok");
					return;
				}
				// A new transfer falls back to `PropWIDWay` when the destination user has no
				// stock; an edited transfer uses that fallback for the source instead.
				if (!GetEdit)
				{
					fStock = UserFromSelected.StockID;
					tStock = UserToSelected.StockID > 0 ? UserToSelected.StockID : PropWIDWay;
				}
				else
				{
					fStock = UserFromSelected.StockID > 0 ? UserFromSelected.StockID : PropWIDWay;
					tStock = UserToSelected.StockID;
				}
				// The same-user check applies only when the id is above 0, so two users with id 0
				// are not rejected here.
				if (UserFromSelected.Id >0 && UserFromSelected.Id == UserToSelected.Id)
				{
					if (clsModule.Sty_Ar)
					{
						notifyMsg = "المستخدم من و الى هو نفسه لا يمكن المتابعة !";
					}
					else
					{
						notifyMsg = "From and to user are same can't continue !";
					}
					await Application.Current.MainPage.DisplayAlert("Error saving:", notifyMsg, "Ok");
					return;
				}
				await Task.Delay(400);
				UserDialogs.Instance.ShowLoading("Please wait... Saving");
				{
					double sumQty = 0;
					double sumQtyDelivery = 0;
					int itemError = 0;
					// With no line added yet the grid is still null; the details check below refuses it.
					_viewModel.UserGridList = _viewModel.UserGridList ?? new System.Collections.ObjectModel.ObservableCollection<VisMatMoves>();
					// Every line is given the resolved warehouses. Save stops at the first line
					// whose warehouse is 0 or whose from and to are equal, and the message reports
					// its 1-based position.
					for (int i = 0; i < _viewModel.UserGridList.Count; i++)
					{
						_viewModel.UserGridList[i].GetWID= fStock;
						_viewModel.UserGridList[i].GetWIDout = tStock;
						if (_viewModel.UserGridList[i].GetWIDout == 0 || _viewModel.UserGridList[i].GetWID == 0)
                        {
							if (clsModule.Sty_Ar)
							{
								notifyMsg = "المستودع غير محدد في السطر =" + (i + 1);
							}
							else
							{
								notifyMsg = "Stock not defined in line =" + (i + 1);
							}
							await Application.Current.MainPage.DisplayAlert("Error saving:", notifyMsg, "Ok");
							return;
						}
						if (_viewModel.UserGridList[i].GetWIDout  == _viewModel.UserGridList[i].GetWID)
						{
							if (clsModule.Sty_Ar)
							{
								notifyMsg = "المستودعات متشابهة في السطر =" + (i + 1);
							}
							else
							{
								notifyMsg = "Stock from and to are same in line =" + (i + 1);
							}
							await Application.Current.MainPage.DisplayAlert("Error saving:", notifyMsg, "Ok");
							return;
						}
						sumQty += _viewModel.UserGridList[i].GetQuant;
						sumQtyDelivery += _viewModel.UserGridList[i].QtyDelivery;
						if (_viewModel.UserGridList[i].GetQuant != _viewModel.UserGridList[i].QtyDelivery)
						{
							itemError = 1;
						}
					}
					// The transfer is complete only when something was delivered and every line's
					// delivered quantity equals its quantity. For example, lines with 5/5 and 3/2
					// give a delivered sum of 7 but a mismatch, so the state is incomplete; no
					// delivery at all is also incomplete.
					if (sumQtyDelivery > 0)
					{
						if (itemError == 0)
						{
							deliveryIncomplete = false;
							deliveryComplete = true;
						}
						else
						{
							deliveryIncomplete = true;
							deliveryComplete = false;
						}
					}
					else
					{
						deliveryIncomplete = true;
						deliveryComplete = false;
					}
					info = GetTransferModel();
					// Later flags override earlier ones. `chkRd`, `chkInternal`, `chkBlocked` and
					// `chkStop` are false in this method, so `GetDState` ends as 1 (incomplete) or
					// 3 (complete).
					info.GetDState = 0;
					if (deliveryIncomplete)
					{
						info.GetDState = 1;
					}
					if (chkRd)
					{
						info.GetDState = 2;
					}
					if (deliveryComplete)
					{
						info.GetDState = 3;
					}
					if (chkInternal)
					{
						info.GetDState = 4;
					}
					if (chkBlocked)
					{
						info.GetDState = 5;
					}
					if (chkStop)
					{
						info.GetDState = 6;
					}
					// A transfer model with no detail lines is refused before any write.
					if (info.GetMats_LS.Count == 0)
					{
						await Application.Current.MainPage.DisplayAlert("Error saving", "Invalid details can't save!", "Ok");
						return;
					}
					if (GetEdit)
					{
						info.GetRID= GetID;
						// When bit 28 of `PropOpt` is set and every stored line is fully
						// delivered, the edited transfer is saved as no longer pending.
						if (Convert.ToBoolean((PropOpt & clsDbase.ToInt32(Math.Pow(2, 28)))))
						{
							if (QtyCheckedData())
							{
								chkPending = false;
								info.GetIsPending = 0;
							}
						}
						if (await UpdateTransferDataAsync(info)>0)
						{
							ShowInvoicePart(1);
						}
					}
					else
					{
						// After a successful insert, the page resets to a new transfer and fetches
						// the next transfer number for the current book.
						if (await SaveTransferDataAsync(info) > 0)
						{
							GetEdit = false;
							_viewModel.OnNewInvoiceCommandClicked();
							ShowInvoicePart(1);
							MyNumber.Text = await appService.GetMaxTransferNum("1", _viewModel.invProp.Book,GetPropId);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Fixed fragments of the exception text are replaced with generic labels before
				// the message is shown in the alert.
				var err = ex.Message;
				err = err.Replace("203.0.113.10,1803", "Server 3");
				err = err.Replace("<db-user>", "User");
				err = err.Replace("<db-password>", "Pass");
				await Application.Current.MainPage.DisplayAlert("Error saving", err, "Ok");
                posBTN7.IsEnabled = true;
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
			}
		}
		/// <summary>
		/// Returns true when every stored line (`GetMID` &gt; 0) has a delivered quantity equal to
		/// its quantity. Lines with `GetMID` ≤ 0 are ignored, and an empty grid gives true. Any
		/// exception, including a null grid, returns false.
		/// </summary>
		private bool QtyCheckedData()
		{
			bool result = false;
			int isValid = 0;
			try
			{
				foreach (VisMatMoves MyItemDetails in _viewModel.UserGridList)
				{
					if (MyItemDetails.GetMID > 0 && MyItemDetails.QtyDelivery != MyItemDetails.GetQuant)
					{
						result = false;
						isValid = 1;
						break;
					}
				}
				result = isValid == 0 ? true : false;
				return result;
			}
			catch (Exception ex)
			{
				return result;
			}
		}

	}
}
