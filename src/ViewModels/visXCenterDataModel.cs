/*
 * Holds one selected VisXCenterData record on a bindable base view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lanreTor.Models;
using lanreTor.Services;

namespace lanreTor.ViewModels
{
    public class visXCenterDataModel : BaseViewModel
    {
        public Models.VisXCenterData MyItemSelected;

    }
}
