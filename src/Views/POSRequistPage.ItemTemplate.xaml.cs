/*
 * Builds in code the list cell for one requested item: a bordered image on the left, and the name,
 * unit, an on/off switch, price and tax percentage on the right. Each view binds by property name
 * to the cell's binding context. The image binding takes a converter from a resource lookup that
 * tries the page's resources before the application's. Each call creates a new set of views, so
 * cells share nothing but the converter instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views {
	public partial class POSRequistPage : ContentPage {
		private IValueConverter FindBase64ToImageConverter() {
			const string key = "Base64ToImageConverter";
			// A page-level entry shadows an application-level one with the same key. If the page
			// holds the key but its value is not an IValueConverter, the method returns null
			// without consulting the application resources.
			if (Resources != null && Resources.TryGetValue(key, out var resource))
				return resource as IValueConverter;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out resource))
				return resource as IValueConverter;
			return null;
		}

		private ViewCell CreateRequestItemCell() {
			var grid = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 0, 5, 0)
			};
			// Three fixed 50-unit rows give 150 units of height, which the three-row image frame
			// and the right-hand labels share.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			// Star weights 50/30/20 split the width in proportion: a 300-unit-wide grid gives
			// columns of 150, 90 and 60.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

			var image = new Image {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Aspect = Aspect.AspectFill
			};
			// When no converter is found, the binding is created without one.
			image.SetBinding(Image.SourceProperty, new Binding("Image", converter: FindBase64ToImageConverter()));
			var imageFrame = new Frame {
				BorderColor = Color.Black,
				HeightRequest = 140,
				Content = image
			};
			Grid.SetRow(imageFrame, 0);
			Grid.SetColumn(imageFrame, 0);
			// Spanning all three rows gives the image the whole left column.
			Grid.SetRowSpan(imageFrame, 3);
			grid.Children.Add(imageFrame);

			var nameLabel = new Label {
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold
			};
			nameLabel.SetBinding(Label.TextProperty, "FullName");
			Grid.SetRow(nameLabel, 0);
			Grid.SetColumn(nameLabel, 1);
			// The name spans both right-hand columns because it has the top row to itself.
			Grid.SetColumnSpan(nameLabel, 2);
			grid.Children.Add(nameLabel);

			var unitLabel = new Label {
				TextColor = Color.Black,
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
			};
			unitLabel.SetBinding(Label.TextProperty, "UFullName");
			Grid.SetRow(unitLabel, 1);
			Grid.SetColumn(unitLabel, 1);
			grid.Children.Add(unitLabel);

			var switchLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			var checkSwitch = new Switch {
				OnColor = Color.LightGreen,
				ThumbColor = Color.White,
				ScaleX = 1.6,
				ScaleY = 1.6
			};
			// The IsToggled property binds two-way by default, so flipping the switch writes
			// IsChecked back to the item.
			checkSwitch.SetBinding(Switch.IsToggledProperty, "IsChecked");
			switchLayout.Children.Add(checkSwitch);
			Grid.SetRow(switchLayout, 1);
			Grid.SetColumn(switchLayout, 2);
			grid.Children.Add(switchLayout);

			var priceLabel = new Label {
				TextColor = Color.Green,
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
			};
			priceLabel.SetBinding(Label.TextProperty, "Price");
			Grid.SetRow(priceLabel, 2);
			Grid.SetColumn(priceLabel, 1);
			grid.Children.Add(priceLabel);

			var taxLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Spacing = 0
			};
			var taxLabel = new Label {
				TextColor = Color.Green,
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
			};
			taxLabel.SetBinding(Label.TextProperty, "Tax");
			taxLayout.Children.Add(taxLabel);
			// The fixed "%" sits directly after the tax value, with no spacing between them, so a
			// Tax of 8 reads "8%".
			var percentLabel = new Label {
				Text = "%",
				TextColor = Color.Green,
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
			};
			taxLayout.Children.Add(percentLabel);
			Grid.SetRow(taxLayout, 2);
			Grid.SetColumn(taxLayout, 2);
			grid.Children.Add(taxLayout);

			var contentLayout = new StackLayout();
			contentLayout.Children.Add(grid);

			var cardFrame = new Frame {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(1),
				Margin = new Thickness(2),
				HasShadow = true,
				Content = contentLayout
			};

			var rootLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HeightRequest = 170,
				Margin = new Thickness(2, 5, 2, 5),
				BackgroundColor = Color.LightGray
			};
			rootLayout.Children.Add(cardFrame);

			return new ViewCell { View = rootLayout };
		}
	}
}
