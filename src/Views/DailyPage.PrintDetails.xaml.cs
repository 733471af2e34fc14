/*
 * Builds the HTML pieces of the daily page's print preview and records taps in its item grid.
 * GetReportDetails turns the view model's item list into a table whose columns and headers come
 * from the '~'-separated colsName and colsTitle settings. GetPageFooter adds sub total, total and
 * tax rows from invAmount and invTax. GetReportFooter adds either a base64 footer image or one
 * centered row per '~'-separated footer text. The three print methods return strings; only
 * GetReportDetails writes shared state, filling an empty colsName or colsTitle with a default, and
 * Arabic mode switches alignment and, for the item table, writing direction.
 */
using System;

using Xamarin.Forms;
using lanreTor.ViewModels;
using Xamarin.Forms.Internals;
using System.Net.Mail;

namespace lanreTor.Views
{
    public partial class DailyPage : ContentPage
    {
        //////////// Print Preview Methods - Begin
        private string GetReportFooter(bool footerImage)
        {
            // With footerImage set, the result is a full-width image whose src is base64Footer
            // used as it stands and whose height is FooterHi; otherwise it is a table with one
            // centered row per footer text item.
            string _result = ""; string[] colName;

            int imgHi = FooterHi;
            if (footerImage)
            {
                _result += "<div>" + Environment.NewLine;
                _result += "<img src='" + base64Footer + "' width='100%'; height='" + imgHi.ToString() + "'; alt = 'Header' /> " + Environment.NewLine;
                _result += "</div>" + Environment.NewLine;
            }
            else
            {
                colName = null;
                // The non-null parts are joined in the order left, center, right.
                if (FooterLeft != null) { colName = FooterLeft.Split('~'); }
                // Each later part is appended straight after the rebuilt earlier text with no '~'
                // added between them, so FooterLeft "A~" and FooterCenter "B~" give "A~B~", which
                // splits into A, B and an empty item.
                if (FooterCenter != null) { colName = ((colName != null ? string.Join("~", colName) : "") + FooterCenter).Split('~'); }
                if (FooterRight != null) { colName = ((colName != null ? string.Join("~", colName) : "") + FooterRight).Split('~'); }

                int colCnt = 0;
                if (colName != null)
                {
                    // The item after the last '~' is never written: "A~B~" splits into three
                    // items, colCnt is 2, and rows A and B are emitted, while text with no '~' at
                    // all gives an empty table.
                    colCnt = colName.Length - 1;
                    _result += "<table style='width:100%; '>" + Environment.NewLine;
                    for (int i = 0; i < colCnt; i++)
                    {
                        _result += "<tr style='width:100%'>" + Environment.NewLine;
                        _result += "<td style='width:100%; text-align: center;'>" + colName[i] + "</td>" + Environment.NewLine;
                        _result += "</tr>" + Environment.NewLine;
                    }
                }
                _result += "</table>" + Environment.NewLine;
            }
            return _result;
        }
        /// <summary>
        /// Returns three rows in the order sub total, total, tax, with Arabic or English labels.
        /// Values use the "n2" format: invAmount 100 and invTax 15 print as 100.00, 115.00 and
        /// 15.00.
        /// </summary>
        private string GetPageFooter()
        {
            string _result = "";

            // Arabic output is right-aligned; this table sets no dir attribute, unlike the item
            // table.
            string _align = clsCommon.IsArabic ? "text-align:right;" : "text-align:left;";

            _result += "<table style='width:100%; '>" + Environment.NewLine;

            _result += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                _result += "<td style='width:100%; " + _align + "'>مجموع جزئي(ريال) = " + clsDbase.ToDouble(invAmount).ToString("n2") + "</td>" + Environment.NewLine;
            else
                _result += "<td style='width:100%; " + _align + "'>Sub Total(SR) = " + clsDbase.ToDouble(invAmount).ToString("n2") + "</td>" + Environment.NewLine;
            _result += "</tr>" + Environment.NewLine;

            _result += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                _result += "<td style='width:100%; " + _align + "'>الاجمالي(ريال) = " + (clsDbase.ToDouble(invAmount) + clsDbase.ToDouble(invTax)).ToString("n2") + "</td>" + Environment.NewLine;
            else
                _result += "<td style='width:100%; " + _align + "'>Total(SR) = " + (clsDbase.ToDouble(invAmount) + clsDbase.ToDouble(invTax)).ToString("n2") + "</td>" + Environment.NewLine;
            _result += "</tr>" + Environment.NewLine;

            _result += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                _result += "<td style='width:100%; " + _align + "'>الضريبة(ريال) = " + clsDbase.ToDouble(invTax).ToString("n2") + "</td>" + Environment.NewLine;
            else
                _result += "<td style='width:100%; " + _align + "'>TAX(SR) = " + clsDbase.ToDouble(invTax).ToString("n2") + "</td>" + Environment.NewLine;
            _result += "</tr>" + Environment.NewLine;

            _result += "</table>" + Environment.NewLine;
            return _result;
        }
        /// <summary>
        /// Builds the item table: a header row, then one row per entry in _viewModel.UserGridList,
        /// framed by horizontal rules when borders are off.
        /// </summary>
        private string GetReportDetails()
        {
            string _result = ""; string[] colName, colTitle;
            String _align = (clsCommon.IsArabic) ? "text-align:right;" : "text-align:left;";
            String _dir = (clsCommon.IsArabic) ? "dir='rtl'" : "dir='ltr'";

            bool colCode = false;
            bool colName_ = true;
            bool colQuant = true;
            bool colUnit = false;
            bool colPrice = false;
            bool colTotal = true;
            bool _showBorder = false;

            ////////////////////  optional cols
            colCode = false;
            // Every flag is reset here, so only keys named in colsName turn columns on and the
            // initial values above have no effect. No key sets colUnit, so the unit column is
            // never shown.
            colName_ = false;
            colQuant = false;
            colUnit = false;
            colPrice = false;
            colTotal = false;
            // An empty setting becomes seven empty keys, which produce no columns at all. The
            // default is stored back into the colsName field, so later calls see it too.
            if (string.IsNullOrEmpty(colsName)) { colsName = "~~~~~~"; }
            colName = colsName.Split('~');

            for (int i = 0; i < colName.Length; i++)
            {
                string _fld = colName[i]; if (string.IsNullOrEmpty(_fld)) { continue; }
                switch (_fld)
                {
                    // These keys, and "discount" below, are accepted but give no column; any
                    // unknown key is ignored in the same way.
                    case "stock": continue;
                    case "expDate": continue;
                    case "tax": continue;
                    case "note": continue;

                    case "code": colCode = true; break;
                    case "name": colName_ = true; break;
                    case "quantity": colQuant = true; break;
                    case "price": colPrice = true; break;
                    case "discount": continue;
                    case "total": colTotal = true; break;
                }

            }
            if (string.IsNullOrEmpty(colsTitle)) { colsTitle = "~~~~~~"; }
            colTitle = colsTitle.Split('~');

            string _colCode = "";
            string _colName = "";
            string _colQuant = "";
            string _colUnit = "";
            string _colPrice = "";
            string _colTotal = "";
            // This second pass matches the first and takes each header text from the title at the
            // same position. A column whose key is not handled here keeps an empty header.
            for (int i = 0; i < colName.Length; i++)
            {
                string _fld = colName[i]; if (string.IsNullOrEmpty(_fld)) { continue; }
                // A title list shorter than the key list leaves empty headers for the extra keys
                // instead of throwing.
                string _tit = i < colTitle.Length ? colTitle[i] : "";
                switch (_fld)
                {
                    case "stock": continue;
                    case "expDate": continue;
                    case "tax": continue;
                    case "note": continue;

                    case "code": _colCode = _tit; break;
                    case "name": _colName = _tit; break;
                    case "quantity": _colQuant = _tit; break;
                    case "price": _colPrice = _tit; break;
                    case "total": _colTotal = _tit; break;
                }

            }
            // With _showBorder false, cells get a zero-width border and the <hr> lines before and
            // after the table mark its edges.
            string _border = (_showBorder) ? "border:1px solid black;" : "border:0px solid black;";
            if (_showBorder == false) { _result += "<hr>"; }
            _result += "<table style='width:100%; ' " + _dir + ">" + Environment.NewLine;
            _result += "<tr style='width:100%; " + _border + " background: WhiteSmoke;'>" + Environment.NewLine;

            // Columns always come out in this fixed order, whatever order the keys have in
            // colsName; the name column takes 50% of the width and the others 10% each.
            if (colCode) { _result += "<th style='width:10%;" + _border + _align + "'>" + _colCode + "</th>" + Environment.NewLine; }
            if (colName_) { _result += "<th style='width:50%;" + _border + _align + "'>" + _colName + "</th>" + Environment.NewLine; }
            if (colQuant) { _result += "<th style='width:10%;" + _border + _align + "'>" + _colQuant + "</th>" + Environment.NewLine; }
            if (colUnit) { _result += "<th style='width:10%;" + _border + _align + "'>" + _colUnit + "</th>" + Environment.NewLine; }
            if (colPrice) { _result += "<th style='width:10%;" + _border + _align + "'>" + _colPrice + "</th>" + Environment.NewLine; }
            if (colTotal) { _result += "<th style='width:10%;" + _border + _align + "'>" + _colTotal + "</th>" + Environment.NewLine; }
            _result += "</tr>" + Environment.NewLine;


            for (int i = 0; i < _viewModel.UserGridList.Count; i++)
            {
                double dPrice, dTotal;
                // When Cu is above 1 the shown price is the item price times Cu. With price 2.5,
                // Cu 12 and quantity 3, dPrice is 30 and dTotal 90; with Cu 1 or 0, dPrice stays
                // 2.5 and dTotal is 7.5.
                dPrice = (_viewModel.UserGridList[i].GetCu > 1) ? (_viewModel.UserGridList[i].GetPrice * _viewModel.UserGridList[i].GetCu) : (_viewModel.UserGridList[i].GetPrice);
                dTotal = dPrice * _viewModel.UserGridList[i].GetQuant;
                _result += "<tr style='width:100%; " + _border + "'>" + Environment.NewLine;
                if (colCode) { _result += "<td style='width:10%; " + _border + _align + "'>" + _viewModel.UserGridList[i].GetCode + "</td>" + Environment.NewLine; }
                if (colName_) { _result += "<td style='width:50%; " + _border + _align + "'>" + _viewModel.UserGridList[i].GetItemName + "</td>" + Environment.NewLine; }
                if (colQuant) { _result += "<td style='width:10%; " + _border + _align + "'>" + _viewModel.UserGridList[i].GetQuant.ToString() + "</td>" + Environment.NewLine; }
                if (colUnit) { _result += "<td style='width:10%; " + _border + _align + "'>" + _viewModel.UserGridList[i].GetUnitName + "</td>" + Environment.NewLine; }
                // Price and total use the default ToString, not the "n2" of the page footer, so 30
                // prints as "30" and 7.5 as "7.5".
                if (colPrice) { _result += "<td style='width:10%; " + _border + _align + "'>" + dPrice.ToString() + "</td>" + Environment.NewLine; }
                if (colTotal) { _result += "<td style='width:10%; " + _border + _align + "'>" + dTotal.ToString() + "</td>" + Environment.NewLine; }
                _result += "</tr>" + Environment.NewLine;
            }
            _result += "</table>" + Environment.NewLine;
            if (_showBorder == false) { _result += "<hr>"; }
            return _result;
        }
        //////////// Print Preview Methods - End

        private void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A tapped item that is not a clsLedger makes "as" yield null, so the stored
                // selection is cleared; any exception is swallowed and the previous selection is
                // kept.
                MyItemSelected = e.Item as clsLedger;
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
        private void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
