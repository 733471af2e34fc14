using System;
using System.Collections;
using System.Collections.Generic;
using lanreTor.Models;
using Xamarin.Essentials;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// Backs the serial and cost-centre report page: the filter choices (item, cost centres,
    /// date) and the report rows with the selected row.
    /// </summary>
    public class ReportFormViewModel : BaseViewModel
    {
        #region  variables

        List<VisMobileItem> _itemList;
        VisMobileItem _lstItemsPOSData;
        List<VisXCenter> _xCenters;
        VisXCenter _itemXCRVertical;
        VisXCenterDetails _itemXCRHorizotal;
        IEnumerable _userSerialReportList;
        object _mySerialItemSelected;
        DateTime _payDate;
        DateTime _toDate;
        double b_font_Size;

        public List<VisMobileItem> ItemList { get => _itemList; set { _itemList = value; OnPropertyChanged("ItemList"); } }
        /// <summary>
        /// The item chosen in the item picker; null reports every item.
        /// </summary>
        public VisMobileItem lstItemsPOSData { get => _lstItemsPOSData; set { _lstItemsPOSData = value; OnPropertyChanged("lstItemsPOSData"); } }
        public List<VisXCenter> XCenters { get => _xCenters; set { _xCenters = value; OnPropertyChanged("XCenters"); } }
        public VisXCenter ItemXCRVertical { get => _itemXCRVertical; set { _itemXCRVertical = value; OnPropertyChanged("ItemXCRVertical"); } }
        public VisXCenterDetails ItemXCRHorizotal { get => _itemXCRHorizotal; set { _itemXCRHorizotal = value; OnPropertyChanged("ItemXCRHorizotal"); } }
        /// <summary>
        /// Rows of the report grid: serial movements or cost-centre quantities.
        /// </summary>
        public IEnumerable UserSerialReportList { get => _userSerialReportList; set { _userSerialReportList = value; OnPropertyChanged("UserSerialReportList"); } }
        public object MySerialItemSelected { get => _mySerialItemSelected; set { _mySerialItemSelected = value; OnPropertyChanged("MySerialItemSelected"); } }
        public DateTime PayDate { get => _payDate; set { _payDate = value; OnPropertyChanged("PayDate"); } }
        public DateTime ToDate { get => _toDate; set { _toDate = value; OnPropertyChanged("ToDate"); } }
        public double Font_Size { get => b_font_Size; set { b_font_Size = value; OnPropertyChanged("Font_Size"); } }

        #endregion

        public ReportFormViewModel()
        {
            PayDate = DateTime.Now;
            ToDate = DateTime.Now;
            Font_Size = clsCommon.ToDouble(Preferences.Get("SLSFontSize", "18"));
        }
    }
}
