/*
 * Builds the voucher entry page in code: it registers a converter and styles as resources and sets
 * a new POSViewModel as the binding context. It then stacks number, date, time, customer, amount
 * and note fields with print and save buttons in a scrolling frame, and stores the controls in
 * fields.
 */
using lanreTor.Extensions;
using lanreTor.Helpers;
using lanreTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class POSTakePage : ContentPage
    {
        // The named controls the code-built page below assigns.
        private POSTakePage visTakeForm;
        private AbsoluteLayout invMainLayout;
        private Label voucherLabel1;
        private Label voucherLabel2;
        private Label voucherLabel3;
        private Label voucherLabel4;
        private Label voucherLabel5;
        private Entry MyNumber;
        private DatePicker MyDate;
        private TimePicker MyTime;
        private SearchBar CustomerCode;
        private Picker MyCustomerList;
        private Entry MyAmount;
        private Entry MyNote;
        private Button voucherBtn1;
        private Button voucherBtn2;

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("Base64ToImageConverter", new ConverterBase64ImageSource());

            var buttonStyle = new Style(typeof(Button)) { ApplyToDerivedTypes = true };
            buttonStyle.Setters.Add(new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold });
            buttonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            buttonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.SteelBlue });
            resources.Add("btn_Style", buttonStyle);

            var headerTabletStyle = new Style(typeof(Label)) { ApplyToDerivedTypes = true };
            headerTabletStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
            headerTabletStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            headerTabletStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            resources.Add("headerTablet", headerTabletStyle);

            var detailTabletStyle = new Style(typeof(Label)) { ApplyToDerivedTypes = true };
            detailTabletStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            detailTabletStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
            resources.Add("detailTablet", detailTabletStyle);

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Red });
            labelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            labelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            resources.Add("lbl_Style", labelStyle);

            BackgroundColor = Color.DarkGreen;
            Resources = resources;
            BindingContext = new POSViewModel();

            var newItem = new ToolbarItem
            {
                Name = "MenuNew",
                Order = ToolbarItemOrder.Primary,
                IconImageSource = "newIcon.png",
                Text = Translate("New"),
                Priority = 0
            };
            newItem.SetBinding(MenuItem.CommandProperty, "OnNewVoucherCommand");
            ToolbarItems.Add(newItem);

            var mainLayout = new AbsoluteLayout { BackgroundColor = Color.LightSteelBlue };
            var frame = new Frame
            {
                Padding = new Thickness(10),
                BorderColor = Color.LightGray,
                HasShadow = true
            };
            var scrollView = new ScrollView();
            var contentLayout = new StackLayout
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.SteelBlue
            };

            var numberLabel = new Label { TextColor = Color.Cyan };
            numberLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            numberLabel.Text = Translate("Number");
            contentLayout.Children.Add(numberLabel);

            var numberEntry = new Entry();
            numberEntry.SetBinding(Entry.TextProperty, "VoNumber");
            numberEntry.TextColor = Color.White;
            numberEntry.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            numberEntry.Keyboard = Keyboard.Numeric;
            contentLayout.Children.Add(numberEntry);

            var dateLabel = new Label { TextColor = Color.Cyan };
            dateLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            dateLabel.Text = Translate("Date");
            contentLayout.Children.Add(dateLabel);

            var datePicker = new DatePicker();
            datePicker.SetBinding(DatePicker.DateProperty, "VoDate");
            datePicker.TextColor = Color.White;
            datePicker.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            datePicker.Format = "d";
            contentLayout.Children.Add(datePicker);

            var timeLabel = new Label { TextColor = Color.Cyan };
            timeLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            timeLabel.Text = Translate("Time");
            contentLayout.Children.Add(timeLabel);

            var timePicker = new TimePicker();
            timePicker.SetBinding(TimePicker.TimeProperty, "VoTime");
            timePicker.TextColor = Color.White;
            timePicker.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            timePicker.Format = "HH:mm";
            contentLayout.Children.Add(timePicker);

            var customerLabel = new Label { TextColor = Color.Cyan };
            customerLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            customerLabel.Text = Translate("Customer");
            contentLayout.Children.Add(customerLabel);

            var searchLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 40
            };
            Grid.SetRow(searchLayout, 6);
            var searchGrid = new Grid();
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.5, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Star) });

            var customerSearch = new SearchBar
            {
                Text = "",
                Placeholder = Translate("Search account..."),
                CancelButtonColor = Color.Orange,
                PlaceholderColor = Color.Orange,
                TextColor = Color.Orange,
                TextTransform = TextTransform.Lowercase,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SearchBar)),
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetRow(customerSearch, 0);
            Grid.SetColumn(customerSearch, 0);
            customerSearch.TextChanged += OnSearchPressedCommand;
            searchGrid.Children.Add(customerSearch);
            searchLayout.Children.Add(searchGrid);
            contentLayout.Children.Add(searchLayout);

            var pickerLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 40
            };
            Grid.SetRow(pickerLayout, 7);
            var customerPicker = new Picker
            {
                TextColor = Color.Black,
                Title = Translate("Select Customer"),
                TitleColor = Color.Black
            };
            customerPicker.SetBinding(Picker.ItemsSourceProperty, "AccountsList");
            customerPicker.ItemDisplayBinding = new Binding("FullName");
            customerPicker.SetBinding(Picker.SelectedItemProperty, "CustomerListSelected");
            customerPicker.SelectedIndexChanged += OnCustomerChanged;
            customerPicker.SetBinding(Picker.FontSizeProperty, "labelStyle");
            customerPicker.FontAttributes = FontAttributes.Bold;
            pickerLayout.Children.Add(customerPicker);
            contentLayout.Children.Add(pickerLayout);

            var amountLabel = new Label { TextColor = Color.Cyan };
            amountLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            amountLabel.Text = Translate("Amount");
            contentLayout.Children.Add(amountLabel);

            var amountEntry = new Entry();
            amountEntry.SetBinding(Entry.TextProperty, "VoAmount");
            amountEntry.TextColor = Color.White;
            amountEntry.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            amountEntry.Keyboard = Keyboard.Text;
            amountEntry.TextChanged += DecimalEntry_TextChanged;
            amountEntry.Focused += MyAmount_Focused;
            contentLayout.Children.Add(amountEntry);

            var noteLabel = new Label { TextColor = Color.Cyan };
            noteLabel.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            noteLabel.Text = Translate("Note");
            contentLayout.Children.Add(noteLabel);

            var noteEntry = new Entry();
            noteEntry.SetBinding(Entry.TextProperty, "VoNote");
            noteEntry.TextColor = Color.White;
            noteEntry.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            contentLayout.Children.Add(noteEntry);

            var buttonLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 50
            };
            Grid.SetRow(buttonLayout, 8);
            var buttonGrid = new Grid();
            Grid.SetRow(buttonGrid, 0);

            var printGrid = new Grid
            {
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(printGrid, 0);
            var printButton = new Button
            {
                TextColor = Color.Black,
                BackgroundColor = Color.LightSteelBlue
            };
            printButton.SetDynamicResource(VisualElement.StyleProperty, "btn_Style");
            printButton.VerticalOptions = LayoutOptions.EndAndExpand;
            printButton.Text = Translate("Print");
            printButton.Clicked += voucherBtn2_Clicked;
            printGrid.Children.Add(printButton);
            buttonGrid.Children.Add(printGrid);

            var saveGrid = new Grid
            {
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(saveGrid, 1);
            var saveButton = new Button
            {
                TextColor = Color.Black,
                BackgroundColor = Color.LightSteelBlue
            };
            saveButton.SetDynamicResource(VisualElement.StyleProperty, "btn_Style");
            saveButton.VerticalOptions = LayoutOptions.EndAndExpand;
            saveButton.Text = Translate("Save");
            saveButton.Clicked += voucherBtn1_Clicked;
            saveGrid.Children.Add(saveButton);
            buttonGrid.Children.Add(saveGrid);

            buttonLayout.Children.Add(buttonGrid);
            contentLayout.Children.Add(buttonLayout);

            scrollView.Content = contentLayout;
            frame.Content = scrollView;
            mainLayout.Children.Add(frame);
            Content = mainLayout;

            visTakeForm = this;
            invMainLayout = mainLayout;
            voucherLabel1 = numberLabel;
            MyNumber = numberEntry;
            voucherLabel2 = dateLabel;
            MyDate = datePicker;
            voucherLabel3 = timeLabel;
            MyTime = timePicker;
            voucherLabel4 = customerLabel;
            CustomerCode = customerSearch;
            MyCustomerList = customerPicker;
            voucherLabel5 = amountLabel;
            MyAmount = amountEntry;
            MyNote = noteEntry;
            voucherBtn2 = printButton;
            voucherBtn1 = saveButton;
        }

        /// <summary>
        /// Gets the translated text by calling ProvideValue directly with a null service provider,
        /// and casts the result to string.
        /// </summary>
        private static string Translate(string text)
        {
            IMarkupExtension extension = new TranslateExtension { Text = text };
            return (string)extension.ProvideValue(null);
        }
    }
}
