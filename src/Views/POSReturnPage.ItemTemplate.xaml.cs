/*
 * Builds, in code, the list cell that shows one item on the return page: an image on the left,
 * name and alternate-name labels, a selection switch, and the price and tax. Each view binds to a
 * property of the item the cell is bound to (Image, FullName, UFullName, IsChecked, Price, Tax).
 * CreateReturnItemCell relies on FindResource to get the image converter, looking in the page's
 * resources first and then in the application's resources.
 */
using lanreTor.Services;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class POSReturnPage : ContentPage
    {
        private ViewCell CreateReturnItemCell()
        {
            var productImage = new Image
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };
            // If the lookup returns null or an object that is not an IValueConverter, the "as"
            // cast yields null and the binding passes the raw Image value.
            productImage.SetBinding(Image.SourceProperty,
                new Binding("Image", converter: FindResource("Base64ToImageConverter") as IValueConverter));

            var imageFrame = new Frame
            {
                BorderColor = Color.Black,
                HeightRequest = 140,
                Content = productImage
            };
            Grid.SetRow(imageFrame, 0);
            Grid.SetColumn(imageFrame, 0);
            // The image sits in column 0 and spans all three 50-unit rows, so its frame covers 150
            // units next to the text columns.
            Grid.SetRowSpan(imageFrame, 3);

            var fullNameLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            fullNameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
            Grid.SetRow(fullNameLabel, 0);
            Grid.SetColumn(fullNameLabel, 1);
            // Spanning columns 1 and 2 gives the name 30 + 20 of the 100 star units, so long names
            // wrap across the whole text area.
            Grid.SetColumnSpan(fullNameLabel, 2);

            var alternateNameLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
            };
            alternateNameLabel.SetBinding(Label.TextProperty, new Binding("UFullName"));
            Grid.SetRow(alternateNameLabel, 1);
            Grid.SetColumn(alternateNameLabel, 1);

            var selectSwitch = new Switch
            {
                OnColor = Color.LightGreen,
                ThumbColor = Color.White,
                ScaleX = 1.6,
                ScaleY = 1.6
            };
            // Switch.IsToggled binds two-way by default, so flipping the switch writes back to the
            // item's IsChecked and marks it for return.
            selectSwitch.SetBinding(Switch.IsToggledProperty, new Binding("IsChecked"));

            var switchLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            switchLayout.Children.Add(selectSwitch);
            Grid.SetRow(switchLayout, 1);
            Grid.SetColumn(switchLayout, 2);

            var priceLabel = new Label
            {
                TextColor = Color.Green,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
            };
            priceLabel.SetBinding(Label.TextProperty, new Binding("Price"));
            Grid.SetRow(priceLabel, 2);
            Grid.SetColumn(priceLabel, 1);

            var taxLabel = new Label
            {
                TextColor = Color.Green,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
            };
            // The tax value and a literal "%" label sit side by side with zero spacing, so a Tax
            // of 5 reads as "5%".
            taxLabel.SetBinding(Label.TextProperty, new Binding("Tax"));

            var percentLabel = new Label
            {
                Text = "%",
                TextColor = Color.Green,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
            };

            var taxLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            taxLayout.Children.Add(taxLabel);
            taxLayout.Children.Add(percentLabel);
            Grid.SetRow(taxLayout, 2);
            Grid.SetColumn(taxLayout, 2);

            var itemGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            // There are three fixed rows of 50 units each, 150 in total, which fits inside the
            // cell's 170-unit height request.
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            // Star widths split the grid's width in a 50:30:20 ratio. For example, 300 units less
            // the 5-unit right margin leaves 295, giving columns of 147.5, 88.5 and 59.
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            itemGrid.Children.Add(imageFrame);
            itemGrid.Children.Add(fullNameLabel);
            itemGrid.Children.Add(alternateNameLabel);
            itemGrid.Children.Add(switchLayout);
            itemGrid.Children.Add(priceLabel);
            itemGrid.Children.Add(taxLayout);

            var gridLayout = new StackLayout();
            gridLayout.Children.Add(itemGrid);

            var itemFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(1),
                Margin = new Thickness(2),
                HasShadow = true,
                Content = gridLayout
            };

            // The light gray background with a 5-unit top and bottom margin shows around the
            // shadowed frame and separates one cell from the next.
            var cellLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HeightRequest = 170,
                Margin = new Thickness(2, 5, 2, 5),
                BackgroundColor = Color.LightGray
            };
            cellLayout.Children.Add(itemFrame);

            return new ViewCell { View = cellLayout };
        }

        /// <summary>
        /// Looks up a resource key in two places, the page's own dictionary first and then the
        /// application's dictionary. It returns null when neither dictionary has the key, so
        /// callers must allow for a missing result.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            // Application.Current can be null, and the null-conditional check then skips to
            // returning null.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
