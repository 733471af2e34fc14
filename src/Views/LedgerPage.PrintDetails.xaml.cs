/*
 * Builds an HTML table fragment listing the item lines of a printed ledger report from the page's
 * view model. GetReportDetails reads the tilde-separated colsName and colsTitle fields to decide
 * which columns appear and what their headers say. It then writes one header row and one row per
 * entry of _viewModel.UserGridList. Direction and text alignment follow clsCommon.IsArabic. The
 * string is returned with no html or body wrapper around it.
 */
using System;
using lanreTor.Helpers;
using lanreTor.Models;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class LedgerPage : ContentPage
    {
        /// <summary>
        /// Builds the markup by plain string concatenation in three steps: choose columns from
        /// colsName, pick titles from colsTitle, then emit the header row and the data rows.
        /// </summary>
        private string GetReportDetails()
        {
            String XmlizedString = "";
            // Arabic output is right-aligned and marked rtl; any other language is left-aligned
            // and ltr.
            string align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            string Tdir = clsCommon.IsArabic ? "dir='rtl'" : "dir='ltr'";

            bool DoCode = false;
            bool DoDescA = true;
            bool Do_Q = true;
            bool Do_U = false;
            bool Do_P = false;
            bool Do_Tot = true;
            bool cust_sales = false;

            // Both branches clear every column flag, so whatever rptOpt holds, only the names
            // found in colsName switch columns on.
            switch (rptOpt)
            {
                case 1:
                    DoCode = false;
                    DoDescA = false;
                    Do_Q = false;
                    Do_U = false;
                    Do_P = false;
                    Do_Tot = false;
                    break;
                default:
                    DoCode = false;
                    DoDescA = false;
                    Do_Q = false;
                    Do_U = false;
                    Do_P = false;
                    Do_Tot = false;
                    break;
            }
            // An empty colsName is replaced in the field itself, so the change persists after this
            // call. Splitting "~~~~~~" gives seven empty strings, which are all skipped, so no
            // column is enabled and the rows come out with no cells.
            if (string.IsNullOrEmpty(colsName)) colsName = "~~~~~~";
            string[] cN = colsName.Split('~');
            // Names that have no case here, or that only break, such as stock or tax, enable
            // nothing. A repeated name just sets the same flag again.
            for (int i = 0; i < cN.Length; i++)
            {
                string str = cN[i];
                if (!string.IsNullOrEmpty(str))
                {
                    switch (str)
                    {
                        case "stock":
                            break;
                        case "expDate":
                            break;
                        case "tax":
                            break;
                        case "note":
                            break;
                        case "code":
                            DoCode = true;
                            break;
                        case "name":
                            DoDescA = true;
                            break;
                        case "quantity":
                            Do_Q = true;
                            break;
                        case "price":
                            Do_P = true;
                            break;
                        case "discount":
                            break;
                        case "total":
                            Do_Tot = true;
                            break;
                        default:
                            break;
                    }
                }
            }

            if (string.IsNullOrEmpty(colsTitle)) colsTitle = "~~~~~~";
            string[] cT = colsTitle.Split('~');

            string TitCode = "", TitDescA = "", Tit_Q = "", Tit_U = "", Tit_P = "", Tit_Tot = "";
            // Titles are matched to names by position in the two lists. For example, colsName
            // "code~name~total" with colsTitle "Code~Item" gives the titles Code, Item and total.
            // The third title falls back to the key because index 2 is past the end of cT.
            for (int i = 0; i < cN.Length; i++)
            {
                string str = cN[i];
                if (!string.IsNullOrEmpty(str))
                {
                    string title = i < cT.Length ? cT[i] : str;
                    switch (str)
                    {
                        case "stock":
                            break;
                        case "expDate":
                            break;
                        case "tax":
                            break;
                        case "note":
                            break;
                        case "code":
                            TitCode = title;
                            break;
                        case "name":
                            TitDescA = title;
                            break;
                        case "quantity":
                            Tit_Q = title;
                            break;
                        case "price":
                            Tit_P = title;
                            break;
                        case "total":
                            Tit_Tot = title;
                            break;
                        default:
                            break;
                    }
                }
            }

            // cust_sales is false here, so cells get a zero-width border and the table is framed
            // by the hr lines at the start and end.
            string borderTable = cust_sales ? "border:1px solid black;" : "border:0px solid black;";

            if (!cust_sales) XmlizedString += "<hr>";
            XmlizedString += "<table style='width:100%; ' " + Tdir + ">" + Environment.NewLine;
            XmlizedString += "<tr style='width:100%; " + borderTable + " background: WhiteSmoke;'>" + Environment.NewLine;
            // Columns are always written in the fixed order code, name, quantity, unit, price,
            // total, whatever their order in colsName.
            if (DoCode)
            {
                XmlizedString += "<th style='width:10%;" + borderTable + align + "'>" + TitCode + "</th>" + Environment.NewLine;
            }
            if (DoDescA)
            {
                XmlizedString += "<th style='width:50%;" + borderTable + align + "'>" + TitDescA + "</th>" + Environment.NewLine;
            }
            if (Do_Q)
            {
                XmlizedString += "<th style='width:10%;" + borderTable + align + "'>" + Tit_Q + "</th>" + Environment.NewLine;

            }
            if (Do_U)
            {
                XmlizedString += "<th style='width:10%;" + borderTable + align + "'>" + Tit_U + "</th>" + Environment.NewLine;
            }
            if (Do_P)
            {
                XmlizedString += "<th style='width:10%;" + borderTable + align + "'>" + Tit_P + "</th>" + Environment.NewLine;
            }
            if (Do_Tot)
            {
                XmlizedString += "<th style='width:10%;" + borderTable + align + "'>" + Tit_Tot + "</th>" + Environment.NewLine;
            }

            XmlizedString += "</tr>" + Environment.NewLine;
            // The data rows use the same flags and the same order as the header, so each cell
            // stays under its title.
            for (int j = 0; j < _viewModel.UserGridList.Count; j++)
            {

                // A GetCu above 1 scales the price by it. For example, GetPrice 2.5 with GetCu 12
                // gives 30, while a GetCu of 1 or less leaves 2.5 as it is.
                double price = _viewModel.UserGridList[j].GetCu > 1 ? _viewModel.UserGridList[j].GetPrice * _viewModel.UserGridList[j].GetCu : _viewModel.UserGridList[j].GetPrice;

                XmlizedString += "<tr style='width:100%; " + borderTable + "'>" + Environment.NewLine;
                if (DoCode)
                {
                    XmlizedString += "<td style='width:10%; " + borderTable + align + "'>" + _viewModel.UserGridList[j].GetCode + "</td>" + Environment.NewLine;
                }
                if (DoDescA)
                {
                    XmlizedString += "<td style='width:50%; " + borderTable + align + "'>" + _viewModel.UserGridList[j].GetItemName + "</td>" + Environment.NewLine;
                }
                if (Do_Q)
                {
                    XmlizedString += "<td style='width:10%; " + borderTable + align + "'>" + _viewModel.UserGridList[j].GetQuant.ToString() + "</td>" + Environment.NewLine;
                }
                if (Do_U)
                {
                    XmlizedString += "<td style='width:10%; " + borderTable + align + "'>" + _viewModel.UserGridList[j].GetUnitName + "</td>" + Environment.NewLine;
                }
                if (Do_P)
                {
                    XmlizedString += "<td style='width:10%; " + borderTable + align + "'>" + price.ToString() + "</td>" + Environment.NewLine;
                }
                if (Do_Tot)
                {
                    // The total uses the scaled price. Quantity 3 at that price of 30 gives 90,
                    // formatted by ToString in the current culture.
                    double Ftotal = _viewModel.UserGridList[j].GetQuant * price;
                    XmlizedString += "<td style='width:10%; " + borderTable + align + "'>" + Ftotal.ToString() + "</td>" + Environment.NewLine;
                }
                XmlizedString += "</tr>" + Environment.NewLine;
            }


            XmlizedString += "</table>" + Environment.NewLine;
            // The closing hr is added under the same condition as the opening one, so the pair
            // stays balanced.
            if (!cust_sales)
                XmlizedString += "<hr>";
            return XmlizedString;
        }
        private void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
