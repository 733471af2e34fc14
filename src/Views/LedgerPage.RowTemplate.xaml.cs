/*
 * Builds the list-cell template for ledger rows: a one-row, six-column grid with grey divider
 * lines and one label per column, each bound to a property of the row's item.
 * CreateLedgerItemTemplate lays out the grid and lines, then calls AddLedgerLabel once per column
 * to place a styled, bound label.
 */
using lanreTor.ViewModels;
using lanreTor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Services;

namespace lanreTor.Views
{
	public partial class LedgerPage : ContentPage
	{
		private static DataTemplate CreateLedgerItemTemplate()
		{
			// The lambda runs for each cell the list creates, so every row gets its own grid and
			// its bindings resolve against that row's item.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					RowSpacing = 0,
					ColumnSpacing = 0,
					Padding = new Thickness(0),
					WidthRequest = 820
				};
				// Row colour comes from the bound item's GetBGColor, so shading is decided per
				// item.
				grid.SetBinding(VisualElement.BackgroundColorProperty, "GetBGColor");

				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
				// The five fixed columns take 500 units, so at the 820 width request this star
				// column gets the remaining 320.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

				var bottomLine = new BoxView
				{
					BackgroundColor = Color.LightGray,
					HeightRequest = 1,
					VerticalOptions = LayoutOptions.End
				};
				Grid.SetColumn(bottomLine, 0);
				Grid.SetColumnSpan(bottomLine, 6);
				grid.Children.Add(bottomLine);

				// Separators sit at the right edge of columns 0 to 4 only, so the last column has
				// no right-hand line.
				for (int column = 0; column < 5; column++)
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

				// Labels are added after the lines so they draw above them.
				AddLedgerLabel(grid, "GetBalance", 0);
				AddLedgerLabel(grid, "GetDebit", 1);
				AddLedgerLabel(grid, "GetCredit", 2);
				AddLedgerLabel(grid, "GetDate", 3);
				AddLedgerLabel(grid, "GetStatment", 4);
				AddLedgerLabel(grid, "GetNumber", 5);

				return new ViewCell { View = grid };
			});
		}

		private static void AddLedgerLabel(Grid grid, string path, int column)
		{
			var label = new Label
			{
				Padding = new Thickness(4, 0, 4, 0),
				VerticalOptions = LayoutOptions.Center
			};
			label.SetBinding(Label.TextProperty, path);
			Grid.SetColumn(label, column);
			Grid.SetRow(label, 0);
			// A dynamic resource lets a later change to the style reach rows already shown.
			label.SetDynamicResource(VisualElement.StyleProperty, "detailTablet");
			grid.Children.Add(label);
		}
	}
}
