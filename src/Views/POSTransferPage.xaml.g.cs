using Xamarin.Forms;

namespace lanreTor.Views
{
    public partial class POSTransferPage : Xamarin.Forms.ContentPage
    {
        private sealed partial class kp
        {
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var outerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HeightRequest = 170,
                    Margin = new Thickness(2, 5, 2, 5),
                    BackgroundColor = Color.LightGray
                };

                var cardFrame = new Frame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(2, 2, 2, 2),
                    HasShadow = true
                };

                var innerLayout = new StackLayout();

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

                var imageFrame = new Frame
                {
                    BorderColor = Color.Black,
                    HeightRequest = 140
                };
                Grid.SetRow(imageFrame, 0);
                Grid.SetColumn(imageFrame, 0);
                Grid.SetRowSpan(imageFrame, 3);

                var image = new Image
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill
                };
                image.SetBinding(Image.SourceProperty, new Binding("Image", converter: FindResource("Base64ToImageConverter") as IValueConverter));
                imageFrame.Content = image;
                grid.Children.Add(imageFrame);

                var fullNameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(fullNameLabel, 0);
                Grid.SetColumn(fullNameLabel, 1);
                Grid.SetColumnSpan(fullNameLabel, 2);
                fullNameLabel.SetBinding(Label.TextProperty, "FullName");
                grid.Children.Add(fullNameLabel);

                var secondNameLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                Grid.SetRow(secondNameLabel, 1);
                Grid.SetColumn(secondNameLabel, 1);
                secondNameLabel.SetBinding(Label.TextProperty, "UFullName");
                grid.Children.Add(secondNameLabel);

                var switchLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(switchLayout, 1);
                Grid.SetColumn(switchLayout, 2);

                var checkedSwitch = new Switch
                {
                    OnColor = Color.LightGreen,
                    ThumbColor = Color.White,
                    ScaleX = 1.6,
                    ScaleY = 1.6
                };
                checkedSwitch.SetBinding(Switch.IsToggledProperty, "IsChecked");
                switchLayout.Children.Add(checkedSwitch);
                grid.Children.Add(switchLayout);

                var priceLabel = new Label
                {
                    TextColor = Color.Green,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                Grid.SetRow(priceLabel, 2);
                Grid.SetColumn(priceLabel, 1);
                priceLabel.SetBinding(Label.TextProperty, "Price");
                grid.Children.Add(priceLabel);

                var taxLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                Grid.SetRow(taxLayout, 2);
                Grid.SetColumn(taxLayout, 2);

                var taxLabel = new Label
                {
                    TextColor = Color.Green,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                taxLabel.SetBinding(Label.TextProperty, "Tax");
                taxLayout.Children.Add(taxLabel);

                var percentLabel = new Label
                {
                    Text = "%",
                    TextColor = Color.Green,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                taxLayout.Children.Add(percentLabel);
                grid.Children.Add(taxLayout);

                innerLayout.Children.Add(grid);
                cardFrame.Content = innerLayout;
                outerLayout.Children.Add(cardFrame);
                cell.View = outerLayout;
                return cell;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }
        }
    }
}
