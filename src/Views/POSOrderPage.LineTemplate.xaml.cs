/*
 * Builds the row template for an order-line list on a point-of-sale page. Each row is a one-row
 * grid of fourteen fixed-width columns whose labels bind to properties of the row's binding
 * context. The constructor loads the XAML and then runs SetupPage. CreateOrderItemCell lays out
 * the columns and grid lines, then gets each label from CreateBoundLabel, which uses
 * CreateCellLabel to place and style it.
 */
using lanreTor.Helpers;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class POSOrderPage : ContentPage
    {
        public POSOrderPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so anything it reads from the XAML already exists.
            SetupPage();
        }
        
        private static ViewCell CreateOrderItemCell()
        {
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0)
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            // Only columns 1 to 7 are visible. Columns 1 to 6 take 260 + 4×90 + 110 = 730 units,
            // and column 7 takes the remaining width. Columns 0 and 8 to 13 are zero-width, so
            // their labels hold bound values without showing them.
            var columnWidths = new[]
            {
                new GridLength(0),
                new GridLength(260),
                new GridLength(90),
                new GridLength(90),
                new GridLength(90),
                new GridLength(90),
                new GridLength(110),
                GridLength.Star,
                new GridLength(0),
                new GridLength(0),
                new GridLength(0),
                new GridLength(0),
                new GridLength(0),
                new GridLength(0)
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
            Grid.SetColumn(bottomLine, 0);
            // The span covers columns 0 to 10, which includes every visible column, so the line
            // runs under the whole visible row.
            Grid.SetColumnSpan(bottomLine, 11);
            grid.Children.Add(bottomLine);

            // The bound is inclusive, so this adds twelve separators for columns 0 to 11, each
            // drawn as a 1-unit line at its column's right edge.
            for (int column = 0; column <= 11; column++)
            {
                var separator = new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    WidthRequest = 1,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(separator, column);
                grid.Children.Add(separator);
            }

            // This label gets the header style but no binding and empty text, in the zero-width
            // column 0.
            var headerLabel = CreateCellLabel(0, "headerTablet");
            headerLabel.TextColor = Color.Black;
            headerLabel.FontAttributes = FontAttributes.Bold;
            headerLabel.Text = "";
            grid.Children.Add(headerLabel);

            // The arguments are the binding path, the column, the style key, and whether the label
            // expands horizontally. Only column 13 uses a different style key.
            grid.Children.Add(CreateBoundLabel("GetItemName", 1, "detailTablet", false));
            grid.Children.Add(CreateBoundLabel("GetQuant", 2, "detailTablet", true));
            grid.Children.Add(CreateBoundLabel("QtyDelivery", 3, "detailTablet", true));
            grid.Children.Add(CreateBoundLabel("QtyRemaining", 4, "detailTablet", true));
            grid.Children.Add(CreateBoundLabel("GetPrice", 5, "detailTablet", true));
            grid.Children.Add(CreateBoundLabel("GetTotal", 6, "detailTablet", true));
            grid.Children.Add(CreateBoundLabel("GetNote", 7, "detailTablet", true));
            grid.Children.Add(CreateBoundLabel("ItemUnitId", 8, "detailTablet", false));
            grid.Children.Add(CreateBoundLabel("GetUnit", 9, "detailTablet", false));
            grid.Children.Add(CreateBoundLabel("GetTaxRate", 10, "detailTablet", false));
            grid.Children.Add(CreateBoundLabel("PriceIncludeTax", 11, "detailTablet", false));
            grid.Children.Add(CreateBoundLabel("GetCu", 12, "detailTablet", false));
            grid.Children.Add(CreateBoundLabel("ItemCode", 13, "ItemCode", false));

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Only when startAndExpand is true does the label use StartAndExpand; otherwise its
        /// horizontal options stay at the default. The string path binds against each cell's
        /// BindingContext.
        /// </summary>
        private static Label CreateBoundLabel(string path, int column, string styleKey, bool startAndExpand)
        {
            var label = CreateCellLabel(column, styleKey);
            if (startAndExpand)
            {
                label.HorizontalOptions = LayoutOptions.StartAndExpand;
            }
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private static Label CreateCellLabel(int column, string styleKey)
        {
            var label = new Label
            {
                Padding = new Thickness(4, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(label, column);
            Grid.SetRow(label, 0);
            // The style is looked up by key at runtime and follows later changes to that resource.
            label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            return label;
        }
    }
}
