namespace Xamarin.Essentials { }
