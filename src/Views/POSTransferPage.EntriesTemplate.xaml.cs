/*
 * Code-behind for a stock transfer entry screen. The constructor wires the services and view
 * model, reads the transfer property, language, printer name, print permission and font sizes from
 * stored preferences, and sets up the list of transfer lines. Completed handlers on the entry
 * fields move focus along a fixed chain that ends at the add button, while text-changed handlers
 * tidy numeric input as it is typed. The transfer line list gets its row template built in code,
 * with helper methods supplying the column separators and bound labels.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Controls;
using lanreTor.ViewModels;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class POSTransferPage : ContentPage
    {
        public POSTransferPage()
        {
            InitializeComponent();
            // Stock transfer of the user's transfer property: view model, printer and cached
            // lists, as the other document screens set up theirs.
            appService = DependencyService.Get<lanreTor.Services.IMainService>();
            BindingContext = _viewModel = new POSTransferViewModel();
            // The id is stored as a string, and when nothing is stored the "0" default converts to
            // property id 0.
            GetPropId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("TransferPropId", "0"));
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // Only the two-letter code "ar" gives a right-to-left form, and the same test sets the
            // shared Arabic flag, so the layout and that flag always agree.
            visTransferForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            clsCommon.IsArabic = lang == "ar";
            // The date and time pickers start at the moment the page is built.
            MyDate.Date = DateTime.Now;
            MyTime.Time = DateTime.Now.TimeOfDay;

            SelectedDevice = Xamarin.Essentials.Preferences.Get("SLSPrinterName", "InnerPrinter");
            // Preferences.Get already returns "InnerPrinter" when the key is absent, so these
            // fallbacks only act when an empty name was stored: the first known device is
            // preferred, then "InnerPrinter".
            if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0)) { SelectedDevice = clsCommon.DeviceList[0]; }
            if (string.IsNullOrEmpty(SelectedDevice)) { SelectedDevice = "InnerPrinter"; }
            _blueToothService = DependencyService.Get<lanreTor.Services.IBlueToothService>();
            IsPrinting = 0;
            // Printing is allowed exactly when the user is not blocked from new prints, and the
            // print button's enabled state follows that value.
            AllowPrint = clsModule.PropUserBlockNewPrint ? false : true;
            posBTN8.IsEnabled = AllowPrint;

            // Rows of the transfer line list come from the code-built template below rather than
            // from XAML.
            lstUserItems.ItemTemplate = CreateTransferLineTemplate();
            LoadAllLists();
            // Bit 3 of "SLSSettingsOptions" turns off loading of the report header and footer.
            if (!Convert.ToBoolean(Xamarin.Essentials.Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 3))))
                ReadReportData();
            // Both sizes default to 16 when no preference is stored; the first is the label style
            // size and the second the general font size.
            SetLabelsFontSize(clsCommon.ToDouble(Xamarin.Essentials.Preferences.Get("SLSLblStyleSize", "16")), clsCommon.ToDouble(Xamarin.Essentials.Preferences.Get("SLSFontSize", "16")));
        }

        /// <summary>
        /// Each Completed handler hides the keyboard and moves focus to the next field, giving the
        /// order code, name, quantity, unit price, note, then the add button.
        /// </summary>
        private void ItemCode_OnCompleted(object sender, EventArgs e)
        {
            calroVan.PortableDependency.Instance().HideKeyboard();
            ItemName.Focus();
        }

        private void ItemName_OnCompleted(object sender, EventArgs e)
        {
            calroVan.PortableDependency.Instance().HideKeyboard();
            ItemQty.Focus();
        }

        private void ItemQty_OnCompleted(object sender, EventArgs e)
        {
            calroVan.PortableDependency.Instance().HideKeyboard();
            ItemUnitPrice.Focus();
        }

        private void ItemUnitPrice_OnCompleted(object sender, EventArgs e)
        {
            calroVan.PortableDependency.Instance().HideKeyboard();
            Note.Focus();
        }

        private void Note_OnCompleted(object sender, EventArgs e)
        {
            calroVan.PortableDependency.Instance().HideKeyboard();
            btnAddNew.Focus();
        }

        private void ItemQty_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var sWords = e.NewTextValue;
            if (sWords == null)
            {
                return;
            }
            // Drops one leading zero unless it starts a decimal, so "05" becomes "5" while "0.5"
            // stays. Setting Text raises this handler again, so "007" goes to "07" and then to
            // "7". A lone "." is cleared so the field never holds a bare point.
            if (sWords.StartsWith("0") && sWords.Length > 1 && sWords[1] != '.')
            {
                ItemQty.Text = sWords.Substring(1);
            }
            else if (sWords == ".")
            {
                ItemQty.Text = "";
            }
        }

        private void ItemUnitPrice_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var sWords = e.NewTextValue;
            if (sWords == null)
            {
                return;
            }
            // Same leading-zero and lone-point rules as the quantity field, applied to the unit
            // price.
            if (sWords.StartsWith("0") && sWords.Length > 1 && sWords[1] != '.')
            {
                ItemUnitPrice.Text = sWords.Substring(1);
            }
            else if (sWords == ".")
            {
                ItemUnitPrice.Text = "";
            }
        }

        private void Discount_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var sWords = e.NewTextValue;
            if (sWords == null)
            {
                return;
            }
            // Same leading-zero and lone-point rules, applied to the discount.
            if (sWords.StartsWith("0") && sWords.Length > 1 && sWords[1] != '.')
            {
                Discount.Text = sWords.Substring(1);
            }
            else if (sWords == ".")
            {
                Discount.Text = "";
            }
        }

        private void Grid_OnBindingContextChanged(object sender, EventArgs e)
        {

        }

        private void Cells_OnRendered(object sender, RenderedEventArgs e)
        {
            // The grid's enabled state follows whatever the render event reports.
            CellGrid.IsEnabled = e.IsEnabled;
        }

        // Row of the transfer line list on tablets.
        private static DataTemplate CreateTransferLineTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = 40 });

                // Twelve columns, of which only columns 1 to 5 have width: name 260, quantity,
                // delivered quantity and price 100 each, and the note filling the rest. Columns 0
                // and 6 to 11 are zero-width, so the header, unit, tax rate, price-includes-tax,
                // GetCu, item code and unit id labels placed there are bound but not seen.
                var columnWidths = new[]
                {
                    new GridLength(0), new GridLength(260), new GridLength(100), new GridLength(100), new GridLength(100),
                    GridLength.Star,
                    new GridLength(0), new GridLength(0), new GridLength(0), new GridLength(0), new GridLength(0), new GridLength(0)
                };
                foreach (var width in columnWidths)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
                }

                var bottomLine = new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                };
                // Spanning columns 0 to 5 draws the bottom rule under the visible columns only.
                Grid.SetColumnSpan(bottomLine, 6);
                grid.Children.Add(bottomLine, 0, 0);

                var header = new Label
                {
                    Padding = new Thickness(4, 0, 4, 0),
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    Text = ""
                };
                header.SetDynamicResource(VisualElement.StyleProperty, "headerTablet");
                grid.Children.Add(header, 0, 0);

                var widePadding = new Thickness(4, 0, 4, 0);
                var leftPadding = new Thickness(4, 0, 0, 0);

                // Each visible cell gets its separator first and its label on top in the same
                // cell; the separator's End alignment puts the grey line on the cell's right edge.
                grid.Children.Add(CreateColumnSeparator(), 1, 0);
                grid.Children.Add(CreateDetailLabel("GetItemName", widePadding, false), 1, 0);
                grid.Children.Add(CreateColumnSeparator(), 2, 0);
                grid.Children.Add(CreateDetailLabel("GetQuant", widePadding, true), 2, 0);
                grid.Children.Add(CreateColumnSeparator(), 3, 0);
                grid.Children.Add(CreateDetailLabel("QtyDelivery", widePadding, true), 3, 0);
                grid.Children.Add(CreateColumnSeparator(), 4, 0);
                grid.Children.Add(CreateDetailLabel("GetPrice", widePadding, true), 4, 0);
                grid.Children.Add(CreateColumnSeparator(), 5, 0);
                grid.Children.Add(CreateDetailLabel("GetNote", widePadding, false), 5, 0);
                grid.Children.Add(CreateColumnSeparator(), 6, 0);
                grid.Children.Add(CreateColumnSeparator(), 7, 0);
                grid.Children.Add(CreateColumnSeparator(), 8, 0);
                grid.Children.Add(CreateDetailLabel("ItemUnitId", leftPadding, false), 11, 0);
                grid.Children.Add(CreateDetailLabel("GetUnit", leftPadding, false), 6, 0);
                grid.Children.Add(CreateDetailLabel("GetTaxRate", leftPadding, false), 7, 0);
                grid.Children.Add(CreateDetailLabel("PriceIncludeTax", leftPadding, false), 8, 0);
                grid.Children.Add(CreateDetailLabel("GetCu", leftPadding, false), 9, 0);
                // The item code label uses the "ItemCode" style instead of the default detail
                // style.
                grid.Children.Add(CreateDetailLabel("ItemCode", leftPadding, false, "ItemCode"), 10, 0);

                return new ViewCell { View = grid };
            });
        }

        private static BoxView CreateColumnSeparator()
        {
            return new BoxView
            {
                BackgroundColor = Color.LightGray,
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.End
            };
        }

        /// <summary>
        /// Binds Text to the given path on the row's binding context and looks up the style as a
        /// dynamic resource, so a style defined or replaced later in the resources still applies.
        /// Centering is switched on for the quantity, delivered quantity and price columns.
        /// </summary>
        private static Label CreateDetailLabel(string path, Thickness padding, bool centered, string styleKey = "detailTablet")
        {
            var label = new Label
            {
                Padding = padding,
                VerticalOptions = LayoutOptions.Center
            };
            if (centered)
            {
                label.HorizontalOptions = LayoutOptions.Center;
            }
            label.SetBinding(Label.TextProperty, path);
            label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            return label;
        }
    }
}
