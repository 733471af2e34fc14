/*
 * Builds a dashboard page entirely in code: a two-column grid of white cards, each with a
 * translated title, a coloured total and a grey count, plus a toolbar refresh item and a reports
 * button. The constructor builds the layout first, and the layout hands each card's total and
 * count labels back through out parameters into the fields. It then gets the main service and
 * starts ReadData, which fetches figures for the current session and user and writes them into
 * those labels. Refresh runs ReadData again, and the button pushes the reports page.
 */
using System;
using Acr.UserDialogs;
using lanreTor.Services;
using lanreTor.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : ContentPage
    {
        private Dashboard visDashboardForm;
        private Label SalesTot;
        private Label SalesCnt;
        private Label RetSalesTot;
        private Label RetSalesCnt;
        private Label PurchasTot;
        private Label PurchasCnt;
        private Label RetPurchasTot;
        private Label RetPurchasCnt;
        private Label ReceiveTot;
        private Label ReceiveCnt;
        private Label PaymentTot;
        private Label PaymentCnt;
        /// <summary>
        /// The Visit card shows only a count, so its total label is discarded when the card is
        /// built and no total field exists for it.
        /// </summary>
        private Label VisitCnt;
        private Label TransferTot;
        private Label TransferCnt;
        private Label SaleOrderTot;
        private Label SaleOrderCnt;
        private Label PurchaseOrderTot;
        private Label PurchaseOrderCnt;
        private IMainService appService;

        public Dashboard()
        {
            // This must run before ReadData, because the label fields stay null until the cards
            // are built.
            InitializeComponent();
            appService = DependencyService.Get<IMainService>();
            // ReadData is async void, so the constructor returns before the data arrives and the
            // cards show their placeholder text until then.
            ReadData();
        }

        /// <summary>
        /// Fills the cards with the current POS session's document counts and totals; the
        /// service returns empty counts when the server cannot be reached.
        /// </summary>
        private async void ReadData()
        {
            try
            {
                // The loading dialog opens before the await, and the finally block closes it on
                // both success and failure.
                UserDialogs.Instance.ShowLoading("Please wait...");
                var data = await appService.GetTransactionDataAsync(clsModule.GetSessionId, clsCommon.loginInfo.UID);

                SetCard(SalesTot, SalesCnt, data.SaleCountTot, data.SaleCount);
                SetCard(RetSalesTot, RetSalesCnt, data.RetSaleCountTot, data.RetSaleCount);
                SetCard(PurchasTot, PurchasCnt, data.PurchaseCountTot, data.PurchaseCount);
                SetCard(RetPurchasTot, RetPurchasCnt, data.RetPurchaseCountTot, data.RetPurchaseCount);
                SetCard(ReceiveTot, ReceiveCnt, data.VReceiveCountTot, data.VReceiveCount);
                SetCard(PaymentTot, PaymentCnt, data.VPaymentCountTot, data.VPaymentCount);
                // Only the count is set here because the Visit card has no total label.
                VisitCnt.Text = "Count: " + data.VVisitCount;
                SetCard(TransferTot, TransferCnt, data.Trans1CountTot, data.Trans1Count);
                SetCard(SaleOrderTot, SaleOrderCnt, data.SaleOrderCountTot, data.SaleOrderCount);
                SetCard(PurchaseOrderTot, PurchaseOrderCnt, data.BuyOrderCountTot, data.BuyOrderCount);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// The total is formatted with two decimals in the current culture. For example, a total of
        /// 1234.5 and a count of 3 give "Total: 1234.50" and "Count: 3".
        /// </summary>
        private static void SetCard(Label totalLabel, Label countLabel, double total, int count)
        {
            totalLabel.Text = "Total: " + total.ToString("0.00");
            countLabel.Text = "Count: " + count;
        }

        void OnRefreshClicked(object sender, EventArgs e)
        {
            // ReadData is started without being awaited, and it handles its own errors.
            ReadData();
        }

        async void OnReportClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ReportsPage());
        }

        private void InitializeComponent()
        {
            visDashboardForm = this;
            Title = "Dashboard";
            BackgroundColor = Color.FromHex("#F0F0F0");

            var refreshItem = new ToolbarItem
            {
                Name = "MenuNew",
                Order = ToolbarItemOrder.Primary,
                IconImageSource = ImageSource.FromFile("refresh0.png"),
                Text = Translate("Refrush"),
                Priority = 0
            };
            refreshItem.Clicked += OnRefreshClicked;
            ToolbarItems.Add(refreshItem);

            var cardsGrid = new Grid
            {
                ColumnSpacing = 10,
                RowSpacing = 10
            };
            cardsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            cardsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            cardsGrid.Children.Add(CreateCard("Sales", 0, 0, "Total: 0.00", Color.Blue, out SalesTot, out SalesCnt));
            cardsGrid.Children.Add(CreateCard("Salesreturn", 0, 1, "Total: 0.00", Color.LightBlue, out RetSalesTot, out RetSalesCnt));
            cardsGrid.Children.Add(CreateCard("Purchases", 1, 0, "Total: 0.00", Color.Green, out PurchasTot, out PurchasCnt));
            cardsGrid.Children.Add(CreateCard("Purchasesreturn", 1, 1, "Total: 0.00", Color.LightGreen, out RetPurchasTot, out RetPurchasCnt));
            cardsGrid.Children.Add(CreateCard("Receive", 2, 0, "Total: 0.00", Color.Turquoise, out ReceiveTot, out ReceiveCnt));
            cardsGrid.Children.Add(CreateCard("Payment", 2, 1, "Total: 0.00", Color.SteelBlue, out PaymentTot, out PaymentCnt));
            cardsGrid.Children.Add(CreateCard("Visit", 3, 0, "", Color.DarkViolet, out _, out VisitCnt));
            cardsGrid.Children.Add(CreateCard("Transfer", 3, 1, "Total: 0.00", Color.DeepPink, out TransferTot, out TransferCnt));
            cardsGrid.Children.Add(CreateCard("Sale Order", 4, 0, "Total: 0.00", Color.DarkOrange, out SaleOrderTot, out SaleOrderCnt));
            cardsGrid.Children.Add(CreateCard("Purchase Order", 4, 1, "Total: 0.00", Color.LightCoral, out PurchaseOrderTot, out PurchaseOrderCnt));

            var reportButton = new Button
            {
                Text = "View Reports",
                BackgroundColor = Color.FromHex("#4CAF50"),
                TextColor = Color.White,
                CornerRadius = 8,
                HeightRequest = 50
            };
            reportButton.Clicked += OnReportClicked;

            var mainLayout = new StackLayout
            {
                Padding = new Thickness(10),
                Spacing = 10
            };
            mainLayout.Children.Add(cardsGrid);
            mainLayout.Children.Add(reportButton);

            Content = new ScrollView { Content = mainLayout };
        }

        /// <summary>
        /// The labels are returned through out parameters so the page can keep references and
        /// update them after loading. Row and column are set on the returned frame to place it in
        /// the outer grid.
        /// </summary>
        private static Frame CreateCard(string titleKey, int row, int column, string totalText, Color totalColor, out Label totalLabel, out Label countLabel)
        {
            var titleLabel = new Label
            {
                Text = Translate(titleKey),
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };

            totalLabel = new Label
            {
                Text = totalText,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = totalColor
            };
            // Inside the card the total sits in row 0 and the count in row 1, and the two rows
            // share the height equally.
            Grid.SetRow(totalLabel, 0);

            countLabel = new Label
            {
                Text = "Count: 0",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.Gray
            };
            Grid.SetRow(countLabel, 1);

            var valuesGrid = new Grid();
            valuesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            valuesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            valuesGrid.Children.Add(totalLabel);
            valuesGrid.Children.Add(countLabel);

            var cardLayout = new StackLayout();
            cardLayout.Children.Add(titleLabel);
            cardLayout.Children.Add(valuesGrid);

            var frame = new Frame
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(15),
                CornerRadius = 10,
                Content = cardLayout
            };
            Grid.SetRow(frame, row);
            Grid.SetColumn(frame, column);
            return frame;
        }

        private static string Translate(string key)
        {
            // The TranslateExtension is used directly. ProvideValue is called with no service
            // provider, and its result is cast to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
