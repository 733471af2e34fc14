/*
 * Code-behind for a Xamarin.Forms page that lists Serial items as cards and filters them with a
 * set of toggle buttons. Every filter button flips one of the "only" flags and then calls
 * KeywordHanlder, which rebuilds the bound userList from SerialList_viewmodel.userList.
 * ClearFilter undoes the filters by calling the handler of each flag that is set, which turns it
 * off again. Tapping a card stores the tapped item's serial in SerialItemPage_viewmodel and opens
 * SerialItemPage.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

using lanreTor.ViewModels;
using lanreTor.Helpers;
using lanreTor.Extensions;
using lanreTor.Models;
using System.Collections.ObjectModel;

namespace lanreTor.Views
{
    public partial class SerialListPage : ContentPage
    {

        /// <summary>
        /// The collection the list view is bound to; its contents are cleared and refilled in place
        /// by KeywordHanlder, so the view updates through collection-change notifications.
        /// </summary>
        private readonly ObservableCollection<Serial> userList;
        public ICommand ItemTappedCommand { get; private set; }

        // for filter
        List<Serial> lists;
        /// <summary>
        /// The filter page is created once and then reused on every later StartFilter call.
        /// </summary>
        List<Serial> searchResult;


        // for add serial
        SerialItemPage2 itemPage;
        /// <summary>
        /// Kept so StartFilter pushes the same ItemFilterPage2 instance each time.
        /// </summary>
        ItemFilterPage2 itemFilterPage;



        public SerialListPage()
        {
            InitializeComponent();
            // userList starts as an empty collection here; KeywordHanlder clears userList and
            // needs it set.
            userList = new ObservableCollection<Serial>();
            serialList.ItemsSource = userList;
            // Registers this page with the shared view model and hooks up its events; only this
            // constructor does so.
            DataFiles_Droid.viewModelMain.serialItemPage = this;
            SerialList_viewmodel.SetupEvents(this);
            checkStatus();


        }

        /// <summary>
        /// Shows a given collection with the "Filter Result" title, skipping the registration and
        /// event setup of the parameterless constructor.
        /// </summary>
        public SerialListPage(ObservableCollection<Serial> users_)
        {
            InitializeComponent();
            Title = "Filter Result";
            userList = users_;
            serialList.ItemsSource = userList;
            checkStatus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads the view model's data every time the page appears, not only on first show.
            SerialList_viewmodel.LoadData();
            checkStatus();
        }


        public void checkStatus()
        {


        }


        // item card: picture on top, details below
        private View CreateItemTemplate()
        {
            // FlexLayout.SetGrow lets cards stretch to share a row's spare width beyond their 250
            // width request.
            var itemFrame = new Frame
            {
                StyleId = "ItemFrame",
                CornerRadius = 10,
                WidthRequest = 250,
                Margin = new Thickness(10),
                Padding = new Thickness(8),
                BackgroundColor = Color.White,
                HasShadow = true
            };
            FlexLayout.SetGrow(itemFrame, 1);

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnItemTapped;
            // Binding CommandParameter to "." passes the card's own Serial; OnItemTapped reads the
            // sender's BindingContext instead of this parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            itemFrame.GestureRecognizers.Add(tap);

            var cardGrid = new Grid { ColumnSpacing = 12 };
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var imageFrame = new Frame
            {
                Padding = new Thickness(5),
                BorderColor = Color.Gray,
                CornerRadius = 6,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 125
            };
            Grid.SetRow(imageFrame, 0);

            var image = new Image
            {
                MinimumWidthRequest = 120,
                HeightRequest = 120,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit
            };
            // The Image property is turned into an image source by the Base64ToImageConverter
            // resource found through GetConverter.
            image.SetBinding(Image.SourceProperty, new Binding("Image", converter: GetConverter("Base64ToImageConverter")));
            imageFrame.Content = image;
            cardGrid.Children.Add(imageFrame);

            var details = new StackLayout();
            Grid.SetRow(details, 1);

            var nameRow = CreateDetailRow("Name", "Name");
            // Children[0] is the title label that the one-argument CreateDetailRow adds first, so
            // the name's title is restyled here.
            var nameTitle = (Label)nameRow.Children[0];
            nameTitle.FontAttributes = FontAttributes.Bold;
            nameTitle.FontSize = 18;
            details.Children.Add(nameRow);
            details.Children.Add(CreateDetailRow("Serial", "Serial"));
            details.Children.Add(CreateDetailRow("Type", "iTypeTxt"));
            details.Children.Add(CreateDetailRow("Price", "Price"));
            details.Children.Add(CreateDetailRow("Color", "ColorId"));
            details.Children.Add(CreateDetailRow("Size", "SizeId"));
            details.Children.Add(CreateDetailRow("Location", "iLocation"));

            // This row has only title and colon; a read-only CheckBox goes into column 2 where
            // other rows hold a bound label.
            var reservedRow = CreateDetailRow("Reserved");
            var reservedCheck = new CheckBox
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(reservedCheck, 2);
            reservedCheck.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsBlocked", converter: GetConverter("IntToBoolConverter")));
            reservedRow.Children.Add(reservedCheck);
            details.Children.Add(reservedRow);

            var reservation = new StackLayout();
            // The agent and phone rows are shown only when IsBlocked converts to true, the same
            // value that ticks the Reserved box.
            reservation.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBlocked", converter: GetConverter("IntToBoolConverter")));
            reservation.Children.Add(CreateDetailRow("Agent", "AgentName"));
            reservation.Children.Add(CreateDetailRow("Phone", "Phone"));
            details.Children.Add(reservation);

            details.Children.Add(CreateDetailRow("XCenter", "XCenter"));
            cardGrid.Children.Add(details);

            itemFrame.Content = cardGrid;
            return itemFrame;
        }

        private Grid CreateDetailRow(string title)
        {
            var row = new Grid();
            // Columns are a fixed 80 for the title, 10 for the colon and the rest for the value,
            // so values line up across rows.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            row.Children.Add(new Label
            {
                WidthRequest = 80,
                Text = (string)new TranslateExtension { Text = title }.ProvideValue(null),
                TextColor = Color.Black
            });

            var colon = new Label { Text = ": ", TextColor = Color.Black };
            Grid.SetColumn(colon, 1);
            row.Children.Add(colon);
            return row;
        }

        private Grid CreateDetailRow(string title, string path)
        {
            var row = CreateDetailRow(title);
            var value = new Label { TextColor = Color.Black };
            Grid.SetColumn(value, 2);
            // The value label binds its Text to the given property path on the card's Serial.
            value.SetBinding(Label.TextProperty, path);
            row.Children.Add(value);
            return row;
        }

        private IValueConverter GetConverter(string key)
        {
            // Page resources are checked first, then the application's resources are used as a
            // fallback.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (IValueConverter)value;
            return (IValueConverter)Application.Current.Resources[key];
        }


        void OnItemTapped(object sender, EventArgs e)
        {
            // Only a View sender is handled, such as the Frame the gesture is attached to; any
            // other sender does nothing.
            if (sender is View stkLayout)
            {
                stkLayout.BackgroundColor = Color.LightGray;

                // The card's BindingContext is expected to be a Serial.
                Serial currentSerial = (Serial)stkLayout.BindingContext;
                // Resets the shared flag and stores the serial number in static fields before the
                // detail page is created.
                IsInScCode_viewmodel.isInScCode = 0;
                SerialItemPage_viewmodel.serial = currentSerial.Serial1;
                // PushAsync is not awaited, so the background is reset to white straight after the
                // push starts.
                Navigation.PushAsync(new SerialItemPage(), true);
                stkLayout.BackgroundColor = Color.White;
            }
        }

        private void Refresh_OnClicked(object sender, EventArgs e)
        {
            SerialList_viewmodel.LoadData();
            // SetActiveSerials is called both before and after ReadData.
            DataFiles_Droid.SetActiveSerials();
            DataFiles_Droid.ReadData();
            DataFiles_Droid.SetActiveSerials();
            checkStatus();
        }


        async void StartFilter(object sender, EventArgs e)
        {
            if (itemFilterPage == null)
            {


                // Built with the lists field on first use only; later calls reuse this page as it
                // is.
                itemFilterPage = new ItemFilterPage2(lists);
            }

            await Navigation.PushAsync(itemFilterPage);

            // Runs after the awaited push finishes and shows an alert with an empty message.
            ShowFilterInfo(sender, e);
        }

        private async void ShowFilterInfo(object sender, EventArgs args)
        {
            string str = "";
            await Shell.Current.DisplayAlert("Filter", str, "OK");
        }

        /// <summary>
        /// Each flag, when true, narrows the list to items passing that flag's test in
        /// KeywordHanlder; all flags start false.
        /// </summary>
        bool onlyV;
        bool onlyH;
        bool onlyL;
        bool onlyB;
        bool onlyR;
        bool onlyF;
        bool onlyDelay;

        string keywordPic;



        // clear filter
        private void CallClearFilter(object sender, EventArgs args)
        {
            ClearFilter();
        }

        private void ClearFilter()
        {
            // keys is checked for null because nothing shown here assigns it.
            if (keys != null)
            {
                keys.Clear();
            }

            // Calling a handler while its flag is true flips it to false and rebuilds the list, so
            // every set flag causes one rebuild and no flag set causes none.
            if (onlyV)
                VBtn_OnClicked(this, null);
            if (onlyH)
                HBtn_OnClicked(this, null);
            if (onlyL)
                LBtn_OnClicked(this, null);
            if (onlyB)
                BBtn_OnClicked(this, null);
            if (onlyR)
                RBtn_OnClicked(this, null);
            if (onlyF)
                FBtn_OnClicked(this, null);
            if (onlyDelay)
                DelayBtn_OnClicked(this, null);

            // The list is bound to userList after the flags are cleared, so later filtering
            // fills the list the view shows.
            serialList.ItemsSource = userList;
        }

        // filter command: V, H, R, B, L, F, Delay
        private void VBtn_OnClicked(object sender, EventArgs e)
        {
            // ItSwitch flips the flag, then KeywordHanlder rebuilds the list with the new flag
            // state.
            ItSwitch(ref onlyV);
            KeywordHanlder();
        }

        private void HBtn_OnClicked(object sender, EventArgs e)
        {
            ItSwitch(ref onlyH);
            KeywordHanlder();
        }

        private void LBtn_OnClicked(object sender, EventArgs e)
        {
            ItSwitch(ref onlyL);
            KeywordHanlder();
        }

        private void BBtn_OnClicked(object sender, EventArgs e)
        {
            ItSwitch(ref onlyB);
            KeywordHanlder();
        }

        private void RBtn_OnClicked(object sender, EventArgs e)
        {
            ItSwitch(ref onlyR);
            KeywordHanlder();
        }

        private void FBtn_OnClicked(object sender, EventArgs e)
        {
            ItSwitch(ref onlyF);
            KeywordHanlder();
        }


        private void DelayBtn_OnClicked(object sender, EventArgs e)
        {
            ItSwitch(ref onlyDelay);
            KeywordHanlder();
        }

        private void MsgBtn_OnClicked(object sender, EventArgs e)
        {
            // Rebuilds the list with the current flags without changing any of them.
            KeywordHanlder();
        }

        /// <summary>
        /// Flips the referenced flag and returns its new value; the handlers ignore the return
        /// value.
        /// </summary>
        private bool ItSwitch(ref bool onlyTag)
        {
            if (onlyTag)
            {
                onlyTag = false;
            }
            else
            {
                onlyTag = true;
            }

            return onlyTag;
        }


        List<string> keys;

        void KeywordHanlder()
        {
            // Clearing first means the shown list always starts empty before it is refilled.
            userList.Clear();
            // Only six flags are logged; onlyDelay is not written out.
            Debug.LogLine(0, "onlyV: " + onlyV.ToString());
            Debug.LogLine(0, "onlyH: " + onlyH.ToString());
            Debug.LogLine(0, "onlyL: " + onlyL.ToString());
            Debug.LogLine(0, "onlyB: " + onlyB.ToString());
            Debug.LogLine(0, "onlyR: " + onlyR.ToString());
            Debug.LogLine(0, "onlyF: " + onlyF.ToString());

            // Filtering applies only when at least one flag is set; otherwise the else branch
            // copies every item.
            if ((onlyV || onlyH || onlyL || onlyB || onlyR || onlyF || onlyDelay))
            {

                foreach (Serial item in SerialList_viewmodel.userList)
                {
                    // Conditions are combined with AND: an unset flag passes every item. With
                    // onlyV and onlyR set, an item with MType 0 and RType 1 is kept, while MType 0
                    // and RType 0 is dropped. Note that V tests MType for 0 while the others test
                    // for 1, and Delay keeps every item whose DType is not 5.
                    if ((!onlyV || item.MType == 0)
                        && (!onlyH || item.HType == 1)
                        && (!onlyL || item.LType == 1)
                        && (!onlyB || item.BType == 1)
                        && (!onlyR || item.RType == 1)
                        && (!onlyF || item.FSeq == 1)
                        && (!onlyDelay || (item.DType != 5)))
                    {
                        // Items are added in the same order as the view model's list.
                        userList.Add(item);
                    }
                }
            }

            else
            {
                userList.Clear();
                foreach (Serial item in SerialList_viewmodel.userList)
                {
                    userList.Add(item);
                }
            }
        }


    }

}
