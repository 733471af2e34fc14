/*
 * Declares print-related types: a two-value direction enum nested in the partial page class, and a
 * plain item record with name, quantity, Prz and Total.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class POSRequistPage : ContentPage
    {
        public enum PrintDirection { LeftToRight, RightToLeft };

    }
    public class ItemPrint
    {
        public string Name { get; set; }
        public int Qty { get; set; }
        public decimal Prz { get; set; }
        /// <summary>
        /// Total is set independently; nothing here computes it from Qty and Prz, so callers must
        /// keep them consistent.
        /// </summary>
        public decimal Total { get; set; }
    }

}
