/*
 * Builds in code the row template for the return page's item list. Each row is a one-row, 40-unit
 * grid of thirteen columns, with thin gray dividers, a bottom rule and labels bound to the row
 * item's properties. Columns 1 to 7 show the visible fields, while column 0 and columns 8 to 12
 * have zero width, so their labels are created and bound but get no width. Styles are applied as
 * dynamic resources, so they follow resource changes at runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.ViewModels;
using lanreTor.Services;

namespace lanreTor.Views
{
    public partial class POSReturnPage : ContentPage
    {
        private DataTemplate CreateReturnItemTemplate()
        {
            // The factory lambda runs for every cell created, so each row gets its own grid whose
            // bindings resolve against that row's item.
            return new DataTemplate(() =>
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

                // The array index is the column number. Column 7 is Star and takes whatever
                // remains after the fixed 690 units (260+60+100+110+90+70).
                var widths = new[]
                {
                    new GridLength(0), new GridLength(260), new GridLength(60), new GridLength(100),
                    new GridLength(110), new GridLength(90), new GridLength(70), GridLength.Star,
                    new GridLength(0), new GridLength(0), new GridLength(0), new GridLength(0), new GridLength(0)
                };
                foreach (var width in widths)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });

                // With no row set, the divider lands in row 0 and is pinned to its column's right
                // edge, drawing a 1-unit vertical separator.
                void AddDivider(int column)
                {
                    var divider = new BoxView
                    {
                        BackgroundColor = Color.LightGray,
                        WidthRequest = 1,
                        HorizontalOptions = LayoutOptions.End
                    };
                    Grid.SetColumn(divider, column);
                    grid.Children.Add(divider);
                }

                // The centered flag only adds vertical centering and right padding. Horizontal
                // alignment comes from the style.
                void AddLabel(int column, string path, string styleKey, bool centered)
                {
                    var label = new Label
                    {
                        Padding = centered ? new Thickness(4, 0, 4, 0) : new Thickness(4, 0, 0, 0)
                    };
                    if (centered)
                        label.VerticalOptions = LayoutOptions.Center;
                    label.SetBinding(Label.TextProperty, new Binding(path));
                    Grid.SetColumn(label, column);
                    Grid.SetRow(label, 0);
                    label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
                    grid.Children.Add(label);
                }

                var bottomLine = new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetColumn(bottomLine, 0);
                // The span of 13 must equal the number of entries in widths, or the bottom rule
                // will not cover every column.
                Grid.SetColumnSpan(bottomLine, 13);
                grid.Children.Add(bottomLine);

                // This label sits in zero-width column 0 with empty text.
                var header = new Label
                {
                    Padding = new Thickness(4, 0, 4, 0),
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    Text = ""
                };
                Grid.SetColumn(header, 0);
                Grid.SetRow(header, 0);
                header.SetDynamicResource(VisualElement.StyleProperty, "headerTablet");
                grid.Children.Add(header);

                AddDivider(1);
                AddLabel(1, "GetItemName", "detailTablet", true);
                AddDivider(2);
                AddLabel(2, "GetQuant", "detailTablet", true);
                AddDivider(3);
                AddLabel(3, "GetPrice", "detailTablet", true);
                AddDivider(4);
                AddLabel(4, "GetTotal", "detailTablet", true);
                AddDivider(5);
                AddLabel(5, "GetDis", "detailTablet", true);
                AddDivider(6);
                AddLabel(6, "GetTaxRate", "detailTablet", true);
                AddDivider(7);
                AddLabel(7, "GetNote", "detailTablet", true);

                // These dividers fall in zero-width columns.
                AddDivider(8);
                AddDivider(9);
                AddDivider(10);
                AddDivider(11);
                AddDivider(12);

                AddLabel(8, "ItemUnitId", "detailTablet", false);
                AddLabel(9, "GetUnit", "detailTablet", false);
                AddLabel(10, "PriceIncludeTax", "detailTablet", false);
                AddLabel(11, "GetCu", "detailTablet", false);
                // Unlike the others, this label uses a style key that matches its bound property.
                AddLabel(12, "ItemCode", "ItemCode", false);

                // The grid is wrapped in a ViewCell so the template returns a Cell.
                return new ViewCell { View = grid };
            });
        }
    }
}
