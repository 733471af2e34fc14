using System;
using Xamarin.Forms;
using lanreTor.Services;
using lanreTor.Helpers;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using lanreTor.Models;
using System.Diagnostics;
using System.Linq;
using Acr.UserDialogs;
using lanreTor.Controls;
using lanreTor.Extensions;

namespace lanreTor.Views
{
    public partial class ReportForm : ContentPage
    {
        int RefreshValue = 3;
        DateTime RefreshStart;

        private AbsoluteLayout invMainLayout;
        private ScrollView MainPanel;
        private visGridData MySerialReportControl;
        private StackLayout SidePanel1;
        private Picker ItemNameList;
        private DatePicker fDate;
        private DatePicker tDate;
        private Label lblSerial;
        private Entry txtSerial;
        private Label lblXCRVertical;
        private Picker XCRVertical;
        private Label lblXCRHorizotal;
        private Picker XCRHorizotal;
        private CheckBox MyCheckBox20;
        private CheckBox MyCheckBox21;
        private CheckBox MyCheckBox22;
        private CheckBox MyCheckBox23;
        private CheckBox MyCheckBox42;
        private CheckBox MyCheckBox43;
        private CheckBox MyCheckBox31;
        private CheckBox MyCheckBox36;
        private CheckBox MyCheckBox37;

