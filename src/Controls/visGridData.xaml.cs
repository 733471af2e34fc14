/*
 * A Xamarin.Forms content view that shows a bound collection as a table: a header row built in
 * code sits above a ListView whose row template is generated from the Columns list. Assigning
 * Columns rebuilds the header, and assigning ItemsSource fixes column widths, sizes the header,
 * builds the row template and restores the selection. AdjustColumnWidth recomputes widths from the
 * main page's size at construction, on size changes and through RefreshLayout. In right-to-left
 * flow the Columns list is reversed in place once per control, tracked by a shared flag, and the
 * header is rebuilt afterwards. Tapping a row sets SelectedItem and raises ItemTapped, and the
 * first appearance of the selected item triggers a scroll to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using lanreTor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class visGridData : ContentView
    {
        /// <summary>
        /// Limits the automatic scroll in ItemsListView_ItemAppearing to once per items source;
        /// OnItemsSourceChanged clears it.
        /// </summary>
        private bool _hasScrolledToSelected = false;
        /// <summary>
        /// Set once the Columns list has been reversed for right-to-left flow and never cleared in
        /// this class, so the reversal happens at most once per control even if width code runs
        /// many times or a new Columns list is assigned later.
        /// </summary>
        private bool _columnsReversedForRTL;

        public visGridData()
        {
            InitializeComponent();
            // The control is its own binding context, so bindings declared in its XAML resolve
            // against these bindable properties.
            this.BindingContext = this;

            ItemsListView.ItemAppearing += ItemsListView_ItemAppearing;

            // If MainPage or Columns is not set yet, this returns without changes; OnSizeChanged
            // and RefreshLayout run the same work again later.
            AdjustColumnWidth();

            this.SizeChanged += OnSizeChanged;
        }

        public void RefreshLayout()
        {
            AdjustColumnWidth();
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            AdjustColumnWidth();
        }

        /// <summary>
        /// Recomputes column widths from the main page's size, with two paths chosen by
        /// clsCommon.IsArabic. Any exception is swallowed, leaving whatever widths were set before
        /// it.
        /// </summary>
        void AdjustColumnWidth()
        {
            try
            {
                // انتظر أن يكون Application.Current.MainPage موجود
                if (Xamarin.Forms.Application.Current?.MainPage == null)
                    return;
                
                
                if (Columns == null || Columns.Count == 0)
                    return;

                // Uses the whole page's size, not this control's, so a narrow grid on a wide page
                // is still treated as wide.
                var availableWidth = Application.Current.MainPage.Width;
                var availableHeight = Application.Current.MainPage.Height;
                
                // تحقق من أن القيم صالحة
                if (availableWidth <= 0 || availableHeight <= 0)
                    return;

                bool isLandscape = availableWidth > availableHeight;
                
                
                double totalWidth = clsCommon.IsArabic ? 0d  : CalculateTotalGridWidth();

                if (!clsCommon.IsArabic)
                {
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        if (Columns[i].Width.IsStar)
                        {
                            // Example: a 400 by 800 portrait page is neither landscape nor wider
                            // than 500, so each star column becomes a fixed 300. Once fixed it is
                            // no longer star, so later calls, even after rotating to landscape,
                            // leave it at 300.
                            if (isLandscape || availableWidth > 500)
                            {
                                Columns[i].Width = new GridLength(1, GridUnitType.Star);
                            }
                            else
                            {
                                Columns[i].Width = new GridLength(300);
                            }
                        }

                        if (Columns[i].Width.Value > 0)
                        {
                            // Columns still sized in stars are counted as 300 in this running sum.
                            totalWidth += Columns[i].Width.IsAbsolute ? Columns[i].Width.Value : 300;
                        }
                    }

                    // تحقق من الاتجاه RTL لمرة واحدة فقط، وبعد انتهاء الحسابات
                    if (this.FlowDirection == FlowDirection.RightToLeft && !_columnsReversedForRTL)
                    {
                        // List.Reverse works in place, so any other holder of this list sees the
                        // new order; the header is rebuilt so its titles match.
                        Columns.Reverse();
                        _columnsReversedForRTL = true;
                        BuildHeaderGrid();
                    }

                    // تحديث العرض مرة واحدة فقط وبتأخير خفيف إن لزم
                    if (clsCommon.IsArabic)
                    {
                        Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
                        {
                            HeaderGrid.WidthRequest = totalWidth;
                            return false;
                        });
                    }
                }
                else
                {
                    totalWidth = 0;
                    // Star columns become absolute here, so later calls treat them as fixed and
                    // subtract them. For example, with a portrait width of 400 and fixed columns
                    // of 100 and 80 followed by a star column: remaining is 220, so the star
                    // column gets 220.
                    double remainingWidth = availableWidth;

                    for (int i = 0; i < Columns.Count; i++)
                    {
                        var col = Columns[i];

                        if (!col.Width.IsStar)
                        {
                            remainingWidth -= col.Width.Value;
                        }
                        else
                        {
                            // The double converts to an absolute GridLength, so on the next call
                            // this column counts as fixed and is subtracted.
                            col.Width = remainingWidth;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // معالجة الخطأ
            }
        }

        /// <summary>
        /// Scrolls to the selected item the first time its row appears. The == test on object is
        /// reference equality, so an equal but different instance does not trigger the scroll.
        /// </summary>
        void ItemsListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                if (!_hasScrolledToSelected && SelectedItem != null && e.Item == SelectedItem)
                {
                    ItemsListView.ScrollTo(SelectedItem, ScrollToPosition.MakeVisible, true);
                    _hasScrolledToSelected = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        // ----------------------------------------------------------------
        // BindableProperty: HeaderFontSize
        // ----------------------------------------------------------------
        public static readonly BindableProperty HeaderFontSizeProperty =
            BindableProperty.Create(
                nameof(HeaderFontSize),
                typeof(double),
                typeof(visGridData),
                14d,
                BindingMode.OneWay,
                propertyChanged: OnHeaderFontSizeChanged);

        /// <summary>
        /// Font size for header titles, default 14; a change rebuilds the whole header.
        /// </summary>
        public double HeaderFontSize
        {
            get => (double)GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }

        private static void OnHeaderFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (visGridData)bindable;
            // عند تغيّر الحجم، نعيد بناء صف العناوين
            control.BuildHeaderGrid();
        }

        // ----------------------------------------------------------------
        // BindableProperty: HeaderBackgroundColor
        // ----------------------------------------------------------------
        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create(
                nameof(HeaderBackgroundColor),
                typeof(Color),
                typeof(visGridData),
                Color.LightBlue,
                BindingMode.OneWay,
                propertyChanged: OnHeaderBackgroundColorChanged);

        /// <summary>
        /// Header background, default LightBlue; applied straight to HeaderGrid on change and
        /// reapplied by every BuildHeaderGrid.
        /// </summary>
        public Color HeaderBackgroundColor
        {
            get => (Color)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        private static void OnHeaderBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (visGridData)bindable;
            // تنفيذ تغيير لون خلفية الصف الثابت مباشرة
            control.HeaderGrid.BackgroundColor = control.HeaderBackgroundColor;
        }

        // ----------------------------------------------------------------
        // BindableProperty: DataFontSize
        // ----------------------------------------------------------------
        public static readonly BindableProperty DataFontSizeProperty =
            BindableProperty.Create(
                nameof(DataFontSize),
                typeof(double),
                typeof(visGridData),
                14d,
                BindingMode.OneWay,
                propertyChanged: OnDataFontSizeChanged);

        /// <summary>
        /// Font size for data labels, default 14. The row template's factory reads it each time it
        /// creates a cell, so cells made before a change keep the size they were built with.
        /// </summary>
        public double DataFontSize
        {
            get => (double)GetValue(DataFontSizeProperty);
            set => SetValue(DataFontSizeProperty, value);
        }

        private static void OnDataFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (visGridData)bindable;
            // نحتاج لإعادة إنشاء DataTemplate لتضمين FontSize الجديد
            control.ItemsListView.ItemTemplate = control.ItemsListView.ItemTemplate;
        }

        /// <summary>
        /// Shared change handler for ColStarWidth; it only rebuilds the header, and column widths
        /// already converted stay as they are until ItemsSource changes again.
        /// </summary>
        private static void OnDataStarWidthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (visGridData)bindable;
            control.BuildHeaderGrid();
        }

        // ----------------------------------------------------------------
        // BindableProperty: ColStarWidth
        // ----------------------------------------------------------------
        public static readonly BindableProperty ColStarWidthProperty =
            BindableProperty.Create(
                nameof(ColStarWidth),
                typeof(double),
                typeof(visGridData),
                300d,
                BindingMode.OneWay,
                propertyChanged: OnDataStarWidthChanged);

        /// <summary>
        /// Width in units given to star columns other than the last when ItemsSource is set, and
        /// counted for star columns in CalculateTotalGridWidth; a value of 0 falls back to 300 in
        /// OnItemsSourceChanged.
        /// </summary>
        public double ColStarWidth
        {
            get => (double)GetValue(ColStarWidthProperty);
            set => SetValue(ColStarWidthProperty, value);
        }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable),
                typeof(visGridData),
                default(IEnumerable),
                BindingMode.OneWay,
                propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// Assigning this triggers OnItemsSourceChanged, which regenerates widths and the row
        /// template.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly BindableProperty ColumnsProperty =
            BindableProperty.Create(
                nameof(Columns),
                typeof(List<GridDataColumnDefinition>),
                typeof(visGridData),
                null,
                BindingMode.OneWay,
                propertyChanged: OnColumnsChanged);

        /// <summary>
        /// Columns must be assigned before ItemsSource, since OnItemsSourceChanged returns early
        /// while it is null or empty. The control changes the entries' Width values and may reverse
        /// the list in place, so a list shared with other code sees those changes.
        /// </summary>
        public List<GridDataColumnDefinition> Columns
        {
            get => (List<GridDataColumnDefinition>)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>
        /// SelectedItem is set before ItemTapped is raised, so handlers already see the new
        /// selection; exceptions thrown by handlers are swallowed here.
        /// </summary>
        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var item = e.Item;
                SelectedItem = item; // هذا سيولّد PropertyChanged تلقائيًا
                ItemTapped?.Invoke(this, e);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Two-way, so selections made by tapping flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
                    BindableProperty.Create(
                        nameof(SelectedItem),
                        typeof(object),
                        typeof(visGridData),
                        default(object),
                        BindingMode.TwoWay
                        );

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Sums absolute widths and counts each star column as ColStarWidth; other kinds add
        /// nothing. Example: widths 100, 80 and one star with ColStarWidth 300 give 480. Returns 0
        /// if anything throws.
        /// </summary>
        private double CalculateTotalGridWidth()
        {
            try
            {
                double totalWidth = 0;
                foreach (var column in Columns)
                {
                    if (column.Width.IsAbsolute)
                    {
                        totalWidth += column.Width.Value;
                    }
                    else if (column.Width.IsStar)
                    {
                        totalWidth += this.ColStarWidth;
                    }
                }
                return totalWidth;
            }
            catch (Exception)
            {
                // في حال حدوث خطأ، إرجاع قيمة افتراضية
                return 0;
            }
        }

        /// <summary>
        /// Runs on each new items source: normalizes column widths, clamps the total width to the
        /// page when the overflow is small, reverses columns once for right-to-left, sizes the
        /// header and builds a fresh row template, then restores the selection. Exceptions are
        /// swallowed, so a failure part way leaves earlier steps applied.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldVal, object newVal)
        {
            try
            {
                // With no MainPage there is no screen width yet, so no clamping to it is done.
                var availableWidth = Application.Current?.MainPage?.Width ?? double.PositiveInfinity;

                var control = (visGridData)bindable;
                // A new source may contain the selected item again, so the one-time scroll is
                // re-armed.
                control._hasScrolledToSelected = false;

                double defaultWidth = control.ColStarWidth == 0 ? 300d : control.ColStarWidth;
                double totalWidth = 0;

                if (control.Columns == null)
                    return;

                if (control.Columns?.Count <= 0)
                    return;

                // Columns whose Width.Value is 0 are neither converted nor counted. Example with
                // ColStarWidth 0: star, 120, star becomes 300, 120, star, and the total is 300 +
                // 120 + 300 = 720.
                for (int i = 0; i < control.Columns.Count; i++)
                {
                    var column = control.Columns[i];
                    if (column.Width.Value > 0){
                        if (i != control.Columns.Count - 1)
                        {
                            if (column.Width.IsStar)
                            {
                                column.Width = new GridLength(defaultWidth);
                            }
                        }
                        else
                        {
                            // The last column becomes one star whatever its width was, so it fills
                            // leftover row space, yet it is counted as defaultWidth in the total.
                            column.Width = new GridLength(1, GridUnitType.Star);
                        }
                        totalWidth += column.Width.IsAbsolute ? column.Width.Value : defaultWidth;
                    }
                }


                // Only an overflow of at most 150 is clamped. Example: a total of 720 on a
                // 600-wide page is clamped to 600, but on a 500-wide page it stays 720, so header
                // and rows run past the screen.
                if (availableWidth < totalWidth && (totalWidth - availableWidth) <= 150)
                {
                    totalWidth = availableWidth;
                }

                // This runs after the width loop, so the star column made last ends up first once
                // reversed.
                if (control.FlowDirection == FlowDirection.RightToLeft && !control._columnsReversedForRTL)
                {
                    control.Columns.Reverse();
                    control._columnsReversedForRTL = true;
                    control.BuildHeaderGrid();
                }

                // The header width is set on the main thread so the change reaches the view's
                // layout.
                Device.BeginInvokeOnMainThread(() =>
                {
                    control.HeaderGrid.WidthRequest = totalWidth;
                });

                // The factory runs once per created cell and reads control.Columns at that moment,
                // so it uses the current list rather than a copy made here. Each row is 40 high
                // and as wide as the computed total.
                control.ItemsListView.ItemTemplate = new DataTemplate(() =>
                {
                    var rootGrid = new Grid
                    {
                        Padding = 0,
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        WidthRequest = totalWidth
                    };

                    rootGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });

                    for (int i = 0; i < control.Columns.Count; i++)
                    {
                        var colDef = control.Columns[i];
                        // Widths come from the same definitions the header uses, so data columns
                        // line up under the header titles.
                        rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = colDef.Width });

                        View cellView;

                        // A column type of exactly "Bool" gives a read-only checkbox; any other
                        // value, null included, gives a text label.
                        if (colDef.ColumnType == "Bool")
                        {
                            var checkBox = new CheckBox
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                IsEnabled = false
                            };
                            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(colDef.BindingPath));
                            cellView = checkBox;
                        }
                        else
                        {
                            var label = new Label
                            {
                                Padding = new Thickness(4, 0),
                                VerticalOptions = LayoutOptions.Center,
                                TextColor = Color.Black,
                                FontSize = control.DataFontSize,
                                HorizontalTextAlignment = control.FlowDirection == FlowDirection.RightToLeft
                                                             ? TextAlignment.End
                                                             : TextAlignment.Start
                            };
                            label.SetBinding(Label.TextProperty, new Binding(colDef.BindingPath));
                            cellView = label;
                        }

                        // Each cell sits in a 2 by 2 grid: content top left, with a 1-unit right
                        // column and bottom row holding gray lines that draw the cell borders.
                        var cellGrid = new Grid
                        {
                            Padding = 0,
                            RowSpacing = 0,
                            ColumnSpacing = 0
                        };
                        cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                        cellGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });

                        cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });

                        cellGrid.Children.Add(cellView, 0, 0);

                        cellGrid.Children.Add(new BoxView { BackgroundColor = Color.LightGray }, 1, 0);
                        // The right line spans both rows so it reaches down to the bottom border.
                        Grid.SetRowSpan(cellGrid.Children[cellGrid.Children.Count - 1], 2);

                        cellGrid.Children.Add(new BoxView { BackgroundColor = Color.LightGray }, 0, 1);

                        rootGrid.Children.Add(cellGrid, i, 0);
                    }

                    return new ViewCell { View = rootGrid };
                });

                // After a 100 ms delay on the main thread, the ListView's own selection is set
                // from SelectedItem and the list scrolls to it.
                if (control.SelectedItem != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await System.Threading.Tasks.Task.Delay(100);
                        control.ItemsListView.SelectedItem = control.SelectedItem;
                        control.ScrollToSelectedItem();
                    });
                }
            }
            catch (Exception ex)
            {
                // معالجة الخطأ
            }
        }

        /// <summary>
        /// Returns the first element whose Equals matches the given item, or null when either
        /// argument is null or nothing matches.
        /// </summary>
        private static object FindEquivalentItem(IEnumerable items, object selectedItem)
        {
            if (items == null || selectedItem == null)
                return null;

            foreach (var item in items)
            {
                if (item.Equals(selectedItem))  // مقارنة عبر Equals
                    return item;
            }
            return null;
        }
        // ----------------------------------------------------------------
        // (4) خاصية المعرّفة القياسية للأعمدة Columns
        // ----------------------------------------------------------------
        private static void OnColumnsChanged(BindableObject bindable, object oldVal, object newVal)
        {
            var control = (visGridData)bindable;
            control.BuildHeaderGrid();
        }

        /// <summary>
        /// Clears and rebuilds the header grid, one column per definition with the same width. For
        /// each column it adds a right-edge vertical line, a bottom line spanning all columns and a
        /// bold title. If Columns is null the header is left empty.
        /// </summary>
        private void BuildHeaderGrid()
        {
            try
            {
                HeaderGrid.ColumnDefinitions.Clear();
                HeaderGrid.Children.Clear();

                if (Columns is null) return;

                HeaderGrid.BackgroundColor = HeaderBackgroundColor;

                for (int i = 0; i < Columns.Count; i++)
                {
                    var colDef = Columns[i];
                    HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = colDef.Width });

                    var title = new Label
                    {
                        Text = colDef.HeaderText,
                        Padding = new Thickness(4, 0),
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = Color.Black,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = this.HeaderFontSize,
                        HorizontalTextAlignment = this.FlowDirection == FlowDirection.RightToLeft
                                                     ? TextAlignment.End
                                                     : TextAlignment.Start,
                    }; title.Style = (Style)Application.Current.Resources["headerTablet"];

                    if (colDef.Width.IsStar)
                    {
                        new ContentView { Content = title }.MinimumWidthRequest = this.ColStarWidth;
                    }

                    if (i >= 0)
                    {
                        var verticalLine = new BoxView
                        {
                            WidthRequest = 1,
                            BackgroundColor = Color.LightGray,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Fill
                        };
                        HeaderGrid.Children.Add(verticalLine, i, 0);
                    }
                    var horizontalLine = new BoxView
                    {
                        HeightRequest = 1,
                        BackgroundColor = Color.LightGray,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // Placed in column 0 and widened below to span every column, giving the bottom
                    // border under the whole header.
                    HeaderGrid.Children.Add(horizontalLine, 0, 0);
                    Grid.SetColumnSpan(horizontalLine, Columns.Count);

                    HeaderGrid.Children.Add(title, i, 0);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Gives callers direct access to the inner list for operations this control does not wrap.
        /// </summary>
        public ListView? InnerListView => this.ItemsListView;

        /// <summary>
        /// Scrolls to SelectedItem with animation when it is set; nothing here checks that the item
        /// is in the current source.
        /// </summary>
        public void ScrollToSelectedItem()
        {
            if (SelectedItem != null)
            {
                ItemsListView.ScrollTo(SelectedItem, ScrollToPosition.MakeVisible, true);
            }
        }
    }
}
