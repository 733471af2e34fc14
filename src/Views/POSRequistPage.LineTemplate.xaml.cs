/*
 * Builds, in code, the list cell that shows one request line as a single 40-unit row of a
 * fourteen-column grid. CreateRequestLineCell sizes the columns from LineColumnWidths, draws light
 * gray dividers, then fills columns 1 to 13 with labels made by CreateLineLabel. Each label binds
 * its text to a property path on the cell's binding context and takes its style from a resource
 * key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.ViewModels;
namespace lanreTor.Views
{
	public partial class POSRequistPage : ContentPage
	{
		/// <summary>
		/// One width per grid column, fourteen in all; column 7 takes the remaining width, and
		/// zero-width columns keep their bound labels without showing them.
		/// </summary>
		private static readonly GridLength[] LineColumnWidths =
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

		private static ViewCell CreateRequestLineCell()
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
			foreach (var width in LineColumnWidths)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
			}

			var rowLine = new BoxView
			{
				BackgroundColor = Color.LightGray,
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetColumn(rowLine, 0);
			// Spanning columns 0 to 10 covers every column that has width, since columns 11 to 13
			// are zero wide.
			Grid.SetColumnSpan(rowLine, 11);
			grid.Children.Add(rowLine);

			// Adds twelve dividers, one at the right edge of each column from 0 to 11.
			for (int column = 0; column <= 11; column++)
			{
				var columnLine = new BoxView
				{
					BackgroundColor = Color.LightGray,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetColumn(columnLine, column);
				grid.Children.Add(columnLine);
			}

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
			// A dynamic resource is looked up by key at runtime, so a later change to that
			// resource restyles the label.
			header.SetDynamicResource(VisualElement.StyleProperty, "headerTablet");
			grid.Children.Add(header);

			// The wide padding is used for the visible columns 1 to 7; the narrow one pads only
			// the left and is used for the zero-width columns.
			var wide = new Thickness(4, 0, 4, 0);
			var narrow = new Thickness(4, 0, 0, 0);
			grid.Children.Add(CreateLineLabel(1, "GetItemName", "detailTablet", wide, false));
			grid.Children.Add(CreateLineLabel(2, "GetQuant", "detailTablet", wide, true));
			grid.Children.Add(CreateLineLabel(3, "QtyDelivery", "detailTablet", wide, true));
			grid.Children.Add(CreateLineLabel(4, "QtyRemaining", "detailTablet", wide, true));
			grid.Children.Add(CreateLineLabel(5, "GetPrice", "detailTablet", wide, true));
			grid.Children.Add(CreateLineLabel(6, "GetTotal", "detailTablet", wide, true));
			grid.Children.Add(CreateLineLabel(7, "GetNote", "detailTablet", wide, true));
			grid.Children.Add(CreateLineLabel(8, "ItemUnitId", "detailTablet", narrow, false));
			grid.Children.Add(CreateLineLabel(9, "GetUnit", "detailTablet", narrow, false));
			grid.Children.Add(CreateLineLabel(10, "GetTaxRate", "detailTablet", narrow, false));
			grid.Children.Add(CreateLineLabel(11, "PriceIncludeTax", "detailTablet", narrow, false));
			grid.Children.Add(CreateLineLabel(12, "GetCu", "detailTablet", narrow, false));
			// Unlike the other labels, this one uses a style key named after its own binding path.
			grid.Children.Add(CreateLineLabel(13, "ItemCode", "ItemCode", narrow, false));

			return new ViewCell { View = grid };
		}

		/// <summary>
		/// Puts the label in row 0 of the given column and binds its text to the path on the cell's
		/// binding context; startAndExpand left-aligns the label and lets it take spare width.
		/// </summary>
		private static Label CreateLineLabel(int column, string path, string styleKey, Thickness padding, bool startAndExpand)
		{
			var label = new Label
			{
				Padding = padding,
				VerticalOptions = LayoutOptions.Center
			};
			if (startAndExpand)
			{
				label.HorizontalOptions = LayoutOptions.StartAndExpand;
			}
			label.SetBinding(Label.TextProperty, path);
			Grid.SetColumn(label, column);
			Grid.SetRow(label, 0);
			label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
			return label;
		}
	}
}
