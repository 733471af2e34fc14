/*
 * Builds the serial list page in code: it creates and names its controls, adds value converters as
 * page resources and adds two secondary toolbar items. It then lays out a scrolling, wrapping tile
 * menu with a hidden side panel of filters over it. Each tile is built by MainMenuTemplateLoader,
 * which reads a converter from the page resources, so the resources are added before the menu
 * template is attached. The filter pickers and date pickers bind to paths on the page's binding
 * context, and the helper methods place each filter in a two-column grid.
 */
namespace lanreTor.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using lanreTor.Extensions;
    using lanreTor.Helpers;


    public partial class SerialListPage : global::Xamarin.Forms.ContentPage {

        private FlexLayout MainMenuLayout;
        private StackLayout SidePanel1;
        private Picker StcList;
        private Picker ItemNameList;
        private DatePicker fDate;
        private DatePicker tDate;
        private Label lblSerial;
        private Entry txtSerial;
        private Picker TypeList;
        private CheckBox chkPrz20;
        private CheckBox chkPrz21;
        private CheckBox chkPrz22;
        private CheckBox chkPrz23;
        private CheckBox chkPrz42;
        private CheckBox chkPrz43;
        private CheckBox chkPrz31;
        private CheckBox chkPrz36;
        private CheckBox chkPrz37;

        /// <summary>
        /// Creates every named control first so the name scope, layout code and template loader all
        /// refer to the same instances; the filter grid gets 15 auto rows, one for each of rows 0
        /// to 14 used below.
        /// </summary>
        private void InitializeComponent() {
            MainMenuLayout = new FlexLayout();
            SidePanel1 = new StackLayout();
            StcList = new Picker();
            ItemNameList = new Picker();
            fDate = new DatePicker();
            tDate = new DatePicker();
            lblSerial = new Label();
            txtSerial = new Entry();
            TypeList = new Picker();
            chkPrz20 = new CheckBox();
            chkPrz21 = new CheckBox();
            chkPrz22 = new CheckBox();
            chkPrz23 = new CheckBox();
            chkPrz42 = new CheckBox();
            chkPrz43 = new CheckBox();
            chkPrz31 = new CheckBox();
            chkPrz36 = new CheckBox();
            chkPrz37 = new CheckBox();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElement(nameScope, "MainMenuLayout", MainMenuLayout);
            RegisterElement(nameScope, "SidePanel1", SidePanel1);
            RegisterElement(nameScope, "StcList", StcList);
            RegisterElement(nameScope, "ItemNameList", ItemNameList);
            RegisterElement(nameScope, "fDate", fDate);
            RegisterElement(nameScope, "tDate", tDate);
            RegisterElement(nameScope, "lblSerial", lblSerial);
            RegisterElement(nameScope, "txtSerial", txtSerial);
            RegisterElement(nameScope, "TypeList", TypeList);
            RegisterElement(nameScope, "chkPrz20", chkPrz20);
            RegisterElement(nameScope, "chkPrz21", chkPrz21);
            RegisterElement(nameScope, "chkPrz22", chkPrz22);
            RegisterElement(nameScope, "chkPrz23", chkPrz23);
            RegisterElement(nameScope, "chkPrz42", chkPrz42);
            RegisterElement(nameScope, "chkPrz43", chkPrz43);
            RegisterElement(nameScope, "chkPrz31", chkPrz31);
            RegisterElement(nameScope, "chkPrz36", chkPrz36);
            RegisterElement(nameScope, "chkPrz37", chkPrz37);

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("Base64ToImageConverter", new ConverterBase64ImageSource());
            resources.Add("IntToBoolTextConverter", new global::lanreTor.Helpers.IntToBoolTextConverter());
            resources.Add("IntToColorConverter", new global::lanreTor.Helpers.IntToColorConverter());
            resources.Add("IntToBoolVisibilityConverter", new global::lanreTor.Helpers.IntToBoolVisibilityConverter());
            resources.Add("IntToBoolConverter", new global::lanreTor.Helpers.IntToBoolConverter());

            var refreshItem = new ToolbarItem();
            refreshItem.Name = "MenuNew";
            refreshItem.Order = ToolbarItemOrder.Secondary;
            refreshItem.SetValue(MenuItem.IconProperty, new FileImageSource { File = "refresh0.png" });
            refreshItem.Clicked += OnRefreshClicked;
            refreshItem.Text = Translate("Refresh");
            refreshItem.Priority = 0;
            ToolbarItems.Add(refreshItem);

            var sidePanelItem = new ToolbarItem();
            sidePanelItem.Name = "MenuNew";
            sidePanelItem.Order = ToolbarItemOrder.Secondary;
            sidePanelItem.Clicked += OnOpenSideClicked;
            sidePanelItem.Text = "☰";
            sidePanelItem.Priority = 0;
            ToolbarItems.Add(sidePanelItem);

            var rootLayout = new AbsoluteLayout();

            var menuScroll = new ScrollView {
                Orientation = ScrollOrientation.Vertical,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2),
                BackgroundColor = Color.Gainsboro
            };
            AbsoluteLayout.SetLayoutBounds(menuScroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(menuScroll, AbsoluteLayoutFlags.All);

            MainMenuLayout.Direction = FlexDirection.Row;
            MainMenuLayout.Wrap = FlexWrap.Wrap;
            MainMenuLayout.JustifyContent = FlexJustify.Start;
            MainMenuLayout.AlignItems = FlexAlignItems.Start;

            var menuTemplate = new DataTemplate();
            var templateLoader = new MainMenuTemplateLoader();
            templateLoader.parentValues = new object[] { menuTemplate, MainMenuLayout, menuScroll, rootLayout, this };
            templateLoader.root = this;
            ((IDataTemplate)menuTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(MainMenuLayout, menuTemplate);

            menuScroll.Content = MainMenuLayout;
            rootLayout.Children.Add(menuScroll);

            SidePanel1.BackgroundColor = Color.LightGray;
            SidePanel1.WidthRequest = 280;
            SidePanel1.IsVisible = false;
            AbsoluteLayout.SetLayoutBounds(SidePanel1, new Rectangle(0, 0, 250, 1));
            AbsoluteLayout.SetLayoutFlags(SidePanel1, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

            var panelFrame = new Frame {
                BorderColor = Color.Black,
                HasShadow = true
            };
            var panelScroll = new ScrollView();
            var panelStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            var filterGrid = new Grid();
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int i = 0; i < 15; i++) {
                filterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            AddLabel(filterGrid, new Label(), 0, "Stock", true);
            SetupPicker(StcList, 0, "Stock", "stocks", "FullName", "Wid");
            filterGrid.Children.Add(StcList);

            AddLabel(filterGrid, new Label(), 1, "Item", true);
            SetupPicker(ItemNameList, 1, "Select Item", "ItemList", "FullName", "lstItemsPOSData");
            filterGrid.Children.Add(ItemNameList);

            AddLabel(filterGrid, new Label(), 2, "FromDate", false);
            SetupDatePicker(fDate, 2);
            filterGrid.Children.Add(fDate);

            AddLabel(filterGrid, new Label(), 3, "ToDate", false);
            SetupDatePicker(tDate, 3);
            filterGrid.Children.Add(tDate);

            AddLabel(filterGrid, lblSerial, 4, "Serial", true);
            Grid.SetRow(txtSerial, 4);
            Grid.SetColumn(txtSerial, 1);
            txtSerial.TextColor = Color.Black;
            txtSerial.Text = "";
            txtSerial.PlaceholderColor = Color.LightGray;
            txtSerial.Keyboard = Keyboard.Text;
            filterGrid.Children.Add(txtSerial);

            AddLabel(filterGrid, new Label(), 5, "Type", true);
            SetupPicker(TypeList, 5, "Type", "iType", "Text", "Id");
            filterGrid.Children.Add(TypeList);

            AddCheckRow(filterGrid, 6, chkPrz20, "Purchase");
            AddCheckRow(filterGrid, 7, chkPrz21, "Purchasesreturn");
            AddCheckRow(filterGrid, 8, chkPrz22, "Sale");
            AddCheckRow(filterGrid, 9, chkPrz23, "Sale Return");
            AddCheckRow(filterGrid, 10, chkPrz42, "Receiveissue");
            AddCheckRow(filterGrid, 11, chkPrz43, "deliverissue");
            AddCheckRow(filterGrid, 12, chkPrz31, "Transfer");
            AddCheckRow(filterGrid, 13, chkPrz36, "PurchaseOrder");
            AddCheckRow(filterGrid, 14, chkPrz37, "SaleOrder");

            panelStack.Children.Add(filterGrid);
            panelScroll.Content = panelStack;
            panelFrame.Content = panelScroll;
            SidePanel1.Children.Add(panelFrame);
            rootLayout.Children.Add(SidePanel1);

            Content = rootLayout;
        }

        /// <summary>
        /// Registers the element under its name and sets StyleId to that name only when StyleId is
        /// still null, so a StyleId set earlier is kept.
        /// </summary>
        private static void RegisterElement(INameScope nameScope, string name, Element element) {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null) {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Runs the TranslateExtension directly with a null service provider and casts the result
        /// to a string.
        /// </summary>
        private static string Translate(string text) {
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        /// <summary>
        /// Puts the label in column 0 of the row; with blackText false the label keeps its default
        /// colour, as the two date labels do.
        /// </summary>
        private static void AddLabel(Grid grid, Label label, int row, string text, bool blackText) {
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            label.Text = Translate(text);
            if (blackText) {
                label.TextColor = Color.Black;
            }
            grid.Children.Add(label);
        }

        /// <summary>
        /// Puts the picker in column 1, takes its items from itemsPath, shows displayPath of each
        /// item and binds the selection two-way to selectedPath. For example, TypeList lists iType,
        /// shows each Text and writes the selection to Id.
        /// </summary>
        private static void SetupPicker(Picker picker, int row, string title, string itemsPath, string displayPath, string selectedPath) {
            Grid.SetRow(picker, row);
            Grid.SetColumn(picker, 1);
            picker.TextColor = Color.Black;
            picker.Title = Translate(title);
            picker.TitleColor = Color.LightGray;
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
            picker.ItemDisplayBinding = new Binding(displayPath);
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath, BindingMode.TwoWay));
            picker.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Picker));
        }

        /// <summary>
        /// Both date pickers bind Date to the same PayDate path; format "d" is the current
        /// culture's short date pattern.
        /// </summary>
        private static void SetupDatePicker(DatePicker datePicker, int row) {
            Grid.SetRow(datePicker, row);
            Grid.SetColumn(datePicker, 1);
            datePicker.TextColor = Color.Black;
            datePicker.SetBinding(DatePicker.DateProperty, new Binding("PayDate"));
            datePicker.Format = "d";
        }

        /// <summary>
        /// Spans both grid columns and sets the box to checked, so every document-type filter
        /// starts selected.
        /// </summary>
        private static void AddCheckRow(Grid grid, int row, CheckBox checkBox, string text) {
            var rowLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            Grid.SetRow(rowLayout, row);
            Grid.SetColumn(rowLayout, 0);
            Grid.SetColumnSpan(rowLayout, 2);
            checkBox.IsChecked = true;
            rowLayout.Children.Add(checkBox);
            rowLayout.Children.Add(new Label {
                Text = Translate(text),
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            });
            grid.Children.Add(rowLayout);
        }

        /// <summary>
        /// Builds one card of the tile menu for a serial movement row: picture, serial, item,
        /// document type, date, store, quantity and price. Tapping the card goes to OnItemTapped
        /// with the row as the parameter.
        /// </summary>
        private sealed class MainMenuTemplateLoader
        {
            internal object[] parentValues;
            internal SerialListPage root;

            /// <summary>
            /// Called once for each item the template generates, so every tile gets new controls
            /// whose bindings resolve against that item; the image goes through the page's base64
            /// converter.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var image = new Image { HeightRequest = 120, Aspect = Aspect.AspectFit };
                image.SetBinding(Image.SourceProperty, new Binding("Image", converter: (IValueConverter)root.Resources["Base64ToImageConverter"]));

                var details = new StackLayout { Spacing = 2 };
                details.Children.Add(image);
                AddDetail(details, "Serial", "Serial");
                AddDetail(details, "Item", "MidTxt");
                AddDetail(details, "Type", "iTypeTxt");
                AddDetail(details, "Date", "Date");
                AddDetail(details, "Stock", "WidTxt");
                AddDetail(details, "Quantity", "Quant");
                AddDetail(details, "Price", "Price");

                var frame = new Frame {
                    CornerRadius = 8,
                    HasShadow = true,
                    BorderColor = Color.Black,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(5),
                    Margin = new Thickness(5),
                    Content = details
                };
                var tap = new TapGestureRecognizer();
                // The "." path passes the whole row object as the tap command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                tap.Tapped += root.OnItemTapped;
                frame.GestureRecognizers.Add(tap);
                return frame;
            }

            /// <summary>
            /// Adds a horizontal row holding the translated title with a colon and a bold value
            /// bound to path; for title "Price" and path "Price" it shows the translated "Price:"
            /// next to the bound price.
            /// </summary>
            private static void AddDetail(StackLayout details, string title, string path) {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                row.Children.Add(new Label { Text = Translate(title) + ":", TextColor = Color.Black });
                var value = new Label { TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
                value.SetBinding(Label.TextProperty, new Binding(path));
                row.Children.Add(value);
                details.Children.Add(row);
            }
        }
    }
}
