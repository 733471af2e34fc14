/*
 * Handles the basket interactions of the POS order page. Tap, toggle and text events on basket
 * lines read a line number and quantity from the element that raised them and pass these to
 * basketHandler. Each handler then stores the returned or reloaded basket and redraws it through
 * DisplayOrder. Several handlers do this work on a background task and send error alerts back to
 * the main thread. A shared loading flag silences the quantity and promo handlers while the page
 * draws itself. Auto sync of orders runs on a repeating timer that a generation counter cancels
 * whenever the setting is toggled again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class POSOrderPage : ContentPage
    {
        /// <summary>
        /// Set true while the page redraws itself, so that TextChanged and Toggled events raised by
        /// bound values return early instead of writing quantities back to the basket.
        /// </summary>
        bool loading = false;
        /// <summary>
        /// Seconds between automatic order syncs, read once when the page is created;
        /// AutoSyncOrders_Tapped clamps it into 10 to 120 before each use and keeps the clamped
        /// value.
        /// </summary>
        private int autoSyncInterval = (int)Preferences.OpenAutoSyncInterval;
        /// <summary>
        /// Bumped on every auto sync toggle; each timer captures the value current when it started
        /// and stops once the two differ, so only the most recently started timer keeps syncing.
        /// </summary>
        private int autoSyncGeneration = 0;

        public POSOrderPage()
        {
            InitializeComponent();
            // Loads all customers into the picker and preselects the first one.
            cmbCustomers.ItemsSource = CustomersRepository.GetAllCustomers(false);
            cmbCustomers.IsVisible = true;
            cmbCustomers.SelectedIndex = 0;
            LocalHelper lHelper = new LocalHelper();
            lblCurrencySymbol.Text = lHelper.GetPriceFormat(Preferences.Currency);
            // Save is shown when POS mode is off or the POS order type is anything other than 1;
            // otherwise the button keeps its markup visibility.
            if (Preferences.UsePOS == 0 || Preferences.PosOrderType != 1)
            {
                btnSave.IsVisible = true;
            }
            MaterialsRepository.hasLocalStock = false;
            loading = true; // neded to avoid auto qty cal on pageload
            DisplayOrder();
            // Cleared only after DisplayOrder returns, so from here on user edits reach the
            // handlers.
            loading = false;
        }

        void StckPlus_Tapped(System.Object sender, System.EventArgs e)
        {
            string lineText = ((TappedEventArgs)e).Parameter.ToString();
            var parts = lineText.Split('_');
            double line;
            double.TryParse(parts[0], out line);
            double qty;
            double.TryParse(parts[1], out qty);
            
                // The increment runs off the UI thread; a null result means the handler refused
                // the increase, so the alert goes to the main thread and the current basket is
                // kept.
                Task.Run(() =>
                {
                    var aux = basketHandler.IncrementQuantity(line, Preferences.CostCentre, qty);
                    if (aux == null)
                    {
                        InvokeOnMainThread(() =>
                        {
                            DisplayAlert(Res.AppResources.Error, Res.AppResources.UnableToAddMore, "Close");
                        });
                    }
                    else
                    {
                        basket = aux;
                        DisplayOrder();
                    }
                });

        }
        void StckMinus_Tapped(System.Object sender, System.EventArgs e)
        {
            string lineText = ((TappedEventArgs)e).Parameter.ToString();
            var parts = lineText.Split('_');
            // Parse throws on a malformed part, and it does so before any background work starts.
            var line = double.Parse(parts[0]);
            var qty = double.Parse(parts[1]);
            Task.Run(() =>
            {
                // The decrement result is stored without a null check, so whatever
                // DecrementQuantity returns becomes the basket.
                basket = basketHandler.DecrementQuantity(line, Preferences.CostCentre, qty);
                DisplayOrder();
            });
        }

        private void SchPromo_Toggled(object sender, ToggledEventArgs e)
        {
            // Ignores toggles raised while the page is binding its own values.
            if (loading)
                return;
            try
            {
                var item = sender as Switch;
                // Line is read by reflection, so any binding context type with a Line property
                // works; a context without one throws and ends in the catch below.
                var line = Convert.ToDouble(item.BindingContext.GetType().GetProperty("Line").GetValue(item.BindingContext, null));
                var qty = 0;
                // The quantity comes from the txtQty entry found two parents up from the switch;
                // it is truncated to an int, so 2.7 becomes 2 and unparsable text becomes 0.
                Double.TryParse(((Entry)(item.Parent.Parent.FindByName("txtQty"))).Text, out var tQty);

                qty = (int)tQty;
                BasketItem basketItem;
                // The last SetQuantity argument picks a price level, and its meaning flips with
                // the customer: with Price12 above 0, on selects 2 and off selects 1; otherwise on
                // selects 1 and off selects 2.
                if (CurrentCustomer.Price12 > 0)
                {
                    if (item.IsToggled)
                        basketItem = basketHandler.SetQuantity(line, Preferences.CostCentre, qty, 2);
                    else
                        basketItem = basketHandler.SetQuantity(line, Preferences.CostCentre, qty, 1);
                }
                else
                {
                    if (item.IsToggled)
                        basketItem = basketHandler.SetQuantity(line, Preferences.CostCentre, qty, 1);
                    else
                        basketItem = basketHandler.SetQuantity(line, Preferences.CostCentre, qty, 2);
                }

                // A null item only raises the alert; the basket is reloaded either way, so the
                // display follows the stored order whether or not the change was accepted.
                if (basketItem == null)
                {
                    InvokeOnMainThread(() =>
                    {
                        DisplayAlert(Res.AppResources.Error, Res.AppResources.UnableToAddMore, "Close");
                    });
                }
                basket = GetOrder();
                DisplayOrder();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        void Qty_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            if (loading)
                return;
            var item = sender as Entry;
            double line;
            // Same reflective Line lookup as the promo switch, run on the entry's binding context.
            Double.TryParse(item.BindingContext.GetType().GetProperty("Line").GetValue(item.BindingContext, null).ToString(), out line);
            Double.TryParse(((Entry)item).Text, out var qty);
            // Empty, unparsable or non-positive text is ignored, so clearing the entry while
            // typing does not set the line to zero.
            if (qty <= 0)
                return;
            Task.Run(() =>
            {
                // Unlike the promo handler, no price level argument is passed here.
                var basketItem = basketHandler.SetQuantity(line, Preferences.CostCentre, qty);
                if (basketItem == null)
                {
                    InvokeOnMainThread(() =>
                    {
                        DisplayAlert(Res.AppResources.Error, Res.AppResources.UnableToAddMore, "Close");
                    });
                }
                // The basket is reloaded from GetOrder instead of being taken from SetQuantity,
                // which returns a single basket item.
                basket = GetOrder();
                DisplayOrder();
            });

        }

        /// <summary>
        /// Runs the same update when the entry is committed, without checking the loading flag.
        /// </summary>
        void Qty_Completed(System.Object sender, System.EventArgs e)
        {
            var item = sender as Entry;
            double line;
            Double.TryParse(item.BindingContext.GetType().GetProperty("Line").GetValue(item.BindingContext, null).ToString(), out line);
            Double.TryParse(((Entry)item).Text, out var qty);
            if (qty <= 0)
                return;
            Task.Run(() =>
            {
                basketHandler.SetQuantity(line, Preferences.CostCentre, qty);
                if (basket == null)
                {
                    InvokeOnMainThread(() =>
                    {
                        DisplayAlert(Res.AppResources.Error, Res.AppResources.UnableToAddMore, "Close");
                    });
                }
                basket = GetOrder();
                DisplayOrder();
            });

        }        

        /// <summary>
        /// Hides the sender layout once the selected items list has no children left.
        /// </summary>
        void lstSelectedItems_ChildRemoved(System.Object sender, Xamarin.Forms.ElementEventArgs e)
        {
            ((Xamarin.Forms.StackLayout)sender).IsVisible = lstSelectedItems.ChildrenCount > 0;
        }

        void ScanBarcode_tapped(System.Object sender, System.EventArgs e)
        {
            // With AskQtyOnScan the scan goes through a confirmation page that receives the basket
            // handler, this page, the keyboard, preferences and the main thread invoker; without a
            // touch screen, order polling is stopped first.
            if (Preferences.AskQtyOnScan)
            {
                if (!Preferences.UseTouchScreen)
                {
                    StopLookForOrders();
                }
                ConfirmationScanAction confirmationScanAction = new ConfirmationScanAction(basketHandler, this, KeyboardHelper.Current, Preferences, InvokeOnMainThread);
                Navigation.PushAsync(new ScanConfirmationPage(confirmationScanAction));
            }
            else
            {
                var item = sender as Frame;
                // Otherwise the tapped frame's context carries a basketItem property, and that
                // line is incremented by one on the UI thread.
                var basketItem = item.BindingContext.GetType().GetProperty("basketItem").GetValue(item.BindingContext, null);
                var line = ((BasketItem)basketItem).Line;
                // The extra true argument is passed only when the line's quantity unit equals the
                // configured second unit.
                if (((BasketItem)basketItem).QuantityUnit == Preferences.SecondUnit)
                {
                    basket = basketHandler.IncrementQuantity(line, Preferences.CostCentre, 1, true);
                }
                else
                {
                    basket = basketHandler.IncrementQuantity(line, Preferences.CostCentre, 1);
                }
                // A null result is both stored and reported; DisplayOrder is called either way.
                if (basket == null)
                {
                    DisplayAlert(Res.AppResources.Error, Res.AppResources.UnableToAddMore, "Close");
                }
                DisplayOrder();
            }
        }
        void AutoSyncOrders_Tapped(System.Object sender, System.EventArgs e)
        {
            // The new state is the inverse of the checkbox, saved as a setting before the checkbox
            // is updated.
            var shouldSyncOrders = !chkSyncOrders.IsChecked;

            var autoSyncOrders = new Setting
            {
                Key = SettingKeys.AutoSyncOrders,
                Value = shouldSyncOrders
            };

            SettingsRepository.Save(autoSyncOrders);
            chkSyncOrders.IsChecked = shouldSyncOrders;
            // Incrementing here also cancels any running timer when sync is turned off, though
            // that timer only stops at its next tick.
            var generation = ++autoSyncGeneration;

            if (shouldSyncOrders)
            {
                StopLookForOrders();
                // For example, a configured 5 becomes 10 and 300 becomes 120, so the sync never
                // runs more often than every 10 seconds or less often than every two minutes.
                if (autoSyncInterval < 10)
                {
                    autoSyncInterval = 10;
                }
                else if (autoSyncInterval > 120)
                {
                    autoSyncInterval = 120;
                }

                TimeSpan intervalTime = TimeSpan.FromSeconds(autoSyncInterval);

                // The timer stops once auto sync is toggled again; it only syncs while no flyout
                // page is set or this page is the current one.
                Xamarin.Forms.Device.StartTimer(intervalTime,
                        () =>
                        {
                            // A newer toggle has happened, and returning false ends this timer.
                            if (generation != autoSyncGeneration)
                                return false;
                            try
                            {
                                if (AppShell.CurrentFlyOutPage == null || AppShell.CurrentFlyOutPage is POSOrderPage)
                                {
                                    SyncOrders(false);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors are logged and the timer still repeats.
                                LogHelper.LogError(ex);
                            }
                            return true; // True = Repeat again, False = Stop the timer
                        });
            }
        }

        void ShowProductDetails_Tapped(System.Object sender, System.EventArgs e)
        {
            var item = sender as Frame;
            var basketItem = (BasketItem)item.BindingContext.GetType().GetProperty("basketItem").GetValue(item.BindingContext, null);
            
            // Looks for a grid already in the selected list whose first tap recognizer has a
            // string parameter starting with this line number before the underscore; the line is
            // compared as text, so the match depends on Line.ToString().
            if(lstSelectedItems.Children.Any(q =>
            q is Grid grid &&
            grid.GestureRecognizers.Count > 0 &&
            grid.GestureRecognizers[0] is TapGestureRecognizer tapGestureRecognizer &&
            tapGestureRecognizer.CommandParameter is string parameter &&
            parameter.Split("_")[0] == basketItem.Line.ToString()))
            {
                // Tapping a line whose detail is already shown removes it, so the tap toggles the
                // detail on and off.
                RemoveOrderDetail(item.BindingContext);
            } else 
            {
                ShowProductDetail(item.BindingContext, basketItem);
            }
        }

        /// <summary>
        /// Builds in code the ViewCell template for product cards, binding image, name, unit,
        /// selection, price and tax.
        /// </summary>
        private DataTemplate CreateProductItemTemplate()
        {
            object imageConverter;
            // The converter is looked up once per call, first in page resources and then in
            // application resources; if neither has it, the as cast yields null and the image
            // binding has no converter.
            if (!Resources.TryGetValue("Base64ToImageConverter", out imageConverter))
                Application.Current.Resources.TryGetValue("Base64ToImageConverter", out imageConverter);

            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                // Three fixed rows of 50 and three star columns in a 50:30:20 ratio, so the
                // columns take half, 30 percent and 20 percent of the width that remains after
                // spacing.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

                var image = new Image
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill
                };
                image.SetBinding(Image.SourceProperty, new Binding("Image", converter: imageConverter as IValueConverter));

                var imageFrame = new Frame
                {
                    BorderColor = Color.Black,
                    HeightRequest = 140,
                    Content = image
                };
                // The image spans all three rows of the first column.
                grid.Children.Add(imageFrame, 0, 0);
                Grid.SetRowSpan(imageFrame, 3);

                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                nameLabel.SetBinding(Label.TextProperty, "FullName");
                // The name spans both remaining columns of the top row.
                grid.Children.Add(nameLabel, 1, 0);
                Grid.SetColumnSpan(nameLabel, 2);

                var unitNameLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                unitNameLabel.SetBinding(Label.TextProperty, "UFullName");
                grid.Children.Add(unitNameLabel, 1, 1);

                var selectSwitch = new Switch
                {
                    OnColor = Color.LightGreen,
                    ThumbColor = Color.White,
                    ScaleX = 1.6,
                    ScaleY = 1.6
                };
                // The switch shows the bound IsChecked value in the middle row, right column.
                selectSwitch.SetBinding(Switch.IsToggledProperty, "IsChecked");
                var switchLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                switchLayout.Children.Add(selectSwitch);
                grid.Children.Add(switchLayout, 2, 1);

                var priceLabel = new Label
                {
                    TextColor = Color.Green,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                priceLabel.SetBinding(Label.TextProperty, "Price");
                grid.Children.Add(priceLabel, 1, 2);

                var taxLabel = new Label
                {
                    TextColor = Color.Green,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                taxLabel.SetBinding(Label.TextProperty, "Tax");
                var percentLabel = new Label
                {
                    Text = "%",
                    TextColor = Color.Green,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                var taxLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                taxLayout.Children.Add(taxLabel);
                taxLayout.Children.Add(percentLabel);
                // The tax value and a literal percent sign sit side by side with no spacing in the
                // bottom right cell.
                grid.Children.Add(taxLayout, 2, 2);

                var contentLayout = new StackLayout();
                contentLayout.Children.Add(grid);

                var cardFrame = new Frame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(1),
                    Margin = new Thickness(2),
                    HasShadow = true,
                    Content = contentLayout
                };

                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HeightRequest = 170,
                    Margin = new Thickness(2, 5, 2, 5),
                    BackgroundColor = Color.LightGray
                };
                rowLayout.Children.Add(cardFrame);

                // The card sits in a gray row 170 high and is returned as a ViewCell for a list
                // view.
                return new ViewCell { View = rowLayout };
            });
        }
    }
}
