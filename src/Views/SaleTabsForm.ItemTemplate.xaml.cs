/*
 * Builds the sale item page in code. The constructor reads stored preferences and the current
 * culture to set the view model, sale property id, layout direction, printer choice, print
 * permission and font sizes. It then assigns the item list's template before calling the page's
 * read and load methods. CreateSaleItemTemplate builds one card per item with a picture, name,
 * tax, quantity, price and a price stepper, plus a section shown only while the item is expanded,
 * holding unit, conversion, discount, note and an add-to-cart button. The card's controls bind to
 * the row's item and are wired to the page's event handlers, and Place, Register, Translate and
 * FindConverter handle grid positions, per-cell names, captions and converter lookup.
 */
using lanreTor.Extensions;
using lanreTor.Helpers;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using System.Text.Json;

namespace lanreTor.Views
{
    public partial class SaleTabsForm : ContentPage
    {
        /// <summary>
        /// Order matters here: the XAML controls must exist before MyDate, MyTime and posBTN8 are
        /// touched, and the item template is assigned before any of the read and load calls run.
        /// </summary>
        public SaleTabsForm ()
		{
		    InitializeComponent ();
            // Sale invoice (type 22) of the user's sale property, as POSTakePage sets up its own.
            GetTp = 22;
            // The same POSViewModel instance is kept in _viewModel and set as the page's binding
            // context, so code using the field and the XAML bindings work on one object.
            BindingContext = _viewModel = new POSViewModel();
            // The user-specific sale property id wins, and SalePropId is read only when the first
            // value yields 0. For example, USalePropId "0" and SalePropId "7" give GetPropId 7.
            int getPid = clsDbase.ToInt32(Preferences.Get("USalePropId", "0"));
            if (getPid == 0) { getPid = clsDbase.ToInt32(Preferences.Get("SalePropId", "0")); }
            GetPropId = getPid;
            // Only the two-letter code "ar" switches the page to right-to-left and sets the shared
            // clsCommon.IsArabic flag. Every other language gives left-to-right.
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            clsCommon.IsArabic = lang == "ar";
            // The date and time pickers start at the moment the page is built.
            MyDate.Date = System.DateTime.Now;
            MyTime.Time = System.DateTime.Now.TimeOfDay;

            // The printer name falls back in two steps. A stored empty name is replaced by the
            // first entry of clsCommon.DeviceList when that list has any entries. If the name is
            // still null or empty, "InnerPrinter" is used, so SelectedDevice is never empty after
            // this block.
            SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
            if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0)) { SelectedDevice = clsCommon.DeviceList[0]; }
            if (string.IsNullOrEmpty(SelectedDevice)) { SelectedDevice = "InnerPrinter"; }
            _blueToothService = DependencyService.Get<Services.IBlueToothService>();
            // AllowPrint is the inverse of clsModule.PropUserBlockNewPrint, and posBTN8 is enabled
            // only when AllowPrint is true.
            AllowPrint = clsModule.PropUserBlockNewPrint ? false : true;
            posBTN8.IsEnabled = AllowPrint;

