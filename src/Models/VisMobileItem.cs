// VisMobileItem.cs: the item (material) master as the app keeps it locally and in its lists,
// with its categories, images and account price lists.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SQLite;

namespace lanreTor.Models
{
    #region الاصناف
    /// <summary>
    /// An item with its unit, prices, tax and balance. Stored in the local SQLite copy (Id is the
    /// item's MID) and filled from tblMats with its price rows on the server.
    /// </summary>
    public class VisMobileItem : INotifyPropertyChanged
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string NameEnglish { get; set; }
        public string NameOther { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public string FullName { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public int CategoryId { get; set; }
        public string Image { get; set; }
        public int MatClass { get; set; }
        public int TblMatsOpt1 { get; set; }
        public int TblMatsOpt2 { get; set; }
        public bool IsChecked { get; set; }
        public bool EditPriceOutputTransaction { get; set; }
        /// <summary>
        /// The unit: UID is the item's main unit, UID2 the second one, GetCu the conversion.
        /// </summary>
        public int UID { get; set; }
        public int UID2 { get; set; }
        public int UnitId { get; set; }
        public string UnitNameEnglish { get; set; }
        public string UnitNameOther { get; set; }
        public string UFullName { get; set; }
        public double GetCu { get; set; }
        /// <summary>
        /// Price is the price picked for the user's price level; Price1 to Price12 are the price
        /// columns, PriceDn and PriceUp the allowed range around it.
        /// </summary>
        public double Price { get; set; }
        public double Price1 { get; set; }
        public double Price2 { get; set; }
        public double Price3 { get; set; }
        public double Price4 { get; set; }
        public double Price5 { get; set; }
        public double Price6 { get; set; }
        public double Price7 { get; set; }
        public double Price8 { get; set; }
        public double Price9 { get; set; }
        public double Price10 { get; set; }
        public double Price11 { get; set; }
        public double Price12 { get; set; }
        public double PriceDn { get; set; }
        public double PriceUp { get; set; }
        public bool PriceIncludeTax { get; set; }
        public double Discount1 { get; set; }
        public double Discount2 { get; set; }
        public double Discount3 { get; set; }
        public double Discount4 { get; set; }
        public double GetSaleDis { get; set; }
        public double GetCh { get; set; }
        public double Tax { get; set; }
        public double TaxRate { get; set; }
        public int TaxKind { get; set; }
        public double TaxRate2 { get; set; }
        public int TaxKind2 { get; set; }
        public int GetWIDin { get; set; }
        public int GetWIDout { get; set; }
        public double GetMatBalance { get; set; }
        public string XCenter { get; set; }
        public string XCenterList { get; set; }

        #region قائمة الاصناف
        /// <summary>
        /// The state of the item in the sale screen's item list: its units, the unit and price
        /// chosen, the quantity and whether its row is expanded. Not stored.
        /// </summary>
        [Ignore]
        public ObservableCollection<VisMatUnits> UnitList { get; set; }

        private VisMatUnits _lstItemUnitsPOSData;
        [Ignore]
        public VisMatUnits lstItemUnitsPOSData
        {
            get => _lstItemUnitsPOSData;
            set { _lstItemUnitsPOSData = value; OnPropertyChanged(nameof(lstItemUnitsPOSData)); }
        }

        private double _listPrice;
        [Ignore]
        public double ListPrice
        {
            get => _listPrice;
            set { _listPrice = value; OnPropertyChanged(nameof(ListPrice)); }
        }

        private double _getQty;
        [Ignore]
        public double GetQty
        {
            get => _getQty;
            set { _getQty = value; OnPropertyChanged(nameof(GetQty)); }
        }

        private bool _isExpanded;
        [Ignore]
        public bool IsExpanded
        {
            get => _isExpanded;
            set { _isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    /// <summary>
    /// An item category (tblMatCat). Stored locally; Id is the CATID.
    /// </summary>
    public class VisMobileItemCategory
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string NameEnglish { get; set; }
        public string NameOther { get; set; }
        public string FullName { get; set; }
        public int ParentId { get; set; }
        public int Type { get; set; }
        public string Image { get; set; }
    }

    /// <summary>
    /// An item group row of the server (tblMatGroups) with its colour for the category buttons.
    /// </summary>
    public class LanreTorItemCategory
    {
        public int Id { get; set; }
        public int IGID { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public string SANa { get; set; }
        public string SENa { get; set; }
        public string Num { get; set; }
        public int Tp { get; set; }
        public int PTp { get; set; }
        public int GPLevel { get; set; }
        public int hide { get; set; }
        public string Colors { get; set; }
    }

    /// <summary>
    /// The result of looking an item up while a document is saved.
    /// </summary>
    public class VisSearchResult
    {
    }

    /// <summary>
    /// The picture of an item (base64 text), joined to the item by Mid.
    /// </summary>
    public class VisMobileMatImages
    {
        public int Mid { get; set; }
        public string Image { get; set; }
    }

    /// <summary>
    /// An account's special price for an item and unit (tblAccMatPrices).
    /// </summary>
    public class clsItemPriceList
    {
        public int Did { get; set; }
        public int Aid { get; set; }
        public int Mid { get; set; }
        public int Uid { get; set; }
        public int Bid { get; set; }
        public int Ord { get; set; }
        public string Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string UnitName { get; set; }
        public double Price { get; set; }
        public double PriceDn { get; set; }
        public double PriceUp { get; set; }
        public double Discount { get; set; }
    }
    #endregion
}
