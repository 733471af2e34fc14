/*
 * Builds the row template for a task list: the static factory returns a DataTemplate whose lambda
 * builds one grid per row, with six columns, light-gray divider lines and six labels. Each label
 * and the row background are bound by property name to the row's item. Three columns have zero
 * width, so their labels are created and bound but take no space. All labels take their style from
 * the dynamic resource "detailTablet", so changing that resource restyles every row.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabsTasks : TabbedPage{
        private static DataTemplate CreateTaskTemplate()
        {
            // The lambda runs each time the template creates a row, so every row gets its own grid
            // and labels rather than sharing view instances.
            return new DataTemplate(() =>
            {
                var grid = new Grid {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = 0,
                    WidthRequest = 550,
                };
                // Binding paths are strings resolved against each row's BindingContext at runtime,
                // so a renamed item property leaves the value unset without a compile error.
                grid.SetBinding(VisualElement.BackgroundColorProperty, "GetBGColor");

                // A single fixed row keeps every list entry 30 units tall.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                // The star column takes the width left over. At the requested 550 with zero
                // spacing, that is 550 - 140 - 180 = 230 units for the name.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
                // These three zero-width columns hide the cid, latitude and longitude labels while
                // keeping them bound; giving a column a width reveals its label.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });

                // Column span 0 to 6 and row span 0 to 1 make this bottom border run across all
                // six columns.
                grid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, HeightRequest = 1, VerticalOptions = LayoutOptions.End }, 0, 6, 0, 1);
                // One vertical divider is pinned to the right edge of each column. The dividers in
                // the zero-width columns collapse along with their columns.
                grid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, WidthRequest = 1, HorizontalOptions = LayoutOptions.End }, 0, 0);
                grid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, WidthRequest = 1, HorizontalOptions = LayoutOptions.End }, 1, 0);
                grid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, WidthRequest = 1, HorizontalOptions = LayoutOptions.End }, 2, 0);
                grid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, WidthRequest = 1, HorizontalOptions = LayoutOptions.End }, 3, 0);
                grid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, WidthRequest = 1, HorizontalOptions = LayoutOptions.End }, 4, 0);
                grid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, WidthRequest = 1, HorizontalOptions = LayoutOptions.End }, 5, 0);

                var nameLabel = new Label {
                    Padding = new Thickness(4, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                nameLabel.SetBinding(Label.TextProperty, "GetName");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
                // The labels are added after the dividers, so they are drawn on top of the divider
                // lines.
                grid.Children.Add(nameLabel, 0, 0);

                var balanceLabel = new Label {
                    Padding = new Thickness(4, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                balanceLabel.SetBinding(Label.TextProperty, "GetBalance");
                balanceLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
                grid.Children.Add(balanceLabel, 1, 0);

                var distanceLabel = new Label {
                    Padding = new Thickness(4, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                distanceLabel.SetBinding(Label.TextProperty, "GetDistance");
                distanceLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
                grid.Children.Add(distanceLabel, 2, 0);

                var cidLabel = new Label {
                    Padding = new Thickness(4, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                cidLabel.SetBinding(Label.TextProperty, "GetCid");
                cidLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
                grid.Children.Add(cidLabel, 3, 0);

                var latitudeLabel = new Label {
                    Padding = new Thickness(4, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                latitudeLabel.SetBinding(Label.TextProperty, "GetLatitude");
                latitudeLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
                grid.Children.Add(latitudeLabel, 4, 0);

                var longitudeLabel = new Label {
                    Padding = new Thickness(4, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                };
                longitudeLabel.SetBinding(Label.TextProperty, "GetLongitude");
                longitudeLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
                grid.Children.Add(longitudeLabel, 5, 0);

                // The grid is wrapped in a ViewCell because a list's item template has to return a
                // cell.
                return new ViewCell {View = grid};
            });
        }
    }
}
