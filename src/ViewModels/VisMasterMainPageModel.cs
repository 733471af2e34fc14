using Xamarin.Forms;

namespace lanreTor.ViewModels
{
    using Acr.UserDialogs;
    using lanreTor.Services;
    using lanreTor.ServicesDB;

    /// <summary>
    /// Reads the user's permissions once, when the model is built. Later changes to CRequest do not
    /// update these flags.
    /// </summary>
    public class VisMasterMainPageModel : CMasters
    {
        public VisMasterMainPageModel()
        {
            // Check if exist user permission to show it
            ShowReceipts = CRequest.Is_Receipts;
            ShowCreditNote = CRequest.Is_CreditNote;
            ShowMovesReports = CRequest.Is_MovesReports;
            ShowAccountsReports = CRequest.Is_AccountsReports;
            ShowAccounts = CRequest.Is_Accounts;
            ShowSettings = CRequest.Is_Settings;
            ShowFilters = CRequest.Is_Filters;
            ShowGoals = CRequest.Is_Goals;
            ShowInvoice = CRequest.Is_Invoice;
            ShowInvoiceView = CRequest.Is_InvoiceView;
        }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName => CRequest.UserName;

        /// <summary>
        /// Set from CRequest.Is_Invoice.
        /// </summary>
        public bool ShowInvoice { get; set; }

        /// <summary>
        /// Set from CRequest.Is_InvoiceView.
        /// </summary>
        public bool ShowInvoiceView { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the show accounts.
        /// </summary>
        /// <value><c>true</c> if show accounts; otherwise, <c>false</c>.</value>
        public bool ShowAccounts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the show settings.
        /// </summary>
        /// <value><c>true</c> if show settings; otherwise, <c>false</c>.</value>
        public bool ShowSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the show filters.
        /// </summary>
        /// <value><c>true</c> if show filters; otherwise, <c>false</c>.</value>
        public bool ShowFilters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the show goals.
        /// </summary>
        /// <value><c>true</c> if show goals; otherwise, <c>false</c>.</value>
        public bool ShowGoals { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the show moves reports.
        /// </summary>
        /// <value><c>true</c> if show moves reports; otherwise, <c>false</c>.</value>
        public bool ShowMovesReports { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the show accounts reports.
        /// </summary>
        /// <value><c>true</c> if show accounts reports; otherwise, <c>false</c>.</value>
        public bool ShowAccountsReports { get; set; }

        /// <summary>
        /// Set from CRequest.Is_Receipts.
        /// </summary>
        public bool ShowReceipts { get; set; }

        /// <summary>
        /// Set from CRequest.Is_CreditNote.
        /// </summary>
        public bool ShowCreditNote { get; set; }
    }
}// namespace visMobile.ViewModels
