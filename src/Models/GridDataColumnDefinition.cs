// GridDataColumnDefinition.cs: a column of the visGridData control.
using System;
using Xamarin.Forms;

namespace lanreTor.Models
{
    /// <summary>
    /// A grid column: its title, the row property it shows, its width and kind ("Text" …).
    /// </summary>
    public class GridDataColumnDefinition
    {
        public string HeaderText { get; set; }
        public string BindingPath { get; set; }
        public GridLength Width { get; set; }
        public string ColumnType { get; set; }
    }
}