        private void InitializeComponent()
        {
            var buttonStyle = new Style(typeof(Button)) { ApplyToDerivedTypes = true };
            buttonStyle.Setters.Add(new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold });
            buttonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            buttonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.SteelBlue });

            var headerTabletStyle = new Style(typeof(Label)) { ApplyToDerivedTypes = true };
            headerTabletStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
            headerTabletStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            headerTabletStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });

            var detailTabletStyle = new Style(typeof(Label)) { ApplyToDerivedTypes = true };
            detailTabletStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            detailTabletStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Red });
            labelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            labelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });

            var entryStyle = new Style(typeof(Entry));
            entryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Black });
            entryStyle.Setters.Add(new Setter { Property = Entry.FontAttributesProperty, Value = FontAttributes.None });
            entryStyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Entry)) });

            Resources = new ResourceDictionary
            {
                { "Base64ToImageConverter", new ConverterBase64ImageSource() },
                { "btn_Style", buttonStyle },
                { "headerTablet", headerTabletStyle },
                { "detailTablet", detailTabletStyle },
                { "lbl_Style", labelStyle },
                { "ent_Style", entryStyle },
            };

            BackgroundColor = Color.DarkKhaki;
            Title = "Report form";

            var refreshItem = new ToolbarItem
            {
                Name = "MenuNew",
                Order = ToolbarItemOrder.Primary,
                IconImageSource = "refresh0.png",
                Text = Translate("Refresh"),
                Priority = 0,
            };
            refreshItem.Clicked += OnRefreshClicked;
            ToolbarItems.Add(refreshItem);

            var sideItem = new ToolbarItem
            {
                Name = "MenuNew",
                Order = ToolbarItemOrder.Primary,
                Text = "☰",
                Priority = 0,
            };
            sideItem.Clicked += OnOpenSideClicked;
            ToolbarItems.Add(sideItem);

            var serialItem = new ToolbarItem
            {
                Name = "MenuNew",
                Order = ToolbarItemOrder.Secondary,
                Text = Translate("Serial"),
                Priority = 1,
            };
            serialItem.Clicked += OnSerialClicked;
            ToolbarItems.Add(serialItem);

            var xCenterItem = new ToolbarItem
            {
                Name = "MenuNew",
                Order = ToolbarItemOrder.Secondary,
                Text = Translate("XCenter"),
                Priority = 2,
            };
            xCenterItem.Clicked += OnXCenterClicked;
            ToolbarItems.Add(xCenterItem);

            MySerialReportControl = new visGridData();
            MySerialReportControl.SetBinding(visGridData.ItemsSourceProperty, "UserSerialReportList", BindingMode.TwoWay);
            MySerialReportControl.SetBinding(visGridData.SelectedItemProperty, "MySerialItemSelected");

            var reportFrame = new Frame
            {
                BorderColor = Color.LightGray,
                Padding = new Thickness(1),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = MySerialReportControl,
            };

            var reportLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            reportLayout.Children.Add(reportFrame);

            MainPanel = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(2),
                Content = reportLayout,
            };
            AbsoluteLayout.SetLayoutBounds(MainPanel, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(MainPanel, AbsoluteLayoutFlags.All);

            var optionsGrid = new Grid();
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int row = 0; row < 13; row++)
                optionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            optionsGrid.Children.Add(new Label { Text = Translate("Item") }, 0, 0);

            ItemNameList = new Picker
            {
                TextColor = Color.Black,
                Title = Translate("Select Item"),
                TitleColor = Color.LightGray,
                ItemDisplayBinding = new Binding("FullName"),
                FontAttributes = FontAttributes.Bold,
            };
            ItemNameList.SetBinding(Picker.ItemsSourceProperty, "ItemList");
            ItemNameList.SetBinding(Picker.SelectedItemProperty, "lstItemsPOSData", BindingMode.TwoWay);
            ItemNameList.SetBinding(Picker.FontSizeProperty, "Font_Size");
            optionsGrid.Children.Add(ItemNameList, 0, 1);

            optionsGrid.Children.Add(new Label { Text = Translate("FromDate") }, 0, 2);

            fDate = new DatePicker { TextColor = Color.Black, Format = "d" };
            fDate.SetBinding(DatePicker.DateProperty, "PayDate");
            optionsGrid.Children.Add(fDate, 0, 3);

            optionsGrid.Children.Add(new Label { Text = Translate("ToDate") }, 0, 4);

            tDate = new DatePicker { TextColor = Color.Black, Format = "d" };
            tDate.SetBinding(DatePicker.DateProperty, "ToDate");
            optionsGrid.Children.Add(tDate, 0, 5);

            lblSerial = new Label { Text = Translate("Serial") };
            optionsGrid.Children.Add(lblSerial, 0, 6);

            txtSerial = new Entry
            {
                TextColor = Color.Black,
                Text = "",
                PlaceholderColor = Color.LightGray,
                Keyboard = Keyboard.Text,
            };
            optionsGrid.Children.Add(txtSerial, 0, 7);

            lblXCRVertical = new Label { Text = Translate("Item") };
            optionsGrid.Children.Add(lblXCRVertical, 0, 8);

            XCRVertical = CreateXCenterPicker("XCRVertical", "ItemXCRVertical");
            optionsGrid.Children.Add(XCRVertical, 0, 9);

            lblXCRHorizotal = new Label { Text = Translate("Item") };
            optionsGrid.Children.Add(lblXCRHorizotal, 0, 10);

            XCRHorizotal = CreateXCenterPicker("XCRHorizotal", "ItemXCRHorizotal");
            optionsGrid.Children.Add(XCRHorizotal, 0, 11);

            MyCheckBox20 = AddDocumentOption(optionsGrid, 8, "Purchase");
            MyCheckBox21 = AddDocumentOption(optionsGrid, 9, "Purchasesreturn");
            MyCheckBox22 = AddDocumentOption(optionsGrid, 10, "Sales");
            MyCheckBox23 = AddDocumentOption(optionsGrid, 11, "Salesreturn");
            MyCheckBox42 = AddDocumentOption(optionsGrid, 12, "deliverissue");
            MyCheckBox43 = AddDocumentOption(optionsGrid, 13, "Receiveissue");
            MyCheckBox31 = AddDocumentOption(optionsGrid, 14, "Transfer");
            MyCheckBox36 = AddDocumentOption(optionsGrid, 15, "PurchaseOrder");
            MyCheckBox37 = AddDocumentOption(optionsGrid, 16, "SalesOrder");

            var optionsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };
            optionsLayout.Children.Add(optionsGrid);

            var optionsFrame = new Frame
            {
                BorderColor = Color.Black,
                HasShadow = true,
                Content = new ScrollView { Content = optionsLayout },
            };

            SidePanel1 = new StackLayout
            {
                BackgroundColor = Color.LightGray,
                WidthRequest = 250,
                IsVisible = false,
            };
            AbsoluteLayout.SetLayoutBounds(SidePanel1, new Rectangle(0, 0, 250, 1));
            AbsoluteLayout.SetLayoutFlags(SidePanel1, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
            SidePanel1.Children.Add(optionsFrame);

            invMainLayout = new AbsoluteLayout { BackgroundColor = Color.Azure };
            invMainLayout.Children.Add(MainPanel);
            invMainLayout.Children.Add(SidePanel1);

            Content = invMainLayout;
        }

        /// <summary>
        /// Both cost-centre pickers share the XCenters source and differ only in their title and in
        /// the property their selection writes back to.
        /// </summary>
        private static Picker CreateXCenterPicker(string titleKey, string selectedItemPath)
        {
            var picker = new Picker
            {
                TextColor = Color.Black,
                Title = Translate(titleKey),
                TitleColor = Color.LightGray,
                ItemDisplayBinding = new Binding("Name"),
                FontAttributes = FontAttributes.Bold,
            };
            picker.SetBinding(Picker.ItemsSourceProperty, "XCenters");
            picker.SetBinding(Picker.SelectedItemProperty, selectedItemPath, BindingMode.TwoWay);
            picker.SetBinding(Picker.FontSizeProperty, "Font_Size");
            return picker;
        }

        /// <summary>
        /// Each document-type option starts checked. It is placed at the given grid row, so the
        /// rows must stay distinct within one column.
        /// </summary>
        private static CheckBox AddDocumentOption(Grid grid, int row, string textKey)
        {
            var checkBox = new CheckBox { IsChecked = true };

            var option = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            option.Children.Add(checkBox);
            option.Children.Add(new Label
            {
                Text = Translate(textKey),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 0, 0),
            });

            grid.Children.Add(option, 0, row);
            return checkBox;
        }

        /// <summary>
        /// Resolves a localisation key outside XAML by calling the markup extension directly with
        /// no service provider.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        // This OnAppearing belongs to another app (Global.GlobalDB, Setting, StaticValues, Busy, web
        // refresh of Item/POS_pos_datum); none of it exists here, so it stays out of the build.
