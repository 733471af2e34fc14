/*
 * Builds, in code, the row layout for one sale line in the point-of-sale page's list. Each row is
 * a ViewCell that wraps a one-row grid of ten columns, with grey divider lines and labels bound to
 * properties of the row's BindingContext. LoadDataTemplate is the only entry point, and each call
 * returns a fresh cell, so no views or state are shared between rows. Column widths, spans and
 * styles are all fixed here, so changing which fields show means editing both the ColumnDefinition
 * widths and the Grid.Column values of the matching labels.
 */
using lanreTor.Extensions;
using lanreTor.Helpers;
using lanreTor.Models;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class POSPage : ContentPage
    {
		private sealed partial class SaleLineTemplate
		{
			/// <summary>
			/// Builds a complete new view tree on every call. The object return type matches the
			/// Func&lt;object&gt; factory that a Xamarin.Forms DataTemplate accepts.
			/// </summary>
			internal object LoadDataTemplate()
			{
ViewCell cell = new ViewCell();
// Zero spacing and padding let each 1-unit separator sit exactly on its column's edge, with no gap
// between neighbouring columns.
Grid grid = new Grid
{
VerticalOptions = LayoutOptions.FillAndExpand,
BackgroundColor = Color.Transparent,
RowSpacing = 0d,
ColumnSpacing = 0d,
Padding = new Thickness(0d),
};
RowDefinition rowDefinition = new RowDefinition();
// "40" parses to an absolute height of 40 units. This is the only row, so every child below sits
// in row 0.
rowDefinition.Height = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("40"));
grid.RowDefinitions.Add(rowDefinition);
ColumnDefinition columnDefinition = new ColumnDefinition();
// Column 0 is sized to 0. The header label, the first separator and the start of the bottom line
// are all placed here and get no horizontal space.
columnDefinition.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0"));
grid.ColumnDefinitions.Add(columnDefinition);
ColumnDefinition columnDefinition1 = new ColumnDefinition();
// Column 1 is fixed at 260 units and holds the item name.
columnDefinition1.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("260"));
grid.ColumnDefinitions.Add(columnDefinition1);
ColumnDefinition columnDefinition2 = new ColumnDefinition();
columnDefinition2.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("60"));
grid.ColumnDefinitions.Add(columnDefinition2);
ColumnDefinition columnDefinition3 = new ColumnDefinition();
// "90*" is the only star column, so it takes whatever width is left after the absolute columns.
// For a 500-unit row, 500 - 260 - 60 = 180 units go to the price. With no other star column, the
// weight 90 has no effect on its own.
columnDefinition3.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("90*"));
grid.ColumnDefinitions.Add(columnDefinition3);
ColumnDefinition columnDefinition4 = new ColumnDefinition();
// Columns 4 through 9 are all sized to 0. The unit id, unit, tax rate, price-including-tax, cu and
// item code labels are still created and bound, but they take no width until one of these
// definitions is changed.
columnDefinition4.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0"));
grid.ColumnDefinitions.Add(columnDefinition4);
ColumnDefinition columnDefinition5 = new ColumnDefinition();
columnDefinition5.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0"));
grid.ColumnDefinitions.Add(columnDefinition5);
ColumnDefinition columnDefinition6 = new ColumnDefinition();
columnDefinition6.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0"));
grid.ColumnDefinitions.Add(columnDefinition6);
ColumnDefinition columnDefinition7 = new ColumnDefinition();
columnDefinition7.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0"));
grid.ColumnDefinitions.Add(columnDefinition7);
ColumnDefinition columnDefinition8 = new ColumnDefinition();
columnDefinition8.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0"));
grid.ColumnDefinitions.Add(columnDefinition8);
ColumnDefinition columnDefinition9 = new ColumnDefinition();
columnDefinition9.Width = ((global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0"));
grid.ColumnDefinitions.Add(columnDefinition9);
// A 1-unit-high box aligned to End draws a horizontal rule along the bottom edge of the row.
BoxView bottomLine = new BoxView
{
BackgroundColor = Color.LightGray,
HeightRequest = 1d,
VerticalOptions = LayoutOptions.End,
};
bottomLine.SetValue(Grid.ColumnProperty, 0);
// A span of 6 covers columns 0 to 5 only. Any of columns 6 to 9 that is given a width would lie
// past the end of this line unless the span grows with it.
bottomLine.SetValue(Grid.ColumnSpanProperty, 6);
grid.Children.Add(bottomLine);
// Each separator is 1 unit wide and aligned to End, so it draws a vertical rule on the right edge
// of its own column. There are nine of them, for columns 0 to 8, and column 9 gets none.
BoxView separator0 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator0.SetValue(Grid.ColumnProperty, 0);
grid.Children.Add(separator0);
BoxView separator1 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator1.SetValue(Grid.ColumnProperty, 1);
grid.Children.Add(separator1);
BoxView separator2 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator2.SetValue(Grid.ColumnProperty, 2);
grid.Children.Add(separator2);
BoxView separator3 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator3.SetValue(Grid.ColumnProperty, 3);
grid.Children.Add(separator3);
BoxView separator4 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator4.SetValue(Grid.ColumnProperty, 4);
grid.Children.Add(separator4);
BoxView separator5 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator5.SetValue(Grid.ColumnProperty, 5);
grid.Children.Add(separator5);
BoxView separator6 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator6.SetValue(Grid.ColumnProperty, 6);
grid.Children.Add(separator6);
BoxView separator7 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator7.SetValue(Grid.ColumnProperty, 7);
grid.Children.Add(separator7);
BoxView separator8 = new BoxView
{
BackgroundColor = Color.LightGray,
WidthRequest = 1d,
HorizontalOptions = LayoutOptions.End,
};
separator8.SetValue(Grid.ColumnProperty, 8);
grid.Children.Add(separator8);
// The header text is read once from the application resources when the cell is built and cast to
// string. Later changes to that resource do not reach existing cells.
var headerLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
TextColor = Color.Black,
FontAttributes = FontAttributes.Bold,
Text = (string)Application.Current.Resources["headerColumn1"],
};
headerLabel.SetValue(Grid.ColumnProperty, 0);
headerLabel.SetValue(Grid.RowProperty, 0);
// SetDynamicResource, unlike the Text lookup above, looks the style up by key and reapplies it if
// the resource is replaced.
headerLabel.SetDynamicResource(VisualElement.StyleProperty, "headerTablet");
grid.Children.Add(headerLabel);
var itemNameLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
};
// The binding has only a Path, so it resolves against the cell's BindingContext, which the list
// sets to each row's item. No converter or StringFormat is given, so the label shows whatever the
// binding produces from that property's value.
itemNameLabel.SetBinding(Label.TextProperty, new Binding{Path="GetItemName"});
itemNameLabel.SetValue(Grid.ColumnProperty, 1);
itemNameLabel.SetValue(Grid.RowProperty, 0);
itemNameLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
grid.Children.Add(itemNameLabel);
var quantityLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
HorizontalOptions = LayoutOptions.Center,
};
quantityLabel.SetBinding(Label.TextProperty, new Binding{Path="GetQuant"});
quantityLabel.SetValue(Grid.ColumnProperty, 2);
quantityLabel.SetValue(Grid.RowProperty, 0);
quantityLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
grid.Children.Add(quantityLabel);
var priceLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
HorizontalOptions = LayoutOptions.Center,
};
priceLabel.SetBinding(Label.TextProperty, new Binding{Path="GetPrice"});
priceLabel.SetValue(Grid.ColumnProperty, 3);
priceLabel.SetValue(Grid.RowProperty, 0);
priceLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
grid.Children.Add(priceLabel);
var unitIdLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
};
// This label binds a property name without a Get prefix, unlike its neighbours, so a rename on the
// item must be matched here by hand.
unitIdLabel.SetBinding(Label.TextProperty, new Binding{Path="ItemUnitId"});
unitIdLabel.SetValue(Grid.ColumnProperty, 4);
unitIdLabel.SetValue(Grid.RowProperty, 0);
unitIdLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
grid.Children.Add(unitIdLabel);
var unitLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
};
unitLabel.SetBinding(Label.TextProperty, new Binding{Path="GetUnit"});
unitLabel.SetValue(Grid.ColumnProperty, 5);
unitLabel.SetValue(Grid.RowProperty, 0);
unitLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
grid.Children.Add(unitLabel);
var taxRateLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
};
taxRateLabel.SetBinding(Label.TextProperty, new Binding{Path="GetTaxRate"});
taxRateLabel.SetValue(Grid.ColumnProperty, 6);
taxRateLabel.SetValue(Grid.RowProperty, 0);
taxRateLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
grid.Children.Add(taxRateLabel);
var priceIncludeTaxLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
};
priceIncludeTaxLabel.SetBinding(Label.TextProperty, new Binding{Path="PriceIncludeTax"});
priceIncludeTaxLabel.SetValue(Grid.ColumnProperty, 7);
priceIncludeTaxLabel.SetValue(Grid.RowProperty, 0);
priceIncludeTaxLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
grid.Children.Add(priceIncludeTaxLabel);
var cuLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
};
cuLabel.SetBinding(Label.TextProperty, new Binding{Path="GetCu"});
cuLabel.SetValue(Grid.ColumnProperty, 8);
cuLabel.SetValue(Grid.RowProperty, 0);
cuLabel.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
grid.Children.Add(cuLabel);
var itemCodeLabel = new Label
{
Padding = new Thickness(4d, 0d, 0d, 0d),
VerticalOptions = LayoutOptions.Center,
};
itemCodeLabel.SetBinding(Label.TextProperty, new Binding{Path="ItemCode"});
itemCodeLabel.SetValue(Grid.ColumnProperty, 9);
itemCodeLabel.SetValue(Grid.RowProperty, 0);
// The item code label takes its style from the "ItemCode" key rather than "detailTablet", so it is
// restyled separately from the other detail labels.
itemCodeLabel.SetDynamicResource(VisualElement.StyleProperty, "ItemCode");
grid.Children.Add(itemCodeLabel);
// The grid becomes the cell's view only after all its children are added, and the cell is what the
// caller receives.
cell.View = grid;
return cell;
}
		}
	}
}
