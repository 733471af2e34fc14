/*
 * Shows the serials held in the selected warehouse as a searchable list of cards. The list is
 * fetched from the web API and flattened so that each row of each returned model becomes one item.
 * Tapping a card sends that item to the API to toggle its block status, then reloads the list.
 * Search text filters the loaded items, and helper methods build each card in code, reading
 * converters from the page or application resources.
 */
using Acr.UserDialogs;
using lanreTor.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class SerialDashboardPage : ContentPage
    {
        /// <summary>
        /// Replaced wholesale by LoadData without a change notification, which is why the list
        /// view's ItemsSource is assigned directly wherever it changes.
        /// </summary>
        public ObservableCollection<SerialCodeModelView> LstSerialCode { get; set; }

        // Search text
        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;

                // Only null restores the full list; any other value, including an empty string,
                // builds a new filtered copy through ShowSearch, so LstSerialCode itself is never
                // altered by searching.
                lstSerials.ItemsSource = _searchText == null
                    ? LstSerialCode
                    : new ObservableCollection<SerialCodeModelView>(
                          LstSerialCode.Where(x => x.ShowSearch(_searchText)));
                // Echoes the value into the search box so the box and the filter stay in step when
                // SearchText is set from code.
                TxtSearch.Text = _searchText;
            }
        }

        public SerialDashboardPage()
        {
            InitializeComponent();
            // Making the page its own binding context lets XAML bindings reach page properties
            // such as SearchText.
            BindingContext = this;
            title.Text = MainPage.SelectedWarehouse + " Serial List";
            // Starts with an empty collection so the page has a non-null list before LoadData's
            // request completes.
            LstSerialCode = new ObservableCollection<SerialCodeModelView>();
            // Not awaited because LoadData is async void, so the constructor returns while the
            // request is still in progress.
            this.LoadData();
        }

        private async void LoadData()
        {
            UserDialogs.Instance.ShowLoading(Translator.Instance["LoadingData"]);
            var serialList = await MainPage.api.SelectObject<List<SerialModel>>($"/api/serial/WhsCode/{MainPage.SelectedWarehouse}");
            // Flattens parent models into one item per child row, copying the parent's Name onto
            // each. For example, two models with 3 and 2 rows give 5 items.
            LstSerialCode = new ObservableCollection<SerialCodeModelView>(
                serialList.SelectMany(parentItem => parentItem.Rows.Select(childItem =>
                    new SerialCodeModelView
                    {
                        Name = parentItem.Name,
                        Serial = childItem.Serial,
                        Price = childItem.Price,
                        AgentName = childItem.AgentName,
                        Phone = childItem.Phone,
                        Color = childItem.Color,
                        Size = childItem.Size,
                        Reserved = childItem.Reserved
                    })));
            // The ObservableCollection constructor has already copied the projected items, so
            // clearing the fetched list does not remove them.
            serialList.Clear();

            // Showing the unfiltered list and blanking the search box resets any earlier search
            // after each load.
            lstSerials.ItemsSource = LstSerialCode;
            TxtSearch.Text = "";
            UserDialogs.Instance.HideLoading();
        }

        private void lstSerial_OnChanged(object sender, ValueChangedEventArgs e)
        {
        }

        async void OnItemTapped(object sender, EventArgs e)
        {
            // The tap recognizer's CommandParameter is bound to the card's whole item, and its
            // string form is sent as the Id.
            var parameter = ((TappedEventArgs)e).Parameter.ToString();

            UserDialogs.Instance.ShowLoading(Translator.Instance["Updating"]);

            bool Chk = await MainPage.api.SelectObject<bool>($"/api/serial/UpdateBlockStatus?Id={parameter}");
            if (Chk)
            {
                UserDialogs.Instance.ShowSuccess(Translator.Instance["Success"]);
                // LoadData is not awaited, so the lines after this branch run as soon as it
                // reaches its first await, before the refreshed list arrives.
                this.LoadData();
            }
            else
            {
                UserDialogs.Instance.ShowError(Translator.Instance["FailedTryAgain"]);
            }
            // Runs on both success and failure, dropping any active search filter and showing the
            // full list again.
            lstSerials.ItemsSource = LstSerialCode;
            TxtSearch.Text = "";
            UserDialogs.Instance.HideLoading();
        }

        private async void BtnLogout_OnClicked(object sender, EventArgs e)
        {
            // Replacing the application's main page discards this page rather than pushing the
            // login page on top of it.
            App.Current.MainPage = new LoginPage();
        }

        // Card shown for each serial in the list
        private View CreateSerialItem()
        {
            // Looked up once and shared by the checkbox and the visibility binding below.
            var intToBoolConverter = FindConverter("IntToBoolConverter");

            var image = new Image
            {
                MinimumWidthRequest = 120,
                HeightRequest = 120,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit
            };
            // Binds to the item's Image property through a converter that may be null if the key
            // is not found in either resource dictionary.
            image.SetBinding(Image.SourceProperty, "Image", converter: FindConverter("Base64ToImageConverter"));

            var imageFrame = new Frame
            {
                Padding = new Thickness(5),
                BorderColor = Color.Gray,
                CornerRadius = 6,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 125,
                Content = image
            };
            // The image sits in the auto-height first row of the grid, and the details fill the
            // star-sized second row.
            Grid.SetRow(imageFrame, 0);

            var serialLabel = new Label { TextColor = Color.Black };
            var serialText = new FormattedString();
            var serialSpan = new Span();
            serialSpan.SetBinding(Span.TextProperty, "Serial");
            serialText.Spans.Add(serialSpan);
            // Together the spans render as, for example, "A1    --> [3]" for Serial "A1" and Rows
            // 3.
            serialText.Spans.Add(new Span { Text = "    --> [" });
            var rowsSpan = new Span();
            rowsSpan.SetBinding(Span.TextProperty, "Rows");
            serialText.Spans.Add(rowsSpan);
            serialText.Spans.Add(new Span { Text = "]" });
            serialLabel.FormattedText = serialText;

            // Disabled so the box only displays the converted IsBlocked value and cannot be
            // toggled by the user.
            var reservedBox = new CheckBox
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            reservedBox.SetBinding(CheckBox.IsCheckedProperty, "IsBlocked", converter: intToBoolConverter);

            var contactDetails = new StackLayout();
            // The agent and phone rows appear only when IsBlocked converts to true.
            contactDetails.SetBinding(VisualElement.IsVisibleProperty, "IsBlocked", converter: intToBoolConverter);
            contactDetails.Children.Add(CreateDetailRow("Agent", CreateBoundLabel("AgentName")));
            contactDetails.Children.Add(CreateDetailRow("Phone", CreateBoundLabel("Phone")));

            var details = new StackLayout();
            Grid.SetRow(details, 1);
            details.Children.Add(CreateDetailRow("Name", CreateBoundLabel("Name"), true));
            details.Children.Add(CreateDetailRow("Serial", serialLabel));
            details.Children.Add(CreateDetailRow("Price", CreateBoundLabel("Price")));
            details.Children.Add(CreateDetailRow("Color", CreateBoundLabel("Color")));
            details.Children.Add(CreateDetailRow("Size", CreateBoundLabel("Size")));
            details.Children.Add(CreateDetailRow("Reserved", reservedBox));
            details.Children.Add(contactDetails);

            var layout = new Grid
            {
                ColumnSpacing = 12,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            layout.Children.Add(imageFrame);
            layout.Children.Add(details);

            var itemFrame = new Frame
            {
                StyleId = "ItemFrame",
                CornerRadius = 10,
                WidthRequest = 250,
                Margin = new Thickness(10),
                Padding = new Thickness(8),
                BackgroundColor = Color.White,
                HasShadow = true,
                Content = layout
            };
            // Lets each 250-wide card stretch to use spare space on a FlexLayout line.
            FlexLayout.SetGrow(itemFrame, 1);

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnItemTapped;
            // Binding to "." passes the card's whole binding context, which OnItemTapped reads as
            // the tap parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            itemFrame.GestureRecognizers.Add(tapGesture);

            return itemFrame;
        }

        /// <summary>
        /// Lays out a translated caption in an 80-wide column, a 10-wide ": " separator, and the
        /// value in the remaining space.
        /// </summary>
        private static Grid CreateDetailRow(string captionKey, View value, bool isHeader = false)
        {
            var row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var caption = new Label
            {
                WidthRequest = 80,
                Text = Translator.Instance[captionKey],
                TextColor = Color.Black
            };
            // Header rows, such as the Name row, get a bold 18-point caption.
            if (isHeader)
            {
                caption.FontAttributes = FontAttributes.Bold;
                caption.FontSize = 18;
            }
            row.Children.Add(caption);

            var separator = new Label { Text = ": ", TextColor = Color.Black };
            Grid.SetColumn(separator, 1);
            row.Children.Add(separator);

            Grid.SetColumn(value, 2);
            row.Children.Add(value);

            return row;
        }

        private static Label CreateBoundLabel(string path)
        {
            var label = new Label { TextColor = Color.Black };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Checks the page resources first and falls back to application resources only when the
        /// page has no entry for the key. It returns null when the key is absent or the resource is
        /// not a converter.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            Application.Current.Resources.TryGetValue(key, out value);
            return value as IValueConverter;
        }
    }
}
