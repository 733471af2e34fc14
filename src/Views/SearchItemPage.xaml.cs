/*
 * Builds the item search page in code: it registers shared styles, uses a POSViewModel as binding
 * context, and lays out a totals panel and a main grid holding the code search, item details and
 * an item list. The totals entries, the panel's visibility (reportVisible1) and the list
 * (UserGridList) get their values only through bindings to that view model. Pressing Enter in the
 * code box and tapping the search button both run ItemCodeTxt_Completed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.ViewModels;
using ZXing.Net.Mobile.Forms;
using lanreTor.Services;
using lanreTor.Controls;
using System.Net.Http;
using System.Text.Json;
using lanreTor.Views;
using lanreTor.Models;
using lanreTor.Helpers;
using lanreTor.Extensions;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchItemPage : ContentPage
    {
        private AbsoluteLayout invMainLayout;
        private StackLayout InvoiceGrid;
        private Entry totPurchase1;
        private Entry totRetPurchase1;
        private Entry totSale1;
        private Entry totRetSale1;
        private Entry totReceive1;
        private Entry totPayment1;
        private Entry totTotal1;
        private Entry ItemCodeTxt;
        private Button btnSearchItem;
        private Label ItemName;
        private Label ItemSalePrice;
        private visGridData MyGridControl;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("Base64ToImageConverter", new ConverterBase64ImageSource());
            Resources.Add("btn_Style", new Style(typeof(Button))
            {
                ApplyToDerivedTypes = true,
                Setters =
                {
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.SteelBlue }
                }
            });
            Resources.Add("headerTablet", new Style(typeof(Label))
            {
                ApplyToDerivedTypes = true,
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            });
            Resources.Add("detailTablet", new Style(typeof(Label))
            {
                ApplyToDerivedTypes = true,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) }
                }
            });
            Resources.Add("lbl_Style", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.Red },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            });
            Resources.Add("ent_Style", new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Entry.FontAttributesProperty, Value = FontAttributes.None },
                    new Setter { Property = Entry.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Entry)) }
                }
            });

            BindingContext = new POSViewModel();

            invMainLayout = new AbsoluteLayout { BackgroundColor = Color.Azure };

            // Totals panel
            var totalsGrid = new Grid();
            foreach (var height in new[] { 20, 40, 20, 40, 20, 40, 20, 40 })
                totalsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
            totalsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            totalsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            AddTotalLabel(totalsGrid, "Purchases", 0, 0);
            totPurchase1 = AddTotalEntry(totalsGrid, "TotPurchase", 1, 0, Color.Blue);
            AddTotalLabel(totalsGrid, "RetPurchases", 0, 1);
            totRetPurchase1 = AddTotalEntry(totalsGrid, "TotRetPurchase", 1, 1, Color.Blue);
            AddTotalLabel(totalsGrid, "Sales", 2, 0);
            totSale1 = AddTotalEntry(totalsGrid, "TotSale", 3, 0, Color.Blue);
            AddTotalLabel(totalsGrid, "RetSales", 2, 1);
            totRetSale1 = AddTotalEntry(totalsGrid, "TotRetSale", 3, 1, Color.Blue);
            AddTotalLabel(totalsGrid, "Receives", 4, 0);
            totReceive1 = AddTotalEntry(totalsGrid, "TotReceive", 5, 0, Color.Blue);
            AddTotalLabel(totalsGrid, "Payments", 4, 1);
            totPayment1 = AddTotalEntry(totalsGrid, "TotPayment", 5, 1, Color.Blue);
            AddTotalLabel(totalsGrid, "Total", 6, 1);
            totTotal1 = AddTotalEntry(totalsGrid, "TotTotal", 7, 1, Color.Red);

            var closeButton = new Button
            {
                Text = Translate("Close"),
                Style = (Style)Resources["btn_Style"]
            };
            closeButton.SetBinding(Button.FontSizeProperty, "Btn_Font_Size");

            var reportPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 550,
                Margin = new Thickness(10)
            };
            Grid.SetRow(reportPanel, 0);
            reportPanel.SetBinding(VisualElement.IsVisibleProperty, "reportVisible1", BindingMode.TwoWay);
            reportPanel.Children.Add(closeButton);
            closeButton.Clicked += (s, e) => reportPanel.IsVisible = false;
            reportPanel.Children.Add(totalsGrid);

            InvoiceGrid = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 30,
                Margin = new Thickness(10)
            };
            InvoiceGrid.Children.Add(reportPanel);
            invMainLayout.Children.Add(InvoiceGrid);

            // Main area
            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(126) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

            // Item search
            var searchGrid = new Grid { Margin = new Thickness(5) };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            searchGrid.Children.Add(new Label { TextColor = Color.Black, Text = Translate("Code") }, 0, 0);

            ItemCodeTxt = new Entry
            {
                TextColor = Color.Black,
                Text = "",
                PlaceholderColor = Color.LightGray,
                Placeholder = Translate("Enter code"),
                Keyboard = Keyboard.Text
            };
            ItemCodeTxt.Completed += ItemCodeTxt_Completed;
            searchGrid.Children.Add(ItemCodeTxt, 1, 0);

            btnSearchItem = new Button
            {
                WidthRequest = 32,
                HeightRequest = 28,
                CornerRadius = 10,
                Background = new SolidColorBrush(Color.White),
                Text = "",
                BorderColor = Color.Transparent,
                ImageSource = ImageSource.FromFile("Search24.png")
            };
            btnSearchItem.Clicked += ItemCodeTxt_Completed;
            searchGrid.Children.Add(btnSearchItem, 2, 0);

            searchGrid.Children.Add(new Label { TextColor = Color.Black, Text = Translate("Item Name") }, 0, 1);
            ItemName = new Label { Text = "", TextColor = Color.Black };
            searchGrid.Children.Add(ItemName, 1, 3, 1, 2);

            searchGrid.Children.Add(new Label { TextColor = Color.Black, Text = Translate("SalePrice") }, 0, 2);
            ItemSalePrice = new Label { Text = "0", TextColor = Color.Black };
            searchGrid.Children.Add(ItemSalePrice, 1, 3, 2, 3);

            var searchPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(searchPanel, 1);
            Grid.SetColumnSpan(searchPanel, 2);
            searchPanel.Children.Add(searchGrid);

            var searchScroll = new ScrollView { Content = searchPanel };
            Grid.SetRow(searchScroll, 0);

            var searchFrame = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(5, 0, 5, 2),
                BackgroundColor = Color.White,
                Content = searchScroll
            };
            mainGrid.Children.Add(searchFrame, 0, 0);

            // Item list
            MyGridControl = new visGridData();
            MyGridControl.SetBinding(visGridData.ItemsSourceProperty, "UserGridList", BindingMode.TwoWay);

            var gridPanel = new StackLayout();
            gridPanel.Children.Add(MyGridControl);

            var gridFrame = new Frame
            {
                BorderColor = Color.LightGray,
                Padding = new Thickness(1),
                HasShadow = false,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = gridPanel
            };
            Grid.SetRow(gridFrame, 1);

            var gridRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            gridRow.Children.Add(gridFrame);

            var gridScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2),
                Content = gridRow
            };
            mainGrid.Children.Add(gridScroll, 0, 1);

            // Footer
            var footerScroll = new ScrollView();
            Grid.SetRow(footerScroll, 2);

            var footerFrame = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(5),
                BackgroundColor = Color.WhiteSmoke,
                Content = footerScroll
            };
            mainGrid.Children.Add(footerFrame, 0, 2);

            invMainLayout.Children.Add(mainGrid);

            Content = invMainLayout;
        }

        private static string Translate(string key)
        {
            // Runs the markup extension outside XAML with a null service provider and returns its
            // result as the display text.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static void AddTotalLabel(Grid grid, string key, int row, int column)
        {
            var label = new Label
            {
                Text = Translate(key),
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Values set directly on this label outrank the style's setters, so the label shows
            // black, non-bold text.
            label.SetDynamicResource(VisualElement.StyleProperty, "lbl_Style");
            label.TextColor = Color.Black;
            label.Margin = new Thickness(10, 0, 10, 0);
            grid.Children.Add(label, column, row);
        }

        private static Entry AddTotalEntry(Grid grid, string path, int row, int column, Color textColor)
        {
            var entry = new Entry
            {
                TextColor = textColor,
                IsReadOnly = true
            };
            entry.SetBinding(Entry.TextProperty, path);
            entry.FontAttributes = FontAttributes.None;
            entry.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry));
            entry.Margin = new Thickness(10, 0, 10, 0);
            // Callers pass the row before the column, but Grid.Children.Add takes the column
            // first. For example, "TotTotal" with row 7 and column 1 lands in column 1, row 7.
            grid.Children.Add(entry, column, row);
            return entry;
        }
    }
}