            // The template is set in code rather than XAML, so every row of itemListGrid gets the
            // card built by CreateSaleItemTemplate.
            itemListGrid.ItemTemplate = CreateSaleItemTemplate();
            ReadVisGridData();
            ReadSerialGridData();
            GetSessionInfo();
            LoadAllLists();
            // Bit 3 of "SLSSettingsOptions" turns off loading of the report header and footer.
            if (!System.Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & System.Convert.ToInt64(System.Math.Pow(2, 3))))
                ReadReportData();
            // Passes SLSLblStyleSize first and SLSFontSize second. Both are stored as strings and
            // default to "16" when never saved.
            SetLabelsFontSize(clsCommon.ToDouble(Preferences.Get("SLSLblStyleSize", "16")), clsCommon.ToDouble(Preferences.Get("SLSFontSize", "16")));
	    }

        /// <summary>
        /// Returns a DataTemplate whose factory builds a fresh cell each time the list needs one,
        /// so every control, handler subscription and name below exists once per cell. Each cell
        /// gets its own NameScope, so names such as ItemTax or PrzSlider repeat across cells
        /// without clashing and resolve within that cell.
        /// </summary>
        private DataTemplate CreateSaleItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                var scope = new NameScope();
                NameScope.SetNameScope(cell, scope);

                var frame = new Frame
                {
                    Margin = new Thickness(5),
                    BorderColor = Color.LightGray,
                    HasShadow = true
                };

                var mainGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // Main grid rows hold the picture (row 0), the name at a fixed 40 units (row 1),
                // the detail grid (row 2) and the expandable section (row 3). The two equal star
                // columns are spanned by every child.
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

                // Picture
                var itemImage = new Image
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 140
                };
                // The picture's Image value passes through the Base64ToImageConverter resource. If
                // no such converter is found, the binding gets a null converter and uses the value
                // as is.
                Place(itemImage, 0, 0, 2);
                itemImage.SetBinding(Image.SourceProperty, new Binding("Image", converter: FindConverter("Base64ToImageConverter")));
                mainGrid.Children.Add(itemImage);

                // Name
                var nameLabel = new Label();
                Place(nameLabel, 1, 0, 2);
                nameLabel.SetBinding(Label.TextProperty, "FullName");
                nameLabel.LineBreakMode = LineBreakMode.WordWrap;
                nameLabel.TextColor = Color.Black;
                nameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                nameLabel.FontAttributes = FontAttributes.Bold;
                mainGrid.Children.Add(nameLabel);

                // Tax, quantity and price
                var detailGrid = new Grid();
                // The detail grid is 2x2: tax top-left, quantity top-right, price bottom-left and
                // the price stepper bottom-right. The bottom row is fixed at 70 units.
                Place(detailGrid, 2, 0, 2);
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });

                var taxStack = new StackLayout();
                Place(taxStack, 0, 0);
                // Tax is hidden as a group, since the stack, its label and its entry all follow
                // the item's VisItemsP1.
                taxStack.SetBinding(VisualElement.IsVisibleProperty, "VisItemsP1");

                var taxLabel = new Label();
                Register(scope, "posLabel4", taxLabel);
                taxLabel.SetBinding(VisualElement.IsVisibleProperty, "VisItemsP1");
                taxLabel.Text = Translate("Tax");
                taxLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
                taxLabel.SetBinding(Label.FontSizeProperty, "labelStyle");
                taxStack.Children.Add(taxLabel);

                var taxEntry = new Entry();
                Register(scope, "ItemTax", taxEntry);
                taxEntry.SetBinding(VisualElement.IsVisibleProperty, "VisItemsP1");
                taxEntry.TextColor = Color.Black;
                // The tax entry is read-only and only shows the item's Tax; its placeholder
                // appears when Tax is empty.
                taxEntry.IsReadOnly = true;
                taxEntry.SetBinding(Entry.TextProperty, "Tax");
                taxEntry.PlaceholderColor = Color.LightGray;
                taxEntry.Placeholder = Translate("Enter Price");
                taxEntry.Keyboard = Keyboard.Numeric;
                taxEntry.MaxLength = 8;
                taxEntry.SetBinding(Entry.FontSizeProperty, "labelStyle");
                taxEntry.FontAttributes = FontAttributes.Bold;
                taxStack.Children.Add(taxEntry);
                detailGrid.Children.Add(taxStack);

                var quantityStack = new StackLayout();
                Place(quantityStack, 0, 1);

                var quantityLabel = new Label();
                Register(scope, "posLabel2", quantityLabel);
                Place(quantityLabel, 0, 1);
                quantityLabel.Text = Translate("Quantity");
                quantityLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
                quantityLabel.SetBinding(Label.FontSizeProperty, "labelStyle");
                quantityStack.Children.Add(quantityLabel);

                var quantityEntry = new Entry();
                Register(scope, "ItemQtyList", quantityEntry);
                Place(quantityEntry, 1, 1);
                quantityEntry.TextColor = Color.Black;
                // The quantity text binds to the item's GetQty, and focusing this entry raises
                // ItemQty_Focused.
                quantityEntry.SetBinding(Entry.TextProperty, "GetQty");
                quantityEntry.PlaceholderColor = Color.LightGray;
                quantityEntry.Focused += ItemQty_Focused;
                quantityEntry.Placeholder = Translate("Enter Quantity");
                quantityEntry.Keyboard = Keyboard.Text;
                quantityEntry.SetBinding(Entry.FontSizeProperty, "labelStyle");
                quantityEntry.FontAttributes = FontAttributes.Bold;
                quantityStack.Children.Add(quantityEntry);
                detailGrid.Children.Add(quantityStack);

                var priceStack = new StackLayout();
                Place(priceStack, 1, 0);

                var priceLabel = new Label();
                Register(scope, "posLabel3", priceLabel);
                Place(priceLabel, 0, 0);
                priceLabel.Text = Translate("Price");
                priceLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
                priceLabel.SetBinding(Label.FontSizeProperty, "labelStyle");
                priceStack.Children.Add(priceLabel);

                var priceEntry = new Entry();
                Register(scope, "ItemPrice", priceEntry);
                Place(priceEntry, 1, 0);
                priceEntry.TextColor = Color.Black;
                priceEntry.SetBinding(Entry.TextProperty, "Price");
                priceEntry.PlaceholderColor = Color.LightGray;
                priceEntry.Focused += ItemPrice_Focused;
                // The price entry is disabled, so it only displays the bound Price.
                priceEntry.IsEnabled = false;
                priceEntry.Placeholder = Translate("Enter Price");
                priceEntry.Keyboard = Keyboard.Text;
                priceEntry.MaxLength = 8;
                priceEntry.SetBinding(Entry.FontSizeProperty, "labelStyle");
                priceEntry.FontAttributes = FontAttributes.Bold;
                priceStack.Children.Add(priceEntry);
                detailGrid.Children.Add(priceStack);

                // Price stepper
                var priceStepperStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Place(priceStepperStack, 1, 1);

                var priceStepperGrid = new Grid
                {
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 40
                };
                // Stepper block layout: row 0 holds the minus button, value entry and plus button
                // in columns weighted 45:60:45. Row 1 holds the stepper across all three columns,
                // and both rows are 40 units high.
                priceStepperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
                priceStepperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
                priceStepperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
                priceStepperGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                priceStepperGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var priceStepper = new Stepper();
                Register(scope, "PrzSlider", priceStepper);

                var priceDecrementButton = new Button { Text = "-" };
                // Names are used as they stand: labelPrzValAdd is the "-" button and
                // labelPrzValDel is the "+" button.
                Register(scope, "labelPrzValAdd", priceDecrementButton);
                Place(priceDecrementButton, 0, 0);
                // Binding CommandParameter to "." hands the row's own item to the button, so the
                // click handler can read which item it belongs to.
                priceDecrementButton.SetBinding(Button.CommandParameterProperty, ".");
                priceDecrementButton.Clicked += OnDecrementClicked;
                // All three price controls follow the item's AllowPrz flag. The value entry gets
                // it indirectly, through the stepper's IsEnabled.
                priceDecrementButton.SetBinding(VisualElement.IsEnabledProperty, "AllowPrz");
                priceStepperGrid.Children.Add(priceDecrementButton);

                var priceValueEntry = new Entry();
                Register(scope, "labelPrzVal", priceValueEntry);
                Place(priceValueEntry, 0, 1);
                priceValueEntry.HorizontalTextAlignment = TextAlignment.Center;
                priceValueEntry.Keyboard = Keyboard.Text;
                priceValueEntry.IsReadOnly = false;
                priceValueEntry.TextColor = Color.Blue;
                priceValueEntry.SetBinding(Entry.TextProperty, "Value");
                priceValueEntry.FontSize = 18;
                priceValueEntry.PlaceholderColor = Color.LightGray;
                // With the stepper as its BindingContext, this entry's Value and IsEnabled
                // bindings read the stepper rather than the item. The entry therefore mirrors the
                // stepper's current value and is enabled exactly when the stepper is. Text changes
                // raise OnPrzValChanged.
                priceValueEntry.BindingContext = priceStepper;
                priceValueEntry.TextChanged += OnPrzValChanged;
                priceValueEntry.Focused += PrzVal_Focused;
                priceValueEntry.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
                priceStepperGrid.Children.Add(priceValueEntry);

                var priceIncrementButton = new Button { Text = "+" };
                Register(scope, "labelPrzValDel", priceIncrementButton);
                Place(priceIncrementButton, 0, 2);
                priceIncrementButton.SetBinding(Button.CommandParameterProperty, ".");
                priceIncrementButton.Clicked += OnIncrementClicked;
                priceIncrementButton.SetBinding(VisualElement.IsEnabledProperty, "AllowPrz");
                priceStepperGrid.Children.Add(priceIncrementButton);

                Place(priceStepper, 1, 0, 3);
                priceStepper.SetBinding(VisualElement.IsEnabledProperty, "AllowPrz");
                // Stepper clamps Value to its Minimum and Maximum, and its default Maximum is 100,
                // so Maximum is raised here. Without it, a ListPrice of 250 would show as 100.
                // Minimum follows the item's PrzScoreMin, so lower values are lifted to it.
                priceStepper.Maximum = double.MaxValue;
                priceStepper.SetBinding(Stepper.ValueProperty, "ListPrice");
                priceStepper.SetBinding(Stepper.MinimumProperty, "PrzScoreMin");
                priceStepper.Increment = 1;
                // ListPrzSlider_ValueChanged runs on every Value change, including ones that come
                // from the ListPrice binding.
                priceStepper.ValueChanged += ListPrzSlider_ValueChanged;
                priceStepperGrid.Children.Add(priceStepper);

                priceStepperStack.Children.Add(priceStepperGrid);
                detailGrid.Children.Add(priceStepperStack);
                mainGrid.Children.Add(detailGrid);

                // Expandable part
                var extraGrid = new Grid();
                Register(scope, "ListExtTab", extraGrid);
                Place(extraGrid, 3, 0, 2);
                // The expandable section shows only while the item's IsExpanded is true. Its
                // controls sit in rows 2 to 8 of nine Auto rows, and Auto rows without children
                // take no height.
                extraGrid.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
                extraGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                extraGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                for (int row = 0; row < 9; row++)
                {
                    extraGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var unitLabel = new Label();
                Register(scope, "posLabel1", unitLabel);
                Place(unitLabel, 2, 0);
                unitLabel.Text = Translate("Unit");
                unitLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
                unitLabel.SetBinding(Label.FontSizeProperty, "labelStyle");
                extraGrid.Children.Add(unitLabel);

                var unitPicker = new Picker();
                Register(scope, "lstItemsUnits", unitPicker);
                Place(unitPicker, 3, 0);
                unitPicker.Title = Translate("Select Unit");
                unitPicker.TitleColor = Color.LightGray;
                unitPicker.TextColor = Color.Black;
                unitPicker.WidthRequest = 380;
                unitPicker.SetBinding(VisualElement.IsEnabledProperty, "lstItemsPOSEnabled");
                unitPicker.SetBinding(Picker.ItemsSourceProperty, "UnitList");
                unitPicker.ItemDisplayBinding = new Binding("uANa");
                // The unit picker lists the item's UnitList and displays each entry's uANa. The
                // chosen entry is written back to lstItemUnitsPOSData through the TwoWay binding,
                // and OnUnitItemListSelectedCommand also runs on each index change.
                unitPicker.SetBinding(Picker.SelectedItemProperty, "lstItemUnitsPOSData", BindingMode.TwoWay);
                unitPicker.SelectedIndexChanged += OnUnitItemListSelectedCommand;
                unitPicker.SetBinding(Picker.FontSizeProperty, "Font_Size");
                unitPicker.FontAttributes = FontAttributes.Bold;
                extraGrid.Children.Add(unitPicker);

                var conversionLabel = new Label();
                Register(scope, "posLabel15", conversionLabel);
                Place(conversionLabel, 2, 1);
                conversionLabel.SetBinding(VisualElement.IsVisibleProperty, "VisItemsP1");
                conversionLabel.Text = Translate("Conversion");
                conversionLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
                conversionLabel.SetBinding(Label.FontSizeProperty, "labelStyle");
                extraGrid.Children.Add(conversionLabel);

                var conversionEntry = new Entry();
                Register(scope, "ItemConversion", conversionEntry);
                Place(conversionEntry, 3, 1);
                conversionEntry.SetBinding(VisualElement.IsVisibleProperty, "VisItemsP1");
                conversionEntry.TextColor = Color.Black;
                // The conversion entry is not bound: it always starts at "1" and is read-only.
                conversionEntry.Text = "1";
                conversionEntry.PlaceholderColor = Color.LightGray;
                conversionEntry.Keyboard = Keyboard.Numeric;
                conversionEntry.SetBinding(Entry.FontSizeProperty, "labelStyle");
                conversionEntry.FontAttributes = FontAttributes.Bold;
                conversionEntry.IsReadOnly = true;
                extraGrid.Children.Add(conversionEntry);

                var discountLabel = new Label();
                Register(scope, "posLabeDis", discountLabel);
                Place(discountLabel, 4, 0);
                discountLabel.SetBinding(VisualElement.IsVisibleProperty, "VisItemsP1");
                discountLabel.Text = Translate("Discount");
                discountLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
                discountLabel.SetBinding(Label.FontSizeProperty, "labelStyle");
                extraGrid.Children.Add(discountLabel);

                var discountEntry = new Entry();
                Register(scope, "ItemRowDis", discountEntry);
                Place(discountEntry, 5, 0);
                discountEntry.SetBinding(VisualElement.IsVisibleProperty, "VisItemsP1");
                discountEntry.TextColor = Color.Black;
                discountEntry.IsReadOnly = true;
                // This entry and the discount stepper both bind GetSaleDis, so they show the same
                // item value. The entry itself is disabled and read-only.
                discountEntry.SetBinding(Entry.TextProperty, "GetSaleDis");
                discountEntry.PlaceholderColor = Color.LightGray;
                discountEntry.Placeholder = Translate("Item discount %");
                discountEntry.IsEnabled = false;
                discountEntry.Keyboard = Keyboard.Numeric;
                discountEntry.MaxLength = 8;
                discountEntry.SetBinding(Entry.FontSizeProperty, "labelStyle");
                discountEntry.FontAttributes = FontAttributes.Bold;
                extraGrid.Children.Add(discountEntry);

                // Discount stepper
                var discountStepperStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Place(discountStepperStack, 4, 1);

                var discountStepperGrid = new Grid
                {
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 40
                };
                // This grid has no row definitions, so its three children are placed by column
                // only, in the same 45:60:45 proportions as the price block.
                discountStepperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
                discountStepperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
                discountStepperGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });

                var discountStepper = new Stepper();
                Register(scope, "DisSlider", discountStepper);

                var discountDecrementButton = new Button { Text = "-" };
                Register(scope, "labelDisValAdd", discountDecrementButton);
                Grid.SetColumn(discountDecrementButton, 0);
                // Unlike the price buttons, the discount buttons have no CommandParameter binding,
                // so their handlers receive no item through it.
                discountDecrementButton.Clicked += OnDisDecrementClicked;
                discountDecrementButton.SetBinding(VisualElement.IsEnabledProperty, "AllowDis");
                discountStepperGrid.Children.Add(discountDecrementButton);

                var discountValueEntry = new Entry();
                Register(scope, "labelDisVal", discountValueEntry);
                Grid.SetColumn(discountValueEntry, 1);
                discountValueEntry.HorizontalTextAlignment = TextAlignment.Center;
                discountValueEntry.Keyboard = Keyboard.Text;
                discountValueEntry.IsReadOnly = false;
                discountValueEntry.TextColor = Color.Blue;
                discountValueEntry.SetBinding(Entry.TextProperty, "Value");
                discountValueEntry.FontSize = 18;
                discountValueEntry.PlaceholderColor = Color.LightGray;
                // Same pattern as the price value entry: bound to DisSlider, so it mirrors that
                // stepper's Value and enabled state. Text changes raise OnDisValChanged.
                discountValueEntry.BindingContext = discountStepper;
                discountValueEntry.TextChanged += OnDisValChanged;
                discountValueEntry.Focused += DisVal_Focused;
                discountValueEntry.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
                discountStepperGrid.Children.Add(discountValueEntry);

                var discountIncrementButton = new Button { Text = "+" };
                Register(scope, "labelDisValDel", discountIncrementButton);
                Grid.SetColumn(discountIncrementButton, 2);
                discountIncrementButton.Clicked += OnDisIncrementClicked;
                discountIncrementButton.SetBinding(VisualElement.IsEnabledProperty, "AllowDis");
                discountStepperGrid.Children.Add(discountIncrementButton);

                discountStepperStack.Children.Add(discountStepperGrid);
                extraGrid.Children.Add(discountStepperStack);

                // The discount stepper sits in the extra grid directly under its button block, not
                // inside it. Maximum keeps the Stepper default of 100, so with Minimum 0 a
                // GetSaleDis of 120 is shown as 100.
                Place(discountStepper, 5, 1);
                discountStepper.SetBinding(VisualElement.IsEnabledProperty, "AllowDis");
                discountStepper.SetBinding(Stepper.ValueProperty, "GetSaleDis");
                discountStepper.Minimum = 0;
                discountStepper.Increment = 1;
                extraGrid.Children.Add(discountStepper);

                // Note
                var noteLabel = new Label();
                Place(noteLabel, 6, 0, 2);
                noteLabel.TextColor = Color.Black;
                noteLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
                noteLabel.Text = Translate("Note");
                extraGrid.Children.Add(noteLabel);

                var noteEditor = new Editor();
                Register(scope, "MyNote", noteEditor);
                Place(noteEditor, 7, 0, 2);
                noteEditor.AutoSize = EditorAutoSizeOption.TextChanges;
                // The note editor binds the item's InvNote, and AutoSize lets it resize as the
                // text changes.
                noteEditor.SetBinding(Editor.TextProperty, "InvNote");
                noteEditor.HeightRequest = 60;
                noteEditor.TextColor = Color.Black;
                noteEditor.Margin = new Thickness(0);
                extraGrid.Children.Add(noteEditor);

                var addToCartButton = new Button();
                Register(scope, "btnAddToCart", addToCartButton);
                Place(addToCartButton, 8, 0, 2);
                addToCartButton.Text = "Add to cart";
                // Add to cart receives the row's item as CommandParameter and is handled by
                // OnAddItemToCartClicked.
                addToCartButton.SetBinding(Button.CommandParameterProperty, ".");
                addToCartButton.Clicked += OnAddItemToCartClicked;
                addToCartButton.HeightRequest = 40;
                addToCartButton.BackgroundColor = Color.DodgerBlue;
                extraGrid.Children.Add(addToCartButton);

                mainGrid.Children.Add(extraGrid);

                // The frame wraps the whole grid and becomes this cell's view, and the cell is
                // returned for one item of the list.
                frame.Content = mainGrid;
                cell.View = frame;
                return cell;
            });
        }

        /// <summary>
        /// Sets the Grid attached row, column and span, with span defaulting to 1. Because these
        /// are attached properties, they can be set before the view has a parent, and they only
        /// affect layout once the parent is a Grid.
        /// </summary>
        private static void Place(BindableObject view, int row, int column, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnSpan);
        }

        /// <summary>
        /// Adds the element to the cell's name scope under the given name. NameScope rejects a
        /// second registration of the same name, so names must be unique within one template.
        /// StyleId gets the same name only when none is set, so an existing StyleId is kept.
        /// </summary>
        private static void Register(INameScope scope, string name, Element element)
        {
            scope.RegisterName(name, element);
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Uses the XAML TranslateExtension from code: it creates the extension with the key as
        /// Text, calls ProvideValue with no service provider and casts the result to string.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Looks the key up in the page's resources first and the application's second, so a page
        /// entry hides an app entry. Returns null when neither has the key. If the page holds the
        /// key with a value that is not an IValueConverter, null is returned without checking the
        /// application dictionary.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value as IValueConverter;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }
            return null;
        }
    }
}
