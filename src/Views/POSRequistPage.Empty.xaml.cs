using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Models;
using Xamarin.Essentials;
using System.Linq.Expressions;
using System.IO.Compression;
using SQLite;
using Newtonsoft.Json;
using lanreTor.Services;

namespace lanreTor.Views
{
    public partial class POSRequistPage : ContentPage
    {
    }
}
