/*
 * Builds, in code, one list cell for a point-of-sale item: a shadowed frame around a grid of three
 * rows and three columns, with a bordered image on the left, bold and plain name labels, a toggle
 * switch, a price, and a tax value followed by a percent sign. LoadDataTemplate creates every
 * element first, then sets properties and bindings, and assembles the tree from the grid outward
 * before returning the cell. All bindings use relative paths, so their values come from whatever
 * binding context the cell is later given. The image binding's converter comes from FindConverter,
 * which searches the objects in parentValues in order and then the application resources.
 * Page-level converters are only found if parentValues is set before LoadDataTemplate runs.
 */
#pragma warning disable CS1591

namespace lanreTor.Views
{
	public partial class POSPage : global::Xamarin.Forms.ContentPage
	{
		private sealed partial class ItemCardTemplate
		{
			// The elements whose resources the template looks in (the page).
			internal object[] parentValues;

			/// <summary>
			/// Each call creates a new ViewCell with its own element tree, so it can be used as a
			/// factory producing one cell per item.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// Where each element appears depends only on its Grid row and column values and on
				// the order of the Children.Add calls, not on the order of these declarations.
				global::Xamarin.Forms.RowDefinition __row3;
				__row3 = new global::Xamarin.Forms.RowDefinition();
				global::Xamarin.Forms.RowDefinition __row2;
				__row2 = new global::Xamarin.Forms.RowDefinition();
				global::Xamarin.Forms.RowDefinition __row1;
				__row1 = new global::Xamarin.Forms.RowDefinition();
				global::Xamarin.Forms.ColumnDefinition __col2;
				__col2 = new global::Xamarin.Forms.ColumnDefinition();
				global::Xamarin.Forms.ColumnDefinition __col1;
				__col1 = new global::Xamarin.Forms.ColumnDefinition();
				global::Xamarin.Forms.ColumnDefinition __col0;
				__col0 = new global::Xamarin.Forms.ColumnDefinition();
				global::Xamarin.Forms.Image __img1;
				__img1 = new global::Xamarin.Forms.Image();
				global::Xamarin.Forms.Frame __frame;
				__frame = new global::Xamarin.Forms.Frame();
				global::Xamarin.Forms.Label __lbl1;
				__lbl1 = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.Label __lbl2;
				__lbl2 = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.Switch __swch1;
				__swch1 = new global::Xamarin.Forms.Switch();
				global::Xamarin.Forms.StackLayout __stack2;
				__stack2 = new global::Xamarin.Forms.StackLayout();
				global::Xamarin.Forms.Label __lbl3;
				__lbl3 = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.Label __lbl4;
				__lbl4 = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.Label __lbl5;
				__lbl5 = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.StackLayout __stack3;
				__stack3 = new global::Xamarin.Forms.StackLayout();
				global::Xamarin.Forms.Grid __grd1;
				__grd1 = new global::Xamarin.Forms.Grid();
				global::Xamarin.Forms.StackLayout __stack1;
				__stack1 = new global::Xamarin.Forms.StackLayout();
				global::Xamarin.Forms.Frame __frame1;
				__frame1 = new global::Xamarin.Forms.Frame();
				global::Xamarin.Forms.StackLayout __stack;
				__stack = new global::Xamarin.Forms.StackLayout();
				global::Xamarin.Forms.ViewCell __cll1;
				__cll1 = new global::Xamarin.Forms.ViewCell();
				__stack.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Vertical);
				// The fixed height of 170 holds the frame's margin (2+2), its padding (1+1) and
				// three 50-unit rows, a total of 156, which leaves 14 units of slack.
				__stack.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 170d);
				__stack.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(2d, 5d, 2d, 5d));
				__stack.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.LightGray);
				__frame1.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
				__frame1.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(1d, 1d, 1d, 1d));
				__frame1.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(2d, 2d, 2d, 2d));
				__frame1.SetValue(global::Xamarin.Forms.Frame.HasShadowProperty, true);
				__grd1.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
				__grd1.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
				__grd1.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 0d, 5d, 0d));
				// Row and column indexes follow the order the definitions are added, so __row3
				// becomes row 0 and __row1 becomes row 2; likewise __col2 becomes column 0.
				__row3.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("50"));
				__grd1.RowDefinitions.Add(__row3);
				__row2.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("50"));
				__grd1.RowDefinitions.Add(__row2);
				__row1.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("50"));
				__grd1.RowDefinitions.Add(__row1);
				// The star widths split the space left after the grid's 5-unit right margin in the
				// ratio 50:30:20. For example, a 305-wide grid gives columns of 150, 90 and 60.
				__col2.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("50*"));
				__grd1.ColumnDefinitions.Add(__col2);
				__col1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("30*"));
				__grd1.ColumnDefinitions.Add(__col1);
				__col0.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("20*"));
				__grd1.ColumnDefinitions.Add(__col0);
				// The image frame fills column 0 across all three rows. Its requested height of
				// 140 is a little less than the 150 the rows add up to.
				__frame.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
				__frame.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
				__frame.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 3);
				__frame.SetValue(global::Xamarin.Forms.Frame.BorderColorProperty, global::Xamarin.Forms.Color.Black);
				__frame.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 140d);
				__img1.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
				__img1.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
				__img1.SetValue(global::Xamarin.Forms.Image.AspectProperty, global::Xamarin.Forms.Aspect.AspectFill);
				// The converter is looked up once per created cell. If the key is not found, the
				// binding gets a null converter, and the bound Image value is passed to Source
				// without conversion.
				var imageConverter = FindConverter("Base64ToImageConverter");
				__img1.SetBinding(global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.Binding("Image", converter: imageConverter));
				__frame.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, __img1);
				__grd1.Children.Add(__frame);
				__lbl1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
				__lbl1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
				// Spanning columns 1 and 2 gives the name label half the row width (30* plus 20*),
				// and word wrap lets long names break across lines within the 50-unit row.
				__lbl1.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
				__lbl1.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("FullName"));
				__lbl1.SetValue(global::Xamarin.Forms.Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.WordWrap);
				__lbl1.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Black);
				__lbl1.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Medium, typeof(global::Xamarin.Forms.Label)));
				__lbl1.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
				__grd1.Children.Add(__lbl1);
				__lbl2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
				__lbl2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
				__lbl2.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("UFullName"));
				__lbl2.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Black);
				__lbl2.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Default, typeof(global::Xamarin.Forms.Label)));
				__grd1.Children.Add(__lbl2);
				__stack2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
				__stack2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
				__stack2.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
				__stack2.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
				// No binding mode is given, so the default mode of IsToggledProperty decides
				// whether toggling writes back to IsChecked.
				__swch1.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding("IsChecked"));
				__swch1.SetValue(global::Xamarin.Forms.Switch.OnColorProperty, global::Xamarin.Forms.Color.LightGreen);
				__swch1.SetValue(global::Xamarin.Forms.Switch.ThumbColorProperty, global::Xamarin.Forms.Color.White);
				// Scaling by 1.6 changes only how the switch is drawn, not its layout size, so the
				// enlarged switch can extend beyond the space the horizontal stack measured for
				// it.
				__swch1.SetValue(global::Xamarin.Forms.VisualElement.ScaleXProperty, 1.6d);
				__swch1.SetValue(global::Xamarin.Forms.VisualElement.ScaleYProperty, 1.6d);
				__stack2.Children.Add(__swch1);
				__grd1.Children.Add(__stack2);
				__lbl3.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
				__lbl3.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
				__lbl3.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Price"));
				__lbl3.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Green);
				__lbl3.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Default, typeof(global::Xamarin.Forms.Label)));
				__grd1.Children.Add(__lbl3);
				__stack3.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
				__stack3.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
				__stack3.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
				// Zero spacing puts the percent sign directly after the tax value, so a Tax of 8
				// renders as "8%".
				__stack3.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0d);
				__lbl4.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Tax"));
				__lbl4.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Green);
				__lbl4.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Default, typeof(global::Xamarin.Forms.Label)));
				__stack3.Children.Add(__lbl4);
				// This is fixed text rather than a binding, so it shows even when Tax is null or
				// missing.
				__lbl5.SetValue(global::Xamarin.Forms.Label.TextProperty, "%");
				__lbl5.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Green);
				__lbl5.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Default, typeof(global::Xamarin.Forms.Label)));
				__stack3.Children.Add(__lbl5);
				__grd1.Children.Add(__stack3);
				// The nesting runs inward to outward: the grid goes into stack1, stack1 becomes
				// frame1's content, and frame1 goes into the outer stack, which becomes the cell's
				// View.
				__stack1.Children.Add(__grd1);
				__frame1.SetValue(global::Xamarin.Forms.ContentView.ContentProperty, __stack1);
				__stack.Children.Add(__frame1);
				__cll1.View = __stack;
				return __cll1;
			}

			/// <summary>
			/// Returns the first resource registered under key, checking the page-side elements
			/// before the application dictionary, or null if neither has it.
			/// </summary>
			private global::Xamarin.Forms.IValueConverter FindConverter(string key)
			{
				object value = null;
				// When parentValues is null, the lookup goes straight to the application
				// resources.
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						// Entries that are not VisualElements are skipped, and the first element
						// with a match wins. A resource under this key that is not an
						// IValueConverter makes the cast throw InvalidCastException.
						if (parent is global::Xamarin.Forms.VisualElement element && element.Resources.TryGetValue(key, out value))
							return (global::Xamarin.Forms.IValueConverter)value;
					}
				}
				// If Application.Current or its Resources is null, the null-conditional chain
				// skips the lookup and value stays null. A failed TryGetValue also sets value to
				// null.
				global::Xamarin.Forms.Application.Current?.Resources?.TryGetValue(key, out value);
				// Casting a null value to the interface yields null without throwing.
				return (global::Xamarin.Forms.IValueConverter)value;
			}
		}
	}
}
#pragma warning restore CS1591
