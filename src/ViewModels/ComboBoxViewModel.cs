/*
 * Declares a view model that holds no state and has only an empty constructor.
 */
using Xamarin.Forms;
using lanreTor.Views;
using lanreTor.Models;
using lanreTor.Services;

namespace lanreTor.ViewModels
{
    class ComboBoxViewModel
    {
        public ComboBoxViewModel()
        {
        }
    }
}
