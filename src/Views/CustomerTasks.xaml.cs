/*
 * Builds a content page whose binding context is a new CustomerTasksModel, plus a nested helper
 * that assembles a list row in code. The row is a one-row grid with six columns, gray separator
 * lines and one label per column, each label bound by path to a property of the row's binding
 * context.
 */
using Xamarin.Forms;

namespace lanreTor.Views
{
    public partial class CustomerTasks : ContentPage
    {
        ViewModels.CustomerTasksModel _viewModel;

        public CustomerTasks()
        {
            InitializeComponent();
            // Setting the field and BindingContext in one statement makes both refer to the same
            // model instance.
            BindingContext = _viewModel = new ViewModels.CustomerTasksModel();
        }

        private sealed partial class bk
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(0)
                };
                // The row's background color comes from the GetBGColor path of its binding
                // context, so each item can color its own row.
                grid.SetBinding(VisualElement.BackgroundColorProperty, "GetBGColor");
                grid.WidthRequest = 550;

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
                // With the 550 width request, 260 + 120 leaves about 170 for this star column; the
                // three zero-width columns after it take no space.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });

                var bottomLine = new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetColumn(bottomLine, 0);
                Grid.SetColumnSpan(bottomLine, 6);
                grid.Children.Add(bottomLine);

                // Adds one separator per column, each aligned to that column's right edge.
                for (int column = 0; column < 6; column++)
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

                // Paths map to columns by index, so the last three labels land in the zero-width
                // columns.
                string[] paths = { "GetName", "GetBalance", "GetDistance", "GetCid", "GetLatitude", "GetLongitude" };
                for (int column = 0; column < paths.Length; column++)
                {
                    var label = new Label
                    {
                        Padding = new Thickness(4, 0, 0, 0),
                        VerticalOptions = LayoutOptions.Center
                    };
                    label.SetBinding(Label.TextProperty, paths[column]);
                    Grid.SetColumn(label, column);
                    Grid.SetRow(label, 0);
                    // As a dynamic resource, the detailTablet style is looked up by key and
                    // follows later changes to that resource.
                    label.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
                    grid.Children.Add(label);
                }

                // Wrapping the grid in a ViewCell lets the result serve as a list row, though it
                // is returned as object.
                var viewCell = new ViewCell();
                viewCell.View = grid;
                return viewCell;
            }
        }
    }
}
