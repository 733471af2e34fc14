using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using visMobile.Models;
using Xamarin.Essentials;
using System.Linq.Expressions;
using System.IO.Compression;
using SQLite;
using visMobile.Implementations;
using Newtonsoft.Json;
using lanreTor.Services;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class POSRequistPage : ContentPage
    {
    }
}
