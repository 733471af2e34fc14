// NewItemPage: code-behind of the item entry page; its view model is NewItemViewModel.
using lanreTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewItemPage : ContentPage
    {
        public NewItemPage()
        {
            InitializeComponent();
            BindingContext = new NewItemViewModel();
        }
    }
}