#if REPORTFORM_GLOBAL_APP
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The report panel is hidden while data loads and shown again once the loading dialog
            // is up.
            MainPanel.IsVisible = false;
            using (new Busy(this, true))
            {
                try
                {
                    var m_profile = UserDialogs.Instance.Loading("در حال دریافت اطلاعات");
                    MainPanel.IsVisible = true;
                    HeaderTextColor = Color.Black;
                    HeaderLabelStyle = "SmallHeaderLabelStyle";

                    var localtoUTC = DateTime.Now.Date.ToUniversalTime();
                    var ContextGuid = Global.ContextGuid;
                    Setting refreshData = Global.GlobalDB.Table<Setting>().Where(i => i.Guid == StaticValues.RefreshData).FirstOrDefault();
                    
                    if (refreshData!= null)
                        RefreshValue = int.Parse(refreshData.Value);

                    // The server refresh runs only when the stored RefreshData setting is 0. With
                    // no setting the value stays 3, and the page then reads only from the local
                    // database.
                    if (RefreshValue == 0)
                    {
                        ReportFormViewModel mobileData = new ReportFormViewModel();
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            mobileData.ItemList.Clear();
                            mobileData.lstItemsPOSData.Clear();
                            var values = Global.Honey.Get<ReportFormData[]>(
                            g => g.GetReportFormData($"{localtoUTC}/{ContextGuid}"));
                            foreach (var value in values)
                            {
                                mobileData.ItemList.Add(value.Item);
                                mobileData.lstItemsPOSData.Add(value.POSu);
                            }



                            // The blank item and the zeroed POS row are put at index 0. Both go
                            // into the local tables, then RemoveAt(0) takes them back out of the
                            // in-memory lists, so index 0 of each list must still be the inserted
                            // blank.
                            var Item = new Item { Name = "", FullName = "" };
                            mobileData.ItemList.Insert(0, Item);
                            mobileData.lstItemsPOSData.Insert(0, new POS_pos_datum { BeforeDecimal = 0, AfterDecimal = 0 });
                            {
                                Setting ss1 = Global.GlobalDB.Table<Setting>().Where(s => s.Name == Setting.ItemCode).FirstOrDefault();
                                Setting ss2 = Global.GlobalDB.Table<Setting>().Where(s => s.Name == Setting.PosOrderGroupItemsBy).FirstOrDefault();

                                PosSetting pi = new PosSetting { Name = ss1.Name, Guid = ss1.Guid, FontSize = ss1.FontSize, Value = ss1.Value, GPosGuid = "0" };
                                PosSetting po = new PosSetting { Name = ss2.Name, Guid = ss2.Guid, FontSize = ss2.FontSize, Value = ss2.Value, GPosGuid = "0" };

                                // These two inserts add new PosSetting rows on every online
                                // refresh. They throw if either setting row is missing, because
                                // ss1 and ss2 would be null.
                                Global.GlobalDB.Insert(pi);
                                Global.GlobalDB.Insert(po);
                            }

                            // The old rows are cleared before the fetched ones are inserted, so
                            // the tables hold only this refresh's data. If the inserts fail, the
                            // tables are left empty.
                            Global.GlobalDB.DeleteAll<Item>();
                            Global.GlobalDB.DeleteAll<POS_pos_datum>();

                            Global.GlobalDB.InsertAll(mobileData.ItemList);
                            Global.GlobalDB.InsertAll(mobileData.lstItemsPOSData);

                            mobileData.ItemList.RemoveAt(0);
                            mobileData.lstItemsPOSData.RemoveAt(0);

                            Setting lastRefresh = new Setting { Guid = StaticValues.LastRefresh, Value = $"{DateTime.Now.ToUniversalTime()}" };
                            Global.GlobalDB.InsertOrReplace(lastRefresh);

                        }
                        else
                        {
                            mobileData.ItemList = Global.SDB.GetAllRows<Item>();
                        }
                    }

                    Setting lastRefreshDB = Global.GlobalDB.Table<Setting>().Where(s => s.Guid == StaticValues.LastRefresh).FirstOrDefault();
                    DateTime lastRefreshDate = DateTime.Now;
                    
                    if (lastRefreshDB != null)
                        lastRefreshDate = lastRefreshDB.Value == "" ? DateTime.Now : DateTime.Parse(lastRefreshDB.Value);

                    // The picker is always filled from the local tables, not from mobileData.
                    // Online or offline, the page shows what is stored in the database.
                    ReportFormViewModel viewItems = new ReportFormViewModel()
                    {
                        ItemList = new System.Collections.ObjectModel.ObservableCollection<Item>(Global.GlobalDB.Table<Item>().ToList()),
                        lstItemsPOSData = new System.Collections.ObjectModel.ObservableCollection<POS_pos_datum>(Global.GlobalDB.Table<POS_pos_datum>().ToList()),
                        FromDate = DateTime.Now,
                        RefreshDate = lastRefreshDate,
                        ToDate = DateTime.Now,
                    };
                    
                    

                    Setting SerialCtrl = Global.GlobalDB.Table<Setting>().Where(i => i.Guid == StaticValues.SERIALCTRL).FirstOrDefault();

                    ItemNameList.Title = Global.AppResource.GetString("ItemName", LanguageCode);

                    fDate.Date = viewItems.FromDate;
                    // The to-date starts at the last refresh time, not at viewItems.ToDate.
                    tDate.Date = viewItems.RefreshDate;
                    // The purchase option is checked only when the SERIALCTRL setting is exactly
                    // "true". A missing setting leaves it unchecked.
                    MyCheckBox20.IsChecked = SerialCtrl != null ? SerialCtrl.Value == "true" : false;

                    // With no items, the loader is hidden and the page stays without a binding
                    // context on the picker.
                    if (viewItems.ItemList is null || viewItems.lstItemsPOSData is null || viewItems.ItemList.Count <= 0)
                    {
                        UserDialogs.Instance.HideLoading();
                        IsBusy = false;
                        return;
                    }
                    else
                    {
                        ItemNameList.Title = Global.AppResource.GetString("ItemName", LanguageCode);
                        ItemNameList.BindingContext = viewItems;

                        if (viewItems.ItemList.Count > 0)
                            ItemNameList.SelectedIndex = 0;

                        UserDialogs.Instance.HideLoading();
                        IsBusy = false;
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    IsBusy = false;
                    Global.AlertMessage.ShowAlert("ErrorReadingData", "خطایی در بارگذاری صفحه رخ دادآدرس‌های متفاوت پیدا شد", LanguageCode);
                    return;
                }
            }
        }
#endif
    }
}
