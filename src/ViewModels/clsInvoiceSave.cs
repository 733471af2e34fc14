/*
 * Declares a class with no state and only an empty constructor.
 */
using Xamarin.Forms;
using lanreTor.Models;
using Xamarin.Essentials;
using Newtonsoft.Json;
using lanreTor.ServicesDB;

namespace lanreTor.ViewModels
{
    public class clsInvoiceSave
    {
        public clsInvoiceSave()
        {

        }
    }
}
