/*
 * Builds, in code, a ViewCell for a report row: one grid row 45 units high with seven columns.
 * CreateReportCell puts a bold, empty header label in the fixed 5-unit first column. It then calls
 * AddDetailLabel once per value, and each call binds a label's text to a property path and styles
 * it from the "detailTablet" resource. The last column and its label have zero width, so the GUID
 * is bound but takes no space.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class ReportsPage : ContentPage
    {
        private static ViewCell CreateReportCell()
        {
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10)
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
            // The star weights 10, 25, 35, 15 and 20 sum to 105, so the width left after the
            // 5-unit column is shared proportionally. For example, the account column gets 35/105,
            // which is one third.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });

            var header = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Text = ""
            };
            Grid.SetColumn(header, 0);
            Grid.SetRow(header, 0);
            // A dynamic resource is looked up by key, so the label follows later changes to that
            // style.
            header.SetDynamicResource(VisualElement.StyleProperty, "headerTablet");
            grid.Children.Add(header);

            AddDetailLabel(grid, "GetNumber", 1);
            AddDetailLabel(grid, "GetDate", 2);
            AddDetailLabel(grid, "GetAccount", 3);
            AddDetailLabel(grid, "GetDis", 4);
            AddDetailLabel(grid, "GetAmount", 5);

            var guidLabel = AddDetailLabel(grid, "GetGUID", 6);
            guidLabel.WidthRequest = 0;

            return new ViewCell { View = grid };
        }

        private static Label AddDetailLabel(Grid grid, string path, int column)
        {
            var label = new Label();
            // The path is resolved against the cell's BindingContext, which is the item the cell
            // is shown for.
            label.SetBinding(Label.TextProperty, new Binding(path));
            Grid.SetColumn(label, column);
            Grid.SetRow(label, 0);
            label.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
            grid.Children.Add(label);
            return label;
        }
    }
}
